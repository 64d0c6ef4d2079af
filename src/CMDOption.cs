/*
 * Holds the exclusion and transfer-control settings. IsFilter decides whether a source item is
 * skipped, first by name lists for files and folders, then by modification time checked against
 * fixed cutoffs or against the matching destination item.
 */
using System;

namespace ZenneLix
{
    public class CMDOption
    {
        /// <summary>
        /// For Exclusion
        /// </summary>
        public string[] ExcludedFiles = null;
        public string[] ExcludedFolders = null;

        public bool XO { get; set; }
        public DateTime ExcludedOldDateTime { get; set; }
        public bool XN { get; set; }
        public DateTime ExcludedNewerDateTime { get; set; }
        public bool XF{ get; set; }
        public bool XD{ get; set; } 
		/// <summary>
		/// Returns true to skip srcItemObj. The name rules return at once on a case-insensitive
		/// match of either the bare name or the full path. The time rules then all run, and any one
		/// that hits sets the result. A null dstItemObj turns off the comparison with the
		/// destination.
		/// </summary>
		public bool IsFilter(FluentFTP.FtpListItem srcItemObj, FluentFTP.FtpListItem dstItemObj)
		{
			if (XF)
			{
				if (srcItemObj.Type == FluentFTP.FtpFileSystemObjectType.File && ExcludedFiles != null)
				{
					foreach (string f in ExcludedFiles)
					{
						if (string.Compare(srcItemObj.Name, f, true) == 0)
						{
							return true;
						}
						if (string.Compare(srcItemObj.FullName, f, true) == 0)
						{
							return true;
						}
					}
				}
			}
			if (XD)
			{
				if (srcItemObj.Type == FluentFTP.FtpFileSystemObjectType.Directory && ExcludedFolders != null)
				{
					foreach (string d in ExcludedFolders)
					{
						if (string.Compare(srcItemObj.Name, d, true) == 0)
						{
							return true;
						}
						if (string.Compare(srcItemObj.FullName, d, true) == 0)
						{
							return true;
						}
					}
				}
			}

            bool exclude = false;
            // Keeps only sources newer than a set cutoff (a cutoff left at DateTime.MinValue
            // counts as unset) and newer than the destination; e.g. source and destination both
            // modified at 10:00 is excluded.
            if (XO)
            {
                if (ExcludedOldDateTime > DateTime.MinValue
                    && srcItemObj.Modified <= ExcludedOldDateTime)
                {
                    exclude=true;
                }

                if (dstItemObj!=null  
                    && srcItemObj.Modified <= dstItemObj.Modified)
                    {
                    exclude=true;
                }
            }
            // The reverse rule: a source later than the cutoff, or not older than the destination,
            // is excluded.
            if (XN)
            {
                if (ExcludedNewerDateTime > DateTime.MinValue
                    && srcItemObj.Modified > ExcludedNewerDateTime)
                {
                    exclude=true;
                }

                if (dstItemObj!=null
                    && srcItemObj.Modified >= dstItemObj.Modified)
                    {
                        exclude=true;
                    }
            }

            return exclude;
		}
    }
	#region ControlOption
	public class ControlOption
	{
		/// <summary>
		/// FTPMirror reads this as the number of parallel transfer tasks.
		/// </summary>
		public int MultiThreadCount = 1;
		public int MultiRetryTimes = 1000000;
		public int WaitTime = 30;
	}
	#endregion ControlOption
}
