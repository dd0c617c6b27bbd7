using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace DT_171H
{
    /// <summary>
    /// 蓝牙连接: 选串口(也可输入路径)打开, 列出找到的记录仪, 连接或断开。
    /// 串口收到的字节由后台线程轮询交给主窗体的 sport_DataReceived。
    /// </summary>
    public class Form_COMConnect : Form
    {
        private Label label_port;
        private ComboBox comboBox_port;
        private Button button_open;
        private ListBox listBox_blue;
        private Button button_connect;
        private Button button_disconnect;
        private Label label_status;

        public Form_COMConnect()
        {
            InitializeComponent();
            comboBox_port.Items.AddRange(SerialPort.GetPortNames());
        }

        private void InitializeComponent()
        {
            this.label_port = new System.Windows.Forms.Label();
            this.comboBox_port = new System.Windows.Forms.ComboBox();
            this.button_open = new System.Windows.Forms.Button();
            this.listBox_blue = new System.Windows.Forms.ListBox();
            this.button_connect = new System.Windows.Forms.Button();
            this.button_disconnect = new System.Windows.Forms.Button();
            this.label_status = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label_port
            // 
            this.label_port.Location = new System.Drawing.Point(12, 15);
            this.label_port.Size = new System.Drawing.Size(40, 20);
            this.label_port.Text = "Port";
            // 
            // comboBox_port
            // 
            this.comboBox_port.Location = new System.Drawing.Point(55, 12);
            this.comboBox_port.Name = "comboBox_port";
            this.comboBox_port.Size = new System.Drawing.Size(150, 20);
            // 
            // button_open
            // 
            this.button_open.Location = new System.Drawing.Point(211, 10);
            this.button_open.Name = "button_open";
            this.button_open.Size = new System.Drawing.Size(75, 23);
            this.button_open.Text = "Open";
            this.button_open.Click += new System.EventHandler(this.button_open_Click);
            // 
            // listBox_blue
            // 
            this.listBox_blue.Location = new System.Drawing.Point(12, 42);
            this.listBox_blue.Name = "listBox_blue";
            this.listBox_blue.Size = new System.Drawing.Size(193, 100);
            // 
            // button_connect
            // 
            this.button_connect.Location = new System.Drawing.Point(211, 42);
            this.button_connect.Name = "button_connect";
            this.button_connect.Size = new System.Drawing.Size(75, 23);
            this.button_connect.Text = "Connect";
            this.button_connect.Click += new System.EventHandler(this.button_connect_Click);
            // 
            // button_disconnect
            // 
            this.button_disconnect.Location = new System.Drawing.Point(211, 71);
            this.button_disconnect.Name = "button_disconnect";
            this.button_disconnect.Size = new System.Drawing.Size(75, 23);
            this.button_disconnect.Text = "Disconnect";
            this.button_disconnect.Click += new System.EventHandler(this.button_disconnect_Click);
            // 
            // label_status
            // 
            this.label_status.Location = new System.Drawing.Point(12, 150);
            this.label_status.Name = "label_status";
            this.label_status.Size = new System.Drawing.Size(274, 20);
            this.label_status.Text = "Not connected";
            // 
            // Form_COMConnect
            // 
            this.ClientSize = new System.Drawing.Size(298, 180);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.label_port, this.comboBox_port, this.button_open, this.listBox_blue,
            this.button_connect, this.button_disconnect, this.label_status});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "Form_COMConnect";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Bluetooth";
            this.ResumeLayout(false);
        }

        private MainForm owner
        {
            get
            {
                return (MainForm)Owner;
            }
        }

        private void showStatus(string text)
        {
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(delegate { label_status.Text = text; }));
            else
                label_status.Text = text;
        }

        //找到的记录仪地址, null 清空
        public List<string> BlueList
        {
            set
            {
                MethodInvoker method = delegate
                {
                    listBox_blue.Items.Clear();
                    if (value != null)
                    {
                        listBox_blue.Items.AddRange(value.ToArray());
                        listBox_blue.SelectedIndex = 0;
                    }
                };
                if (InvokeRequired) BeginInvoke(method); else method();
            }
        }

        public bool IsConnected
        {
            set
            {
                showStatus(value ? "Connected" : "Not connected");
            }
        }

        public void EstablishToBluetooth()
        {
            showStatus("Bluetooth Connected");
        }

        public void notBluetoothPort()
        {
            showStatus("Not a bluetooth com port");
        }

        private void button_open_Click(object sender, EventArgs e)
        {
            try
            {
                SerialPort port = new SerialPort(comboBox_port.Text, 115200);
                port.Open();
                owner.sport = port;

                // Mono 的 SerialPort 不触发 DataReceived, 这里轮询
                Thread thread_read = new Thread(new ThreadStart(delegate
                {
                    while (port.IsOpen)
                    {
                        try
                        {
                            if (port.BytesToRead > 0) owner.sport_DataReceived(port, null);
                        }
                        catch
                        { }
                        Thread.Sleep(10);
                    }
                }));
                thread_read.IsBackground = true;
                thread_read.Start();

                owner.enableBluetoothThread();
                showStatus("Searching...");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void button_connect_Click(object sender, EventArgs e)
        {
            if (listBox_blue.SelectedIndex < 0) return;
            showStatus("Connecting...");
            owner.establishBluetooth(listBox_blue.SelectedIndex);
        }

        private void button_disconnect_Click(object sender, EventArgs e)
        {
            owner.disEstablishBluetooth();
            owner.disableBluetooth();
            listBox_blue.Items.Clear();
            showStatus("Not connected");
        }
    }
}
