/*
 * Runs the command-line client. Arguments are parsed into InitiParams, a command source is chosen
 * (a one-line MIRROR script, a script file or the console), and a first logon may be made. Execute
 * then reads lines one at a time and splits each into an upper-cased command word and its
 * parameters. It hands these to a command object built by CommandFactory. The current IFTPClient
 * passes from command to command: each gets it through SetParams, may replace it, and the one it
 * leaves goes to the next.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
namespace ZenneLix
{
    public class FTPClientCore
    {
        private IFTPClient ftpClient = null;
        private TextReader txtReader = null;
        private InitiParams initiParams;

        public static void Main (string[] args)
        {
            FTPClientCore ftpCore = new FTPClientCore();
            ftpCore.Execute(args);
            System.Threading.Thread.Sleep(500);
        }

        public void Execute(string[] args)
        {
            // In order to improve upload performance
            System.Net.ServicePointManager.DefaultConnectionLimit = 200;
            // Raises the thread pool's minimum worker and I/O thread counts to 100, so parallel
            // transfers get threads at once rather than through the pool's gradual thread
            // injection.
            System.Threading.ThreadPool.SetMinThreads(100, 100);

            try
            {
                bool ret = InitParams(args);
                string cmdLine;
                // Only a script file counts as batch mode, which hides the prompt and stops at the
                // first failing command. Mirror mode is not batch; it ends when its one-line
                // reader runs out.
                bool isBatch = !string.IsNullOrEmpty(initiParams.ScriptFile);
                // A failed start ends the program only in script or mirror mode, or after the help
                // switch, which leaves no reader; the interactive prompt still opens so the user
                // can type "open" by hand.
                if (!ret && (initiParams.IsMirror || isBatch || txtReader == null))
                {   // If background mirroring fails, the program exits
                    return;
                }

                if (initiParams.EnableDebug)
                {
                    if (!string.IsNullOrEmpty(initiParams.LogFile))
                    {
                        LogUtil.SetLogFile (initiParams.LogFile);
                    }
                    LogUtil.OnApplicationStart ();
                }

                string ftpcmd = null;
                while (true)
                {
                    if (!isBatch)
                    {
                        // The prompt names the current host's protocol: ftps for FTPS and FTPES,
                        // sftp for SFTP, and ftp otherwise or when there is no host.
                        string preffix = "ftp";
                        if (initiParams != null && initiParams.Host != null)
                        {
                            switch (initiParams.Host.Protocol)
                            {
                                case FTPProtocol.FTPS:
                                case FTPProtocol.FTPES:
                                    preffix = "ftps";
                                    break;
                                case FTPProtocol.SFTP:
                                    preffix = "sftp";
                                    break;
                                default:
                                    preffix = "ftp";
                                    break;
                            }
                        }
                        Console.Write(preffix + "> ");
                    }

                    ftpcmd = null;
                    string parms = null;
                    // ReadLine returns null at end of input, which ends the loop.
                    cmdLine = txtReader.ReadLine();
                    if (cmdLine == null)
                    {
                        return;
                    }
                    cmdLine = cmdLine.Trim();

                    // An empty line ends the session only when IsEnded finds the reader exhausted;
                    // otherwise the loop reads on.
                    if (cmdLine == null || cmdLine == "")
                    {
                        if (!IsEnded(txtReader))
                        {
                            continue;
                        }
                        else
                        {
                            return;
                        }
                    }
                    else if (cmdLine.StartsWith ("#"))
                    {   // Comment
                        continue;
                    }
                    else if (cmdLine.StartsWith ("//"))
                    {   // Comment
                        continue;
                    }

                    // The command word is everything before the first space; e.g. "put a b.txt"
                    // gives ftpcmd "PUT" and parms "a b.txt". With no space, parms stays null.
                    int idx = cmdLine.IndexOf(' ');
                    if (idx < 0)
                    {
                        ftpcmd = cmdLine.ToUpper();
                    }
                    else
                    {
                        ftpcmd = cmdLine.Substring (0, idx).ToUpper ();
                        parms = cmdLine.Substring(idx + 1).Trim();
                    }

                    // These words leave the loop; the finally block below closes the client.
                    if (ftpcmd == "QUIT" || ftpcmd == "BYE" || ftpcmd == "EXIT" || ftpcmd == "CLOSE" || ftpcmd == "END")
                    {
                        return;
                    }

                    parms = initiParams.ReplaceParams (parms);
                    int iret = 0;
                    // Any exception while building or running the command is logged and counted as
                    // result -2, so the console loop goes on while a script stops.
                    try
                    {
                        Command.CommandBase cmdObj = Command.CommandFactory.GetCommand (ftpcmd);
                        cmdObj.SetParams (ftpClient, txtReader, initiParams);
                        iret = cmdObj.Execute (parms);
                        // ftpClient might be changed by sub commands, such as Open, SwitchPath
                        ftpClient = cmdObj.FTPClient;
                    }
                    catch (Exception exCmd)
                    {
                        iret = -2;
                        LogUtil.Log(exCmd.Message, true);
                    }

                    // A non-zero result stops a script; the interactive and mirror loops ignore
                    // it.
                    if (iret != 0 & isBatch)
                    {
                        break;
                    }
                }
                // Reached only through the batch break above, since every other exit returns from
                // inside the loop.
                LogUtil.Log("The command " + ftpcmd + " failed. Batch FTP aborted.", true);
            }
            catch (Exception exCore)
            {
                LogUtil.Log (exCore.Message, true);
            }
            finally
            {
                // Closed before the process ends, as the runtime's own close of a TLS session
                // at exit waits until it gives up.
                if (ftpClient != null && ftpClient.LoggedIn)
                    ftpClient.Close();
                ZenneLix.FTPClient.FTPClientPool.Close();
            }
        }

        /// <summary>
        /// Initialize parameters from arguments provided to the executable from the command line
        /// </summary>
        /// <param name="args">
        /// Command line parameters 
        /// </param>
        public bool InitParams(string[] args)
        {
            FTPHost ftpHost = null;
            string scriptFile = null;

            initiParams = new InitiParams();
            if (initiParams.Parse(args) == 2)
            {
                initiParams.PrintUsage();
                return false;
            }
            ftpHost = initiParams.Host;
                
            if (initiParams.IsMirror)
            {
                // Mirror mode becomes a script of one MIRROR command with both folders quoted,
                // read from memory. After that line ReadLine returns null and Execute returns.
                string txtMirror = "MIRROR \"" + initiParams.Mirror_Local_Folder + "\" \"" + initiParams.Mirror_FTP_Folder + "\"";
                txtReader = new System.IO.StringReader(txtMirror);
            }
            else if (!string.IsNullOrEmpty(initiParams.ScriptFile))
            {
                scriptFile = initiParams.ScriptFile;
                if (!System.IO.File.Exists(scriptFile))
                {
                    LogUtil.Log("Script file does not exist, file=" + scriptFile, true);
                    return false;
                }
                txtReader = System.IO.File.OpenText(scriptFile);
                return true;
            }
            else
            {
                // http://stackoverflow.com/questions/6522814/what-parameter-should-i-pass-to-system-console-new-streamreaderconsole-openst
                // http://stackoverflow.com/questions/7283993/surrogate-treatment-and-console-inputencoding-in-c-sharp
                // UTF-16 suits the Windows console only; elsewhere it garbles typed input.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    Console.InputEncoding = System.Text.Encoding.Unicode;
                    Console.OutputEncoding = System.Text.Encoding.Unicode;
                }
                txtReader = Console.In;
                if (string.IsNullOrEmpty(ftpHost.Address))
                {
                    Console.WriteLine ("Please enter: open FTPServerName");
                    return false;
                }
            }

            if (ftpHost != null)
            {
                // The first logon reuses CMD_OPEN's logic, and on success its client becomes the
                // shared one.
                Command.CMD_OPEN cmdOpen = new Command.CMD_OPEN();
                cmdOpen.SetParams(ftpClient, txtReader, initiParams);
                bool bRet = cmdOpen.tryToLogon(ftpHost);
                if (bRet)
                {
                    ftpClient = cmdOpen.FTPClient;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs one command outside the read loop, with the same log setup as Execute, and keeps
        /// the client the command leaves. It reads initiParams and txtReader, so InitParams must
        /// have run first.
        /// </summary>
        public void TestCommand(string ftp_cmd, string ftp_params)
        {
            if (initiParams.EnableDebug)
            {
                if (!string.IsNullOrEmpty(initiParams.LogFile))
                {
                    LogUtil.SetLogFile (initiParams.LogFile);
                }
                LogUtil.OnApplicationStart ();
            }

            Command.CommandBase cmdObj = Command.CommandFactory.GetCommand (ftp_cmd.ToUpper());
            cmdObj.SetParams (ftpClient, txtReader, initiParams);
            cmdObj.Execute (ftp_params);
            // ftpClient might be changed by sub commands, such as Open, SwitchPath
            ftpClient = cmdObj.FTPClient;
        }

        /// <summary>
        /// Reports end of input only for a StreamReader at end of stream or a StringReader whose
        /// Peek returns -1. Any other reader never counts as ended. It inspects the txtReader
        /// field.
        /// </summary>
        private bool IsEnded(TextReader tReader)
        {
            System.IO.StreamReader reader = txtReader as System.IO.StreamReader;
            if (reader != null)
            {
                if (reader.EndOfStream)
                {
                    return true;
                }
            }

            System.IO.StringReader sReader = txtReader as System.IO.StringReader;
            if (sReader != null)
            {
                if (sReader.Peek() < 0)
                {
                    return true;
                }
            }
            
            return false;
        }
    }
}
