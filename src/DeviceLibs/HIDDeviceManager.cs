using System;

namespace DT_171H.DeviceLibs
{
    /// <summary>
    /// 与记录仪交换 64 字节报告: 字节0为 0x3F, 字节1为其后有效字节数
    /// </summary>
    public class HIDDeviceManager
    {
        public const int ReportLength = 64;

        //发送一个报告
        public static bool send(IntPtr handle, byte[] bytes)
        {
            byte[] report = new byte[ReportLength];
            report[0] = 0x3f;
            report[1] = (byte)bytes.Length;
            Array.Copy(bytes, 0, report, 2, bytes.Length);
            int written = 0;
            return NativeMethods.WriteFile(handle, report, report.Length, ref written, IntPtr.Zero);
        }

        //读一个报告到 buffer, 读失败时 buffer 不变
        public static bool Read(IntPtr handle, ref byte[] buffer)
        {
            byte[] report = new byte[ReportLength];
            int read = 0;
            if (!NativeMethods.ReadFile(handle, report, report.Length, ref read, IntPtr.Zero) || read == 0)
                return false;
            Array.Copy(report, buffer, Math.Min(read, buffer.Length));
            return true;
        }
    }
}
