// Stand-in for EnterpriseDT.Net.Ftp.SecureFTPConnection (edtFTPnet/PRO), written from BelsaNex's
// callers: FTP and FTPS go through FluentFTP, SFTP through SSH.NET.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using EnterpriseDT.Util.Debug;
using FluentFTP.Exceptions;
using Renci.SshNet.Common;

namespace EnterpriseDT.Net.Ftp
{
    /// <summary>
    /// A connection to an FTP, FTPS or SFTP server: settings, connect/close, listing and file
    /// operations in the server's current folder, transfers with progress and cancel, and events.
    /// Calls are serialised; public events are raised on <see cref="ParentControl"/>'s thread when
    /// it has a handle.
    /// </summary>
    [DefaultEvent("Connected")]
    public class SecureFTPConnection : Component, INotifyPropertyChanged
    {
        #region Fields

        private const int TRANSFER_BUFFER_SIZE = 64 * 1024;
        private const int PROGRESS_INTERVAL_MILLISEC = 200;
        private const string SETTINGS_ROOT = "SecureFTPConnection";

        private readonly object _sessionLock = new object();
        private IFTPSession _session;
        private string _workingDirectory;
        private volatile bool _isTransferring;
        private volatile bool _cancelRequested;
        private int _backgroundJobs;
        private Exception _lastReportedError;

        private FileTransferProtocol _protocol = FileTransferProtocol.FTP;
        private string _serverAddress;
        private int? _serverPort;
        private string _userName;
        private string _password;
        private string _serverDirectory;
        private string _localDirectory;
        private SecureFTPServerValidationType _serverValidation = SecureFTPServerValidationType.None;
        private string _serverCommonName;
        private byte[] _clientPrivateKeyBytes;
        private readonly FTPSyncRules _defaultSyncRules = new FTPSyncRules();
        private Control _parentControl;

        #endregion

        #region Constructors

        public SecureFTPConnection()
        {
        }

        public SecureFTPConnection(IContainer container)
        {
            container.Add(this);
        }

        #endregion

        #region Events

        /// <summary> Raised after the connection is open and logged in. </summary>
        public event FTPConnectionEventHandler Connected;

        /// <summary> Raised after the connection was closed, by <see cref="Close"/> or by the server. </summary>
        public event FTPConnectionEventHandler Closed;

        /// <summary> Raised when the server accepted or refused the login. </summary>
        public event FTPLogInEventHandler LoggedIn;

        /// <summary> Raised when an operation failed (the method still throws). </summary>
        public event FTPErrorEventHandler Error;

        /// <summary> Raised before each upload; setting Cancel skips that file. </summary>
        public event FTPFileTransferEventHandler Uploading;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> Raised with PropertyChanged; Mono's data binding listens for these. </summary>
        public event EventHandler ServerAddressChanged;
        public event EventHandler UserNameChanged;
        public event EventHandler PasswordChanged;

        /// <summary> Log lines for the log view; raised on the calling thread. </summary>
        internal event Action<LogLevel, string> LogWritten;

        /// <summary> Commands sent and replies received; raised on the calling thread. </summary>
        internal event Action<string> CommandLogged;

        /// <summary> Progress of the running transfer; raised on the transferring thread. </summary>
        internal event EventHandler<FTPTransferProgressEventArgs> TransferProgress;

        /// <summary> A job started with <see cref="RunInBackground"/> ended; raised on its thread. </summary>
        internal event EventHandler BackgroundJobCompleted;

        #endregion

        #region Properties

        [Category("Connection"), Description("File transfer protocol to use."), DefaultValue(FileTransferProtocol.FTP)]
        public FileTransferProtocol Protocol
        {
            get { return _protocol; }
            set
            {
                if (SetField(ref _protocol, value, "Protocol") && !_serverPort.HasValue)
                {
                    OnPropertyChanged("ServerPort");
                }
            }
        }

        [Category("Connection"), Description("The domain-name or IP address of the server.")]
        public string ServerAddress
        {
            get { return _serverAddress; }
            set { SetField(ref _serverAddress, value, "ServerAddress"); }
        }

