// Class wrapper of FtpClient
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using FluentFTP;

namespace ZenneLix
{
    /// <summary>
    /// Adapts a FluentFTP FtpClient to IFTPClient for plain FTP, FTPS and FTPES. A connection is
    /// built in order: SetFTPHost stores host and port, Open creates or retargets the FtpClient,
    /// and Logon sets credentials, port and encryption and then connects. The other members use the
    /// FtpClient that Open creates.
    /// </summary>
    public class RawFTPClient : IFTPClient
    {
        private FtpClient ftpClient = null;
        private string m_host;
        private string m_username;
        private string m_password;
        private int m_port;
        private FTPProtocol m_protocol;
        private bool loggedIn = false;
        public RawFTPClient(FTPProtocol protocol)
        {
            m_protocol = protocol;
        }


        #region IFTPClient interface
        public string Host
        {
            get { return m_host; }
            set { m_host = value; }
        }
        
        public bool LoggedIn
        {
            get { return loggedIn; }
        }

        public bool Anonymous
        {
            get { throw new NotImplementedException(); }
        }
        
        public void SetFTPHost(string host, int port)
        {
            Host = host;
            // A port of 0 or less falls back to 21; FTPHost.Parse already fills 990 for implicit
            // FTPS.
            if (port > 0)
            {
                m_port = port;
            }
            else
            {
                m_port = 21;
            }
        }

        public string Open()
        {
            // Open does not connect. It only creates the FtpClient or points an existing one at
            // the current Host, and it clears LoggedIn until Logon succeeds.
            loggedIn = false;
            if (ftpClient == null)
            {
                ftpClient = new FtpClient(m_host);
            }
            else
            {
                ftpClient.Host = Host;
            }
            return string.Empty;
        }

        public void Logon(string username, string password)
        {
            m_username = username;
            m_password = password;
            // Credentials are set only when both user name and password are non-empty; otherwise
            // the FtpClient keeps what it had.
            if (!string.IsNullOrEmpty (m_username) && !string.IsNullOrEmpty (m_password))
            {
                ftpClient.Credentials = new NetworkCredential(m_username, m_password);
            }
            ftpClient.Port = m_port;
            // Any protocol other than plain FTP is encrypted: FTPES uses explicit TLS, and every
            // other value uses implicit TLS.
            if (m_protocol != FTPProtocol.FTP)
            {
                ftpClient.EncryptionMode = (m_protocol == FTPProtocol.FTPES) ? FtpEncryptionMode.Explicit : FtpEncryptionMode.Implicit;
            }
            ftpClient.Connect();
            // LoggedIn becomes true only after Connect returns without throwing.
            loggedIn = true;
        }

        /// <summary>
        /// Builds a separate, freshly connected client with the same protocol, host, port and
        /// credentials; it shares no connection with this one.
        /// </summary>
        public IFTPClient Clone()
        {
            RawFTPClient cloned = new RawFTPClient(this.m_protocol);
            cloned.SetFTPHost(Host, this.m_port);
            cloned.Open();
            cloned.Logon(m_username, m_password);
            return cloned;
        }

        public FtpReply CreateDirectory(string path)
        {
            // The reply code is fixed at 200 once the call returns; a failure comes as an
            // exception from FluentFTP instead.
            ftpClient.CreateDirectory(path);
            return new FtpReply() { Code = "200" };
        }
        public FtpReply DeleteDirectory(string path)
        {
            ftpClient.DeleteDirectory(path);
            return new FtpReply() { Code = "200" };
        }

        public FtpReply DeleteFile(string delFilePath)
        {
            ftpClient.DeleteFile(delFilePath);
            return new FtpReply() { Code = "200" };
        }

        /// <summary>
        /// Errors come back as a false result with errmsg set, not as an exception; on success
        /// errmsg is empty.
        /// </summary>
        public bool RenameFile(string srcFile, string destFile, out string errmsg)
        {
            try
            {
                ftpClient.Rename(srcFile, destFile);
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                return false;
            }
            errmsg = "";
            return true;
        }

        public bool DownloadFile(string localFile, string remoteFile)
        {
            // An existing local file is replaced, as SFTPClient's FileMode.Create does.
            return ftpClient.DownloadFile(localFile, remoteFile, FtpLocalExists.Overwrite) == FtpStatus.Success;
        }

        public FtpListItem[] GetListing(string remoteDir, FtpListOption options = FtpListOption.Auto)
        {
            return ftpClient.GetListing(remoteDir, options);
        }

        public List<string> GetRawListing(string path, FtpListOption options = FtpListOption.Auto)
        {
            return ftpClient.GetRawListing(path, options);
        }

        public string GetWorkingDirectory()
        {
            return ftpClient.GetWorkingDirectory();
        }

        public FtpReply SetWorkingDirectory(string path)
        {
            ftpClient.SetWorkingDirectory(path);
            return new FtpReply() { Code = "200" };
        }
        public bool UploadFile(string localFilePath, string remotePath)
        {
            // The fourth argument lets FluentFTP create missing remote folders. After a successful
            // upload, the remote time is set to the local last-write time in UTC, so the remote
            // copy carries the local file's time.
            bool ret = ftpClient.UploadFile(localFilePath, remotePath, FtpRemoteExists.Overwrite, true) == FtpStatus.Success;
            if (ret)
            {
                ftpClient.SetModifiedTime(remotePath, File.GetLastWriteTime(localFilePath).ToUniversalTime());
            }
            return ret;
        }

        public void Append(string localFile, string remoteFile)
        {
            using (Stream ostream = ftpClient.OpenAppend(remoteFile))
            {
                using (Stream istream = new FileStream(localFile, FileMode.Open, FileAccess.Read))
                {
                    // Copies in 128 KiB chunks until Read returns 0.
                    byte[] bytes = new byte[1024 * 128];
                    while (true)
                    {
                        int nread = istream.Read(bytes, 0, bytes.Length);
                        if (nread <= 0)
                        {
                            break;
                        }
                        ostream.Write(bytes, 0, nread);
                    }
                }
            }
            // FluentFTP leaves the server's transfer reply to be read after the stream closes.
            ftpClient.GetReply();
        }
        /// <summary>
        /// These housekeeping members pass this client to the Extension helpers as their target.
        /// </summary>
        public FtpReply DeleteFilesOlderThan(int olderThanDays, bool getNumberOnly = false, string moveToTrash = "", string recursive = "")
        {
            return Extension.DeleteFilesOlderThan(this, olderThanDays, getNumberOnly, moveToTrash, recursive);
        }

        public FtpReply DeleteFilesOlderThan(string olderThan, bool getNumberOnly = false, string moveToTrash = "", string recursive = "")
        {
            return Extension.DeleteFilesOlderThan(this, olderThan, getNumberOnly, moveToTrash, recursive);
        }

        public FtpReply DeleteAllFilesExceptNewest(int numNewest)
        {
            return Extension.DeleteAllFilesExceptNewest(this, numNewest);
        }

        public FtpReply ArchiveFilesOlderThan(int olderThanDays)
        {
            return Extension.ArchiveFilesOlderThan(this, olderThanDays);
        }

        public FtpReply ArchiveFilesOlderThan(string olderThan)
        {
            return Extension.ArchiveFilesOlderThan(this, olderThan);
        }

        public void Close()
        {
            // Disconnect ends the session but keeps the FtpClient, which Open reuses on the next
            // connection.
            ftpClient.Disconnect();
            loggedIn = false;
        }

        #endregion IFTPClient interface
    }
}
