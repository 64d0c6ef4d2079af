using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for PWD: prints the remote working folder.
    /// </summary>
    public class CMD_PWD : CommandBase
    {
        public CMD_PWD()
        {
            logonRequired = true;
        }

        protected override int Process(string ftp_params)
        {
            Output(ftpClient.GetWorkingDirectory());
            return 0;
        }
    }
}
