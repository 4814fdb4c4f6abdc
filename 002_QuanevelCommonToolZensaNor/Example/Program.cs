// Example: plugs devices into the USB and WMI stand-ins of stubs/ and runs the library's jobs.
using System;
using System.Collections.Generic;
using System.Management;
using Quanevel.Common.Tool.ZensaNor;
using Splash.IO.PORTS;

// One controller: a device, an empty port, and an external hub with a device behind it.
UsbHub rootHub = USB.AddHostController(@"PCI\VEN_8086&DEV_A36D\3&11583659&0&A0", 3);
rootHub.Plug(1, new USB_DEVICE_DESCRIPTOR { idVendor = 0x046D, Product = "USB Receiver", Manufacturer = "Logitech", SerialNumber = "LG-001" });
UsbHub externalHub = rootHub.PlugHub(3, new USB_DEVICE_DESCRIPTOR { idVendor = 0x05E3, Product = "USB2.0 Hub" }, 4);
externalHub.Plug(2, new USB_DEVICE_DESCRIPTOR { idVendor = 0x0781, Product = "Cruzer Blade", Manufacturer = "SanDisk", SerialNumber = "SD-4C53" });

TreeViewUsbItem.AllUsbDevices();
foreach (USBDeviceInfosX device in TreeViewUsbItem.USBDeviceInfosXList)
{
    Console.WriteLine("USB device: " + device.DeviceType + ", " + device.Manufacture + ", serial " + device.SerialNumer);
}

// A USB disk with one volume, then a snapshot of the USB volumes.
PlugUsbDisk(0, "E:");
USBDISKS.GetAllDiskInfo();
USBDISKS.OldUSBDiskInfos = new List<USBDISKS.USBDiskInfo>(USBDISKS.NewUSBDiskInfos);
USBDISKS.OldUSBDiskNumber = USBDISKS.NewUSBDiskNumber;

PlugUsbDisk(1, "F:");
USBDISKS.GetAllDisk("insert");
Console.WriteLine("Inserted drive: " + USBDISKS.changedDiskName);

static void PlugUsbDisk(int index, string driveLetter)
{
    ManagementObject disk = WmiStore.Add("Win32_DiskDrive", new Dictionary<string, object>
    {
        ["DeviceID"] = @"\\.\PHYSICALDRIVE" + index,
        ["PNPDeviceID"] = @"USBSTOR\DISK&VEN_SANDISK&PROD_CRUZER_BLADE\4C53000" + index + "&0",
    });
    ManagementObject partition = WmiStore.Add("Win32_DiskPartition", new Dictionary<string, object> { ["DeviceID"] = "Disk #" + index + ", Partition #0" });
    ManagementObject volume = WmiStore.Add("Win32_LogicalDisk", new Dictionary<string, object> { ["DeviceID"] = driveLetter, ["Name"] = driveLetter });
    WmiStore.Associate("Win32_DiskDriveToDiskPartition", disk, partition);
    WmiStore.Associate("Win32_LogicalDiskToPartition", partition, volume);
}
