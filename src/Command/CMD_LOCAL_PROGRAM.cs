using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for "!program [parameters]": runs a local program and prints what it wrote.
    /// </summary>
    public class CMD_LOCAL_PROGRAM : CommandBase
    {
        private string m_program;

        public CMD_LOCAL_PROGRAM(string ftp_cmd)
        {
            // The command loop upper-cases the word; program names are case-sensitive outside
            // Windows, so the name is lower-cased.
            m_program = ftp_cmd.Substring(1).ToLower();
        }

        protected override int Process(string ftp_params)
        {
            Output(FileSystemUtil.RunLocalCommand(m_program, ftp_params).TrimEnd());
            return 0;
        }
    }
}