        /// <summary> The port set, or the protocol's usual one (21, 990 for implicit FTPS, 22 for SFTP); 0 restores that. </summary>
        [Category("Connection"), Description("Port on the server; 0 means the protocol's usual port.")]
        public int ServerPort
        {
            get { return _serverPort ?? DefaultPort(_protocol); }
            set
            {
                _serverPort = (value > 0) ? value : (int?)null;
                OnPropertyChanged("ServerPort");
            }
        }

        [Category("Connection"), Description("User-name of account on the server.")]
        public string UserName
        {
            get { return _userName; }
            set { SetField(ref _userName, value, "UserName"); }
        }

        [Category("Connection"), Description("Password of account on the server."), PasswordPropertyText(true)]
        public string Password
        {
            get { return _password; }
            set { SetField(ref _password, value, "Password"); }
        }

        /// <summary>
        /// The server's current folder while connected (setting it changes folder), otherwise the
        /// folder entered on the next connect; null stays in the login folder.
        /// </summary>
        [Category("Connection"), Description("Current/initial working directory on server.")]
        public string ServerDirectory
        {
            get { return _serverDirectory; }
            set
            {
                if (IsConnected && (value != null))
                {
                    ChangeWorkingDirectory(value);
                }
                else
                {
                    SetField(ref _serverDirectory, value, "ServerDirectory");
                }
            }
        }

        /// <summary> Local folder that relative local paths (and the local file list) refer to. </summary>
        [Category("Connection"), Description("Working directory on the local file-system.")]
        public string LocalDirectory
        {
            get { return _localDirectory; }
            set { SetField(ref _localDirectory, value, "LocalDirectory"); }
        }

        [Category("FTP/FTPS"), Description("How the server's certificate (FTPS) or host key (SFTP) is checked."),
         DefaultValue(SecureFTPServerValidationType.None)]
        public SecureFTPServerValidationType ServerValidation
        {
            get { return _serverValidation; }
            set { SetField(ref _serverValidation, value, "ServerValidation"); }
        }

        [Category("FTP/FTPS"), Description("The name the server's certificate must carry; empty means the server address.")]
        public string ServerCommonName
        {
            get { return _serverCommonName; }
            set { SetField(ref _serverCommonName, value, "ServerCommonName"); }
        }

        /// <summary> An unencrypted private key (OpenSSH or PEM) offered for SFTP before the password. </summary>
        [Browsable(false)]
        public byte[] ClientPrivateKeyBytes
        {
            get { return _clientPrivateKeyBytes; }
            set { SetField(ref _clientPrivateKeyBytes, value, "ClientPrivateKeyBytes"); }
        }

        /// <summary> Rules for folder transfers (the file lists' uploads and downloads of folders). </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public FTPSyncRules DefaultSyncRules
        {
            get { return _defaultSyncRules; }
        }

        /// <summary> Control whose thread the events are raised on. </summary>
        [Browsable(false)]
        public Control ParentControl
        {
            get { return _parentControl; }
            set { _parentControl = value; }
        }

        /// <summary> Kept as given; this stand-in has no licence check. </summary>
        [Browsable(false)]
        public string LicenseOwner { get; set; }

        /// <summary> Kept as given; this stand-in has no licence check. </summary>
        [Browsable(false)]
        public string LicenseKey { get; set; }

        [Browsable(false)]
        public bool IsConnected
        {
            get
            {
                IFTPSession session = _session;
                return (session != null) && session.IsConnected;
            }
        }

        /// <summary> True while a transfer or a background job runs. </summary>
        [Browsable(false)]
        public bool IsTransferring
        {
            get { return _isTransferring || (_backgroundJobs > 0); }
        }

        #endregion

        #region Connect and close

