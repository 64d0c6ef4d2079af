using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for CD: changes the remote working folder, relative to the current one or
    /// absolute.
    /// </summary>
    public class CMD_CD : CommandBase
    {
        public CMD_CD()
        {
            logonRequired = true;
            cmdSyntax = "cd remote-folder";
        }

        protected override int Process(string ftp_params)
        {
            string folder = FileSystemUtil.GetStringArray(ftp_params, ' ')[0];
            ftpClient.SetWorkingDirectory(FileSystemUtil.ChangePath(ftpClient.GetWorkingDirectory(), folder));
            Output(ftpClient.GetWorkingDirectory());
            return 0;
        }
    }
}
