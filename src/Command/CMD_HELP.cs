using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for HELP, ? and /?: prints the usage.
    /// </summary>
    public class CMD_HELP : CommandBase
    {
        protected override int Process(string ftp_params)
        {
            initiParams.PrintUsage();
            return 0;
        }
    }
}
