/*
 * Hosts a ZedGraph chart that fills the area below a toolstrip, with one toggle button that
 * switches the pane's curves between plain lines and lines with small circular markers. The Load
 * handler and the button click both call initUI, which reads the button's Checked flag, applies
 * the opposite look and then inverts the flag. isChecked exposes that same flag, so setting it
 * before the control loads decides the starting look.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DT_171H.Chart
{
	/// <summary>
	/// UserControl_Chart 的摘要说明。
	/// </summary>
	public class UserControl_Chart : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Protected internal so code outside this class can add curves to GraphPane; initUI then
		/// restyles whatever curves are present.
		/// </summary>
		protected internal ZedGraph.ZedGraphControl zedGraphControl_chart;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton toolStripButton_showhide;
		private System.Windows.Forms.ToolStripButton toolStripButton1;
		/// <summary> 
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public UserControl_Chart()
		{
			// 该调用是 Windows.Forms 窗体设计器所必需的。
			InitializeComponent();
		}

		/// <summary> 
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region 组件设计器生成的代码
		/// <summary> 
		/// 设计器支持所需的方法 - 不要使用代码编辑器 
		/// 修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserControl_Chart));
            this.zedGraphControl_chart = new ZedGraph.ZedGraphControl();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton_showhide = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // zedGraphControl_chart
            // 
            this.zedGraphControl_chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.zedGraphControl_chart.IsScrollY2 = true;
            this.zedGraphControl_chart.IsShowHScrollBar = true;
            this.zedGraphControl_chart.IsShowPointValues = true;
            this.zedGraphControl_chart.IsShowVScrollBar = true;
            this.zedGraphControl_chart.IsSynchronizeXAxes = true;
            this.zedGraphControl_chart.IsSynchronizeYAxes = true;
            this.zedGraphControl_chart.Location = new System.Drawing.Point(0, 25);
            this.zedGraphControl_chart.Name = "zedGraphControl_chart";
            this.zedGraphControl_chart.PanModifierKeys = System.Windows.Forms.Keys.None;
            this.zedGraphControl_chart.PointDateFormat = "G";
            this.zedGraphControl_chart.ScrollGrace = 0D;
            this.zedGraphControl_chart.ScrollMaxX = 0D;
            this.zedGraphControl_chart.ScrollMaxY = 0D;
            this.zedGraphControl_chart.ScrollMaxY2 = 0D;
            this.zedGraphControl_chart.ScrollMinX = 0D;
            this.zedGraphControl_chart.ScrollMinY = 0D;
            this.zedGraphControl_chart.ScrollMinY2 = 0D;
            this.zedGraphControl_chart.SelectButtons = System.Windows.Forms.MouseButtons.None;
            this.zedGraphControl_chart.Size = new System.Drawing.Size(547, 374);
            this.zedGraphControl_chart.TabIndex = 0;
            this.zedGraphControl_chart.ZoomButtons = System.Windows.Forms.MouseButtons.Right;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton_showhide,
            this.toolStripButton1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(547, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton_showhide
            // 
            this.toolStripButton_showhide.Checked = true;
            this.toolStripButton_showhide.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolStripButton_showhide.Font = new System.Drawing.Font("Arial", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStripButton_showhide.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_showhide.Name = "toolStripButton_showhide";
            this.toolStripButton_showhide.Size = new System.Drawing.Size(149, 22);
            this.toolStripButton_showhide.Text = "Graph with markers";
            this.toolStripButton_showhide.Click += new System.EventHandler(this.toolStripButton_showhide_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton1.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(45, 22);
            this.toolStripButton1.Text = "Move";
            this.toolStripButton1.Visible = false;
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // UserControl_Chart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.zedGraphControl_chart);
            this.Controls.Add(this.toolStrip1);
            this.Name = "UserControl_Chart";
            this.Size = new System.Drawing.Size(547, 399);
            this.Load += new System.EventHandler(this.UserControl_Chart_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        private void toolStripButton_showhide_Click(object sender, EventArgs e)
        {
            initUI();
           
        }

        private void initUI()
        {
            int i = 0;
            ZedGraph.LineItem curve;
            // True means the marker look is current, so this branch strips every symbol and clears
            // the flag. The designer starts it Checked, so the Load call hides markers and leaves
            // the button unchecked.
            if (this.toolStripButton_showhide.Checked)
            {
                for (i = 0; i < zedGraphControl_chart.GraphPane.CurveList.Count; i++)
                {
                    // The cast requires every curve to be a LineItem; any other CurveItem type
                    // throws InvalidCastException.
                    curve = (ZedGraph.LineItem)zedGraphControl_chart.GraphPane.CurveList[i];
                    curve.Symbol.Type = ZedGraph.SymbolType.None;
                }
                this.toolStripButton_showhide.Checked = false;
            }
            else
            {
                for (i = 0; i < zedGraphControl_chart.GraphPane.CurveList.Count; i++)
                {
                    curve = (ZedGraph.LineItem)zedGraphControl_chart.GraphPane.CurveList[i];
                    // Only the first two curves get coloured circle markers; curves from index 2
                    // onward are left unchanged.
                    if (0 == i)
                    {
                        System.Drawing.Drawing2D.GraphicsPath Path = new System.Drawing.Drawing2D.GraphicsPath();

                        // The circle is centred on (0,0), so it sits on each data point.
                        Path.AddEllipse(-0.15f, -0.15f, 0.3f, 0.3f);
       
                        curve.Color = Color.Red;
                        curve.Symbol.Type = ZedGraph.SymbolType.UserDefined;
                        curve.Symbol.UserSymbol = Path;
                    }

                    if (1 == i)
                    {
                        System.Drawing.Drawing2D.GraphicsPath Path = new System.Drawing.Drawing2D.GraphicsPath();
            
                        Path.AddEllipse(-0.15f, -0.15f, 0.3f, 0.3f);
 
                        curve.Color = Color.Blue;
                        curve.Symbol.Type = ZedGraph.SymbolType.UserDefined;
                        curve.Symbol.UserSymbol = Path;
                    }
                }
                this.toolStripButton_showhide.Checked = true;
            }

            zedGraphControl_chart.AxisChange();  //需要加上  ，不然不会出现刷新
            zedGraphControl_chart.Refresh();
        }

        private void UserControl_Chart_Load(object sender, EventArgs e)
        {
            initUI();
        }

        /// <summary>
        /// Reads and writes the button state directly and does not redraw; a new value only shows
        /// at the next initUI call, which inverts it.
        /// </summary>
        public bool isChecked
        {
            get
            {
                return toolStripButton_showhide.Checked;
            }

            set
            {
                toolStripButton_showhide.Checked = value;
            }
        }

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
        }
	}
}
