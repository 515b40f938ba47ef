/*
 * Byte-valued codes: 0 is OK, 1 to 5 name specific errors or refusals, 0xFF is unknown.
 */
using SerialTepl;

namespace Mercury230
{
    public enum AnswerCode : byte
    {
        OK = 0x0,
        WrongCommandOrParameter = 0x1,
        IntenalError = 0x2,
        NoPremissions = 0x3,
        ClocksAlreadyChandedToday = 0x4,
        ChannelClosed = 0x5,
        UnknownError = 0xff
    }

}
