/*
 * Derives a machine identifier by running three wmic queries through cmd.exe and taking one value
 * line from each. The three values are joined with '-', and the SHA-256 of that UTF-8 text is
 * returned as 64 lowercase hex characters. A failed query adds an empty string, so a hash is still
 * produced but it covers fewer values.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace FenlaTo.Helpers
{
    public static class DeviceIDHelper
    {
        /// <summary>
        /// Returns trimmed stdout, or an empty string on any exception; the exit code is not
        /// checked.
        /// </summary>
        private static string RunCommand(string arguments)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/C " + arguments,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(psi))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output.Trim();
                }
            }
            catch
            {
                return string.Empty;
            }
        }
        public static string GetDeviceID()
        {
            string serial = RunCommand("wmic baseboard get serialnumber");
            string cpuid = RunCommand("wmic cpu get processorid");
            string uuid = RunCommand("wmic csproduct get uuid");

            // Clean up outputs: wmic returns headers + multiple lines, so pick the last non-header line
            serial = CleanOutput(serial, "SerialNumber");
            cpuid = CleanOutput(cpuid, "ProcessorId");
            uuid = CleanOutput(uuid, "UUID");

            // For example, values "A1", "B2" and an empty uuid combine to "A1-B2-" before hashing.
            string combined = $"{serial}-{cpuid}-{uuid}";

            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(combined));
                // BitConverter gives "AB-CD-..." for the 32 hash bytes; removing the dashes and
                // lowercasing leaves 64 hex characters.
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// Returns the first line that does not contain the header, ignoring case. For example,
        /// "SerialNumber\r\r\nABC123" splits into "SerialNumber" and "ABC123" and gives "ABC123".
        /// </summary>
        private static string CleanOutput(string output, string header)
        {
            if (string.IsNullOrEmpty(output))
                return string.Empty;

            var lines = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var line in lines)
            {
                // A value line that happens to contain the header text is skipped as well.
                if (!line.Contains(header, StringComparison.OrdinalIgnoreCase))
                    return line.Trim();
            }

            return string.Empty;
        }
    }

}
