/*
 * Tests that record files round-trip through the UI. A downloaded set is saved with Save and
 * reopened in a fresh App with Open. A file named on the command line loads at start, and a file
 * without the record header is refused. Closing with unsaved live rows asks first and then writes
 * the file. Each test sets up Settings and the Logger, drives App and Dialogs from the test
 * thread, and uses App.Wait to poll for results that the UI thread produces.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AppTests
{
    public class FileTests
    {
        /// <summary>
        /// Builds a per-test path in the temp folder with the .IMTR extension and deletes any file
        /// already there, so a leftover from an earlier run can't satisfy a later existence or
        /// content check.
        /// </summary>
        private static string NewFile(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), name + ".IMTR");
            File.Delete(path);
            return path;
        }

        [Fact]
        public void SavedDownloadReopensThroughOpen()
        {
            // Sample rate 1, maximum 1000 and temperature sort 1, which the download tests show as
            // Celsius.
            Settings.Set(1, 1000, 1);
            Logger.Plug("Store", interval: 30, records: 20, temp: 18);
            string path = NewFile("saved");
            string[][] rows;
            using (App app = App.Start())
            {
                UsbTests.Download(app, 20);
                // A fresh download counts as unsaved until Save completes.
                Assert.False(app.Records.isFileSave);
                // Snapshot of the download grid (grid 1) taken before saving, compared later
                // against the reopened file.
                rows = Enumerable.Range(0, 20).Select(i => app.Row(1, i)).ToArray();
                app.Click("Save");
                Dialogs.ChooseFile(path);
                // Save runs after the file dialog closes, so the test polls the saved flag instead
                // of checking at once.
                App.Wait(() => app.Records.isFileSave, 10);
            }
            // With no logger attached, the second App can only get its rows from the file.
            Logger.Unplug();
            using (App app = App.Start())
            {
                app.Click("Open");
                Dialogs.ChooseFile(path);
                App.Wait(() => app.Rows(1) == 20, 10);
                Assert.Equal(rows, Enumerable.Range(0, 20).Select(i => app.Row(1, i)).ToArray());
                Assert.Equal("Store", app.Records.deviceName);
                // The interval the logger was plugged with (30) comes back as the rate, so the
                // file carries it along with the device name.
                Assert.Equal(30, app.Records.rate);
                // The second curve of the download chart must hold one point per reopened row, so
                // Open also redraws the chart.
                Assert.Equal(20, app.On(() => Dialogs.Control<DT_171H.Chart.UserControl_Chart>(app.Records, "userControl_Chart2").Controls.OfType<ZedGraph.ZedGraphControl>().First().GraphPane.CurveList[1].Points.Count));
            }
        }

        [Fact]
        public void FileOnTheCommandLineOpensOnceTheLoggerIsFoundAndAForeignFileIsRefused()
        {
            string path = NewFile("argument");
            // Times are written in the same month/day/year 24-hour format the grid shows, so the
            // row text can be compared directly.
            string time = new DateTime(2026, 12, 1, 8, 0, 0).ToString("MM/dd/yyyy HH:mm:ss");
            // A minimal record file: the .IMTR header, the device name, an interval, then one
            // "number,temp,hum,time" line per record.
            File.WriteAllLines(path, new[] { ".IMTR", "Cellar", "120", "1,12.5,80.0," + time, "2,12.6,80.1," + time });
            string foreign = NewFile("foreign");
            // Only a CSV header line, with no .IMTR first line.
            File.WriteAllText(foreign, "Number,Temp(C),Hum(%RH),Time\r\n");
            Logger.Plug();
            // The file type cannot be registered: a file stands where its registry key goes.
            string key = Path.Combine(App.Registry, "ClassesRoot", ".imtr");
            // CreateDirectory followed by a recursive Delete clears any key directory that is
            // already there, so the file can take its place.
            Directory.CreateDirectory(key);
            Directory.Delete(key, true);
            File.WriteAllText(key, "");
            try
            {
                using (App app = App.Start(path))
                {
                    // The file passed as an argument loads only after the logger is found, so the
                    // test waits for its two rows.
                    App.Wait(() => app.Rows(1) == 2, 10);
                    Assert.Equal(new[] { "2", "12.6", "80.1", time }, app.Row(1, 1));
                    Assert.Equal("Cellar", app.Records.deviceName);

                    app.Click("Open(&O)");
                    Dialogs.ChooseFile(foreign);
                    // Answer returns the message text, and this one must name the file as not a
                    // record file.
                    Assert.Contains("is not a record file", Dialogs.Answer("record file", DialogResult.OK));
                    // After the refusal the rows and device name from the command-line file must
                    // stay loaded.
                    Assert.Equal(2, app.Rows(1));
                    Assert.Equal("Cellar", app.Records.deviceName);
                }
            }
            finally
            {
                // Removing the blocking file lets later tests register the file type again.
                File.Delete(key);
            }
        }

        [Fact]
        public void ClosingWithUnsavedLiveRecordsAsksAndYesSaves()
        {
            // A maximum of 2 stops live reading after two rows, so the saved file ends up with 3
            // header lines plus 2 records.
            Settings.Set(1, 2, 1);
            Logger.Plug("Live", temp: 22, hum: 45);
            string path = NewFile("closing");
            using (App app = App.Start())
            {
                app.Click("Real-time");
                App.Wait(() => app.Rows(0) == 2, 10);
                // Keeps the window after the question and the save (see App).
                app.On(() => { app.Main.FormClosing += (s, e) => e.Cancel = true; return 0; });
                // BeginInvoke queues Close on the UI thread without waiting, so this thread is
                // free to answer the modal save question that Close raises.
                app.Main.BeginInvoke(new MethodInvoker(app.Main.Close));
                Dialogs.Answer("Do you want to save the record data", DialogResult.Yes);
                Dialogs.ChooseFile(path);
                // Polls until the file exists and has all 5 lines, because the save finishes on
                // the UI thread after the dialog returns.
                App.Wait(() => File.Exists(path) && File.ReadAllLines(path).Length == 5, 10);
                string[] lines = File.ReadAllLines(path);
                // The third header line is 1, the sample rate given to Settings.Set.
                Assert.Equal(new[] { ".IMTR", "Live", "1" }, lines.Take(3));
                Assert.StartsWith("1,22.0,45.0,", lines[3]);
            }
        }
    }
}
