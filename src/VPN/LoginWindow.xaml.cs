/*
 * Runs the login window: it fills in the saved username and password when the window loads, drives
 * placeholder text and focus borders on the two input boxes, and sends the login request. The HTTP
 * helper gets this window as its IResponse, so replies come back through Success and Failure with
 * the key "login". Those replies move to the UI thread before DoneLogin reads the user into
 * AppConfig and opens MainWindow. The password is stored in the app config as Base64 of a Windows
 * DPAPI blob bound to the current user.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using VPN.common;
using System.Threading.Tasks;

namespace VPN
{
    public partial class LoginWindow : Window, IResponse
    {
        public LoginWindow()
        {
            InitializeComponent();
            SetupUI();
        }
        /// <summary>
        /// Queued through the Dispatcher so it runs after SetupUI has put the placeholder text in
        /// the account box. Saved values then replace the placeholder, and the password hint is
        /// hidden only when a password was actually restored.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var un = AppConfigHelper.GetVal("key_username", "");
                var up = AppConfigHelper.GetVal("key_userpass", "");
                if (!string.IsNullOrEmpty(un))
                {
                    tb_account.Text = un;
                }
                if (!string.IsNullOrEmpty(up))
                {
                    tb_password.Password = UnprotectPassword(up);
                    passHintLab.Visibility = Visibility.Hidden;
                }
            }));
        }
        /// <summary>
        /// Called again from OnLanguageSelected, so it sets every translated text, including the
        /// account placeholder.
        /// </summary>
        void SetupUI()
        {
            lb_account.Content = LanguageHelper.Instance().GetTranslation("003");
            // The account box uses translation "003" as placeholder text. TextBoxFocus and
            // CheckInput compare against the same string; OnLanguageSelected puts a typed account
            // back after calling SetupUI again.
            tb_account.Text = LanguageHelper.Instance().GetTranslation("003");
            lb_password.Content = LanguageHelper.Instance().GetTranslation("004");
            passHintLab.Content = LanguageHelper.Instance().GetTranslation("004");
            bt_login.Content = LanguageHelper.Instance().GetTranslation("001");
            bt_to_auto_login.Content = LanguageHelper.Instance().GetTranslation("002");
            bt_to_register.Content = LanguageHelper.Instance().GetTranslation("085");
            imgChangeLanguage.Source = LanguageHelper.Instance().GetLanguageImage();
        }
        /// <summary>
        /// Shows the language picker as a modal dialog owned by this window. It is centred in the
        /// Loaded handler, once its Width and Height can be read.
        /// </summary>
        void OpenLanguageWindow(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var languageWin = new LanguageWindow();
                languageWin.Owner = this;
                languageWin.Loaded += (s, a) =>
                {
                    if (languageWin.Owner != null)
                    {
                        // RestoreBounds gives the owner's normal position and size even if it is
                        // minimised or maximised.
                        var parentBounds = languageWin.Owner.RestoreBounds;

                        languageWin.Left = parentBounds.Left + (parentBounds.Width - languageWin.Width) / 2;
                        languageWin.Top = parentBounds.Top + (parentBounds.Height - languageWin.Height) / 2;
                    }
                };
                languageWin.LanguageSelected += OnLanguageSelected;
                languageWin.ShowDialog();
            }));
        }
        void OnLanguageSelected()
        {
            // An account other than the placeholder, which lb_account still shows in the old
            // language, is kept.
            var account = tb_account.Text;
            var typed = !account.Equals(lb_account.Content);
            SetupUI();
            if (typed)
            {
                tb_account.Text = account;
            }
        }
        private void Border_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void Min_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Shared focus handler for both inputs. The focused box's border turns orange and the
        /// other border is set to the normal colour. The account box also drops the placeholder so
        /// the user types into an empty field.
        /// </summary>
        void TextBoxFocus(object sender, EventArgs e)
        {
            var focusColor = new SolidColorBrush(Colors.Orange);
            var lostFocusColor = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#35496f")));
            if (sender == tb_account)
            {
                if (tb_account.Text == LanguageHelper.Instance().GetTranslation("003"))
                {
                    tb_account.Text = "";
                }
                border1.BorderBrush = focusColor;
                border2.BorderBrush = lostFocusColor;
            }
            if (sender == tb_password)
            {
                passHintLab.Visibility = Visibility.Hidden;
                border1.BorderBrush = lostFocusColor;
                border2.BorderBrush = focusColor;
            }
        }
        /// <summary>
        /// Reverses TextBoxFocus when a box is left empty. An empty account box goes back to the
        /// saved username if one exists, otherwise to the placeholder. An empty password box shows
        /// its hint label again.
        /// </summary>
        void TextBoxLostFouce(object sender, EventArgs e)
        {
            if (sender == tb_account)
            {
                if (string.IsNullOrEmpty(tb_account.Text))
                {
                    String local = AppConfigHelper.GetVal("key_username", "");
                    if (String.IsNullOrEmpty(local))
                    {
                        tb_account.Text = LanguageHelper.Instance().GetTranslation("003");
                    }
                    else
                    {
                        tb_account.Text = local;
                    }
                }
            }
            if (sender == tb_password)
            {
                if (string.IsNullOrEmpty(tb_password.Password))
                {
                    passHintLab.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// An account that still equals the placeholder counts as empty. The error dialogs reuse
        /// the field label translations "003" and "004" as their message.
        /// </summary>
        bool CheckInput()
        {
            if (string.IsNullOrEmpty(tb_account.Text) || tb_account.Text.Equals(LanguageHelper.Instance().GetTranslation("003")))
            {
                MessageBoxHelper.ShowError(this, LanguageHelper.Instance().GetTranslation("003"), null);
                return false;
            }
            if (string.IsNullOrEmpty(tb_password.Password))
            {
                MessageBoxHelper.ShowError(this, LanguageHelper.Instance().GetTranslation("004"), null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Awaiting Task.Run only waits for the request to start. The result arrives later through
        /// Success or Failure, which hide the loading overlay shown here.
        /// </summary>
        private async void Login_Click(object sender, RoutedEventArgs e)
        {
            if (sender == bt_login)
            {
                if (CheckInput())
                {
                    LoadingHelper.Instance.Show(this, "Logging in");
                    var account = tb_account.Text;
                    var password = tb_password.Password;
                    // Account and password are read here on the UI thread, before the background
                    // task, because WPF controls cannot be read from other threads.
                    Dictionary<string, object> dict = 
                        new Dictionary<string, object>()
                    {
                        { "username",account},
                        { "password",password}
                    };
                    await Task.Run(() =>
                    {
                        ZALDELIAHttp http = new ZALDELIAHttp("login", dict, this, 5);
                        http.AsyncRequest();
                    });
                }
            }
        }
        private void ToRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to open the register link, including a missing Link, is swallowed.
                Process.Start(new ProcessStartInfo($"{AppConfig.Link?.Register}") { UseShellExecute = true });

            }
            catch { }
        }
        private void ToAutoLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends "login" with no username or password. The reply takes the same
                // Success/Failure path as a normal login.
                ZALDELIAHttp http = new ZALDELIAHttp("login", null, this, 5);
                http.AsyncRequest();
            }catch { }
        }
        /// <summary>
        /// After HttpHelper.SetUser has handled the response text, a non-null AppConfig.User is
        /// treated as success. Credentials are saved only when UserType is "1". MainWindow becomes
        /// the application's main window before this one closes.
        /// </summary>
        void DoneLogin(string result)
        {
            HttpHelper.SetUser(result,null);
            if (AppConfig.User != null)
            {
                if (AppConfig.User.UserType == "1")
                {
                    AppConfigHelper.SetVal("key_username", tb_account.Text.Trim());
                    // Stored protected, so Window_Loaded must pass the value through
                    // UnprotectPassword.
                    AppConfigHelper.SetVal("key_userpass", ProtectPassword(tb_password.Password));
                }
                var mainWin = new MainWindow();
                Application.Current.MainWindow = mainWin;
                mainWin.Show();
                this.Close();
            }
            else
            {
                MessageBoxHelper.ShowError(this, LanguageHelper.Instance().GetTranslation("006"), null);
            }
        }
        /// <summary>
        /// With CurrentUser scope, only the same Windows account can decrypt the result.
        /// </summary>
        private static string ProtectPassword(string plain)
        {
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }
        /// <summary>
        /// A stored value that is not valid Base64, or that cannot be decrypted for this user, is
        /// returned unchanged instead of throwing.
        /// </summary>
        private static string UnprotectPassword(string stored)
        {
            try
            {
                var data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }
        /// <summary>
        /// Called by the HTTP helper, possibly off the UI thread, so the work is posted to the
        /// Dispatcher. Keys other than "login" are ignored.
        /// </summary>
        public void Success(string key, string result)
        {
            if (key.Equals("login"))
            {
                Dispatcher.BeginInvoke(new Action(() =>{
                    LoadingHelper.Instance.Hide(this);
                    DoneLogin(result);
                }));
            }
        }

        /// <summary>
        /// Shows the error text from the request unchanged, after hiding the loading overlay on the
        /// UI thread.
        /// </summary>
        public void Failure(string key, string error)
        {
            if (key.Equals("login"))
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    LoadingHelper.Instance.Hide(this);
                    MessageBoxHelper.ShowError( this, error, null);
                }));
            }
        }
    }
}
