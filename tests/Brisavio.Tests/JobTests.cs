using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BackgroundTask;
using LogListInterfaces;
using MainNamespace;
using Xunit;

namespace Brisavio.Tests
{
    /// <summary>
    /// One test a job, run from the main window against the device stand-in
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void CommsSettingsAreSavedAndReadBack()
        {
            using (Harness h = new Harness())
            {
                // The dialog is filled and confirmed inside Click's timer; Click fails the test if
                // any other modal dialog appears.
                h.Click("CommsSettingsMenuItem", dialog =>
                {
                    ((ComboBox)dialog.Controls["CommsType"]).SelectedIndex = 1;
                    ((NumericUpDown)dialog.Controls["IP1"]).Value = 127;
                    ((NumericUpDown)dialog.Controls["IP2"]).Value = 0;
                    ((NumericUpDown)dialog.Controls["IP3"]).Value = 0;
                    ((NumericUpDown)dialog.Controls["IP4"]).Value = 1;
                    ((NumericUpDown)dialog.Controls["PortNumber"]).Value = 10123;
                    ((Button)dialog.Controls["OKButton"]).PerformClick();
                });
                // A fresh Profile reads the INI the dialog wrote; the default 0 differs from each
                // value expected except through a real write of 0, so a missing key fails the
                // check.
                LandaNix.Profile profile = new LandaNix.Profile();
                Assert.Equal(1, profile.GetPrivateProfileInt("ELLADOR", "COMMS_TYPE", 0, "ELLADOR.INI"));
                Assert.Equal(127, profile.GetPrivateProfileInt("ELLADOR", "IP1", 0, "ELLADOR.INI"));
                Assert.Equal(1, profile.GetPrivateProfileInt("ELLADOR", "IP4", 0, "ELLADOR.INI"));
                Assert.Equal(10123, profile.GetPrivateProfileInt("ELLADOR", "PORT_NUMBER", 0, "ELLADOR.INI"));

                // a baud limit typed into the list's box is saved as typed
                h.Click("CommsSettingsMenuItem", dialog =>
                {
                    ((ComboBox)dialog.Controls["CommsType"]).SelectedIndex = 0;
                    ((ComboBox)dialog.Controls["BaudLimit"]).Text = "14400";
                    ((Button)dialog.Controls["OKButton"]).PerformClick();
                });
                // Another new Profile, so the value is read from the file again rather than from
                // the first reader.
                Assert.Equal(14400, new LandaNix.Profile().GetPrivateProfileInt("ELLADOR", "MAX_BAUD", 0, "ELLADOR.INI"));
            }
        }

        [Fact]
        public void ContactDeviceShowsItsTypeAndBuild()
        {
            using (Harness h = new Harness())
            {
                h.Click("ContactDeviceMenuItem");
                Assert.Equal("IP 127.0.0.1 port " + h.Port + ": DEVICE_GENBD build 456", h.Text("DeviceStatus"));
            }
        }

        [Fact]
        public void DownloadListsEveryLogWithItsRecords()
        {
            using (Harness h = new Harness())
            {
                // Download asserts seven logs listed; afterwards the status shows no device held,
                // while the info labels and data status describe where the data came from.
                h.Download();
                Assert.Equal("No device", h.Text("DeviceStatus"));
                Assert.Equal("DEVICE_GENBD build 456", h.Text("InfoLabel1"));
                Assert.Equal("Software 1.23  Serial number 4321  Card number 1234", h.Text("InfoLabel2"));
                Assert.Equal("Data from IP 127.0.0.1 port " + h.Port, h.Text("DataStatusLabel"));

                string[] parameters = h.Show("Parameter Log");
                Assert.Contains("907 Maximum values 160.0kV 10.00mA 1600W", parameters);
                Assert.Contains("1101 Extended Calibration format", parameters);
                Assert.Equal(3, h.Show("Warmup Log").Length);
                // Index 1 is the second error record; the whole line is compared, spacing
                // included.
                Assert.Equal(" 5/11/2026 10:30:00  16001U B 0  80.0kV   5.00mA  11   1 Generator over kV ", h.Show("Error Log")[1]);
                Assert.Equal(new[] { "    7 11 Generator over kV", "    3 4 Over kV from generator", "    2 64 System has reset", "    1 20 No Generator present signal seen" },
                    h.Show("Error Frequency"));
                // Activity records come newest first: 16:45:10 before 09:30:00 on the same day.
                Assert.Equal(new[] { "21/10/2026 16:45:10 Clear all logs", "21/10/2026 09:30:00 Change configuration to 5" }, h.Show("Activity Log").Take(2));
                // The kV buffers are numbered from 1, newest first: 6/11 comes before 5/11.
                Assert.Equal(new[] { "1  6/11/2026 14:12:30  1000Hz", "2  5/11/2026 10:30:00  1000Hz" }, h.Show("kV Cathode"));
                Assert.Equal(2, h.Show("mA Cathode").Length);
            }
        }

