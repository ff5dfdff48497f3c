/*
 * SetSocks5Proxy writes the proxy address, the bypass list and the enable flag into the current
 * user's Internet Settings key. CancelSystemProxy only turns the enable flag off and leaves
 * ProxyServer and ProxyOverride as they are. Both then tell WinINet to reload.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using VPN.common;

namespace VPN.proxy
{
    // Points the Windows system proxy (the current user's Internet Settings) at xray's local
    // SOCKS port, and clears it again.
    public static class Socks5Proxy
    {
        private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private const int INTERNET_OPTION_REFRESH = 37;
        private const int INTERNET_OPTION_SETTINGS_CHANGED = 39;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public static void SetSocks5Proxy(string host, int port)
        {
            // CreateSubKey opens the key for writing and creates it if it is absent.
            using (var key = Registry.CurrentUser.CreateSubKey(InternetSettings))
            {
                key.SetValue("ProxyServer", $"socks={host}:{port}");
                // Local traffic goes direct: localhost, any 127.x address and plain names without
                // a dot, which <local> stands for.
                key.SetValue("ProxyOverride", "localhost;127.*;<local>");
                key.SetValue("ProxyEnable", 1, RegistryValueKind.DWord);
            }
            NotifySettingsChanged();
        }

        public static void CancelSystemProxy()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(InternetSettings))
            {
                key.SetValue("ProxyEnable", 0, RegistryValueKind.DWord);
            }
            NotifySettingsChanged();
        }

        public static void Delay(int milliSecond)
        {
            HttpHelper.Delay(milliSecond);
        }

        // Running programs read the new settings only after WinINet is told of them.
        private static void NotifySettingsChanged()
        {
            // SETTINGS_CHANGED comes first so that the following REFRESH rereads the settings just
            // written.
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
        }
    }
}
