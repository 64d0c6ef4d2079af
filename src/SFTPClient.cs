/*
 * Adapts an SSH.NET SftpClient to IFTPClient, so SFTP servers are driven through the same calls as
 * FTP ones. Connecting happens inside Logon, which picks password or private-key authentication;
 * Open does nothing. Results are mapped onto FluentFTP types: listings become FtpListItem arrays
 * and changes return a fixed 200 reply, with failures left as SSH.NET exceptions.
 */
using System;
using System.Collections.Generic;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using System.IO;
using Renci.SshNet.Common;

namespace ZenneLix
{
    public class SFTPClient : IFTPClient
    {
        private SftpClient sftpClient;
        private string m_host;
        private string m_username;
        private string m_password;
        private string m_privateKey;
        private int m_port;
        private bool loggedIn = false;
        #region IFTPClient interface
        public string Host
        {
            get { return m_host; }
            set { m_host = value; }
        }

        public void SetFTPHost(string host, int port)
        {
            Host = host;
            if (port > 0)
            {
                m_port = port;
            }
            else
            {
                // Falls back to 22 when no positive port is given.
                m_port = 22;
            }
        }

        public bool LoggedIn
        {
            get { return loggedIn; }
        }
        public bool Anonymous
        {
            get { throw new NotImplementedException(); }
        }
        /// <summary>
        /// Each call builds and connects a new SftpClient. A password method and a key method are
        /// each added only when their value is set, and with both set, both go into ConnectionInfo.
        /// LoggedIn turns false first and true only after Connect succeeds.
        /// </summary>
        private void CreateSFTPClient()
        {
            loggedIn = false;
            List<AuthenticationMethod> authenticationMethods = new List<AuthenticationMethod>();
            PasswordAuthenticationMethod pwdAuth = null;
            if (!string.IsNullOrEmpty(m_password))
            {
                pwdAuth = new PasswordAuthenticationMethod(m_username, m_password);
                authenticationMethods.Add(pwdAuth);
            }

            PrivateKeyAuthenticationMethod keyAuth = null;
            if (!string.IsNullOrEmpty (m_privateKey))
            {
                var keyFile = new PrivateKeyFile(m_privateKey);
				keyAuth = new PrivateKeyAuthenticationMethod(m_username, new PrivateKeyFile[] { keyFile });
                authenticationMethods.Add(keyAuth);
            }
			ConnectionInfo info = new ConnectionInfo (m_host, m_port, m_username, authenticationMethods.ToArray());
			sftpClient = new SftpClient(info);
			sftpClient.BufferSize = 1024 * 256; // Bigger is better.
			sftpClient.Connect();
            loggedIn = true;
        }

        public void Logon(string username, string password)
        {
            m_username = username;

            // A rooted path in the password argument is read as a private key file, and anything
            // else as a password. FTPHost.Parse stores key paths this way. A password that is
            // itself a rooted path is therefore taken as a key.
            if (Path.IsPathRooted (password))
            {
                m_privateKey = password;
            }
            else
            {
                m_password = password;
            }

            CreateSFTPClient();
        }

        public string Open()
        {
            // There is no separate open step; the connection is made in Logon.
            return string.Empty;
        }

        /// <summary>
        /// Passes the key path or the password back through Logon, which tells them apart by
        /// rootedness, so the clone authenticates the same way on its own new connection.
        /// </summary>
        public IFTPClient Clone()
        {
            SFTPClient cloned = new SFTPClient();
            cloned.SetFTPHost(Host, m_port);
            cloned.Logon(m_username, string.IsNullOrEmpty(m_privateKey) ? m_password : m_privateKey);
            return cloned;
        }

        public FluentFTP.FtpReply CreateDirectory(string path)
        {
			// An existing path is left as it is, so creating a folder that is already there does
			// not fail.
			if (!sftpClient.Exists(path))
				sftpClient.CreateDirectory(path);
			return new FluentFTP.FtpReply() { Code = "200" };
        }
        public FluentFTP.FtpReply DeleteDirectory(string path)
        {
			sftpClient.DeleteDirectory(path);
			return new FluentFTP.FtpReply() { Code = "200" };
        }

        public FluentFTP.FtpReply DeleteFile(string delFilePath)
        {
			sftpClient.DeleteFile(delFilePath);
			return new FluentFTP.FtpReply() { Code = "200" };
        }

