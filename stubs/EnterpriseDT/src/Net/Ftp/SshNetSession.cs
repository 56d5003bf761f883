// Part of the stand-in for EnterpriseDT.Net.Ftp.SecureFTPConnection (edtFTPnet/PRO): SFTP through
// SSH.NET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using EnterpriseDT.Util.Debug;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace EnterpriseDT.Net.Ftp
{
    /// <summary>
    /// SFTP session. SFTP has no text command channel, so the command log shows each request this
    /// session makes and its outcome.
    /// </summary>
    internal sealed class SshNetSession : IFTPSession
    {
        private const int TIMEOUT_SEC = 15;

        private readonly SecureFTPConnection _connection;
        private readonly SftpClient _client;
        private string _hostKey;
        private string _hostKeyRejection;

        public SshNetSession(SecureFTPConnection connection)
        {
            _connection = connection;
            string user = connection.UserName ?? "";
            var methods = new List<AuthenticationMethod>();
            if (connection.ClientPrivateKeyBytes != null)
            {
                var key = new PrivateKeyFile(new MemoryStream(connection.ClientPrivateKeyBytes));
                methods.Add(new PrivateKeyAuthenticationMethod(user, key));
            }
            methods.Add(new PasswordAuthenticationMethod(user, connection.Password ?? ""));
            var info = new ConnectionInfo(connection.ServerAddress, connection.ServerPort, user, methods.ToArray());
            info.Timeout = TimeSpan.FromSeconds(TIMEOUT_SEC);
            _client = new SftpClient(info);
            _client.HostKeyReceived += OnHostKeyReceived;
        }

        public bool IsConnected
        {
            get { return _client.IsConnected; }
        }

        public void Connect()
        {
            try
            {
                Run(string.Format("CONNECT {0}:{1} as {2}", _connection.ServerAddress, _connection.ServerPort, _connection.UserName),
                    () => { _client.Connect(); return _client.ConnectionInfo.ServerVersion + ", " + _hostKey; });
            }
            catch (Exception ex) when (_hostKeyRejection != null)
            {
                throw new AuthenticationException(_hostKeyRejection, ex);
            }
        }

        public void Close()
        {
            Run("DISCONNECT", () => { _client.Disconnect(); return "closed"; });
        }

        public string GetWorkingDirectory()
        {
            return _client.WorkingDirectory;
        }

        public void ChangeDirectory(string path)
        {
            Run("CD " + path, () => { _client.ChangeDirectory(FullPath(path)); return _client.WorkingDirectory; });
        }

        public List<FTPFile> List()
        {
            return Run("LS " + _client.WorkingDirectory, () => _client.ListDirectory(_client.WorkingDirectory)
                .Where(f => f.Name != "." && f.Name != "..")
                .Select(f => new FTPFile(f.Name, f.IsDirectory, f.IsDirectory ? 0 : f.Length, f.LastWriteTime))
                .ToList());
        }

        public Stream OpenWrite(string remoteFile)
        {
            return Run("PUT " + remoteFile, () => (Stream)_client.Create(FullPath(remoteFile)));
        }

        public Stream OpenRead(string remoteFile, out long length)
        {
            Stream stream = Run("GET " + remoteFile, () => (Stream)_client.OpenRead(FullPath(remoteFile)));
            length = stream.Length;
            return stream;
        }

        public void EndTransfer(bool completed)
        {
            _connection.LogCommand(completed ? "< transfer complete" : "< transfer stopped");
        }

        public void Rename(string from, string to)
        {
            Run(string.Format("RENAME {0} {1}", from, to), () => { _client.RenameFile(FullPath(from), FullPath(to)); return "OK"; });
        }

        public void DeleteFile(string name)
        {
            Run("RM " + name, () => { _client.DeleteFile(FullPath(name)); return "OK"; });
        }

        public void DeleteDirectory(string name)
        {
            Run("RMDIR " + name, () => { _client.DeleteDirectory(FullPath(name)); return "OK"; });
        }

        public void CreateDirectory(string name)
        {
            Run("MKDIR " + name, () => { _client.CreateDirectory(FullPath(name)); return "OK"; });
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        /// <summary>
        /// SFTP servers resolve relative paths against the login folder, not against SSH.NET's
        /// client-side working directory, so names are made absolute here.
        /// </summary>
        private string FullPath(string path)
        {
            return path.StartsWith("/", StringComparison.Ordinal) ? path : _client.WorkingDirectory.TrimEnd('/') + "/" + path;
        }

        /// <summary> Logs the request and its reply (a List's entry count, a stream, or the error). </summary>
        private T Run<T>(string request, Func<T> call)
        {
            _connection.LogCommand("> " + request);
            try
            {
                T result = call();
                var list = result as System.Collections.ICollection;
                _connection.LogCommand("< " + ((list != null) ? list.Count + " entries" : (result is Stream) ? "open" : result.ToString()));
                return result;
            }
            catch (Exception ex)
            {
                _connection.LogCommand("< " + ex.Message);
                throw;
            }
        }

        #region Host key check

        private void OnHostKeyReceived(object sender, HostKeyEventArgs e)
        {
            // Logged with the connect reply: this runs on SSH.NET's thread while the caller waits.
            _hostKey = string.Format("host key {0} SHA256:{1}", e.HostKeyName, e.FingerPrintSHA256);
            if (_connection.ServerValidation == SecureFTPServerValidationType.None)
            {
                e.CanTrust = true;
                return;
            }
            string name = string.IsNullOrEmpty(_connection.ServerCommonName) ? _connection.ServerAddress : _connection.ServerCommonName;
            e.CanTrust = IsKnownHost(name, _connection.ServerPort, e.HostKey);
            if (!e.CanTrust)
            {
                _hostKeyRejection = string.Format("The host key SHA256:{0} is not listed for {1} in ~/.ssh/known_hosts",
                                                  e.FingerPrintSHA256, name);
                _connection.Log(LogLevel.Error, _hostKeyRejection);
            }
        }

        /// <summary> Looks the key up in the user's OpenSSH known_hosts (plain or hashed host names). </summary>
        private static bool IsKnownHost(string host, int port, byte[] hostKey)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ssh", "known_hosts");
            if (!File.Exists(path))
            {
                return false;
            }
            string entry = (port == 22) ? host : string.Format("[{0}]:{1}", host, port);
            string key = Convert.ToBase64String(hostKey);
            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if ((fields.Length >= 3) && !fields[0].StartsWith("#") && !fields[0].StartsWith("@") &&
                    (fields[2] == key) && fields[0].Split(',').Any(p => HostMatches(p, entry)))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool HostMatches(string pattern, string host)
        {
            if (!pattern.StartsWith("|1|", StringComparison.Ordinal))
            {
                return string.Equals(pattern, host, StringComparison.OrdinalIgnoreCase);
            }
            // |1|base64(salt)|base64(HMAC-SHA1(salt, host))
            string[] parts = pattern.Split('|');
            using (var hmac = new HMACSHA1(Convert.FromBase64String(parts[2])))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(host))) == parts[3];
            }
        }

        #endregion
    }
}
