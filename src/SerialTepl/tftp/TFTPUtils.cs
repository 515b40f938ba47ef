using System.Collections.Generic;
using System.Text;

namespace SerialTepl.tftp
{
    public static class TFTPUtils
    {
        /// <summary>
        /// Запрос RRQ/WRQ (RFC 1350): код операции (2 байта, старший первым), имя файла, 0, режим, 0.
        /// Значения Opcodes совпадают с кодами TFTP (Read = 1, Write = 2).
        /// </summary>
        public static byte[] CreateRequestPacket(Opcodes opCode, string fileName, Modes mode)
        {
            var packet = new List<byte> { 0, (byte)opCode };
            packet.AddRange(Encoding.ASCII.GetBytes(fileName));
            packet.Add(0);
            packet.AddRange(Encoding.ASCII.GetBytes(mode.ToString().ToLowerInvariant()));
            packet.Add(0);
            return packet.ToArray();
        }
    }
}
