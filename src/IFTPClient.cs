/*
 * Defines the protocols the program can use and the operations that commands call on a server
 * connection, whatever its protocol. Commands hold an IFTPClient and use it for listing, folder
 * changes, transfers, deletion, renaming and age-based clean-up. CMD_USER creates SFTPClient for
 * SFTP and RawFTPClient for the other three protocols.
 */
using FluentFTP;
using System;
using System.Collections.Generic;

namespace ZenneLix
{
	public enum FTPProtocol
	{
		FTP,
		FTPS,
		FTPES,
		SFTP
	}
	
	public interface IFTPClient
	{
        bool LoggedIn { get; }
        bool Anonymous { get; }

        void Append(string localFile, string remoteFile);

        void Close();

        void SetFTPHost(String hostName, int port);

        String Open();

        void Logon(string username, string password);


        List<string> GetRawListing(string path, FtpListOption options = 0);

        FtpListItem[] GetListing(string remoteDir, FtpListOption options = 0);

        String GetWorkingDirectory();

        FtpReply SetWorkingDirectory(string path);

        FtpReply CreateDirectory(string path);

        FtpReply DeleteDirectory(string path);

        FtpReply DeleteFile(string delFilePath);

        /// <summary>
        /// Returns false when the upload fails. UploadFile in CommandBase turns that into its own
        /// false result without logging.
        /// </summary>
        bool UploadFile(string localFilePath, string remotePath);

        bool DownloadFile(string localFile, string remoteFile);

        bool RenameFile(string srcName, string destName, out String errmsg);

        /// <summary>
        /// The int overload takes an age in days; the string overload takes the age as text.
        /// </summary>
        FtpReply DeleteFilesOlderThan(int olderThanDays, bool getNumberOnly = false, string moveToTrash = "", string recursive = "");
        FtpReply DeleteFilesOlderThan(string olderThan, bool getNumberOnly = false, string moveToTrash = "", string recursive = "");
        FtpReply DeleteAllFilesExceptNewest(int numNewest);

        FtpReply ArchiveFilesOlderThan(int olderThanDays);
        FtpReply ArchiveFilesOlderThan(string olderThan);

        IFTPClient Clone();
	}
}