        [Fact]
        public void EnterBootloaderThenApplication()
        {
            using (Harness h = new Harness())
            {
                h.Click("EnterBootloaderMenuItem");
                Assert.EndsWith("DEVICE_BOOTLOADER build 456", h.Text("DeviceStatus"));
                h.Click("EnterApplicationMenuItem");
                Assert.EndsWith("DEVICE_GENBD build 456", h.Text("DeviceStatus"));
            }
        }

        [Fact]
        public void SavedLogsOpenAgain()
        {
            using (Harness h = new Harness())
            {
                h.Download();
                string[] titles = h.Find<ListBox>("LogList").Items.Cast<object>().Select(l => l.ToString()).ToArray();
                // Each title is selected in turn and its lines kept, so they can be compared after
                // the file is opened again.
                string[][] downloaded = titles.Select(h.Show).ToArray();
                string file = Path.Combine(Harness.DataHome, "saved.log");

                // FileName types the path into the dialog's drop-down box and presses the named
                // button.
                h.Click("SaveMenuItem", Harness.FileName(file, "Save"));
                h.Click("OpenMenuItem", Harness.FileName(file, "Open"));

                Assert.Equal("Data from " + file, h.Text("DataStatusLabel"));
                Assert.Equal(titles, h.Find<ListBox>("LogList").Items.Cast<object>().Select(l => l.ToString()));
                // the parameter list describes the error histogram as the file holds it: a line a count
                Func<string, bool> kept = line => !line.StartsWith("&F ");
                for (int i = 0; i < titles.Length; i++)
                    Assert.Equal(downloaded[i].Where(kept), h.Show(titles[i]).Where(kept));
                Assert.Contains("&F Error Frequency 4 of 1 entries used: field bits 320", h.Show("Parameter Log"));
            }
        }

        [Fact]
        public void BufferLogGraphs()
        {
            using (Harness h = new Harness())
            {
                h.Download();
                h.Show("kV Cathode");
                LogListInterface log = MainForm.DisplayedLog;

                // The trace should fall in the band x 0 to 420, y 75 to 240 of the 600 by 300
                // bitmap, and the top 75 rows should stay empty at the normal range.
                Bitmap graph = Draw(log);
                Assert.True(Marked(graph, 0, 0.25, 0.7, 0.8) > 100, "no trace");
                Assert.Equal(0, Marked(graph, 0, 0, 0.7, 0.25));

                // Index 1 is the histogram display; its heading should mark the top-left 60 by 15
                // pixels.
                h.Find<ComboBox>("DisplayTypeBox").SelectedIndex = 1;
                Assert.True(Marked(Draw(log), 0, 0, 0.1, 0.05) > 0, "no histogram heading");
                h.Find<ComboBox>("DisplayTypeBox").SelectedIndex = 0;

                // overlay the second record on the first: green, and the first stays the trace shown
                ListBox records = h.Find<ListBox>("RecordList");
                // Record 1 is chosen as the overlay, then record 0 is shown again, so the green
                // pixels can only come from the overlay.
                records.SelectedIndex = 1;
                h.Find<Button>("OverlayButton").PerformClick();
                records.SelectedIndex = 0;
                Bitmap overlaid = Draw(log);
                Assert.Contains(Color.Green.ToArgb(), Pixels(overlaid));
                // Drawing twice gives the same pixels, so drawing the overlay does not change what
                // the next draw shows.
                Assert.Equal(Pixels(overlaid), Pixels(Draw(log)));
                h.Find<Button>("ClearOverlayButton").PerformClick();

                // Index 2 is the blow-up: the base is the smallest sample and the range counts
                // both ends, so samples 100 to 160 give base 100 and range 61.
                h.Find<ComboBox>("RangeBox").SelectedIndex = 2;
                // Samples are the record's words after its WordsPerHeader header words.
                ushort[] samples = log.Records[0].data.Skip(log.WordsPerHeader).ToArray();
                Assert.Equal(samples.Min(), log.DisplayBase);
                Assert.Equal(samples.Max() - samples.Min() + 1, log.DisplayRange);
                Assert.True(Marked(Draw(log), 0, 0, 0.7, 0.25) > 0, "blow-up does not fill the graph");
                h.Find<ComboBox>("RangeBox").SelectedIndex = 0;

                // the mA buffers are 100 Hz: smoothing averages a tenth of a second of samples
                h.Show("mA Cathode");
                LogListInterface current = MainForm.DisplayedLog;
                Bitmap unsmoothed = Draw(current);
                // Smoothing must still leave a trace in the middle band yet change some pixel.
                h.Find<CheckBox>("SmoothingBox").Checked = true;
                Bitmap smoothed = Draw(current);
                Assert.True(Marked(smoothed, 0, 0.25, 0.7, 0.8) > 100, "no smoothed trace");
                Assert.NotEqual(Pixels(unsmoothed), Pixels(smoothed));

                // new data is shown as a plain graph in units, and the controls say so
                h.Find<ComboBox>("DisplayTypeBox").SelectedIndex = 1;
                h.Find<ComboBox>("UnitsBox").SelectedIndex = 1;
                // A new download should put display type, units and smoothing back to their first
                // settings.
                h.Download();
                Assert.Equal(0, h.Find<ComboBox>("DisplayTypeBox").SelectedIndex);
                Assert.Equal(0, h.Find<ComboBox>("UnitsBox").SelectedIndex);
                Assert.False(h.Find<CheckBox>("SmoothingBox").Checked);
                h.Show("kV Cathode");
                // With the controls reset, the kV graph matches the first one pixel for pixel.
                Assert.Equal(Pixels(graph), Pixels(Draw(MainForm.DisplayedLog)));
            }
        }

