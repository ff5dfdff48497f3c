/*
 * The main window of a desktop proxy client. It loads a list of lines from a server, lets the user
 * pick one, and connects by writing an xray config and pointing the system proxy at a local SOCKS5
 * port. Requests go through ZALDELIAHttp with this window as the callback, and Success and Failure
 * route each result by its key ("line_list", "receive", "connect_info", "user_info"), moving UI
 * work back through Dispatcher.BeginInvoke. A connect runs DoConnect, then getConnectInfo, then
 * SetConnectConfig, then CheckServerAsync and checkServer, then PreConnect and finally
 * BeginConnect; a failed server probe loops back to getConnectInfo carrying the ignore_server_ids
 * from the last response. CurLine, lineListAll and connInfoJsonObject are shared between these
 * steps along with the global AppConfig.User and AppConfig.IsConnected, and the connect button's
 * IsEnabled also serves as a busy flag that blocks line selection.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using VPN.common;
using VPN.model;
using VPN.proxy;
using Application = System.Windows.Application;
using Image = System.Windows.Controls.Image;
using Timer = System.Timers.Timer;

namespace VPN
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IResponse, UserApiResp
    {

        /// <summary>
        /// Created by UserInfoTask when the window loads and stopped on the logout and close paths;
        /// its Elapsed handler runs on a thread-pool thread, not the UI thread.
        /// </summary>
        private Timer taskTimer;
        /// <summary>
        /// Tray icon; every path in this class that closes the window or shuts down the app
        /// disposes it first.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon;

        public delegate void LanguageSelectedCallback();
        /// <summary>
        /// 1 means the close dialog minimizes to the tray, 2 means it quits; set by Select1_Click
        /// and Select2_Click and read by OKSelectClick.
        /// </summary>
        private int quitType = 1;
        /// <summary>
        /// Local SOCKS5 port the system proxy is pointed at; PreConnect replaces the default 10808
        /// with the "local_port" from the connect response.
        /// </summary>
        private int local_port = 10808;
        /// <summary>
        /// Cleared by DoConnect for each new attempt, filled from the response's
        /// "ignore_server_ids" before a probe, and sent back by getConnectInfo when a probe fails.
        /// </summary>
        private string ignoreServerIds = "";

        /// <summary>
        /// The line used for connecting; set by SelectLine or by HandleLines from the stored
        /// choice, and null until one of them runs, which ConnClick checks before connecting.
        /// </summary>
        private LineBean CurLine;

        /// <summary>
        /// Every line from the last line_list response, unfiltered; HandleLines filters it by the
        /// free/VIP tab for display.
        /// </summary>
        private List<LineBean> lineListAll;
        /// <summary>
        /// Latest connect_info response; SetConnectConfig stores it and the probe and
        /// config-writing steps read from it afterwards.
        /// </summary>
        private JObject connInfoJsonObject = null;

        public MainWindow()
        {
            InitializeComponent();
            this.SetupUI();
            // The tray icon reuses the executable's own icon and stays visible from construction
            // on.
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.Text = LanguageHelper.Instance().GetTranslation("086");
            notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);
            notifyIcon.Visible = true;
            lineListAll = new List<LineBean>();
            // Only a left-button double-click restores the window; Show also turns the taskbar
            // entry back on, which Window_StateChanged removed on minimize.
            notifyIcon.MouseDoubleClick += (o, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    Show(o, e);
                }
            };
        }

        /// <summary>
        /// Fills every label from LanguageHelper; called at construction and again by
        /// OnLanguageSelected so the texts follow the current language.
        /// </summary>
        void SetupUI()
        {
            this.tbNavHome.Text = LanguageHelper.Instance().GetTranslation("078");
            this.tbNavMember.Text = LanguageHelper.Instance().GetTranslation("087");
            this.tbNavPassword.Text = LanguageHelper.Instance().GetTranslation("088");
            this.tbNavHelp.Text = LanguageHelper.Instance().GetTranslation("089");
            this.tbNavContact.Text = LanguageHelper.Instance().GetTranslation("090");

            this.tbState.Text = LanguageHelper.Instance().GetTranslation("026");

            this.ButtonFree.Content = LanguageHelper.Instance().GetTranslation("062");
            this.ButtonVip.Content = LanguageHelper.Instance().GetTranslation("063");
            this.btnModeGlobal.Content = LanguageHelper.Instance().GetTranslation("031");
            this.btnModeRule.Content = LanguageHelper.Instance().GetTranslation("032");
            this.imgChangeLanguage.Source = LanguageHelper.Instance().GetLanguageImage();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Passing true lets SelectItemLineClick see mouse-down events the list items already
            // marked handled while selecting; the double-click handler only gets unhandled events.
            this.LineList.AddHandler(MouseDownEvent, new MouseButtonEventHandler(SelectItemLineClick), true);
            this.LineList.AddHandler(MouseDoubleClickEvent, new MouseButtonEventHandler(SelectItemLineDoubleClick), false);
            // RefreshUI runs first so the tab colors match the stored line type before the lines
            // arrive; GetLines only starts a request, and the list is filled later by Success. The
            // timer started here gives the first fresh user info after two minutes, while
            // SetUserTime shows the values already cached in AppConfig.User.
            this.RefreshUI();
            GetLines();
            UserInfoTask();
            SetReceiveState();
            ShowMode();
            SetUserTime();
        }

        // ------------------------  Start   -------------------------
        //1:主页链接
        private void btn_home_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute is needed so a URL opens in the default browser; under .NET Core and
            // later it defaults to false.
            ProcessStartInfo psi = new ProcessStartInfo(AppConfig.Link.Register)
            {
                UseShellExecute = true
            };
            Process.Start(psi);
            return;
        }
        //2:会员中心
        private void btn_huiyuan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Accounts whose UserType is "0" get a confirm dialog offering to log out instead
                // of the pay page; declining just returns.
                if (AppConfig.User?.UserType == "0")
                {
                    if (MessageBoxHelper.ShowConfirm(this, LanguageHelper.Instance().GetTranslation("092")))
                    {
                        // Logout order: stop the refresh timer, clear the user, remove the system
                        // proxy, then show the login window and make it the application's main
                        // window before this one closes, so a window stays open.
                        taskTimer?.Stop();
                        AppConfig.User = null;
                        Socks5Proxy.CancelSystemProxy();
                        LoginWindow loginWin = new LoginWindow();
                        Application.Current.MainWindow = loginWin;
                        loginWin.Show();
                        notifyIcon.Dispose();
                        this.Close();
                    }
                    return;
                }
                // The token is added with "&", so Link.Pay must already carry a query part. With
                // no user, UserStr throws and the empty catch swallows it, so nothing opens.
                ProcessStartInfo psi = new ProcessStartInfo($"{AppConfig.Link.Pay}&token={AppConfig.User.UserStr}")
                {
                    UseShellExecute = true
                };
                Process.Start(psi);
                return;
            }
            catch
            {

            }
        }
        //3:修改链接
        private void btn_mima_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (AppConfig.User?.UserType == "0")
                {
                    if (MessageBoxHelper.ShowConfirm(this, LanguageHelper.Instance().GetTranslation("092")))
                    {
                        taskTimer?.Stop();
                        AppConfig.User = null;
                        Socks5Proxy.CancelSystemProxy();
                        LoginWindow loginWin = new LoginWindow();
                        Application.Current.MainWindow = loginWin;
                        loginWin.Show();
                        notifyIcon.Dispose();
                        this.Close();
                    }
                    return;
                }
                // Same flow as the member-centre button, but opening the password page, again
                // appended with "&token=".
                ProcessStartInfo psi = new ProcessStartInfo($"{AppConfig.Link.Changepassword}&token={AppConfig.User.UserStr}")
                {
                    UseShellExecute = true
                };
                Process.Start(psi);
                return;
            }
            catch
            {

            }
        }
        //4:客服链接
        private void btn_customer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This link takes "?token=", so Link.Customer must have no query part of its own;
                // a missing user ends silently in the catch.
                ProcessStartInfo psi = new ProcessStartInfo($"{AppConfig.Link.Customer}?token={AppConfig.User.UserStr}")
                {
                    UseShellExecute = true
                };
                Process.Start(psi);
                return;
            }
            catch
            {

            }
        }
        //5:帮助链接
        private void Btn_help_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The help page is opened without a token.
                ProcessStartInfo psi = new ProcessStartInfo($"{AppConfig.Link.Help}")
                {
                    UseShellExecute = true
                };
                Process.Start(psi);
                return;
            }
            catch
            {

            }
        }
        // -------------------------------------  End   -------------------------
        private void OpenLanguageWindow(object sender, RoutedEventArgs e)
        {
            // BeginInvoke defers the modal dialog until the current click handling has finished.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LanguageWindow languageWin = new LanguageWindow { Owner = this };
                languageWin.Loaded += (s, a) =>
                {
                    if (languageWin.Owner != null)
                    {
                        // RestoreBounds gives this window's normal-state rectangle, so the dialog
                        // is centred on it even while this window is maximized; Width and Height
                        // are read in Loaded, when the dialog's size is set.
                        Rect parentBounds = languageWin.Owner.RestoreBounds;
                        languageWin.Left = parentBounds.Left + (parentBounds.Width - languageWin.Width) / 2;
                        languageWin.Top = parentBounds.Top + (parentBounds.Height - languageWin.Height) / 2;
                    }
                };
                // After a language is picked, OnLanguageSelected relabels the window and also
                // re-requests the line list and user info.
                languageWin.LanguageSelected += OnLanguageSelected;
                languageWin.ShowDialog();
            }));
        }

        private void OnLanguageSelected()
        {
            this.SetupUI();
            this.GetLines();
            this.GetUserInfo();
        }

        /// <summary>
        /// A response whose "type" is "1" clears the system proxy and offers free time instead of
        /// connecting. Any other "type" value does nothing. A response without "type" goes on to
        /// the server probe, whose failures also end in the catch below.
        /// </summary>
        private async void SetConnectConfig(string result)
        {
            try
            {
                // An empty result returns before any UI reset.
                if (string.IsNullOrEmpty(result)) return;
                // Kept in a field because CheckServerAsync, checkServer and PreConnect all read
                // this same response later.
                connInfoJsonObject = JObject.Parse(result);
                if (connInfoJsonObject["type"] != null)
                {
                    string type = connInfoJsonObject["type"]?.ToString();
                    if (type == "1")
                    {
                        // The proxy is cleared and the button reset before the modal free-time
                        // dialog opens.
                        Socks5Proxy.CancelSystemProxy();
                        ResumeConnState();
                        TryoutFree();
                    }
                } else
                {
                    // 检查服务器连通性
                    await CheckServerAsync();
                }
            }
            catch (Exception)
            {
                // A malformed response resets the connect button and shows a message instead of
                // connecting.
                ResumeConnState();
                // StopAnimation halts the spinner that DoConnect started.
                this.StopAnimation();
                MessageBoxHelper.ShowInfo(this, LanguageHelper.Instance().GetTranslation("023"));
            }
        }

        /// <summary>
        /// Writes the connect response to disk and starts the connection. The file is written
        /// first, overwriting any earlier file, because BeginConnect hands this same
        /// Resources\config.json path to xray. When called from checkServer, an exception here,
        /// such as a non-numeric local_port, lands in checkServer's catch and starts another
        /// connect_info request.
        /// </summary>
        public void PreConnect()
        {
            using (StreamWriter outputFile = new StreamWriter(Path.Combine(System.Windows.Forms.Application.StartupPath, "Resources", "config.json"), false))
            {
                outputFile.WriteLine(connInfoJsonObject["config"]["config"].ToString());
            }
            this.local_port = int.Parse(connInfoJsonObject["config"]["local_port"].ToString());
            BeginConnect();
        }

        /// <summary>
        /// If "test" lacks server_ip or server_port the probe is skipped and the connection starts
        /// directly. A response with no "test" object at all throws here on the null index and ends
        /// in SetConnectConfig's catch.
        /// </summary>
        public async Task CheckServerAsync() // 异步方法
        {
            if (connInfoJsonObject["test"]["server_ip"] == null || connInfoJsonObject["test"]["server_port"] == null)
            {
                PreConnect();
                return;
            }
            // Stored before probing so that a failed probe's retry sends these ids; a missing key
            // throws and also ends in SetConnectConfig's catch.
            this.ignoreServerIds = connInfoJsonObject["ignore_server_ids"].ToString();
            await checkServer();
        }

        /// <summary>
        /// Probes the test server over TCP before connecting. It connects, then waits up to
        /// connectTimeout milliseconds for the connect and the same again for the first read. For
        /// example, with connectTimeout 3000 a silent server costs up to about 6 seconds before the
        /// retry. Any timeout, a reply other than the exact text "OK" or "K", or an exception sends
        /// it back to getConnectInfo, and each such failure starts one more connect_info round
        /// trip.
        /// </summary>
        private async Task checkServer()
        {
            string serverIp = connInfoJsonObject["test"]["server_ip"].ToString();
            int serverPort = int.Parse(connInfoJsonObject["test"]["server_port"].ToString());
            int timeout = int.Parse(connInfoJsonObject["test"]["connectTimeout"].ToString());
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    // 设置连接超时
                    var connectTask = client.ConnectAsync(serverIp, serverPort);
                    // 判断连接是否超时
                    if (await Task.WhenAny(connectTask, Task.Delay(timeout)) != connectTask)
                    {
                        // Connect did not finish within the timeout, so a new connect_info request
                        // is made with the stored ignore_server_ids.
                        getConnectInfo();
                        return;
                    }
                    // 获取流
                    using (NetworkStream stream = client.GetStream())
                    {
                        // 读取服务器返回的数据
                        byte[] buffer = new byte[1024];
                        // Only this one read of up to 1024 bytes counts, and it is compared whole,
                        // so a reply such as "OK\n" or one with extra bytes fails the check.
                        var receiveTask = stream.ReadAsync(buffer, 0, buffer.Length);
                        // 判断读取是否超时
                        if (await Task.WhenAny(receiveTask, Task.Delay(timeout)) != receiveTask)
                        {
                            getConnectInfo();
                            return;
                        }
                        // The read has already completed here, so the await only takes its byte
                        // count; 0 bytes (server closed) decodes to "", which fails the check.
                        int read = await receiveTask;
                        string receivedData = Encoding.UTF8.GetString(buffer, 0, read);
                        if (receivedData != "OK" && receivedData != "K")
                        {
                            getConnectInfo();
                            return;
                        }
                        // PreConnect runs inside this try, so its exceptions also lead to
                        // getConnectInfo.
                        PreConnect();
                        return;
                    }
                }
                catch (Exception)
                {
                    // Covers refused connections, DNS failures and read errors alike: each one
                    // becomes another connect_info request.
                    getConnectInfo();
                    return;
                }
                finally
                {
                    client.Close();
                }
            }
        }

        private void TryoutFree()
        {
            // ButtonClicked is wired to ReceiveTime, which posts the same "receive" request as the
            // receive button.
            var dialogInfo = new DialogInfo();
            dialogInfo.title = LanguageHelper.Instance().GetTranslation("052");
            dialogInfo.content = LanguageHelper.Instance().GetTranslation("081");
            dialogInfo.cancel_button_text = LanguageHelper.Instance().GetTranslation("022");
            dialogInfo.confirm_button_text = LanguageHelper.Instance().GetTranslation("082");
            CustomDialog dialog = new CustomDialog(dialogInfo);
            dialog.Owner = this;
            dialog.ButtonClicked += ReceiveTime;
            dialog.ShowDialog();
        }

        private void SetUserTime()
        {
            // With no user both boxes show nothing.
            this.tb_account.Text = AppConfig.User?.Name;
            this.tb_time_left.Text = AppConfig.User?.VipTimeHour;
        }

        private void SetReceiveState()
        {
            var brush = new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri("pack://application:,,,/image/lingqu_2.png"))
            };
            var brush2 = new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri("pack://application:,,,/image/lingqu_3.png"))
            };
            // Received == 1 shows the lingqu_3 image and disables the button; any other value, or
            // no user, shows lingqu_2 and enables it.
            if (AppConfig.User?.Received == 1)
            {
                this.bt_receive.Background = brush2;
                this.bt_receive.IsEnabled = false;
                return;
            }
            this.bt_receive.Background = brush;
            this.bt_receive.IsEnabled = true;
        }

        private void SetCurLine(LineBean bean)
        {
            // Callers pass a non-null line: SelectLine returns early without a selection, and
            // HandleLines passes only a matched line.
            this.tb_cur_line.Text = bean.title;
        }

        private void Show(object sender, EventArgs e)
        {
            // Reverses Window_StateChanged: puts the taskbar entry back, restores the window from
            // minimized and brings it forward.
            this.ShowInTaskbar = true;
            this.WindowState = System.Windows.WindowState.Normal;
            this.Activate();
        }

        private void Close(object sender, EventArgs e)
        {
            // Shuts down the whole application, not just this window, after removing the tray
            // icon.
            notifyIcon.Dispose();
            Application.Current.Shutdown();
        }
        // 定时器
        private void UserInfoTask()
        {
            try
            {
                // 120 × 1000 = 120000 ms; setting Enabled in the initializer starts the timer at
                // once, and its first tick comes one interval later.
                int refreshTime = 120 * 1000;
                taskTimer = new Timer
                {
                    Enabled = true,
                    // Interval 单位为毫秒，两分钟刷新一次
                    Interval = refreshTime
                };
                // Time_Elapsed only starts a request; the UI updates come later through Success,
                // which uses the Dispatcher.
                taskTimer.Elapsed += new ElapsedEventHandler(this.Time_Elapsed);
            }
            catch (Exception)
            {
            }
        }

        private void Time_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.GetUserInfo();
        }

        private async void GetUserInfo()
        {
            // Task.Run starts the request off the UI thread. The result comes back through Success
            // with key "user_info", and Failure has no user_info branch, so a failed refresh
            // changes nothing on screen.
            await Task.Run(() =>
            {
                Dictionary<string, object> content = new Dictionary<string, object>
                {
                    { "token", AppConfig.User?.Token }
                };
                ZALDELIAHttp userInfoHttp = new ZALDELIAHttp("user_info", content, this);
                userInfoHttp.AsyncRequest();
            });
        }

        private async void GetLines()
        {
            // The loading overlay is shown on the UI thread and hidden by either Success or
            // Failure for "line_list".
            LoadingHelper.Instance.Show(this, "Loading");
            Dictionary<string, object> content = new Dictionary<string, object>
            {
                { "token", AppConfig.User?.Token }
            };
            await Task.Run(() =>
            {
                ZALDELIAHttp listhttp = new ZALDELIAHttp("line_list", content, this);
                listhttp.AsyncRequest();
            });
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is started only while the left button is held down during the move.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Stops and disposes the refresh timer, removes the system proxy and the tray icon,
            // then closes the window.
            taskTimer?.Stop();
            taskTimer?.Dispose();
            Socks5Proxy.CancelSystemProxy();
            notifyIcon.Dispose();
            this.Close();
        }

        private void Receive_Click(object sender, RoutedEventArgs e)
        {
            doReceiveTime();
        }

        private void ReceiveTime(object sender, EventArgs e)
        {
            doReceiveTime();
        }

        private void doReceiveTime()
        {
            // The overlay is hidden by the "receive" branch of Success or Failure; the task is not
            // awaited, so this method returns at once.
            LoadingHelper.Instance.Show(this, "Receiving");
            Dictionary<string, object> content = new Dictionary<string, object>
            {
                { "token", AppConfig.User?.Token }
            };
            Task.Run(() =>
            {
                ZALDELIAHttp userInfoHttp = new ZALDELIAHttp("receive", content, this);
                userInfoHttp.AsyncRequest();
            });
        }

        private void QuitClick(object sender, RoutedEventArgs e)
        {
            // Same logout sequence as the member links, but it is offered to every account type
            // and uses its own confirm text.
            if (MessageBoxHelper.ShowConfirm(this, LanguageHelper.Instance().GetTranslation("053")))
            {
                taskTimer?.Stop();
                AppConfig.User = null;
                Socks5Proxy.CancelSystemProxy();
                LoginWindow loginWin = new LoginWindow();
                Application.Current.MainWindow = loginWin;
                loginWin.Show();
                notifyIcon.Dispose();
                this.Close();
            }
        }

        private void Select1_Click(object sender, RoutedEventArgs e)
        {
            // Radio images for the close dialog: this one marks "hide" as chosen and sets quitType
            // 1.
            BitmapImage unSelectImage = new BitmapImage(new Uri("pack://application:,,,/image/ic_radio_nor.png"));
            BitmapImage selectImage = new BitmapImage(new Uri("pack://application:,,,/image/ic_radio_sel.png"));
            this.img_hide.Source = selectImage;
            this.img_quit.Source = unSelectImage;
            quitType = 1;
        }

        private void Select2_Click(object sender, RoutedEventArgs e)
        {
            // Marks "quit" as chosen and sets quitType 2.
            BitmapImage unSelectImage = new BitmapImage(new Uri("pack://application:,,,/image/ic_radio_nor.png"));
            BitmapImage selectImage = new BitmapImage(new Uri("pack://application:,,,/image/ic_radio_sel.png"));
            this.img_hide.Source = unSelectImage;
            this.img_quit.Source = selectImage;
            quitType = 2;
        }

        private void CancelSelectClick(object sender, RoutedEventArgs e)
        {
            // Hides the close dialog without acting on the choice.
            this.gridClose.Visibility = Visibility.Hidden;
        }

        private void OKSelectClick(object sender, RoutedEventArgs e)
        {
            this.gridClose.Visibility = Visibility.Hidden;
            // Minimizing goes through Window_StateChanged, which hides the taskbar entry and
            // leaves only the tray icon; quitType 2 removes the proxy and closes the window.
            if (quitType == 1)
            {
                this.WindowState = WindowState.Minimized;
            }
            else
            {
                taskTimer?.Stop();
                Socks5Proxy.CancelSystemProxy();
                notifyIcon.Dispose();
                this.Close();
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Only minimizing is handled here; the taskbar entry comes back through Show.
            if (WindowState == WindowState.Minimized)
            {
                this.ShowInTaskbar = false;
                this.notifyIcon.Visible = true;
            }
        }

        /// <summary>
        /// Called off the UI thread by ZALDELIAHttp; each branch moves its work onto the Dispatcher
        /// before touching controls or the line list.
        /// </summary>
        public void Success(string key, string result)
        {
            if (key == "line_list")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LoadingHelper.Instance.Hide(this);
                    try
                    {
                        // A parse failure after Clear leaves lineListAll empty or partly filled
                        // while the list box keeps its old items, since HandleLines is not
                        // reached.
                        this.lineListAll?.Clear();
                        JArray lineList = JArray.Parse(result);
                        for (int i = 0; i < lineList.Count; i++)
                        {
                            JObject lineObj = lineList[i].Value<JObject>();
                            LineBean lineBean = new LineBean
                            {
                                id = lineObj.Value<string>("id"),
                                flag = lineObj.Value<string>("flag"),
                                title = lineObj.Value<string>("title"),
                                is_free = lineObj.Value<int>("is_free"),
                                usable = lineObj.Value<int>("usable"),
                                summary = lineObj.Value<string>("summary"),
                                delay = lineObj.Value<string>("ping") + "ms"
                            };
                            this.lineListAll.Add(lineBean);
                        }
                        this.HandleLines();
                    }
                    catch (Exception) { }
                }));
            }
            else if (key == "receive")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LoadingHelper.Instance.Hide(this);
                    try
                    {
                        // The receive response is handed to HttpHelper.SetUser, then the receive
                        // button and the account and time labels are redrawn from AppConfig.User.
                        HttpHelper.SetUser(result);
                        SetReceiveState();
                        SetUserTime();
                    }
                    catch (Exception) { }
                }));
            }
            else if (key == "connect_info")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // SetConnectConfig is async void, so this only starts it; its later steps
                    // resume on the UI thread after each await.
                    this.SetConnectConfig(result);
                }));
            }
            else if (key == "user_info")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    HttpHelper.SetUser(result);
                    SetUserTime();
                    // Disconnects only when time left is exactly 0, a connection is up, and the
                    // current line has is_free 0; free lines stay connected.
                    if (AppConfig.User?.TimeLeft == 0 && AppConfig.IsConnected)
                    {
                        if (CurLine?.is_free == 0)
                        {
                            // 会员线路时间为0，立即断开连接
                            Socks5Proxy.CancelSystemProxy();
                            ResumeConnState();
                            AppConfig.IsConnected = false;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Handles "receive", "connect_info" and "line_list" errors; other keys, including
        /// "user_info", do nothing.
        /// </summary>
        public void Failure(string key, string error)
        {
            if (key == "receive")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LoadingHelper.Instance.Hide(this);
                    MessageBoxHelper.ShowInfo(this, error);
                }));
            }
            else if (key == "connect_info")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A failed connect_info request resets the connect button and shows the
                    // server's error text.
                    ResumeConnState();
                    LoadingHelper.Instance.Hide(this);
                    MessageBoxHelper.ShowInfo(this, error);
                }));

            }
            else if (key == "line_list")
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LoadingHelper.Instance.Hide(this);
                }));
            }
        }

        private void ModeClick1(object sender, RoutedEventArgs e)
        {
            // The mode cannot change while connected, since getConnectInfo reads "part" only when
            // a connection starts.
            if (AppConfig.IsConnected)
            {
                MessageBoxHelper.ShowWarning(this, LanguageHelper.Instance().GetTranslation("091"));
                return;
            }
            AppConfigHelper.SetVal("part", "0");
            this.ShowMode();
        }

        private void ModeClick2(object sender, RoutedEventArgs e)
        {
            if (AppConfig.IsConnected)
            {
                MessageBoxHelper.ShowWarning(this, LanguageHelper.Instance().GetTranslation("091"));
                return;
            }
            AppConfigHelper.SetVal("part", "1");
            this.ShowMode();
        }

        private void ShowMode()
        {
            // Any stored value other than "0" shows the second state; the two buttons swap white
            // and blue (52, 162, 255) text along with the image.
            string mode = AppConfigHelper.GetVal("part", "0");
            if (mode == "0")
            {
                BitmapImage bitmap = new BitmapImage(new Uri("pack://application:,,,/image/qiehuan_2.png"));
                this.btnModeGlobal.Foreground = new SolidColorBrush(Colors.White);
                this.btnModeRule.Foreground = new SolidColorBrush(Color.FromArgb(255, 52, 162, 255));
                this.img_mode.Source = bitmap;
            }
            else
            {
                this.btnModeGlobal.Foreground = new SolidColorBrush(Color.FromArgb(255, 52, 162, 255));
                this.btnModeRule.Foreground = new SolidColorBrush(Colors.White);
                BitmapImage bitmap = new BitmapImage(new Uri("pack://application:,,,/image/qiehuan_1.png"));
                this.img_mode.Source = bitmap;
            }
            return;
        }
        
        /// <summary>
        /// Guards the spinner so repeated StartAnimation calls do not restart it; a call with -1
        /// while it is already turning forward changes nothing.
        /// </summary>
        bool isRotating = false;
        public void StartAnimation(int rotateDirection = 1)
        {
            if (!isRotating)
            {
                // Direction 1 turns 0→360 degrees each second, and -1 turns 0→-360, repeating
                // until StopAnimation.
                DoubleAnimation animation = new DoubleAnimation
                {
                    From = 0,
                    To = 360 * rotateDirection,
                    Duration = TimeSpan.FromSeconds(1),
                    RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever
                };
                rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
                isRotating = true;
            }
        }

        public void StopAnimation()
        {
            if (isRotating)
            {
                // Passing null removes the animation, and the angle falls back to its base value.
                rotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);
                isRotating = false;
            }
        }
        public void DoConnect()
        {
            this.StartAnimation();
            // A fresh attempt starts with no ignored servers; the probe loop fills this in again.
            this.ignoreServerIds = "";
            var bitmap = new BitmapImage(new Uri("pack://application:,,,/image/lianjie_2b.png"));
            this.connBg.Source = bitmap;
            this.tbState.Text = LanguageHelper.Instance().GetTranslation("029");
            // The connect button stays disabled from ConnClick or the double-click handler until
            // BeginConnect or ResumeConnState turns it back on.
            getConnectInfo();
        }

        /// <summary>
        /// The finally block re-enables the button, except after a connect has begun: then it stays
        /// off until BeginConnect or ResumeConnState turns it back on.
        /// </summary>
        private void ConnClick(object sender, RoutedEventArgs e)
        {
            bool connecting = false;
            try
            {
                this.btConn.IsEnabled = false;
                if (AppConfig.IsConnected)
                {
                    // CloseLink resets the UI itself, and the finally block re-enables the button
                    // as well.
                    CloseLink();
                    return;
                }
                if (string.IsNullOrEmpty(this.CurLine?.id))
                {
                    ResumeConnState();
                    MessageBoxHelper.ShowWarning(this, LanguageHelper.Instance().GetTranslation("027"));
                    return;
                }
                DoConnect();
                connecting = true;
                return;
            }
            catch
            {
                ResumeConnState();
                return;
            }
            finally
            {
                if (!connecting)
                {
                    this.btConn.IsEnabled = true;
                }
            }
        }

        private async void getConnectInfo()
        {
            // Values are read when the request is built, so a retry after a failed probe sends the
            // current line, mode and ignored ids.
            Dictionary<string, object> content = new Dictionary<string, object>
            {
                { "token", AppConfig.User?.Token },
                { "line_id", CurLine?.id },
                { "mode", AppConfigHelper.GetVal("part", "0") },
                { "ignore_server_ids", this.ignoreServerIds },
            };
            await Task.Run(() =>
            {
                ZALDELIAHttp userInfoHttp = new ZALDELIAHttp("connect_info", content, this);
                userInfoHttp.AsyncRequest();
            });
        }

        private void CloseLink()
        {
            // The reverse spin runs only within this call: CancelSystemProxy starts on its own
            // thread, Socks5Proxy.Delay(500) waits, then the UI is reset, IsConnected cleared and
            // the spinner stopped.
            this.StartAnimation(-1);
            new Thread(() =>
            {
                Socks5Proxy.CancelSystemProxy();
            }).Start();
            Socks5Proxy.Delay(500);
            ResumeConnState();
            AppConfig.IsConnected = false;
            this.StopAnimation();
        }

        private void BeginConnect()
        {
            // xray looks up its asset files through XRAY_LOCATION_ASSET; setting it on this
            // process before StartXray lets the child process inherit it.
            EnvironmentVariableHelper.SetProcessEnvironmentVariable("XRAY_LOCATION_ASSET", System.Windows.Forms.Application.StartupPath + "\\Resources");
            string XRay_path = Path.Combine(System.Windows.Forms.Application.StartupPath, "Resources", "xray.exe");
            string XRay_config_path = Path.Combine(System.Windows.Forms.Application.StartupPath, "Resources", "config.json");

            try
            {
                XrayHandler.StartXray(XRay_path, XRay_config_path);
                Socks5Proxy.SetSocks5Proxy("127.0.0.1", this.local_port);
                Socks5Proxy.Delay(500);
                this.connState.Visibility = Visibility.Visible;
                this.tbState.Text = LanguageHelper.Instance().GetTranslation("025");
                AppConfig.IsConnected = true;
                // The button is re-enabled only after a successful start, matching ConnClick,
                // which leaves it off while connecting.
                this.btConn.IsEnabled = true;
            }
            catch (FileNotFoundException)
            {
                // Only FileNotFoundException is handled here; other exceptions reach the caller,
                // such as checkServer's catch, which requests new connect info. The finally stops
                // the spinner either way.
                MessageBoxHelper.ShowError(this, LanguageHelper.Instance().GetTranslation("023"));
                this.ResumeConnState();
            }
            finally
            {
                this.StopAnimation();
            }
        }

        private void ResumeConnState()
        {
            // Restores the idle image, text and button; it does not touch AppConfig.IsConnected,
            // which callers set themselves.
            var bitmap = new BitmapImage(new Uri("pack://application:,,,/image/lianjie_1b.png"));
            this.connBg.Source = bitmap;
            this.connState.Visibility = Visibility.Hidden;
            this.btConn.IsEnabled = true;
            this.tbState.Text = LanguageHelper.Instance().GetTranslation("026");
        }

        public void UserApiSuccess(string result)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Refreshes the user, then starts xray with whatever config.json and local_port
                // are already in place, without a new connect_info request.
                HttpHelper.SetUser(result);
                SetUserTime();
                LoadingHelper.Instance.Hide(this);
                BeginConnect();
            }));
        }

        public void UserApiFailure(string error)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadingHelper.Instance.Hide(this);
                MessageBoxHelper.ShowError(this, LanguageHelper.Instance().GetTranslation("006"));
            }));
        }

        private void SelectLine()
        {
            // No selection leaves CurLine and the stored choice unchanged.
            if (this.LineList.SelectedIndex < 0)
            {
                return;
            }
            LineBean? selectedItem = (LineBean?)LineList.SelectedItem;
            // Stored as a JSON object with "line_id" and "line_name" under "choose_line";
            // HandleLines matches "line_id" against the next line list.
            string chooseLine = JsonConvert.SerializeObject(new Dictionary<string, string?>
            {
                {"line_id", selectedItem?.id },
                {"line_name", selectedItem?.title }
            });
            AppConfigHelper.SetVal("choose_line", chooseLine);
            this.CurLine = selectedItem;
            this.SetCurLine(this.CurLine);
        }

        /**
        * 单击选择线路
        */
        private void SelectItemLineClick(object sender, RoutedEventArgs e)
        {
            // A disabled connect button means a connect or disconnect is under way, so the
            // selection is not changed.
            if (!this.btConn.IsEnabled) {
                return;
            }
            // 如果正在连接，禁止单击修改选择
            if (AppConfig.IsConnected)
            {
                return;
            }
            this.SelectLine();
        }

        /**
         * 双击选择线路
         */
        private void SelectItemLineDoubleClick(object sender, RoutedEventArgs e)
        {
            if (!this.btConn.IsEnabled)
            {
                return;
            }
            // Disabled for the whole switch; BeginConnect, ResumeConnState or the same-line branch
            // below turn it back on.
            this.btConn.IsEnabled = false;
            if (AppConfig.IsConnected)
            {
                LineBean? selectedItem = (LineBean?)LineList.SelectedItem;
                // Double-clicking the line already in use keeps the current connection.
                if (selectedItem?.id == this.CurLine?.id)
                {
                    this.btConn.IsEnabled = true;
                    return;
                } else
                {
                    // 关闭连接
                    this.CloseLink();
                }
            }
            // Reached when not connected or after CloseLink, so the new line is stored and
            // connected.
            this.SelectLine();
            this.DoConnect();
        }
        
        /// <summary>
        /// Filters lineListAll by the current tab and restores the stored selection. key_line_type
        /// "1" keeps lines with is_free 1, "2" keeps is_free 0, and any other value shows none. For
        /// example, with lines A (free), B (VIP), C (free), tab "1" and stored id C, the list
        /// becomes [A, C] and selectedIndex is 1. CurLine is replaced only when the stored id is
        /// among the shown lines; otherwise it keeps its earlier value.
        /// </summary>
        public void HandleLines()
        {
            string chooseLineStr = AppConfigHelper.GetVal("choose_line", "");
            Dictionary<string, string> chooseLine = null;
            if (!string.IsNullOrEmpty(chooseLineStr))
            {
                chooseLine = JsonConvert.DeserializeObject<Dictionary<string, string>>(chooseLineStr);
            }
            string lineType = AppConfigHelper.GetVal("key_line_type", "1");
            var lines = new List<LineBean>();
            int index = -1;
            int selectedIndex = -1;
            // The old source is detached before the new list is built and assigned below.
            this.LineList.ItemsSource = null;
            foreach (LineBean line in lineListAll)
            {
                if ((lineType == "1" && Equals(line.is_free, 1)) || (lineType == "2" && Equals(line.is_free, 0)))
                {
                    lines.Add(line);
                    index++;
                    if (chooseLine != null && chooseLine.ContainsKey("line_id") && chooseLine["line_id"].Equals(line.id))
                    {
                        this.CurLine = line;
                        selectedIndex = index;
                        this.SetCurLine(this.CurLine);
                    }
                }
            }
            // 填充数据
            this.LineList.ItemsSource = lines;
            // Selected once the list holds the lines: an index set on the empty list is dropped.
            this.LineList.SelectedIndex = selectedIndex;
            // 滚动到选中的位置--这个方法必须放在上面LineList.ItemSource之后
            if (this.LineList.SelectedIndex > -1)
            {
                // ScrollIntoView needs the items already bound, which is why it comes after
                // ItemsSource is assigned.
                this.LineList.ScrollIntoView(this.LineList.Items[this.LineList.SelectedIndex]);
            }
        }

        public void LineTypeChoose(object sender, RoutedEventArgs e)
        {
            string oldTag = AppConfigHelper.GetVal("key_line_type", "1");
            // The clicked button's Tag holds the line type ("1" or "2"); clicking the tab already
            // active does nothing.
            string cur_tag = ((sender as Button)!.Tag)?.ToString();
            if (cur_tag != oldTag)
            {
                AppConfigHelper.SetVal("key_line_type", cur_tag);
                HandleLines();
                RefreshUI();
            }
        }

        public void RefreshUI()
        {
            // "1" highlights ButtonFree in blue with white text; any other value highlights
            // ButtonVip instead.
            string lineType = AppConfigHelper.GetVal("key_line_type", "1");
            if (lineType == "1")
            {
                ButtonFree.Background = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#FF2798EE")));
                ButtonFree.Foreground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#FFFFFFFF")));
                ButtonVip.Background = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#FFFFFFFF")));
                ButtonVip.Foreground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#FF2798EE")));

            }
            else
            {
                ButtonVip.Background = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#FF2798EE")));
                ButtonVip.Foreground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#FFFFFFFF")));
                ButtonFree.Background = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#FFFFFFFF")));
                ButtonFree.Foreground = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#FF2798EE")));
            }
        }
    }
}
