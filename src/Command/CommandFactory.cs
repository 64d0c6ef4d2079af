/*
 * Maps a command word to a new handler object. Several aliases map to one handler. The delete
 * family maps to CMD_DELETE with a mode string. Any other word becomes a local-program command if
 * it starts with "!", or an unknown-command handler otherwise. A fresh instance is built on each
 * call, so no handler state carries over from one command to the next.
 */
using System;

namespace ZenneLix.Command
{
    public class CommandFactory
    {
        public static CommandBase GetCommand(string ftp_cmd)
        {
            CommandBase command = null;

            //work out which command handler to use
			switch (ftp_cmd)
			{
				case "APPEND":
					command = new CMD_APPEND();
					break;

				case "!APPEND":
					command = new CMD_LOCAL_APPEND();
					break;

				case "OPEN":
					command = new CMD_OPEN();
					break;

				case "LS":
					command = new CMD_DIR(true);
					break;

				case "MLS":
					command = new CMD_MLS();
					break;

				case "MDIR":
				case "DIR":
					command = new CMD_DIR(false);
					break;

				case "LLS":
				case "!LS":
				case "!DIR":
					command = new CMD_LOCAL_DIR();
					break;

				case "PWD":
					command = new CMD_PWD();
					break;

				case "LPWD":
				case "!PWD":
					command = new CMD_LOCAL_PWD();
					break;

				case "CD":
					command = new CMD_CD();
					break;

				case "LCD":
				case "!CD":
					command = new CMD_LOCAL_CD();
					break;

				case "MKDIR":
					command = new CMD_MKDIR();
					break;

				case "!MKDIR":
					command = new CMD_LOCAL_MKDIR();
					break;

				case "RM":
				case "RMDIR":
					command = new CMD_RMDIR();
					break;

				case "!RMDIR":
					command = new CMD_LOCAL_RMDIR();
					break;

				case "MDELETE":
				case "DELETE":
				case "DEL":
					command = new CMD_DELETE("");
					break;
                // These words all share CMD_DELETE and pass their own word as the mode; plain
                // DELETE and its aliases pass an empty mode.
                case "DEL_OFT":
                    command = new CMD_DELETE("DEL_OFT");
                    break;
                case "DEL_OFD":
                    command = new CMD_DELETE("DEL_OFD");
                    break;
                case "DEL_OFX":
                    command = new CMD_DELETE("DEL_OFX");
                    break;
                case "NUM_OFT":
                    command = new CMD_DELETE("NUM_OFT");
                    break;
                case "NUM_OFD":
                    command = new CMD_DELETE("NUM_OFD");
                    break;
                case "ARCH_OFT":
                    command = new CMD_DELETE("ARCH_OFT");
                    break;
                case "ARCH_OFD":
                    command = new CMD_DELETE("ARCH_OFD");
                    break;

				case "!DEL":
				case "!DELETE":
					command = new CMD_LOCAL_DELETE();
					break;

				case "SEND":
				case "PUT":
					command = new CMD_PUT();
					break;

				case "MPUT":
					command = new CMD_MPUT();
					break;

				case "RECV":
				case "GET":
					command = new CMD_GET();
					break;

				case "MGET":
					command = new CMD_MGET();
					break;

				case "REN":
				case "RENAME":
					command = new CMD_RENAME();
					break;

				case "CLOSE":
					command = new CMD_CLOSE();
					break;

				case "USER":
					command = new CMD_USER();
					break;

                case "DOWNLOAD":
                    command = new CMD_DOWNLOAD();
                    break;

				case "UPLOAD":
					command = new CMD_UPLOAD();
					break;

				case "MIRROR":
					command = new CMD_MIRROR();
					break;

				case "MV":
					command = new CMD_MV();
					break;

				case "?":
				case "/?":
				case "HELP":
					command = new CMD_HELP();
					break;

				case "VER":
				case "VERSION":
					command = new CMD_VERSION();
					break;

				case "DISCONNECT":
				case "EXIT":
				case "QUIT":
				case "BYE":
					command = new CMD_QUIT();
					break;

				// The default branch always builds a handler, so GetCommand never returns null.
				// The whole word, "!" included, goes to the handler.
				default:
					if (ftp_cmd.StartsWith("!"))
					{
						command = new CMD_LOCAL_PROGRAM(ftp_cmd);
					}
					else
					{
						command = new CMD_LOCAL_UNKNOWN(ftp_cmd);
					}
					break;
			}

            return command;
        }
    }
}
