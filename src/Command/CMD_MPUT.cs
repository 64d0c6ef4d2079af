using System;
using System.IO;
using System.Linq;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for MPUT: uploads the files of a local folder, the current one by default, whose
    /// names match a wildcard pattern.
    /// </summary>
    public class CMD_MPUT : CommandBase
    {
        public CMD_MPUT()
        {
            logonRequired = true;
            cmdSyntax = "mput local-pattern [remote-folder]";
        }

        protected override int Process(string ftp_params)
        {
            string[] paths = FileSystemUtil.GetStringArray(ftp_params, ' ');
            string pattern = FileSystemUtil.GetThisName(paths[0]);
            string localFolder = paths[0].Substring(0, paths[0].Length - pattern.Length);
            if (localFolder == "")
                localFolder = Directory.GetCurrentDirectory();
            string remoteFolder = paths.Length > 1 ? paths[1] : ftpClient.GetWorkingDirectory();

            int ret = 0;
            string[] names = Directory.GetFiles(localFolder).Select(Path.GetFileName).ToArray();
            foreach (string name in FileSystemUtil.FindMatchFiles(pattern, names))
            {
                if (!UploadFile(ftpClient, Path.Combine(localFolder, name), remoteFolder + "/" + name))
                    ret = -2;
            }
            return ret;
        }
    }
}
