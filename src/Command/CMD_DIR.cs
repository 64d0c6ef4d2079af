using FluentFTP;
using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for LS (names only) and DIR, MDIR (modified time, size or &lt;DIR&gt;, and name): lists
    /// a remote folder, the working one by default.
    /// </summary>
    public class CMD_DIR : CommandBase
    {
        private bool m_namesOnly;

        public CMD_DIR(bool namesOnly)
        {
            m_namesOnly = namesOnly;
            logonRequired = true;
        }

        protected override int Process(string ftp_params)
        {
            string[] paths = FileSystemUtil.GetStringArray(ftp_params, ' ');
            string folder = FileSystemUtil.ChangePath(ftpClient.GetWorkingDirectory(), paths == null ? null : paths[0]);
            foreach (FtpListItem item in ftpClient.GetListing(folder))
            {
                if (m_namesOnly)
                    Output(item.Name);
                else if (item.Type == FtpFileSystemObjectType.Directory)
                    Output(item.Modified + "\t<DIR>\t" + item.Name);
                else
                    Output(item.Modified + "\t" + item.Size + "\t" + item.Name);
            }
            return 0;
        }
    }
}
