/*
 * Runs firmware updates and plain file uploads to a device over FTP or TFTP, and reports each
 * stage through one progress object that raises the caller's ProgressUpdate handler.
 * ProgrammingTransfer reads an update file, connects through FTP_TFTP, uploads a generated
 * key=value config stream and then the decoded firmware payload, and disconnects. FileTransfer
 * uploads any file unchanged. The progress object is kept in a field, is Reset before each
 * reported stage, and its TransferStatus is read after each upload to decide whether to go on.
 * Programming_Transfer wraps ProgrammingTransfer for callers that either block or do not wait.
 */
using FluentFTP;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace

namespace ENET
{
    /// <summary>
    /// Holds all the methods for performing updates on an ENET.
    /// </summary>
    public class ENET_Program
    {
        // variables used during transfer
        private readonly string password;
        private readonly string username;
        private readonly string ipAddress;

        /// <summary>
        /// Chosen at construction; it selects the progress callback and the config line endings,
        /// and it is passed to every connect call.
        /// </summary>
        private readonly Enet_Transfer_Progress.EnTransferProtocol transferProtocol;
        /// <summary>
        /// Created on first use and then shared by connect, upload and status checks, so every
        /// stage reads and writes the same status fields.
        /// </summary>
        private Enet_Transfer_Progress enet_FTP_Progress;

        /// <summary>
        /// Handed to each progress object when it is built, so subscribers added later are not seen
        /// by a progress object that already exists.
        /// </summary>
        public event EventHandler ProgressUpdate;

        /// <summary>
        /// Builds a progress object bound to ProgressUpdate and, for FTP only, attaches a FluentFTP
        /// progress adapter. With None the FtpCallback field keeps its default of null.
        /// </summary>
        private Enet_Transfer_Progress InitProgressReporting()
        {
            var Progress = new Enet_Transfer_Progress(ProgressUpdate);

            switch (transferProtocol)
            {
                case Enet_Transfer_Progress.EnTransferProtocol.TFTP:
                    Progress.FtpCallback = null;
                    break;
                case Enet_Transfer_Progress.EnTransferProtocol.FTP:
                    // Progress<T> captures the synchronization context current when this line
                    // runs, so callbacks are posted there rather than run on the upload thread.
                    Progress.FtpCallback = new Progress<FtpProgress>(progress =>
                    {
                        // Progress<T> posts this callback, so it may run after the upload has
                        // ended: it leaves the status as the transfer set it.
                        Progress.Progress = progress.Progress;
                        Progress.ETA = progress.ETA;
                        Progress.TransferSpeed = progress.TransferSpeedToString();
                        Progress.IssueUpdate();
                    });
                    break;
            }

            return Progress;
        }

        /// <summary>
        /// Only stores the connection settings; no connection is made until a transfer method runs.
        /// </summary>
        public ENET_Program(string ipAddress, string userName, string password,
            Enet_Transfer_Progress.EnTransferProtocol transferProtocol)
        {
            username = userName;
            this.password = password;
            this.ipAddress = ipAddress;
            this.transferProtocol = transferProtocol;
        }

        /// <summary>
        /// Wrapper for the async file loading code
        /// Mainly used as a wrapper so that the form fill call above returns immediately.
        /// </summary>
        public void Programming_Transfer(string filename, bool waitForResult = true)
        {
            // When true, the caller blocks until the transfer ends, and any exception reaches it
            // wrapped in an AggregateException. The returned progress object is discarded either
            // way.
            if (waitForResult)
            {
                Task.Run(async () => { await ProgrammingTransfer(filename); }).Wait();
            }
            else
            {
                // The task is not stored, so the caller learns the outcome only through
                // ProgressUpdate events.
                Task.Run(async () => { await ProgrammingTransfer(filename); });
            }
        }

