/*
 * Builds small USB buses and WMI stores in the stubs, then checks what TreeViewUsbItem and
 * USBDISKS collect from them. The USB test wires a root hub holding one device and an external
 * hub, which in turn holds a named device and an unnamed one. The disk tests link disks to
 * partitions to volumes and compare snapshots to find the drive that changed. Each test first
 * clears the stub state it uses, because that state lives in statics shared across tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Quanevel.Common.Tool.ZensaNor;
using Splash.IO.PORTS;
using Xunit;

// The library keeps its state in statics, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class UsbTests
{
    [Fact]
    public void AllUsbDevicesListsNamedDevicesBehindEveryHubOnce()
    {
        USB.Clear();
        // Root hub with three ports; port 2 stays empty, so an empty port must be skipped.
        UsbHub rootHub = USB.AddHostController(@"PCI\VEN_8086&DEV_A36D", 3);
        rootHub.Plug(1, new USB_DEVICE_DESCRIPTOR { idVendor = 0x046D, Product = "USB Receiver", Manufacturer = "Logitech", SerialNumber = "LG-1" });
        // The hub's own descriptor has no serial number or manufacturer, and neither does the
        // 0x1234 device; the expected list leaves both out.
        UsbHub externalHub = rootHub.PlugHub(3, new USB_DEVICE_DESCRIPTOR { idVendor = 0x05E3, Product = "Generic USB HUB" }, 2);
        externalHub.Plug(1, new USB_DEVICE_DESCRIPTOR { idVendor = 0x0781, Product = "Cruzer Blade", Manufacturer = "SanDisk", SerialNumber = "SD-2" });
        externalHub.Plug(2, new USB_DEVICE_DESCRIPTOR { idVendor = 0x1234 });

        // Running it twice checks that a second scan adds no duplicates to USBDeviceInfosXList.
        TreeViewUsbItem.AllUsbDevices();
        TreeViewUsbItem.AllUsbDevices();

        // Root-hub device first, then the one behind the external hub, in port order.
        Assert.Equal(new[] { "LG-1|USB Receiver|Logitech", "SD-2|Cruzer Blade|SanDisk" },
            TreeViewUsbItem.USBDeviceInfosXList.Select(d => d.SerialNumer + "|" + d.DeviceType + "|" + d.Manufacture));
    }

    [Fact]
    public void GetAllDiskInfoCountsEveryVolumeOfUsbDisksOnly()
    {
        WmiStore.Clear();
        PlugDisk(0, @"USBSTOR\DISK&VEN_SANDISK\0001", "E:", "F:");
        // A SCSI disk, so its C: volume must not be counted as a USB disk.
        PlugDisk(1, @"SCSI\DISK&VEN_SAMSUNG\0002", "C:");

        USBDISKS.GetAllDiskInfo();

        Assert.Equal(new[] { "E:", "F:" }, USBDISKS.NewUSBDiskInfos.Select(d => d.DiskName));
        // Two volumes on one USB disk count as two.
        Assert.Equal(2, USBDISKS.NewUSBDiskNumber);
    }

    [Fact]
    public void GetAllDiskNamesTheInsertedOrRemovedDrive()
    {
        WmiStore.Clear();
        PlugDisk(0, @"USBSTOR\DISK&VEN_SANDISK\0001", "E:");
        TakeSnapshot();
        // G: appears only after the snapshot, so an insert scan must report it.
        PlugDisk(1, @"USBSTOR\DISK&VEN_KINGSTON\0003", "G:");

        USBDISKS.GetAllDisk("insert");
        Assert.Equal("G:", USBDISKS.changedDiskName);

        TakeSnapshot();
        // Rebuilding the store with only the Kingston disk leaves E: in the old snapshot but not
        // the new scan, which is what a remove scan reports.
        WmiStore.Clear();
        PlugDisk(1, @"USBSTOR\DISK&VEN_KINGSTON\0003", "G:");
        USBDISKS.GetAllDisk("remove");
        Assert.Equal("E:", USBDISKS.changedDiskName);

        // Old and new now match, so nothing changed and changedDiskName must be null.
        TakeSnapshot();
        USBDISKS.GetAllDisk("insert");
        Assert.Null(USBDISKS.changedDiskName);
    }

    private static void TakeSnapshot()
    {
        USBDISKS.GetAllDiskInfo();
        // A new List is made so that the old snapshot is a separate list from NewUSBDiskInfos.
        USBDISKS.OldUSBDiskInfos = new List<USBDISKS.USBDiskInfo>(USBDISKS.NewUSBDiskInfos);
        USBDISKS.OldUSBDiskNumber = USBDISKS.NewUSBDiskNumber;
    }

    /// <summary>
    /// Each volume gets its own partition, with DeviceID "Disk #0, Partition #1" for index 0 and
    /// the second volume. The disk is linked to the partition through
    /// Win32_DiskDriveToDiskPartition, and the partition to its logical disk through
    /// Win32_LogicalDiskToPartition: the two associations a disk-to-volume walk follows.
    /// </summary>
    private static void PlugDisk(int index, string pnpDeviceID, params string[] volumes)
    {
        ManagementObject disk = WmiStore.Add("Win32_DiskDrive", new Dictionary<string, object> { ["DeviceID"] = @"\\.\PHYSICALDRIVE" + index, ["PNPDeviceID"] = pnpDeviceID });
        for (int i = 0; i < volumes.Length; i++)
        {
            ManagementObject partition = WmiStore.Add("Win32_DiskPartition", new Dictionary<string, object> { ["DeviceID"] = "Disk #" + index + ", Partition #" + i });
            WmiStore.Associate("Win32_DiskDriveToDiskPartition", disk, partition);
            WmiStore.Associate("Win32_LogicalDiskToPartition", partition, WmiStore.Add("Win32_LogicalDisk", new Dictionary<string, object> { ["Name"] = volumes[i] }));
        }
    }
}
