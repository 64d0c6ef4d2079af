using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for PUT and SEND: uploads one local file.
    /// </summary>
    public class CMD_PUT : CommandBase
    {
        public CMD_PUT()
        {
            logonRequired = true;
            cmdSyntax = "put local-file [remote-file]";
        }

        protected override int Process(string ftp_params)
        {
            string[] paths = GetPathsByLocalPath(ftp_params);
            if (UploadFile(ftpClient, paths[0], paths[1]))
                return 0;
            return -2;
        }
    }
}
