using System;
using System.IO;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for !RMDIR: removes an empty local folder.
    /// </summary>
    public class CMD_LOCAL_RMDIR : CommandBase
    {
        public CMD_LOCAL_RMDIR()
        {
            cmdSyntax = "!rmdir local-folder";
        }

        protected override int Process(string ftp_params)
        {
            Directory.Delete(FileSystemUtil.GetStringArray(ftp_params, ' ')[0]);
            return 0;
        }
    }
}
