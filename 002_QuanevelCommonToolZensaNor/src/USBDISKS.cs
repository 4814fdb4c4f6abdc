/*
 * Finds which USB mass-storage volume was inserted or removed by comparing two snapshots of drive
 * names. GetAllDiskInfo queries WMI for every disk drive, follows its partitions to logical disks,
 * and records each volume on a drive whose PNP ID contains "usbstor" in NewUSBDiskInfos, counting
 * them in NewUSBDiskNumber. GetAllDisk refreshes that snapshot, polling briefly for inserts, and
 * then GetChangedDisk diffs it against OldUSBDiskInfos and sets changedDiskName. The Old list and
 * count are only read here, so the caller must fill them with the previous snapshot before calling
 * GetAllDisk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Quanevel.Common.Tool.ZensaNor
{
    public class USBDISKS
    {
        public class USBDiskInfo
        {
            public USBDiskInfo(string pnpDeviceID, string diskName)
            {
                //按顺序向下赋值
                 PnpDeviceID = pnpDeviceID;
                DiskName = diskName;
                IsSmartPen = false;
            }

            public string PnpDeviceID { get; private set; }
            public string DiskName { get; private set; }
            /// <summary>
            /// Starts as false in the constructor and can be set by callers.
            /// </summary>
            public bool IsSmartPen { get; set; }
        }

        /// <summary>
        /// Rebuilt on every GetAllDiskInfo call. OldUSBDiskInfos holds the earlier snapshot that it
        /// is diffed against.
        /// </summary>
        public static List<USBDiskInfo> NewUSBDiskInfos = new List<USBDiskInfo>();
        public static List<USBDiskInfo> OldUSBDiskInfos = new List<USBDiskInfo>();

        /// <summary>
        /// Result of the last GetAllDisk call: the changed volume name, or null when no difference
        /// was found.
        /// </summary>
        public static string changedDiskName = null;
        public static int OldUSBDiskNumber = 0;
        public static int NewUSBDiskNumber = 0;
        public static int LoopTime = 0;
        /// <summary>
        /// With 200 ms between tries, an insert waits at most 10 × 200 = 2000 ms for a new volume
        /// to appear.
        /// </summary>
        public static int LoopTimeMax = 10;

        public static void GetAllDiskInfo()
        {
            // Resetting before the query means an exception partway through leaves only the
            // entries found so far, never stale ones from an earlier scan.
            NewUSBDiskNumber = 0;
            NewUSBDiskInfos.Clear();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_DiskDrive"))
                using (ManagementObjectCollection disks = searcher.Get())

                foreach (ManagementObject disk in disks)
                {
                    string PnpDeviceID = disk["PNPDeviceID"].ToString();
                    // WMI associations lead from disk to partition to logical disk, so one disk
                    // with two volumes yields two entries with the same PNP ID.
                    using (ManagementObjectSearcher partitionSearcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskDrive.DeviceID='" + disk["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition")) using (ManagementObjectCollection partitions = partitionSearcher.Get())
                    foreach (ManagementObject partition in partitions)
                    {
                        using (ManagementObjectSearcher volumeSearcher = new ManagementObjectSearcher("ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_LogicalDiskToPartition")) using (ManagementObjectCollection volumes = volumeSearcher.Get())
                        foreach (ManagementObject volume in volumes)
                        {
                            // Only volumes on drives whose PNP device ID contains "usbstor",
                            // ignoring case, are counted.
                            if (PnpDeviceID.ToLower().Contains("usbstor"))
                            {
                                NewUSBDiskInfos.Add(new USBDiskInfo(PnpDeviceID, volume["Name"].ToString()));
                                NewUSBDiskNumber++;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// 获取所有变化的磁盘
        /// </summary>
        public static void GetAllDisk(string optype)
        {
            // Both insert and removal take this first snapshot, and removals rely on this single
            // read.
            GetAllDiskInfo();

            //如果是插入语句，保证退出扫描时已经走过了
            if (optype.ToLower() == "insert")
            {
                //不断扫描，直到有磁盘连接成功后退出扫描
                for (int loopTime = 0; loopTime < LoopTimeMax; loopTime++)
                {
                    // Each retry gives the system 200 ms to mount the new volume before querying
                    // again.
                    System.Threading.Thread.Sleep(200); //扫描间隔

                    GetAllDiskInfo();

                    // The loop stops as soon as the count exceeds the old count. Otherwise, after
                    // LoopTimeMax tries, the last snapshot is used as it stands.
                    if (OldUSBDiskNumber < NewUSBDiskNumber)
                    {
                        break;
                    }
                }
            }
            GetChangedDisk(optype);
        }

        private static void GetChangedDisk(string optype)
        {
            bool find = false;
            // The insert search runs only when the count actually grew. Any other case, including
            // an insert whose volume never appeared, falls through to the removal search.
            if (optype.ToLower() == "insert" && OldUSBDiskNumber < NewUSBDiskNumber)
            {
                //找到新的磁盘并赋予全局变量
                foreach (var newUSBDiskInfo in NewUSBDiskInfos)
                {
                    find = false;
                    foreach (var oldUSBDiskInfo in OldUSBDiskInfos)
                    {
                        // Volumes are matched by drive name only, not by PNP ID.
                        if (oldUSBDiskInfo.DiskName == newUSBDiskInfo.DiskName)
                        {
                            find = true;
                            break;
                        }
                    }

                    if (!find)
                    {
                        // The first new name missing from the old list is reported. For example,
                        // old {E:} and new {E:, F:} gives F:.
                        changedDiskName = newUSBDiskInfo.DiskName;
                        return;
                    }
                }
            }
            else
            {
                //找到被移除磁盘 并赋予全局变量
                foreach (var oldUSBDiskInfo in OldUSBDiskInfos)
                {
                    find = false;
                    foreach (var newUSBDiskInfo in NewUSBDiskInfos)
                    {
                        if (oldUSBDiskInfo.DiskName == newUSBDiskInfo.DiskName)
                        {
                            find = true;
                            break;
                        }
                    }

                    if (!find)
                    {
                        // The first old name missing from the new snapshot is reported. For
                        // example, old {E:, F:} and new {E:} gives F:.
                        changedDiskName = oldUSBDiskInfo.DiskName;
                        return;
                    }
                }
            }

            // Reached when every name matched, so no change is reported.
            changedDiskName = null;
        }
    }
}
