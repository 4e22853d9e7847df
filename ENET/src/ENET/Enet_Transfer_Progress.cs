/*
 * A mutable snapshot of one transfer's state, shared by the transfer code. Callers set fields and
 * then call IssueUpdate, which raises ProgressUpdate with this object as sender and null event
 * args. Reset returns every field to its idle default.
 */
using FluentFTP;
using System;

namespace ENET //ReSharper disable once CheckNamespace
{
    public class Enet_Transfer_Progress
    {
        public enum EnTransferStatus
        {
            Idle,
            Init,
            Inprogress,
            Error,
            Success
        }

        public enum EnTransferProtocol
        {
            None,
            TFTP,
            FTP
        }

        public event EventHandler ProgressUpdate;

        /// <summary>
        /// Set only for FTP; the FTP code forwards percentage, ETA and speed into this object
        /// through it.
        /// </summary>
        public Progress<FtpProgress> FtpCallback;

        public Enet_Transfer_Progress(EventHandler progressUpdate)
        {
            // Reset runs before the handler is stored, so building the object raises no event.
            Reset();
            ProgressUpdate = progressUpdate;
        }

        public double Progress { get; set; }
        public int FileNumber { get; set; }
        public string Feedback { get; set; }
        public EnTransferStatus TransferStatus { get; set; }
        public string TransferDescription { get; set; }
        public TimeSpan ETA { get; set; }
        public string TransferSpeed { get; set; }

        public void IssueUpdate()
        {
            ProgressUpdate?.Invoke(this, null);
        }

        public void Reset()
        {
            // -1 marks that no progress value and no file are set yet.
            Progress = -1;
            FileNumber = -1;
            Feedback = null;
            TransferStatus = EnTransferStatus.Idle;
            TransferDescription = null;
            ETA = TimeSpan.Zero;
            TransferSpeed = null;
        }
    }
}