        /// <summary> Connects, logs in and enters <see cref="ServerDirectory"/>; throws on failure. </summary>
        public void Connect()
        {
            try
            {
                lock (_sessionLock)
                {
                    if (IsConnected)
                    {
                        throw new InvalidOperationException("Already connected to " + _serverAddress);
                    }
                    if (_session != null)
                    {
                        DropSession();   // dropped by the server without us noticing
                    }
                    if (string.IsNullOrEmpty(_serverAddress))
                    {
                        throw new InvalidOperationException("The server address is not set.");
                    }
                    Log(LogLevel.Info, string.Format("Connecting to {0}:{1} ({2})", _serverAddress, ServerPort, _protocol));
                    IFTPSession session = (_protocol == FileTransferProtocol.SFTP) ? (IFTPSession)new SshNetSession(this) : new FluentFtpSession(this);
                    try
                    {
                        session.Connect();
                        EnterServerDirectory(session);
                    }
                    catch
                    {
                        session.Dispose();
                        throw;
                    }
                    _session = session;
                }
                SetField(ref _serverDirectory, _workingDirectory, "ServerDirectory");
            }
            catch (Exception ex)
            {
                if ((ex is FtpAuthenticationException) || (ex is SshAuthenticationException))
                {
                    Raise(() => LoggedIn?.Invoke(this, new FTPLogInEventArgs(false)), false);
                }
                Fail("Connect", ex);
                throw;
            }
            Log(LogLevel.Info, string.Format("Connected to {0}, in {1}", _serverAddress, _workingDirectory));
            Raise(() => Connected?.Invoke(this, new FTPConnectionEventArgs(true)), false);
            Raise(() => LoggedIn?.Invoke(this, new FTPLogInEventArgs(true)), false);
        }

        /// <summary> Stops a running transfer and closes the connection; nothing happens when closed. </summary>
        public void Close()
        {
            _cancelRequested = true;
            lock (_sessionLock)
            {
                if (_session == null)
                {
                    return;
                }
                Log(LogLevel.Info, "Closing connection to " + _serverAddress);
                try
                {
                    _session.Close();
                }
                catch (Exception ex)
                {
                    Log(LogLevel.Warning, "Close: " + ex.Message);
                }
                DropSession();
            }
            Raise(() => Closed?.Invoke(this, new FTPConnectionEventArgs(false)), false);
        }

        private void EnterServerDirectory(IFTPSession session)
        {
            if (_serverDirectory != null)
            {
                try
                {
                    session.ChangeDirectory(_serverDirectory);
                }
                catch (Exception ex)
                {
                    Log(LogLevel.Warning, string.Format("Cannot enter {0}, staying in the login folder: {1}", _serverDirectory, ex.Message));
                }
            }
            _workingDirectory = session.GetWorkingDirectory();
        }

        private void DropSession()
        {
            _session.Dispose();
            _session = null;
        }

        private static int DefaultPort(FileTransferProtocol protocol)
        {
            return (protocol == FileTransferProtocol.SFTP) ? 22 : (protocol == FileTransferProtocol.FTPSImplicit) ? 990 : 21;
        }

        #endregion

        #region Folder operations

        /// <summary> Lists the server's current folder. </summary>
        public FTPFile[] GetFileInfos()
        {
            return Run("List " + _workingDirectory, s => s.List().ToArray());
        }

        /// <summary> Changes the server's current folder (absolute, relative or ".."). </summary>
        public void ChangeWorkingDirectory(string directory)
        {
            Run("Change folder to " + directory, s =>
            {
                s.ChangeDirectory(directory);
                _workingDirectory = s.GetWorkingDirectory();
                return true;
            });
            SetField(ref _serverDirectory, _workingDirectory, "ServerDirectory");
        }

        public void CreateDirectory(string name)
        {
            Run("Create folder " + name, s => { s.CreateDirectory(name); return true; });
        }

        /// <summary> Removes an empty folder of the server's current folder. </summary>
        public void DeleteDirectory(string name)
        {
            Run("Delete folder " + name, s => { s.DeleteDirectory(name); return true; });
        }

        public void DeleteFile(string name)
        {
            Run("Delete " + name, s => { s.DeleteFile(name); return true; });
        }

        /// <summary> Renames a file or folder of the server's current folder. </summary>
        public void RenameFile(string from, string to)
        {
            Run(string.Format("Rename {0} to {1}", from, to), s => { s.Rename(from, to); return true; });
        }

