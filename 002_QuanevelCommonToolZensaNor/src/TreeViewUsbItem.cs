/*
 * Collects every connected non-hub USB device into the static USBDeviceInfosXList by walking each
 * host controller's root hub port by port. AllUsbDevices clears the list and seeds the walk once
 * per controller. AddHubNode reads the root hub's node information and passes its port count to
 * AddPortNode. AddPortNode records each connected device's serial number, product string and
 * manufacturer, and calls itself for every external hub it meets. Because the list is static and
 * cleared on each scan, it holds only the result of the latest AllUsbDevices call.
 */
using Splash.IO.PORTS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quanevel.Common.Tool.ZensaNor
{
    /// <summary>
    /// For TreeView
    /// </summary>
    public class TreeViewUsbItem
    {
        public string Name { get; set; }
        public Object Data { get; set; }
        public List<TreeViewUsbItem> Children { get; set; }

        /// <summary>
        /// Shared by all callers. It is filled only by AddPortNode and emptied at the start of each
        /// AllUsbDevices call.
        /// </summary>
        public static List<USBDeviceInfosX> USBDeviceInfosXList = new List<USBDeviceInfosX>();

        /// <summary>
        /// 获取所有USB设备信息
        /// </summary>
        public static void AllUsbDevices()
        {
            // Clearing first makes the list reflect only this scan, so a device unplugged since
            // the last call drops out.
            USBDeviceInfosXList.Clear();
            var usbHCs = USB.AllHostControllers;
            if (usbHCs != null)
            {
                foreach (HostControllerInfo info in usbHCs)
                {
                    // Each controller's root hub path starts its own depth-first walk over the
                    // ports beneath it.
                    AddHubNode(USB.GetUsbRootHubPath(info.PNPDeviceID), "RootHub");
                }
            }
        }

        /// <summary>
        /// 添加集线器节点
        /// </summary>
        private static void AddHubNode(string HubPath, string HubNodeName)
        {
            var usbHubs = USB.GetUsbNodeInformation(HubPath);
            if (usbHubs != null)
            {
                // Only the first entry of the node information is inspected, and ports are
                // enumerated only when it reports a hub node.
                if (usbHubs[0].NodeType == USB_HUB_NODE.UsbHub)
                {
                    AddPortNode(HubPath, usbHubs[0].NumberOfPorts);
                }
            }
        }

        /// <summary>
        /// 添加端口节点
        /// </summary>
        private static void AddPortNode(string HubPath, int NumberOfPorts)
        {
            var ports = USB.GetUsbNodeConnectionInformation(HubPath, NumberOfPorts);
            if (ports != null)
            {
                foreach (var port in ports)
                {
                    // A fresh record is made for each port, but it is added to the list only when
                    // the port has a connected device with a product string.
                    USBDeviceInfosX usbDeviceInfosX = new USBDeviceInfosX();

                    //如果是厂商编号为4251的设备
                    if (port.DeviceDescriptor.idVendor == 4251 && port.DeviceDescriptor.Product?.Length > 5)
                    {
                        var usbFirmwareVerStr = port.DeviceDescriptor.Product.Substring(2, 3);
                        int usbFirmwareVer = 0;
                        Int32.TryParse(usbFirmwareVerStr, out usbFirmwareVer);
                    }

                    if (port.DeviceDescriptor.idVendor == 10465 && port.DeviceDescriptor.Product?.Contains("_") == true)
                    {
                        var productParts = port.DeviceDescriptor.Product.Split(new char[]{ '_' });
                        if(productParts.Length==3)
                        {
                            var versionstr = productParts[2];
                            int version = 0;
                            Int32.TryParse(versionstr, out version);
                        }
                    }

                    // Ports with nothing attached skip everything below, including the descent
                    // into hubs.
                    if (port.ConnectionStatus == USB_CONNECTION_STATUS.DeviceConnected)//使用USB 接线端是否连接上了的枚举值判断端口是否有连接上Device
                    {
                        
                        usbDeviceInfosX.SerialNumer = port.DeviceDescriptor.SerialNumber;
                        usbDeviceInfosX.DeviceType = port.DeviceDescriptor.Product;
                        usbDeviceInfosX.Manufacture = port.DeviceDescriptor.Manufacturer ;

                        // A device with a null product string is not recorded, though it is still
                        // descended into if it is a hub.
                        if(usbDeviceInfosX.DeviceType != null)
                        {
                            // The match ignores case, so a product string such as "USB2.0 Hub" is
                            // treated as a hub and left out, which keeps only end devices in the
                            // list.
                            if(port.DeviceDescriptor.Product.ToLower().Contains("hub") == false)
                            USBDeviceInfosXList.Add(usbDeviceInfosX);
                        }

                        if (port.DeviceIsHub)
                        {
                            //External Hubs : USB设备连接端口，作为一个Hub使用
                            var nextHubPath = USB.GetExternalHubPath(port.DevicePath, port.ConnectionIndex);
                            var usbNextHubs = USB.GetUsbNodeInformation(nextHubPath);
                            if ((usbNextHubs != null) && (usbNextHubs[0].NodeType == USB_HUB_NODE.UsbHub))
                            {
                                //递归
                                AddPortNode(nextHubPath, usbNextHubs[0].NumberOfPorts);
                            }
                        }
                    }
                }
            }
        }
    }

}
