/*
 * Modal progress window for a download. The owner sets processValue as data arrives and subscribes
 * to Cancel_Process_Event to stop the download when Cancel is pressed.
 */
using System;
using System.Windows.Forms;

namespace DT_171H
{
    /// <summary>
    /// 下载进度窗口, Cancel 取消下载
    /// </summary>
    public class downProcessForm : Form
    {
        public ProgressBar progressBar1;
        private Button button_cancel;

        public event EventHandler Cancel_Process_Event;

        public downProcessForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.button_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 12);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(300, 23);
            // 
            // button_cancel
            // 
            this.button_cancel.Location = new System.Drawing.Point(237, 45);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(75, 23);
            this.button_cancel.Text = "Cancel";
            this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
            // 
            // downProcessForm
            // 
            this.ClientSize = new System.Drawing.Size(324, 80);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.button_cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.Name = "downProcessForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Download";
            this.ResumeLayout(false);
        }

        public int processValue
        {
            set
            {
                // ProgressBar throws on a value outside its Minimum..Maximum range, which is
                // 0..100 here.
                progressBar1.Value = value;
            }
        }

        private void button_cancel_Click(object sender, EventArgs e)
        {
            if (Cancel_Process_Event != null)
                Cancel_Process_Event(this, e);
            this.Close();
        }
    }
}
