using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for RENAME and REN: renames a remote file or folder.
    /// </summary>
    public class CMD_RENAME : CommandBase
    {
        public CMD_RENAME()
        {
            logonRequired = true;
            cmdSyntax = "rename from-name to-name";
        }

        protected override int Process(string ftp_params)
        {
            string[] paths = FileSystemUtil.GetStringArray(ftp_params, ' ');
            string errmsg;
            if (ftpClient.RenameFile(paths[0], paths[1], out errmsg))
                return 0;

            Output(errmsg);
            return -2;
        }
    }
}
