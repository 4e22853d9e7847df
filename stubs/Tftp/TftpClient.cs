// Stands in for the Tftp.Net library (not served): a TFTP client that writes one file to a server
// (RFC 1350 write request in octet mode), with only the members the Ethernet module transfer calls.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tftp.Net
{
    /// <summary>
    /// Sends one file to a TFTP server in octet mode. Upload makes a transfer aimed at port 69, and
    /// Start runs it on a background thread. That thread sends the write request and then 512-byte
    /// data blocks, resending each packet up to three more times after a two-second time-out until
    /// its ACK comes back. A block shorter than 512 bytes ends the transfer, and OnFinished or
    /// OnError is raised once. Unlike Tftp.Net, whose mode enum also offers netascii and mail, this
    /// enum holds only octet.
    /// </summary>
    public enum TftpTransferMode
    {
        octet
    }

    public delegate void TftpEventHandler(ITftpTransfer transfer);
    public delegate void TftpProgressHandler(ITftpTransfer transfer, TftpTransferProgress progress);
    public delegate void TftpErrorHandler(ITftpTransfer transfer, TftpTransferError error);

    public interface ITftpTransfer : IDisposable
    {
        event TftpProgressHandler OnProgress;
        event TftpEventHandler OnFinished;
        event TftpErrorHandler OnError;
        TftpTransferMode TransferMode { get; set; }
        void Start(Stream data);
    }

    public class TftpTransferProgress
    {
        public TftpTransferProgress(long transferredBytes, long totalBytes)
        {
            TransferredBytes = transferredBytes;
            TotalBytes = totalBytes;
        }

        public long TransferredBytes { get; }
        public long TotalBytes { get; }
    }

    public class TftpTransferError
    {
        private readonly string text;

        public TftpTransferError(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class TftpClient
    {
        private const int DefaultServerPort = 69;
        private readonly IPEndPoint server;

        public TftpClient(IPAddress ip)
        {
            server = new IPEndPoint(ip, DefaultServerPort);
        }

        public ITftpTransfer Upload(string filename)
        {
            return new WriteTransfer(server, filename);
        }
    }

    internal class WriteTransfer : ITftpTransfer
    {
        private const int BlockSize = 512;
        private const int TimeoutMs = 2000;
        private const int Retries = 3;
        private const byte OpWrq = 2, OpData = 3, OpAck = 4, OpError = 5;

        private readonly IPEndPoint server;
        private readonly string filename;
        private readonly UdpClient socket;
        private int ended;

        public event TftpProgressHandler OnProgress;
        public event TftpEventHandler OnFinished;
        public event TftpErrorHandler OnError;

        public TftpTransferMode TransferMode { get; set; } = TftpTransferMode.octet;

        public WriteTransfer(IPEndPoint server, string filename)
        {
            this.server = server;
            this.filename = filename;
            socket = new UdpClient(new IPEndPoint(server.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0));
            socket.Client.ReceiveTimeout = TimeoutMs;
        }

        public void Start(Stream data)
        {
            new Thread(() => Run(data)) { IsBackground = true }.Start();
        }

        private void Run(Stream data)
        {
            try
            {
                long total = data.CanSeek ? data.Length - data.Position : -1;
                // The server answers the request from its own port (its transfer ID); the rest of the
                // transfer goes there.
                IPEndPoint peer = Exchange(Request(), server, 0, true);
                long sent = 0;
                var buffer = new byte[BlockSize];
                ushort block = 0;
                int count;
                do
                {
                    count = Fill(data, buffer);
                    block++;
                    var packet = new byte[4 + count];
                    packet[1] = OpData;
                    packet[2] = (byte)(block >> 8);
                    packet[3] = (byte)block;
                    Array.Copy(buffer, 0, packet, 4, count);
                    Exchange(packet, peer, block, false);
                    sent += count;
                    OnProgress?.Invoke(this, new TftpTransferProgress(sent, total));
                } while (count == BlockSize);
                End(null);
            }
            catch (Exception ex)
            {
                End(ex.Message);
            }
        }

        private byte[] Request()
        {
            var request = Encoding.ASCII.GetBytes("\0\0" + filename + "\0" + TransferMode + "\0");
            request[1] = OpWrq;
            return request;
        }

        private static int Fill(Stream data, byte[] buffer)
        {
            int count = 0, n;
            while (count < buffer.Length && (n = data.Read(buffer, count, buffer.Length - count)) > 0)
            {
                count += n;
            }
            return count;
        }

        /// <summary>
        /// Sends a packet and waits for its ACK, sending it again on each time-out; returns where the
        /// ACK came from.
        /// </summary>
        private IPEndPoint Exchange(byte[] packet, IPEndPoint to, ushort block, bool anyPort)
        {
            for (int attempt = 0; attempt <= Retries; attempt++)
            {
                socket.Send(packet, packet.Length, to);
                var deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMs);
                while (DateTime.UtcNow < deadline)
                {
                    IPEndPoint from = null;
                    byte[] reply;
                    try
                    {
                        reply = socket.Receive(ref from);
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                        break;
                    }
                    if (!from.Address.Equals(to.Address) || (!anyPort && from.Port != to.Port) || reply.Length < 4)
                    {
                        continue;
                    }
                    ushort op = (ushort)(reply[0] << 8 | reply[1]);
                    ushort number = (ushort)(reply[2] << 8 | reply[3]);
                    if (op == OpError)
                    {
                        throw new IOException($"TFTP error {number}: {Encoding.ASCII.GetString(reply, 4, reply.Length - 4).TrimEnd('\0')}");
                    }
                    if (op == OpAck && number == block)
                    {
                        return from;
                    }
                }
            }
            throw new TimeoutException($"TFTP time-out: no answer from {to}");
        }

        private void End(string error)
        {
            if (Interlocked.Exchange(ref ended, 1) != 0)
            {
                return;
            }
            if (error == null)
            {
                OnFinished?.Invoke(this);
            }
            else
            {
                OnError?.Invoke(this, new TftpTransferError(error));
            }
        }

        public void Dispose()
        {
            socket.Dispose();
        }
    }
}
