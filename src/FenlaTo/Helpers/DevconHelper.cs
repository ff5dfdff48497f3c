/*
 * Drives the external devcon tool to find, query, enable and disable a network device by instance
 * ID. Each method launches the 64-bit or 32-bit executable, chosen by operating-system bitness,
 * and reads its redirected output to the end before waiting for exit. It then turns the result
 * into a string or bool. FindTapAdapterId yields an ID without '@', and the other three methods
 * put '@' back and quote the ID on the command line. A failure to launch or parse gives null or
 * false instead of an exception.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace FenlaTo.Helpers
{
    public static class DevconHelper
    {
      
        private static readonly string Devcon64Path = "DeviceAPI\\devcon64.exe";
        private static readonly string Devcon86Path = "DeviceAPI\\devcon86.exe";
        /// <summary>
        /// Chosen on every access by operating-system bitness, not by whether this process is
        /// 64-bit.
        /// </summary>
        private static string DevconPath => Environment.Is64BitOperatingSystem ? Devcon64Path : Devcon86Path;

        public static bool Enable(string deviceInstanceId)
        {
            return RunDevconCommand("enable", deviceInstanceId);
        }

        public static bool Disable(string deviceInstanceId)
        {
            return RunDevconCommand("disable", deviceInstanceId);
        }

        public static string FindTapAdapterId()
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = DevconPath,
                    Arguments = "findall =net",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var proc = Process.Start(psi))
                {
                    // The output is read to the end before WaitForExit, so the child never blocks
                    // on a full stdout pipe while this side waits.
                    string output = proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();

                    // Find the line with TAP-Windows Adapter
                    string tapLine = output
                        .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                        .FirstOrDefault(l => l.Contains("TAP-Windows Adapter"));
                    // Only the first line mentioning the adapter counts; with no such line there
                    // is no ID to return.
                    if (tapLine == null)
                        return null;

                    // Example: USB\VID_2AA7&PID_0B8F&MI_01\...: TAP-Windows Adapter V9
                    int colonIndex = tapLine.IndexOf(':');
                    // A colon at index 0, or no colon (-1), leaves nothing before it to use as an
                    // ID, so null is returned.
                    if (colonIndex > 0)
                    {
                        // Return the instance ID without the leading '@'
                        string instanceId = tapLine.Substring(0, colonIndex).Trim();
                        // For example, a line "ROOT\NET\0000 : TAP-Windows Adapter V9" gives
                        // "ROOT\NET\0000" after the substring and Trim.
                        return instanceId.TrimStart('@');
                    }
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reports enabled when devcon's status text contains "running" or "started" in any letter
        /// case; a failed launch also counts as not enabled.
        /// </summary>
        public static bool IsEnabled(string deviceInstanceId)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = DevconPath,
                    Arguments = $"status \"@{deviceInstanceId}\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (var proc = Process.Start(psi))
                {
                    string output = proc.StandardOutput.ReadToEnd();
                    proc.WaitForExit();
                    // Devcon status output contains "Running" or "Started" if enabled
                    return output.ToLower().Contains("running") || output.ToLower().Contains("started");
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shared by Enable and Disable: runs "devcon &lt;action&gt; "@&lt;id&gt;"", echoes stdout
        /// and any stderr text to the console, and returns true only for exit code 0.
        /// </summary>
        private static bool RunDevconCommand(string action, string deviceInstanceId)
        {
            try
            {
                // A null ID interpolates as empty, which gives the argument "@".
                string arguments = $"{action} \"@{deviceInstanceId}\"";
                var startInfo = new ProcessStartInfo
                {
                    FileName = DevconPath,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(startInfo))
                {
                    // Both pipes are read while the tool runs, so a full pipe cannot stop it.
                    var errorRead = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    string error = errorRead.Result;
                    process.WaitForExit();

                    Console.WriteLine(output);
                    if (!string.IsNullOrWhiteSpace(error))
                        Console.WriteLine("Error: " + error);

                    // The exit code is the only success signal; the printed text is not parsed.
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception running Devcon: " + ex.Message);
                return false;
            }
        }
    }
}