        /// <summary>
        /// Returns true whenever no exception is thrown.
        /// </summary>
        public bool DownloadFile(string localFile, string remoteFile)
        {
			// FileMode.Create truncates an existing local file.
			using (FileStream fileStream = new FileStream(localFile, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				sftpClient.DownloadFile(remoteFile, fileStream);
			}
			return true;
        }

        public FluentFTP.FtpListItem[] GetListing(string remoteDir, FluentFTP.FtpListOption options = FluentFTP.FtpListOption.Auto)
        {
			var lsList = sftpClient.ListDirectory(remoteDir);
			if (lsList == null)
			{
				return null;
			}
			List<FluentFTP.FtpListItem> itemList = new List<FluentFTP.FtpListItem>();
			foreach (SftpFile sftpFile in lsList)
			{
				// Skips the . and .. entries and turns each other entry into an FtpListItem with
				// name, full path, size, write time and file or folder type, so the mirror
				// compares SFTP items the same way as FTP ones.
				if (sftpFile.Name == "." || sftpFile.Name == "..")
					continue;
				itemList.Add(new FluentFTP.FtpListItem() { Name = sftpFile.Name, FullName = sftpFile.FullName, Size = sftpFile.Length, Modified = sftpFile.LastWriteTime, Type = sftpFile.IsDirectory ? FluentFTP.FtpFileSystemObjectType.Directory : FluentFTP.FtpFileSystemObjectType.File });
			}

			return itemList.ToArray();
        }

        public List<string> GetRawListing(string path, FluentFTP.FtpListOption options = FluentFTP.FtpListOption.Auto)
        {
			// Each entry is only an item's name, built from GetListing; the options argument is
			// not used.
			FluentFTP.FtpListItem[] items = GetListing (path);
			if (items == null)
			{
				return null;
			}
			List<string> data = new List<string> ();
			foreach (FluentFTP.FtpListItem item in items)
			{
				data.Add (item.Name);
			}
			return data;
        }

        public string GetWorkingDirectory()
        {
            return sftpClient.WorkingDirectory;
        }

        public FluentFTP.FtpReply SetWorkingDirectory(string path)
        {
			sftpClient.ChangeDirectory(path);
			return new FluentFTP.FtpReply() { Code = "200" };
        }

        public bool UploadFile(string localFilePath, string remotePath)
        {
            using (FileStream fs = System.IO.File.Open(localFilePath, FileMode.Open, FileAccess.Read))
            {
                sftpClient.UploadFile(fs, remotePath);
            }
           // After the upload, the remote file's last-write time is set from the local file, so
           // both copies carry the same time.
           var attributes = sftpClient.GetAttributes(remotePath);
               attributes.LastWriteTime = System.IO.File.GetLastWriteTime(localFilePath);
               sftpClient.SetAttributes(remotePath, attributes);
             return true;
        }

        public bool RenameFile(string renFrom, string renTo, out string errmsg)
        {
            errmsg = "";
			try
			{
				sftpClient.RenameFile(renFrom, renTo);
			}
			catch (Exception ex)
			{
				errmsg = ex.Message;
				return false;
			}
			return true;
        }

        public void Append(string localFile, string remoteFile)
        {
			// FileMode.Append writes after the remote file's current end; the local file is copied
			// in 128 KiB chunks.
			using (SftpFileStream ostream = sftpClient.Open(remoteFile, FileMode.Append, FileAccess.Write))
			{
				using (Stream istream = new FileStream(localFile, FileMode.Open, FileAccess.Read))
				{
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
        }

        public void Close()
        {
            // Disconnect keeps the SftpClient object, but the next Logon builds a new one anyway.
            sftpClient.Disconnect();
            loggedIn = false;
        }

        /// <summary>
        /// These housekeeping members pass this client to the Extension helpers as their target.
        /// </summary>
        public FluentFTP.FtpReply DeleteFilesOlderThan(int olderThanDays, bool getNumberOnly = false, string moveToTrash = "", string recursive = "")
        {
            return Extension.DeleteFilesOlderThan(this, olderThanDays, getNumberOnly, moveToTrash, recursive);
        }

        public FluentFTP.FtpReply DeleteFilesOlderThan(string olderThan, bool getNumberOnly = false, string moveToTrash = "", string recursive = "")
        {
            return Extension.DeleteFilesOlderThan(this, olderThan, getNumberOnly, moveToTrash, recursive);
        }

        public FluentFTP.FtpReply DeleteAllFilesExceptNewest(int numNewest)
        {
            return Extension.DeleteAllFilesExceptNewest(this, numNewest);
        }

        public FluentFTP.FtpReply ArchiveFilesOlderThan(int olderThanDays)
        {
            return Extension.ArchiveFilesOlderThan(this, olderThanDays);
        }

        public FluentFTP.FtpReply ArchiveFilesOlderThan(string olderThan)
        {
            return Extension.ArchiveFilesOlderThan(this, olderThan);
        }

        #endregion IFTPClient interface
    }
}
