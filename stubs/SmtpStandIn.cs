// Stand-in SMTP server for tests and tries on 127.0.0.1 (it is not part of the program): accepts
// every sender and recipient without authentication and keeps each received message as raw text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// Clients are served one at a time on a single thread until QUIT or end of stream, and every
    /// command but DATA gets a 250 in any order, where an RFC 5321 server answers DATA before MAIL
    /// and RCPT with 503.
    /// </summary>
    public sealed class SmtpStandIn : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Messages = new List<string>();

        public SmtpStandIn()
        {
            listener.Start();
            new Thread(Loop) { IsBackground = true, Name = "SMTP stand-in" }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        private void Loop()
        {
            try
            {
                while (true)
                    using (var client = listener.AcceptTcpClient())
                        Session(client.GetStream());
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Session(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
            writer.WriteLine("220 localhost SMTP stand-in");
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                string command = line.Split(' ')[0].ToUpperInvariant();
                if (command == "QUIT")
                {
                    writer.WriteLine("221 Bye");
                    return;
                }
                if (command != "DATA")
                {
                    writer.WriteLine(command == "EHLO" || command == "HELO" ? "250 localhost" : "250 OK");
                    continue;
                }
                writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                var message = new StringBuilder();
                for (string data = reader.ReadLine(); data != null && data != "."; data = reader.ReadLine())
                    message.AppendLine(data.StartsWith("..") ? data.Substring(1) : data);
                lock (Messages)
                    Messages.Add(message.ToString());
                writer.WriteLine("250 OK");
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
