using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MainNamespace;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brisavio.Tests
{
    /// <summary>
    /// Starts the device stand-in on a free loopback port, points the client's settings at it through the client's
    /// own Profile (in a temporary XDG_DATA_HOME), and drives the main window as a user would.
    /// </summary>
    public class Harness : IDisposable
    {
        public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "brisavio-tests-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        public readonly MainForm Form;

        static Harness()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        }

        public Harness()
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Port = StartDevice();
            ZenraZo.ElladorProfile.GetProfile();
            ZenraZo.ElladorProfile.WriteZenraZotring("COMMS_TYPE", "1");
            ZenraZo.ElladorProfile.WriteZenraZotring("IP1", "127");
            ZenraZo.ElladorProfile.WriteZenraZotring("IP2", "0");
            ZenraZo.ElladorProfile.WriteZenraZotring("IP3", "0");
            ZenraZo.ElladorProfile.WriteZenraZotring("IP4", "1");
            ZenraZo.ElladorProfile.WriteZenraZotring("PORT_NUMBER", Port.ToString());
            Form = new MainForm();
            Form.Show();
        }

        /// <summary>
        /// Starts a device stand-in with the data of stubs/ElladorDevice/device.txt; gives its port
        /// </summary>
        public static int StartDevice()
        {
            return new ElladorDevice.Device(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.txt")).Listen(0);
        }

        public T Find<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true).Single();
        }

        public string Text(string label)
        {
            return Find<Label>(label).Text;
        }

        /// <summary>
        /// Starts a menu command, lets answer fill and close the modal dialog it opens, if any, and pumps messages
        /// until the Background is idle; any other modal dialog, such as an error's message box, fails the test
        /// </summary>
        public void Click(string menuItem, Action<Form> answer = null)
        {
            string unexpected = null;
            Form answered = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f != answered);
                if (dialog == null)
                    return;
                if (answer != null && answered == null)
                {
                    answered = dialog;
                    answer(dialog);
                    return;
                }
                unexpected = "a dialog was left open: " + dialog.Text;
                dialog.Close();
            };
            timer.Start();
            Form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.Cast<ToolStripItem>())
                .Single(i => i.Name == menuItem).PerformClick();
            Stopwatch time = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
            } while (Form.Worker.IsBusy && time.Elapsed.TotalSeconds < 60);
            Application.DoEvents();
            timer.Dispose();
            Assert.Null(unexpected);
            Assert.False(Form.Worker.IsBusy, menuItem + " did not end");
        }

        /// <summary>
        /// Answers a file dialog with a file name and its Open or Save button
        /// </summary>
        public static Action<Form> FileName(string path, string button)
        {
            return dialog =>
            {
                dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                dialog.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
            };
        }

        public void Download()
        {
            Click("DownloadLogsMenuItem");
            Assert.Equal(7, Find<ListBox>("LogList").Items.Count);
        }

        /// <summary>
        /// Chooses a log in the list of logs and gives the lines of its records as the window shows them
        /// </summary>
        public string[] Show(string title)
        {
            ListBox logs = Find<ListBox>("LogList");
            logs.SelectedItem = logs.Items.Cast<object>().Single(l => l.ToString() == title);
            return Find<ListBox>("RecordList").Items.Cast<object>().Select(r => r.ToString()).ToArray();
        }

        public void Dispose()
        {
            if (Form.Worker.Serial != null)
                Click("ReleaseCommsMenuItem");
            Form.Close();
            Form.Dispose();
        }
    }
}
