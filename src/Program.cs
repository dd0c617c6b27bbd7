/*
 * Runs a series of console experiments before starting the UI. These are a protocol frame parse, a
 * big-endian byte dump, a series sum and an even/odd count. It then takes an optional start path
 * from the command line, tries to register the .IMTR file type, and runs MainForm on the STA
 * thread.
 */
using System;

using System.Windows.Forms;
using DT_171H.Protocal;
using DT_171H.data;

namespace DT_171H
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            string FrameString = "3F 03 00 01 0204";
            string[] frameArray = FrameString.Split(" ".ToCharArray());
            byte[] outFrame = dt171protocal.stringArrayTobyteArray(frameArray);

            int num = 1;
            byte[] bytes = BitConverter.GetBytes(num);
            // On a little-endian machine GetBytes gives 01-00-00-00; reversing prints 00-00-00-01,
            // high byte first.
            Array.Reverse(bytes);
            Console.WriteLine("十进制数(Int32): {0} 用二进制表示为(高字节在前):\r\n{1}",
                               num, BitConverter.ToString(bytes));

            int huoli = 1242500;
            // The returned request is discarded.
            dt171protocal.getDownloadPacketRequest(8);
            Console.WriteLine("................aaaaaa.. huoli is ..... {0}", huoli);

            double p = 2.0;
            int n = 100000;
            int k=n;

              // Evaluates 2 + 1/3(2 + 2/5(2 + 3/7(...))) from the innermost term outward, so p
              // approaches π as n grows.
              for (; k > 0; k--)
                {
                    p = p * k / (2 * k + 1) + 2;
                }

            Console.WriteLine("P is:{0}", p);


            int[] RFID = { 1,8,3 };
            foreach(int i in RFID)
            {
                Console.WriteLine(i);
            }

            int oushu = 0;
            int jishu = 0;
            int[] arr = { 13, 16, 15, 78, 26, 65, 39 };
            foreach (int a in arr)
            {
                // For this array 16, 78 and 26 are even, giving 3 even and 4 odd.
                if (a % 2 == 0)
                {
                    oushu++;
                }
                else
                {
                    jishu++;
                }
            }
            Console.WriteLine("偶数个数：{0} 奇数个数：{1}", oushu, jishu); 

            // MainForm.StartPath keeps its default when no argument is passed.
            if (args != null && args.Length > 0)
            {
                MainForm.StartPath = args[0];
            }

            try
            {
                FileTypeRegInfo regInfo = new FileTypeRegInfo();

                regInfo.ExtendName = ".IMTR";
                regInfo.ExePath = AppDomain.CurrentDomain.BaseDirectory + "\\BRAREREL R6020.exe";
                regInfo.IcoPath = AppDomain.CurrentDomain.BaseDirectory + "\\zalvoto.ico";//文件类型图标
                regInfo.Description = "BRAREREL R6020 Data File";

                FileTypeRegister.RegisterFileType(regInfo);
                FileTypeRegister.UpdateFileTypeRegInfo(regInfo);
            }
            catch { }

            // Both calls must come before any window is created, so they stay ahead of
            // Application.Run.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
