using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using DT_171H.Chart;
using DT_171H.Protocal;
using ZedGraph;

namespace DT_171H
{
    /// <summary>
    /// 记录视图: 实时页(ItemSortIndex 0)和下载页(1), 各有表格和曲线(曲线0温度, 曲线1湿度)。
    /// 记录文件: 第一行 ".IMTR", 第二行设备名, 第三行采样间隔, 其后每行 序号,温度,湿度,时间。
    /// </summary>
    public class RealTimeForm : Form
    {
        private const string FileMark = ".IMTR";
        private const string TimeFormat = "MM/dd/yyyy HH:mm:ss";

        private TabControl tabControl1;
        private TabPage tabPage_real;
        private TabPage tabPage_download;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        public DataGridView dataGridView1;
        public DataGridView dataGridView2;
        private UserControl_Chart userControl_Chart1;
        private UserControl_Chart userControl_Chart2;

        //记录是否已保存
        public bool isFileSave = true;
        public bool isfirstRecord = false;
        public bool isfirstDownload = false;
        public bool isDownload = false;
        public string deviceName = "";
        public double rate = 0;
        public string readingHex = "";
        //实时数据自动保存的文件名(RecordData 目录下, 不含扩展名)
        public string autoSaveName = "";
        //下载的记录
        public List<string[]> dataList_download = new List<string[]>();

