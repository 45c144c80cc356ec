/*
 * Exchanges one length-prefixed request and reply with an interface over TCP. SendReceive connects
 * with a 30 second limit through the Connect extension, prefixes the packet with a 4-byte
 * big-endian length that counts the prefix itself, and sends in a loop until every byte is out. It
 * then reads the prefix, keeps reading into a fixed buffer until the announced total has arrived,
 * and returns the payload without the prefix. The object overload wraps this with
 * ByteArrayConverter.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TorviTra;

namespace ActiveNet
{
    internal static class SocketClient
    {
        /// <summary>
        /// Connects within the timeout. When it runs out the socket is left unconnected; a refused
        /// connection throws.
        /// </summary>
        internal static void Connect(this Socket socket, string host, int port, TimeSpan timeout)
        {
            IAsyncResult result = socket.BeginConnect(host, port, null, null);
            // WaitOne returns false on timeout, so EndConnect is skipped and the caller sees an
            // unconnected socket.
            if (result.AsyncWaitHandle.WaitOne(timeout))
            {
                socket.EndConnect(result);
            }
        }

        /// <summary>
        /// Connects to the interface using the ipAddress and port, sends and then receives
        /// data on the socket.
        /// </summary>
        public static byte[] SendReceive(IPAddress ip, uint port, byte[] packet)
        {
            const long socketTimeout = 4 * 10000000; // sending/receiving 4 seconds (DateTime.Now.Ticks)
            int bytes;
            var buf = new byte[100000];
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // These per-call limits are in milliseconds. The tick deadlines below are only
                // checked between calls, so a send or receive phase can run past 4 seconds.
                socket.ReceiveTimeout = 2000;
                socket.SendTimeout = 2000;
                try
                {
                    // Any connection failure other than QUAVIRANotFoundException is rethrown as a
                    // general exception without the original detail.
                    socket.Connect(ip.ToString(), (int) port, new TimeSpan(0, 0, 30));
                    // On timeout Connect returns with the socket unconnected, which becomes
                    // QUAVIRANotFoundException here.
                    if (!socket.Connected)
                    {
                        throw new QUAVIRANotFoundException("Couldn't connect to BrivoNia Interface.");
                    }
                }
                catch (QUAVIRANotFoundException)
                {
                    throw;
                }
                catch (Exception)
                {
                    throw new Exception("Problem connecting to BrivoNia Interface.");
                }
                // The length written counts the 4 prefix bytes: a 10-byte packet gives a total of
                // 14, sent as 00 00 00 0E.
                var packetPlusSize = new byte[packet.Length + 4];
                packetPlusSize[0] = (byte) (((uint) packetPlusSize.Length & 0xFF000000) >> 24);
                packetPlusSize[1] = (byte) (((uint) packetPlusSize.Length & 0x00FF0000) >> 16);
                packetPlusSize[2] = (byte) (((uint) packetPlusSize.Length & 0x0000FF00) >> 8);
                packetPlusSize[3] = (byte) ((uint) packetPlusSize.Length & 0x000000FF);
                Array.Copy(packet, 0, packetPlusSize, 4, packet.Length);
                bytes = packetPlusSize.Length;
                var sent = 0;
                var start = DateTime.Now.Ticks + socketTimeout;
                do
                {
                    try
                    {
                        if (DateTime.Now.Ticks > start)
                        {
                            throw new Exception("Socket send timeout.");
                        }
                        // Send may accept fewer bytes than asked, so the offset advances by what
                        // was actually sent.
                        sent += socket.Send(packetPlusSize, sent, bytes - sent, SocketFlags.None);
                    }
                    catch (SocketException e)
                    {
                        // Only these errors are retried after a pause; any other socket error
                        // propagates.
                        if (e.SocketErrorCode == SocketError.WouldBlock ||
                            e.SocketErrorCode == SocketError.IOPending ||
                            e.SocketErrorCode == SocketError.NoBufferSpaceAvailable)
                        {
                            // socket buffer is probably full, wait and try again
                            Thread.Sleep(30);
                        }
                        else
                        {
                            throw;
                        }
                    }
                } while (sent < bytes);
                start = DateTime.Now.Ticks + socketTimeout;
                var rec = 0;
                // The first read asks for just the prefix, so the total length is known before
                // reading further.
                bytes = 4;
                do
                {
                    if (DateTime.Now.Ticks > start)
                    {
                        throw new Exception("Socket receive timeout.");
                    }
                    try
                    {
                        rec += socket.Receive(buf, rec, bytes - rec, SocketFlags.None);
                        // Once the prefix is in, bytes becomes the full frame length and the loop
                        // reads the rest into the same buffer; each later pass decodes the prefix
                        // again with the same result. If the peer closes, Receive returns 0, rec
                        // stops growing, and the loop ends only through the receive deadline.
                        if (rec >= 4)
                        {
                            bytes = buf[0];
                            bytes = (bytes << 8) + buf[1];
                            bytes = (bytes << 8) + buf[2];
                            bytes = (bytes << 8) + buf[3];
                            // A first byte of 0x80 or more makes the shifted int negative, which
                            // is rejected along with totals above the 100000-byte buffer.
                            if (bytes < 0 || bytes > buf.Length)
                            {
                                throw new Exception("Invalid response size.");
                            }
                        }
                    }
                    catch (SocketException e)
                    {
                        if (e.SocketErrorCode == SocketError.WouldBlock ||
                            e.SocketErrorCode == SocketError.IOPending ||
                            e.SocketErrorCode == SocketError.NoBufferSpaceAvailable)
                        {
                            // socket buffer is probably full, wait and try again
                            Thread.Sleep(30);
                        }
                        else
                        {
                            throw;
                        }
                    }
                } while (rec < bytes);
            }
            byte[] data = null;
            // A total of 4 or less means no payload, and null is returned. A prefix below 4 also
            // ends the read loop at once, because rec already exceeds it.
            if (bytes > 4)
            {
                data = new byte[bytes - 4];
                Array.Copy(buf, 4, data, 0, bytes - 4);
            }
            return data;
        }

        /// <summary>
        /// Connects to the interface using the ipAddress and port, sends and then receives
        /// data on the socket.
        /// </summary>
        public static object SendReceive(IPAddress ip, uint port, object packet)
        {
            // The reply is deserialised from offset 0 as the request's runtime type, so request
            // and reply share one type.
            var pbuf = ByteArrayConverter.RawSerialize(packet);
            var rbuf = SendReceive(ip, port, pbuf);
            return ByteArrayConverter.RawDeserialize(rbuf, 0, packet.GetType());
        }
    }
}
