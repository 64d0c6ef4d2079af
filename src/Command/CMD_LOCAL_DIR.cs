using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for LLS, !LS and !DIR: lists a local folder, the current one by default.
    /// </summary>
    public class CMD_LOCAL_DIR : CommandBase
    {
        protected override int Process(string ftp_params)
        {
            DirLocal(ftp_params);
            return 0;
        }
    }
}
