/*
 * Makes a remote folder named by the first word, after logon, passing the path as typed rather
 * than resolving it against the working folder.
 */
using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for MKDIR: makes a remote folder.
    /// </summary>
    public class CMD_MKDIR : CommandBase
    {
        public CMD_MKDIR()
        {
            logonRequired = true;
            cmdSyntax = "mkdir remote-folder";
        }

        protected override int Process(string ftp_params)
        {
            ftpClient.CreateDirectory(FileSystemUtil.GetStringArray(ftp_params, ' ')[0]);
            return 0;
        }
    }
}
