/*
 * Acts as the startup step that runs the first requests and routes the app to the update, login or
 * main window. When loaded, it clears the system proxy, starts a spinner and begins the GetApi
 * request on a worker thread. Results come back through Success and Failure, keyed by request
 * name. A successful "geturl" stores the result and its links, then starts the "upgrade" check,
 * which either shows UpdateWindow or moves on to login. Failures fall back to a cached "key_api",
 * to login, or to a warning followed by process exit.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using VPN.common;
using VPN.model;
using VPN.proxy;

namespace VPN
{
    /// <summary>
    /// LoadingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingWindow : Window, IResponse
    {
        public LoadingWindow()
        {
            InitializeComponent();
        }
        private async void LoadingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Socks5Proxy.CancelSystemProxy();
            // 创建旋转动画
            var rotateTransform = new RotateTransform
            {
                CenterX = 20, // 设置旋转的中心点 X
                CenterY = 20  // 设置旋转的中心点 Y
            };
            // The spinner pivots around the point (20,20) of img_loading and makes one full turn
            // every 2 seconds, repeating forever.
            img_loading.RenderTransform = rotateTransform;

            // 动画从0度到360度旋转
            var animation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = new Duration(TimeSpan.FromSeconds(2)),
                RepeatBehavior = RepeatBehavior.Forever // 无限循环
            };

            // 启动动画
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);

            // The request starts on a thread-pool thread, so its Success and Failure callbacks can
            // arrive off the UI thread. For that reason, window work in them goes through
            // Dispatcher.BeginInvoke.
            await Task.Run(() =>
            {
                GetApi api = new GetApi(this);
                api.BeginRequest(0);
            });
        }

        // 鼠标拖动
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        // 最小化窗口
        private void Min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        // 关闭窗口
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CheckUpdate()
        {
            // Sends the "upgrade" request with this window as the callback target. Its result
            // comes back to Success or Failure under the key "upgrade".
            ZALDELIAHttp http = new ZALDELIAHttp("upgrade", null, this, 5);
            http.AsyncRequest();
        }

        public void ShowLogin()
        {
            // Opens LoginWindow before closing this one, and does both on the UI thread, so this
            // method can be called from worker-thread callbacks.
            Dispatcher.BeginInvoke(() =>
             {
                 LoginWindow login = new LoginWindow();
                 login.Show();
                 this.Close();
             });
        }

        private void DoneLogin(string result)
        {
            // Login counts as successful only if AppConfig.User is non-null after SetUser has
            // processed the response. Otherwise LoginWindow is shown again.
            HttpHelper.SetUser(result, null);
            if (AppConfig.User != null)
            {
                var mainWindow = new MainWindow();
                // The new window becomes the application's MainWindow before this one closes, so
                // Application.Current.MainWindow does not point at a closed window.
                Application.Current.MainWindow = mainWindow; // 设置新窗口为主窗口
                mainWindow.Show();
                this.Close();
            }
            else
            {
                ShowLogin();
            }
        }

        public void Success(string key, string result)
        {
            if (key.Equals("geturl"))
            {
                // The raw response is stored encrypted under "key_api" before parsing, so it is
                // kept even if the link parsing below fails. Failure checks this value when a
                // later "geturl" fails.
                AppConfigHelper.SetVal("key_api", HttpHelper.EncryptParamsForString(result));
                try
                {
                    // Expects a path.link object in the JSON. Any exception while reading it is
                    // swallowed, which leaves AppConfig.Link as it was, and the update check still
                    // follows.
                    var objData = Newtonsoft.Json.Linq.JObject.Parse(result);
                    var pathlink = objData.Value<Newtonsoft.Json.Linq.JObject>("path").Value<Newtonsoft.Json.Linq.JObject>("link");
                    AppConfig.Link = new ApiLink()
                    {
                        About = pathlink.Value<string>("aboutus"),
                        Customer = pathlink.Value<string>("customer"),
                        Changepassword = pathlink.Value<string>("changepassword"),
                        Pay = pathlink.Value<string>("auto_login"),
                        Register = pathlink.Value<string>("register"),
                        Help = pathlink.Value<string>("help"),
                    };
                }
                catch
                {

                }
                CheckUpdate();
            }
            if (key.Equals("upgrade"))
            {
                try
                {
                    var objData = Newtonsoft.Json.Linq.JObject.Parse(result);
                    // Any "up" greater than zero means an update: UpdateWindow is shown modally
                    // over this window, and login does not follow from here. An "up" of 0 or
                    // below, or a parse error, goes straight to login.
                    if (objData.Value<int>("up") > 0)
                    {
                        var info = new UpgradeInfo
                        {
                            summary = objData.Value<string>("summary"),
                            down_load_url = objData.Value<string>("down_load_url"),
                            force = objData.Value<string>("force"),
                            up = objData.Value<int>("up"),
                        };
                        Dispatcher.BeginInvoke(() =>
                        {
                            var window = new UpdateWindow(info);
                            window.Owner = this;
                            window.ShowDialog();
                        });
                    }
                    else
                    {
                        ShowLogin();
                    }
                }
                catch (Exception)
                {
                    ShowLogin();
                }
            }
            if (key.Equals("login"))
            {
                Dispatcher.BeginInvoke(() =>
                {
                    DoneLogin(result);
                });
            }
        }
        public void Failure(string key, string error)
        {
            if (key.Equals("geturl"))
            {
                // A failed "geturl" is tolerated if an earlier successful run left a non-empty
                // "key_api". Without that value, the user is warned and the process ends once OK
                // is pressed.
                if (!string.IsNullOrEmpty(AppConfigHelper.GetVal("key_api", "")))
                {
                    CheckUpdate();
                }
                else
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        var tip = MessageBox.Show(this, "Cannot connect to the server. Please check your network.",
                            "System prompts!",
                            MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        if (tip == MessageBoxResult.OK)
                        {
                            Environment.Exit(0);
                        }
                    });
                }
            }
            if (key.Equals("lang_package"))
            {
                Dispatcher.BeginInvoke(() =>
                {
                    var tip = MessageBox.Show(this, "Cannot connect to the server. Please check your network.",
                        "System prompts!",
                        MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    if (tip == MessageBoxResult.OK)
                    {
                        Environment.Exit(0);
                    }
                });
            }
            if (key.Equals("upgrade"))
            {
                ShowLogin();
            }
            if (key.Equals("login"))
            {
                Dispatcher.BeginInvoke(() =>
                {
                    ShowLogin();
                });
            }
        }
    }
}
