/*
 * Connects to a device over TFTP or FTP, uploads a stream to it and disconnects, reporting status
 * through an Enet_Transfer_Progress object. ConnectAsync returns either a TftpClient or an FTP
 * client as a plain object, and UploadAsync and DisconnectAsync choose their path by testing that
 * object's runtime type. FTP uploads are awaited directly. TFTP uploads are started and then
 * waited on through a static event that the transfer's finish and error handlers signal, while a
 * static field hands the caller's progress object to those handlers. FTP login goes through a
 * client subclass that may answer a JSON greeting with a SHA-256 hash of seed, user name and
 * password.
 */
using System;
using System.Threading.Tasks;
using FluentFTP;
using System.IO;
using System.Net;
using Tftp.Net;
using System.Threading;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace ENET
{
    public class FTP_TFTP
    {
        /// <summary>
        /// Shared by every TFTP upload, so only one TFTP transfer can be waited on at a time.
        /// OnFinished and OnError both set it, so exactly one of them must fire per transfer or
        /// UploadAsync never completes.
        /// </summary>
        static readonly AutoResetEvent TransferFinishedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Holds the progress object of the current TFTP upload so the static transfer handlers can
        /// report to it; UploadAsync sets it and DisconnectAsync clears it for a TFTP client, and
        /// while it is null the handlers update nothing.
        /// </summary>
        private static object _progressObject = null;

        public static async Task<object> ConnectAsync(string IP, string username, string password, Enet_Transfer_Progress.EnTransferProtocol transferProtocol, Enet_Transfer_Progress progress)
        {
            switch (transferProtocol)
            {
                case Enet_Transfer_Progress.EnTransferProtocol.TFTP:
                    // Nothing is sent over the network here; IPAddress.Parse throws on a malformed
                    // address, and the credentials are not used for TFTP.
                    return new TftpClient(IPAddress.Parse(IP));
                case Enet_Transfer_Progress.EnTransferProtocol.FTP:
                    const int timeout = 5000;

                    bool abortDueToException = false;
                    const int FtpConnectRetryCount = 2;
                    FluentFTP.FtpClient ftpClient = null;
                    // Runs at most two attempts, stopping early once a connected client exists or
                    // a failure has been marked as final.
                    for (int i = 0; i < FtpConnectRetryCount && ftpClient == null && !abortDueToException; i++)
                    {
                        try
                        {
                            ftpClient = new FtpClient_SHA256Login(IP)
                            {
                                Credentials = new NetworkCredential(username, password),
                                ConnectTimeout = timeout,
                                ReadTimeout = timeout,
                                DataConnectionConnectTimeout = timeout,
                                DataConnectionReadTimeout = timeout,
                                RetryAttempts = 1,
                            };

                            // The token cancels the connect after 5000 ms, independent of the
                            // client's own timeout properties.
                            var cts = new CancellationTokenSource(timeout);
                            await ftpClient.ConnectAsync(cts.Token);

                            // A connect that returns without an exception but leaves the client
                            // unconnected counts as a failed attempt, so the loop tries again.
                            if (!ftpClient.IsConnected)
                            {
                                ftpClient.Dispose();
                                ftpClient = null;
                            }
                        }
                        catch (FtpAuthenticationException ex)
                        {
                            // Rejected credentials would fail the same way on a retry, so the
                            // error is reported and the loop is stopped.
                            progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Error;
                            progress.Feedback = ex.Message;
                            progress.IssueUpdate();

                            abortDueToException = true;
                            ftpClient?.Dispose();
                            ftpClient = null;
                        }
                        catch (ObjectDisposedException)
                        {
                            progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Error;
                            progress.Feedback = EthernetStrings.DisposedError;
                            progress.IssueUpdate();

                            abortDueToException = true;
                            ftpClient?.Dispose();
                            ftpClient = null;
                        }
                        catch (Exception)
                        {
                            // Any other failure is silent and only uses up an attempt; if both
                            // attempts end here, null is returned with no progress update.
                            ftpClient?.Dispose();
                            ftpClient = null;
                        }
                    }
                    return ftpClient;
            }
            // Reached for any protocol value other than TFTP or FTP.
            return null;
        }

        public static async Task UploadAsync(object client, string targetUri, Stream stream, Enet_Transfer_Progress progress)
        {
            if (client is FluentFTP.FtpClient ftpClient)
            {
                try
                {
                    // An existing remote file is overwritten, and progress.FtpCallback receives
                    // FluentFTP's progress reports during the upload.
                    await ftpClient.UploadAsync(stream, targetUri, FtpRemoteExists.Overwrite, false, progress.FtpCallback);
                    progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Success;
                }
                catch (Exception ex)
                {
                    // On failure the client is disconnected and disposed, so the caller must
                    // connect again before another upload; the finally still reports the error if
                    // disconnecting throws, and that exception then propagates to the caller.
                    try
                    {
                        await ftpClient.DisconnectAsync();
                        ftpClient.Dispose();
                    }
                    finally
                    {
                        progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Error;
                        progress.Feedback = ex.Message;
                        progress.IssueUpdate();
                    }
                }
            }
            else if (client is TftpClient tftpClient)
            {
                // Must be set before Start so that the first progress event already finds the
                // caller's progress object.
                _progressObject = progress;

                // Start an upload.
                ITftpTransfer transfer = tftpClient.Upload(targetUri);
                transfer.OnProgress += new TftpProgressHandler(transfer_OnProgress);
                transfer.OnFinished += new TftpEventHandler(transfer_OnFinished);
                transfer.OnError += new TftpErrorHandler(transfer_OnError);

                // Octet mode sends the stream's bytes unchanged, with no line-ending conversion.
                transfer.TransferMode = TftpTransferMode.octet;

                transfer.Start(stream);

                // Wait for the transfer to finish.
                await Task.Run(() => TransferFinishedEvent.WaitOne());
                transfer.Dispose();
            }
        }

        public static async Task DisconnectAsync(object client)
        {
            switch (client)
            {
                case FluentFTP.FtpClient ftpClient:
                    // A client that is already disconnected is returned from without being
                    // disposed.
                    if (!ftpClient.IsConnected)
                    {
                        return;
                    }

                    try
                    {
                        await ftpClient.DisconnectAsync();
                        ftpClient.Dispose();
                    }
                    // Ignore errors while disconnecting and disposing
                    catch { }
                    break;
                case TftpClient tftpClient:
                    // A TftpClient has no connection to close, so only the shared progress
                    // reference is dropped.
                    _progressObject = null;
                    break;
            }
        }

        private static void transfer_OnProgress(ITftpTransfer transfer, TftpTransferProgress tftpProgress)
        {
            if (_progressObject is Enet_Transfer_Progress progress)
            {
                try
                {
                    // Example: 512 of 2048 bytes gives 25. Float division does not throw, so a
                    // TotalBytes of 0 yields infinity or NaN instead of reaching the catch.
                    progress.Progress = (float)tftpProgress.TransferredBytes / (float)tftpProgress.TotalBytes * 100;

                    progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Inprogress;
                    progress.IssueUpdate();
                }
                catch
                {
                    // -1 marks the progress as unknown when setting the value or issuing the
                    // update throws.
                    progress.Progress = -1;
                    progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Inprogress;
                    progress.IssueUpdate();
                }
            }
        }

        private static void transfer_OnFinished(ITftpTransfer transfer)
        {
            if (_progressObject is Enet_Transfer_Progress progress)
            {
                progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Success;
                progress.Progress = 100;
                progress.IssueUpdate();
            }
            // Set runs even when no progress object is present, so the waiting UploadAsync is
            // released in every case.
            TransferFinishedEvent.Set();
        }

        private static void transfer_OnError(ITftpTransfer transfer, TftpTransferError error)
        {
            if (_progressObject is Enet_Transfer_Progress progress)
            {
                progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Error;
                // The error's string form becomes the feedback text shown through the progress
                // object.
                progress.Feedback = error.ToString();
                progress.IssueUpdate();
            }
            TransferFinishedEvent.Set();
        }
    }

    /// <summary>
    /// Shape of the JSON a device may send as its connect greeting; an err of 0 means a seed is
    /// supplied for hashed login.
    /// </summary>
    public class EthernetHandshakeData
    {
        public int err { get; set; }
        public string status { get; set; }
        public string seed { get; set; }
    }

    public class FtpClient_SHA256Login : FluentFTP.FtpClient
    {
        public FtpClient_SHA256Login(string host) : base(host)
        {}

        protected override Task AuthenticateAsync(string userName, string password, string account, CancellationToken token)
        {
            EthernetHandshakeData handshake = null;
            var reply = HandshakeReply; // It's the last FTP reply we recieved on a connect attempt!
            try
            {
                // A greeting that is not valid JSON throws here, and the exception is swallowed so
                // handshake stays null and a plain login follows.
                handshake = Newtonsoft.Json.JsonConvert.DeserializeObject<EthernetHandshakeData>(reply.Message);
            }
            catch { }

            // Not a userName + password handshake - simply log in...
            if (handshake == null)
            {
                return base.AuthenticateAsync(userName, password, account, token);
            }

            if (handshake.err == 0)
            {
                // Example: seed "ab", user "u" and password "p" give the text "abup";
                // Encoding.ASCII turns any non-ASCII character into '?' before hashing.
                string textWithoutHash = handshake.seed + userName + password;
                SHA256Managed hashGenerator = new SHA256Managed();
                // BitConverter produces uppercase hex pairs joined by dashes; removing the dashes
                // leaves 64 hex characters, which are sent as both the user name and the password.
                string hash = BitConverter.ToString(hashGenerator.ComputeHash(Encoding.ASCII.GetBytes(textWithoutHash))).Replace("-", "");
                hashGenerator.Dispose();
                return base.AuthenticateAsync(hash, hash, account, token);
            }
            else
            {
                // Unknown error - don't answer the handshake, log in with empty credentials
                return base.AuthenticateAsync("", "", account, token);
            }
        }
    }
}
