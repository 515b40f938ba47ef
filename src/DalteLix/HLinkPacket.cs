/*
 * Packet header fields: three signature characters, a length byte, a checksum byte and a type.
 */
namespace DalteLix {
    public struct HLinkPacket
    {



        public char signatureH;
        public char signatureP;
        public char signatureT;
        public byte nbytes;
        public byte crc;
        public byte type;

    }

}
