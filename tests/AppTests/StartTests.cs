/*
 * Start-up and main-window tests. They check the console line written at start, the record view
 * shown as an MDI child, and the file type registration left behind after exit. They also check
 * the blinking status label with no logger, finding a logger at start or after a device-change
 * message, the chart marker toggle, the shipped help file and the About dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using LineItem = ZedGraph.LineItem;
using SymbolType = ZedGraph.SymbolType;

namespace AppTests
{
    public class StartTests
    {
        [Fact]
        public void StartsWithRecordViewRegistersFileTypeAndBlinksNotConnected()
        {
            Logger.Unplug();
            StringWriter console = new StringWriter();
            TextWriter was = Console.Out;
            // Standard output is redirected to capture the start-up line, and it is restored in
            // finally even if an assertion fails.
            Console.SetOut(console);
            try
            {
                using (App app = App.Start())
                {
                    Assert.Contains("P is:3.14159265358979", console.ToString());
                    Assert.True(app.On(() => app.Records.Visible && app.Records.MdiParent == app.Main));
                    Assert.Equal("Not Connected", app.Status);
                    ToolStripLabel status = app.Get<ToolStripLabel>("toolStripLabel_status");
                    // The label alternates between DarkRed and Red while not connected, so the
                    // test waits for each colour in turn within 3 seconds.
                    App.Wait(() => app.On(() => status.ForeColor) == System.Drawing.Color.DarkRed, 3);
                    App.Wait(() => app.On(() => status.ForeColor) == System.Drawing.Color.Red, 3);
                }
            }
            finally
            {
                Console.SetOut(was);
            }
            // The .IMTR key's default value names the class whose Shell\Open\Command holds the
            // launch command. It is checked after the App has exited.
            using (RegistryKey ext = Registry.ClassesRoot.OpenSubKey(".IMTR"))
            using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(ext.GetValue("") + @"\Shell\Open\Command"))
            {
                // The command must pass the opened file as a quoted "%1" argument to the program.
                Assert.Contains("BRAREREL R6020.exe\" \"%1\"", (string)command.GetValue(""));
            }
        }

        [Fact]
        public void FindsTheUsbLoggerAtStart()
        {
            Logger.Plug("Cold room");
            using (App app = App.Start())
            {
                Assert.Equal("Connect Success：Cold room", app.Status);
                ToolStripLabel status = app.Get<ToolStripLabel>("toolStripLabel_status");
                // When connected, the status label turns green.
                App.Wait(() => app.On(() => status.ForeColor) == System.Drawing.Color.Green, 3);
            }
        }

        [Fact]
        public void FindsTheLoggerAgainWhenADeviceArrives()
        {
            Logger.Unplug();
            using (App app = App.Start())
            {
                Assert.Equal("Not Connected", app.Status);
                Logger.Plug("Freezer");
                app.On(() =>
                {
                    // 0x219 is WM_DEVICECHANGE, sent to the main form's handle.
                    Message change = Message.Create(app.Main.Handle, 0x219, new IntPtr(7), IntPtr.Zero);
                    // WndProc is protected on Form, so reflection calls it on the UI thread. It
                    // runs synchronously, so the status is already updated when On returns.
                    typeof(Form).GetMethod("WndProc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(app.Main, new object[] { change });
                    return 0;
                });
                Assert.Equal("Connect Success：Freezer", app.Status);
            }
        }

        [Fact]
        public void GraphWithMarkersTogglesTheMarkers()
        {
            Logger.Unplug();
            using (App app = App.Start())
            {
                DT_171H.Chart.UserControl_Chart chart = Dialogs.Control<DT_171H.Chart.UserControl_Chart>(app.Records, "userControl_Chart1");
                // The button is found by its text in the chart's first ToolStrip.
                ToolStripButton markers = app.On(() => chart.Controls.OfType<ToolStrip>().First().Items.OfType<ToolStripButton>().First(b => b.Text == "Graph with markers"));
                // Reads the symbol type of the first curve on the UI thread each time it is
                // called.
                Func<SymbolType> symbol = () => app.On(() => ((LineItem)Dialogs.Control<ZedGraph.ZedGraphControl>(chart, "zedGraphControl_chart").GraphPane.CurveList[0]).Symbol.Type);
                Assert.Equal(SymbolType.None, symbol());
                app.On(() => { markers.PerformClick(); return 0; });
                Assert.Equal(SymbolType.UserDefined, symbol());
                Assert.True(app.On(() => markers.Checked));
                app.On(() => { markers.PerformClick(); return 0; });
                Assert.Equal(SymbolType.None, symbol());
            }
        }

        [Fact]
        public void HelpChmShipsBesideTheProgram()
        {
            // Help opens Application.StartupPath\Help.chm through the shell; Mono 6.8 finds
            // xdg-open but never runs it, so only the file itself can be checked here.
            byte[] chm = File.ReadAllBytes(Path.Combine(Application.StartupPath, "Help.chm"));
            // A compiled HTML help file starts with the four ASCII bytes ITSF, so this checks the
            // file's kind, not only that it exists.
            Assert.Equal("ITSF", System.Text.Encoding.ASCII.GetString(chm, 0, 4));
        }

        [Fact]
        public void AboutShowsTitleAndVersion()
        {
            Logger.Unplug();
            using (App app = App.Start())
            {
                app.Click("About(&A)");
                DT_171H.FormAbout about = Dialogs.Form<DT_171H.FormAbout>();
                Label text = Dialogs.Control<Label>(about, "label_title");
                // The title label holds the product name and version on two lines separated by
                // CRLF.
                Assert.Equal("BRAREREL R6020\r\nVersion 1.0.0.0", about.Invoke(new Func<string>(() => text.Text)));
                // Closing the About form through Invoke keeps it from staying open while the App
                // is disposed.
                about.Invoke(new MethodInvoker(about.Close));
            }
        }
    }
}