        #endregion

        #region Transfers

        /// <summary>
        /// Uploads a local file (relative paths are under <see cref="LocalDirectory"/>) into the
        /// server's current folder. Returns false when an Uploading handler cancelled it; throws
        /// OperationCanceledException when <see cref="CancelTransfer"/> stopped it.
        /// </summary>
        public bool UploadFile(string localPath, string remoteFile)
        {
            string fullPath = LocalPath(localPath);
            remoteFile = remoteFile ?? Path.GetFileName(fullPath);
            var args = new FTPFileTransferEventArgs(fullPath, _workingDirectory, remoteFile);
            Raise(() => Uploading?.Invoke(this, args), true);
            if (args.Cancel)
            {
                Log(LogLevel.Info, string.Format("Upload of {0} cancelled before it started", args.LocalFile));
                return false;
            }
            Transfer(true, fullPath, remoteFile);
            return true;
        }

        /// <summary> Downloads a file of the server's current folder to a local path. </summary>
        public void DownloadFile(string localPath, string remoteFile)
        {
            Transfer(false, LocalPath(localPath), remoteFile);
        }

        /// <summary> Starts <see cref="UploadFile"/> on a worker thread; the callback runs there when it ends. </summary>
        public IAsyncResult BeginUploadFile(string localPath, string remoteFile, AsyncCallback callback, object state)
        {
            var result = new FTPAsyncResult(state);
            RunInBackground(() => UploadFile(localPath, remoteFile), error =>
            {
                result.Complete(error);
                callback?.Invoke(result);
            });
            return result;
        }

        /// <summary> Waits for an upload started by <see cref="BeginUploadFile"/>; rethrows its failure. </summary>
        public void EndUploadFile(IAsyncResult asyncResult)
        {
            var result = asyncResult as FTPAsyncResult;
            if (result == null)
            {
                throw new ArgumentException("Not a result of BeginUploadFile.", "asyncResult");
            }
            result.AsyncWaitHandle.WaitOne();
            if (result.Error != null)
            {
                ExceptionDispatchInfo.Capture(result.Error).Throw();
            }
        }

        /// <summary> Stops the running transfer; it throws OperationCanceledException. </summary>
        public void CancelTransfer()
        {
            if (IsTransferring)
            {
                _cancelRequested = true;
                Log(LogLevel.Info, "Cancelling transfer");
            }
        }

        /// <summary> Runs a job on a worker thread, counting as a transfer while it runs. </summary>
        internal void RunInBackground(Action job, Action<Exception> completed)
        {
            Interlocked.Increment(ref _backgroundJobs);
            ThreadPool.QueueUserWorkItem(unused =>
            {
                Exception error = null;
                try
                {
                    job();
                }
                catch (Exception ex)
                {
                    error = ex;
                    // Failures of the connection's own calls are reported already; others (local files) here.
                    if ((ex != _lastReportedError) && !(ex is OperationCanceledException))
                    {
                        Fail("Background job", ex);
                    }
                }
                finally
                {
                    Interlocked.Decrement(ref _backgroundJobs);
                }
                completed?.Invoke(error);
                BackgroundJobCompleted?.Invoke(this, EventArgs.Empty);
            });
        }

