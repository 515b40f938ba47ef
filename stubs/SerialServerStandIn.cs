// Stand-in serial device server for tests and tries on 127.0.0.1: one TCP port that takes any number
// of links (the data link of a TCP connection and the command link of a Moxa NPort); the same UDP port
// is only held, its datagrams are neither read nor answered.
// It answers a Moxa command port's setup commands (0x2c with 9 bytes, 0x10/0x18/0x30 with "OK") and
// a Mind module's channel command (TRANZIT_ON with "OK"); other bytes are taken and not answered.
// It is not part of the program.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class SerialServerStandIn : IDisposable
    {
        private readonly TcpListener listener;
        private readonly UdpClient udp;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        /// <param name="port">Порт; 0 - свободный</param>
        public SerialServerStandIn(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
            new Thread(Listen) { IsBackground = true, Name = "Serial server stand-in" }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private void Listen()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client.GetStream())) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        private static void Serve(NetworkStream stream)
        {
            var buffer = new byte[1024];
            try
            {
                for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0; )
                {
                    byte[] answer = null;
                    if (Encoding.ASCII.GetString(buffer, 0, n).Contains("TRANZIT_ON"))
                        answer = Encoding.ASCII.GetBytes("OK\n");
                    else if (buffer[0] == 0x2c)
                        answer = new byte[] { 0x2c, (byte)'O', (byte)'K', 0, 0, 0, 0, 0, 0 };
                    else if (buffer[0] == 0x10 || buffer[0] == 0x18 || buffer[0] == 0x30)
                        answer = new byte[] { buffer[0], (byte)'O', (byte)'K' };
                    if (answer != null)
                        stream.Write(answer, 0, answer.Length);
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            listener.Stop();
            udp.Close();
            lock (clients)
                clients.ForEach(c => c.Close());
        }
    }
}
