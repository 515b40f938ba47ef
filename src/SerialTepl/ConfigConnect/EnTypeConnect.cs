/*
 * Lists connection kinds, each with a Description text and an explicit number. The numbers skip
 * ranges (4 to 13, 15 to 25), so a value's number is not its position.
 */
using System.ComponentModel;

namespace SerialTepl.ConfigConnect
{
    public enum EnTypeConnect
    {
        [Description("RS232")]
        RS232 = 1,
        [Description("TCP Client")]
        TCPClient = 2,
        [Description("TCP Server")]
        TCPServer = 3,
        [Description("GSM-CSD")]
        GSM = 4,
        [Description("UDP Client")]
        UDP = 13,
        [Description("tftp Vzliot")]
        TFTPVzliot = 14,
        [Description("TCP Server ID ")]
        TCPServerID = 15,
        [Description("BacNet_udp")]
        BacNetUdp = 25,
        [Description("Chirp Stak")]
        ChirpStack = 26
    }
}
