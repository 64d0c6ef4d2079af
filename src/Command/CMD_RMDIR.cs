using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for RMDIR and RM: removes a remote folder.
    /// </summary>
    public class CMD_RMDIR : CommandBase
    {
        public CMD_RMDIR()
        {
            logonRequired = true;
            cmdSyntax = "rmdir remote-folder";
        }

        protected override int Process(string ftp_params)
        {
            ftpClient.DeleteDirectory(FileSystemUtil.GetStringArray(ftp_params, ' ')[0]);
            return 0;
        }
    }
}
