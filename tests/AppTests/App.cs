using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DT_171H;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AppTests
{
    /// <summary>
    /// The program as a user starts it: Program.Main, driven through its buttons and menus. Every
    /// start runs on one UI thread, since Mono's X11 driver hangs when two threads draw; each
    /// Program.Main runs its message loop inside the one before. A finished test hides its window
    /// rather than closing it: the program's status thread outlives the window and would fail on a
    /// closed one, which ends the process.
    /// </summary>
    public sealed class App : IDisposable
    {
        public MainForm Main;
        private static Form ui;

        /// <summary>Mono's registry store for the machine keys, file types among them.</summary>
        public static readonly string Registry = Path.Combine(Path.GetTempPath(), "apptests-registry");

        static App()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
            ManualResetEvent ready = new ManualResetEvent(false);
            Form form = null;
            Thread thread = new Thread(() =>
            {
                form = new Form();
                IntPtr handle = form.Handle;
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            ui = form;
        }

        public static App Start(params string[] args)
        {
            App app = new App();
            MethodInfo main = typeof(MainForm).Assembly.GetType("DT_171H.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            MainForm[] before = Application.OpenForms.OfType<MainForm>().ToArray();
            ui.BeginInvoke(new MethodInvoker(() => main.Invoke(null, new object[] { args })));
            app.Main = (MainForm)Wait(() => Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => !before.Contains(f) && f.Visible && f.IsHandleCreated), 20);
            Wait(() => app.Status != "Disconnected", 10);
            return app;
        }

        public static object Wait(Func<object> found, double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                object o = found();
                if (o != null && !false.Equals(o)) return o;
                if (DateTime.Now > end) throw new TimeoutException();
                Thread.Sleep(100);
            }
        }

        public T On<T>(Func<T> f)
        {
            return (T)Main.Invoke(f);
        }

        public T Get<T>(string field)
        {
            return (T)typeof(MainForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Main);
        }

        public RealTimeForm Records
        {
            get { return Get<RealTimeForm>("realForm"); }
        }

        public string Status
        {
            get { return On(() => Get<ToolStripLabel>("toolStripLabel_status").Text); }
        }

        public int Rows(int view)
        {
            return On(() => (view == 0 ? Records.dataGridView1 : Records.dataGridView2).Rows.Count);
        }

        public string[] Row(int view, int index)
        {
            return On(() => (view == 0 ? Records.dataGridView1 : Records.dataGridView2).Rows[index].Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)).ToArray());
        }

        /// <summary>Clicks a toolbar button or menu item by its text, without waiting for what it opens.</summary>
        public void Click(string text)
        {
            ToolStripItem item = On(() => Main.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>())
                .SelectMany(i => new[] { i }.Concat(i is ToolStripMenuItem ? ((ToolStripMenuItem)i).DropDownItems.Cast<ToolStripItem>() : new ToolStripItem[0]))
                .First(i => i.Text == text));
            Main.BeginInvoke(new MethodInvoker(item.PerformClick));
        }

        public void Dispose()
        {
            Main.Invoke(new MethodInvoker(() =>
            {
                foreach (string stop in new[] { "AbortSendAndRevThread", "AbortDownloadThread" })
                    typeof(MainForm).GetMethod(stop, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Main, null);
                Main.disableBluetooth();
                Records.isFileSave = true;
                Main.Hide();
            }));
            Thread.Sleep(300);
        }
    }
}
