using System;
using System.IO;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for !DEL and !DELETE: deletes a local file.
    /// </summary>
    public class CMD_LOCAL_DELETE : CommandBase
    {
        public CMD_LOCAL_DELETE()
        {
            cmdSyntax = "!del local-file";
        }

        protected override int Process(string ftp_params)
        {
            File.Delete(FileSystemUtil.GetStringArray(ftp_params, ' ')[0]);
            return 0;
        }
    }
}
