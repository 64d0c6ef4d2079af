using System;

namespace ZenneLix.Command
{
    /// <summary>
    /// Handler for DISCONNECT, QUIT, BYE and EXIT: closes the session's connection as CLOSE does.
    /// </summary>
    public class CMD_QUIT : CMD_CLOSE
    {
    }
}
