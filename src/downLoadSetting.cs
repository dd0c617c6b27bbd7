/*
 * Dialog that gathers logger setup and saves the real-time options to user settings. On OK it
 * builds one 31-byte setting frame, as laid out in the class summary, and sends it over Bluetooth
 * or USB HID. Load fills the fields from the owning MainForm and the settings, so the dialog must
 * be shown with a MainForm as Owner. OK saves the settings first, then sends the frame, then
 * closes with DialogResult.OK.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DT_171H.DeviceLibs;

namespace DT_171H
{
    /// <summary>
    /// 记录仪设置: 名称、采样间隔和起始时间(现在)写入记录仪; 实时采样间隔、实时最多条数和温度单位存入设置。
    /// 设置帧 31 字节: 01 03, 名称16字节(Windows-1252), 间隔2字节(低字节在前), 年-2000 月 日 时 分 秒, 其余为0。
    /// </summary>
    public class downLoadSetting : Form
    {
        /// <summary>
        /// Picks the send path in button_ok_Click; every value other than CON_BLUETOOTH goes
        /// through the HID device, if one is open.
        /// </summary>
        public CONNECTTYPE connectMode = CONNECTTYPE.CON_USB_HID;

        private Label label_name;
        private Label label_interval;
        private Label label_rate;
        private Label label_max;
        private Label label_unit;
        private TextBox textBox_name;
        private NumericUpDown numericUpDown_interval;
        private NumericUpDown numericUpDown_rate;
        private NumericUpDown numericUpDown_max;
        private ComboBox comboBox_unit;
        private Button button_ok;
        private Button button_cancel;

        public downLoadSetting()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label_name = newLabel("Logger name", 15);
            this.label_interval = newLabel("Sample interval(s)", 45);
            this.label_rate = newLabel("Real-time rate(s)", 75);
            this.label_max = newLabel("Real-time max rows", 105);
            this.label_unit = newLabel("Temperature unit", 135);
            this.textBox_name = new System.Windows.Forms.TextBox();
            this.numericUpDown_interval = newNumber(1, 65535, 45);
            this.numericUpDown_rate = newNumber(0, 3600, 75);
            this.numericUpDown_max = newNumber(1, 1000000, 105);
            this.comboBox_unit = new System.Windows.Forms.ComboBox();
            this.button_ok = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox_name
            // 
            this.textBox_name.Location = new System.Drawing.Point(140, 12);
            this.textBox_name.MaxLength = 16;
            this.textBox_name.Name = "textBox_name";
            this.textBox_name.Size = new System.Drawing.Size(150, 21);
            // 
            // comboBox_unit: 下标即 temp_sort, 0 华氏, 1 摄氏
            // 
            this.comboBox_unit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_unit.Items.AddRange(new object[] { "°F", "°C" });
            this.comboBox_unit.Location = new System.Drawing.Point(140, 132);
            this.comboBox_unit.Name = "comboBox_unit";
            this.comboBox_unit.Size = new System.Drawing.Size(150, 20);
            // 
            // button_ok
            // 
            this.button_ok.Location = new System.Drawing.Point(134, 170);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new System.Drawing.Size(75, 23);
            this.button_ok.Text = "OK";
            this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_cancel.Location = new System.Drawing.Point(215, 170);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(75, 23);
            this.button_cancel.Text = "Cancel";
            // 
            // downLoadSetting
            // 
            this.AcceptButton = this.button_ok;
            this.CancelButton = this.button_cancel;
            this.ClientSize = new System.Drawing.Size(304, 206);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.label_name, this.label_interval, this.label_rate, this.label_max, this.label_unit,
            this.textBox_name, this.numericUpDown_interval, this.numericUpDown_rate, this.numericUpDown_max,
            this.comboBox_unit, this.button_ok, this.button_cancel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "downLoadSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DataLogger Setup";
            this.Load += new System.EventHandler(this.downLoadSetting_Load);
            this.ResumeLayout(false);
        }

        private static Label newLabel(string text, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.Location = new System.Drawing.Point(12, y);
            label.Size = new System.Drawing.Size(125, 20);
            return label;
        }

        private static NumericUpDown newNumber(int min, int max, int y)
        {
            NumericUpDown number = new NumericUpDown();
            number.Minimum = min;
            number.Maximum = max;
            number.Location = new System.Drawing.Point(140, y - 3);
            number.Size = new System.Drawing.Size(150, 21);
            return number;
        }

        private void downLoadSetting_Load(object sender, EventArgs e)
        {
            MainForm owner = (MainForm)Owner;
            textBox_name.Text = owner.deviceName;
            // Clamps owner.rate into the control's 1..65535 range, because assigning a Value
            // outside Minimum..Maximum throws; for example, a rate of 0 shows as 1.
            numericUpDown_interval.Value = Math.Max(1, Math.Min(65535, (decimal)owner.rate));
            numericUpDown_rate.Value = Math.Min(3600, Properties.Settings.Default.realtime_Samplerate);
            numericUpDown_max.Value = Math.Max(1, Properties.Settings.Default.realtime_Max);
            // Any stored temp_sort other than 0 shows as °C.
            comboBox_unit.SelectedIndex = Properties.Settings.Default.temp_sort == 0 ? 0 : 1;
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.realtime_Samplerate = (int)numericUpDown_rate.Value;
            Properties.Settings.Default.realtime_Max = (int)numericUpDown_max.Value;
            Properties.Settings.Default.temp_sort = comboBox_unit.SelectedIndex;
            Properties.Settings.Default.Save();

            byte[] frame = new byte[31];
            frame[0] = 1;
            frame[1] = 3;
            // Code page 1252 gives one byte per character. The copy keeps at most 16 bytes, and a
            // shorter name leaves zeros after it in the frame.
            byte[] name = Encoding.GetEncoding(1252).GetBytes(textBox_name.Text);
            Array.Copy(name, 0, frame, 2, Math.Min(16, name.Length));
            int interval = (int)numericUpDown_interval.Value;
            // The interval is split into two bytes, low byte first: 300 s is 0x12C, so byte 18
            // gets 0x2C and byte 19 gets 0x01.
            frame[18] = (byte)(interval & 0xff);
            frame[19] = (byte)(interval >> 8);
            DateTime start = DateTime.Now;
            // The year is sent as its offset from 2000, so 2024 is sent as 24.
            frame[20] = (byte)(start.Year - 2000);
            frame[21] = (byte)start.Month;
            frame[22] = (byte)start.Day;
            frame[23] = (byte)start.Hour;
            frame[24] = (byte)start.Minute;
            frame[25] = (byte)start.Second;

            MainForm owner = (MainForm)Owner;
            if (connectMode == CONNECTTYPE.CON_BLUETOOTH)
            {
                // 对话框开着时蓝牙应答才记到设置上, 所以等发送线程结束再关闭
                Thread thread = new Thread(new ParameterizedThreadStart(owner.whileSendBluetoothSetting));
                thread.IsBackground = true;
                thread.Start(frame);
                // Pumps messages every 100 ms while waiting, so the dialog and UI work started
                // from the send thread are still handled on the UI thread.
                while (thread.IsAlive)
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
            }
            else if (owner.hiddev != null)
            {
                HIDDeviceManager.send(owner.hiddev.MyHandle, frame);
                byte[] rbyte = new byte[64];
                // One 64-byte reply is read after the send; its bytes are not inspected before the
                // dialog closes.
                HIDDeviceManager.Read(owner.hiddev.MyHandle, ref rbyte);
            }

            // Setting DialogResult closes the modal dialog.
            DialogResult = DialogResult.OK;
        }
    }
}
