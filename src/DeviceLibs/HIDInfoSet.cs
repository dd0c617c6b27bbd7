using System;

namespace DT_171H.DeviceLibs
{
    /// <summary>
    /// 一个 HID 接口: 路径、厂商号、产品号和打开后的句柄
    /// </summary>
    public class HIDInfoSet
    {
        public string DevicePath;
        public ushort VendorID;
        public ushort ProductID;
        public IntPtr MyHandle = IntPtr.Zero;
    }
}
