using System;
using System.Collections.Generic;
using System.Linq;
using FluentFTP;

namespace ZenneLix
{
    public static class Extension
    {
        public static bool Compare(this DateTime dt1, DateTime dt2)
        {
            // Two times count as equal when they differ by less than one second, in either
            // direction.
            if (Math.Abs(dt2.Subtract(dt1).TotalMilliseconds) < 1000)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The listing lines as the server sent them; FluentFTP keeps a line in Input only for LIST.
        /// </summary>
        public static List<string> GetRawListing(this FtpClient client, string path, FtpListOption options)
        {
            return client.GetListing(path, options | FtpListOption.ForceList).Select(item => item.Input).ToList();
        }

        /// <summary>
        /// The housekeeping below is written once over IFTPClient; RawFTPClient and SFTPClient
        /// call it with themselves.
        /// </summary>
        public static FtpReply DeleteFilesOlderThan(IFTPClient client, int olderThanDays, bool getNumberOnly, string moveToTrash, string recursive)
        {
            return DeleteFilesBefore(client, DateTime.Now.AddDays(-olderThanDays), getNumberOnly, moveToTrash, recursive);
        }

        public static FtpReply DeleteFilesOlderThan(IFTPClient client, string olderThan, bool getNumberOnly, string moveToTrash, string recursive)
        {
            return DeleteFilesBefore(client, DateTime.Parse(olderThan), getNumberOnly, moveToTrash, recursive);
        }

        public static FtpReply ArchiveFilesOlderThan(IFTPClient client, int olderThanDays)
        {
            return DeleteFilesOlderThan(client, olderThanDays, false, "archive", "");
        }

        public static FtpReply ArchiveFilesOlderThan(IFTPClient client, string olderThan)
        {
            return DeleteFilesOlderThan(client, olderThan, false, "archive", "");
        }

        /// <summary>
        /// Deletes the files of the working folder but the numNewest newest.
        /// </summary>
        public static FtpReply DeleteAllFilesExceptNewest(IFTPClient client, int numNewest)
        {
            int count = 0;
            foreach (FtpListItem item in client.GetListing(client.GetWorkingDirectory())
                .Where(item => item.Type == FtpFileSystemObjectType.File)
                .OrderByDescending(item => item.Modified).Skip(numNewest))
            {
                client.DeleteFile(item.FullName);
                count++;
            }
            return new FtpReply() { Code = "200", Message = count + " file(s) deleted." };
        }

        /// <summary>
        /// Counts, deletes or moves into moveToTrash (relative to the working folder) the files of
        /// the working folder modified before the given time, and those of its subfolders but the
        /// trash folder when recursive is not empty.
        /// </summary>
        private static FtpReply DeleteFilesBefore(IFTPClient client, DateTime before, bool getNumberOnly, string moveToTrash, string recursive)
        {
            string folder = client.GetWorkingDirectory();
            string trash = string.IsNullOrEmpty(moveToTrash) ? "" : FileSystemUtil.ChangePath(folder, moveToTrash);
            List<FtpListItem> files = new List<FtpListItem>();
            Queue<string> folders = new Queue<string>();
            folders.Enqueue(folder);
            while (folders.Count > 0)
            {
                foreach (FtpListItem item in client.GetListing(folders.Dequeue()))
                {
                    if (item.Type == FtpFileSystemObjectType.File && item.Modified < before)
                        files.Add(item);
                    else if (item.Type == FtpFileSystemObjectType.Directory && !string.IsNullOrEmpty(recursive) && item.FullName != trash)
                        folders.Enqueue(item.FullName);
                }
            }

            if (!getNumberOnly)
            {
                // The names in the trash, whose files are replaced.
                HashSet<string> trashed = new HashSet<string>();
                if (trash != "")
                {
                    client.CreateDirectory(trash);
                    trashed.UnionWith(client.GetListing(trash).Select(old => old.Name));
                }
                foreach (FtpListItem item in files)
                {
                    if (trash == "")
                        client.DeleteFile(item.FullName);
                    else
                    {
                        string errmsg;
                        if (!trashed.Add(item.Name))
                            client.DeleteFile(trash + "/" + item.Name);
                        if (!client.RenameFile(item.FullName, trash + "/" + item.Name, out errmsg))
                            throw new Exception(errmsg);
                    }
                }
            }

            string done = getNumberOnly ? "found" : (trash == "" ? "deleted" : "moved to " + trash);
            return new FtpReply() { Code = "200", Message = files.Count + " file(s) older than " + before + " " + done + "." };
        }

    }
}
