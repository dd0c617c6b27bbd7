/*
 * Drives the program through its Bluetooth path against the simulated logger and a simulated
 * dongle on a pseudo-terminal. Dongle opens the connect dialog, types in the dongle's port and
 * waits for the logger to be listed. Connect then waits until both the main window and the dialog
 * report "Bluetooth Connected". BluetoothTests shares one connected Dongle across its tests
 * through a class fixture, so each test plugs in the logger state and settings it needs.
 * BluetoothLinkTests builds a fresh Dongle per test to check failed links and disconnecting.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DT_171H;
using Xunit;

namespace AppTests
{
    /// <summary>
    /// The program with the dongle stand-in on a pseudo-terminal: File > Bluetooth, the port typed in,
    /// Open, the logger found; Connect when asked.
    /// </summary>
    public sealed class Dongle : IDisposable
    {
        public App App;
        public Form_COMConnect Form;
        private Process process;

        public Dongle()
        {
            // Unplugs before App.Start, so the program comes up with no USB logger; the logger is
            // plugged in only after the start.
            Logger.Unplug();
            App = App.Start();
            Logger.Plug("Blue room", temp: 19.5, hum: 61.2);
            string port;
            // The dongle process prints its terminal path as its first output line, and that path
            // is what gets typed into the dialog.
            process = Logger.Dongle(out port);
            App.Click("Bluetooth");
            Form = Dialogs.Form<Form_COMConnect>();
            Form.Invoke(new MethodInvoker(() =>
            {
                Dialogs.Control<ComboBox>(Form, "comboBox_port").Text = port;
                Dialogs.Control<Button>(Form, "button_open").PerformClick();
            }));
            // Scanning through the dongle can be slow, so the wait for a listed logger is allowed
            // 30 seconds.
            App.Wait(() => Found.Length > 0, 30);
        }

        public string[] Found
        {
            get { return (string[])Form.Invoke(new Func<string[]>(() => Dialogs.Control<ListBox>(Form, "listBox_blue").Items.Cast<string>().ToArray())); }
        }

        public string State
        {
            get { return (string)Form.Invoke(new Func<string>(() => Dialogs.Control<Label>(Form, "label_status").Text)); }
        }

        public void Press(string button)
        {
            // Uses BeginInvoke rather than Invoke, because a button may open a modal box and
            // Invoke would block until that box closed.
            Form.BeginInvoke(new MethodInvoker(Dialogs.Control<Button>(Form, button).PerformClick));
        }

        public Dongle Connect()
        {
            Press("button_connect");
            App.Wait(() => App.Status == "Bluetooth Connected" && State == "Bluetooth Connected", 15);
            return this;
        }

        public void Dispose()
        {
            // App.Dispose first stops the program's threads and Bluetooth and hides the main
            // window; after that the dialog is closed and the dongle process killed.
            App.Dispose();
            Form.Invoke(new MethodInvoker(Form.Close));
            process.Kill();
        }
    }

    public class BluetoothTests : IClassFixture<BluetoothTests.Linked>
    {
        public sealed class Linked : IDisposable
        {
            /// <summary>
            /// Created once per test class, so every BluetoothTests fact runs over this same link,
            /// one test after another.
            /// </summary>
            public Dongle Dongle = new Dongle().Connect();

            public void Dispose()
            {
                Dongle.Dispose();
            }
        }

        private readonly Dongle dongle;
        private App app
        {
            get { return dongle.App; }
        }

        public BluetoothTests(Linked linked)
        {
            dongle = linked.Dongle;
        }

        [Fact]
        public void ConnectListsTheLoggerAndReachesBluetoothConnected()
        {
            Assert.Equal(new[] { "B4 4E 2C 32 5A 0C" }, dongle.Found);
            Assert.Equal(CONNECTTYPE.CON_BLUETOOTH, app.Get<CONNECTTYPE>("Connect_Mode"));
            // Waits a second to check that the status stays connected rather than dropping back.
            Thread.Sleep(1000);
            Assert.Equal("Bluetooth Connected", app.Status);
        }

        [Fact]
        public void LiveReadingOverBluetooth()
        {
            // Sets one live sample per second, at most 1000 rows, and unit index 1 (°C).
            Settings.Set(1, 1000, 1);
            app.Click("Real-time");
            App.Wait(() => app.Rows(0) >= 2, 20);
            // The second click turns live reading off again.
            app.Click("Real-time");
            // The first three cells are the row number, the temperature and the humidity given to
            // Plug.
            Assert.Equal(new[] { "1", "19.5", "61.2" }, app.Row(0, 0).Take(3));
            Thread.Sleep(1500);
        }

        [Fact]
        public void DownloadOverBluetooth()
        {
            Settings.Set(1, 1000, 1);
            // Plug returns now minus 32 × 120 s, so record 32 is stamped start + 31 × 120 s =
            // start + 3720 s.
            DateTime start = Logger.Plug("Blue room", interval: 120, records: 32, temp: 15, hum: 70);
            UsbTests.Download(app, 32);
            Assert.Equal(new[] { "1", "15.0", "70.0", start.ToString("MM/dd/yyyy HH:mm:ss") }, app.Row(1, 0));
            Assert.Equal(new[] { "32", "15.1", "70.0", start.AddSeconds(120 * 31).ToString("MM/dd/yyyy HH:mm:ss") }, app.Row(1, 31));
            // Plugging with records > 0 leaves the logger stopped, and the download must leave it
            // stopped.
            Assert.Equal("0", Logger.Read("recording"));
            // Save writes this rate as the file's interval.
            Assert.Equal(120, app.Get<double>("rate"));
        }

        [Fact]
        public void LiveReadingAfterADownloadOverBluetooth()
        {
            Settings.Set(1, 1000, 1);
            Logger.Plug("Blue room", interval: 60, records: 20, temp: 15, hum: 70);
            UsbTests.Download(app, 20);
            app.Click("Real-time");
            App.Wait(() => app.Rows(0) >= 2, 20);
            app.Click("Real-time");
            // The live readings are not taken for download packets.
            Assert.Equal(20, app.Rows(1));
            Thread.Sleep(1500);
        }

        [Fact]
        public void DownloadDuringLiveReadingOverBluetoothStopsTheLiveReading()
        {
            Settings.Set(1, 1000, 1);
            app.Click("Real-time");
            App.Wait(() => app.Rows(0) >= 2, 20);
            // The logger is re-plugged with records while live reading runs, so the download has
            // to take over the link.
            DateTime start = Logger.Plug("Blue room", interval: 60, records: 20, temp: 15, hum: 70);
            UsbTests.Download(app, 20);
            Assert.Equal(new[] { "20", "15.9", "70.0", start.AddSeconds(60 * 19).ToString("MM/dd/yyyy HH:mm:ss") }, app.Row(1, 19));
            int rows = app.Rows(0);
            // At one sample per second, 2.5 s would add rows if live reading were still running,
            // so an unchanged count shows it stopped.
            Thread.Sleep(2500);
            Assert.Equal(rows, app.Rows(0));
        }

        [Fact]
        public void CancelStopsADownloadOverBluetooth()
        {
            Logger.Plug("Blue room", interval: 60, records: 150, temp: 15, hum: 70);
            app.Click("Download");
            // Answering Yes to the stop prompt lets the download begin.
            Dialogs.Answer("Download  will stop", DialogResult.Yes);
            // Waits for at least 15 of the 150 rows, so Cancel lands in the middle of the
            // transfer.
            App.Wait(() => app.Rows(1) >= 15, 20);
            downProcessForm progress = Dialogs.Form<downProcessForm>();
            progress.Invoke(new MethodInvoker(Dialogs.Control<Button>(progress, "button_cancel").PerformClick));
            // Gives the cancel time to take effect before the row count is sampled.
            Thread.Sleep(500);
            int rows = app.Rows(1);
            // Long enough for the logger's remaining packets to arrive.
            Thread.Sleep(2500);
            Assert.Equal(rows, app.Rows(1));
            // Fewer than 150 rows shows the transfer ended before the last record.
            Assert.True(rows < 150);
            // No error box from packets parsed for the closed progress window.
            Assert.False(Application.OpenForms.Cast<Form>().ToArray().Any(f => f.Visible && f.GetType().Name == "MessageBoxForm"));
        }

        [Fact]
        public void SetupOverBluetoothWritesTheLoggerName()
        {
            downLoadSetting setup = SetupTests.Setup(app, "Blue lab", 5, 1, 1000, 1, true);
            // The program shows each frame that comes while the setting is acknowledged: the
            // write response, then the logger's reply.
            Assert.Equal("04 FF 06 13 05 00 00 00 00", Dialogs.Answer("04 FF 06 13", DialogResult.OK, 20));
            Assert.EndsWith("3F 03 00 00 03", Dialogs.Answer("04 FF 0D 1B", DialogResult.OK, 20));
            // The dialog closes only after its send thread ends, so the test waits for that before
            // reading the logger state.
            App.Wait(() => setup.IsDisposed || !setup.Visible, 20);
            // The name and interval are read back from the simulated logger's state file, which
            // shows the frame reached the logger.
            Assert.Equal("Blue lab", Logger.Read("name"));
            Assert.Equal("5", Logger.Read("interval"));
        }
    }

    public class BluetoothLinkTests
    {
        [Fact]
        public void LinkToALoggerThatIsGoneFails()
        {
            using (Dongle dongle = new Dongle())
            {
                // Changes the logger's address after the scan, so the listed device can no longer
                // be reached and Connect fails.
                Logger.Write("addr", "11:22:33:44:55:66");
                dongle.Press("button_connect");
                Dialogs.Answer("Establish fail!", DialogResult.OK);
                App.Wait(() => dongle.State == "Not connected", 5);
                // A failed link leaves the connection mode at USB HID.
                Assert.Equal(CONNECTTYPE.CON_USB_HID, dongle.App.Get<CONNECTTYPE>("Connect_Mode"));
            }
        }

        [Fact]
        public void DisconnectClosesThePort()
        {
            using (Dongle dongle = new Dongle().Connect())
            {
                // Keeps the port object before disconnecting, so its closed state can still be
                // checked afterwards.
                SerialPort port = dongle.App.Main.sport;
                dongle.Press("button_disconnect");
                App.Wait(() => !port.IsOpen, 5);
                Assert.Equal("Not connected", dongle.State);
                // Disconnecting also empties the list of found devices.
                Assert.Empty(dongle.Found);
                // No USB logger is plugged in, so the main window is no longer linked.
                App.Wait(() => dongle.App.Status == "Not Connected", 1);
            }
        }
    }
}
