using System;
using System.IO;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for LCD and !CD: changes the current local folder when one is given, then prints
    /// it.
    /// </summary>
    public class CMD_LOCAL_CD : CommandBase
    {
        protected override int Process(string ftp_params)
        {
            if (!String.IsNullOrEmpty(ftp_params))
                Directory.SetCurrentDirectory(FileSystemUtil.GetStringArray(ftp_params, ' ')[0]);
            Output(Directory.GetCurrentDirectory());
            return 0;
        }
    }
}
