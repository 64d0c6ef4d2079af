using FluentFTP;
using ZenneLix.Util;
using System;
using System.IO;
using System.Linq;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for DOWNLOAD, the reverse of UPLOAD: fetches a remote folder or single file,
    /// optionally quietly, using parallel workers when configured.
    /// </summary>
    public class CMD_DOWNLOAD : CommandBase
    {
        public CMD_DOWNLOAD()
        {
            logonRequired = true;
        }

        protected override int Process(string ftp_params)
        {
            bool quiet = TakeQuiet(ref ftp_params);

            // First token is the remote source, second the local target; each missing token
            // falls back to the remote working or current local directory.
            string[] paths = FileSystemUtil.GetStringArray(ftp_params, ' ');
            string srcFTPPath = FileSystemUtil.ChangePath(ftpClient.GetWorkingDirectory(), paths == null ? null : paths[0]);
            // A relative local folder is made full, as Mono maps the backslashes joined below
            // only in a rooted path.
            string destLocalDir = (paths != null && paths.Length > 1) ? Path.GetFullPath(paths[1]) : Directory.GetCurrentDirectory();

            // A remote path is a folder when its parent lists it as one; the root has no parent
            // and is a folder.
            string srcName = FileSystemUtil.GetThisName(srcFTPPath);
            FtpListItem srcItem = null;
            if (srcName != null)
                srcItem = ftpClient.GetListing(srcFTPPath.Substring(0, srcFTPPath.LastIndexOf('/') + 1)).FirstOrDefault(item => item.Name == srcName);
            bool isDir = srcName == null || (srcItem != null && srcItem.Type == FtpFileSystemObjectType.Directory);

            ParallelTask pTask = new ParallelTask(initiParams.CtrlOptions.MultiThreadCount);

            bool success;
            // A folder is nested under a new local folder of its own name unless the target
            // already ends in that name.
            if (isDir && srcName != null && !String.Equals(FileSystemUtil.GetThisName(destLocalDir), srcName, StringComparison.OrdinalIgnoreCase))
            {
                Directory.CreateDirectory(destLocalDir + "\\" + srcName);
                success = DownloadFolder(pTask, srcFTPPath, destLocalDir + "\\" + srcName, quiet);
            }
            else if (isDir)
                success = DownloadFolder(pTask, srcFTPPath, destLocalDir, quiet);
            else
                success = DownloadFile(ftpClient, srcFTPPath, destLocalDir, srcItem == null ? DateTime.MinValue : srcItem.Modified, quiet);

            pTask.WaitToFinish();

            if (success)
                return 0;

            Output("Failed to download: \"" + srcFTPPath + "\"");

            return -2;
        }
    }
}
