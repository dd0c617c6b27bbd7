/*
 * Tests for the DataLogger Setup dialog. The shared Setup helper fills the form and presses a
 * button, and UsbTests can use it too. OK must store the real-time settings, and the logger must
 * be restarted with the new name and interval, which a second App then reads back by downloading.
 * Cancel must leave both the settings and the logger state file exactly as they were.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using DT_171H;
using Xunit;

namespace AppTests
{
    public class SetupTests
    {
        /// <summary>Opens DataLogger Setup, fills it in and presses OK or Cancel.</summary>
        public static downLoadSetting Setup(App app, string name, int interval, int rate, int max, int unit, bool ok)
        {
            app.Click("DataLogger Setup");
            downLoadSetting setup = Dialogs.Form<downLoadSetting>();
            // Invoke runs the field updates on the dialog's thread and waits for them, so every
            // value is in place before a button is pressed.
            setup.Invoke(new MethodInvoker(() =>
            {
                Dialogs.Control<TextBox>(setup, "textBox_name").Text = name;
                Dialogs.Control<NumericUpDown>(setup, "numericUpDown_interval").Value = interval;
                Dialogs.Control<NumericUpDown>(setup, "numericUpDown_rate").Value = rate;
                Dialogs.Control<NumericUpDown>(setup, "numericUpDown_max").Value = max;
                Dialogs.Control<ComboBox>(setup, "comboBox_unit").SelectedIndex = unit;
            }));
            // BeginInvoke does not wait for the click, so OK or Cancel can close the dialog while
            // the caller polls the returned form.
            setup.BeginInvoke(new MethodInvoker(Dialogs.Control<Button>(setup, ok ? "button_ok" : "button_cancel").PerformClick));
            return setup;
        }

        [Fact]
        public void SetupSavesTheSettingsAndRestartsTheLoggerWithItsNameAndInterval()
        {
            // The arguments are sample rate, maximum and temperature sort, as the Settings.Get
            // checks in both tests show.
            Settings.Set(1, 1000, 0);
            Logger.Plug("Old name", interval: 600, records: 50);
            using (App app = App.Start())
            {
                downLoadSetting setup = Setup(app, "Lab 7", 2, 3, 40, 1, true);
                // A closed dialog may be either disposed or only hidden, so both count as done.
                App.Wait(() => setup.IsDisposed || !setup.Visible, 10);
                DateTime now = DateTime.Now;
                Assert.Equal(3, Settings.Get("realtime_Samplerate"));
                Assert.Equal(40, Settings.Get("realtime_Max"));
                Assert.Equal(1, Settings.Get("temp_sort"));
                Assert.Equal("2", Logger.Read("interval"));
                Assert.Equal("1", Logger.Read("recording"));
                DateTime start = DateTime.ParseExact(Logger.Read("start"), Logger.Time, CultureInfo.InvariantCulture);
                // Start must be the moment OK was pressed, within 5 seconds.
                Assert.InRange((now - start).TotalSeconds, 0, 5);

                // A second App opened while the first is still running must report the new name
                // from the logger.
                using (App again = App.Start())
                {
                    Assert.Equal("Connect Success：Lab 7", again.Status);
                    // Waits until 4.5 s after start. With a 2 s interval, records exist at 0, 2
                    // and 4 s, and (4.5 / 2) truncated to 2, plus 1, expects 3 rows.
                    Thread.Sleep(Math.Max(0, 4500 - (int)(DateTime.Now - start).TotalMilliseconds));
                    UsbTests.Download(again, (int)((DateTime.Now - start).TotalSeconds / 2) + 1);
                    Assert.Equal(start.ToString("MM/dd/yyyy HH:mm:ss"), again.Row(1, 0)[3]);
                    Assert.Equal(start.AddSeconds(2).ToString("MM/dd/yyyy HH:mm:ss"), again.Row(1, 1)[3]);
                    Assert.Equal("Lab 7", again.Records.deviceName);
                }
            }
        }

        [Fact]
        public void CancelChangesNothing()
        {
            Settings.Set(1, 1000, 0);
            Logger.Plug("Old name", interval: 600, records: 50);
            // Exact text of the state file, so any write by Cancel would show up.
            string before = System.IO.File.ReadAllText(Logger.StatePath);
            using (App app = App.Start())
            {
                downLoadSetting setup = Setup(app, "Lab 7", 2, 3, 40, 1, false);
                App.Wait(() => setup.IsDisposed || !setup.Visible, 10);
                Assert.Equal(before, System.IO.File.ReadAllText(Logger.StatePath));
                Assert.Equal(1, Settings.Get("realtime_Samplerate"));
                Assert.Equal(0, Settings.Get("temp_sort"));
            }
        }
    }
}
