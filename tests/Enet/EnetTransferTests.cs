/*
 * Runs the module's firmware upload end to end against servers on the loopback address. Each test
 * writes an .upga file into a temporary folder, starts a local FTP or TFTP server and runs
 * ENET_Program through the Transfer helper. It then checks the last progress report together with
 * what the server stored. Sha256FtpServer runs an external Python FTP server whose root folder is
 * read back from disk, while TftpTestServer stores write requests in memory from its own thread.
 * Each server is created before Transfer runs and is disposed by the using declarations when the
 * test ends.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using ENET;
using Xunit;

namespace Tests.Enet
{
    /// <summary>
    /// Firmware transfer to local servers on 127.0.0.1 at the ports the module's clients use (FTP 21,
    /// TFTP 69): the tests run as root, as CI does.
    /// </summary>
    public class EnetTransferTests
    {
        /// <summary>
        /// 1024 bytes, so a TFTP upload of it fills two 512-byte blocks; i * 7 wraps into a byte,
        /// e.g. i = 40 gives 280, stored as 24.
        /// </summary>
        private static readonly byte[] Firmware = Enumerable.Range(0, 1024).Select(i => (byte)(i * 7)).ToArray();

        /// <summary>
        /// Only the sender of the latest ProgressUpdate is kept, so the result is the final status,
        /// or null if no report was raised. Programming_Transfer is called synchronously, and the
        /// sleep after it lets late reports land before the value is returned.
        /// </summary>
        private static Enet_Transfer_Progress Transfer(string file, string password, Enet_Transfer_Progress.EnTransferProtocol protocol)
        {
            Enet_Transfer_Progress last = null;
            var program = new ENET_Program("127.0.0.1", "admin", password, protocol);
            program.ProgressUpdate += (sender, e) => last = (Enet_Transfer_Progress)sender;
            program.Programming_Transfer(file);
            // Progress reports posted by the FTP upload may still come in.
            Thread.Sleep(300);
            return last;
        }

        [Fact]
        public void FtpTransferWithSha256LoginSendsHeaderAndFirmware()
        {
            using var folder = new UpgaFolder();
            using var server = new Sha256FtpServer("admin", "secret");
            // The version text given here comes back verbatim as the APP_Version line of the
            // uploaded config.
            var file = folder.Write("fw.upga", "1.23 4 42", firmware: Firmware);

            var progress = Transfer(file, "secret", Enet_Transfer_Progress.EnTransferProtocol.FTP);

            Assert.Equal((Enet_Transfer_Progress.EnTransferStatus.Success, "Complete"), (progress.TransferStatus, progress.Feedback));
            // The FTP header uses LF line endings, carries the HW_Version through Protocol lines
            // and ends in EOF with no trailing newline.
            Assert.Equal("type=APP\nsize=1024\nkey=7\nsignatureA=A1\nsignatureB=B2\nHW_Version=411\nPBL_Version=1.02\n" +
                         "APP_Version=1.23 4 42\nLANChip=LAN9\nProtocol=Ethernet/IP\nEOF",
                File.ReadAllText(Path.Combine(server.Root, "Config File")));
            Assert.Equal(Firmware, File.ReadAllBytes(Path.Combine(server.Root, "Application Firmware")));
        }

        [Fact]
        public void FtpTransferWithWrongPasswordEndsInError()
        {
            using var folder = new UpgaFolder();
            using var server = new Sha256FtpServer("admin", "secret");

            var progress = Transfer(folder.Write("fw.upga", "1.23 4 42"), "wrong", Enet_Transfer_Progress.EnTransferProtocol.FTP);

            Assert.Equal(Enet_Transfer_Progress.EnTransferStatus.Error, progress.TransferStatus);
            Assert.Equal("Login incorrect.", progress.Feedback);
            // A refused login must leave the server root empty, so nothing was written before the
            // error.
            Assert.Empty(Directory.GetFiles(server.Root));
        }

        [Fact]
        public void TftpTransferSendsCrLfHeaderAndFirmware()
        {
            using var folder = new UpgaFolder();
            using var server = new TftpTestServer();
            var file = folder.Write("fw.upga", "1.23 4 42", firmware: Firmware);

            var progress = Transfer(file, "", Enet_Transfer_Progress.EnTransferProtocol.TFTP);

            Assert.Equal((Enet_Transfer_Progress.EnTransferStatus.Success, "Complete"), (progress.TransferStatus, progress.Feedback));
            // Over TFTP the same header uses CRLF endings and stops after the signature lines,
            // unlike the FTP header.
            Assert.Equal("type=APP\r\nsize=1024\r\nkey=7\r\nsignatureA=A1\r\nsignatureB=B2\r\nEOF",
                Encoding.ASCII.GetString(server.Files["Config File"]));
            Assert.Equal(Firmware, server.Files["Application Firmware"]);
        }

        [Fact]
        public void TftpErrorOnHeaderEndsInErrorWithoutSendingFirmware()
        {
            using var folder = new UpgaFolder();
            using var server = new TftpTestServer(refuse: "Config File");

            var progress = Transfer(folder.Write("fw.upga", "1.23 4 42"), "", Enet_Transfer_Progress.EnTransferProtocol.TFTP);

            Assert.Equal(Enet_Transfer_Progress.EnTransferStatus.Error, progress.TransferStatus);
            Assert.Contains("Access violation", progress.Feedback);
            // Refusing the header must stop the transfer before the firmware is sent, so no file
            // is stored at all.
            Assert.Empty(server.Files);
        }
    }

    /// <summary>Debian's pyftpdlib with the seed banner and SHA256 login (sha256_ftp_server.py) on 127.0.0.1:21.</summary>
    internal sealed class Sha256FtpServer : IDisposable
    {
        private const string Python = "/usr/bin/python3";
        public readonly string Root = Directory.CreateTempSubdirectory("enetftp").FullName;
        private readonly Process process;

        /// <summary>
        /// CallerFilePath resolves to the calling test's source path, so the Python script is found
        /// next to that file. The constructor blocks for up to ten seconds until the script prints
        /// the line ready; otherwise it kills the process, puts its stderr into the exception
        /// message and removes the temporary root.
        /// </summary>
        public Sha256FtpServer(string user, string password, [CallerFilePath] string caller = "")
        {
            var script = Path.Combine(Path.GetDirectoryName(caller), "sha256_ftp_server.py");
            process = Process.Start(new ProcessStartInfo(Python)
            {
                ArgumentList = { script, "21", Root, user, password },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            var ready = process.StandardOutput.ReadLineAsync();
            if (!ready.Wait(TimeSpan.FromSeconds(10)) || ready.Result != "ready")
            {
                process.Kill();
                string error = process.StandardError.ReadToEnd();
                Dispose();
                throw new InvalidOperationException("The FTP test server did not start (needs python3-pyftpdlib: " +
                    "apt-get install python3-pyftpdlib, and root for port 21): " + error);
            }
        }

        /// <summary>
        /// Waits for the process to exit before deleting Root together with everything uploaded
        /// into it.
        /// </summary>
        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
            process.Dispose();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>A TFTP server on 127.0.0.1:69 that takes octet write requests, each on a port of its own.</summary>
    internal sealed class TftpTestServer : IDisposable
    {
        /// <summary>
        /// Filled by the server thread and read by the tests, hence a concurrent dictionary keyed
        /// by requested file name.
        /// </summary>
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        private readonly UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 69));
        private readonly string refuse;
        private volatile bool stopped;
        private readonly Thread thread;

        public TftpTestServer(string refuse = null)
        {
            this.refuse = refuse;
            // The 200 ms timeout makes Receive throw regularly, so the loop rechecks stopped and
            // Dispose's Join returns within about that time.
            listener.Client.ReceiveTimeout = 200;
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        private void Serve()
        {
            while (!stopped)
            {
                IPEndPoint client = null;
                byte[] request;
                try
                {
                    request = listener.Receive(ref client);
                }
                catch (SocketException)
                {
                    continue;
                }
                // Bytes 0 and 1 hold the opcode; the rest splits on NUL into file name, mode and a
                // trailing empty entry.
                var fields = Encoding.ASCII.GetString(request, 2, request.Length - 2).Split('\0');
                // Each request gets a fresh ephemeral port for its whole exchange; the using
                // declaration disposes it at the end of every iteration, including after continue.
                using var transfer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                transfer.Client.ReceiveTimeout = 2000;
                // Anything but a write request (opcode 2) in octet mode, or the name given as
                // refuse, is answered with an error packet of opcode 5 and code 2 and nothing is
                // stored.
                if (request[1] != 2 || fields[1] != "octet" || fields[0] == refuse)
                {
                    var error = Encoding.ASCII.GetBytes("\0\u0005\0\u0002Access violation\0");
                    transfer.Send(error, error.Length, client);
                    continue;
                }
                var data = new MemoryStream();
                try
                {
                    // Each DATA block is answered by its ACK; a short block is the last one.
                    int size = 512;
                    // The ACK for block 0 answers the write request itself; each later pass
                    // acknowledges the DATA block just read, and once a block shorter than 512
                    // bytes is acknowledged the file is stored. The 1024-byte firmware arrives as
                    // two full blocks followed by a third, empty one that ends it, while the
                    // header fits in block 1.
                    for (ushort block = 0; ; block++)
                    {
                        var ack = new byte[] { 0, 4, (byte)(block >> 8), (byte)block };
                        transfer.Send(ack, ack.Length, client);
                        if (size < 512)
                        {
                            Files[fields[0]] = data.ToArray();
                            break;
                        }
                        var packet = transfer.Receive(ref client);
                        // The DATA header must carry opcode 3 and the next block number; anything
                        // else ends the transfer without storing the file.
                        if (!packet.Take(4).SequenceEqual(new byte[] { 0, 3, (byte)((block + 1) >> 8), (byte)(block + 1) }))
                        {
                            break;
                        }
                        size = packet.Length - 4;
                        data.Write(packet, 4, size);
                    }
                }
                catch (SocketException)
                {
                }
            }
        }

        /// <summary>
        /// stopped is volatile so the server thread sees it; Join waits for any running transfer to
        /// finish before the listener closes.
        /// </summary>
        public void Dispose()
        {
            stopped = true;
            thread.Join();
            listener.Dispose();
        }
    }
}