        public RealTimeForm()
        {
            InitializeComponent();
            initChart(userControl_Chart1);
            initChart(userControl_Chart2);
        }

        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage_real = new System.Windows.Forms.TabPage();
            this.tabPage_download = new System.Windows.Forms.TabPage();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.dataGridView1 = newGrid("dataGridView1");
            this.dataGridView2 = newGrid("dataGridView2");
            this.userControl_Chart1 = new DT_171H.Chart.UserControl_Chart();
            this.userControl_Chart2 = new DT_171H.Chart.UserControl_Chart();
            this.SuspendLayout();
            // 
            // splitContainer1, splitContainer2: 上表格, 下曲线
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.dataGridView1);
            this.splitContainer1.Panel2.Controls.Add(this.userControl_Chart1);
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer2.Panel1.Controls.Add(this.dataGridView2);
            this.splitContainer2.Panel2.Controls.Add(this.userControl_Chart2);
            this.userControl_Chart1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userControl_Chart2.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // tabControl1
            // 
            this.tabPage_real.Text = "Real-time";
            this.tabPage_real.Controls.Add(this.splitContainer1);
            this.tabPage_download.Text = "Download";
            this.tabPage_download.Controls.Add(this.splitContainer2);
            this.tabControl1.Controls.Add(this.tabPage_real);
            this.tabControl1.Controls.Add(this.tabPage_download);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Name = "tabControl1";
            // 
            // RealTimeForm
            // 
            this.ClientSize = new System.Drawing.Size(900, 480);
            this.Controls.Add(this.tabControl1);
            this.ControlBox = false;
            this.Name = "RealTimeForm";
            this.Text = "Record";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ResumeLayout(false);
        }

        private static DataGridView newGrid(string name)
        {
            DataGridView grid = new DataGridView();
            grid.Name = name;
            grid.Dock = DockStyle.Fill;
            grid.AllowUserToAddRows = false;
            grid.ReadOnly = true;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.Columns.Add("Number", "Number");
            grid.Columns.Add("Temp", "Temp");
            grid.Columns.Add("Hum", "Hum(%RH)");
            grid.Columns.Add("Time", "Time");
            return grid;
        }

        private static void initChart(UserControl_Chart chart)
        {
            GraphPane pane = chart.zedGraphControl_chart.GraphPane;
            pane.Title.Text = "Temperature / Humidity";
            pane.XAxis.Title.Text = "Time";
            pane.XAxis.Type = AxisType.Date;
            pane.YAxis.Title.Text = "Temp / Hum(%RH)";
            pane.AddCurve("Temp", new PointPairList(), Color.Red, SymbolType.None);
            pane.AddCurve("Hum", new PointPairList(), Color.Blue, SymbolType.None);
        }

        private static void addPoint(UserControl_Chart chart, string[] row)
        {
            CurveList curves = chart.zedGraphControl_chart.GraphPane.CurveList;
            double time = new XDate(DateTime.ParseExact(row[3], TimeFormat, CultureInfo.CurrentCulture));
            curves[0].AddPoint(time, double.Parse(row[1]));
            curves[1].AddPoint(time, double.Parse(row[2]));
        }

        private static void clearChart(UserControl_Chart chart)
        {
            foreach (CurveItem curve in chart.zedGraphControl_chart.GraphPane.CurveList)
                curve.Clear();
            refreshChart(chart);
        }

        private static void refreshChart(UserControl_Chart chart)
        {
            chart.zedGraphControl_chart.AxisChange();
            chart.zedGraphControl_chart.Invalidate();
        }

        //0 实时页, 1 下载页
        public int ItemSortIndex
        {
            get
            {
                return tabControl1.SelectedIndex;
            }
            set
            {
                tabControl1.SelectedIndex = value;
            }
        }

        //一次实时读数(字节4-7: 温度、湿度, 百分之一, 低字节在前), null 表示停止
        public byte[] readingBytes
        {
            set
            {
                if (value == null) return;

                float temp = dt171protocal.getLowHighBitData(value[4], value[5]) / 100f;
                float hum = dt171protocal.getLowHighBitData(value[6], value[7]) / 100f;
                if (Properties.Settings.Default.temp_sort == 0)
                {
                    temp = temp * 1.8f + 32;
                }

                string[] row = { (dataGridView1.Rows.Count + 1).ToString(), temp.ToString("f1"), hum.ToString("f1"), DateTime.Now.ToString(TimeFormat) };
                dataGridView1.Rows.Add(row);
                addPoint(userControl_Chart1, row);
                refreshChart(userControl_Chart1);
                try
                {
                    File.AppendAllText(Application.StartupPath + @"\RecordData\" + autoSaveName + ".csv", string.Join(",", row) + "\r\n");
                }
                catch
                { }
            }
        }

        //一条下载记录: 序号, 温度, 湿度, 时间
        public string[] downData
        {
            set
            {
                dataGridView2.Rows.Add(value);
                dataList_download.Add(value);
            }
        }

        //按下载的记录画曲线
        public void UpdateGraphUI2()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(UpdateGraphUI2));
                return;
            }
            clearChart(userControl_Chart2);
            foreach (string[] row in dataList_download)
                addPoint(userControl_Chart2, row);
            refreshChart(userControl_Chart2);
        }

        public void resetDownload()
        {
            clearChart(userControl_Chart2);
        }

        public void clearChartAndList()
        {
            dataGridView1.Rows.Clear();
            clearChart(userControl_Chart1);
        }

        //0 打开, 1 保存当前页的记录
        public void OpenOrSave(int mode, string name, double rate)
        {
            if (mode == 1)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "Data File(*.IMTR)|*.IMTR";
                if (dialog.ShowDialog() != DialogResult.OK) return;
                try
                {
                    List<string> lines = new List<string> { FileMark, name, rate.ToString(CultureInfo.InvariantCulture) };
                    DataGridView grid = ItemSortIndex == 0 ? dataGridView1 : dataGridView2;
                    foreach (DataGridViewRow row in grid.Rows)
                    {
                        string[] cells = new string[4];
                        for (int i = 0; i < 4; i++)
                            cells[i] = Convert.ToString(row.Cells[i].Value);
                        lines.Add(string.Join(",", cells));
                    }
                    File.WriteAllLines(dialog.FileName, lines.ToArray());
                    isFileSave = true;
                }
                catch (Exception ex) { MessageBox.Show(ex.Message); }
            }
            else
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "Data File(*.IMTR)|*.IMTR";
                if (dialog.ShowDialog() != DialogResult.OK) return;
                StartRunOpenFile(dialog.FileName);
            }
        }

        //把记录文件读到下载页
        public void StartRunOpenFile(string path)
        {
            try
            {
                string[] lines = File.ReadAllLines(path);
                if (lines.Length < 3 || lines[0] != FileMark)
                    throw new FormatException(Path.GetFileName(path) + " is not a record file!");
                double fileRate = double.Parse(lines[2], CultureInfo.InvariantCulture);
                List<string[]> rows = new List<string[]>();
                for (int i = 3; i < lines.Length; i++)
                {
                    string[] row = lines[i].Split(',');
                    if (row.Length != 4)
                        throw new FormatException(Path.GetFileName(path) + " is not a record file!");
                    double.Parse(row[1]);
                    double.Parse(row[2]);
                    DateTime.ParseExact(row[3], TimeFormat, CultureInfo.CurrentCulture);
                    rows.Add(row);
                }

                deviceName = lines[1];
                rate = fileRate;
                dataGridView2.Rows.Clear();
                dataList_download.Clear();
                foreach (string[] row in rows)
                    downData = row;
                UpdateGraphUI2();
                ItemSortIndex = 1;
                Text = "Record  " + deviceName + "  Rate: " + rate + "s";
                isFileSave = true;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
    }
}
