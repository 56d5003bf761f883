// Part of the stand-in for EnterpriseDT.Net.Ftp.SecureFTPConnection (edtFTPnet/PRO): the result of
// BeginUploadFile and the progress reports the Forms controls show.
using System;
using System.Threading;

namespace EnterpriseDT.Net.Ftp
{
    /// <summary> The pending or finished upload handed out by BeginUploadFile. </summary>
    internal sealed class FTPAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private volatile bool _isCompleted;

        public FTPAsyncResult(object state)
        {
            AsyncState = state;
        }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            get { return _done; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return _isCompleted; }
        }

        /// <summary> The failure EndUploadFile rethrows, or null. </summary>
        public Exception Error { get; private set; }

        public void Complete(Exception error)
        {
            Error = error;
            _isCompleted = true;
            _done.Set();
        }
    }

    /// <summary> State of the running transfer; Finished with a null Error means it succeeded. </summary>
    internal sealed class FTPTransferProgressEventArgs : EventArgs
    {
        public FTPTransferProgressEventArgs(bool isUpload, string fileName)
        {
            IsUpload = isUpload;
            FileName = fileName;
            Length = -1;
        }

        public bool IsUpload { get; private set; }
        public string FileName { get; private set; }

        /// <summary> Size in bytes, -1 when unknown. </summary>
        public long Length { get; set; }
        public long Transferred { get; set; }
        public TimeSpan Elapsed { get; set; }
        public bool Finished { get; set; }
        public Exception Error { get; set; }
    }
}
