/*
 * USB logger tests for live reading and download. Live reading must add grid rows, chart points
 * and autosaved CSV lines and stop at the configured maximum. It must also stop on a second click
 * and stop when the logger is unplugged. Download must return every stored record from its start
 * time at the logger's interval, end early when the logger has no more packets, and say so when
 * the logger is empty. The Download helper is shared by other test classes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DT_171H;
using Xunit;

namespace AppTests
{
    public class UsbTests
    {
        /// <summary>
        /// Same format as the grid's time column.
        /// </summary>
        private const string Time = "MM/dd/yyyy HH:mm:ss";

        [Fact]
        public void LiveReadingAddsRowsChartAndCsvAndStopsAtTheMaximum()
        {
            // A maximum of 3 live rows, with temperature sort 1 showing Celsius.
            Settings.Set(1, 3, 1);
            Logger.Plug(temp: 21.5, hum: 40.2);
            using (App app = App.Start())
            {
                app.Click("Real-time");
                App.Wait(() => app.Rows(0) == 3, 20);
                // Waits past two more samples to show that no fourth row arrives.
                Thread.Sleep(2500);
                Assert.Equal(3, app.Rows(0));
                Assert.Equal(new[] { "1", "21.5", "40.2" }, app.Row(0, 0).Take(3));
                Assert.Equal(3, app.On(() => Dialogs.Control<DT_171H.Chart.UserControl_Chart>(app.Records, "userControl_Chart1").Controls.OfType<ZedGraph.ZedGraphControl>().First().GraphPane.CurveList[0].Points.Count));

                // The live CSV is autosaved under RecordData beside the program, named after the
                // record view's autoSaveName.
                string[] csv = File.ReadAllLines(Path.Combine(Application.StartupPath, "RecordData", app.Records.autoSaveName + ".csv"));
                Assert.Equal("Number,Temp(C),Hum(%RH),Time", csv[0]);
                Assert.Equal(string.Join(",", app.Row(0, 2)), csv[3]);
                // One header line plus the 3 rows.
                Assert.Equal(4, csv.Length);
            }
        }

        [Fact]
        public void SecondClickStopsLiveReadingInFahrenheit()
        {
            Settings.Set(1, 1000, 0);
            Logger.Plug(temp: 21.5, hum: 40.2);
            using (App app = App.Start())
            {
                app.Click("Real-time");
                App.Wait(() => app.Rows(0) >= 1, 10);
                // Declining the download leaves live reading on, so the next click stops it.
                app.Click("Download");
                Dialogs.Answer("Download  will stop", DialogResult.No);
                app.Click("Real-time");
                // Lets a reading already in progress land before the row count is taken. An
                // unchanged count 2.5 s later shows that reading stopped.
                Thread.Sleep(1500);
                int rows = app.Rows(0);
                Thread.Sleep(2500);
                Assert.Equal(rows, app.Rows(0));
                // Temperature sort 0 shows Fahrenheit: 21.5 × 9 / 5 + 32 = 70.7.
                Assert.Equal("70.7", app.Row(0, 0)[1]);
                Assert.StartsWith("Number,Temp(F)", File.ReadAllLines(Path.Combine(Application.StartupPath, "RecordData", app.Records.autoSaveName + ".csv"))[0]);
            }
        }

        [Fact]
        public void UnpluggingDuringLiveReadingShowsNotConnected()
        {
            Settings.Set(1, 1000, 1);
            Logger.Plug();
            using (App app = App.Start())
            {
                app.Click("Real-time");
                App.Wait(() => app.Rows(0) >= 1, 10);
                Logger.Unplug();
                App.Wait(() => app.Status == "Not Connected", 10);
                int rows = app.Rows(0);
                Thread.Sleep(2500);
                // No rows are added after the disconnect.
                Assert.Equal(rows, app.Rows(0));
            }
        }

        /// <summary>Downloads through the Download button and its question; returns when the progress window is gone.</summary>
        public static void Download(App app, int rows)
        {
            // Answering Yes to the question starts the download, then the helper waits up to 30 s
            // for exactly the expected rows in grid 1 and for the progress window to close.
            app.Click("Download");
            Dialogs.Answer("Download  will stop", DialogResult.Yes);
            App.Wait(() => app.Rows(1) == rows, 30);
            App.Wait(() => !Application.OpenForms.OfType<downProcessForm>().Any(f => f.Visible), 10);
        }

        [Theory]
        [InlineData(100, 1)]
        [InlineData(30, 0)]
        [InlineData(7, 1)]
        public void DownloadGivesEveryRecordFromStartAtTheInterval(int records, int tempSort)
        {
            Settings.Set(1, 1000, tempSort);
            // Plug returns the time of the first stored record, and each later record is 90 s
            // after the previous one.
            DateTime start = Logger.Plug(interval: 90, records: records, temp: 20, hum: 55);
            using (App app = App.Start())
            {
                Download(app, records);
                // 20 °C shows as 68.0 °F, and the second record's 20.1 °C shows as 68.2 °F after
                // rounding 68.18.
                Assert.Equal(new[] { "1", tempSort == 0 ? "68.0" : "20.0", "55.0", start.ToString(Time) }, app.Row(1, 0));
                Assert.Equal(new[] { "2", tempSort == 0 ? "68.2" : "20.1", "55.0", start.AddSeconds(90).ToString(Time) }, app.Row(1, 1));
                // The last row is at start + 90 × (records − 1), for example 8910 s for 100
                // records.
                Assert.Equal(start.AddSeconds(90 * (records - 1)).ToString(Time), app.Row(1, records - 1)[3]);
                Assert.Equal(1, app.On(() => app.Records.ItemSortIndex));
                Assert.Equal(records, app.Records.dataList_download.Count);
                // The download question warns that recording stops, and afterwards the logger's
                // recording flag is 0.
                Assert.Equal("0", Logger.Read("recording"));
            }
        }

        [Fact]
        public void DownloadEndsWhenTheLoggerHasNoMorePackets()
        {
            Settings.Set(1, 1000, 1);
            DateTime start = Logger.Plug(interval: 60, records: 6000);
            using (App app = App.Start())
            {
                app.Click("Download");
                Dialogs.Answer("Download  will stop", DialogResult.Yes);
                // At least 15 rows shows the download is under way before the logger is cut short.
                App.Wait(() => app.Rows(1) >= 15, 30);
                // The logger now holds 30 records, so packets from 3 on are answered 3F 03 00 00 A1.
                Logger.Write("stop", start.AddSeconds(60 * 29).ToString(Logger.Time));
                App.Wait(() => !Application.OpenForms.OfType<downProcessForm>().Any(f => f.Visible), 10);
                // Fewer than 6000 rows means the download ended when packets ran out, not at the
                // count first reported.
                Assert.True(app.Rows(1) < 6000);
            }
        }

        [Fact]
        public void DownloadOfAnEmptyLoggerSaysSo()
        {
            Logger.Plug();
            // A start time an hour ahead leaves no stored records.
            Logger.Write("start", DateTime.Now.AddHours(1).ToString(Logger.Time));
            using (App app = App.Start())
            {
                app.Click("Download");
                Dialogs.Answer("Download  will stop", DialogResult.Yes);
                Dialogs.Answer("Not Download data!", DialogResult.OK);
                Thread.Sleep(500);
                Assert.Equal(0, app.Rows(1));
                // No progress window is left visible, and no rows are added.
                Assert.False(Application.OpenForms.OfType<downProcessForm>().Any(f => f.Visible));
            }
        }
    }
}
