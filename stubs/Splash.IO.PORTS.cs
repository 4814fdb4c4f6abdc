// Stand-in for Splash.IO.PORTS, the outside code that walks the Windows USB driver stack.
// It answers from an in-memory bus that its caller plugs host controllers, hubs and devices
// into; no device is built in.
using System.Collections.Generic;

namespace Splash.IO.PORTS
{
    public enum USB_HUB_NODE { UsbHub }

    public enum USB_CONNECTION_STATUS { NoDeviceConnected, DeviceConnected }

    public struct USB_DEVICE_DESCRIPTOR
    {
        public ushort idVendor;
        public string Manufacturer;
        public string Product;
        public string SerialNumber;
    }

    public struct HostControllerInfo
    {
        public string PNPDeviceID;
    }

    public struct UsbNodeInformation
    {
        public USB_HUB_NODE NodeType;
        public int NumberOfPorts;
    }

    public struct UsbNodeConnectionInformation
    {
        public string DevicePath;
        public int ConnectionIndex;
        public USB_CONNECTION_STATUS ConnectionStatus;
        public bool DeviceIsHub;
        public USB_DEVICE_DESCRIPTOR DeviceDescriptor;
    }

    /// <summary>
    /// A hub on the in-memory bus, with ports numbered from 1, each empty or holding a device.
    /// </summary>
    public class UsbHub
    {
        private readonly USB_DEVICE_DESCRIPTOR?[] devices;
        private readonly UsbHub[] hubs;

        internal UsbHub(string path, int numberOfPorts)
        {
            Path = path;
            devices = new USB_DEVICE_DESCRIPTOR?[numberOfPorts];
            hubs = new UsbHub[numberOfPorts];
        }

        public string Path { get; private set; }

        public int NumberOfPorts { get { return devices.Length; } }

        public void Plug(int port, USB_DEVICE_DESCRIPTOR device)
        {
            devices[port - 1] = device;
        }

        /// <summary>Plugs a device that is itself a hub and returns that hub's ports.</summary>
        public UsbHub PlugHub(int port, USB_DEVICE_DESCRIPTOR device, int numberOfPorts)
        {
            Plug(port, device);
            var hub = new UsbHub(Path + "#" + port, numberOfPorts);
            hubs[port - 1] = hub;
            USB.Hubs[hub.Path] = hub;
            return hub;
        }

        internal UsbNodeConnectionInformation Connection(int port)
        {
            var connection = new UsbNodeConnectionInformation { DevicePath = Path, ConnectionIndex = port };
            if (devices[port - 1].HasValue)
            {
                connection.ConnectionStatus = USB_CONNECTION_STATUS.DeviceConnected;
                connection.DeviceIsHub = hubs[port - 1] != null;
                connection.DeviceDescriptor = devices[port - 1].Value;
            }
            return connection;
        }

        internal UsbHub ExternalHub(int port)
        {
            return hubs[port - 1];
        }
    }

    public static class USB
    {
        private static readonly List<HostControllerInfo> Controllers = new List<HostControllerInfo>();
        internal static readonly Dictionary<string, UsbHub> Hubs = new Dictionary<string, UsbHub>();

        /// <summary>Plugs a host controller in and returns its root hub.</summary>
        public static UsbHub AddHostController(string pnpDeviceID, int rootHubPorts)
        {
            var rootHub = new UsbHub(RootHubPath(pnpDeviceID), rootHubPorts);
            Controllers.Add(new HostControllerInfo { PNPDeviceID = pnpDeviceID });
            Hubs[rootHub.Path] = rootHub;
            return rootHub;
        }

        /// <summary>Unplugs every controller, hub and device.</summary>
        public static void Clear()
        {
            Controllers.Clear();
            Hubs.Clear();
        }

        public static HostControllerInfo[] AllHostControllers
        {
            get { return Controllers.ToArray(); }
        }

        public static string GetUsbRootHubPath(string pnpDeviceID)
        {
            string path = RootHubPath(pnpDeviceID);
            return FindHub(path) != null ? path : null;
        }

        public static UsbNodeInformation[] GetUsbNodeInformation(string hubPath)
        {
            UsbHub hub = FindHub(hubPath);
            if (hub == null)
            {
                return null;
            }
            return new[] { new UsbNodeInformation { NodeType = USB_HUB_NODE.UsbHub, NumberOfPorts = hub.NumberOfPorts } };
        }

        public static UsbNodeConnectionInformation[] GetUsbNodeConnectionInformation(string hubPath, int numberOfPorts)
        {
            UsbHub hub = FindHub(hubPath);
            if (hub == null)
            {
                return null;
            }
            var connections = new List<UsbNodeConnectionInformation>();
            for (int port = 1; port <= numberOfPorts && port <= hub.NumberOfPorts; port++)
            {
                connections.Add(hub.Connection(port));
            }
            return connections.ToArray();
        }

        /// <summary>The path of the hub plugged into a port of the hub at devicePath.</summary>
        public static string GetExternalHubPath(string devicePath, int connectionIndex)
        {
            UsbHub hub = FindHub(devicePath);
            UsbHub externalHub = hub == null ? null : hub.ExternalHub(connectionIndex);
            return externalHub == null ? null : externalHub.Path;
        }

        private static string RootHubPath(string pnpDeviceID)
        {
            return @"\\.\ROOT_HUB#" + pnpDeviceID;
        }

        private static UsbHub FindHub(string hubPath)
        {
            UsbHub hub;
            return hubPath != null && Hubs.TryGetValue(hubPath, out hub) ? hub : null;
        }
    }
}
