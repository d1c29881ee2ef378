using System.Diagnostics;
using System.IO;

namespace Belvador
{
    /// <summary>
    /// Installs and removes a Windows service through the batch files shipped with the setup
    /// wizard (batchDirectory + batchFileName), which are run by the command interpreter with
    /// the service's details as their arguments.
    /// </summary>
    public static partial class CreateService
    {
        /// <summary>Runs the install batch file: %1 = the service program, %2 = the service name.</summary>
        public static void Install(string exePath, string serviceName, string batchFileName, string batchDirectory)
        {
            RunBatch(Path.Combine(batchDirectory, batchFileName), string.Format("\"{0}\" \"{1}\"", exePath, serviceName));
        }

        /// <summary>Runs the uninstall batch file: %1 = the service name.</summary>
        public static void UnInstall(string serviceName, string batchFileName, string batchDirectory)
        {
            RunBatch(Path.Combine(batchDirectory, batchFileName), string.Format("\"{0}\"", serviceName));
        }

        static void RunBatch(string batchFile, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("cmd.exe", string.Format("/c \"\"{0}\" {1}\"", batchFile, arguments));
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.WorkingDirectory = Path.GetDirectoryName(batchFile);
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
            }
        }
    }
}
