using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for OPEN: parses a host or URL, with an optional port, into the startup host, so
    /// the switches given at start still apply, and logs on to it.
    /// </summary>
    public class CMD_OPEN : CMD_USER
    {
        public CMD_OPEN()
        {
            cmdSyntax = "open host-name-or-url [port]";
        }

        protected override int Process(string ftp_params)
        {
            initiParams.Host.Port = 0;
            initiParams.Host.Parse(ftp_params);
            if (tryToLogon(initiParams.Host))
                return 0;
            return -2;
        }
    }
}
