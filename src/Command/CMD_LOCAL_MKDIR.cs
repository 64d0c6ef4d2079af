using System;
using System.IO;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for !MKDIR: makes a local folder.
    /// </summary>
    public class CMD_LOCAL_MKDIR : CommandBase
    {
        public CMD_LOCAL_MKDIR()
        {
            cmdSyntax = "!mkdir local-folder";
        }

        protected override int Process(string ftp_params)
        {
            Directory.CreateDirectory(FileSystemUtil.GetStringArray(ftp_params, ' ')[0]);
            return 0;
        }
    }
}
