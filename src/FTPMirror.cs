/*
 * Mirrors a local folder and a remote folder in both directions, one folder at a time. For each
 * pair it lists both sides, matches items by name, and decides per item whether to upload,
 * download, create a folder or skip. Files are queued on a ParallelTask whose workers borrow
 * clients from FTPClientPool, while folders are created directly on the main client. It then
 * recurses into each folder that remains on either side, and StartFolderMirror waits for all
 * queued transfers before logging the count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FluentFTP;
using ZenneLix.FTPClient;

namespace ZenneLix
{
    /// <summary>
    /// One name in a folder pair. Item is the side copied from: Action 0 uploads the local item and
    /// 1 downloads the remote one. IsSame marks a folder present on both sides.
    /// </summary>
    class SyncItem
    {
        public FtpListItem Item;
        public bool IsSame = false;
        public int Action; // Download or upload
    }

    public class FTPMirror
    {
        private IFTPClient ftpClient;
        private CMDOption cmdOpt;
        /// <summary>
        /// Counts file transfers queued across all recursion levels. It rises when a task is
        /// queued, not when it finishes.
        /// </summary>
        private int synced = 0;
        private Util.ParallelTask pTask;

        public FTPMirror(IFTPClient _ftpClient, InitiParams initiParams)
        {
            ftpClient = _ftpClient;
            cmdOpt = initiParams.Option;
            pTask = new Util.ParallelTask(initiParams.CtrlOptions.MultiThreadCount);
            FTPClientPool.Initialize(_ftpClient, 4);
        }

        public void StartFolderMirror(string localFolder, string cloudFolder)
        {
            try
            {
                StartMirror(localFolder, cloudFolder);
            }
            finally
            {
                // Transfers are only queued during the walk; this waits for every queued task
                // before the summary line, or before a failed walk's error goes up.
                pTask.WaitToFinish();
            }
            LogUtil.Log(string.Format("Two folders have been mirrored, source={0}, destination={1}, mirrored files={2}", localFolder, cloudFolder, synced), true);
        }

        private void StartMirror(string localFolder, string cloudFolder) // Brute Force Scheme
        {
            FtpListItem[] localItems = null;
            FtpListItem[] cloudObjs = null;

            // A missing local folder is created, and then everything on the remote side counts as
            // new.
            Directory.CreateDirectory(localFolder);
            localItems = FileSystemUtil.GetLocalItems(localFolder).ToArray();

            try
            {
                cloudObjs = ftpClient.GetListing(cloudFolder);
            }
            catch
            {
                // Likewise, a missing remote folder is created, and everything local is uploaded;
                // one that is there but still cannot be listed stops the mirror.
                ftpClient.CreateDirectory(cloudFolder);
                cloudObjs = ftpClient.GetListing(cloudFolder);
            }

            // Keyed by name with the default case-sensitive comparer, so names that differ only in
            // case are separate items.
            Dictionary<string, SyncItem> syncItems = new Dictionary<string, SyncItem>();

            if (localItems != null)
            {
                foreach (FtpListItem obj in localItems)// Construct first
                {
                    syncItems.Add(obj.Name, new SyncItem() { Item = obj, Action = 0 });
                }
            }
            LogUtil.Log("Comparing source fodler " + localFolder + ", destination folder " + cloudFolder, true);
            if (cloudObjs != null)
            {
                foreach (FtpListItem cloudObj in cloudObjs)  // Comparer Local with Cloud Items
                {
                    // Dropping the . and .. entries and names holding '/', '\\' or ':' keeps each
                    // composed path one level below the current folders.
                    if (!IsPlainName(cloudObj.Name))
                    {
                        LogUtil.Log(string.Format("Item \"{0}\" has been skipped, the name is not a plain file or folder name", cloudObj.Name), true);
                        continue;
                    }
                    SyncItem syncItem = null;
                    if (syncItems.TryGetValue(cloudObj.Name, out syncItem))
                    {
                        // For a name on both sides: a local folder is marked same; a file rejected
                        // by IsFilter, or with equal size and matching time, is dropped. Otherwise
                        // the copy goes from the newer side, e.g. local 09:00 against remote 10:00
                        // downloads, and a tie uploads.
                        if (syncItem.Item.Type == FtpFileSystemObjectType.Directory)
                        {
                            syncItem.IsSame = true;
                        }
                        else if (cmdOpt != null && cmdOpt.IsFilter(syncItem.Item, cloudObj))
                        {
                            LogUtil.Log(string.Format("File \"{0}\" has been skipped; size={1}B, modified={2}", cloudObj.Name, cloudObj.Size, cloudObj.Modified), true);
                            syncItems.Remove(cloudObj.Name);
                        }
                        else if ((syncItem.Item.Size == cloudObj.Size) && Extension.Compare(syncItem.Item.Modified, cloudObj.Modified))
                        {
                            LogUtil.Log(string.Format("File \"{0}\" has been skipped, the files in local folder and ftp folder are same; size={1}B, modified={2}", cloudObj.Name, cloudObj.Size, cloudObj.Modified), true);
                            syncItems.Remove(cloudObj.Name);
                        }
                        else if (syncItem.Item.Modified < cloudObj.Modified)
                        {
                            // The remote item replaces the local one, so the download task and its
                            // log use the remote size and time.
                            syncItem.Item = cloudObj;
                            syncItem.Action = 1; //download
                        }
                        else
                        {
                            syncItem.Action = 0; //upload
                        }
                    }
                    else
                    {
                        // Names found only on the remote side are downloaded, or created locally
                        // when they are folders.
                        syncItems.Add(cloudObj.Name, new SyncItem() { Item = cloudObj, Action = 1 });
                    }
                }
            }
            LogUtil.Log("\nSyncing two folders, total items=" + syncItems.Count, true);
            foreach (var childItem in syncItems)
            {
                SyncItem syncItem = childItem.Value;
                FtpListItem item = syncItem.Item;
                // Remote paths are joined with '/' and local ones with '\\'.
                string despath = cloudFolder + "/" + item.Name;
                string localpath = localFolder + "\\" + item.Name;
                // Folders are made at once on the main client, so the recursion below finds them
                // in place; only files go to the parallel tasks.
                if (item.Type == FtpFileSystemObjectType.Directory)
                {
                    if (!syncItem.IsSame)
                    {
                        if (syncItem.Action == 0)
                        {
                            ftpClient.CreateDirectory(despath);
                        }
                        else
                        {
                            Directory.CreateDirectory(localpath);
                        }
                    }
                }
                else
                {
                    if (syncItem.Action == 0)
                    {
                        LogUtil.Log(string.Format("Start uploading file, src={0}, dst={1}, size={2}B, modified={3}", localpath, despath, item.Size, item.Modified), true);
                        // Each task borrows its own pooled client and returns it even if the
                        // transfer throws; the success log after the finally runs only when no
                        // exception occurred.
                        pTask.AddTask<bool>((ret) =>
                        {
                            IFTPClient client = FTPClientPool.GetClient();
                            try
                            {
                                client.UploadFile(localpath, despath);
                            }
                            finally
                            {
                                FTPClientPool.Enqueue(client);
                            }
                            LogUtil.Log("File uploaded, src=" + localpath + ", dst=" + despath, true);
                            return;
                        }, true);
                    }
                    else
                    {
                        LogUtil.Log(string.Format("Start download file, src={0}, dst={1}, size={2}B, modified={3}", localpath, despath, item.Size, item.Modified), true);

                        pTask.AddTask<bool>((ret) =>
                        {
                            IFTPClient client = FTPClientPool.GetClient();
                            try
                            {
                                client.DownloadFile(localpath, despath);
                            }
                            finally
                            {
                                FTPClientPool.Enqueue(client);
                            }
                            // The local file takes the remote modification time, which is the
                            // value the next comparison reads for it.
                            File.SetLastWriteTime(localpath, item.Modified);
                            LogUtil.Log("File downloaded, src=" + localpath + ", dst=" + despath, true);
                            return;
                        }, true);
                    }
                    synced++;
                }
            }

            //local mirror cloud
            foreach (var localItem in syncItems)
            {
                SyncItem syncItem = localItem.Value;
                if (syncItem.Item.Type == FtpFileSystemObjectType.Directory)
                {
                    StartMirror(localFolder + "\\" + syncItem.Item.Name, cloudFolder + "/" + syncItem.Item.Name);
                }
            }
        }

        private static bool IsPlainName(string name)
        {
            if (string.IsNullOrEmpty(name) || name == "." || name == "..")
            {
                return false;
            }
            return name.IndexOf('/') < 0 && name.IndexOf('\\') < 0 && name.IndexOf(':') < 0;
        }
    }
}
