using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for any word the factory does not know.
    /// </summary>
    public class CMD_LOCAL_UNKNOWN : CommandBase
    {
        private string m_cmd;

        public CMD_LOCAL_UNKNOWN(string ftp_cmd)
        {
            m_cmd = ftp_cmd;
        }

        protected override int Process(string ftp_params)
        {
            Output("Invalid command: " + m_cmd + ". Enter HELP for the list of commands.");
            return -2;
        }
    }
}
