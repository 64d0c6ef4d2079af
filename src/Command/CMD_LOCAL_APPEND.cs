using System;
using System.IO;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for !APPEND: appends the bytes of one local file to another.
    /// </summary>
    public class CMD_LOCAL_APPEND : CommandBase
    {
        public CMD_LOCAL_APPEND()
        {
            cmdSyntax = "!append source-file target-file";
        }

        protected override int Process(string ftp_params)
        {
            string[] paths = FileSystemUtil.GetStringArray(ftp_params, ' ');
            byte[] bytes = File.ReadAllBytes(paths[0]);
            using (FileStream target = new FileStream(paths[1], FileMode.Append, FileAccess.Write))
            {
                target.Write(bytes, 0, bytes.Length);
            }
            return 0;
        }
    }
}
