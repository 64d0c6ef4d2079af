/*
 * Turns the command-line arguments into connection and run settings. Parse creates fresh Host,
 * Option and CtrlOptions objects, then reads the arguments in order, so a later switch overrides
 * an earlier one. Anything not recognised as a switch is handed whole to Host.Parse. Parse returns
 * 2 when a help switch is met and 0 otherwise, and throws on a malformed -m value. Values given as
 * -%NAME%:VALUE are kept in ParamsDict for ReplaceParams to substitute into command lines, and
 * PrintUsage writes the help text.
 */
using FluentFTP;

using System;
using System.Collections.Generic;
using ZenneLix;


namespace ZenneLix
{
    public class InitiParams
    {
        public FTPHost Host;

        /// <summary>
        /// Cleared by -i, while -A sets isAnonymous; these two switches are matched
        /// case-sensitively, unlike the others.
        /// </summary>
        public bool isInteractive = true; //是否交互模式
        public bool isAnonymous = false;
        public bool IsMirror = false;
        public string LogFile = "";

        public string Mirror_Local_Folder;
        public string Mirror_FTP_Folder;
        public string ScriptFile = "";

        public bool EnableDebug = false;
        
        public CMDOption Option;
        public ControlOption CtrlOptions;

        /// <summary>
        /// Keys keep their percent signs; for example, -%DAY%:7 stores "%DAY%" mapped to "7", so
        /// ReplaceParams replaces the marker text itself.
        /// </summary>
        public Dictionary<string, string> ParamsDict = new Dictionary<string, string>();

        public int Parse(string[] args)
        {
            Host = new FTPHost();
            Option = new CMDOption();
            CtrlOptions = new ControlOption();
            
            string key = "";
            string value = "";
            for (int i = 0; i < args.Length; i++)
            {
                // Help is tested first in each argument and ends parsing at once, leaving later
                // arguments unread while earlier ones have already been applied.
                if (args[i] == "/?" || args[i] == "/h" || args[i] == "/H"
                    || args[i] == "/help" || args[i] == "/HELP" 
                    || args[i] == "-?" || args[i] == "-h" || args[i] == "-H")
                {
                    return 2;
                }
                
                int index = args[i].IndexOf(':');  
                if (index > 0)
                {
                    key = args[i].Substring(0, index);
                    value = args[i].Substring(index + 1);
                }
                else
                {
                    key = args[i];
                    value = "";
                }

                // A leading slash is swapped for a dash, so /u:bob and -u:bob mean the same.
                if (key.StartsWith("/"))
                {
                    key = "-" + key.Substring(1);
                }

                if (key == "-A")
                {
                    this.isAnonymous = true;
                }
                else if (key == "-i")
                {
                    this.isInteractive = false;
                }
                else if (key.StartsWith("-%"))
                {
                    // Substring(1) drops only the dash; nothing checks for a closing percent sign.
                    ParamsDict[key.Substring(1)] = value;
                }
                else if (key.ToLower() == "-u")
                {
                    this.Host.Username = value;
                }
                else if (key.ToLower() == "-p")
                {
                    // -p trims spaces, while -k, -s and -d trim quote marks.
                    this.Host.Password = value.Trim();
                }
                else if (key.ToLower() == "-k")
                {
                    this.Host.PrivateKey = value.Trim('"'); 
                }
                else if (key.ToLower() == "-s")
                {
                    this.ScriptFile = value.Trim('"');
                }
                else if (key.ToLower() == "-d")
                {
                    // Debugging is switched on even when no log file follows; LogFile is then
                    // empty.
                    this.EnableDebug = true; 
                    this.LogFile = value.Trim('"');
                }
                else if (key.ToLower() == "-m")
                {
                    // The value must contain a bar after at least one character. With no bar, or a
                    // bar in first place, parsing throws.
                    int i1 = value.IndexOf("|");
                    if (i1 <= 0)
                    {
                        throw new Exception("-m: parameter is incorrect, -m:\"LOCAL_FOLDER\"|\"FTP_FOLDER\"");
                    }

                    // Each side is stripped of quotes and then of spaces; for example,
                    // "C:\data"|"/backup" gives C:\data and /backup.
                    var localFolder = value.Substring(0, i1).Trim('"').Trim();
                    var ftpFolder = value.Substring(i1 + 1).Trim('"').Trim(); 

                    this.IsMirror = true;
                    this.Mirror_Local_Folder = localFolder;
                    this.Mirror_FTP_Folder = ftpFolder;                 
                }
                else if (key.ToLower() == "-xo")
                {
                    // XO is set even when no time is given or the text does not parse;
                    // ExcludedOldDateTime changes only when DateTime.TryParse succeeds with the
                    // current culture.
                    value = value.Trim('"');
                    if (!string.IsNullOrEmpty(value))
                    {
                        DateTime dt;
                        if (DateTime.TryParse(value, out dt))
                        {
                            this.Option.ExcludedOldDateTime = dt;
                        }
                    }

                    this.Option.XO = true;
                }
                else if (key.ToLower() == "-xn")
                {
                    // As with -xo, XN is set whatever the value, and the time is set only when it
                    // parses.
                    value = value.Trim('"');
                    if (!string.IsNullOrEmpty(value))
                    {
                        DateTime dt;
                        if (DateTime.TryParse(value, out dt))
                            this.Option.ExcludedNewerDateTime = dt;
                    }

                    this.Option.XN = true;
                }
                else if (key.ToLower() == "-xf")
                {
                    value = value.Trim('"');

                    if (!string.IsNullOrEmpty(value))
                    {
                        // Names are split at commas and kept untrimmed. An empty value sets XF but
                        // leaves ExcludedFiles as it was.
                        string[] files = value.Split(',');
                        this.Option.ExcludedFiles = files;
                    }

                    this.Option.XF = true;
                }
                else if (key.ToLower() == "-xd")
                {
                    value = value.Trim('"');

                    if (!string.IsNullOrEmpty(value))
                    {
                        // Same rule as -xf, applied to folders and XD.
                        string[] folders = value.Split(',');
                        this.Option.ExcludedFolders = folders;
                    }

                    this.Option.XD = true;
                }
                else if (key.ToLower() == "-mt")
                {
                    value = value.Trim('"');
                    if (!string.IsNullOrEmpty(value))
                    {
                        // A count that is not above zero keeps the current setting, and larger
                        // ones are capped, so -mt:25 gives 10.
                        int count = StringUtil.StrToInt(value);
                        if (count > 0)
                        {
                            if (count > 10) count = 10;
                            this.CtrlOptions.MultiThreadCount = count;
                        }
                    }
                }
                else if (key.ToLower() == "-r")
                {
                    value = value.Trim('"');
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Any positive count is taken, with no upper bound.
                        int count = StringUtil.StrToInt(value);
                        if (count > 0)
                            this.CtrlOptions.MultiRetryTimes = count;
                    }
                }
                else if (key.ToLower() == "-w")
                {
                    value = value.Trim('"');
                    if (!string.IsNullOrEmpty(value))
                    {
                        int count = StringUtil.StrToInt(value);
                        if (count > 0)
                        {
                            // Capped at 86400, the seconds in a day, so -w:100000 gives 86400.
                            if (count > 60 * 60 * 24)
                                count = 60 * 60 * 24;
                            this.CtrlOptions.WaitTime = count;
                        }
                    }
                }
                else
                {
                    // The original argument, not the split key, goes to Host.Parse, so a URL or a
                    // bare port number arrives intact.
                    this.Host.Parse(args[i]);
                }
            }