        static Bitmap Draw(LogListInterface log)
        {
            // A new Bitmap starts transparent, not white, so a zero count from Marked relies on
            // DrawLogGraph painting that area white.
            Bitmap b = new Bitmap(600, 300);
            using (Graphics g = Graphics.FromImage(b))
                log.DrawLogGraph(g, new Rectangle(0, 0, b.Width, b.Height));
            return b;
        }

        static int[] Pixels(Bitmap b)
        {
            // Row by row: index i gives x = i % 600 and y = i / 600, 180000 values for the 600 by
            // 300 bitmap.
            return Enumerable.Range(0, b.Width * b.Height).Select(i => b.GetPixel(i % b.Width, i / b.Width).ToArgb()).ToArray();
        }

        // The pixels that are not white in the part of the bitmap between the fractions given
        static int Marked(Bitmap b, double left, double top, double right, double bottom)
        {
            int n = 0;
            // Bounds are truncated to whole pixels and the right and bottom edges are excluded:
            // 0.7 of 600 stops before x = 420.
            for (int x = (int)(left * b.Width); x < (int)(right * b.Width); x++)
                for (int y = (int)(top * b.Height); y < (int)(bottom * b.Height); y++)
                    if (b.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
                        n++;
            return n;
        }

        [Fact]
        public void ErrorRecordLinksToTheKVBufferOfItsTime()
        {
            using (Harness h = new Harness())
            {
                h.Download();
                h.Show("Error Log");
                // Error record 1 is timed 5/11/2026 10:30:00, the time of the kV buffer at index
                // 1.
                h.Find<ListBox>("RecordList").SelectedIndex = 1;
                ListBox linked = h.Find<ListBox>("LinkedLogs");
                Assert.Equal(new[] { "kV Cathode", "mA Cathode" }, linked.Items.Cast<object>().Select(l => l.ToString()));

                linked.SelectedIndex = 0;
                Assert.Equal("kV Cathode", MainForm.DisplayedLog.ListTitle);
                // Following the link selects the buffer of the error's time, index 1, in the
                // record list and in the log.
                Assert.Equal(1, h.Find<ListBox>("RecordList").SelectedIndex);
                Assert.Equal(1, MainForm.DisplayedLog.RecordIndex);
            }
        }

        class PrintingBackground : Background
        {
            /// <summary>
            /// FirstPrintLine is read as the index of the next line to print.
            /// </summary>
            public int NextLine { get { return FirstPrintLine; } }
        }

        [Fact]
        public void PrintingATextLogGoesOnToTheNextPage()
        {
            using (Harness h = new Harness())
            {
                h.Download();
                h.Show("Parameter Log");
                // The log is handed over directly, so pages are printed without a printer or a
                // print dialog.
                PrintingBackground printer = new PrintingBackground { Log = MainForm.DisplayedLog };
                int count = MainForm.DisplayedLog.Count;

                Assert.True(PrintPage(printer));
                int linesPerPage = printer.NextLine;
                // The first page must hold at least one line and leave some for later pages.
                Assert.InRange(linesPerPage, 1, count - 1);
                bool more = PrintPage(printer);
                // The second page prints as many lines as the first, or stops at the end of the
                // log.
                Assert.Equal(Math.Min(2 * linesPerPage, count), printer.NextLine);
                for (int pages = 2; more; pages++)
                {
                    // A bound on pages, so a printer that never ends fails instead of looping.
                    Assert.True(pages < 10);
                    more = PrintPage(printer);
                }
                Assert.Equal(count, printer.NextLine);
            }
        }

        // Prints a page on a bitmap; true when there are more pages
        static bool PrintPage(Background printer)
        {
            using (Bitmap page = new Bitmap(850, 1100))
            using (Graphics g = Graphics.FromImage(page))
            {
                // Lines are laid out in the 750 by 400 margin area inside an 850 by 1100 page.
                PrintPageEventArgs e = new PrintPageEventArgs(g, new Rectangle(50, 50, 750, 400), new Rectangle(0, 0, 850, 1100), null);
                // Called as a PrintPage handler would be; HasMorePages in the event arguments
                // reports whether another page follows.
                printer.PrintPageMethod(printer, e);
                return e.HasMorePages;
            }
        }
    }
}
