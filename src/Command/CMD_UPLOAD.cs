/*
 * Uploads a local folder or single file to the FTP server. A leading -q is taken off first, then
 * the first space-separated parameter is the local source and the second is the remote
 * destination; each defaults to the local current folder and the remote working folder. Folders go
 * through UploadFolder and files through UploadFile. The ParallelTask created here is shared by
 * every recursive UploadFolder call, and queued uploads are waited on before the result is
 * reported.
 */
using FluentFTP;
using ZenneLix.Util;
using System;
using System.IO;

namespace ZenneLix.Command
{
    public class CMD_UPLOAD : CommandBase
    {
        public CMD_UPLOAD()
        {
            logonRequired = true;
        }
        
        protected override int Process(string ftp_params)
        {
            string srcLocalPath;
            string destFTPDir;
            bool quiet = TakeQuiet(ref ftp_params);

            if (!String.IsNullOrEmpty(ftp_params))
            {
                ftp_params = ftp_params.Trim();
            }

			if (!String.IsNullOrEmpty(ftp_params))
			{
                string[] paths = FileSystemUtil.GetStringArray(ftp_params, ' ');
                if (paths != null && paths.Length > 0)
                    srcLocalPath = paths[0].Trim();
                else
                    srcLocalPath = Directory.GetCurrentDirectory();

                if (paths != null && paths.Length > 1)
                    destFTPDir = paths[1].Trim();
                else
                    destFTPDir = ftpClient.GetWorkingDirectory();
            }
            else
            {
                srcLocalPath = Directory.GetCurrentDirectory();
                destFTPDir = ftpClient.GetWorkingDirectory();
            }

            bool isDir;
            if (Directory.Exists(srcLocalPath))
                isDir = true;
            else
                isDir = false;

			ParallelTask pTask = new ParallelTask(initiParams.CtrlOptions.MultiThreadCount);

            bool success;
            string srcFolderName = FileSystemUtil.GetThisName(srcLocalPath);
            // A folder is nested under its own name unless the destination already ends in it,
            // ignoring case: "photos" sent to "/backup" goes to "/backup/photos", while sent to
            // "/backup/Photos" it goes straight in.
            if (isDir && !String.Equals(FileSystemUtil.GetThisName(destFTPDir), srcFolderName, StringComparison.OrdinalIgnoreCase))
            {
                ftpClient.CreateDirectory(destFTPDir + "/" + srcFolderName);
                success = UploadFolder(srcLocalPath, destFTPDir + "/" + srcFolderName, pTask, quiet);
            }
            else if (isDir)
                success = UploadFolder(srcLocalPath, destFTPDir, pTask, quiet);
            else
                success = UploadFile(ftpClient, srcLocalPath, destFTPDir + "/" + srcFolderName, quiet);

			// Blocks until every queued upload has ended, so the command does not return while
			// transfers are still running.
			pTask.WaitToFinish();

            if (success)
                return 0;

            Output("Access denied writing: \"" + destFTPDir + "\"");

            return -2;
        }

    }
}
