using System;
using System.Collections.Generic;

namespace DT_171H.Protocal
{
    /// <summary>
    /// 记录仪通讯协议。下载头: 字节4-7记录数, 字节8-9采样间隔(秒), 字节10-15起始时间(年-2000,月,日,时,分,秒),
    /// 多字节数值均低字节在前。
    /// </summary>
    public class dt171protocal
    {
        //十六进制字符串数组转字节数组，"0204"这样的多字节串按两位一组拆开
        public static byte[] stringArrayTobyteArray(string[] hexArray)
        {
            List<byte> bytes = new List<byte>();
            foreach (string hex in hexArray)
            {
                string s = hex.Trim();
                if (s.Length % 2 == 1) s = "0" + s;
                for (int i = 0; i < s.Length; i += 2)
                {
                    bytes.Add(Convert.ToByte(s.Substring(i, 2), 16));
                }
            }
            return bytes.ToArray();
        }

        //第n包(从1开始)下载数据的请求
        public static byte[] getDownloadPacketRequest(int n)
        {
            return new byte[] { 1, 2, (byte)(n & 0xff), (byte)(n >> 8) };
        }

        //低字节在前的有符号16位数
        public static float getLowHighBitData(byte low, byte high)
        {
            return (short)(low | (high << 8));
        }

        //记录总数
        public static int getPkgSum(byte[] head)
        {
            return BitConverter.ToInt32(head, 4);
        }

        //采样间隔(秒)
        public static double getSamplesInterval(byte[] head)
        {
            return head[8] | (head[9] << 8);
        }

        //第一条记录的时间
        public static DateTime getSamplesDateTime(byte[] head)
        {
            return new DateTime(2000 + head[10], head[11], head[12], head[13], head[14], head[15]);
        }
    }
}
