using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for APPEND: appends a local file to a remote one.
    /// </summary>
    public class CMD_APPEND : CommandBase
    {
        public CMD_APPEND()
        {
            logonRequired = true;
            cmdSyntax = "append local-file [remote-file]";
        }

        protected override int Process(string ftp_params)
        {
            string[] paths = GetPathsByLocalPath(ftp_params);
            ftpClient.Append(paths[0], FileSystemUtil.ChangePath(ftpClient.GetWorkingDirectory(), paths[1]));
            Output("Appended: " + paths[0] + " to " + paths[1]);
            return 0;
        }
    }
}
