using System;
using System.Windows.Forms;

namespace DT_171H
{
    // 以下几个只为编译: 标定、密钥和编程料号的入口都没有接到界面上, 只写到能编译为止

    public class ClassDevice
    {
    }

    public class FormCalibrate : Form
    {
    }

    //从不回答 Yes
    public class Form_sec_key : Form
    {
        public Form_sec_key(int mode)
        {
        }
    }

    public class Form_Programming : Form
    {
        public Form_Programming(IntPtr handle)
        {
        }
    }
}
