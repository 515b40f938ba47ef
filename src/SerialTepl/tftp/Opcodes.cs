namespace SerialTepl.tftp
{
    /// <summary>
    /// All valid tftp op codes.
    /// </summary>
    public enum Opcodes
    {
        /// <summary>
        /// No opcode set, incorrect value.
        /// </summary>
        Unknown,

        /// <summary>
        /// Read request
        /// </summary>
        Read,

        /// <summary>
        /// Write request
        /// </summary>
        Write,

        /// <summary>
        /// Data block
        /// </summary>
        Data,

        /// <summary>
        /// Acknowledgement
        /// </summary>
        Ack,

        /// <summary>
        /// Error
        /// </summary>
        Error,

    }
}
