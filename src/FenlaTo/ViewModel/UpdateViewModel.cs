/*
 * Opens the download link saved during startup when the download command runs. Only absolute http
 * or https URLs are accepted, and they go to the shell's default handler.
 */
using FenlaTo.Class;
using System;
using System.Windows;
using System.Diagnostics;


namespace FenlaTo.ViewModel
{
    class UpdateViewModel : MVVM.ViewModelBase
    {

        private string downloadLink;

        private System.Windows.Input.ICommand _downloadBtnClick;
        private readonly MainViewModel main;




        public System.Windows.Input.ICommand DownloadBtnClick
        {
            get
            {
                if (_downloadBtnClick == null)
                {
                    // Created on the first read and reused, so every binding gets the same
                    // command.
                    _downloadBtnClick = new RelayCommand((param) => onDownloadBtnClick(param));
                }
                return _downloadBtnClick;
            }
        }

        public UpdateViewModel(MainViewModel _main)
        {
            main = _main;
        }

        private void onDownloadBtnClick(object parameter)
        {
            downloadLink = AppConfig.Instance.Get("DownloadLink");
            if (!Uri.TryCreate(downloadLink, UriKind.Absolute, out Uri downloadUri)
                || (downloadUri.Scheme != Uri.UriSchemeHttp && downloadUri.Scheme != Uri.UriSchemeHttps))
            {
                return;
            }
            try
            {
                // UseShellExecute hands the URL to the operating system's registered handler; a
                // launch exception is shown in a message box.
                Process.Start(new ProcessStartInfo
                {
                    FileName = downloadUri.AbsoluteUri,
                    UseShellExecute = true // To open with default browser
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
