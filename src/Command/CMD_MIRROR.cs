using System;
using System.IO;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for MIRROR, also what the -m switch runs: mirrors a local and a remote folder both
    /// ways.
    /// </summary>
    public class CMD_MIRROR : CommandBase
    {
        public CMD_MIRROR()
        {
            logonRequired = true;
            cmdSyntax = "mirror local-folder remote-folder";
        }

        protected override int Process(string ftp_params)
        {
            string[] paths = FileSystemUtil.GetStringArray(ftp_params, ' ');
            // A full local folder, as Mono maps the backslashes that the mirror joins only in a
            // rooted path.
            new FTPMirror(ftpClient, initiParams).StartFolderMirror(Path.GetFullPath(paths[0]), paths[1]);
            return 0;
        }
    }
}
