using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace AppTests
{
    /// <summary>
    /// The simulated logger of stubs/ (its state file) and the BLE dongle stand-in.
    /// </summary>
    public static class Logger
    {
        public static readonly string StatePath = Path.Combine(Path.GetTempPath(), "apptests-logger.state");
        public const string Time = "yyyy-MM-dd HH:mm:ss";

        static Logger()
        {
            Environment.SetEnvironmentVariable("LOGGER_STATE", StatePath);
        }

        /// <summary>Plugs the logger in; with records > 0 it holds that many and is stopped.</summary>
        public static DateTime Plug(string name = "Room 1", int interval = 60, int records = 0, double temp = 23.45, double hum = 56.78)
        {
            DateTime now = DateTime.Now;
            DateTime start = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second).AddSeconds(-interval * Math.Max(records, 1));
            string text = "name=" + name + "\ninterval=" + interval + "\nstart=" + start.ToString(Time) +
                "\nrecording=" + (records > 0 ? 0 : 1) + "\nstop=" + start.AddSeconds(interval * (records - 1)).ToString(Time) +
                "\ntemp=" + temp.ToString(CultureInfo.InvariantCulture) + "\nhum=" + hum.ToString(CultureInfo.InvariantCulture) + "\n";
            File.WriteAllText(StatePath, text);
            return start;
        }

        public static void Unplug()
        {
            File.Delete(StatePath);
        }

        public static string Read(string key)
        {
            return File.ReadAllLines(StatePath).Where(l => l.StartsWith(key + "=")).Select(l => l.Substring(key.Length + 1)).FirstOrDefault();
        }

        public static void Write(string key, string value)
        {
            File.WriteAllLines(StatePath, File.ReadAllLines(StatePath).Where(l => !l.StartsWith(key + "=")).Concat(new[] { key + "=" + value }).ToArray());
        }

        public static string Stubs
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
                return Path.Combine(dir.FullName, "stubs");
            }
        }

        /// <summary>Starts the dongle stand-in; returns it and the terminal it serves.</summary>
        public static Process Dongle(out string port)
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(Stubs, "dongle"), "40");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            Process dongle = Process.Start(info);
            port = dongle.StandardOutput.ReadLine();
            return dongle;
        }
    }

    /// <summary>
    /// The program's user settings (Properties.Settings, internal to it).
    /// </summary>
    public static class Settings
    {
        private static System.Configuration.ApplicationSettingsBase Default
        {
            get { return (System.Configuration.ApplicationSettingsBase)typeof(DT_171H.MainForm).Assembly.GetType("DT_171H.Properties.Settings").GetProperty("Default").GetValue(null); }
        }

        public static int Get(string name)
        {
            return (int)Default[name];
        }

        public static void Set(int samplerate, int max, int tempSort)
        {
            Default["realtime_Samplerate"] = samplerate;
            Default["realtime_Max"] = max;
            Default["temp_sort"] = tempSort;
        }
    }

    /// <summary>
    /// Answers the dialogs a user would: message boxes and file dialogs.
    /// </summary>
    public static class Dialogs
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        private static Form Find(Func<Form, bool> match, double seconds)
        {
            return (Form)App.Wait(() => Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(match), seconds);
        }

        private static string BoxText(Form form)
        {
            return form.GetType().Name == "MessageBoxForm" ? (string)form.GetType().GetField("msgbox_text", Private).GetValue(form) : null;
        }

        /// <summary>Waits for a message box holding text, answers it and returns its text.</summary>
        public static string Answer(string text, DialogResult result, double seconds = 15)
        {
            Form box = Find(f => (BoxText(f) ?? "").Contains(text), seconds);
            string shown = BoxText(box);
            box.Invoke(new MethodInvoker(() => box.DialogResult = result));
            // The code after the box runs before the UI thread handles this call, so a test goes on
            // from there and not from what an earlier step left.
            App.Wait(() => !box.Visible, seconds);
            Application.OpenForms.Cast<Form>().First(f => f.IsHandleCreated).Invoke(new MethodInvoker(() => { }));
            return shown;
        }

        public static T Form<T>(double seconds = 15) where T : Form
        {
            return (T)Find(f => f is T && f.Visible, seconds);
        }

        public static T Control<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, Private).GetValue(owner);
        }

        /// <summary>Types the path into the open or save dialog and presses its button.</summary>
        public static void ChooseFile(string path, double seconds = 15)
        {
            Form form = Find(f => f.GetType().Name == "DialogForm" && f.Visible, seconds);
            object dialog = form.GetType().GetField("owner", Private | BindingFlags.FlattenHierarchy).GetValue(form);
            ComboBox name = (ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(dialog);
            Button button = (Button)typeof(FileDialog).GetField("openSaveButton", Private).GetValue(dialog);
            form.Invoke(new MethodInvoker(() =>
            {
                name.Text = path;
                button.PerformClick();
            }));
        }
    }
}
