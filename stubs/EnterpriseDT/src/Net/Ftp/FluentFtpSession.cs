// Part of the stand-in for EnterpriseDT.Net.Ftp.SecureFTPConnection (edtFTPnet/PRO): FTP and FTPS
// through FluentFTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using EnterpriseDT.Util.Debug;
using FluentFTP;
using FluentFTP.Exceptions;

namespace EnterpriseDT.Net.Ftp
{
    /// <summary>
    /// FTP/FTPS session. Folder commands are sent as written (CWD, PWD, MKD, ...) because FluentFTP's
    /// path helpers rewrite backslashes, and device folders such as \FLASH0\/ contain them.
    /// </summary>
    internal sealed class FluentFtpSession : IFTPSession
    {
        private const int TIMEOUT_MILLISEC = 15000;

        private readonly SecureFTPConnection _connection;
        private readonly FtpClient _client;
        private string _certificateRejection;

        public FluentFtpSession(SecureFTPConnection connection)
        {
            _connection = connection;
            string user = string.IsNullOrEmpty(connection.UserName) ? "anonymous" : connection.UserName;
            _client = new FtpClient(connection.ServerAddress, user, connection.Password ?? "", connection.ServerPort);
            _client.Config.EncryptionMode =
                (connection.Protocol == FileTransferProtocol.FTPSExplicit) ? FtpEncryptionMode.Explicit :
                (connection.Protocol == FileTransferProtocol.FTPSImplicit) ? FtpEncryptionMode.Implicit : FtpEncryptionMode.None;
            _client.Config.ConnectTimeout = TIMEOUT_MILLISEC;
            _client.Config.LogHost = true;
            _client.Config.LogUserName = true;
            _client.ValidateCertificate += (sender, e) => e.Accept = ValidateCertificate(e.Certificate, e.PolicyErrors);
            _client.LegacyLogger = OnFluentFtpLog;
        }

        public bool IsConnected
        {
            get { return _client.IsConnected; }
        }

        public void Connect()
        {
            try
            {
                _client.Connect();
            }
            catch (Exception ex) when (_certificateRejection != null)
            {
                throw new AuthenticationException(_certificateRejection, ex);
            }
        }

        public void Close()
        {
            _client.Disconnect();
        }

        public string GetWorkingDirectory()
        {
            // 257 "<path>" text: the path is between the first and the last quote, "" stands for ".
            string message = Command("PWD").Message;
            int first = message.IndexOf('"');
            int last = message.LastIndexOf('"');
            return (last > first) ? message.Substring(first + 1, last - first - 1).Replace("\"\"", "\"") : message.Trim();
        }

        public void ChangeDirectory(string path)
        {
            Command("CWD " + path);
        }

        public List<FTPFile> List()
        {
            return _client.GetListing(null, FtpListOption.Auto | FtpListOption.NoPath)
                .Select(i => new FTPFile(i.Name, i.Type == FtpObjectType.Directory, i.Size, i.Modified))
                .ToList();
        }

        public Stream OpenWrite(string remoteFile)
        {
            return _client.OpenWrite(remoteFile, FtpDataType.Binary, false);
        }

        public Stream OpenRead(string remoteFile, out long length)
        {
            Stream stream = _client.OpenRead(remoteFile, FtpDataType.Binary, 0, 0L);
            length = (stream.Length > 0) ? stream.Length : -1;
            return stream;
        }

        public void EndTransfer(bool completed)
        {
            FtpReply reply = _client.GetReply();
            if (completed && !reply.Success)
            {
                throw new FtpCommandException(reply);
            }
        }

        public void Rename(string from, string to)
        {
            Command("RNFR " + from);
            Command("RNTO " + to);
        }

        public void DeleteFile(string name)
        {
            Command("DELE " + name);
        }

        public void DeleteDirectory(string name)
        {
            Command("RMD " + name);
        }