        private void Transfer(bool upload, string localPath, string remoteFile)
        {
            string verb = upload ? "Upload" : "Download";
            string name = upload ? Path.GetFileName(localPath) : remoteFile;
            Run(verb + " " + name, session =>
            {
                _cancelRequested = false;
                _isTransferring = true;
                var progress = new FTPTransferProgressEventArgs(upload, name);
                Stream local = null;
                Stream remote = null;
                bool streamsClosed = false;
                try
                {
                    if (upload)
                    {
                        local = File.OpenRead(localPath);
                        remote = session.OpenWrite(remoteFile);
                        progress.Length = local.Length;
                    }
                    else
                    {
                        long length;
                        remote = session.OpenRead(remoteFile, out length);
                        progress.Length = length;
                        local = File.Create(localPath);
                    }
                    Copy(upload ? local : remote, upload ? remote : local, progress);
                    local.Dispose();
                    remote.Dispose();
                    streamsClosed = true;
                    session.EndTransfer(true);
                    Log(LogLevel.Info, string.Format("{0}ed {1} ({2} bytes)", verb, name, progress.Transferred));
                }
                catch (Exception ex)
                {
                    progress.Error = ex;
                    local?.Dispose();
                    if ((remote != null) && !streamsClosed)
                    {
                        // Let the server finish the stopped transfer so the session stays usable.
                        remote.Dispose();
                        EndStoppedTransfer(session);
                    }
                    if (upload ? (remote != null) : (local != null))
                    {
                        RemovePartialFile(upload, localPath, remoteFile, session);
                    }
                    throw;
                }
                finally
                {
                    _isTransferring = false;
                    progress.Finished = true;
                    TransferProgress?.Invoke(this, progress);
                }
                return true;
            });
        }

        private void Copy(Stream source, Stream target, FTPTransferProgressEventArgs progress)
        {
            var buffer = new byte[TRANSFER_BUFFER_SIZE];
            Stopwatch watch = Stopwatch.StartNew();
            long lastReport = 0;
            TransferProgress?.Invoke(this, progress);
            int count;
            while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                if (_cancelRequested)
                {
                    throw new OperationCanceledException("The transfer was cancelled.");
                }
                target.Write(buffer, 0, count);
                progress.Transferred += count;
                progress.Elapsed = watch.Elapsed;
                if (watch.ElapsedMilliseconds - lastReport >= PROGRESS_INTERVAL_MILLISEC)
                {
                    lastReport = watch.ElapsedMilliseconds;
                    TransferProgress?.Invoke(this, progress);
                }
            }
        }

        private void EndStoppedTransfer(IFTPSession session)
        {
            try
            {
                session.EndTransfer(false);
            }
            catch (Exception ex)
            {
                Log(LogLevel.Debug, "End of stopped transfer: " + ex.Message);
            }
        }

        /// <summary> A stopped or failed transfer leaves no partial file behind. </summary>
        private void RemovePartialFile(bool upload, string localPath, string remoteFile, IFTPSession session)
        {
            try
            {
                if (!upload)
                {
                    File.Delete(localPath);
                }
                else if (session.IsConnected)
                {
                    session.DeleteFile(remoteFile);
                }
            }
            catch (Exception ex)
            {
                Log(LogLevel.Debug, "Partial file not removed: " + ex.Message);
            }
        }

        private string LocalPath(string path)
        {
            return Path.IsPathRooted(path) ? path : Path.Combine(_localDirectory ?? Environment.CurrentDirectory, path);
        }

        #endregion

        #region Save and load

        /// <summary>
        /// Writes the connection settings as XML: protocol, address, port (when set), user, password
        /// (in clear), folders, validation, common name and client key.
        /// </summary>
        public void Save(Stream stream)
        {
            var root = new XElement(SETTINGS_ROOT,
                new XElement("Protocol", _protocol),
                new XElement("ServerValidation", _serverValidation));
            AddSetting(root, "ServerAddress", _serverAddress);
            AddSetting(root, "ServerPort", _serverPort.HasValue ? _serverPort.Value.ToString(CultureInfo.InvariantCulture) : null);
            AddSetting(root, "UserName", _userName);
            AddSetting(root, "Password", _password);
            AddSetting(root, "ServerDirectory", _serverDirectory);
            AddSetting(root, "LocalDirectory", _localDirectory);
            AddSetting(root, "ServerCommonName", _serverCommonName);
            AddSetting(root, "ClientPrivateKeyBytes", (_clientPrivateKeyBytes != null) ? Convert.ToBase64String(_clientPrivateKeyBytes) : null);
            new XDocument(root).Save(stream);
        }

