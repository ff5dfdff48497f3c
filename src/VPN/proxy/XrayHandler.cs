/*
 * Keeps one xray process, the one this class last started. StartXray checks that the executable
 * exists and kills any earlier process. It then runs the executable with run -c and the config
 * path, with no window and its folder as the working directory. StopXray kills the process if it
 * is still running and forgets it.
 */
using System.Diagnostics;
using System.IO;

namespace VPN.proxy
{
    // Runs the user's xray program with the config that MainWindow writes.
    public static class XrayHandler
    {
        private static Process xrayProcess;

        public static void StartXray(string exePath, string configPath)
        {
            if (!File.Exists(exePath))
            {
                throw new FileNotFoundException("xray was not found", exePath);
            }
            StopXray();
            xrayProcess = Process.Start(new ProcessStartInfo(exePath, $"run -c \"{configPath}\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetDirectoryName(exePath)
            });
        }

        public static void StopXray()
        {
            if (xrayProcess != null && !xrayProcess.HasExited)
            {
                xrayProcess.Kill();
            }
            xrayProcess = null;
        }
    }
}