        public void CreateDirectory(string name)
        {
            Command("MKD " + name);
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        private FtpReply Command(string command)
        {
            FtpReply reply = _client.Execute(command);
            if (!reply.Success)
            {
                throw new FtpCommandException(reply);
            }
            return reply;
        }

        /// <summary> Commands and replies go to the command log, everything to the event log. </summary>
        private void OnFluentFtpLog(FtpTraceLevel level, string message)
        {
            foreach (string line in message.Split('\n'))
            {
                string text = line.TrimEnd('\r');
                if (text.StartsWith("Command:", StringComparison.Ordinal))
                {
                    _connection.LogCommand("> " + text.Substring(8).Trim());
                }
                else if (text.StartsWith("Response:", StringComparison.Ordinal))
                {
                    _connection.LogCommand("< " + text.Substring(9).Trim());
                }
            }
            LogLevel logLevel = (level == FtpTraceLevel.Error) ? LogLevel.Error :
                                (level == FtpTraceLevel.Warn) ? LogLevel.Warning :
                                (level == FtpTraceLevel.Info) ? LogLevel.Info : LogLevel.Debug;
            _connection.Log(logLevel, message);
        }

        #region Certificate check

        private bool ValidateCertificate(X509Certificate certificate, SslPolicyErrors errors)
        {
            if (_connection.ServerValidation == SecureFTPServerValidationType.None)
            {
                return true;
            }
            // The name is checked here against ServerCommonName, not against the address dialled.
            if ((errors & ~SslPolicyErrors.RemoteCertificateNameMismatch) != SslPolicyErrors.None)
            {
                return Reject("The server certificate is not trusted: " + errors);
            }
            string expected = string.IsNullOrEmpty(_connection.ServerCommonName) ? _connection.ServerAddress : _connection.ServerCommonName;
            List<string> names = CertificateNames(new X509Certificate2(certificate));
            if (!names.Any(n => NameMatches(n, expected)))
            {
                return Reject(string.Format("The server certificate names {0}, not {1}", string.Join(", ", names), expected));
            }
            return true;
        }

        private bool Reject(string reason)
        {
            _certificateRejection = reason;
            _connection.Log(LogLevel.Error, reason);
            return false;
        }

        /// <summary> The certificate's DNS and IP subject alternative names, then its common name. </summary>
        private static List<string> CertificateNames(X509Certificate2 certificate)
        {
            var names = new List<string>();
            X509Extension altNames = certificate.Extensions["2.5.29.17"];
            if (altNames != null)
            {
                byte[] der = altNames.RawData;
                int pos = 0;
                int tag, length;
                ReadDerHeader(der, ref pos, out tag, out length);   // SEQUENCE OF GeneralName
                int end = pos + length;
                while (pos < end)
                {
                    ReadDerHeader(der, ref pos, out tag, out length);
                    if (tag == 0x82)        // [2] dNSName
                    {
                        names.Add(Encoding.ASCII.GetString(der, pos, length));
                    }
                    else if (tag == 0x87)   // [7] iPAddress
                    {
                        names.Add(new IPAddress(der.Skip(pos).Take(length).ToArray()).ToString());
                    }
                    pos += length;
                }
            }
            names.Add(certificate.GetNameInfo(X509NameType.SimpleName, false));
            return names;
        }

        private static void ReadDerHeader(byte[] der, ref int pos, out int tag, out int length)
        {
            tag = der[pos++];
            length = der[pos++];
            if (length >= 0x80)
            {
                int count = length & 0x7F;
                for (length = 0; count > 0; count--)
                {
                    length = (length << 8) | der[pos++];
                }
            }
        }

        private static bool NameMatches(string certificateName, string expected)
        {
            if (string.IsNullOrEmpty(certificateName) || string.IsNullOrEmpty(expected))
            {
                return false;
            }
            if (string.Equals(certificateName, expected, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // "*.example.com" stands for exactly one label.
            int dot = expected.IndexOf('.');
            return certificateName.StartsWith("*.", StringComparison.Ordinal) && (dot > 0) &&
                   string.Equals(certificateName.Substring(1), expected.Substring(dot), StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
