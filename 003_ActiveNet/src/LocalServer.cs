using System;
using System.Data.SQLite;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using TorviTra;

namespace ActiveNet
{
    /// <summary>
    /// Loopback listener for the companion program. Messages are handled one connection at a time,
    /// and processing is serialised by _lock.
    /// </summary>
    class LocalServer
    {
        private static readonly object _lock = new object();

        private static bool _quit = false;

        public static bool Quit
        {
            set { _quit = value; }
        }

        /// <summary>
        /// Runs on the calling thread until Quit is set, or returns at once when the listener
        /// cannot start. It polls every 200 ms, so Quit is noticed even with no connection pending.
        /// </summary>
        public static void CreateTraydio2Listener(string sqlitePath)
        {
            SQLiteCommonConnection.Open(sqlitePath);

            TcpListener listener = null;
            var localSocketHelper = new LocalSocketHelper();
            IPAddress address = new IPAddress(new byte[] { 127, 0, 0, 1 });
            try
            {
                listener = new TcpListener(address, port: 20183);
                listener.Start();
            }
            catch (Exception)
            {
                // Start failed, e.g. the port is taken, so no messages are served from here.
                return;
            }
            // One reused buffer, so a message, including its 4-byte header, can be at most
            // 5,000,000 bytes.
            byte[] bytedata = new byte[5000000];
            while (true)
            {
                if ((listener.Pending() || _quit) == false)
                {
                    Thread.Sleep(millisecondsTimeout: 200);
                    continue;
                }
                if(_quit)
                {
                    break;
                }
                try
                {
                    // Framing is a 4-byte big-endian total length, counting the header itself,
                    // followed by the payload. Only the header is read at first.
                    int messageLength = 4;
                    using (TcpClient tcpClient = listener.AcceptTcpClient())
                    {
                        // 20,000,000 ticks of 100 ns gives a two-second deadline for the whole
                        // message.
                        long deadline = System.DateTime.Now.Ticks + 20000000L;
                        int bytesRead = 0;
                        // A client that stops sending fails the read after two seconds, so the
                        // deadline is reached.
                        tcpClient.ReceiveTimeout = 2000;
                        using (NetworkStream clientStream = tcpClient.GetStream())
                        {
                            do
                            {
                                if (System.DateTime.Now.Ticks > deadline)
                                {
                                    throw new Exception("Network socket receive timeout.");
                                }
                                try
                                {
                                    // Reading at most messageLength - bytesRead bytes never runs
                                    // past the current message. Once the header is in,
                                    // messageLength becomes the total, e.g. bytes 00 00 00 0A give
                                    // messageLength = 10, which is 6 payload bytes.
                                    bytesRead += clientStream.Read(bytedata, bytesRead, messageLength - bytesRead);
                                    if (bytesRead >= 4)
                                    {
                                        messageLength = bytedata[0];
                                        messageLength = (messageLength << 8) + bytedata[1];
                                        messageLength = (messageLength << 8) + bytedata[2];
                                        messageLength = (messageLength << 8) + bytedata[3];
                                        // Anything under 4 is shorter than the header itself.
                                        if (messageLength < 4 || messageLength > bytedata.Length)
                                        {
                                            throw new Exception("Network socket message length out of range.");
                                        }
                                    }
                                }
                                catch (SocketException)
                                {
                                    throw;
                                }
                            }
                            while (bytesRead < messageLength);
                            byte[] payload = new byte[messageLength - 4];
                            Array.Copy(bytedata, 4, payload, 0, messageLength - 4);
                            // A header-only message (messageLength = 4) is accepted but not
                            // processed.
                            if (payload.Length != 0)
                            {
                                lock (_lock)
                                {
                                    localSocketHelper.ProcessMsg(clientStream, payload, sqlitePath);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                Application.DoEvents();
            }
            listener.Stop();
        }
    }
}
