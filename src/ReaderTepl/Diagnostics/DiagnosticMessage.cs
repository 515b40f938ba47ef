/*
 * Holds one diagnostic text with its creation time. The two-string constructor alone also keeps
 * the parts as Prefix and MessageS. The object constructor turns a null value into an empty part
 * after the colon, and the parameterless one uses fixed default parts.
 */
using System;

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
            Prefix = param;
            MessageS = value;
        }
        public DiagnosticMessage(string param, object value)
        {
            diagnostic = param + ": " + (value != null ? value.ToString() : null);
        }
        public DiagnosticMessage()
            : this("ReaderTepl", "undefined")
        {
        }

        /// <summary>
        /// Подпись, время создания и значение сообщения
        /// </summary>
        public string Prefix { get; }
        /// <summary>
        /// Taken once, when the message is built.
        /// </summary>
        public DateTime Date { get; } = DateTime.Now;
        public string MessageS { get; }

        public string Info
        {
            get { return diagnostic; }
        }
    }
}
