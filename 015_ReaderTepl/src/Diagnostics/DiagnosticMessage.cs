namespace ReaderTepl.Diagnostics
{
    public class DiagnosticMessage
        : IDiagnosticMessage
    {
        private readonly string diagnostic = string.Empty;

        public DiagnosticMessage(string message)
        {
            diagnostic = message;
        }
        public DiagnosticMessage(string param, string value)
        {
            diagnostic = param + ": " + value;
        }
        public DiagnosticMessage(string param, object value)
        {
            // A null value leaves the text as "param: ", because concatenating a null string adds
            // nothing.
            diagnostic = param + ": " + (value != null ? value.ToString() : null);
        }
        /// <summary>
        /// Used when there is nothing to report, so the text is "ReaderTepl: undefined".
        /// </summary>
        public DiagnosticMessage()
            : this("ReaderTepl", "undefined")
        {
        }

        public string Info
        {
            get { return diagnostic; }
        }
    }
}