        /// <summary>
        /// Does the actual loading of the file
        /// 1. Connect to remote device
        /// 2. Loads config/status file to ENET
        /// 3. Loads AES file to ENET
        ///
        /// progress updates throughout the programcall
        /// </summary>
        public async Task<Enet_Transfer_Progress> ProgrammingTransfer(string filename)
        {
            // Null is returned, with no progress event raised, for an empty name or any extension
            // other than the two update formats.
            if (string.IsNullOrEmpty(filename)) return null;
            string ext = Path.GetExtension(filename);

            switch (ext)
            {
                case ".upgas":
                case ".upga":
                    break;
                default:
                    return null;
            }

            // Reused on later calls, so Reset below is what clears values left by an earlier
            // transfer.
            if (enet_FTP_Progress == null)
            {
                enet_FTP_Progress = InitProgressReporting();
            }

            var localFileName = filename;

            PrintDebug("Start");

            // Each of the three updates starts from Reset so that no field leaks into the next
            // one. FileNumber -1 carries the connecting message, 1 announces the firmware file and
            // 0 the session config, the same numbers used for the two uploads below.
            enet_FTP_Progress.Reset();
            enet_FTP_Progress.FileNumber = -1;
            enet_FTP_Progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Init;
            enet_FTP_Progress.Feedback = EthernetStrings.Connecting;
            enet_FTP_Progress.IssueUpdate();

            enet_FTP_Progress.Reset();
            enet_FTP_Progress.FileNumber = 1;
            enet_FTP_Progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Init;
            enet_FTP_Progress.TransferDescription = EthernetStrings.FirmwareFile;
            enet_FTP_Progress.IssueUpdate();

            enet_FTP_Progress.Reset();
            enet_FTP_Progress.FileNumber = 0;
            enet_FTP_Progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Init;
            enet_FTP_Progress.TransferDescription = EthernetStrings.SessionConfig;
            enet_FTP_Progress.IssueUpdate();

            // .Result blocks this task until the connection attempt finishes. The client is typed
            // as object because its type depends on the protocol.
            object client = FTP_TFTP.ConnectAsync(ipAddress, username, password, transferProtocol,
                enet_FTP_Progress).Result;

            if (client == null)
            {
                if (enet_FTP_Progress.TransferStatus != Enet_Transfer_Progress.EnTransferStatus.Error)
                {
                    // will already be updated when it couldn't connect
                    enet_FTP_Progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Error;
                    enet_FTP_Progress.Feedback = EthernetStrings.ConnectionFailure;
                    enet_FTP_Progress.IssueUpdate();
                }
                return enet_FTP_Progress;
            }

            // Parses the update file again to get its FLASH record; a .upgas file is read through
            // EnetFile.OpenEthernetFile.
            var upgas = new EnetFile(localFileName);
            var Details = upgas.Details;

            // The config is built in memory and never written to disk.
            var CfgStream = new MemoryStream();

            using (var writer = new StreamWriter(CfgStream))
            {
                // Fix the //n or \r\n
                string newLine = "";
                // TFTP gets CRLF and FTP gets LF line endings. None writes the lines with no
                // separator, and any value outside the enum throws.
                switch (transferProtocol)
                {
                    default:
                        throw new ArgumentOutOfRangeException();
                    case Enet_Transfer_Progress.EnTransferProtocol.None:
                        break;
                    case Enet_Transfer_Progress.EnTransferProtocol.TFTP:
                        newLine = "\r\n";
                        break;
                    case Enet_Transfer_Progress.EnTransferProtocol.FTP:
                        newLine = "\n";
                        break;
                }

                // Argument 0 is the line ending and argument 1 the value, so each call writes one
                // "name=value" line, such as "type=APP" followed by the chosen newline.
                writer.Write("type={1}{0}", newLine, "APP");
                // Size is stored as hex text and written in decimal, for example "1A0" becomes
                // size=416. Text that is not hex throws here, after the connection is open.
                var fwSize = Convert.ToInt32(Details.Size, 16);
                writer.Write("size={1}{0}", newLine, fwSize);
                writer.Write("key={1}{0}", newLine, Details.key);
                writer.Write("signatureA={1}{0}", newLine, Details.SigA);
                writer.Write("signatureB={1}{0}", newLine, Details.SigB);

                // since FTP maybe over upgraded ENET or controller, it used by the cfg loader to determine version numbers etc
                if (transferProtocol == Enet_Transfer_Progress.EnTransferProtocol.FTP)
                {
                    // These version lines are written only for FTP; a TFTP config holds just type,
                    // size, key and the two signatures.
                    var appVersion = Details.APP_Version;
                    var appType = Details.type;
                    writer.Write("HW_Version={1}{0}", newLine, Details.HW_Version);
                    writer.Write("PBL_Version={1}{0}", newLine, Details.PBL_Version);
                    writer.Write("APP_Version={1}{0}", newLine, appVersion);
                    writer.Write("LANChip={1}{0}", newLine, Details.LAN_Type);
                    writer.Write("Protocol={1}{0}", newLine, appType);
                }

                // The final marker has no line ending after it.
                writer.Write("EOF");
                writer.Flush();
                // The writer has advanced the stream to its end, so it is rewound to let the
                // upload read from the first byte.
                CfgStream.Seek(0, SeekOrigin.Begin);

                // Push the Header to the network for and wait for the AES encode
                enet_FTP_Progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Inprogress;
                enet_FTP_Progress.Feedback = EthernetStrings.PreparingTarget;
                enet_FTP_Progress.IssueUpdate();

                // The upload runs inside the using block because disposing the StreamWriter also
                // closes CfgStream.
                await FTP_TFTP.UploadAsync(client, EthernetStrings.Cfg_Filename, CfgStream, enet_FTP_Progress);
            }

            // The upload is given the shared progress object, and its TransferStatus is checked
            // here before the firmware is sent.
            if (enet_FTP_Progress.TransferStatus == Enet_Transfer_Progress.EnTransferStatus.Error)
            {
                enet_FTP_Progress.IssueUpdate();
                return enet_FTP_Progress;
            }

            // FileNumber changes from 0 to 1 here, which moves progress reporting from the config
            // entry to the firmware entry.
            enet_FTP_Progress.Reset();
            enet_FTP_Progress.FileNumber = 1;
            enet_FTP_Progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Inprogress;
            enet_FTP_Progress.TransferDescription = EthernetStrings.FirmwareFile;
            enet_FTP_Progress.Feedback = EthernetStrings.SendingFirmware;
            enet_FTP_Progress.IssueUpdate();

            // Load the main firmware in
            var aesReProgrammingFile = new MemoryStream(Convert.FromBase64String(Details.Value));

            PrintDebug("AES Start");
            await FTP_TFTP.UploadAsync(client, EthernetStrings.Aes_Filename, aesReProgrammingFile, enet_FTP_Progress);
            PrintDebug("AES Complete");

            // Disconnects whatever the upload status is; no further update is issued after a
            // failed firmware upload.
            await FTP_TFTP.DisconnectAsync(client);

            // The final Complete update is sent only if the status after the upload is still
            // Success; any other status stays as the upload left it.
            if (enet_FTP_Progress.TransferStatus == Enet_Transfer_Progress.EnTransferStatus.Success)
            {
                enet_FTP_Progress.Reset();
                enet_FTP_Progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Success;
                enet_FTP_Progress.FileNumber = -1;
                enet_FTP_Progress.Feedback = EthernetStrings.Complete;
                enet_FTP_Progress.IssueUpdate();
            }

            PrintDebug("Finished");
            return enet_FTP_Progress;
        }

