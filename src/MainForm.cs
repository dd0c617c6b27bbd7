/*
 * Runs the main MDI window of a temperature and humidity logger tool, which talks to the device
 * either over USB HID or through a Bluetooth serial adapter. Live-reading and download requests go
 * out on background threads. Replies are parsed into temperature and humidity values and handed to
 * the RealTimeForm child, with UI updates marshalled by Invoke or BeginInvoke. On USB each request
 * is a two-byte command answered by one 64-byte report, read synchronously. On Bluetooth,
 * sport_DataReceived feeds RevBluetoothData, which works with enableBluetoothPortProcess to step
 * the adapter through init, discovery and link setup, then counts acknowledgements in flag fields
 * that the sender loops poll to choose what to send next. Shared fields such as start_time,
 * number, pkgNum, PacketNumber and reListBluetoothBytes carry download state between these
 * threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DT_171H.DeviceLibs;
using DT_171H.Protocal;
using System.Threading;
using System.IO.Ports;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace DT_171H
{
    /// <summary>
    /// Transport used for device traffic. Connect_Mode starts at CON_USB_HID, becomes CON_BLUETOOTH
    /// once RevBluetoothData sees the final GATT acknowledgement, and disableBluetooth sets it back
    /// to CON_USB_HID.
    /// </summary>
    public enum CONNECTTYPE
    {
        CON_BLUETOOTH,
        CON_USB_HID,
        CON_USB_BULK,
    }

    /// <summary>
    /// Step of the Bluetooth setup that was last requested. RevBluetoothData reads it to decide how
    /// to interpret each incoming serial chunk, and enableBluetoothPortProcess writes it to choose
    /// the next adapter command.
    /// </summary>
    public enum BLUETOOTH_CONNECT_STATUS
    {
        PROCESS_GAP_DeviceInit,
        PROCESS_GAP_GetParam1,
        PROCESS_GAP_GetParam2,
        PROCESS_GAP_GetParam3,
        PROCESS_GAP_GetParam4,
        PROCESS_GAP_DeviceDiscoveryRequest,
        PROCESS_GAP_EstablishLinkRequest,
        PROCESS_GAP_None,
        PROCESS_Succeed,
        PROCESS_GATT_WriteCharValue,
        PROCESS_Other,
    }

    /// <summary>
    /// Reply state written by RevBluetoothData and read by enableBluetoothPortProcess. That loop
    /// turns a recognised reply into the next BLUETOOTH_CONNECT_STATUS step, then resets this to
    /// REV_None while it waits for the next reply.
    /// </summary>
    public enum BLUETOOTH_REV_STATUS
    {
        REV_None,
        REV_Start,
        REV_DeviceInit1,
        REV_DeviceInit2,
        REV_GetParam1,
        REV_GetParam2,
        REV_GetParam3,
        REV_GetParam4,
        REV_DeviceDiscoveryRequest1,
        REV_DeviceDiscoveryRequest2,
        REV_DeviceDiscoveryRequest_Timeout,
        REV_HCI_ExtentionCommandStatus,
        REV_GAP_EstablishLink,
        REV_GAP_LinkParamUpdate,
        REV_GAP_EstablishFailed,
        REV_GATT_WriteCharValue,
        REV_GATT_WriteRsp,
    }

    /// <summary>
    /// Whether the DataLogger Setup dialog is open.
    /// </summary>
    public enum ACTIVE_STATUS
    {
        ACTIVE_NONE,
        ACTIVE_SETTING,
    }

    /// <summary>
    /// Owns the device connection, the worker threads and the RealTimeForm child; the workers
    /// report through fields of this form and through realForm's properties.
    /// </summary>
    public class MainForm : Form
    {

        #region 私有变量
        /// <summary>
        /// Set to R6020 or 171F by the model probe in MainForm_Load and DefWndProc, chosen by byte
        /// 9 of the probe reply.
        /// </summary>
        public string deviceType = "R6020";

        private IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileFToolStripMenuItem;
        private ToolStripMenuItem editEToolStripMenuItem;
        private ToolStripMenuItem viewVToolStripMenuItem;
        private ToolStripMenuItem helpHToolStripMenuItem;
        private ToolStrip toolStrip_top;
        private ToolStripButton toolStripButton_Connect;
        private ToolStripMenuItem realDataToolStripMenuItem;

        /// <summary>
        /// Seconds between live requests on USB, copied from realtime_Samplerate when live reading
        /// starts; threadSendAndRevData sleeps realTimes * 1000 ms after each read.
        /// </summary>
        private int realTimes = 0;
        private int realMaxValue = 0;



        private ToolStripButton toolStripButton_download;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem openOToolStripMenuItem;
        private ToolStripMenuItem dataLoggerSetupToolStripMenuItem;
        private ToolStripMenuItem bluetoothToolStripMenuItem;
        private ToolStripMenuItem helpHToolStripMenuItem1;
        private ToolStripMenuItem aboutAToolStripMenuItem;
        /// <summary>
        /// 1-based index of the last download packet requested or reassembled; showUIProcess closes
        /// the progress window when it equals pkgNum.
        /// </summary>
        private int PacketNumber = 0;
        private StatusStrip statusStrip1;
        private ToolStripLabel toolStripLabel_status;
        private ToolStripButton toolStripButton_open;
        private ToolStripButton toolStripButton_save;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButton_downloadSetting;
        private ToolStripButton toolStripButton_help;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private ToolStripStatusLabel toolStripStatusLabel_con_ico;
        private ToolStripButton toolStripButton_programingpN;
        private ToolStripSeparator toolStripSeparator7;
        public static bool isConnected = false;

        /// <summary>
        /// When not empty at load and a device answered, MainForm_Load opens this file in realForm
        /// after the device probe.
        /// </summary>
        public static string StartPath = "";


        /// <summary>
        /// myhid enumerates HID devices; hiddev is the handle found by vendor and product IDs, or
        /// null when none matched, and USB requests are sent through its MyHandle.
        /// </summary>
        public HidDev myhid;
        public HIDInfoSet hiddev;
        public string deviceName = "";

        /// <summary>
        /// Guards the read of HidDev.hidConnect and Connect_Mode in the status blinker loop.
        /// </summary>
        private object lockHidConnect = new object();

        private ToolStripSeparator toolStripSeparator6;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem renameToolStripMenuItem;
        /// <summary>
        /// Timestamp given to the next downloaded sample; set from the device's info reply and
        /// advanced by interval after each sample in dataAnalysis.
        /// </summary>
        private DateTime start_time = DateTime.Now;
        /// <summary>
        /// Seconds between logged samples as reported by the device; used to step start_time from
        /// one row to the next.
        /// </summary>
        private double interval = 0;
        /// <summary>
        /// Holds the device's sample total only long enough to size pkgNum and the progress bar,
        /// then is reset to 0 and reused as the running row number in sendDataTowindow.
        /// </summary>
        private int number = 0;
        /// <summary>
        /// Progress bar position, incremented once per parsed packet in showUIProcess.
        /// </summary>
        private int progressValue = 0;
        private bool isDownloadEnd = false;
        private object lock_start_time = new object();
        private bool isDownMode = false;

        private CONNECTTYPE Connect_Mode;
        /// <summary>
        /// While this is ACTIVE_SETTING, the USB live loop exits and Bluetooth acknowledgements
        /// count towards sendBluetoothSettingByteFlag instead of the live or download flags.
        /// </summary>
        private ACTIVE_STATUS active_this_status;

        private BLUETOOTH_CONNECT_STATUS bluetoothDeviceStatus;
        private BLUETOOTH_REV_STATUS bluetoothRevStatus;
        /// <summary>
        /// Keeps the Bluetooth sender loops running. It is cleared to stop live reading, by a
        /// cancelled download, and by whileSendBluetoothSetting once it finishes. RevBluetoothData
        /// also ignores data frames while it is false.
        /// </summary>
        private bool bluetoothIsWhile = false;
        /// <summary>
        /// Threads started by enableBluetoothThread, kept so that disableBluetooth can abort them.
        /// </summary>
        private List<Thread> myBluetoothThread = new List<Thread>();
        /// <summary>
        /// Counter stepped by each setup command sent and by certain replies. It is set to -2 when
        /// a link or notification request goes out, and back to 2 on reset, on failure or when a
        /// sender loop exits.
        /// </summary>
        private int processFlag = 2;
        /// <summary>
        /// Counts passes through the PROCESS_GAP_None step; a value above 15 ends setup with a
        /// timeout message and closes the port.
        /// </summary>
        private int timeoutSec = 0;
        /// <summary>
        /// Six-byte addresses from the last discovery reply, in device order; establishBluetooth
        /// and the establish-reply check index into it with selectBlueIndex.
        /// </summary>
        private List<byte[]> blueAddrList = new List<byte[]>();
        /// <summary>
        /// -1 until establishBluetooth records a choice; once it is above -1, frames arriving
        /// outside the setup steps are treated as data.
        /// </summary>
        private int selectBlueIndex = -1;
        /// <summary>
        /// Each of these flags counts acknowledgement frames for one Bluetooth exchange. -1 means
        /// the first request is still to be sent, and RevBluetoothData adds one per
        /// acknowledgement, so the sender loops and the parser both read the current step from the
        /// value.
        /// </summary>
        private int sendBluetoothRealTimeByteFlag = -1;
        /// <summary>
        /// Download steps: -1 sends the info request, 1 the follow-up, 3 the download request while
        /// the info block is expected, 5 the closing request, and 7 routes packets to
        /// SpBluetoothData; -2 means the device reported no data.
        /// </summary>
        private int sendBluetoothSelectInfoAndDownloadByteFlag = -1;
        private int sendBluetoothSettingByteFlag = -1;

        /// <summary>
        /// Number of packets to fetch: on USB, the total sample count divided by 15 and rounded up;
        /// on Bluetooth, one more to cover the closing packet.
        /// </summary>
        private int pkgNum;
        public double rate;
        public List<HIDInfoSet> devlist;
        private RealTimeForm realForm;
        private downProcessForm down_process;
        private Thread Thread_sendAndRev;
        private Thread thread_download;
        private Thread thread_device;
        public SerialPort sport;
        public ClassDevice classdev;
        /// <summary>
        /// Shared reassembly buffer for Bluetooth payloads. Each sender loop clears it when it
        /// starts, and RevBluetoothData and SpBluetoothData append to it and trim it.
        /// </summary>
        private List<byte> reListBluetoothBytes = new List<byte>();
        /// <summary>
        /// Collects device-init reply chunks that arrive neither as one expected reply nor as both
        /// together.
        /// </summary>
        private List<byte> reListDeviceInitBytes = new List<byte>();
        private Form_COMConnect fcomConn;
        private object lockBluedata = new object();
        /// <summary>
        /// Set after a short final data packet has been cut from the buffer, so that the next
        /// packet is checked against the closing pattern.
        /// </summary>
        private bool isLastPacket = false;




        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openOToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dataLoggerSetupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bluetoothToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editEToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewVToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.realDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpHToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpHToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutAToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip_top = new System.Windows.Forms.ToolStrip();
            this.toolStripButton_open = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_save = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_Connect = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_download = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_downloadSetting = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_programingpN = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_help = new System.Windows.Forms.ToolStripButton();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel_con_ico = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripLabel_status = new System.Windows.Forms.ToolStripLabel();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1.SuspendLayout();
            this.toolStrip_top.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.Color.Gray;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileFToolStripMenuItem,
            this.editEToolStripMenuItem,
            this.viewVToolStripMenuItem,
            this.helpHToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(964, 25);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileFToolStripMenuItem
            // 
            this.fileFToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openOToolStripMenuItem,
            this.dataLoggerSetupToolStripMenuItem,
            this.bluetoothToolStripMenuItem});
            this.fileFToolStripMenuItem.Name = "fileFToolStripMenuItem";
            this.fileFToolStripMenuItem.Size = new System.Drawing.Size(53, 21);
            this.fileFToolStripMenuItem.Text = "File(&F)";
            // 
            // openOToolStripMenuItem
            // 
            this.openOToolStripMenuItem.Name = "openOToolStripMenuItem";
            this.openOToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.openOToolStripMenuItem.Text = "Open(&O)";
            this.openOToolStripMenuItem.Click += new System.EventHandler(this.openOToolStripMenuItem_Click);
            // 
            // dataLoggerSetupToolStripMenuItem
            // 
            this.dataLoggerSetupToolStripMenuItem.Name = "dataLoggerSetupToolStripMenuItem";
            this.dataLoggerSetupToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.dataLoggerSetupToolStripMenuItem.Text = "DataLogger Setup(&S)";
            this.dataLoggerSetupToolStripMenuItem.Click += new System.EventHandler(this.dataLoggerSetupToolStripMenuItem_Click);
            // 
            // bluetoothToolStripMenuItem
            // 
            this.bluetoothToolStripMenuItem.Name = "bluetoothToolStripMenuItem";
            this.bluetoothToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.bluetoothToolStripMenuItem.Text = "Bluetooth";
            this.bluetoothToolStripMenuItem.Click += new System.EventHandler(this.bluetoothToolStripMenuItem_Click);
            // 
            // editEToolStripMenuItem
            // 
            this.editEToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameToolStripMenuItem});
            this.editEToolStripMenuItem.Name = "editEToolStripMenuItem";
            this.editEToolStripMenuItem.Size = new System.Drawing.Size(57, 21);
            this.editEToolStripMenuItem.Text = "Edit(&E)";
            this.editEToolStripMenuItem.Visible = false;
            this.editEToolStripMenuItem.Click += new System.EventHandler(this.editEToolStripMenuItem_Click);
            // 
            // renameToolStripMenuItem
            // 
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            this.renameToolStripMenuItem.Size = new System.Drawing.Size(123, 22);
            this.renameToolStripMenuItem.Text = "Rename";
            // 
            // viewVToolStripMenuItem
            // 
            this.viewVToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.realDataToolStripMenuItem});
            this.viewVToolStripMenuItem.Name = "viewVToolStripMenuItem";
            this.viewVToolStripMenuItem.Size = new System.Drawing.Size(63, 21);
            this.viewVToolStripMenuItem.Text = "View(&V)";
            this.viewVToolStripMenuItem.Visible = false;
            // 
            // realDataToolStripMenuItem
            // 
            this.realDataToolStripMenuItem.Name = "realDataToolStripMenuItem";
            this.realDataToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.realDataToolStripMenuItem.Text = "Real Data";
            this.realDataToolStripMenuItem.Click += new System.EventHandler(this.realDataToolStripMenuItem_Click);
            // 
            // helpHToolStripMenuItem
            // 
            this.helpHToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpHToolStripMenuItem1,
            this.aboutAToolStripMenuItem});
            this.helpHToolStripMenuItem.Name = "helpHToolStripMenuItem";
            this.helpHToolStripMenuItem.Size = new System.Drawing.Size(64, 21);
            this.helpHToolStripMenuItem.Text = "Help(&H)";
            // 
            // helpHToolStripMenuItem1
            // 
            this.helpHToolStripMenuItem1.Name = "helpHToolStripMenuItem1";
            this.helpHToolStripMenuItem1.Size = new System.Drawing.Size(127, 22);
            this.helpHToolStripMenuItem1.Text = "Help(&H)";
            this.helpHToolStripMenuItem1.Click += new System.EventHandler(this.helpHToolStripMenuItem1_Click);
            // 
            // aboutAToolStripMenuItem
            // 
            this.aboutAToolStripMenuItem.Name = "aboutAToolStripMenuItem";
            this.aboutAToolStripMenuItem.Size = new System.Drawing.Size(127, 22);
            this.aboutAToolStripMenuItem.Text = "About(&A)";
            this.aboutAToolStripMenuItem.Click += new System.EventHandler(this.aboutAToolStripMenuItem_Click);
            // 
            // toolStrip_top
            // 
            this.toolStrip_top.BackColor = System.Drawing.Color.DimGray;
            this.toolStrip_top.ImageScalingSize = new System.Drawing.Size(38, 38);
            this.toolStrip_top.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton_open,
            this.toolStripSeparator7,
            this.toolStripButton_save,
            this.toolStripSeparator1,
            this.toolStripButton_Connect,
            this.toolStripSeparator6,
            this.toolStripButton_download,
            this.toolStripSeparator4,
            this.toolStripButton_downloadSetting,
            this.toolStripSeparator5,
            this.toolStripButton_programingpN,
            this.toolStripButton_help});
            this.toolStrip_top.Location = new System.Drawing.Point(0, 25);
            this.toolStrip_top.Name = "toolStrip_top";
            this.toolStrip_top.Size = new System.Drawing.Size(964, 45);
            this.toolStrip_top.TabIndex = 2;
            this.toolStrip_top.Text = "toolStrip1";
            this.toolStrip_top.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip_top_ItemClicked);
            // 
            // toolStripButton_open
            // 
            this.toolStripButton_open.AutoSize = false;
            this.toolStripButton_open.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_open.Image = global::DT_171H.Properties.Resources.Kombine_toolbar_024;
            this.toolStripButton_open.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_open.Name = "toolStripButton_open";
            this.toolStripButton_open.Size = new System.Drawing.Size(38, 32);
            this.toolStripButton_open.Text = "Open";
            this.toolStripButton_open.Click += new System.EventHandler(this.toolStripButton_openOrSave_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 45);
            // 
            // toolStripButton_save
            // 
            this.toolStripButton_save.AutoSize = false;
            this.toolStripButton_save.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_save.Image = global::DT_171H.Properties.Resources.Kombine_toolbar_041;
            this.toolStripButton_save.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_save.Name = "toolStripButton_save";
            this.toolStripButton_save.Size = new System.Drawing.Size(38, 32);
            this.toolStripButton_save.Text = "Save";
            this.toolStripButton_save.Click += new System.EventHandler(this.toolStripButton_openOrSave_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 45);
            // 
            // toolStripButton_Connect
            // 
            this.toolStripButton_Connect.AutoSize = false;
            this.toolStripButton_Connect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_Connect.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Bold);
            this.toolStripButton_Connect.Image = global::DT_171H.Properties.Resources.Kombine_toolbar_027;
            this.toolStripButton_Connect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_Connect.Name = "toolStripButton_Connect";
            this.toolStripButton_Connect.Size = new System.Drawing.Size(38, 32);
            this.toolStripButton_Connect.Text = "Real-time";
            this.toolStripButton_Connect.Click += new System.EventHandler(this.toolStripButton_Connect_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 45);
            // 
            // toolStripButton_download
            // 
            this.toolStripButton_download.AutoSize = false;
            this.toolStripButton_download.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_download.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Bold);
            this.toolStripButton_download.Image = global::DT_171H.Properties.Resources.Kombine_toolbar_020;
            this.toolStripButton_download.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_download.Name = "toolStripButton_download";
            this.toolStripButton_download.Size = new System.Drawing.Size(38, 32);
            this.toolStripButton_download.Text = "Download";
            this.toolStripButton_download.Click += new System.EventHandler(this.toolStripButton_download_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 45);
            // 
            // toolStripButton_downloadSetting
            // 
            this.toolStripButton_downloadSetting.AutoSize = false;
            this.toolStripButton_downloadSetting.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_downloadSetting.Image = global::DT_171H.Properties.Resources.Kombine_toolbar_015;
            this.toolStripButton_downloadSetting.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_downloadSetting.Name = "toolStripButton_downloadSetting";
            this.toolStripButton_downloadSetting.Size = new System.Drawing.Size(38, 32);
            this.toolStripButton_downloadSetting.Text = "DataLogger Setup";
            this.toolStripButton_downloadSetting.Click += new System.EventHandler(this.dataLoggerSetupToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 45);
            // 
            // toolStripButton_programingpN
            // 
            this.toolStripButton_programingpN.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_programingpN.Image = global::DT_171H.Properties.Resources.wacom;
            this.toolStripButton_programingpN.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_programingpN.Name = "toolStripButton_programingpN";
            this.toolStripButton_programingpN.Size = new System.Drawing.Size(42, 42);
            this.toolStripButton_programingpN.Text = "Programming Part Number";
            this.toolStripButton_programingpN.Visible = false;
            this.toolStripButton_programingpN.Click += new System.EventHandler(this.programmingPartNumberToolStripMenuItem_Click);
            // 
            // toolStripButton_help
            // 
            this.toolStripButton_help.AutoSize = false;
            this.toolStripButton_help.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_help.Image = global::DT_171H.Properties.Resources.db_status;
            this.toolStripButton_help.ImageTransparentColor = System.Drawing.SystemColors.Desktop;
            this.toolStripButton_help.Name = "toolStripButton_help";
            this.toolStripButton_help.Size = new System.Drawing.Size(38, 32);
            this.toolStripButton_help.Text = "Help";
            this.toolStripButton_help.Click += new System.EventHandler(this.toolStripButton_help_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel_con_ico,
            this.toolStripLabel_status,
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 567);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(964, 30);
            this.statusStrip1.TabIndex = 4;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel_con_ico
            // 
            this.toolStripStatusLabel_con_ico.AutoSize = false;
            this.toolStripStatusLabel_con_ico.AutoToolTip = true;
            this.toolStripStatusLabel_con_ico.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.toolStripStatusLabel_con_ico.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripStatusLabel_con_ico.Image = global::DT_171H.Properties.Resources.usb;
            this.toolStripStatusLabel_con_ico.Name = "toolStripStatusLabel_con_ico";
            this.toolStripStatusLabel_con_ico.Size = new System.Drawing.Size(30, 25);
            this.toolStripStatusLabel_con_ico.Text = "11111111";
            this.toolStripStatusLabel_con_ico.ToolTipText = "Connect Mode:Bluetooth";
            // 
            // toolStripLabel_status
            // 
            this.toolStripLabel_status.BackColor = System.Drawing.Color.White;
            this.toolStripLabel_status.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.toolStripLabel_status.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Bold);
            this.toolStripLabel_status.Name = "toolStripLabel_status";
            this.toolStripLabel_status.Size = new System.Drawing.Size(105, 28);
            this.toolStripLabel_status.Text = "Disconnected";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.BackgroundImage = global::DT_171H.Properties.Resources.lpt_plug;
            this.toolStripStatusLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 25);
            this.toolStripStatusLabel1.Text = "toolStripStatusLabel1";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(964, 597);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip_top);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BRAREREL R6020";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip_top.ResumeLayout(false);
            this.toolStrip_top.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region 构造函数
        /// <summary>
        /// Creates and shows the RealTimeForm child inside this MDI container before any device
        /// work; USB HID is the starting transport.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            realForm = new RealTimeForm();
            realForm.MdiParent = this;
            realForm.Show();
            Connect_Mode = CONNECTTYPE.CON_USB_HID;


        }
        #endregion

        #region 关闭HID通道
        /// <summary>
        /// Calls HidD_FreePreparsedData and CloseHandle on handle.MyHandle, then nulls the caller's
        /// variable through ref. Any exception is swallowed, which leaves the reference as it was.
        /// </summary>
        private void closeUsbHidHandle(ref HIDInfoSet handle)
        {
            try
            {
                IntPtr spd = handle.MyHandle;
                NativeMethods.HidD_FreePreparsedData(ref spd);
                NativeMethods.CloseHandle(handle.MyHandle);
                handle = null;
            }
            catch
            { }
        }
        #endregion

        #region 线程，定时监测HID设备是否连接
        /// <summary>
        /// Blinks the status label forever on a background thread: 300 ms in the bright colour,
        /// then 500 ms in the dark one, which gives an 800 ms cycle, or 1.25 blinks per second. Red
        /// means no HID link and not in Bluetooth mode; green means either of those holds.
        /// </summary>
        private void toolStatusConnectStatus()
        {
            while (true)
            {
                Color color1 = Color.Red;
                Color color2 = Color.DarkRed;
                lock (lockHidConnect)
                {
                    // In Bluetooth mode the HID flag is not consulted, so the label blinks green.
                    if (!HidDev.hidConnect && Connect_Mode != CONNECTTYPE.CON_BLUETOOTH)
                    {
                        color1 = Color.Red;
                        color2 = Color.DarkRed;
                    }
                    else
                    {
                        color1 = Color.Green;
                        color2 = Color.DarkGreen;
                    }
                }

                // Text is only overwritten on disconnect; while connected the label keeps the name
                // written by the model probe, or "Bluetooth Connected".
                if (color1 == Color.Red || color1 == Color.DarkRed)
                {
                    // On the UI thread: a new text lays out the toolbar, which must not run beside
                    // the window's own layout at start.
                    MethodInvoker text = delegate { toolStripLabel_status.Text = "Not Connected"; };
                    if (toolStrip_top.InvokeRequired) toolStrip_top.Invoke(text); else text();
                }

                if (toolStrip_top.InvokeRequired)
                {
                    toolStrip_top.Invoke((MethodInvoker)delegate
                    {
                        toolStripLabel_status.ForeColor = color1;
                        toolStrip_top.Refresh();
                    });
                }
                else
                {
                    toolStripLabel_status.ForeColor = color1;
                    toolStrip_top.Refresh();
                }

                Thread.Sleep(300);

                if (toolStrip_top.InvokeRequired)
                {
                    toolStrip_top.Invoke((MethodInvoker)delegate
                    {
                        toolStripLabel_status.ForeColor = color2;
                        toolStrip_top.Refresh();
                    });
                }
                else
                {
                    toolStripLabel_status.ForeColor = color2;
                    toolStrip_top.Refresh();
                }

                Thread.Sleep(500);

            }
        }
        #endregion

        #region 发送采集指令并接收后
        /// <summary>
        /// USB live-reading loop: requests one report per cycle and hands it to realForm. It stops
        /// in settings mode, when there is no device, on an all-zero reply, or when the grid
        /// reaches realtime_Max rows.
        /// </summary>
        private void threadSendAndRevData()
        {
            // The first request is delayed 1.5 s after the thread starts.
            Thread.Sleep(1500);
            int i = 0;
            // Read once per thread, so a change to realtime_Max takes effect only on the next
            // start.
            int maxval = Properties.Settings.Default.realtime_Max;

            while (true)
            {
                // Returning ends the thread; restarting live reading creates a new one.
                if (active_this_status == ACTIVE_STATUS.ACTIVE_SETTING) return;

                if (hiddev == null)
                {
                    HidDev.hidConnect = false;
                    return;
                }

                // Compares with ==, so with realtime_Max at 100 the loop stops right after the
                // 100th row is added.
                if (realForm.dataGridView1.Rows.Count == maxval)
                {
                    return;
                }

                realForm.isFileSave = false;

                // Command {1, 6} asks for a live reading; the 64-byte reply is read synchronously
                // on this thread.
                byte[] output = new byte[2];
                output[0] = 1;
                output[1] = 6;

                HIDDeviceManager.send(hiddev.MyHandle, output);
                byte[] rbyte = new byte[64];
                HIDDeviceManager.Read(hiddev.MyHandle, ref rbyte);

                if (rbyte.Length > 60)
                {
                    // All-zero bytes 0, 1, 3 and 4 are taken to mean no device is answering; byte
                    // 2 is not tested.
                    if (rbyte[0] == 0 && rbyte[1] == 0 && rbyte[3] == 0 && rbyte[4] == 0)
                    {
                        HidDev.hidConnect = false;
                        toolStripLabel_status.Text = "Not Connected";
                        return;
                    }
                }

                // The wait falls between the read and the hand-off, so each reading reaches the
                // grid realTimes seconds after it was taken. With a rate of 5 that is roughly one
                // row every 5 s, plus transfer time.
                Thread.Sleep(realTimes * 1000);

                // Invoke, not BeginInvoke: the row must be in the grid before the next pass compares
                // its count with realtime_Max.
                if (realForm.InvokeRequired)
                {
                    realForm.Invoke((MethodInvoker)delegate
                    {
                        realForm.readingBytes = rbyte;

                    });
                }
                else
                {
                    realForm.readingHex = AppString.showHex(rbyte) + "             " + NativeMethods.GetLastError();
                    realForm.readingBytes = rbyte;
                }
            }
        }
        #endregion

        /// <summary>
        /// 取消下载操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void down_process_Cancel_Process_Event(object sender, EventArgs e)
        {
            try
            {
                if (thread_download != null)
                    thread_download.Abort();
                thread_download = null;
                // Ends the Bluetooth download sender, and RevBluetoothData parses no more packets.
                bluetoothIsWhile = false;
            }
            catch
            { }

        }

        #region 根据针数查询数据并开启线程处理剩余数据
        /// <summary>
        /// USB download worker: requests packets 1 to pkgNum one at a time and parses each before
        /// asking for the next. With no device it returns at once and closes the progress window.
        /// </summary>
        private void getData()
        {
            if (hiddev == null)
            {
                closedown_process();
                return;
            }

            // Marks the rows that follow as a fresh download and the data as unsaved.
            realForm.isfirstDownload = true;
            realForm.isFileSave = false;

            for (int i = 0; i < pkgNum; i++)
            {
                byte[] output;

                PacketNumber = i + 1;
                isDownloadEnd = false;

                // Packet numbers sent to the device are 1-based, so i + 1 runs from 1 to pkgNum.
                output = dt171protocal.getDownloadPacketRequest(i + 1);
                HIDDeviceManager.send(hiddev.MyHandle, output);
                byte[] rbyte = new byte[64];
                HIDDeviceManager.Read(hiddev.MyHandle, ref rbyte);

                // A reply starting 3F 03 00 00 A1 stops the loop before the remaining packets are
                // requested, and closes the progress window.
                if (rbyte[0] == 0x3f && rbyte[1] == 0x03 && rbyte[2] == 0x00 && rbyte[3] == 0x00 && rbyte[4] == 0xa1)
                {
                    closedown_process();
                    return;
                }
                //自定义线程处理数据
                Thread thread_addrbyte = new Thread(new ParameterizedThreadStart(addrByte));
                thread_addrbyte.IsBackground = true;

                thread_addrbyte.Start(rbyte);
                // Join makes the parse synchronous, so start_time and number advance in packet
                // order before the next request goes out.
                thread_addrbyte.Join();
            }
        }

        //将读到的数据开启一个线程处理
        private void addrByte(object rbyte)
        {
            // Thread entry point: unboxes the report passed to Thread.Start.
            dataAnalysis((byte[])rbyte);
        }

        //解析字节数据
        private void dataAnalysis(byte[] rbyte)
        {
            byte[] data = new byte[64];
            // Sample data begins at byte 4 of the report; the 60 bytes from there are copied to
            // the front of a 64-byte buffer.
            Array.Copy(rbyte, 4, data, 0, 0x3C);

            // Byte 1 of the report gives its length, and the loop reads (byte1 - 4) bytes as
            // 4-byte samples. With byte 1 = 0x3F, i runs 0 to 56 for 15 samples; with 0x0E, i
            // takes 0, 4 and 8 for 3 samples; with 3 the bound is negative and no rows are made.
            for (int i = 0; i < (rbyte[1] - 1 - 0x03) && i + 3 < data.Length; i += 4)
            {
                // Each sample is temperature then humidity, each built from two bytes by
                // getLowHighBitData and then truncated to short.
                float temp = dt171protocal.getLowHighBitData(data[i], data[i + 1]);
                float hum = dt171protocal.getLowHighBitData(data[i + 2], data[i + 3]);

                short temp_s = (short)temp;
                short hum_s = (short)hum;

                float[] datatemphum = { temp_s, hum_s };

                sendDataTowindow(datatemphum);
                // Each sample is one interval later than the one before: with an interval of 60
                // and a start of 10:00:00, the third sample is stamped 10:02:00.
                start_time = start_time.AddSeconds(interval);
            }

            //处理下载数据后界面的显示
            Thread thread_processUI = new Thread(new ParameterizedThreadStart(showUIProcess));
            thread_processUI.IsBackground = true;
            thread_processUI.Start(rbyte);
            // Progress advances only after every sample in the packet has been sent to the grid.
            thread_processUI.Join();
        }

        //处理下载数据后界面的显示
        private void showUIProcess(object robjbyte)
        {
            // One progress step per packet; the window closes after the last one. When marshalled,
            // progressValue is incremented inside the delegate on the UI thread.
            try
            {
                //改变进度条的进度
                if (down_process.InvokeRequired)
                {
                    down_process.BeginInvoke((MethodInvoker)delegate
                    {
                        down_process.processValue = progressValue++;
                    });
                }
                else
                {
                    down_process.processValue = progressValue++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            // On Bluetooth, pkgNum includes the closing packet, so the window closes after that
            // packet is parsed.
            if (PacketNumber == pkgNum)
            {
                closedown_process();
            }

        }

        /// <summary>
        /// 关闭下载界面
        /// </summary>
        private void closedown_process()
        {
            // The window is closed only when its handle exists; the graph is refreshed in both
            // cases.
            if (down_process.IsHandleCreated)
                //关闭下载进度窗口
                if (down_process.InvokeRequired)
                {
                    down_process.BeginInvoke((MethodInvoker)delegate
                    {
                        down_process.Close();
                    });
                }
                else
                {
                    down_process.Close();
                }


            realForm.UpdateGraphUI2();
        }
        #endregion

        #region 数据发送到窗体中显示
        private void sendDataTowindow(float[] datatemphum)
        {
            //显示温湿度
            float humvalue = datatemphum[1];
            // Values arrive in hundredths: a raw temperature of 2534 becomes 25.34 °C, and a
            // humidity of 4510 becomes 45.1 %RH after the division below.
            float tempvalue = datatemphum[0] / 100f;
            int type = Properties.Settings.Default.temp_sort;
            float sendtemp = 0.0f;
            // temp_sort 0 selects Fahrenheit, matching the Temp(F) CSV header: 25.34 °C becomes
            // 77.612 and is shown as 77.6.
            if (type == 0)
            {
                sendtemp = tempvalue * 1.8f + 32;
            }
            else
            {
                sendtemp = tempvalue;
            }

            if (realForm.dataGridView2.InvokeRequired)
            {
                realForm.dataGridView2.Invoke((MethodInvoker)delegate
                {
                    // Row number, temperature, humidity and time as strings. number is
                    // pre-incremented, so the first row after the reset to 0 is numbered 1.
                    realForm.downData = new string[] { (++number).ToString(),
                        sendtemp.ToString("f1"),
                        (humvalue / 100f).ToString("f1"),
                        start_time.ToString("MM/dd/yyyy HH:mm:ss") };

                });
            }
            else
            {
                realForm.downData = new string[] { (++number).ToString(),
                    sendtemp.ToString("f1"),
                    (humvalue / 100f).ToString("f1"),
                    start_time.ToString("MM/dd/yyyy HH:mm:ss") };
            }
        }
        #endregion

        /// <summary>
        /// Finds the HID logger, starts the status blinker, then probes the model and reads the
        /// name. Without a device it returns before the StartPath check.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            myhid = new HidDev();
            myhid.LoadHIDDev();
            // getHIDforID looks up the device by the IDs 0x0301 and 0x2047 and returns null when
            // it is absent.
            hiddev = myhid.getHIDforID(0x0301, 0x2047);

            // Started before the device check, so the status colour updates even when no device is
            // present.
            Thread thread_connstatus = new Thread(new ThreadStart(toolStatusConnectStatus));
            thread_connstatus.IsBackground = true;
            thread_connstatus.Start();

            if (hiddev == null)
                return;
            byte[] output;
            //检查设备的型号
            output = new byte[2];
            // Command {1, 0x30} requests the model identification.
            output[0] = 1;
            output[1] = 0x30;

            HIDDeviceManager.send(hiddev.MyHandle, output);
            byte[] rbyte = new byte[64];

            HIDDeviceManager.Read(hiddev.MyHandle, ref rbyte);

            if (rbyte.Length > 60)
            {
                // Same all-zero test as the live loop: bytes 0, 1, 3 and 4 zero mark the link as
                // down.
                if (rbyte[0] == 0 && rbyte[1] == 0 && rbyte[3] == 0 && rbyte[4] == 0)
                {
                    HidDev.hidConnect = false;
                    toolStripLabel_status.Text = "Not Connected";
                }
                else
                {
                    // Bytes 6 to 9 must match one of two four-byte signatures that differ only in
                    // byte 9; any other reply marks the HID link as down.
                    if ((rbyte[6] == 0x31 && rbyte[7] == 0x37 && rbyte[8] == 0x31 && rbyte[9] == 0x43) ||
                        (rbyte[6] == 0x31 && rbyte[7] == 0x37 && rbyte[8] == 0x31 && rbyte[9] == 0x46))
                    {
                        string statusText;
                        // 0x43 in byte 9 selects R6020 and the other signature selects 171F. Both
                        // branches then call getDeviceName twice, sending two name requests.
                        if (rbyte[9] == 0x43)
                        {
                            deviceType = "R6020";
                            statusText = "Connect Success：" + getDeviceName();
                            deviceName = getDeviceName();
                            realForm.deviceName = deviceName;

                        }
                        else
                        {
                            deviceType = "171F";
                            statusText = "Connect Success：" + getDeviceName();
                            deviceName = getDeviceName();
                            realForm.deviceName = deviceName;

                        }

                        toolStripLabel_status.Text = statusText;


                    }
                    else
                    {
                        HidDev.hidConnect = false;
                        toolStripLabel_status.Text = "Not Connected";
                    }
                }
            }


            if (StartPath != "")
            {
                realForm.StartRunOpenFile(StartPath);
                return;

            }
        }

        /// <summary>
        /// Starts a download after confirmation. It stops live reading and the worker threads, then
        /// either runs the Bluetooth exchange, or queries the USB device for sample count, interval
        /// and start time before starting getData. ShowDialog blocks here until the progress window
        /// closes.
        /// </summary>
        private void toolStripButton_download_Click(object sender, EventArgs e)
        {
            // A Bluetooth link needs no HID device.
            if (hiddev == null && Connect_Mode != CONNECTTYPE.CON_BLUETOOTH)
                return;

            if (MessageBox.Show("Download  will stop  recording the data in device,continue?", "Download data", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
            {
                return;
            }

            // Calling the Connect handler while the button is checked takes its stop path.
            if (toolStripButton_Connect.Checked)
            {
                toolStripButton_Connect_Click(toolStripButton_Connect, null);
            }

            toolStripButton_Connect.Checked = false;

            // Stops any earlier download, live reading and device thread before a new run starts
            // sharing the same fields.
            AbortDownloadThread();//停止这个线程
            AbortSendAndRevThread();
            AbortDeviceThread();

            isDownMode = true;

            if (Connect_Mode == CONNECTTYPE.CON_BLUETOOTH)
            {
                // Must be set before the sender starts, or SendSelectInfoAndDownDataBytes exits on
                // its first check.
                bluetoothIsWhile = true;

                //换成ble下载方式
                Thread thread_sendinfobyte = new Thread(new ThreadStart(SendSelectInfoAndDownDataBytes));
                thread_sendinfobyte.IsBackground = true;
                thread_sendinfobyte.Start();

                realForm.ItemSortIndex = 1;
                realForm.dataList_download.Clear();
                realForm.resetDownload();
                realForm.dataGridView2.Rows.Clear();

                down_process = new downProcessForm();
                down_process.Owner = this;
                down_process.Cancel_Process_Event += down_process_Cancel_Process_Event;
                // number still holds the previous run's count here; RevBluetoothData sets Maximum
                // again once the info block arrives.
                down_process.progressBar1.Maximum = (number / 30) + 1;

                number = 0;
                progressValue = 0;
                down_process.ShowDialog();

            }
            else
            {

                realForm.isDownload = true;
                realForm.ItemSortIndex = 1;
                realForm.dataList_download.Clear();
                realForm.resetDownload();
                realForm.dataGridView2.Rows.Clear();

                try
                {
                    //停止保存数据
                    byte[] output = { 1, 5 };

                    // Command {1, 5} stops on-device recording. A reply with 5 in byte 4 only
                    // writes a console line; the download continues either way.
                    HIDDeviceManager.send(hiddev.MyHandle, output);
                    byte[] rbyte = new byte[64];
                    HIDDeviceManager.Read(hiddev.MyHandle, ref rbyte);

                    if (rbyte[4] == 5)
                    {
                        Console.WriteLine("已经停止数据了");
                    }

                    //获得下载点数
                    output = new byte[2];
                    output[0] = 1;
                    output[1] = 4;

                    HIDDeviceManager.send(hiddev.MyHandle, output);
                    byte[] getbyte = new byte[64];
                    HIDDeviceManager.Read(hiddev.MyHandle, ref getbyte);
                    // Command {1, 4} returns the sample count, interval and start time in one
                    // report, which the dt171protocal helpers parse.
                    int total = dt171protocal.getPkgSum(getbyte);


                    // With fewer than one sample, no thread is started and no progress window is
                    // shown.
                    if (total < 1)
                    {
                        MessageBox.Show("Not Download data!", "TempRH");
                        return;
                    }

                    number = total;
                    Console.WriteLine("总数量是:{0}", total);
                    // 15 samples per packet, rounded up: 31 samples give 2 full packets plus 1
                    // partial, so pkgNum is 3.
                    pkgNum = total / 15;
                    if ((total % 15) > 0)
                        pkgNum++;

                    // The interval is copied to rate and realForm.rate so that later saves record
                    // the logger's sampling rate.
                    interval = dt171protocal.getSamplesInterval(getbyte);
                    rate = interval;
                    realForm.rate = interval;

                    realForm.deviceName = getDeviceName();

                    // First sample's timestamp; dataAnalysis advances it by interval per row.
                    start_time = dt171protocal.getSamplesDateTime(getbyte);
                }
                catch
                { }

                down_process = new downProcessForm();
                down_process.Owner = this;

                // Started before ShowDialog so the worker runs while the modal window is open;
                // closedown_process closes the window from the worker.
                thread_download = new Thread(new ThreadStart(getData));
                thread_download.IsBackground = true;
                thread_download.Start();

                down_process.Cancel_Process_Event += down_process_Cancel_Process_Event;
                // 31 samples give Maximum 31 / 15 + 1 = 3, one step per packet.
                down_process.progressBar1.Maximum = (number / 15) + 1;

                number = 0;
                progressValue = 0;
                down_process.ShowDialog();
            }


        }

        /// <summary>
        /// Stops the download worker with Thread.Abort; errors are swallowed and the field is
        /// cleared either way.
        /// </summary>
        private void AbortDownloadThread()
        {
            try
            {
                if (thread_download != null)
                {
                    thread_download.Abort();
                }
                thread_download = null;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same pattern as AbortDownloadThread, applied to thread_device.
        /// </summary>
        private void AbortDeviceThread()
        {
            try
            {
                if (thread_device != null)
                    thread_device.Abort();
                thread_device = null;
            }
            catch
            { }
        }

        /// <summary>
        /// Same pattern, applied to the USB live-reading thread.
        /// </summary>
        private void AbortSendAndRevThread()
        {
            try
            {
                if (Thread_sendAndRev != null)
                    Thread_sendAndRev.Abort();
                Thread_sendAndRev = null;
            }
            catch
            { }
        }

        /// <summary>
        /// Toggles live reading. While checked, it stops the current source. Otherwise it reads the
        /// sample rate and limit, creates the auto-save CSV, and starts either the USB loop or the
        /// Bluetooth sender.
        /// </summary>
        private void toolStripButton_Connect_Click(object sender, EventArgs e)
        {
            // Any click leaves download mode.
            isDownMode = false;

            if (toolStripButton_Connect.Checked)
            {
                // The USB thread is aborted even in Bluetooth mode; the Bluetooth sender ends on
                // its next pass once bluetoothIsWhile is cleared or the button is unchecked.
                AbortSendAndRevThread();

                if (Connect_Mode == CONNECTTYPE.CON_USB_HID)
                {
                    toolStripButton_Connect.Checked = false;
                    realForm.readingBytes = null;
                }
                else
                {
                    bluetoothIsWhile = false;
                    toolStripButton_Connect.Checked = false;
                }
            }
            else
            {
                try
                {
                    toolStripButton_Connect.Checked = true;
                    realTimes = Properties.Settings.Default.realtime_Samplerate;
                    rate = realTimes;
                    realForm.rate = realTimes;
                    realMaxValue = Properties.Settings.Default.realtime_Max;

                    realForm.isfirstRecord = true;

                    // A rate of 5 gives Sample_Rate_5_ followed by a 14-digit yyyyMMddHHmmss
                    // stamp.
                    realForm.autoSaveName = "Sample_Rate_" + realTimes + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    try
                    {
                        // RecordData under the executable folder is created on demand; any file
                        // error is swallowed and live reading still starts.
                        string path = Application.StartupPath + @"\RecordData\";

                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }

                        // The header's unit follows temp_sort, matching the conversion in
                        // sendDataTowindow; AppendAllText creates the file when it is missing.
                        int type = Properties.Settings.Default.temp_sort;
                        if (type == 0)
                        {
                            File.AppendAllText(path + realForm.autoSaveName + ".csv", "Number,Temp(F),Hum(%RH),Time\r\n");
                        }
                        else
                        {
                            File.AppendAllText(path + realForm.autoSaveName + ".csv", "Number,Temp(C),Hum(%RH),Time\r\n");
                        }
                    }
                    catch
                    {

                    }

                    realForm.clearChartAndList();

                    if (Connect_Mode == CONNECTTYPE.CON_BLUETOOTH)
                    {
                        bluetoothIsWhile = true;

                        Thread thread_sendbyte = new Thread(new ThreadStart(whileSendBluetoothBytes));
                        thread_sendbyte.IsBackground = true;
                        thread_sendbyte.Start();

                        // Bluetooth returns here, so ItemSortIndex and the download thread below
                        // are left as they were.
                        return;
                    }
                    else
                    {
                        // Clearing bluetoothIsWhile keeps RevBluetoothData from routing data
                        // frames while USB is in use.
                        AbortDeviceThread();
                        bluetoothIsWhile = false;

                        Thread_sendAndRev = new Thread(new ThreadStart(threadSendAndRevData));
                        Thread_sendAndRev.IsBackground = true;
                        Thread_sendAndRev.Start();
                    }

                    // In this file ItemSortIndex is 0 for USB live reading and 1 for downloads.
                    realForm.ItemSortIndex = 0;

                    if (thread_download != null)
                        thread_download.Abort();
                    thread_download = null;
                }
                catch (Exception)
                {

                }

            }


        }

        /// <summary>
        /// Opens the port-selection window without blocking; fcomConn is kept because
        /// enableBluetoothPortProcess and RevBluetoothData call back into it.
        /// </summary>
        private void bluetoothToolStripMenuItem_Click(object sender, EventArgs e)
        {
            fcomConn = new Form_COMConnect();
            fcomConn.Owner = this;
            fcomConn.Show();
        }

        private void realDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            realForm.Visible = true;
        }

        /// <summary>
        /// Sends {1, 0x01} to the first entry of devlist and shows the raw reply as hex, followed
        /// by the last Win32 error code.
        /// </summary>
        private void toolStripButton_showInfo_Click(object sender, EventArgs e)
        {
            byte[] output = new byte[2];
            output[0] = 1;
            output[1] = 0X01;

            HIDDeviceManager.send(devlist[0].MyHandle, output);
            byte[] rbyte = new byte[64];
            HIDDeviceManager.Read(devlist[0].MyHandle, ref rbyte);

            realForm.readingHex = AppString.showHex(rbyte) + "             " + NativeMethods.GetLastError();
            realForm.readingBytes = rbyte;

        }

        /// <summary>
        /// Stops live reading and any download, then shows the setup dialog modally with the
        /// current transport.
        /// </summary>
        private void dataLoggerSetupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toolStripButton_Connect.Checked = false;
            AbortSendAndRevThread();
            AbortDownloadThread();

            // Set for the dialog's lifetime; threadSendAndRevData and RevBluetoothData both check
            // it.
            active_this_status = ACTIVE_STATUS.ACTIVE_SETTING;

            downLoadSetting downSetting = new downLoadSetting();
            downSetting.Owner = this;
            downSetting.connectMode = Connect_Mode;
            downSetting.ShowDialog();

            active_this_status = ACTIVE_STATUS.ACTIVE_NONE;
        }

        /// <summary>
        /// Once the key dialog returns Yes and devlist has an entry, it only stops the worker
        /// threads.
        /// </summary>
        private void caliToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {

                Form_sec_key sk = new Form_sec_key(1);
                if (DialogResult.Yes != sk.ShowDialog())
                {
                    return;
                }

                if (devlist == null || devlist.Count < 1)
                {
                    System.Windows.Forms.MessageBox.Show("No Device Connected!");
                    return;
                }

                AbortSendAndRevThread();
                AbortDownloadThread();
                AbortDeviceThread();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void aboutAToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FormAbout about = new FormAbout();
            about.ShowDialog(this);
        }

        /// <summary>
        /// Opens part-number programming on devlist[0] after stopping all worker threads.
        /// </summary>
        private void programmingPartNumberToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AbortSendAndRevThread();
            AbortDownloadThread();
            AbortDeviceThread();

            Form_Programming fp = new Form_Programming(devlist[0].MyHandle);
            fp.Owner = this;
            fp.ShowDialog();
        }

        private void toolStripButton_print_Click(object sender, EventArgs e)
        {

        }

        private void toolStrip_top_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        private void uSBHIDToolStripMenuItem_Click(object sender, EventArgs e)
        {


        }

        //保存文件
        private void toolStripButton_openOrSave_Click(object sender, EventArgs e)
        {
            // Live reading and any download are stopped before realForm opens or saves.
            toolStripButton_Connect.Checked = false;
            AbortSendAndRevThread();
            AbortDownloadThread();

            ToolStripButton obj = sender as ToolStripButton;

            // Dispatches on the sender's Name: mode 1 saves and mode 0 opens, both with the
            // current device name and rate.
            if (obj.Name == toolStripButton_save.Name)
            {
                realForm.OpenOrSave(1, deviceName, rate);
            }
            else if (obj.Name == toolStripButton_open.Name)
            {
                realForm.OpenOrSave(0, deviceName, rate);
            }

        }

        /// <summary>
        /// 蓝牙相关
        /// </summary>

        #region 启动蓝牙
        public void enableBluetoothThread()
        {
            // Named and added to myBluetoothThread so that disableBluetooth can abort it; its
            // writes go through sport.
            Thread thread_enableBluetooth = new Thread(new ThreadStart(enableBluetoothPortProcess));
            thread_enableBluetooth.IsBackground = true;
            thread_enableBluetooth.Name = "enableBluetooth";
            myBluetoothThread.Add(thread_enableBluetooth);
            thread_enableBluetooth.Start();
        }
        #endregion

        #region 关闭蓝牙连接
        public void disEstablishBluetooth()
        {
            try
            {
                // Sends the adapter's disconnect frame; write errors are swallowed.
                sport.Write(new ClassBluetooth4()._discon_bluetooth_byte, 0, new ClassBluetooth4()._discon_bluetooth_byte.Length);

            }
            catch
            {

            }
        }
        #endregion

        #region 关闭定义的蓝牙线程
        /// <summary>
        /// Aborts each listed thread that has not stopped, closes the port, forgets the list,
        /// resets the setup counters and returns to USB HID mode.
        /// </summary>
        public void disableBluetooth()
        {
            foreach (var mythread in myBluetoothThread)
            {
                try
                {
                    if (mythread.ThreadState != ThreadState.Stopped) mythread.Abort();
                }
                catch
                {

                }
            }

            try
            {
                if (sport != null && sport.IsOpen) sport.Close();

            }
            catch
            {

            }

            myBluetoothThread.Clear();
            processFlag = 2;
            timeoutSec = 0;
            Connect_Mode = CONNECTTYPE.CON_USB_HID;

        }
        #endregion

        #region 蓝牙发送数据
        /// <summary>
        /// Write errors, including those from a closed port, are swallowed, so the sender loops
        /// simply try again on their next pass while the flag has not moved.
        /// </summary>
        public void BluetoothSendBytes(byte[] bytes_)
        {
            try
            {
                sport.Write(bytes_, 0, bytes_.Length);
            }
            catch
            {

            }
        }
        #endregion

        #region 蓝牙模式发送设置
        /// <summary>
        /// Bluetooth settings exchange: copies the caller's parameters into the settings frame and
        /// the follow-up frame, then resends the settings frame every second until acknowledgements
        /// move the flag.
        /// </summary>
        public void whileSendBluetoothSetting(object sendbyte)
        {
            byte[] bytes_ = (byte[])sendbyte;
            ClassBluetooth4 _cbluetooth = new ClassBluetooth4();
            reListBluetoothBytes.Clear();
            sendBluetoothSettingByteFlag = -1;

            // The input must hold at least 31 bytes: bytes 0-19 go to offset 8 of sendSettingBytes
            // and bytes 20-30 go to offset 8 of sendRealTimeBytes2.
            Array.Copy(bytes_, 0, _cbluetooth.sendSettingBytes, 8, 20);
            Array.Copy(bytes_, 20, _cbluetooth.sendRealTimeBytes2, 8, 11);

            bluetoothIsWhile = true;

            while (true)
            {
                try
                {
                    // Leaving Bluetooth mode ends the exchange and resets processFlag.
                    if (Connect_Mode != CONNECTTYPE.CON_BLUETOOTH)
                    {

                        processFlag = 2;
                        return;
                    }
                    Thread.Sleep(1000);
                    // At -1 the frame is resent every second; at 0 nothing is sent while the next
                    // acknowledgement is awaited; at 1 the follow-up goes out once and the loop
                    // ends after a further 3 s.
                    if (sendBluetoothSettingByteFlag == -1)
                    {
                        BluetoothSendBytes(_cbluetooth.sendSettingBytes);
                    }
                    if (sendBluetoothSettingByteFlag == 1)
                    {
                        BluetoothSendBytes(_cbluetooth.sendRealTimeBytes2);
                        Thread.Sleep(3000);
                        // Clearing it stops RevBluetoothData from counting further
                        // acknowledgements.
                        bluetoothIsWhile = false;
                        return;
                    }
                }
                catch { }
            }
        }
        #endregion

        #region 蓝牙模式读数据
        /// <summary>
        /// Bluetooth live loop: each second it sends the first live request while the flag is -1
        /// and the second request at 1. RevBluetoothData parses the reading at 3 and sets the flag
        /// back to -1, which starts the next cycle.
        /// </summary>
        private void whileSendBluetoothBytes()
        {
            ClassBluetooth4 _cbluetooth = new ClassBluetooth4();
            reListBluetoothBytes.Clear();
            sendBluetoothRealTimeByteFlag = -1;
            // A finished or cancelled download leaves its flag at 7, where every frame, the live
            // readings too, would be taken for download data.
            sendBluetoothSelectInfoAndDownloadByteFlag = -1;
            while (true)
            {
                try
                {
                    // Checked after the wait, so no request is sent once live reading is
                    // unchecked (stopped, or a download, setup, open or save begins).
                    Thread.Sleep(1000);
                    if (Connect_Mode != CONNECTTYPE.CON_BLUETOOTH || !bluetoothIsWhile || !toolStripButton_Connect.Checked)
                    {
                        processFlag = 2;
                        return;

                    }
                    if (sendBluetoothRealTimeByteFlag == -1)
                    {
                        BluetoothSendBytes(_cbluetooth.sendRealTimeBytes1);
                    }
                    if (sendBluetoothRealTimeByteFlag == 1)
                    {
                        BluetoothSendBytes(_cbluetooth.sendRealTimeBytes2);
                    }
                }
                catch { }
            }
        }
        #endregion

        #region 蓝牙模式选择下载
        /// <summary>
        /// Bluetooth download sender: each 800 ms pass checks the flag at four points and sends the
        /// request matching it. It ends after the closing request at 5, or when no data was
        /// reported (-2).
        /// </summary>
        private void SendSelectInfoAndDownDataBytes()
        {
            try
            {
                sendBluetoothSelectInfoAndDownloadByteFlag = -1;
                ClassBluetooth4 _cbluetooth = new ClassBluetooth4();
                reListBluetoothBytes.Clear();
                while (true)
                {
                    if (Connect_Mode != CONNECTTYPE.CON_BLUETOOTH || !bluetoothIsWhile)
                    {
                        processFlag = 2;
                        return;
                    }
                    Thread.Sleep(200);
                    // -1: info request, repeated on every pass until it is acknowledged.
                    if (sendBluetoothSelectInfoAndDownloadByteFlag == -1)
                    {
                        BluetoothSendBytes(_cbluetooth.sendSelectInfoBytes);
                    }

                    Thread.Sleep(200);
                    // 1: follow-up frame, sent once the info request has been acknowledged.
                    if (sendBluetoothSelectInfoAndDownloadByteFlag == 1)
                    {
                        BluetoothSendBytes(_cbluetooth.sendRealTimeBytes2);
                    }
                    Thread.Sleep(200);
                    // 3: download request, resent on each pass while RevBluetoothData waits for
                    // the 33-byte info block at this same step.
                    if (sendBluetoothSelectInfoAndDownloadByteFlag == 3)
                    {
                        BluetoothSendBytes(_cbluetooth.sendDownloadBytes);
                    }
                    Thread.Sleep(200);
                    // 5: closing frame. Later acknowledgements raise the flag further, and at 7
                    // RevBluetoothData hands frames to SpBluetoothData.
                    if (sendBluetoothSelectInfoAndDownloadByteFlag == 5)
                    {
                        //发送关闭采集指令
                        BluetoothSendBytes(_cbluetooth.sendRealTimeBytes2);

                        break;
                    }
                    // -2 is set when the info block reports no samples; the progress window is
                    // closed from here.
                    if (sendBluetoothSelectInfoAndDownloadByteFlag == -2)
                    {
                        closedown_process();
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region 蓝牙接口
        /// <summary>
        /// Bluetooth adapter setup state machine. Every 500 ms it checks the reply state set by
        /// RevBluetoothData, advances to the next step and sends that step's command once, then
        /// waits in the default branch until the next reply is recognised.
        /// </summary>
        public void enableBluetoothPortProcess()
        {
            try
            {
                ClassBluetooth4 _cbluetooth4 = new ClassBluetooth4();

                bool isProcessEnd = false;

                timeoutSec = 0;

                bluetoothDeviceStatus = BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_DeviceInit;

                bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_Start;

                while (true)
                {
                    Thread.Sleep(500);
                    //检查接收标志看是否完成收数据0b 04 00
                    switch (bluetoothRevStatus)
                    {

                        // First half of the init reply: keep waiting for the second half.
                        case BLUETOOTH_REV_STATUS.REV_DeviceInit1:
                            continue;
                        // Each completed reply moves one step along init, minimum interval,
                        // maximum interval, latency, timeout and discovery. The reply state is
                        // then cleared so that the command below is sent only once.
                        case BLUETOOTH_REV_STATUS.REV_DeviceInit2:
                            bluetoothDeviceStatus = BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_GetParam1;
                            bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_None;
                            break;
                        case BLUETOOTH_REV_STATUS.REV_GetParam1:
                            bluetoothDeviceStatus = BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_GetParam2;
                            bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_None;
                            break;
                        case BLUETOOTH_REV_STATUS.REV_GetParam2:
                            bluetoothDeviceStatus = BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_GetParam3;
                            bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_None;
                            break;
                        case BLUETOOTH_REV_STATUS.REV_GetParam3:
                            bluetoothDeviceStatus = BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_GetParam4;
                            bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_None;
                            break;
                        case BLUETOOTH_REV_STATUS.REV_GetParam4:
                            bluetoothDeviceStatus = BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_DeviceDiscoveryRequest;
                            bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_None;
                            break;
                        // Discovery is in progress: wait without sending.
                        case BLUETOOTH_REV_STATUS.REV_DeviceDiscoveryRequest1:
                            continue;
                        case BLUETOOTH_REV_STATUS.REV_DeviceDiscoveryRequest2:
                            bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_None;
                            bluetoothDeviceStatus = BLUETOOTH_CONNECT_STATUS.PROCESS_Succeed;
                            break;
                        // A timeout moves to PROCESS_GAP_None, which counts toward the limit of 15
                        // below.
                        case BLUETOOTH_REV_STATUS.REV_DeviceDiscoveryRequest_Timeout:
                            bluetoothDeviceStatus = BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_None;
                            bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_None;
                            break;
                        case BLUETOOTH_REV_STATUS.REV_Start:
                            bluetoothDeviceStatus = BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_DeviceInit;
                            bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_None;
                            break;
                        // For REV_None and any other state nothing new has arrived, so the loop
                        // waits another second and sends nothing.
                        default:
                            Thread.Sleep(1000);
                            continue;
                    }
                    switch (bluetoothDeviceStatus)
                    {
                        case BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_DeviceInit://01 00 fe
                            // The init command is kept as a space-separated hex string and
                            // converted to bytes here; the other commands are already byte arrays.
                            string[] deviceInitHex = _cbluetooth4._device_init_string.Split(" ".ToCharArray());
                            byte[] deviceInitBytes = dt171protocal.stringArrayTobyteArray(deviceInitHex);
                            sport.Write(deviceInitBytes, 0, deviceInitBytes.Length);
                            processFlag++;
                            break;
                        case BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_GetParam1:
                            sport.Write(_cbluetooth4._get_interval_min_byte, 0, _cbluetooth4._get_interval_min_byte.Length);
                            processFlag++;
                            break;
                        case BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_GetParam2:
                            sport.Write(_cbluetooth4._get_interval_max_byte, 0, _cbluetooth4._get_interval_max_byte.Length);
                            processFlag++;
                            break;
                        case BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_GetParam3:
                            sport.Write(_cbluetooth4._get_latency_byte, 0, _cbluetooth4._get_latency_byte.Length);
                            processFlag++;
                            break;
                        case BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_GetParam4:
                            sport.Write(_cbluetooth4._get_timeout_byte, 0, _cbluetooth4._get_timeout_byte.Length);
                            processFlag++;
                            break;
                        case BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_DeviceDiscoveryRequest:
                            sport.Write(_cbluetooth4._discovery_byte, 0, _cbluetooth4._discovery_byte.Length);
                            processFlag++;
                            break;
                        case BLUETOOTH_CONNECT_STATUS.PROCESS_Succeed:
                            isProcessEnd = true;

                            break;
                        // Each pass through this step adds one to timeoutSec and waits 1 s.
                        case BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_None:
                            timeoutSec++;
                            Thread.Sleep(1000);
                            // timeoutSec first exceeds 15 at 16; the port is then closed, the
                            // selection window is told, and setup ends.
                            if (timeoutSec > 15)
                            {
                                MessageBox.Show("Not a bluetooth com port or connect timeout!");
                                fcomConn.notBluetoothPort();
                                sport.Close();
                                isProcessEnd = true;

                            }

                            break;
                        default:
                            Thread.Sleep(100);
                            continue;

                    }


                    // isProcessEnd, set on success or timeout, ends the thread.
                    Thread.Sleep(10);

                    if (isProcessEnd)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Asks the adapter to link to the discovered device at index, using a 13-byte frame: the
        /// first 7 bytes of the connect template followed by the 6-byte address. The status is set
        /// before the write so that replies are read by the establish branch.
        /// </summary>
        public void establishBluetooth(int index)
        {
            try
            {
                bluetoothDeviceStatus = BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_EstablishLinkRequest;
                processFlag = -2;
                selectBlueIndex = index;
                byte[] cbytes = new byte[6 + 1 + 6];

                Array.Copy(new ClassBluetooth4()._con_bluetooth_byte, cbytes, 6 + 1);//mac地址
                // index must be a valid position in blueAddrList; an out-of-range index throws,
                // the exception is swallowed, and nothing is sent.
                Array.Copy(blueAddrList[index], 0, cbytes, 6 + 1, 6);//mac地址

                sport.Write(cbytes, 0, cbytes.Length);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Next link step after the parameter update. The status switches before the write so that
        /// the acknowledgements are matched in the GATT branch.
        /// </summary>
        public void enableBluetoothNotification()
        {
            try
            {
                bluetoothDeviceStatus = BLUETOOTH_CONNECT_STATUS.PROCESS_GATT_WriteCharValue;
                processFlag = -2;
                byte[] bytes = new ClassBluetooth4()._con_bluetooth_send_byte;
                sport.Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {

            }

        }

        //接收蓝牙数据
        public void sport_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on the serial port's event thread and reads whatever bytes are buffered in one
            // chunk, so a chunk may hold part of a frame or several frames.
            try
            { 
                byte[] bytes = new byte[sport.BytesToRead];
                sport.Read(bytes, 0, bytes.Length);
                RevBluetoothData(bytes);

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Routes each chunk by bluetoothDeviceStatus. Setup replies set bluetoothRevStatus for
        /// enableBluetoothPortProcess. Once a device is selected, frames outside setup are counted
        /// as acknowledgements or parsed as live or download data, depending on the active
        /// exchange.
        /// </summary>
        private void RevBluetoothData(byte[] b)
        {

            ClassBluetooth4 _cbluetooth = new ClassBluetooth4();
            //设备初始化
            if (bluetoothDeviceStatus == BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_DeviceInit)
            {

                // The chunk's length picks the case: one reply, both replies together, or a
                // fragment to accumulate.
                if (b.Length == _cbluetooth.re_device_init1_byte.Length)
                {
                    if (b.ToString().ToLower().Equals(_cbluetooth.re_device_init1_byte.ToString().ToLower()))
                    {
                        processFlag++;
                        bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_DeviceInit1;
                    }
                }
                else if (b.Length == (_cbluetooth.re_device_init1_byte.Length + _cbluetooth.re_device_init2_byte.Length))
                {
                    byte[] rebyte1 = new byte[_cbluetooth.re_device_init1_byte.Length];
                    byte[] rebyte2 = new byte[_cbluetooth.re_device_init2_byte.Length];
                    Array.Copy(b, rebyte1, _cbluetooth.re_device_init1_byte.Length);
                    Array.Copy(b, _cbluetooth.re_device_init1_byte.Length, rebyte2, 0, _cbluetooth.re_device_init2_byte.Length);

                    if (rebyte1.ToString().ToLower().Equals(_cbluetooth.re_device_init1_byte.ToString().ToLower()))
                    {
                        processFlag++;
                        bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_DeviceInit1;
                    }
                    if (rebyte2.ToString().ToLower().Equals(_cbluetooth.re_device_init2_byte.ToString().ToLower()))
                    {
                        processFlag++;
                        bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_DeviceInit2;
                    }
                }
                else
                {
                    // Fragments are collected until the count is exactly 56 bytes and then split
                    // into the two replies; the list is cleared only at that count.
                    reListDeviceInitBytes.AddRange(b);
                    if (reListDeviceInitBytes.Count == 56)
                    {
                        byte[] reb = reListDeviceInitBytes.ToArray();
                        byte[] rebyte1 = new byte[_cbluetooth.re_device_init1_byte.Length];
                        byte[] rebyte2 = new byte[_cbluetooth.re_device_init2_byte.Length];
                        Array.Copy(reb, rebyte1, _cbluetooth.re_device_init1_byte.Length);
                        Array.Copy(reb, _cbluetooth.re_device_init1_byte.Length, rebyte2, 0, _cbluetooth.re_device_init2_byte.Length);

                        if (rebyte1.ToString().ToLower().Equals(_cbluetooth.re_device_init1_byte.ToString().ToLower()))
                        {
                            processFlag++;
                            bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_DeviceInit1;
                        }
                        if (rebyte2.ToString().ToLower().Equals(_cbluetooth.re_device_init2_byte.ToString().ToLower()))
                        {
                            processFlag++;
                            bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_DeviceInit2;
                        }
                        reListDeviceInitBytes.Clear();
                    }

                    // A chunk equal to the second reply on its own also completes init.
                    if (AppString.showHex(b).ToLower() == AppString.showHex(_cbluetooth.re_device_init2_byte).ToLower())
                    {
                        bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_DeviceInit2;
                    }

                }
            }
            else if (bluetoothDeviceStatus == BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_GetParam1)
            {
                //设备参数获取
                if (AppString.showHex(b).ToLower() == AppString.showHex(_cbluetooth.re_get_interval_byte).ToLower())
                {
                    bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_GetParam1;
                }

            }
            else if (bluetoothDeviceStatus == BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_GetParam2)
            {
                //设备参数获取
                if (AppString.showHex(b).ToLower() == AppString.showHex(_cbluetooth.re_get_interval_byte).ToLower())
                {
                    // GetParam2 expects the same reply bytes as GetParam1.
                    bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_GetParam2;
                }
            }
            else if (bluetoothDeviceStatus == BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_GetParam3)
            {
                //设备参数获取
                if (AppString.showHex(b).ToLower() == AppString.showHex(_cbluetooth.re_get_latency_byte).ToLower())
                {
                    bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_GetParam3;
                }

            }
            else if (bluetoothDeviceStatus == BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_GetParam4)
            {
                //设备参数获取
                if (AppString.showHex(b).ToLower() == AppString.showHex(_cbluetooth.re_get_timeout_byte).ToLower())
                {
                    bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_GetParam4;
                }
            }
            else if (bluetoothDeviceStatus == BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_DeviceDiscoveryRequest)
            {
                // Discovery result layout: bytes 0, 1, 3, 4 and 5 are fixed, byte 6 is the device
                // count, and 8 bytes per device follow. The length test requires 7 + count * 8
                // bytes, so 2 devices need 23.
                if (b.Length > 6 && b[0] == 0x04 && b[1] == 0xff && b[3] == 0x01 && b[4] == 0x06 && b[5] == 0x00 && b.Length >= 7 + b[6] * 8)
                {
                    if (b[6] > 0)
                    {
                        List<byte[]> newblueAddrList = new List<byte[]>();
                        blueAddrList.Clear();
                        // The entries are copied out first. Each pass takes the address from bytes
                        // 2-7 of the front entry and then drops that entry.
                        byte[] entryBytes = new byte[b[6] * 8];
                        Array.Copy(b, 7, entryBytes, 0, (b[6] * 8));
                        List<string> BlueList = new List<string>();
                        for (int i = 0; i < b[6]; i++)
                        {
                            byte[] mac = new byte[6];

                            int restLength = (entryBytes.Length - 8);
                            int restOffset = 8;
                            // With one entry left, entryBytes keeps its 8 bytes instead of shrinking
                            // to 0.
                            if (restLength == 0)
                            {
                                restLength = 8;
                                restOffset = 0;
                            }
                            byte[] rest = new byte[restLength];
                            Array.Copy(entryBytes, 2, mac, 0, 6);
                            Array.Copy(entryBytes, restOffset, rest, 0, rest.Length);
                            entryBytes = rest;
                            newblueAddrList.Add(mac);
                            // The displayed form reverses the byte order: address bytes 11 22 33
                            // 44 55 66 are listed as 66 55 44 33 22 11, while blueAddrList keeps
                            // the original order for establishBluetooth.
                            List<string> macParts = new List<string>(AppString.showHex(mac).Split(" ".ToCharArray()));
                            macParts.Reverse();
                            string _macString = string.Join(" ", macParts.ToArray());

                            BlueList.Add(_macString.Trim());
                        }
                        // The list is replaced only after every entry has been parsed.
                        blueAddrList = newblueAddrList;

                        fcomConn.BlueList = BlueList;
                    }
                    else
                    {
                        // Zero devices: the selection window's list is cleared and the port is
                        // closed.
                        fcomConn.BlueList = null;
                        sport.Close();
                    }

                    processFlag++;
                }
            }
            else if (bluetoothDeviceStatus == BLUETOOTH_CONNECT_STATUS.PROCESS_GAP_EstablishLinkRequest)
            {
                //设备参数获取
                if (AppString.showHex(b).Trim() == _cbluetooth.re_establish1string)
                {
                    // Replies are matched as hex text: first the command status, then the link
                    // established to the selected address, then the parameter update.
                    bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_HCI_ExtentionCommandStatus;
                }

                // The expected text embeds the chosen device's address between two fixed parts, so
                // a link report for any other device is ignored.
                if (AppString.showHex(b).Trim() == _cbluetooth.re_establish2_1string + " " + AppString.showHex(blueAddrList[selectBlueIndex]).Trim() + " " + _cbluetooth.re_establish2_3string)
                {
                    bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_GAP_EstablishLink;
                }
                if (AppString.showHex(b).Trim() == _cbluetooth.re_establish3string)
                {
                    bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_GAP_LinkParamUpdate;
                    // The parameter update triggers the notification request.
                    enableBluetoothNotification();
                }
                if (AppString.showHex(b).Trim() == _cbluetooth.re_establish1string_fail)
                {
                    // Failure resets processFlag, tells the user, and marks the selection window
                    // as not connected.
                    bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_GAP_EstablishFailed;
                    processFlag = 2;
                    MessageBox.Show("Establish fail!");
                    fcomConn.IsConnected = false;

                }
            }
            else if (bluetoothDeviceStatus == BLUETOOTH_CONNECT_STATUS.PROCESS_GATT_WriteCharValue)
            {
                //设备参数获取
                if (AppString.showHex(b).Trim() == _cbluetooth.re_con_bluetooth_send_1)
                {
                    bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_GATT_WriteCharValue;
                }
                // The second acknowledgement completes the link: the UI is updated, the status
                // moves to PROCESS_Other and the transport switches to Bluetooth, after which
                // chunks reach the data branch below.
                if (AppString.showHex(b).Trim() == _cbluetooth.re_con_bluetooth_send_2)
                {
                    fcomConn.IsConnected = true;
                    toolStripLabel_status.Text = "Bluetooth Connected";
                    toolStripStatusLabel_con_ico.Image = DT_171H.Properties.Resources.bluetooth_1_;
                    bluetoothRevStatus = BLUETOOTH_REV_STATUS.REV_GATT_WriteRsp;
                    bluetoothDeviceStatus = BLUETOOTH_CONNECT_STATUS.PROCESS_Other;
                    fcomConn.EstablishToBluetooth();

                    Connect_Mode = CONNECTTYPE.CON_BLUETOOTH;


                    // A live session that is already running is toggled off by calling the Connect
                    // handler while the button is checked.
                    if (toolStripButton_Connect.Checked)
                    {
                        toolStripButton_Connect_Click(toolStripButton_Connect, null);
                    }


                }
            }
            else if (selectBlueIndex > -1)
            {
                // Data is handled only in Bluetooth mode while a sender loop is active.
                if (Connect_Mode == CONNECTTYPE.CON_BLUETOOTH && bluetoothIsWhile)
                {
                    // An acknowledgement advances exactly one flag: the settings flag while the
                    // setup dialog is open, the live flag while the Connect button is checked, and
                    // the download flag otherwise.
                    if (AppString.showHex(b).Trim() == _cbluetooth.re_con_bluetooth_send_1 || AppString.showHex(b).Trim() == _cbluetooth.re_con_bluetooth_send_2)
                    {

                        if (active_this_status == ACTIVE_STATUS.ACTIVE_SETTING)
                        {
                            sendBluetoothSettingByteFlag++;
                        }
                        else
                        {
                            if (toolStripButton_Connect.Checked) sendBluetoothRealTimeByteFlag++; else sendBluetoothSelectInfoAndDownloadByteFlag++;
                        }

                    }
                    if (active_this_status == ACTIVE_STATUS.ACTIVE_SETTING)
                    {
                        // At step 3 of the settings exchange the frame is shown as hex; the
                        // settings path does no other parsing here.
                        if (sendBluetoothSettingByteFlag == 3) { MessageBox.Show(AppString.showHex(b)); }
                        return;
                    }
                    // Live reading: a 20-byte chunk is an 11-byte header plus 9 data bytes. For
                    // longer chunks carrying the notification header, the payload is accumulated
                    // until exactly 9 bytes are buffered.
                    if (sendBluetoothRealTimeByteFlag == 3)
                    {
                        //收实时数据
                        if (b.Length == 20)
                        {
                            byte[] reb = new byte[11];
                            byte[] rdatabyte = new byte[9];

                            Array.Copy(b, reb, 11);
                            Array.Copy(b, 11, rdatabyte, 0, 9);

                            // The reading is delivered only when the header text matches.
                            if (AppString.showHex(reb).Trim() == _cbluetooth.re_realtime_string)
                            {
                                if (realForm.InvokeRequired)
                                {
                                    realForm.BeginInvoke((MethodInvoker)delegate
                                    {
                                        realForm.readingHex = AppString.showHex(rdatabyte) + "             " + NativeMethods.GetLastError();
                                        realForm.readingBytes = rdatabyte;
                                    });
                                }
                                else
                                {
                                    realForm.readingHex = AppString.showHex(rdatabyte) + "             " + NativeMethods.GetLastError();
                                    realForm.readingBytes = rdatabyte;

                                }
                            }

                            // Reset to -1 after any 20-byte chunk, so the live sender issues a new
                            // request on its next pass.
                            sendBluetoothRealTimeByteFlag = -1;
                        }
                        else if (b.Length > 11)
                        {
                            // Notification header check: bytes 0, 1, 3, 4, 9 and 10 are fixed, and
                            // byte 2 is the length.
                            if (b[0] == 0x04 && b[1] == 0xff && b[3] == 0x1B && b[4] == 0x05 && b[9] == 0x15 && b[10] == 0x00)
                            {

                                List<byte> rebtemp = new List<byte>();
                                rebtemp.AddRange(b);
                                rebtemp.RemoveRange(0, 11);
                                reListBluetoothBytes.AddRange(rebtemp);
                                if (reListBluetoothBytes.Count == 9)
                                {
                                    byte[] resb = reListBluetoothBytes.ToArray();

                                    //收实时数据
                                    if (realForm.InvokeRequired)
                                    {
                                        realForm.BeginInvoke((MethodInvoker)delegate
                                        {
                                            realForm.readingHex = AppString.showHex(resb) + "             " + NativeMethods.GetLastError();
                                            realForm.readingBytes = resb;
                                        });
                                    }
                                    else
                                    {
                                        realForm.readingHex = AppString.showHex(resb) + "             " + NativeMethods.GetLastError();
                                        realForm.readingBytes = resb;

                                    }

                                    reListBluetoothBytes.Clear();
                                    sendBluetoothRealTimeByteFlag = -1;


                                }

                            }
                            else
                            {
                                // A frame without the header discards the partial reading.
                                reListBluetoothBytes.Clear();
                            }
                        }
                    }

                    if (sendBluetoothSelectInfoAndDownloadByteFlag == 3)
                    {
                        //收选择下载的第一个数据块
                        if (b.Length > 11)
                        {
                            if (b[0] == 0x04 && b[1] == 0xff && b[3] == 0x1B && b[4] == 0x05 && b[9] == 0x15 && b[10] == 0x00)
                            {
                                List<byte> rebtemp = new List<byte>();
                                rebtemp.AddRange(b);
                                rebtemp.RemoveRange(0, 11);
                                reListBluetoothBytes.AddRange(rebtemp);
                                // The info block is 0x21 = 33 payload bytes, for example a 20-byte
                                // notification followed by a 13-byte one.
                                if (reListBluetoothBytes.Count == 0x21)
                                {
                                    byte[] getbyte = reListBluetoothBytes.ToArray();
                                    int total = dt171protocal.getPkgSum(getbyte);

                                    // Zero samples sets -2, which makes
                                    // SendSelectInfoAndDownDataBytes close the progress window.
                                    if (total < 1)
                                    {
                                        MessageBox.Show("Not Download data!", "TempRH Datalogger");
                                        sendBluetoothSelectInfoAndDownloadByteFlag = -2;
                                        return;
                                    }
                                    else
                                    {
                                        // Fills the same fields as the USB path: total count,
                                        // interval and first timestamp.
                                        number = total;

                                        interval = dt171protocal.getSamplesInterval(getbyte);
                                        rate = interval;
                                        realForm.rate = interval;
                                        start_time = dt171protocal.getSamplesDateTime(getbyte);
                                        // Packets of 15 and the closing packet; showUIProcess closes the
                                        // progress window when PacketNumber reaches pkgNum.
                                        pkgNum = (number + 14) / 15 + 1;
                                        PacketNumber = 0;

                                        reListBluetoothBytes.Clear();

                                        // progressBar1 belongs to the UI thread, hence Invoke from
                                        // the serial thread; 31 samples give a Maximum of 3.
                                        if (down_process.progressBar1.InvokeRequired)
                                        {
                                            down_process.progressBar1.Invoke((MethodInvoker)delegate
                                            {
                                                down_process.progressBar1.Maximum = (number / 15) + 1;
                                            });
                                        }
                                        else
                                        {
                                            down_process.progressBar1.Maximum = (number / 15) + 1;
                                        }

                                        // Reset after sizing so that sendDataTowindow numbers rows
                                        // from 1.
                                        number = 0;
                                        progressValue = 0;
                                        File.WriteAllText("c:\\abc.txt", AppString.showHex(getbyte));
                                    }
                                }
                            }
                            else
                            {
                                reListBluetoothBytes.Clear();
                            }
                        }
                    }

                    // Step 7: packets are reassembled by SpBluetoothData.
                    if (sendBluetoothSelectInfoAndDownloadByteFlag == 7)
                    {
                        if (b.Length > 11)
                        {
                            SpBluetoothData(b);
                        }
                    }


                }
            }

        }

        /// <summary>
        /// Unwraps one chunk of notifications into device bytes, then cuts complete device packets
        /// out of reListBluetoothBytes and parses each one in order through addrByte.
        /// </summary>
        private void SpBluetoothData(byte[] rbyte)
        {
            if (rbyte[0] == 0x04 && rbyte[1] == 0xff && rbyte[3] == 0x1B && rbyte[4] == 0x05 && rbyte[9] == 0x15 && rbyte[10] == 0x00)
            {

                byte[] xrbyte = new byte[rbyte.Length];
                Array.Copy(rbyte, xrbyte, rbyte.Length);
                List<byte> tempbyte = new List<byte>();
                while (true)
                {
                    // Byte 2 counts the bytes after the first 3, so a notification spans dl + 3
                    // bytes, with dl - 8 payload bytes starting at offset 11; dl = 28 gives a
                    // 31-byte frame with 20 payload bytes.
                    int dl = xrbyte[2];

                    // A trailing partial notification is dropped when the loop stops.
                    if (xrbyte.Length > 11 && xrbyte.Length >= dl + 3)
                    {
                        byte[] filterByte = new byte[dl - 8];
                        Array.Copy(xrbyte, 0x0B, filterByte, 0, dl - 8);
                        tempbyte.AddRange(filterByte);

                        // Several notifications in one chunk are peeled off one after another.
                        int newlen = xrbyte.Length - (dl + 3);
                        if (newlen > 0)
                        {
                            byte[] newbyte = new byte[newlen];
                            Array.Copy(xrbyte, dl + 3, newbyte, 0, newlen);
                            xrbyte = newbyte;
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    break;
                }

                reListBluetoothBytes.AddRange(tempbyte);

                // Packets start with 0x3F, and byte 1 + 2 gives their length. Nothing is cut until
                // the buffer holds at least one whole declared packet.
                if (reListBluetoothBytes[0] == 0x3f && reListBluetoothBytes.Count > 2 && reListBluetoothBytes.Count >= (reListBluetoothBytes[1] + 2))
                {
                    while (true)
                    {
                        List<byte> tempbyte1 = new List<byte>();
                        byte[] revbyte = reListBluetoothBytes.ToArray();
                        byte[] calbyte = new byte[0x40];

                        int orlen = reListBluetoothBytes.Count;
                        // The closing packet 3F 03 00 00 05, which follows the final data packet,
                        // is padded to 64 bytes and parsed. It yields no samples but counts toward
                        // pkgNum, so the progress window can close.
                        if (isLastPacket && reListBluetoothBytes.Count >= 5 && reListBluetoothBytes[0] == 0x3f && reListBluetoothBytes[1] == 03 && reListBluetoothBytes[2] == 0x00 && reListBluetoothBytes[3] == 0x00 && reListBluetoothBytes[4] == 0x05)
                        {

                            byte[] tempcalbyte = reListBluetoothBytes.ToArray();
                            byte[] add0byte = new byte[0x40];
                            // The padding leaves the bytes after the closing packet at zero.
                            Array.Copy(tempcalbyte, add0byte, tempcalbyte.Length);
                            PacketNumber++;
                            Thread thread_addrbyte = new Thread(new ParameterizedThreadStart(addrByte));
                            thread_addrbyte.IsBackground = true;
                            thread_addrbyte.Start(add0byte);
                            thread_addrbyte.Join();

                            isLastPacket = false;
                            reListBluetoothBytes.Clear();
                        }
                        else
                        {
                            // A byte 1 other than 0x3E marks the short final data packet: byte1 +
                            // 2 bytes are cut and isLastPacket is set. For example, 0x0E gives 16
                            // bytes and 3 samples.
                            if (!isLastPacket && orlen > 2 && reListBluetoothBytes[1] != 0x3e)
                            {
                                if (orlen >= reListBluetoothBytes[1] + 2)
                                {
                                    // Array.Copy leaves the rest of calbyte at zero, so
                                    // dataAnalysis still receives a 64-byte report.
                                    Array.Copy(revbyte, calbyte, reListBluetoothBytes[1] + 2);
                                    reListBluetoothBytes.RemoveRange(0, reListBluetoothBytes[1] + 2);
                                    isLastPacket = true;
                                }
                                else
                                {
                                    // Not enough bytes yet: they stay in the buffer for the next
                                    // chunk.
                                    return;
                                }
                            }
                            else
                            {
                                // Full packets are 64 bytes (byte 1 = 0x3E); with fewer than 64
                                // buffered, the method waits for more.
                                if (orlen < 64)
                                {
                                    return;
                                }

                                Array.Copy(revbyte, calbyte, 0x40);
                                reListBluetoothBytes.RemoveRange(0, 0x40);
                            }
                            PacketNumber++;
                            Thread thread_addrbyte = new Thread(new ParameterizedThreadStart(addrByte));
                            thread_addrbyte.IsBackground = true;
                            thread_addrbyte.Start(calbyte);
                            // Joined as on USB, so packets are parsed and timed in order.
                            thread_addrbyte.Join();
                            // Loops again while another full packet, or the header of a short one,
                            // is already buffered.
                            if (reListBluetoothBytes.Count >= 64) continue;

                            if (reListBluetoothBytes.Count > 1 && reListBluetoothBytes[1] != 0x3e) continue;
                        }
                        break;
                    }

                }

            }
            else
            {
                // A chunk without the notification header clears the buffer and discards any
                // partial packet.
                reListBluetoothBytes.Clear();
            }
        }

        #endregion

        /// <summary>
        /// Opens Help.chm from the executable folder through Process.Start; the menu item below
        /// does the same.
        /// </summary>
        private void toolStripButton_help_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = Application.StartupPath + "\\Help.chm";
            process.Start();
        }

        private void helpHToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = Application.StartupPath + "\\Help.chm";
            process.Start();
        }

        private void openOToolStripMenuItem_Click(object sender, EventArgs e)
        {
            realForm.OpenOrSave(0, deviceName, rate);
        }

        public void changeState()
        {
            Console.WriteLine("-------------调用----changeState---------");
            toolStripLabel_status.Text = "Connect Success";
        }

        /// <summary>
        /// Watches for WM_DEVICECHANGE with DBT_DEVNODES_CHANGED; it then rescans HID devices when
        /// none is connected and repeats the model probe from MainForm_Load. Other messages go
        /// straight to base.DefWndProc.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            const int WM_DEVICECHANGE = 0x219;
            const int DBT_DEVNODES_CHANGED = 7;

            if (m.Msg == WM_DEVICECHANGE)
            {
                switch (m.WParam.ToInt32())
                {
                    case DBT_DEVNODES_CHANGED:
                        {
                            // Rescans only while disconnected; with a link up, the existing handle
                            // is probed again on every device-node change.
                            if (!HidDev.hidConnect)
                            {
                                myhid.LoadHIDDev();
                                hiddev = myhid.getHIDforID(0x0301, 0x2047);
                            }

                            if (hiddev == null)
                                return;
                            byte[] output;
                            //检查设备的型号
                            output = new byte[2];
                            output[0] = 1;
                            output[1] = 0x30;

                            HIDDeviceManager.send(hiddev.MyHandle, output);
                            byte[] rbyte = new byte[64];

                            HIDDeviceManager.Read(hiddev.MyHandle, ref rbyte);

                            if (rbyte.Length > 60)
                            {
                                if (rbyte[0] == 0 && rbyte[1] == 0 && rbyte[3] == 0 && rbyte[4] == 0)
                                {
                                    HidDev.hidConnect = false;
                                    toolStripLabel_status.Text = "Not Connected";
                                }
                                else
                                {
                                    if ((rbyte[6] == 0x31 && rbyte[7] == 0x37 && rbyte[8] == 0x31 && rbyte[9] == 0x43) ||
                                        (rbyte[6] == 0x31 && rbyte[7] == 0x37 && rbyte[8] == 0x31 && rbyte[9] == 0x46))
                                    {
                                        string statusText;
                                        if (rbyte[9] == 0x43)
                                        {
                                            deviceType = "R6020";
                                            statusText = "Connect Success：" + getDeviceName();
                                            deviceName = getDeviceName();
                                            realForm.deviceName = deviceName;

                                        }
                                        else
                                        {
                                            deviceType = "171F";
                                            statusText = "Connect Success：" + getDeviceName();
                                            deviceName = getDeviceName();
                                            realForm.deviceName = deviceName;

                                        }

                                        toolStripLabel_status.Text = statusText;

                                    }
                                    else
                                    {
                                        HidDev.hidConnect = false;
                                        toolStripLabel_status.Text = "Not Connected";
                                    }
                                }
                            }

                        }

                        break;
                    default:
                        break;
                }
            }
            base.DefWndProc(ref m);
        }

        /// <summary>
        /// Offers to save unsaved data. The close goes ahead whatever the answer, and the HID
        /// references are dropped only after a save.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!realForm.isFileSave)
            {
                if (DialogResult.Yes == MessageBox.Show("Do you want to save the record data", "Exit", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question))
                {
                    realForm.OpenOrSave(1, deviceName, rate);
                    myhid = null;
                    hiddev = null;
                }
            }
        }

        /// <summary>
        /// Calibration entry: requires the key dialog to return Yes and a HID device, stops the
        /// live and download threads, then shows FormCalibrate modally.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            try
            {


                Form_sec_key sk = new Form_sec_key(1);
                if (DialogResult.Yes != sk.ShowDialog())
                {
                    return;
                }


                if (hiddev == null)
                {
                    return;
                }

                AbortSendAndRevThread();
                AbortDownloadThread();

                FormCalibrate cali = new FormCalibrate();
                cali.Owner = this;
                cali.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        private void editEToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Reads the device name with command {1, 0x22}: 16 bytes from offset 10 of the reply,
        /// decoded as Windows-1252 with NUL bytes removed. With no device it returns an empty
        /// string and marks the link as down.
        /// </summary>
        public string getDeviceName()
        {
            string result = "";
            if (hiddev == null)
            {
                HidDev.hidConnect = false;

            }
            else
            {

                byte[] output = new byte[2] { 1, 0x22 };
                HIDDeviceManager.send(hiddev.MyHandle, output);
                byte[] rbyte = new byte[64];
                HIDDeviceManager.Read(hiddev.MyHandle, ref rbyte);
                Encoding enc = Encoding.GetEncoding(1252);
                byte[] getbyte = new byte[16];
                // Bytes 10 to 25 of the reply hold the name.
                for (int i = 0; i < 16; i++)
                {
                    getbyte[i] = rbyte[i + 10];
                }
                string name = enc.GetString(getbyte);


                result = name.Replace("\0", "");
            }
            return result;
        }

        /// <summary>
        /// Same name read as getDeviceName, but shown with NULs kept and without a device check.
        /// </summary>
        private void renameToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            byte[] output = new byte[2] { 1, 0x22 };
            HIDDeviceManager.send(hiddev.MyHandle, output);
            byte[] rbyte = new byte[64];
            HIDDeviceManager.Read(hiddev.MyHandle, ref rbyte);
            Encoding enc = Encoding.GetEncoding(1252);
            byte[] getbyte = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                getbyte[i] = rbyte[i + 10];
            }
            string tname = "从硬件读到的名称为:" + enc.GetString(getbyte);


            MessageBox.Show(tname);


        }

        /// <summary>
        /// Prompts for text and returns false only when the entry equals a fixed string; any other
        /// entry shows a message and returns true.
        /// </summary>
        public bool isZFC()
        {

            bool releaseNumber = true;
            string newTitle = Microsoft.VisualBasic.Interaction.InputBox("Please enter a name", "Modify the name", "");
            if (newTitle != "<password>")
            {
                //检查名字是否,密码是否正确。
                MessageBox.Show("请输入正确的密码谢谢！！！！！");
            }
            else
            {
                releaseNumber = false;
            }


            return releaseNumber;
        }

    }
}
