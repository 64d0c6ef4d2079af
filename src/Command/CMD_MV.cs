using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for MV: moves a remote file into a remote folder under its own name, through
    /// RENAME.
    /// </summary>
    public class CMD_MV : CMD_RENAME
    {
        public CMD_MV()
        {
            cmdSyntax = "mv remote-file remote-folder";
        }

        protected override int Process(string ftp_params)
        {
            string[] paths = FileSystemUtil.GetStringArray(ftp_params, ' ');
            return base.Process("\"" + paths[0] + "\" \"" + paths[1] + "/" + FileSystemUtil.GetThisName(paths[0]) + "\"");
        }
    }
}
