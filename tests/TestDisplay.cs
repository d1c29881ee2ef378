using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The display the WinForms tests open their windows on: the one in DISPLAY, else one Xvfb
    /// started for the test run.
    /// </summary>
    static class TestDisplay
    {
        static readonly object _Lock = new object();
        static Process _Xvfb;

        static void Open()
        {
            lock (_Lock)
            {
                if (Environment.OSVersion.Platform != PlatformID.Unix || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                    return;
                // Xvfb picks a free display and writes its number to standard output; the shell stops
                // it when this process ends and so closes the shell's input.
                _Xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"Xvfb -displayfd 1 -screen 0 1024x768x24 -nolisten tcp & read line; kill $!\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true });
                Environment.SetEnvironmentVariable("DISPLAY", ":" + _Xvfb.StandardOutput.ReadLine().Trim());
            }
        }

        /// <summary>
        /// Makes the window on its own UI thread, on the display, and returns it once it is shown.
        /// When it does not open, what was made is closed before the test fails: a constructor
        /// that throws is not disposed.
        /// </summary>
        public static T OpenWindow<T>(Func<T> create, out Thread ui) where T : Form
        {
            Open();
            T form = null;
            Exception error = null;
            ManualResetEventSlim shown = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                try
                {
                    form = create();
                    form.Shown += (s, e) => shown.Set();
                    Application.Run(form);
                }
                catch (Exception ex)
                {
                    error = ex;
                    shown.Set();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ui = thread;
            if (!shown.Wait(60000) || error != null)
            {
                if (form != null && form.IsHandleCreated)
                    form.BeginInvoke(new Action(form.Close));
                thread.Join(40000);
                Assert.True(false, typeof(T).Name + " did not open: " + error);
            }
            return form;
        }
    }
}
