/*
 * Logs on to the server held in the shared host settings, using the name and optional password
 * given after "user". tryToLogon closes any logged-in session and builds a new client for the
 * host's protocol: SFTP or raw FTP. It opens the connection, then loops to prompt for missing
 * credentials and try to log on. The new client replaces this command's ftpClient field, and the
 * FTPClient property exposes it.
 */
using System;

namespace ZenneLix.Command
{
    public class CMD_USER : CommandBase
    {
        string ftpServerName;
        public CMD_USER()
        {
            cmdSyntax = "user user-name [password]";
        }

        protected override int Process(string ftp_params)
        {
            // ftp_params cannot be empty here: cmdSyntax is set, so Execute's CheckParams rejects
            // empty input before Process runs, and user[0] always exists.
            string[] user = FileSystemUtil.GetStringArray(ftp_params, ' ');
            string username = user[0];
            string password = "";
            if (user.Length >= 2)
                password = user[1];

            // The values are written into the shared Host object, so they remain there for later
            // uses of the same settings.
            initiParams.Host.Username = username;
            initiParams.Host.Password = password;

            if (tryToLogon(initiParams.Host))
                return 0;
            else
                return -2;
        }

        public bool tryToLogon(FTPHost ftpHost)
        {
            this.ftpServerName = ftpHost.Address;
            if (String.IsNullOrEmpty(this.ftpServerName))
            {
                Console.WriteLine("FTPServerName is empty.");
                return false;
            }

            this.ftpServerName = this.ftpServerName.Trim();

            // A session that is replaced is closed first, as a TLS session left open holds up the
            // end of the program.
            if (ftpClient != null && ftpClient.LoggedIn)
                ftpClient.Close();

            // Only SFTP gets its own client class; FTP, FTPS and FTPES all go to RawFTPClient,
            // which is given the protocol value.
            if (ftpHost.Protocol == ZenneLix.FTPProtocol.SFTP)
                ftpClient = new SFTPClient();
            else
                ftpClient = new RawFTPClient(ftpHost.Protocol);

            ftpClient.SetFTPHost(this.ftpServerName, ftpHost.Port);

            ftpClient.Open();
            
            // -A with no user given logs on anonymously.
            if (initiParams.isAnonymous && String.IsNullOrEmpty(ftpHost.Username))
            {
                ftpHost.Username = "anonymous";
                ftpHost.Password = "anonymous";
            }

            bool result;

            // Loops only to re-prompt after a failed logon. A logon that works, or a socket error,
            // leaves the loop with the result set. An empty password returns false at once.
            while (true)
            {
                if (String.IsNullOrEmpty(ftpHost.Username))
                {
                    Console.Write("User: (" + ftpHost.Address + "):");
                    string username = (txtReader.ReadLine() ?? "").Trim();
                    ftpHost.Username = username;
                }

                if (String.IsNullOrEmpty(ftpHost.Password))
                {
                    Console.Write("Password:");

                    string password;
                    // When a script file is used, the password is read as a plain line from the
                    // reader. Key-by-key masked input is used only for interactive sessions.
                    if (!String.IsNullOrEmpty(initiParams.ScriptFile))
                    {
                        password = txtReader.ReadLine();
                    }
                    else
                    {
                        password = ZenneLix.Util.ConsoleKeyUtil.ReadPassword();
                    }
                    ftpHost.Password = password;
                }

                if (String.IsNullOrEmpty(ftpHost.Password))
                {
                    Console.WriteLine("530 Not logged on, user (" + ftpHost.Username + ") or password incorrect!");
                    return false;
                }

                try
                {
                    ftpClient.Logon(ftpHost.Username, ftpHost.Password);
                    Output("User("+ ftpHost.Username +") logged on ftp server " + ftpHost.Address + " successfully.");
                    result = true;
                }
                catch (System.Net.Sockets.SocketException)
                {
                    Output("Failed to connect to FTP server.");
                    result = false;
                }
                catch (Exception e)
                {
                    Output("Failed to log on to FTP server: " + e.Message);
                    ftpHost.Username = "";
                    ftpHost.Password = "";
                    continue;
                }

                break;
            }

            return result;
        }
    }
}
