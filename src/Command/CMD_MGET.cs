using FluentFTP;
using System;
using System.IO;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for MGET: downloads the files of a remote folder whose names match a wildcard
    /// pattern into a local folder, the current one by default.
    /// </summary>
    public class CMD_MGET : CommandBase
    {
        public CMD_MGET()
        {
            logonRequired = true;
            cmdSyntax = "mget remote-pattern [local-folder]";
        }

        protected override int Process(string ftp_params)
        {
            string[] paths = FileSystemUtil.GetStringArray(ftp_params, ' ');
            string localFolder = paths.Length > 1 ? paths[1] : Directory.GetCurrentDirectory();
            Directory.CreateDirectory(localFolder);

            int ret = 0;
            foreach (FtpListItem item in GetMatchFiles(paths[0]))
            {
                if (!DownloadFile(ftpClient, item.FullName, localFolder, item.Modified))
                    ret = -2;
                else
                    Output("Downloaded: " + item.FullName + " to " + localFolder);
            }
            return ret;
        }
    }
}
