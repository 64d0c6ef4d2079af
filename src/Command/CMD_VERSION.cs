/*
 * Prints the entry assembly's version number and always returns 0.
 */
using System.Reflection;
using System;

namespace ZenneLix.Command
{

    public class CMD_VERSION : CommandBase
    {

        protected override int Process(string ftp_params)
        {
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            Output("Version " + version.ToString());

            return 0;
        }

    }
}
