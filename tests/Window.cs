using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasyRootScript.Tests
{
    /// <summary>
    /// Drives Form1 as a user does: a temporary working folder with scripts, the window shown
    /// there, a script button clicked, open dialogs answered by pressing their buttons, and the
    /// log rows read off the list box.
    /// </summary>
    sealed class Window : IDisposable
    {
        static readonly Encoding SJIS = Encoding.GetEncoding("Shift_JIS");
        public readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string oldDir = Directory.GetCurrentDirectory();
        readonly string oldDevices = Environment.GetEnvironmentVariable("ADB_STUB_DEVICES");
        Form1 form;

        public Window()
        {
            Directory.CreateDirectory(Dir);
            Directory.SetCurrentDirectory(Dir);
        }

        /// <summary>Writes a script or data file into the working folder, lines joined by "\n".</summary>
        public Window Write(string name, params string[] lines)
        {
            File.WriteAllText(Path.Combine(Dir, name), string.Join("\n", lines), SJIS);
            return this;
        }

        /// <summary>The device lines the stand-in adb prints; null for its default single device.</summary>
        public string Devices
        {
            set { Environment.SetEnvironmentVariable("ADB_STUB_DEVICES", value); }
        }

        Form1 Form
        {
            get
            {
                if (form == null)
                {
                    form = new Form1();
                    form.Show();
                    Application.DoEvents();
                }
                return form;
            }
        }

        public List<Button> Buttons
        {
            get { return Find<Button>(Form).ToList(); }
        }

        public List<string> Log
        {
            get { return Find<ListBox>(Form).Single().Items.Cast<string>().ToList(); }
        }

        public int Progress
        {
            get { return Find<ProgressBar>(Form).Single().Value; }
        }

        /// <summary>
        /// Clicks the script's button and pumps messages until the script has ended. Each dialog
        /// that opens meanwhile is answered in turn by pressing its button with the given text, or
        /// closed unanswered where the text is null. Returns the log.
        /// </summary>
        public List<string> Run(string script, params string[] answers)
        {
            var queue = new Queue<string>(answers);
            var answered = new HashSet<Form>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (queue.Count == 0 || f is Form1 || !f.Visible || answered.Contains(f)) { continue; }
                    string text = queue.Peek();
                    Button b = Find<Button>(f).FirstOrDefault(x => x.Text.Replace("&", "") == text);
                    if (text == null ? f is CancelDlg : b == null) { continue; }
                    answered.Add(f);
                    queue.Dequeue();
                    f.BeginInvoke(text == null ? (Action)f.Close : b.PerformClick);
                }
            };
            timer.Start();
            Buttons.Single(b => b.Text == script).PerformClick();
            Pump(() => Ended);
            timer.Dispose();
            Assert.Empty(queue);
            return Log;
        }

        /// <summary>No script runs: the buttons are enabled and the cancel dialog is closed.</summary>
        public bool Ended
        {
            get { return Buttons.All(b => b.Enabled) && !Application.OpenForms.OfType<CancelDlg>().Any(); }
        }

        public static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                if (DateTime.Now > end) { throw new TimeoutException(); }
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T) { yield return (T)c; }
                foreach (T t in Find<T>(c)) { yield return t; }
            }
        }

        public void Dispose()
        {
            if (form != null) { form.Close(); form.Dispose(); }
            Environment.SetEnvironmentVariable("ADB_STUB_DEVICES", oldDevices);
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(Dir, true);
        }
    }
}
