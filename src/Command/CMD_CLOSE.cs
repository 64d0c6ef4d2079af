using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for CLOSE: closes the session's connection.
    /// </summary>
    public class CMD_CLOSE : CommandBase
    {
        public CMD_CLOSE()
        {
            logonRequired = true;
        }

        protected override int Process(string ftp_params)
        {
            ftpClient.Close();
            Output("Connection closed.");
            return 0;
        }
    }
}
