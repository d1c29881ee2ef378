using System;
using System.Diagnostics;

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

        public static void Open()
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
    }
}
