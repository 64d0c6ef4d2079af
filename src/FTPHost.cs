using System;

namespace ZenneLix
{
    public class FTPHost //ip, port, user, passwd, protocol: 
    {
		public int Port;
		public string Address;
		public FTPProtocol Protocol = FTPProtocol.FTP;
		public string Path;
		public string Username;
		public string Password;
        public string PrivateKey;
		/// <summary>
		/// The steps run in a fixed order: a trailing space-separated port is cut off, a scheme is
		/// added if none is given, a comma-separated key path is split off, and then Uri parses the
		/// rest. E.g. "myhost 2121" gives Port 2121 and protocol FTPES. The method returns false
		/// only on empty input.
		/// </summary>
		public bool Parse(string fullURL)
		{
			if (string.IsNullOrEmpty (fullURL))
			{
				return false;
			}
			int idx = fullURL.LastIndexOf (" ");
			if (idx > 0)
			{
				// A non-numeric last word still gets cut off and leaves Port at 0, TryParse's
				// failure value, so the scheme's default port applies.
				int.TryParse(fullURL.Substring (idx + 1), out Port);
				fullURL = fullURL.Substring (0, idx).Trim ();
			}

			if (!fullURL.StartsWith ("ftp://", StringComparison.OrdinalIgnoreCase) 
				&& !fullURL.StartsWith ("ftps://", StringComparison.OrdinalIgnoreCase) 
				&& !fullURL.StartsWith ("ftpes://", StringComparison.OrdinalIgnoreCase) 
				&& !fullURL.StartsWith ("sftp://", StringComparison.OrdinalIgnoreCase))
			{
				fullURL = "ftpes://" + fullURL;
			}

			idx = fullURL.IndexOf (",");
			if (idx > 0)
			{
				PrivateKey = fullURL.Substring (idx + 1).Trim().Trim(new char[] { '\"' });
				fullURL = fullURL.Substring (0, idx).Trim ();
			}

			Uri uri = new Uri (fullURL);
			// A port given after the space wins over one inside the URL.
			if (uri.Port > 0 && Port <= 0)
			{
				Port = uri.Port;
			}
			Address = uri.Host;
			Path = uri.PathAndQuery;
			switch (uri.Scheme.ToUpper())
			{
			case "FTP":
				if (Port <= 0)
				{
					Port = 21;
				}
				Protocol = FTPProtocol.FTP;
				break;
			case "FTPS":
				if (Port <= 0)
				{
					Port = 990;
				}
				Protocol = FTPProtocol.FTPS;
				break;
			case "FTPES":
				if (Port <= 0)
				{
					Port = 21;
				}
				Protocol = FTPProtocol.FTPES;
				break;
			case "SFTP":
				if (Port <= 0)
				{
					Port = 22;
				}
				Protocol = FTPProtocol.SFTP;
				break;
			}

			if (!string.IsNullOrEmpty (uri.UserInfo))
			{
				// Only a single user:password pair is split; user info with no colon, or with more
				// than one, is kept whole as the user name.
				string[] userpass = uri.UserInfo.Split (new char[] { ':' });
				if (userpass != null && userpass.Length == 2)
				{
					Username = userpass [0];
					Password = userpass [1];
				}
				else
				{
					Username = uri.UserInfo;
				}
			}

            // For SFTP with no password, the key path travels in Password. SFTPClient.Logon reads
            // a rooted value as a key file, which is why the path is made rooted here.
            if (Protocol == FTPProtocol.SFTP)
            {
                if (string.IsNullOrEmpty(Password))
                {
                    if (!string.IsNullOrEmpty (PrivateKey))
                    {
                        // A key path that is not rooted is taken as relative to the current
                        // directory.
                        if (!System.IO.Path.IsPathRooted (PrivateKey))
                        {
                            PrivateKey = Environment.CurrentDirectory + "\\" + PrivateKey;
                        }
                        Password = PrivateKey;
                        Console.WriteLine ("PrivateKey=" + Password);
                    }
                }
            }



            return true;
		}
	}
}
