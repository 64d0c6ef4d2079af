using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for GET and RECV: downloads one remote file.
    /// </summary>
    public class CMD_GET : CommandBase
    {
        public CMD_GET()
        {
            logonRequired = true;
            cmdSyntax = "get remote-file [local-file]";
        }

        protected override int Process(string ftp_params)
        {
            string[] paths = GetPathsByCloudPath(ftp_params);
            if (!ftpClient.DownloadFile(paths[0], paths[1]))
            {
                Output("Failed to download: " + paths[1]);
                return -2;
            }
            Output("Downloaded: " + paths[1] + " to " + paths[0]);
            return 0;
        }
    }
}
