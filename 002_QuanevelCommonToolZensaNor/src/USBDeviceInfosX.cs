namespace Quanevel.Common.Tool.ZensaNor
{
    /// <summary>
    /// One connected USB device as TreeViewUsbItem lists it, taken from the device descriptor.
    /// </summary>
    public class USBDeviceInfosX
    {
        public string SerialNumer { get; set; }
        public string DeviceType { get; set; }
        public string Manufacture { get; set; }
    }
}
