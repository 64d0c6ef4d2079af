using System;
using System.IO;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for LPWD and !PWD: prints the current local folder.
    /// </summary>
    public class CMD_LOCAL_PWD : CommandBase
    {
        protected override int Process(string ftp_params)
        {
            Output(Directory.GetCurrentDirectory());
            return 0;
        }
    }
}
