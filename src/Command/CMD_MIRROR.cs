using System;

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
            new FTPMirror(ftpClient, initiParams).StartFolderMirror(paths[0], paths[1]);
            return 0;
        }
    }
}