        /// <summary>
        /// Uploads any file byte for byte under its bare file name, with no extension check and no
        /// config file, and returns nothing to the caller.
        /// </summary>
        public async Task FileTransfer(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return;

            var localFileName = filename;
            // Only the name part is used as the remote file name, so the local directory is not
            // sent.
            var fileName = System.IO.Path.GetFileName(filename);

            PrintDebug("Start");

            if (enet_FTP_Progress == null)
            {
                enet_FTP_Progress = InitProgressReporting();
            }

            // Replaces any progress object left from an earlier call, so its FtpCallback is
            // created again here.
            enet_FTP_Progress = InitProgressReporting();

            //update initial progress
            enet_FTP_Progress.Reset();
            enet_FTP_Progress.FileNumber = -1;
            enet_FTP_Progress.Feedback = EthernetStrings.Connecting;
            enet_FTP_Progress.IssueUpdate();

            //update progress for settings file upload
            enet_FTP_Progress.Reset();
            enet_FTP_Progress.FileNumber = 0;
            enet_FTP_Progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Inprogress;
            enet_FTP_Progress.TransferDescription = EthernetStrings.FileTransfer;
            enet_FTP_Progress.IssueUpdate();

            object client = FTP_TFTP.ConnectAsync(ipAddress, username, password, transferProtocol,
                enet_FTP_Progress).Result;

            // Returns without any failure update of its own, so subscribers see only what the
            // connect call reported.
            if (client == null)
            {
                return;
            }

            enet_FTP_Progress.Reset();
            enet_FTP_Progress.FileNumber = 0;
            enet_FTP_Progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Inprogress;
            enet_FTP_Progress.TransferDescription = EthernetStrings.FileTransfer;
            enet_FTP_Progress.Feedback = EthernetStrings.SendingFirmware;
            enet_FTP_Progress.IssueUpdate();

            // The whole file is read into memory before the upload begins.
            var FileStream = new MemoryStream(File.ReadAllBytes(localFileName));

            await FTP_TFTP.UploadAsync(client, fileName, FileStream, enet_FTP_Progress);

            await FTP_TFTP.DisconnectAsync(client);

            // As in ProgrammingTransfer, Complete is reported only when the upload left the status
            // at Success.
            if (enet_FTP_Progress.TransferStatus == Enet_Transfer_Progress.EnTransferStatus.Success)
            {
                enet_FTP_Progress.Reset();
                enet_FTP_Progress.TransferStatus = Enet_Transfer_Progress.EnTransferStatus.Success;
                enet_FTP_Progress.FileNumber = -1;
                enet_FTP_Progress.Feedback = EthernetStrings.Complete;
                enet_FTP_Progress.IssueUpdate();
            }

            PrintDebug("Finished");
        }

        private void PrintDebug(string debug)
        {
            // Uses UTC time to the millisecond with invariant formatting. Debug.WriteLine is
            // compiled only into builds that define DEBUG.
            var timestamp = DateTime.UtcNow.ToString("MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            Debug.WriteLine($"{timestamp} {debug}");
        }
    }
}
