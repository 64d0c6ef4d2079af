/*
 * Holds the shared machinery of every command and the transfer helpers they reuse. SetParams must
 * be called before Execute to supply the client, the input reader and the run settings. Execute
 * refuses a command that needs a logon when there is no logged-in client (-1). It returns -2 when
 * the parameters fail CheckParams, and otherwise runs the subclass's Process. The folder helpers
 * walk local or remote trees recursively. They skip entries that are filtered or that already
 * match in size and time. When the ParallelTask allows more than one task, each file transfer is
 * queued on it and runs on a client taken from FTPClientPool. Otherwise files are sent one after
 * another on the command's own client.
 */
using FluentFTP;
using ZenneLix.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenneLix.Command
{
    public abstract class CommandBase
    {
        /// <summary>
        /// Stays null until SetParams supplies a client or a logon command builds one; Execute
        /// checks it when logonRequired is set.
        /// </summary>
        protected IFTPClient ftpClient = null;
        protected InitiParams initiParams;
        protected TextReader txtReader;
        /// <summary>
        /// Set by subclasses whose Process needs a logged-in client; Execute tests it first.
        /// </summary>
        protected bool logonRequired = false;
        /// <summary>
        /// A non-empty syntax marks the command as needing parameters, and the same text is printed
        /// in the syntax error message.
        /// </summary>
        protected string cmdSyntax = "";

        protected abstract int Process(string ftp_params);

        public void SetParams(IFTPClient _ftpClient, TextReader _txtReader, InitiParams _initiParams)
        {
            ftpClient = _ftpClient;
            initiParams = _initiParams;
            txtReader = _txtReader;
        }

		public IFTPClient FTPClient
		{
			get { return ftpClient; }
		}

        /// <summary>
        /// The checks run in a fixed order: logon state (-1), then parameters (-2), then Process,
        /// whose own return code is passed back unchanged.
        /// </summary>
        public int Execute(string ftp_params)
        {
            if (logonRequired
                && (ftpClient == null || !ftpClient.LoggedIn)
                )
            {
                Output("Not logon; please enter: open FTPServerName");
                return -1;
            }

            if (!CheckParams(ftp_params))
            {
                return -2;
            }
            return Process(ftp_params);
        }

        protected void Output(string msg)
        {
            LogUtil.Log(msg, true);
        }

        protected virtual bool CheckParams(string ftp_params)
        {
            if (!String.IsNullOrEmpty(cmdSyntax) && String.IsNullOrEmpty(ftp_params))
            {
                Output("Syntax error. " + cmdSyntax);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes a leading "-q" off the parameters of UPLOAD and DOWNLOAD before they are split,
        /// otherwise "-q" would be taken as the source path; returns whether it was there.
        /// </summary>
        protected static bool TakeQuiet(ref string ftp_params)
        {
            // A space is added before testing, so "-q" alone also matches while "-qx" does not.
            // For "-q a b", ftp_params becomes "a b"; for "-q" alone it becomes empty.
            if (ftp_params == null || !(ftp_params + " ").StartsWith("-q ", StringComparison.OrdinalIgnoreCase))
                return false;
            ftp_params = ftp_params.Substring(2).Trim();
            return true;
        }

        /// <summary>
        /// Returns {local, remote} for commands that name the local file first. A second parameter
        /// sets the remote path; otherwise it is the working folder plus the local file's name. For
        /// example, "a.txt" with working folder "/in" gives "/in/a.txt".
        /// </summary>
        protected string[] GetPathsByLocalPath(string ftp_params)
        {
            string srcLocalPath = "";
            string destCloudPath = "";
            string[] paths = FileSystemUtil.GetStringArray(ftp_params, ' ');
            if (paths != null && paths.Length > 0)
            {
                srcLocalPath = paths[0].Trim();
                // A path that is not found as given is tried once more under the current
                // directory; if that fails too, it is kept as given.
                if (!File.Exists(srcLocalPath))
                {
                    string tmpSrcLocalPath = Environment.CurrentDirectory + "\\" + srcLocalPath;
                    if (File.Exists(tmpSrcLocalPath))
                        srcLocalPath = tmpSrcLocalPath;
                }
            }

            if (paths != null && paths.Length > 1)
                destCloudPath = paths[1].Trim();
            else
                destCloudPath = ftpClient.GetWorkingDirectory() + "/" + FileSystemUtil.GetThisName(srcLocalPath);

            return new string[] { srcLocalPath, destCloudPath };
        }

        /// <summary>
        /// Returns the same {local, remote} order as GetPathsByLocalPath, although the parameters
        /// here name the remote path first. The local path defaults to the current directory plus
        /// the remote file's name.
        /// </summary>
        protected string[] GetPathsByCloudPath(string ftp_params)
        {
            string srcLocalPath = "";
            string destCloudPath = "";
            string[] paths = FileSystemUtil.GetStringArray(ftp_params, ' ');
            if (paths != null && paths.Length > 0)
                destCloudPath = paths[0].Trim();

            if (paths != null && paths.Length > 1)
                srcLocalPath = paths[1].Trim();
            else
                srcLocalPath = Directory.GetCurrentDirectory() + "\\" + FileSystemUtil.GetThisName(destCloudPath);

            return new string[] { srcLocalPath, destCloudPath };
        }

        /// <summary>
        /// The files of a remote pattern's folder, the working one by default, whose names match
        /// the pattern's wildcard name.
        /// </summary>
        protected List<FtpListItem> GetMatchFiles(string remotePattern)
        {
            string path = FileSystemUtil.ChangePath(ftpClient.GetWorkingDirectory(), remotePattern);
            int idx = path.LastIndexOf('/');
            FtpListItem[] items = ftpClient.GetListing(path.Substring(0, idx + 1)).Where(item => item.Type == FtpFileSystemObjectType.File).ToArray();
            string[] names = FileSystemUtil.FindMatchFiles(path.Substring(idx + 1), items.Select(item => item.Name).ToArray());
            // Keeps the listing's order. Names are matched by exact string comparison against
            // those FindMatchFiles returned.
            return items.Where(item => names.Contains(item.Name)).ToList();
        }

        /// <summary>Download files and folders recursively</summary>
        /// <returns>True if success</returns>
        protected bool DownloadFolder(ParallelTask pTask, string srcFTPDir, string destLocalDir, bool quiet = false)
        {
			// A null listing is taken as an empty folder and counts as success.
			FtpListItem[] cloudItems = ftpClient.GetListing(srcFTPDir);

			if (cloudItems == null)
				return true;

            // A snapshot of the local destination's files and subfolders, used to find an existing
            // local entry for each remote item. Folders carry no size.
            List<FtpListItem> localItems = new List<FtpListItem>();

            if (Directory.Exists(destLocalDir))
            {
                string[] localFiles = Directory.GetFiles(destLocalDir);
                if (localFiles != null)
                {
                    foreach (var f in localFiles)
                    {
                        FileInfo fi = new FileInfo(f);
						FtpListItem localItem = new FtpListItem(){ 
							Name = fi.Name,
							FullName = fi.FullName,
							Modified = fi.LastWriteTime,
							Size = fi.Length, 
							Type = FtpFileSystemObjectType.File };
                        localItems.Add(localItem);
                    }
                }

                string[] localDirs = Directory.GetDirectories(destLocalDir);
                if (localDirs != null)
                {
                    foreach (var d in localDirs)
                    {
                        DirectoryInfo di = new DirectoryInfo(d);
						FtpListItem localItem = new FtpListItem(){ 
							Name = di.Name,
							FullName = di.FullName,
							Modified = di.LastWriteTime,
							Type = FtpFileSystemObjectType.Directory };
                        localItems.Add(localItem);
                    }
                }
            }


            for (int i = 0; i < cloudItems.Length; i++)
			{
                string fileName = cloudItems[i].Name;

				// Names are joined directly onto destLocalDir, so this check keeps each item's
				// path inside that folder.
				if (!IsPlainEntryName(fileName))
				{
					LogUtil.Log("FTP item \"" + fileName + "\" has been skipped downloading, name is not a plain file or folder name.", true);
					continue;
				}

				FtpListItem srcCloudItem = cloudItems[i];
				FtpListItem dstLocalItem = null;
				if (localItems != null)
					dstLocalItem = localItems.Where(item => String.Compare(item.Name, srcCloudItem.Name, true) == 0).FirstOrDefault();

				if (initiParams.Option != null && initiParams.Option.IsFilter(srcCloudItem, dstLocalItem))
				{
					LogUtil.Log("FTP file \"" + srcCloudItem.Name + "\" has been skipped downloading.", true);
					continue;
				}

				// Items of the same size whose times Compare reports as matching are skipped. This
				// check also applies to folders.
				if (dstLocalItem != null && dstLocalItem.Size == srcCloudItem.Size && dstLocalItem.Modified.Compare(srcCloudItem.Modified))
				{
					LogUtil.Log("FTP file \"" + dstLocalItem.Name + "\" has been skipped downloading, same file already existed in local folder; cloud file=" + srcCloudItem, true);
					continue;
				}

				if (cloudItems[i].Type == FtpFileSystemObjectType.Directory)
                {

                    // The local folder is created before recursing. The recursive call's result is
                    // not used, and this method returns true.
                    Directory.CreateDirectory(destLocalDir + "\\" + fileName);
                    DownloadFolder(pTask, srcFTPDir + "/" + fileName, destLocalDir + "\\" + fileName, quiet);

                }
                else if (cloudItems[i].Type == FtpFileSystemObjectType.File)
                {
                    string srcFileFullPath = srcFTPDir + "/" + fileName;
                    LogUtil.Log("Start downloading file " + srcFileFullPath + "; file=" + srcCloudItem, true);
                    // The time is copied before the lambda so each queued task keeps its own
                    // rather than the loop's current one.
                    if (pTask.GetMaxTaskNum() > 1)
                    {
                        DateTime srcModified = cloudItems[i].Modified;
                        // Called for each queued file, with the command's client and the task
                        // limit.
                        ZenneLix.FTPClient.FTPClientPool.Initialize(ftpClient, pTask.GetMaxTaskNum());
                        pTask.AddTask<bool>((t) =>
                        {
                            // Each task borrows a pooled client and returns it afterwards, so
                            // parallel downloads do not share one connection.
                            IFTPClient _ftpClient = ZenneLix.FTPClient.FTPClientPool.GetClient();
                            DownloadFile(_ftpClient, srcFileFullPath, destLocalDir, srcModified, quiet);
                            ZenneLix.FTPClient.FTPClientPool.Enqueue(_ftpClient);
                        }, true);
                    }
                    else
                    {
                        DownloadFile(ftpClient, srcFileFullPath, destLocalDir, cloudItems[i].Modified, quiet);
                    }
                    
                    // In the parallel case this is logged when the download is queued, not when it
                    // finishes.
                    LogUtil.Log("Downloaded: " + srcFileFullPath + " to " + destLocalDir, true);
                }
            }

            return true;
        }

        private static bool IsPlainEntryName(string name)
        {
            // Rejects empty names, ".", "..", names with either slash and names with characters
            // the platform forbids in file names.
            if (String.IsNullOrEmpty(name) || name == "." || name == "..")
                return false;
            if (name.IndexOfAny(new[] { '/', '\\' }) >= 0)
                return false;
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>Download one file</summary>
        /// <returns>True if success</returns>
        protected bool DownloadFile(IFTPClient _ftpClient, string srcFTPFilePath, string destLocalDir, DateTime lastModified, bool quiet = false)
        {
            try
            {
                string srcFileName = FileSystemUtil.GetThisName(srcFTPFilePath);
                string dstLocalFilePath = destLocalDir + "/" + srcFileName;
                _ftpClient.DownloadFile(dstLocalFilePath, srcFTPFilePath);

                // DateTime.MinValue means no time is known, and then the file keeps the time it
                // was written.
                if (lastModified > DateTime.MinValue)
                    File.SetLastWriteTime(dstLocalFilePath, lastModified);

                return true;
            }
            catch (UnauthorizedAccessException)
            {
                LogUtil.Log("Access denied writing: \"" + destLocalDir + "\"", true);
            }
            catch (Exception e)
            {
                LogUtil.Log(e.Message, true);
            }

            return false;
        }

        protected bool UploadFolder(string srcLocalDir, string destFTPDir, ParallelTask pTask, bool quiet = false)
        {
            FtpListItem[] ftpItems = null;
            try
            {
                // If the listing fails, ftpItems stays null. No remote match is then found, so no
                // file is skipped as already present.
                ftpItems = ftpClient.GetListing(destFTPDir);
            }
            catch (Exception)

            {
                LogUtil.Log("Failed to get folder list " + destFTPDir + " from FTP server.", true);
            }

            //sub folders
            string[] paths = Directory.GetDirectories(srcLocalDir);
            if (paths != null)
            {
                for (int i = 0; i < paths.Length; i++)
                {
					// With no Option set, every subfolder is uploaded.
					if (initiParams.Option != null)
					{
						DirectoryInfo di = new DirectoryInfo(paths[i]);
						FtpListItem dirItem = new FtpListItem() { Name = di.Name, FullName = di.FullName, Type = FtpFileSystemObjectType.Directory };
						FtpListItem destCloudItem = null;
						if (ftpItems != null)
							destCloudItem = ftpItems.Where(item => String.Compare(item.Name, di.Name, true) == 0).FirstOrDefault();

						if (initiParams.Option.IsFilter(dirItem, destCloudItem))
							continue;
					}

					// Remote subfolders are made here, as SFTP's upload does not make missing paths.
					ftpClient.CreateDirectory(destFTPDir + "/" + FileSystemUtil.GetThisName(paths[i]));
					UploadFolder(paths[i], destFTPDir + "/" + FileSystemUtil.GetThisName(paths[i]), pTask, quiet);
                }
            }

            //all files under the folder
            paths = Directory.GetFiles(srcLocalDir);
            // Each file is compared with a remote entry of the same name, ignoring case. It is
            // skipped when filtered or when the size matches and Compare reports matching times.
            for (var i = 0; i < paths.Length; i++)
            {
                string destUploadPath = destFTPDir + "/" + FileSystemUtil.GetThisName(paths[i]);

                FileInfo fi = new FileInfo(paths[i]);
				FtpListItem fileItem = new FtpListItem(){ 
					Name = fi.Name,
					FullName = fi.FullName,
					Modified = fi.LastWriteTime,
					Size = fi.Length, 
					Type = FtpFileSystemObjectType.File};
				FtpListItem destFileItem = null;
				if (ftpItems != null)
					destFileItem = ftpItems.Where(item => String.Compare(item.Name, fi.Name, true) == 0).FirstOrDefault();

				if (initiParams.Option != null && initiParams.Option.IsFilter(fileItem, destFileItem))
				{
					LogUtil.Log("Local file " + fileItem.Name + " has been skipped uploading.", true);
					continue;
				}

				if (destFileItem != null && destFileItem.Size == fileItem.Size && destFileItem.Modified.Compare(fileItem.Modified))
				{
					LogUtil.Log("Local file \"" + fileItem.Name + "\" has been skipped uploading, same file already existed in FTP folder; file: " + destFileItem, true);
					continue;
				}

				LogUtil.Log("Start uploading file " + paths[i] + "; file=" + fileItem, true);
				// A per-iteration local copy, so each queued lambda captures its own path.
				string localFile = paths[i];
                if (pTask.GetMaxTaskNum() > 1)
                {
                    ZenneLix.FTPClient.FTPClientPool.Initialize(ftpClient, pTask.GetMaxTaskNum());
                    pTask.AddTask<bool>((t) => 
                    {
                        IFTPClient _ftpClient = ZenneLix.FTPClient.FTPClientPool.GetClient();
                        UploadFile(_ftpClient, localFile, destUploadPath, quiet);
                        ZenneLix.FTPClient.FTPClientPool.Enqueue(_ftpClient);
                    }, true);
                }
                else
                {
                    UploadFile(ftpClient, localFile, destUploadPath, quiet);
                }
			}

            // Returns true in every case; failures of single files are only logged.
            return true;
        }

        /// <summary>
        /// destFTPDir is passed to the client as the remote path; returns false when the client
        /// fails, or on any exception after logging it.
        /// </summary>
        protected bool UploadFile(IFTPClient _ftpClient, string srcLocalFilePath, string destFTPDir, bool quiet = false)
        {
            try
            {
                if (!_ftpClient.UploadFile(srcLocalFilePath, destFTPDir))
                    return false;
                // quiet silences only the success message; errors are logged either way.
                if (!quiet)
                    LogUtil.Log("Uploaded: " + srcLocalFilePath + " to " + destFTPDir, true);
            }
            catch (UnauthorizedAccessException)
            {
                LogUtil.Log("Access denied writing: \"" + destFTPDir + "\"", true);
                return false;
            }
            catch (Exception e)
            {
                LogUtil.Log(e.Message, true);
                return false;
            }
            return true;
        }

        protected void DirLocal(string dirPath)
		{
            // An empty path lists the current directory. A relative path is joined to it with a
            // backslash, so "sub" under "C:\work" becomes "C:\work\sub". A rooted path is used as
            // given.
            string currentDir = Directory.GetCurrentDirectory();
            if (dirPath == null || dirPath == "")
            {
                dirPath = currentDir;
            }
            else if (!Path.IsPathRooted(dirPath))
            {
                dirPath = currentDir + "\\" + dirPath;
            }

			Console.WriteLine(dirPath);
			DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
			DirectoryInfo[] subdirInfos = dirInfo.GetDirectories();
			FileInfo[] fileInfos = dirInfo.GetFiles();

			// Subfolders are printed before files. Subfolder lines show "<DIR>" where file lines
			// show the size in bytes.
			foreach (DirectoryInfo subDirInfo in subdirInfos)
			{
				Console.WriteLine(subDirInfo.LastWriteTime + "\t<DIR>\t" + subDirInfo.Name);
			}
			foreach (FileInfo fileInfo in fileInfos)
			{
				Console.WriteLine(fileInfo.LastWriteTime + "\t" + fileInfo.Length + "\t" + fileInfo.Name);
			}
		}
    }
}
