using System.Reflection;
using System.Windows.Forms;

namespace DT_171H
{
    /// <summary>
    /// 关于: 程序名称和版本
    /// </summary>
    public class FormAbout : Form
    {
        private Label label_title;
        private Button button_ok;

        public FormAbout()
        {
            InitializeComponent();
            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyTitleAttribute title = (AssemblyTitleAttribute)assembly.GetCustomAttribute(typeof(AssemblyTitleAttribute));
            this.label_title.Text = title.Title + "\r\nVersion " + assembly.GetName().Version;
        }

        private void InitializeComponent()
        {
            this.label_title = new System.Windows.Forms.Label();
            this.button_ok = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_title
            // 
            this.label_title.Location = new System.Drawing.Point(12, 12);
            this.label_title.Name = "label_title";
            this.label_title.Size = new System.Drawing.Size(260, 40);
            // 
            // button_ok
            // 
            this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_ok.Location = new System.Drawing.Point(197, 60);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new System.Drawing.Size(75, 23);
            this.button_ok.Text = "OK";
            // 
            // FormAbout
            // 
            this.AcceptButton = this.button_ok;
            this.ClientSize = new System.Drawing.Size(284, 95);
            this.Controls.Add(this.label_title);
            this.Controls.Add(this.button_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAbout";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            this.ResumeLayout(false);
        }
    }
}
