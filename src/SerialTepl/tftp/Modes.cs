using System;

namespace SerialTepl.tftp
{
    /// <summary>
    /// All valid tftp transfer modes.
    /// </summary>
    public enum Modes
    {
        /// <summary>
        /// No transfer mode set, incorrect value.
        /// </summary>
        Unknown,

        /// <summary>
        /// String / ascii transfer.
        /// </summary>
        NetAscii,

        /// <summary>
        /// Binary transfer.
        /// </summary>
        Octet,

        /// <summary>
        /// Mail client to client ascii, not supported. 
        /// </summary>
        Mail
    }
}
