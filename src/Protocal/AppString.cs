using System;

namespace DT_171H.Protocal
{
    public class AppString
    {
        //字节数组显示为空格分隔的两位十六进制
        public static string showHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", " ");
        }
    }
}
