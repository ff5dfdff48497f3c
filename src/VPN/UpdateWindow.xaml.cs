using System.Diagnostics;
using System.Windows;
using VPN.model;

namespace VPN
{
    /// <summary>
    /// Offers the update that the start-up check found. A forced update can't be put off: after
    /// the download opens the program ends, and it goes on to login only when not forced.
    /// </summary>
    public partial class UpdateWindow : Window
    {
        private readonly UpgradeInfo info;

        public UpdateWindow(UpgradeInfo info)
        {
            InitializeComponent();
            this.info = info;
            tb_summary.Text = info.summary;
            if (IsForced)
            {
                btn_later.Visibility = Visibility.Collapsed;
            }
        }

        private bool IsForced => info.force == "1";

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(info.down_load_url) { UseShellExecute = true });
            }
            catch { }
            if (IsForced)
            {
                Application.Current.Shutdown();
                return;
            }
            Later_Click(sender, e);
        }

        private void Later_Click(object sender, RoutedEventArgs e)
        {
            var loading = (LoadingWindow)Owner;
            Close();
            loading.ShowLogin();
        }
    }
}