        /// <summary> Reads settings written by <see cref="Save"/>; a setting not in the stream takes its default. </summary>
        public void Load(Stream stream)
        {
            XElement root = XDocument.Load(stream).Root;
            if ((root == null) || (root.Name != SETTINGS_ROOT))
            {
                throw new InvalidDataException("The stream does not hold saved FTP connection settings.");
            }
            Protocol = ParseEnum(root, "Protocol", FileTransferProtocol.FTP);
            ServerValidation = ParseEnum(root, "ServerValidation", SecureFTPServerValidationType.None);
            ServerAddress = (string)root.Element("ServerAddress");
            ServerPort = ((int?)root.Element("ServerPort")) ?? 0;
            UserName = (string)root.Element("UserName");
            Password = (string)root.Element("Password");
            ServerDirectory = (string)root.Element("ServerDirectory");
            LocalDirectory = (string)root.Element("LocalDirectory");
            ServerCommonName = (string)root.Element("ServerCommonName");
            string key = (string)root.Element("ClientPrivateKeyBytes");
            ClientPrivateKeyBytes = (key != null) ? Convert.FromBase64String(key) : null;
        }

        private static void AddSetting(XElement root, string name, string value)
        {
            if (value != null)
            {
                root.Add(new XElement(name, value));
            }
        }

        private static T ParseEnum<T>(XElement root, string name, T defaultValue) where T : struct
        {
            string text = (string)root.Element(name);
            return (text != null) ? (T)Enum.Parse(typeof(T), text) : defaultValue;
        }

        #endregion

        #region Logging, errors and events

        internal void Log(LogLevel level, string message)
        {
            LogWritten?.Invoke(level, message);
        }

        internal void LogCommand(string line)
        {
            CommandLogged?.Invoke(line);
        }

        /// <summary> Runs a session call under the lock; a failure is logged, raised and rethrown. </summary>
        private T Run<T>(string what, Func<IFTPSession, T> call)
        {
            try
            {
                lock (_sessionLock)
                {
                    if (_session == null)
                    {
                        throw new InvalidOperationException("Not connected.");
                    }
                    return call(_session);
                }
            }
            catch (OperationCanceledException)
            {
                Log(LogLevel.Warning, what + " cancelled");
                throw;
            }
            catch (Exception ex)
            {
                Fail(what, ex);
                throw;
            }
        }

        private void Fail(string what, Exception ex)
        {
            _lastReportedError = ex;
            Log(LogLevel.Error, string.Format("{0} failed: {1}", what, ex.Message));
            Raise(() => Error?.Invoke(this, new FTPErrorEventArgs(ex)), false);

            bool lost = false;
            lock (_sessionLock)
            {
                if ((_session != null) && !_session.IsConnected)
                {
                    DropSession();
                    lost = true;
                }
            }
            if (lost)
            {
                Log(LogLevel.Warning, "Connection to " + _serverAddress + " lost");
                Raise(() => Closed?.Invoke(this, new FTPConnectionEventArgs(false)), false);
            }
        }

        private bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            EventHandler changed = (propertyName == "ServerAddress") ? ServerAddressChanged :
                                   (propertyName == "UserName") ? UserNameChanged :
                                   (propertyName == "Password") ? PasswordChanged : null;
            Raise(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                changed?.Invoke(this, EventArgs.Empty);
            }, false);
        }

        /// <summary>
        /// Calls the handlers on <see cref="ParentControl"/>'s thread when that is another thread:
        /// waiting for them when <paramref name="wait"/> (so they can cancel), else queued.
        /// </summary>
        private void Raise(Action raise, bool wait)
        {
            Control parent = _parentControl;
            if ((parent == null) || !parent.IsHandleCreated || parent.IsDisposed || !parent.InvokeRequired)
            {
                raise();
                return;
            }
            try
            {
                if (wait)
                {
                    parent.Invoke(raise);
                }
                else
                {
                    parent.BeginInvoke(raise);
                }
            }
            catch (InvalidOperationException)
            {
                // The parent's handle went away meanwhile: nobody is left to notify.
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    Close();
                }
                catch (Exception ex)
                {
                    Log(LogLevel.Warning, "Close on dispose: " + ex.Message);
                }
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
