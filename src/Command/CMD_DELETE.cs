/*
 * Maps the mode chosen at construction to one remote delete or housekeeping call on the session
 * client. An empty mode deletes one named file, or each file that GetMatchFiles returns for a
 * wildcard name. The other modes read the first word as a number or a time text, and some also
 * pass the trash folder and the -r flag.
 */
using FluentFTP;
using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for DELETE, DEL and MDELETE (a file, or the files matching a wildcard name), and
    /// for the housekeeping words DEL_OFD, DEL_OFT, NUM_OFD, NUM_OFT, DEL_OFX, ARCH_OFD and
    /// ARCH_OFT, which act on the working folder.
    /// </summary>
    public class CMD_DELETE : CommandBase
    {
        private string m_mode;

        public CMD_DELETE(string mode)
        {
            m_mode = mode;
            logonRequired = true;
            // For example, mode "DEL_OFD" shows "del_ofd days|\"time\"|count [trash-folder] [-r]".
            cmdSyntax = mode == "" ? "delete remote-file" : mode.ToLower() + " days|\"time\"|count [trash-folder] [-r]";
        }

        protected override int Process(string ftp_params)
        {
            string[] words = FileSystemUtil.GetStringArray(ftp_params, ' ');
            if (m_mode == "")
            {
                if (!FileSystemUtil.HasWildCard(words[0]))
                {
                    // A plain name is deleted without printing anything; only wildcard matches
                    // print "Deleted:" lines.
                    ftpClient.DeleteFile(words[0]);
                    return 0;
                }
                foreach (FtpListItem item in GetMatchFiles(words[0]))
                {
                    ftpClient.DeleteFile(item.FullName);
                    Output("Deleted: " + item.FullName);
                }
                return 0;
            }

            // A further "-r" takes in the subfolders; any other further word is the trash folder.
            string trash = "";
            string recursive = "";
            // When several non-flag words follow, the last one wins as the trash folder.
            for (int i = 1; i < words.Length; i++)
            {
                if (words[i] == "-r")
                    recursive = words[i];
                else
                    trash = words[i];
            }

            // StrToInt gives 0 for text such as a time, so the time-based modes pass words[0]
            // itself instead.
            int number = StringUtil.StrToInt(words[0]);
            FtpReply reply;
            switch (m_mode)
            {
                case "DEL_OFD":
                    // The DEL_ and NUM_ pairs differ only in the boolean passed.
                    reply = ftpClient.DeleteFilesOlderThan(number, false, trash, recursive);
                    break;
                case "DEL_OFT":
                    reply = ftpClient.DeleteFilesOlderThan(words[0], false, trash, recursive);
                    break;
                case "NUM_OFD":
                    reply = ftpClient.DeleteFilesOlderThan(number, true, trash, recursive);
                    break;
                case "NUM_OFT":
                    reply = ftpClient.DeleteFilesOlderThan(words[0], true, trash, recursive);
                    break;
                case "DEL_OFX":
                    // DEL_OFX and both ARCH modes ignore the trash folder and -r.
                    reply = ftpClient.DeleteAllFilesExceptNewest(number);
                    break;
                case "ARCH_OFD":
                    reply = ftpClient.ArchiveFilesOlderThan(number);
                    break;
                // Covers ARCH_OFT and any other mode not listed above.
                default:
                    reply = ftpClient.ArchiveFilesOlderThan(words[0]);
                    break;
            }
            Output(reply.Message);
            return 0;
        }
    }
}
