// STAND-IN for XenCenter's XenCenterLib, which no registry serves: only Win32.GetDiskSpaceInfo,
// the one call Xen Backup makes, answered from the file system (drive) that holds the path.
using System;
using System.IO;

namespace XenCenterLib
{
    public static class Win32
    {
        public class DiskSpaceInfo
        {
            public ulong FreeBytesAvailable;
            public bool IsFAT;
        }

        public static DiskSpaceInfo GetDiskSpaceInfo(string path)
        {
            string full = Path.GetFullPath(path);
            DriveInfo holder = null;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string root = drive.RootDirectory.FullName;
                if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && (holder == null || root.Length > holder.RootDirectory.FullName.Length))
                    holder = drive;
            }
            if (holder == null)
                return null;
            string format = holder.DriveFormat.ToUpperInvariant();
            return new DiskSpaceInfo
            {
                FreeBytesAvailable = (ulong)holder.AvailableFreeSpace,
                IsFAT = format.Contains("FAT") || format == "MSDOS"
            };
        }
    }
}
