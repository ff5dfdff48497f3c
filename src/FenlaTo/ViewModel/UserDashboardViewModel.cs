/*
 * Drives the dashboard's connect button. It restores the last chosen service and server from
 * AppConfig, starts or stops an external VPN client process for that service, and mirrors the
 * connection state into bound properties. Those properties cover the button image, status text and
 * color, visibility flags and an elapsed-time display. StartVPN works as a toggle, and a call
 * while a connection is starting or up goes to StopVPN. A client's stdout is watched for a success
 * line that calls VpnConnected. StopVPN kills the process, deletes the OpenVPN temp files and
 * resets the TAP adapter and the view.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using FenlaTo.Model;
using FenlaTo.Class;
using FenlaTo.Helpers;
using System.Text.Json;
using System.Text;
using System.Runtime.InteropServices;
using System.Linq;


using System.Windows.Threading;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using System.IO;



namespace FenlaTo.ViewModel
{
    class UserDashboardViewModel : MVVM.ViewModelBase

    {





        /// <summary>
        /// Set when a connect attempt starts and cleared only by StopVPN. Together with
        /// isVPNConnected it makes StartVPN a toggle, keeps the loading loop going and blocks view
        /// switches.
        /// </summary>
        private bool isVPNRunning;
        /// <summary>
        /// Set only by VpnConnected and cleared by StopVPN; it ends the loading animation loop.
        /// </summary>
        private bool isVPNConnected;
        /// <summary>
        /// Holds the openconnect or openvpn process started for the current connection; StopVPN
        /// kills and disposes it for Cisco, Static IP and OpenVpn.
        /// </summary>
        private Process vpnProcess;
        // The OpenVPN profile and credentials files of the running connection, deleted when it stops.
        private string[] vpnTempFiles = new string[0];

        private Process proxifierProcess;

        /// <summary>
        /// Ticks once per second on the dispatcher of the thread that built this view model,
        /// between StartTimer and StopTimer.
        /// </summary>
        private DispatcherTimer _timer;
        private TimeSpan _elapsedTime;

        /// <summary>
        /// These starting values match the disconnected layout that ClearVPNAnimationState
        /// restores.
        /// </summary>
        private Visibility _loadingIcon = Visibility.Collapsed;
        private Visibility _showTimer = Visibility.Collapsed;
        private Visibility _stopVPNVisibility = Visibility.Visible;
        private Visibility _connectedVPNVisibility = Visibility.Hidden;
        private Visibility _connectingVPNVisibility = Visibility.Hidden;
        private string _statusColor;
        private string _statusText;
        /// <summary>
        /// Selects which Start method runs and which AppConfig keys are read, such as
        /// "Cisco_LAST_SERVER_ADDRESS" when the value is "Cisco".
        /// </summary>
        private string _lastService;
        private string _serviceImage;
        private string _serverImage;
        private string _lastServerTitle;
        private string _connectImageSource;

        private ICommand _servicecommand;
        private ICommand _vpnStartCommand;
        private ICommand _servercommand;

        private readonly MainViewModel main;
        /// <summary>
        /// Each bound property below raises PropertyChanged only when its value actually changes.
        /// </summary>
        public Visibility LoadingIcon
        {
            get { return _loadingIcon; }
            set
            {
                if (_loadingIcon != value)
                {
                    _loadingIcon = value;
                    OnPropertyChanged(nameof(LoadingIcon));
                }
            }
        }

        public Visibility ShowTimer
        {
            get { return _showTimer; }
            set
            {
                if (_showTimer != value)
                {
                    _showTimer = value;
                    OnPropertyChanged(nameof(ShowTimer));
                }
            }
        }

        public Visibility ConnectedVPNVisibility
        {
            get { return _connectedVPNVisibility; }
            set
            {
                if (_connectedVPNVisibility != value)
                {
                    _connectedVPNVisibility = value;
                    OnPropertyChanged(nameof(ConnectedVPNVisibility));
                }
            }
        }

        public Visibility StopVPNVisibility
        {
            get { return _stopVPNVisibility; }
            set
            {
                if (_stopVPNVisibility != value)
                {
                    _stopVPNVisibility = value;
                    OnPropertyChanged(nameof(StopVPNVisibility));
                }
            }
        }

        public Visibility ConnectingVPNVisibility
        {
            get { return _connectingVPNVisibility; }
            set
            {
                if (_connectingVPNVisibility != value)
                {
                    _connectingVPNVisibility = value;
                    OnPropertyChanged(nameof(ConnectingVPNVisibility));
                }
            }
        }


        public string StatusColor
        {
            get { return _statusColor; }
            set
            {
                if (_statusColor != value)
                {
                    _statusColor = value;
                    OnPropertyChanged(nameof(StatusColor));
                }
            }
        }

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                if (_statusText != value)
                {
                    _statusText = value;
                    OnPropertyChanged(nameof(StatusText));
                }
            }
        }

        public string LastService
        {
            get { return _lastService; }
            set
            {
                if (_lastService != value)
                {
                    _lastService = value;
                    OnPropertyChanged(nameof(LastService));
                }
            }
        }

        public string ServiceImage
        {
            get { return _serviceImage; }
            set
            {
                if (_serviceImage != value)
                {
                    _serviceImage = value;
                    OnPropertyChanged(nameof(ServiceImage));
                }
            }
        }

        public string ServerImage
        {
            get { return _serverImage; }
            set
            {
                if (_serverImage != value)
                {
                    _serverImage = value;
                    OnPropertyChanged(nameof(ServerImage));
                }
            }
        }

        public string LastServerTitle
        {
            get { return _lastServerTitle; }
            set
            {
                if (_lastServerTitle != value)
                {
                    _lastServerTitle = value;
                    OnPropertyChanged(nameof(LastServerTitle));
                }
            }
        }

        public string ConnectImageSource
        {
            get { return _connectImageSource; }
            set
            {
                if (_connectImageSource != value)
                {
                    _connectImageSource = value;
                    OnPropertyChanged(nameof(ConnectImageSource));
                }
            }
        }

        /// <summary>
        /// The navigation commands go through SwitchViews, so they do nothing while a connection is
        /// starting or up.
        /// </summary>
        public ICommand ServiceCommand
        {
            get
            {
                if (_servicecommand == null)
                {
                    _servicecommand = new RelayCommand(param => SwitchViews("serviceList"));
                }
                return _servicecommand;
            }
        }
        /// <summary>
        /// Bound to the connect button; the same command both connects and disconnects, depending
        /// on the flags.
        /// </summary>
        public ICommand VpnStartCommand
        {
            get
            {
                if (_vpnStartCommand == null)
                {
                    _vpnStartCommand = new RelayCommand(param => StartVPN());
                }
                return _vpnStartCommand;
            }
        }

        public ICommand ServerCommand
        {
            get
            {
                if (_servercommand == null)
                {
                    _servercommand = new RelayCommand(param => SwitchViews("serverList"));
                }
                return _servercommand;
            }
        }

        /// <summary>
        /// Applies the disconnected look and prepares the one-second timer without starting it.
        /// </summary>
        public UserDashboardViewModel(MainViewModel _main)
        {
            main = _main;
            ConnectImageSource = "pack://application:,,,/Assets/power_stop.png";
            StatusText = "DISCONNECT";
            StatusColor = "#FF0000";


            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Tears down any connection through StopVPN. With nothing running, it still resets the TAP
        /// adapter and the view.
        /// </summary>
        public void onLogout()
        {
            StopVPN();
        }

        /// <summary>
        /// Must run before StartVPN or StopVPN, because it sets _lastService, and StopVPN calls
        /// Equals on that field.
        /// </summary>
        public void onViewLoad()
        {
            // Turns proxy auto-detect off; VpnConnected turns it back on, but only for P2P.
            ProxySettings.SetAutoDetect(false);
            
            ReloadTAPAdapter();

            // On first use the service defaults to Cisco, and that choice is saved.
            _lastService = AppConfig.Instance.Get("LAST_SERVICE");

            if (string.IsNullOrEmpty(_lastService))
            {
                _lastService = "Cisco";
                AppConfig.Instance.Set("LAST_SERVICE", _lastService);
            }

            // When no server is saved for this service yet, the first server in its cached list
            // becomes the default.
            if (string.IsNullOrEmpty(AppConfig.Instance.Get(_lastService + "_LAST_SERVER_TITLE")))
            {
                setDefaultServer();
            }

            // These assignments write the backing fields, so no PropertyChanged is raised here for
            // the service, title or images.
            _lastServerTitle = AppConfig.Instance.Get(_lastService + "_LAST_SERVER_TITLE");
            string lastServerFlag = AppConfig.Instance.Get(_lastService + "_LAST_SERVER_FLAG");

            // "Static IP" maps to the image name static_ip, and other service names are used as
            // file names unchanged; for example, Cisco gives Assets/Protocols/Cisco.png.
            _serviceImage = "pack://application:,,,/Assets/Protocols/" + (_lastService.Equals("Static IP") ? "static_ip": _lastService) + ".png";
            _serverImage = "pack://application:,,,/Assets/Flags/" + lastServerFlag + ".png";

        }


        /// <summary>
        /// Saves the title, address and flag of the first entry only, because the loop breaks after
        /// one item; an empty array saves nothing. Cisco and Static IP store the entry's Address,
        /// and other services store its ProfileUrl, under the same _LAST_SERVER_ADDRESS key.
        /// </summary>
        private void setDefaultServer()
        {
            JArray serverList = (JArray)AppConfig.Instance.GetServerDataCache()["Services"][_lastService];

            string serverAddress = _lastService == "Cisco" || _lastService == "Static IP" ? "Address" : "ProfileUrl";

            foreach (JToken item in serverList)
            {
                
                AppConfig.Instance.Set(_lastService + "_LAST_SERVER_TITLE", item.Value<string>("ServerName"));
                AppConfig.Instance.Set(_lastService + "_LAST_SERVER_ADDRESS", item.Value<string>(serverAddress));
                AppConfig.Instance.Set(_lastService + "_LAST_SERVER_FLAG", item.Value<string>("Flag"));

                break;
            }
        }

        /// <summary>
        /// Disables the TAP adapter, then enables it if devcon no longer reports it running. Each
        /// call waits for devcon to exit, so this blocks its caller for three or four devcon runs.
        /// </summary>
        private void ReloadTAPAdapter()
        {
            string tapId = DevconHelper.FindTapAdapterId();
            DevconHelper.Disable(tapId);
            if (!DevconHelper.IsEnabled(tapId))
            {
                DevconHelper.Enable(tapId);
            }
            
        }

        /// <summary>
        /// A call while a connection is starting or up stops it instead; otherwise the connecting
        /// look starts and the current service's start method runs.
        /// </summary>
        public void StartVPN()
        {
            
            if (isVPNRunning || isVPNConnected)
            {
                StopVPN();
                return;
            }
            
            // Must be set before loadingAnimation, whose loop runs only while this flag is true.
            isVPNRunning = true;
            
            // This async void call is not awaited, so the animation keeps cycling on its own until
            // VpnConnected or StopVPN changes the flags.
            loadingAnimation();

            switch (_lastService)
            {
                case "Cisco":
                    StartCiscoVPN();
                    break;
                case "Static IP":
                    StartCiscoVPN();
                    break;
                case "P2P":
                    StartP2PVPN();
                    break;
                case "Map":
                    StartMapVPN();
                    break;

                case "OpenVpn":
                    StartOpenVPN();
                    break;



            }

        }

        /// <summary>
        /// Clears both flags first, which ends the loading loop at its next check, then stops the
        /// timer and the client process. Cisco and Static IP only kill the process, while OpenVpn
        /// also deletes the profile and credentials files. The TAP adapter is reset and the
        /// disconnected view is restored for every service.
        /// </summary>
        private void StopVPN()
        {

            isVPNRunning = false;
            isVPNConnected = false;

            StopTimer();

            if (_lastService.Equals("OpenVpn"))
            {
                if (vpnProcess != null)
                {
                    if (!vpnProcess.HasExited)
                    {
                        vpnProcess.Kill();
                    }
                    vpnProcess.Dispose();
                    vpnProcess = null;
                }
                // File.Delete does nothing for a path that does not exist, so files never written
                // are fine here.
                foreach (string tempFile in vpnTempFiles)
                {
                    File.Delete(tempFile);
                }
                // Replaced with an empty array so that a later StopVPN has nothing left to delete.
                vpnTempFiles = new string[0];
            }
            else if (_lastService.Equals("Cisco") || _lastService.Equals("Static IP"))
            
            {
                

                if (vpnProcess != null)
                {
                    if (!vpnProcess.HasExited)
                    {
                        vpnProcess.Kill();
                    }
                    vpnProcess.Dispose();
                    vpnProcess = null;
                }
            }
            ReloadTAPAdapter();

            ClearVPNAnimationState();
        }

        /// <summary>
        /// Starts openconnect with the saved server address and the user name, and sends the
        /// password on stdin. stdout is then watched: an expired-certificate prompt is answered
        /// "no", and a "Connected as" line closes stdin and calls VpnConnected.
        /// </summary>
        private async void StartCiscoVPN()
        {
            string lastServerAddress = AppConfig.Instance.Get(_lastService + "_LAST_SERVER_ADDRESS");
            string username = AppConfig.Instance.Get("UserName");
            string password = AppConfig.Instance.Get("Password");
            var openConnectPath = System.IO.Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "Services",
                "OpenConnect",
                "openconnect.exe"
            );

            if (!File.Exists(openConnectPath))
                throw new FileNotFoundException("openConnect executable not found", openConnectPath);



            var vpnProcessInfo = new ProcessStartInfo
            {
                FileName = openConnectPath,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            // ArgumentList quotes each entry as needed, so a user name or address containing
            // spaces stays a single argument.
            vpnProcessInfo.ArgumentList.Add($"--user={username}");
            vpnProcessInfo.ArgumentList.Add("--passwd-on-stdin");
            // A missing address becomes an empty argument instead of null.
            vpnProcessInfo.ArgumentList.Add(lastServerAddress ?? string.Empty);

            var process = new Process
            {
                StartInfo = vpnProcessInfo
            };

            // The handler runs on a thread-pool thread, so VpnConnected raises its property
            // changes off the UI thread.
            process.OutputDataReceived += (s, e) =>
            {

                if (!string.IsNullOrEmpty(e.Data))
                {


                    if (e.Data.Contains("certificate expired"))
                    {
                        // Answers the certificate prompt, then skips the other checks for this
                        // line.
                        process.StandardInput.WriteLine("no");
                        return;
                    }
                    if (e.Data.Contains("Connected as"))
                    {
                        process.StandardInput.Flush();
                        // After stdin is closed, nothing more can be written to this process.
                        process.StandardInput.Close();
                        VpnConnected();
                    }
                }
            };
            // stderr is read and discarded; BeginErrorReadLine below keeps it drained, so the
            // child never blocks on a full pipe.
            process.ErrorDataReceived+= (s, e) =>
            {
            };

            // Start the process
            process.Start();

            // Start asynchronous reading
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Write password once (only if needed)
            process.StandardInput.WriteLine(password);

            // Stored so that StopVPN can kill it later; nothing here waits for the process.
            vpnProcess = process;



        }

        private void StartP2PVPN()
        {
        }

        private void StartMapVPN()
        {
        }

        /// <summary>
        /// Downloads the profile text from the saved address. Then, inside the success callback, it
        /// writes the profile and a username/password file to new temp files and runs openvpn on
        /// them. A download error calls StopVPN, which resets everything.
        /// </summary>
        private void StartOpenVPN()
        {

    string serverAddress = AppConfig.Instance.Get(_lastService + "_LAST_SERVER_ADDRESS");

   FileDownloader.GetFileContent(serverAddress, (content) =>
    {


            string profileFile = Path.Combine(
                Path.GetTempPath(),
                 Guid.NewGuid().ToString() + ".tmp");


            string credentialsFile = Path.Combine(
                Path.GetTempPath(),
                Guid.NewGuid().ToString() + ".tmp");
            // Recorded before either file is written, so StopVPN deletes whichever ones exist even
            // if a later step throws.
            vpnTempFiles = new[] { profileFile, credentialsFile };

            File.WriteAllText(profileFile, content);



        // Writes two lines, the user name and then the password, which is the file form
        // --auth-user-pass reads.
        File.WriteAllText( credentialsFile, AppConfig.Instance.Get("UserName") + "\n"+ AppConfig.Instance.Get("Password"));

        var exe = System.IO.Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory,
            "Services",
            "OpenVpn",
            "openvpn.exe"
    );


        if (!File.Exists(exe))
            throw new FileNotFoundException("OpenVPN executable not found", exe);

        // Both temp files are passed by quoted path; the data cipher list and the fallback cipher
        // are fixed.
        var vpnProcessInfo = new ProcessStartInfo
        {
            FileName = exe,
            Arguments = $"--config \"{profileFile}\" --auth-user-pass \"{credentialsFile}\" --data-ciphers \"AES-256-GCM:AES-128-GCM:CHACHA20-POLY1305:AES-128-CBC\" --data-ciphers-fallback AES-128-CBC",
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
            CreateNoWindow = true
        };

        var process = new Process
        {
            StartInfo = vpnProcessInfo
        };


        process.OutputDataReceived += (s, e) =>
        {

            if (!string.IsNullOrEmpty(e.Data))
            {


                // This openvpn log line marks the tunnel as up.
                if (e.Data.Contains("Initialization Sequence Completed"))
                {

                    VpnConnected();
                }
                else if (!e.Data.Contains("AUTH_FAILED"))
                {
                    // Reached only for lines without AUTH_FAILED: username and password prompts
                    // are answered from AppConfig on stdin.
                    if (e.Data.Contains("Auth Username"))
                    {
                        process.StandardInput.WriteLine(AppConfig.Instance.Get("UserName"));

                    }
                    else if (e.Data.Contains("Auth Password"))
                    {
                        process.StandardInput.WriteLine(AppConfig.Instance.Get("Password"));
                    }
                }


            }

        };

        process.ErrorDataReceived += (s, e) =>
        {
        };



            // Runs inside the download callback, so vpnProcess is set only after the profile has
            // arrived and the files are written.
            process.Start();

            // Start asynchronous reading
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            vpnProcess = process;



    }, (error) =>
    {
        // A failed download clears the flags, restores the disconnected view and resets the TAP
        // adapter.
        StopVPN();
    });

        }

        /// <summary>
        /// Called from a client's stdout handler. It shows the connected look and sets
        /// isVPNConnected, which stops the loading loop, then starts the elapsed timer from zero.
        /// For P2P it also turns proxy auto-detect back on.
        /// </summary>
        private void VpnConnected()
        {
            if (_lastService.Equals("P2P"))
            {
                ProxySettings.SetAutoDetect(true);
            }

            LoadingIcon = Visibility.Collapsed;
            StopVPNVisibility = Visibility.Hidden;
            ConnectingVPNVisibility = Visibility.Hidden;
            ConnectedVPNVisibility = Visibility.Visible;
            StatusText = "CONNECTED";
            StatusColor = "#4CAF50";
            isVPNConnected = true;
            ConnectImageSource = "pack://application:,,,/Assets/power_on.png";

            StartTimer();
        }

        /// <summary>
        /// Shows the connecting look and cycles four images, one every 400 ms, so one full cycle
        /// takes 1.6 s.
        /// </summary>
        private async void loadingAnimation()
        {
            LoadingIcon = Visibility.Visible;
            StopVPNVisibility = Visibility.Hidden;
            ConnectingVPNVisibility = Visibility.Visible;
            ConnectedVPNVisibility = Visibility.Hidden;
            StatusText = "Connecting";
            StatusColor = "#DAA915";

            string[] imagePaths = new string[]
            {
                "pack://application:,,,/Assets/loading0.png",
                "pack://application:,,,/Assets/loading1.png",
                "pack://application:,,,/Assets/loading2.png",
                "pack://application:,,,/Assets/loading3.png"
        };

            while (!isVPNConnected && isVPNRunning)
            {
                foreach (string path in imagePaths)
                {
                    if (isVPNConnected || !isVPNRunning)
                    {
                        break;
                    }

                    // The image is left as it is when the loop ends; VpnConnected or
                    // ClearVPNAnimationState sets the final image.
                    ConnectImageSource = path;


                    // Both flags are checked before each frame, so a connect or stop ends the loop
                    // within one 400 ms delay.
                    await Task.Delay(400);
                }
            }
        }

        /// <summary>
        /// Restores the disconnected look to match the initial field values and the constructor's
        /// settings.
        /// </summary>
        private void ClearVPNAnimationState()
        {
            ConnectImageSource = "pack://application:,,,/Assets/power_stop.png";
            StopVPNVisibility = Visibility.Visible;
            ConnectedVPNVisibility = Visibility.Hidden;
            ConnectingVPNVisibility = Visibility.Hidden;
            LoadingIcon = Visibility.Collapsed;
            StatusText = "DISCONNECT";
            StatusColor = "#FF0000";
        }

        /// <summary>
        /// Ignored while a connection is starting or up; otherwise the parameter's ToString names
        /// the target view.
        /// </summary>
        public void SwitchViews(object parameter)
        {
            
            if (isVPNRunning || isVPNConnected)
                return;

            main.SwitchToView(parameter.ToString());
        }

        private static string ToBase64Json(object obj)
        {
            string json = JsonSerializer.Serialize(obj);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void StartProxifierSilent()
        {
            string proxifierPath = Path.Combine(
                AppContext.BaseDirectory,
                "Services",
                "Proxifier",
                "Proxifier.exe");

            if (!File.Exists(proxifierPath))
                return;

            var processInfo = new ProcessStartInfo
            {
                FileName = proxifierPath,
                Arguments = "/VERYSILENT",
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };


            try
            {
                var process = new Process();

                process.StartInfo = processInfo;
                process.Start();

                proxifierProcess = process;


            }
            catch (Exception error)
            {

            }
        }
        /// <summary>
        /// Adds one second per tick, and the ElapsedTime setter also refreshes ElapsedTimeText.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            ElapsedTime = ElapsedTime.Add(TimeSpan.FromSeconds(1));
        }

        public string ElapsedTimeText
        {
            // hh shows only the hours part of the day, so 25 h 3 min is displayed as 01:03:00.
            get { return ElapsedTime.ToString(@"hh\:mm\:ss"); }
        }

        /// <summary>
        /// The setter notifies every time, without an equality check, for both the TimeSpan and its
        /// text.
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get { return _elapsedTime; }
            set
            {
                _elapsedTime = value;
                OnPropertyChanged(nameof(ElapsedTime));
                OnPropertyChanged(nameof(ElapsedTimeText));
            }
        }

        /// <summary>
        /// Resets the count to zero before starting, so each connection counts from 00:00:00.
        /// </summary>
        public void StartTimer()
        {
            ElapsedTime = TimeSpan.Zero;
            _timer.Start();
            ShowTimer = Visibility.Visible;
        }

        /// <summary>
        /// Stops the ticking and hides the display, but keeps the last value until the next
        /// StartTimer.
        /// </summary>
        public void StopTimer()
        {
            _timer.Stop();
            ShowTimer = Visibility.Collapsed;
        }

      

    }
}
