/*
 * Path, listing, process and wildcard helpers shared by the client code. ChangePath joins a
 * working folder with a relative target and hands the result to ResolveUnixStyleRelativePaths to
 * fold "." and ".." steps; absolute targets pass through unresolved. Extension resolves its trash
 * folder this way. GetParentFolder and GetThisName turn every slash into a backslash before
 * splitting, so their results use backslashes. GetLocalItems presents a local folder as
 * FtpListItem objects, and FindMatchFiles and IsFileMatch test names against a wildcard pattern
 * compiled by the nested FindFilesPatternToRegex.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Text.RegularExpressions;
using FluentFTP;

namespace ZenneLix {

    public static class FileSystemUtil
	{

        /// <summary>
        /// Folds "/./" and "/../" steps in a slash-separated path. For example, "/a/b/../c" gives
        /// i=4, s1="/a/b" cut to "/a" and s2="/c", so the result is "/a/c". A path that folds away
        /// entirely, such as "/a/..", becomes "/".
        /// </summary>
        public static string ResolveUnixStyleRelativePaths(string path)
        {
            // Paths over 512 characters are refused by returning an empty string instead of being
            // resolved.
            if (path.Length > 512)
            {
                return "";
            }
            path = path.Replace("/./", "/"); //change xx/./ to xx/

            while (true)
            {
                //change xx/somefolder/../ to xx/ 

                int i = (path + "/").IndexOf("/../");
                // Appending "/" before the search lets a trailing "/.." match too; for example,
                // "/a/b/.." is found at i=4.
                if (i < 0)
                {
                    break;
                }

                string s1 = path.Substring(0, i); //xx/somefolder, or empty string
                // Skips the three characters of "/..", found only before "/" or the end, so a name
                // that starts with "..", such as "/..x", is not taken as a parent step.
                string s2 = path.Substring(i + 3); //empty string, or s2 begin with /

                //handle s1
                int i2 = s1.LastIndexOf('/');
                // i2 is -1 when s1 is empty, as for a path starting with "/..", and s1 then stays
                // empty.
                if (i2 != -1)
                {
                    s1 = s1.Substring(0, i2); //xx              
                }

                path = s1 + s2;

                // Folding the last segment of an absolute path, such as "/a/.." into s1="" and
                // s2="", leaves nothing, which stands for the root.
                if (path == "")
                {
                    path = "/";
                }
            }//while

            return path;
        }

        /// <summary>
        /// Resolves gotoRelativeOrAbsolutePath against currentDir with forward slashes. For
        /// example, ("/home/u", "../x") joins to "/home/u/../x" and resolves to "/home/x". Null
        /// arguments count as empty, and an empty or "." target returns currentDir unchanged.
        /// </summary>
        public static string ChangePath(string currentDir, string gotoRelativeOrAbsolutePath)
        {
            string thisDir = currentDir ?? "";
            string itemPath = gotoRelativeOrAbsolutePath ?? "";

            if (itemPath == "" || itemPath == ".")
            {
                return thisDir;
            }

            itemPath = itemPath.Replace("\\", "/");
            // A leading "//" is left as it is, so a target of the form //server/share keeps its
            // double slash, while doubled slashes elsewhere are collapsed.
            if (!itemPath.StartsWith("//"))
            {
                itemPath = itemPath.Replace("//", "/");
            }

            if (itemPath == "/")
            {

                return "/";
            }

            // Trailing slashes are dropped so "sub/" and "sub" give the same result. The bare root
            // is handled above because trimming would leave it empty.
            itemPath = itemPath.TrimEnd('/');

            //itemPath will be absolute if begins with "/" or "[a-zA-Z]:"
            if (itemPath.StartsWith("/") || (itemPath.Length >= 2 && itemPath[1] == ':'))
            {
                // Absolute targets, whether "/x/../y" or "C:...", are returned without folding
                // "..", and currentDir is ignored.
                return itemPath;
            }
            else
            {
                // Avoids a doubled slash when currentDir is "/" or already ends in a slash.
                if (thisDir.EndsWith("/"))
                {
                    itemPath = thisDir + itemPath;
                }
                else
                {
                    itemPath = thisDir + "/" + itemPath;
                }

                itemPath = FileSystemUtil.ResolveUnixStyleRelativePaths(itemPath);
            }
            return itemPath;
        }

        /// <summary>
        /// Returns the backslash-separated parent; for example, "/var/log/a.log" gives "\var\log".
        /// Null or empty input gives null. The root, a bare name, or a single child of the root
        /// such as "\a" gives "".
        /// </summary>
        public static string GetParentFolder(string fileOrFolderPath)
        {
            if (fileOrFolderPath == null || fileOrFolderPath.Length == 0)
            {
                return null;
            }

            fileOrFolderPath = fileOrFolderPath.Replace("/", "\\");

            if (fileOrFolderPath == "\\")
            {
                return "";
            }

            if (fileOrFolderPath[fileOrFolderPath.Length - 1] == '\\')
            {
                fileOrFolderPath = fileOrFolderPath.Substring(0, fileOrFolderPath.Length - 1);
            }

            int index = fileOrFolderPath.LastIndexOf('\\');

            // index 0 means the only separator is the leading one, and -1 means there is none, so
            // there is no named parent.
            if (index <= 0)
            {
                return "";
            }

            string str = fileOrFolderPath.Substring(0, index);
            // For a path such as "\\server", the cut leaves a single backslash, so the
            // double-backslash prefix is returned instead.
            if (str == "\\" && fileOrFolderPath.StartsWith("\\\\", StringComparison.Ordinal))
            {
                return "\\\\";
            }

            return str;
        }

        /// <summary>
        /// Returns the last segment after turning slashes into backslashes and dropping one
        /// trailing separator; for example, "a/b/" gives "b". Null, empty or the root alone gives
        /// null, and a name with no separator is returned whole.
        /// </summary>
        public static string GetThisName(string fileOrFolderPath)
        {
            if (fileOrFolderPath == null || fileOrFolderPath.Length == 0)
            {
                return null;
            }

            fileOrFolderPath = fileOrFolderPath.Replace("/", "\\");

            if (fileOrFolderPath == "\\")
            {
                return null;
            }

            if (fileOrFolderPath[fileOrFolderPath.Length - 1] == '\\')
            {
                fileOrFolderPath = fileOrFolderPath.Substring(0, fileOrFolderPath.Length - 1);
            }

            int index = fileOrFolderPath.LastIndexOf('\\');

            return fileOrFolderPath.Substring(index + 1);
        }

        /// <summary>
        /// Runs cmd directly, without the shell, and returns everything it wrote to standard
        /// output. Standard error is not captured.
        /// </summary>
        public static string RunLocalCommand(string cmd, string cmd_params)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo = new System.Diagnostics.ProcessStartInfo()
            {
                UseShellExecute = false,
                FileName = cmd,
                Arguments = cmd_params,
                RedirectStandardOutput = true
            };

            p.Start();
            // Output is read to the end before WaitForExit, so a child that fills the pipe cannot
            // block waiting for a reader while this thread waits for it to exit.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Dispose();

            return output;
        }

        /// <summary>
        /// Splits a parameter string into trimmed, non-empty items. Null or empty input gives null,
        /// not an empty array. A space separator is handed to StringUtil.ParseParams.
        /// </summary>
        public static string[] GetStringArray(string strOriginal, char split = ' ')
        {
            if (string.IsNullOrEmpty(strOriginal)) return null;

            strOriginal = strOriginal.Trim();
            List<string> list = new List<string>();

            if (split != ' ')
            {
                // When the whole string is quoted, the split character is not used; the text is
                // cut at quote marks and blank or bar pieces are dropped. For example, "x y"|"z"
                // gives x y and z.
                if (strOriginal.StartsWith("\"") && strOriginal.EndsWith("\""))
                {
                    string[] strArray = strOriginal.Split('"');
                    foreach (var str0 in strArray)
                    {
                        var str = str0.Trim();
                        if (!string.IsNullOrEmpty(str) && str != "\"" && str != "|")
                        {
                            list.Add(str);
                        }
                    }
                }
                else
                {
                    string[] strArray = strOriginal.Split(split);
                    foreach (var str0 in strArray)
                    {
                        var str = str0.Trim();
                        if (!string.IsNullOrEmpty(str))
                        {
                            list.Add(str);
                        }
                    }
                }
            }
            else
            {
                list = StringUtil.ParseParams(strOriginal);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Lists the files and then the immediate subfolders of a local folder as FtpListItem
        /// entries with local full paths and last-write times; only files get a Size. A missing
        /// folder gives an empty list, and subfolders are not descended into.
        /// </summary>
        public static List<FtpListItem> GetLocalItems(string destLocalDir)
        {
            List<FtpListItem> list = new List<FtpListItem>();
            if (Directory.Exists(destLocalDir))
            {
                var files = Directory.GetFiles(destLocalDir);
                if (files != null)
                {
                    foreach (var f in files)
                    {
                        var fi = new System.IO.FileInfo(f);
                        list.Add(new FtpListItem()
                        {
                            Name = fi.Name,
                            FullName = fi.FullName,
                            Modified = fi.LastWriteTime,
                            Size = fi.Length,
                            Type = FtpFileSystemObjectType.File
                        });
                    }
                }

                var folders = Directory.GetDirectories(destLocalDir);
                if (folders != null)
                {
                    foreach (var f in folders)
                    {
                        var di = new System.IO.DirectoryInfo(f);
                        list.Add(new FtpListItem()
                        {
                            Name = di.Name,
                            FullName = di.FullName,
                            Modified = di.LastWriteTime,
                            Type = FtpFileSystemObjectType.Directory
                        });
                    }
                }
            }

            return list;

        }

        
        public static bool HasWildCard(string fileOrFolderPath)
        {
            if (fileOrFolderPath.IndexOf('*') >= 0 || fileOrFolderPath.IndexOf('?') >= 0)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Converts the pattern once and returns the matching names in input order, so the example
        /// below gives a.txt and c.txt.
        /// </summary>
        public static string[] FindMatchFiles(string pattern, string[] names)
        {
            //("*.txt" , ["a.txt", "b", "c.txt",...])

            List<string> list = new List<string>();

            Regex regex = FindFilesPatternToRegex.Convert(pattern);

            int len = names.Length;
            for (int k = 0; k < len; k++)
            {
                string name = names[k];
                if (regex.IsMatch(name))
                {
                    list.Add(name);
                }
            }

            return list.ToArray();

        }


        //*.txt, ?.txt, ***.txt, a?b.txt, A.txt is match for a.txt, NOT for a.txt.log  
        public static bool IsFileMatch(string pattern, string fileName)
        {
            // The pattern is compiled anew on each call, whereas FindMatchFiles reuses one regex
            // for many names.
            Regex regex = FindFilesPatternToRegex.Convert(pattern);
            if (regex.IsMatch(fileName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns a file wildcard into an anchored, case-insensitive regex in which "*" becomes ".*"
        /// and "?" becomes ".".
        /// </summary>
        internal static class FindFilesPatternToRegex
        {
            private static Regex HasQuestionMarkRegEx = new Regex(@"\?", RegexOptions.Compiled);
            /// <summary>
            /// A character class of slash, colon, angle brackets, bar and double quote; the
            /// backslash here only escapes the slash.
            /// </summary>
            private static Regex IllegalCharactersRegex = new Regex("[" + @"\/:<>|" + "\"]", RegexOptions.Compiled);
            private static Regex CatchExtentionRegex = new Regex(@"^\s*.+\.([^\.]+)\s*$", RegexOptions.Compiled);
            private static string NonDotCharacters = @"[^.]*";
            public static Regex Convert(string pattern)
            {
                if (pattern == null)
                {
                    throw new ArgumentNullException();
                }
                pattern = pattern.Trim();
                if (pattern.Length == 0)
                {
                    throw new ArgumentException("Pattern is empty.");
                }
                if (IllegalCharactersRegex.IsMatch(pattern))
                {
                    throw new ArgumentException("Pattern contains illegal characters.");
                }
                // hasExtension needs at least one character, then a dot, then a final part with no
                // dot; for example, "*.txt" has extension "txt".
                bool hasExtension = CatchExtentionRegex.IsMatch(pattern);
                bool matchExact = false;
                if (HasQuestionMarkRegEx.IsMatch(pattern))
                {
                    matchExact = true;
                }
                else if (hasExtension)
                {
                    // A pattern without "?" whose extension has exactly three characters matches
                    // loosely: "*.txt" becomes "^.*\.txt[^.]*$", which accepts "a.txtx" as well.
                    // "*.html", with four characters, becomes "^.*\.html$".
                    matchExact = (CatchExtentionRegex.Match(pattern).Groups[1].Length != 3);
                }
                // Escaping first turns "*" and "?" into "\*" and "\?", which the next two
                // replacements find and swap for their regex forms; every other character stays
                // literal.
                string regexString = Regex.Escape(pattern);
                regexString = "^" + Regex.Replace(regexString, @"\\\*", ".*");
                regexString = Regex.Replace(regexString, @"\\\?", ".");
                if (!matchExact && hasExtension)
                {
                    regexString += NonDotCharacters;
                }
                regexString += "$";
                return new Regex(regexString, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            }
        }

    }//end FileSystemUtil


}
