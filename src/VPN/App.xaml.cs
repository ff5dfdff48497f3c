/*
 * Runs the WPF application. On startup it loads the saved UI language. If another process with the
 * same name is already running, it brings that instance's window forward and shuts this one down.
 * On exit it stops Xray. Language switching replaces the single merged resource dictionary whose
 * source contains "Strings.", so LoadLanguage can be called again later to change the strings at
 * runtime.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using VPN.common;

namespace VPN
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private const int SW_SHOWNORMAL = 1;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern void SetForegroundWindow(IntPtr hwnd);
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [System.Runtime.InteropServices.DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // This runs on every normal application exit, after the base handling has raised the
            // Exit event.
            VPN.proxy.XrayHandler.StopXray();
        }


        protected override void OnStartup(StartupEventArgs e)
        {
            // The handler has to be attached before base.OnStartup, because the base call raises
            // Startup. A handler attached afterwards would not run for this launch.
            this.Startup += App_Startup;
            base.OnStartup(e);
            string selectedLangCode = LanguageHelper.Instance().GetSelectedLanguage();
            LoadLanguage(selectedLangCode);
        }

        public void LoadLanguage(string langCode)
        {
            // For example, langCode "fr" gives the relative pack URI
            // "/VPN;component/Languages/Strings.fr.xaml".
            string dictPath = "Languages/Strings." + langCode + ".xaml";
            Uri languageUri = new Uri("/VPN;component/" + dictPath, UriKind.Relative);
            try
            {
                // Assigning Source loads the XAML immediately. A code with no matching resource
                // throws here and falls to the catch block, which loads English instead.
                var newDict = new ResourceDictionary() { Source = languageUri };
                // Only the first dictionary whose source contains "Strings." is removed, and other
                // merged dictionaries are kept. AppConfig.lang is updated only on this success
                // path.
                var oldDict = this.Resources.MergedDictionaries.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.Contains("Strings."));
                if (oldDict != null)
                {
                    this.Resources.MergedDictionaries.Remove(oldDict);
                }
                this.Resources.MergedDictionaries.Add(newDict);
                AppConfig.lang = LanguageHelper.Instance().GetCurrentFlag();
            }
            catch (Exception)
            {
                var newDict = new ResourceDictionary() { Source = new Uri("/VPN;component/Languages/Strings.en.xaml", UriKind.Relative) };

                var oldDict = this.Resources.MergedDictionaries.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.Contains("Strings."));
                if (oldDict != null)
                {
                    this.Resources.MergedDictionaries.Remove(oldDict);
                }
                this.Resources.MergedDictionaries.Add(newDict);
            }
           
        }

        /// <summary>
        /// 激活另一个进程
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            //判断进程是否已经启动
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                RaiseOtherProcess();
                Current.Shutdown();
                return;
            }
        }

        /// <summary>
        /// 激活进程
        /// </summary>
        public static void RaiseOtherProcess()
        {
            Process current = Process.GetCurrentProcess();

            foreach (Process process in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
            {
                if (current.Id != process.Id)
                {
                    string windowName = "VPN";
                    // The window is found by its title "VPN", not through the other process. If no
                    // such window exists, the loop stops without activating anything.
                    IntPtr hWnd = FindWindow(null, windowName);
                    if (hWnd == IntPtr.Zero)
                    {
                        break;
                    }
                    // Restores the window to normal size before bringing it to the front.
                    ShowWindowAsync(hWnd, SW_SHOWNORMAL);
                    SetForegroundWindow(hWnd);
                    return;
                }
            }
        }
    }
}