            return 0;
        }

        /// <summary>
        /// Replaces each stored key with its value by plain, case-sensitive text replacement, in
        /// the dictionary's enumeration order. For example, with %DAY% mapped to 7, "del_ofd %DAY%"
        /// becomes "del_ofd 7". A null line or an empty dictionary returns the line unchanged.
        /// </summary>
        public string ReplaceParams(string line)
        {
            if (line == null || ParamsDict.Count == 0) return line;
            foreach (string key in ParamsDict.Keys)
            {
                line = line.Replace(key, ParamsDict[key]);
            }

            return line;
        }

        public void PrintUsage()
        {
            // In this verbatim string, each doubled quote prints as a single quote mark.
            Console.WriteLine(@"Usage: ZenneLix.exe [switches] [host-url [port]]
  host-url              ftp://, ftps:// (implicit TLS), ftpes:// (explicit TLS, the default) or
                        sftp://, as scheme://[user[:password]@]host[:port][,private-key-file]
Switches:
  -u:USER               user name
  -p:PASSWORD           password
  -k:KEYFILE            SFTP private key file
  -A                    log on anonymously when no user is given
  -i                    not interactive
  -s:SCRIPT             run the commands of a script file, one a line
  -m:""LOCAL""|""REMOTE""   mirror a local and a remote folder both ways
  -mt:N                 transfer with N connections at once (at most 10)
  -r:N                  retry times
  -w:SECONDS            wait time (at most one day)
  -xf:F1,F2             leave out these files
  -xd:D1,D2             leave out these folders
  -xo[:TIME]            leave out files not newer than TIME or than the target's copy
  -xn[:TIME]            leave out files newer than TIME or not older than the target's copy
  -%NAME%:VALUE         replace %NAME% in the commands with VALUE
  -d[:LOGFILE]          write the log, to LOGFILE when given
  -h, -?, /?            this help
Commands:
  open host-url [port]                  connect and log on
  user user-name password               log on again
  close, disconnect, quit, bye, exit    close the connection (quit, bye, exit also end)
  pwd                                   print the remote working folder
  cd remote-folder                      change the remote working folder
  ls [remote-folder]                    list names
  dir, mdir [remote-folder]             list with time and size
  mls [remote-folder]                   list as the server sends it
  mkdir remote-folder                   make a remote folder
  rmdir, rm remote-folder               remove a remote folder
  delete, del, mdelete remote-file      delete remote files, wildcards allowed
  del_ofd days [trash-folder] [-r]      delete (or move to trash) files older than days
  del_oft ""time"" [trash-folder] [-r]    delete (or move to trash) files older than time
  num_ofd days [-r], num_oft ""time"" [-r] count files older than days or time
  del_ofx count                         delete all files but the count newest
  arch_ofd days, arch_oft ""time""        move older files into the folder archive
  rename, ren from-name to-name         rename a remote file or folder
  mv remote-file remote-folder          move a remote file into a folder
  put, send local-file [remote-file]    upload a file
  mput local-pattern [remote-folder]    upload the matching files
  append local-file [remote-file]       append a local file to a remote one
  get, recv remote-file [local-file]    download a file
  mget remote-pattern [local-folder]    download the matching files
  upload [-q] [local-path [remote-folder]]     upload a folder or file
  download [-q] [remote-path [local-folder]]   download a folder or file
  mirror local-folder remote-folder     mirror two folders both ways
  lls, !ls, !dir [local-folder]         list a local folder
  lpwd, !pwd                            print the current local folder
  lcd, !cd [local-folder]               change the current local folder
  !mkdir, !rmdir local-folder           make or remove a local folder
  !del, !delete local-file              delete a local file
  !append source-file target-file       append one local file to another
  !program [parameters]                 run a local program
  ver, version                          print the version
  help, ?, /?                           this help");
        }

    }

}
