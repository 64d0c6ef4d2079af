using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for MLS: prints a remote folder's listing as the server gives it.
    /// </summary>
    public class CMD_MLS : CommandBase
    {
        public CMD_MLS()
        {
            logonRequired = true;
        }

        protected override int Process(string ftp_params)
        {
            string[] paths = FileSystemUtil.GetStringArray(ftp_params, ' ');
            string folder = FileSystemUtil.ChangePath(ftpClient.GetWorkingDirectory(), paths == null ? null : paths[0]);
            foreach (string line in ftpClient.GetRawListing(folder))
            {
                Output(line);
            }
            return 0;
        }
    }
}
