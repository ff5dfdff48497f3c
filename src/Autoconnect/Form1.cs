/*
 * Runs a VPN connection tool that also serves as a DNS forwarder on 127.0.0.1. The constructor
 * reads per-user registry settings (reseller id, relay DNS servers, saved credentials, auto
 * reconnect), shuffles the relay servers and starts a local DNS server, and ProcessQuery passes
 * each single-question query on through dnsClient. A server-list refresh runs on a worker thread
 * and then raises the shared redraw flag, which drawtimer polls before it rebinds the grid. A
 * connect goes Connect, then Disconnect, then DialAsync. Dialer events set vpnState and start
 * connectionTimer, and Timer_Action then checks the local addresses on each tick and redials up to
 * maxReconnect times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;
using ARSoft.Tools.Net.Dns;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using DotRas;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;
using System.Web;

namespace VPN
{
    public partial class Form1 : Form
    {
        // Handle to the connection. Returned from DotRas.RasDialer.DialAsync.
        static RasHandle handle = null;
        // Location of locally stored VPN phone book
        internal static readonly string PBKPath = Environment.GetEnvironmentVariable("appdata") + "\\zenviren\\galdano.pbk";
        static readonly string resText = Environment.CurrentDirectory + "\\res.txt";
        /// <summary>
        /// Upper bound on dial attempts in one session. connectbtn_Click resets the count to 0 and
        /// each Connect adds 1, so one manual connect plus nine automatic redials reach 10, and the
        /// next drop reports "Reconnect count exceeded".
        /// </summary>
        static int maxReconnect = 10;
        /// <summary>
        /// Counts Connect calls since the last manual connect or disconnect, and is compared
        /// against maxReconnect in Timer_Action.
        /// </summary>
        static int reconnectCount = 0;
        /// <summary>
        /// 1 while a connection is believed up (set on dial success, or at startup when VPN
        /// connections already exist), 0 otherwise. Timer_Action redials only from state 1, and
        /// Form1_Closing asks for confirmation only in state 1.
        /// </summary>
        static int vpnState = 0;
        /// <summary>
        /// Entity last passed to Connect. Timer_Action redials it and takes its IPmask for the
        /// address patterns, so it must be set before connectionTimer is enabled.
        /// </summary>
        static GALDANOInfoEntity activeConnection = null;
        /// <summary>
        /// Per-user key under HKEY_CURRENT_USER that holds defres, dnsservers, uname, pwd and
        /// areconnect.
        /// </summary>
        internal static readonly string RegRoot = "Software\\GALDANO\\Keys";
        static string resellerId = "";

        static string ipCheck = "http://address-check.example";
        static string vpnError = "http://errors.example/";
        /// <summary>
        /// The constructor appends the URL-encoded reseller id to this value and to resellerHome
        /// once, and later "&amp;username=" plus the encoded user is added each time the picture is
        /// loaded.
        /// </summary>
        static string getImage = "https://portal.example/reseller/getresimage.php?reseller=";
        static string resellerHome = "http://portal.example/en/g.php?r=";
        /// <summary>
        /// Starts as the HKEY_CURRENT_USER root and is replaced in the constructor by the opened
        /// RegRoot subkey, which every later read and write uses.
        /// </summary>
        Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser;
        /// <summary>
        /// True for a dial started by the user, false for one started by Timer_Action.
        /// Dialer_DialComplete uses it on failure to choose between resetting the buttons and
        /// rearming the connection watch.
        /// </summary>
        bool initialConnect = true;

        /// <summary>
        /// Shared between the refresh thread, which sets it, and the window thread, where drawtimer
        /// reads it and SetGd2DataSource clears it.
        /// </summary>
        static bool redraw = false;

        // version to apply update
        static int version = 115;
        
        /// <summary>
        /// Everything here runs on the window thread before the form is shown, including the
        /// registry reads, the scan of active connections and the start of the DNS proxy.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            disconnectbtn.Enabled = false;
            connectbtn.Enabled = false;
            drawtimer.Enabled = false;

            // Randomize master servers
            Random rng = new Random();
            // CreateSubKey opens the key and creates it when it is missing, so the GetValue calls
            // below return null, not fail, on a first run.
            regKey = regKey.CreateSubKey(RegRoot);
            // It's possible to configure the tool with a reseller id.
            if (regKey.GetValue("defres") != null)
            {
                resellerId = regKey.GetValue("defres").ToString();
                resellerId = resellerId.Trim();
                
            }
            // This literal is treated as no reseller id at all.
            if (resellerId == "REPLACETORESCODE")
            {
                resellerId = "";
            }
            // Only ids of four or more characters are appended. For "ab", getImage still ends in
            // "reseller=" and gets nothing after it.
            if (resellerId.Length > 3)
            {
                getImage += HttpUtility.UrlEncode(resellerId);
                resellerHome += HttpUtility.UrlEncode(resellerId);
            }

            List<IPAddress> primaryNS = new List<IPAddress>();
            primaryNS.Add(IPAddress.Parse("203.0.113.10"));
            primaryNS.Add(IPAddress.Parse("203.0.113.11"));
            primaryNS.Add(IPAddress.Parse("203.0.113.12"));
            primaryNS.Add(IPAddress.Parse("203.0.113.13"));
            // A comma-separated list of relay servers in the settings replaces the fixed four.
            if (regKey.GetValue("dnsservers") != null)
            {
                // Each comma-separated entry is trimmed and parsed. One entry that does not parse
                // throws IPAddress.Parse's FormatException out of the constructor.
                primaryNS = regKey.GetValue("dnsservers").ToString().Split(',').Select(a => IPAddress.Parse(a.Trim())).ToList();
            }

            //shuffle primary server order 
            int n = primaryNS.Count;
            // Fisher–Yates shuffle, which makes every order equally likely. With four servers, n
            // goes 3, 2, 1: index 3 swaps with a random index 0–3, then index 2 with one of 0–2,
            // then index 1 with 0–1.
            while (n > 1)
            {
                n--;
                int k = rng.Next(n + 1);
                IPAddress tmp = primaryNS[k];
                primaryNS[k] = primaryNS[n];
                primaryNS[n] = tmp;
            }

            // The shuffled order is the order of the list handed to the resolver that ProcessQuery
            // uses for every forwarded query.
            dnsClient = new DnsClient(primaryNS, 1900, 443);
            OperatingSystem os = System.Environment.OSVersion;
            Version vs = os.Version;
            // Replaces the process-wide ServicePointManager callback, so every HTTPS request made
            // through that stack accepts a certificate only when validation reports no
            // SslPolicyErrors at all.
            ServicePointManager.ServerCertificateValidationCallback = delegate(object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; };

            // Load saved setting for username and password.
            if (regKey.GetValue("uname") != null)
            {
                // Decrypt returns "" for anything it cannot read back, so a damaged stored value
                // just leaves the box empty.
                username.Text = Decrypt(regKey.GetValue("uname").ToString());
            }
            if (regKey.GetValue("pwd") != null)
            {
                password.Text = Decrypt(regKey.GetValue("pwd").ToString());
            }

            if (regKey.GetValue("areconnect") != null && regKey.GetValue("areconnect").ToString() == "1")
            {
                reconnectchk.Checked = true;
            }

            // PPTP is preselected. The checks below then disable the protocols the platform cannot
            // use: L2TP and SSTP on Win32Windows, and SSTP on NT major versions 3 to 5.
            pptpvpntype.Select();
            
            // Win9x default to pptp
            if (os.Platform == PlatformID.Win32Windows)
            {
                l2tpvpntype.Enabled = false;
                sstpvpntype.Enabled = false;
            }

            // NT version default based on version
            if (os.Platform == PlatformID.Win32NT)
            {
                // WinXP - disable SSTP
                if (vs.Major == 3 || vs.Major == 4 || vs.Major == 5)
                {
                    sstpvpntype.Enabled = false;
                }
            }

            // Each matching connection adds its entry name plus "\r\n", so the length is above 3
            // when the entry name has two or more characters. disconnectAllNext then makes the
            // first Disconnect click hang them all up.
            string activeString = activeConnections();

            if (activeString.Length > 3)
            {
                disconnectAllNext = true;
                MessageBox.Show("You have the following active VPN connections. Click OK and  Disconnect to disconnect them all.\r\n\r\n" + activeConnections(), "VPN connections active", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                disconnectbtn.Enabled = true;
                connectbtn.Enabled = false;
                vpnState = 1;
                connectionTimer.Enabled = false;
            }
            else
            {
                connectbtn.Enabled = true;
                disconnectbtn.Enabled = false;
            }

            // Disable username/pass if demo checked
            if (username.Text == "demo")
            {
                username.Text = "demo";
                username.Enabled = false;
                password.Text = "demo";
                password.Enabled = false;
                reconnectchk.Enabled = false;
                reconnectchk.Checked = false;
                demouser.Checked = true;
            }
            
            string u = username.Text.Trim();
            pPbox.ImageLocation = getImage + "&username=" + HttpUtility.UrlEncode(u);

            // Binds the DNS server to the loopback address, and ProcessQuery answers each request
            // it receives. Exceptions raised by the server go to server_ExceptionThrown.
            server = new DnsServer(System.Net.IPAddress.Parse("127.0.0.1"), 10, 10, ProcessQuery);
            server.ExceptionThrown += new EventHandler<ExceptionEventArgs>(server_ExceptionThrown);
            vpn.ShowBalloonTip(3000, "DNS proxy on localhost", "Starting ... ", ToolTipIcon.Info);
            if (DNSserver(true))
            {
                dnsstatus.AppendText(string.Format( "*** DNS proxy ready ***\r\n" +
                    "Your DNS queries will be encoded and relayed to our servers. To use, set your DNS servers to 127.0.0.1 in network properties.\r\n"));
            }
            else
            {
                dnsstatus.AppendText("*** DNS proxy could not start on 127.0.0.1 ***\r\n");
            }
        }

        /// <summary>
        /// Lists only connections whose device name contains PPTP, L2TP or SSTP, one entry name per
        /// line. It returns "" when there are none.
        /// </summary>
        private string activeConnections()
        {
            string ret = "";
            foreach (RasConnection conn in RasConnection.GetActiveConnections())
            {
                if (conn.Device.Name.Contains("PPTP") || conn.Device.Name.Contains("L2TP") || conn.Device.Name.Contains("SSTP"))
                {
                    ret += conn.EntryName + "\r\n";
                }
            }
            return ret;
        }


        private DnsClient dnsClient;
        private DnsServer server;

        // False when the server could not start, e.g. when another program holds the port.
        private bool DNSserver(bool start)
        {
            try
            {
                if (start)
                {
                    server.Start();
                }
                else
                {
                    server.Start();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            SetGd2DataSource();
        }

        /// <summary>
        /// Binds the grid to a snapshot of EnableList's values, so later changes to that dictionary
        /// show only on the next call. It also stops drawtimer and clears redraw so the rebind
        /// happens once per refresh. Example: with version 115 and nextAppVersion 116 the notice
        /// shows and version becomes 116, so the next refresh at 116 stays quiet.
        /// </summary>
        private void SetGd2DataSource()
        {
            redraw = false;
            drawtimer.Enabled = false;
            gd2.DataSource = new SortableBindingList<GALDANOInfoEntity>(SerialGALDANOHelper.EnableList.Values.ToList());

            if (GALDANOListHelper.nextAppVersion > version)
            {
                vpn.ShowBalloonTip(3000, "Connection tool upgrade available", "Please download from service provider", ToolTipIcon.Info);
                version = GALDANOListHelper.nextAppVersion;
            }
        }

        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {

        }

        private void GetData()
        {
            Thread getdata_thread = new Thread(_GetData);
            getdata_thread.Start();
        }

        /// <summary>
        /// Blocking network work that has to run off the window thread. The credentials are read
        /// through onWindowThread, whose Invoke waits, so login and passwd are filled in before
        /// they are tested.
        /// </summary>
        private void _GetData()
        {
            
            string login = "";
            string passwd = "";
            onWindowThread(delegate
            {
                if (demouser.Checked)
                {
                    login = "demo";
                    passwd = "demo";
                }
                else
                {
                    login = username.Text.Trim();
                    passwd = password.Text.Trim();
                }
            });
            // A login of zero or one character skips the fetch and the Save.
            if (login.Length > 1)
            {
                GALDANOListHelper.GetUSAIPVPNS(login, passwd, resellerId);
                SerialGALDANOHelper.Save();
            }
        }


        /// <summary>
        /// Called by the DNS server on its own threads. It reuses the incoming message as the
        /// response, so IsQuery is cleared first.
        /// </summary>
        public DnsMessageBase ProcessQuery(DnsMessageBase message, IPAddress clientAddress, ProtocolType protocol)
        {
            message.IsQuery = false;

            // use the global dns client to send and receive a dns message
            DnsMessage dnsMessage = message as DnsMessage;

            // Only messages with exactly one question are forwarded. Any other message goes
            // straight to the ServerFailure reply.
            if (dnsMessage != null && dnsMessage.Questions.Count == 1)
            {
                try
                {
                    DnsQuestion question = dnsMessage.Questions[0];

                    // The records come back through dnsClient, which holds the shuffled relay
                    // list. Answer and additional records are copied into the reply, and authority
                    // records are not.
                    DnsMessage resolved = dnsClient.Resolve(question.Name, question.RecordType, question.RecordClass);
                    if (resolved != null)
                    {
                        // add all dns records found in the forwarded query to the dns response of the proxy
                        foreach (DnsRecordBase answer in resolved.AnswerRecords)
                        {
                            dnsMessage.AnswerRecords.Add(answer);
                        }

                        foreach (DnsRecordBase additional in resolved.AdditionalRecords)
                        {
                            dnsMessage.AdditionalRecords.Add(additional);
                        }

                        dnsMessage.ReturnCode = ReturnCode.NoError;
                        // Lookups of this one fixed name succeed without a log line, and every
                        // other name is logged.
                        if (question.Name != "portal.example")
                        {
                            logDnsStatus(question.Name + " " + question.RecordType + "->");
                            logDnsStatus(" OK\r\n");
                        }

                        // return the proxy dns messages
                        return dnsMessage;
                    }
                    else
                    {
                        // With a null result the name is logged here and " No answer" below. An
                        // exception skips this line, so only " No answer" is logged.
                        logDnsStatus(question.Name + " " + question.RecordType + "->");
                    }
                }
                catch (Exception)
                {
                }
                logDnsStatus(" No answer\r\n");
            }

            // return that the query failed
            message.ReturnCode = ReturnCode.ServerFailure;
            return message;
        }

        private void gd2_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // DataBoundItem is the entity behind the row, since the grid is bound to a list of
            // them in SetGd2DataSource.
            GALDANOInfoEntity entity = (GALDANOInfoEntity)gd2.Rows[e.RowIndex].DataBoundItem;
            Connect(entity);

        }

        // Connect to the given server
        private void Connect(GALDANOInfoEntity entity)
        {
            // Stops the connection watch and cancels any pending dial first, so a drop seen during
            // the redial does not start a second Connect.
            Disconnect();

            reconnectCount += 1;
            activeConnection = entity;

            vpnstatus.AppendText(string.Format("Connection attempt: " + reconnectCount + "\r\n"));
            vpn.ShowBalloonTip(3000, "Secure VPN connection", "Connecting " + entity.Country + "(" + entity.Ip + ")", ToolTipIcon.Info);

            if (pptpvpntype.Checked && entity.PPTP == "1")
            {
                Dialer.EntryName = "PPTP " + entity.Country;
            }
            else if (l2tpvpntype.Checked && entity.L2TP == "1")
            {
                Dialer.EntryName = "L2TP " + entity.Country;
            }
            else if (sstpvpntype.Checked && entity.SSTP == "1")
            {
                Dialer.EntryName = "SSTP " + entity.Country;
            }
            else
            {
                pptpvpntype.Select();
                Dialer.EntryName = "PPTP " + entity.Country;
            }

            // The entry name is looked up in the phone book at PBKPath, so an entry with that
            // exact name has to exist there.
            Dialer.PhoneBookPath = PBKPath;

            string u = username.Text.Trim();
            string p = password.Text.Trim();

            Dialer.Credentials = new NetworkCredential(u, p);

            disconnectbtn.Enabled = true;
            connectbtn.Enabled = false;

            // The handle is kept so Dialer_DialComplete can give it to rasConnectionWatcher once
            // the dial succeeds. StateChanged and DialCompleted arrive on the window thread
            // because the Dialer's SynchronizingObject is the form.
            handle = Dialer.DialAsync();
        }


        
        /// <summary>
        /// Hangs up every active PPTP, L2TP or SSTP connection on the machine, matched by device
        /// name, whatever program opened it.
        /// </summary>
        public void DisconnectAll()
        {
            foreach (RasConnection conn in RasConnection.GetActiveConnections())
            {
                if (conn.Device.Name.Contains("PPTP") || conn.Device.Name.Contains("L2TP") || conn.Device.Name.Contains("SSTP"))
                {
                    vpnstatus.AppendText(string.Format("Disconnecting: " + conn.EntryName + "\r\n"));
                    conn.HangUp();
                    vpnstatus.AppendText(string.Format("Disconnect complete\r\n"));
                }
            }

            disconnectbtn.Enabled = false;
            connectbtn.Enabled = true;
        }

        // Kill any connections in progress and cleanup
        public void Disconnect()
        {
            vpnstatus.AppendText(string.Format("VPN dialer initialization\r\n"));
            // Stopping the timer first keeps Timer_Action from reading the coming hang-up as a
            // dropped line and redialling.
            connectionTimer.Enabled = false;
            Dialer.DialAsyncCancel();
            DisconnectAll();

            
        }

        private void gd2_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
        }

        private void cmsiConnect_Click(object sender, EventArgs e)
        {
            if (gd2.SelectedRows.Count > 0)
            {
                GALDANOInfoEntity entity = (GALDANOInfoEntity)gd2.SelectedRows[0].DataBoundItem;

                // A server whose Status is "Unreachable" is refused with a warning, and no dial
                // starts.
                if (entity.Status == "Unreachable")
                {
                
                    MessageBox.Show("The selected server is currently offline or we detected a network problem that could result in an unstable VPN connection. Please connect to a different server and refresh the server list later for an updated status.", "Offline notice", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                Connect(entity);
            }
        }

        /// <summary>
        /// Logs each RAS state transition by its enum name, on the window thread.
        /// </summary>
        private void Dialer_StateChanged(object sender, StateChangedEventArgs e)
        {
            logVpnStatus(string.Format("{0}\r\n", e.State.ToString()), true);
        }

        private void Dialer_DialComplete(object sender, DialCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                logVpnStatus("Dial cancelled\r\n", true);
            }
            else if (e.Connected)
            {
                vpnState = 1;
                rasConnectionWatcher.Handle = handle;
                // vpnstatus shows URLs as clickable links, so these addresses open through
                // vpnstatus_Linkclicked.
                logVpnStatus("Connected to " + activeConnection.Country + ". Check your address: " + ipCheck + "\r\n", true);
                vpn.ShowBalloonTip(3000, "Secure VPN connection", "Connected " + activeConnection.Country, ToolTipIcon.Info);
                connectionTimer.Enabled = true;
            }
            else
            {
                logVpnStatus("Connection failed: " + e.Error.Message + "\r\nHelp: " + vpnError + "\r\n", true);
                // A failed user dial resets the buttons and leaves vpnState at 0. A failed
                // automatic redial leaves vpnState at 1 and rearms the timer, so the next tick
                // sees no address and tries again until reconnectCount reaches maxReconnect.
                if (initialConnect)
                {
                    vpnState = 0;
                    connectbtn.Enabled = true;
                    disconnectbtn.Enabled = false;
                }
                else
                {
                    // A failed reconnect: the connection watch decides whether to try again.
                    connectionTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Unchecking only re-enables the boxes, and the "demo" text stays until the user changes
        /// it.
        /// </summary>
        private void demouser_CheckedChanged(object sender, EventArgs e)
        {
            // Disable username/pass if demo checked
            if (demouser.Checked)
            {
                username.Text = "demo";
                username.Enabled = false;
                password.Text = "demo";
                password.Enabled = false;
                reconnectchk.Enabled = false;
                reconnectchk.Checked = false;
            }
            else
            {
                username.Enabled = true;
                password.Enabled = true;
                reconnectchk.Enabled = true;
            }
        }

        // Runs on a thread of its own; the controls are used on the window's thread.
        private void refresh_vpnlist()
        {
            onWindowThread(delegate
            {
                // Disable username/pass if demo checked
                if (username.Text == "demo")
                {
                    username.Text = "demo";
                    username.Enabled = false;
                    password.Text = "demo";
                    password.Enabled = false;
                    reconnectchk.Enabled = false;
                    reconnectchk.Checked = false;
                    demouser.Checked = true;
                }
            });

            _GetData();

            onWindowThread(delegate
            {
                string u = username.Text.Trim();
                string p = password.Text.Trim();

                regKey.SetValue("uname", Encrypt(u));
                regKey.SetValue("pwd", Encrypt(p));

                username.Text = u;
                password.Text = p;

                if (reconnectchk.Checked)
                {
                    regKey.SetValue("areconnect", "1");
                }
                else
                {
                    regKey.SetValue("areconnect", "0");
                }

                pPbox.ImageLocation = getImage + "&username=" + HttpUtility.UrlEncode(u);

                refreshbtn.Enabled = true;
                // Picked up within one drawtimer tick (250 ms), which rebinds the grid on the
                // window thread.
                redraw = true;
            });
        }

        /// <summary>
        /// Uses Invoke, not BeginInvoke, so the caller waits until the action has run on the window
        /// thread.
        /// </summary>
        private void onWindowThread(MethodInvoker action)
        {
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }

        private void refreshbtn_Click(object sender, EventArgs e)
        {
            refreshbtn.Enabled = false;
            Thread refreshlist = new Thread(refresh_vpnlist);
            refreshlist.Start();
            // drawtimer polls redraw, which the worker thread sets when it finishes, and
            // SetGd2DataSource switches the timer off again.
            drawtimer.Enabled = true;
        }

        private void disconnectbtn_Click(object sender, EventArgs e)
        {
            // Resetting the count and state keeps Timer_Action from treating the hang-up as a drop
            // to redial.
            reconnectCount = 0;
            vpnState = 0;
            // Set only at startup when VPN connections already existed, so the first click hangs
            // them all up without cancelling a dial, and later clicks use Disconnect.
            if (disconnectAllNext)
            {
                disconnectAllNext = false;
                DisconnectAll();
            }
            else
            {
                Disconnect();
            }

            DNSserver(true);
        }

        private void reconnectchk_CheckedChanged(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Set in the constructor when active VPN connections are found at startup, and used once
        /// by disconnectbtn_Click.
        /// </summary>
        bool disconnectAllNext = false;

        private void Watcher_Disconnect(object sender, DotRas.RasConnectionEventArgs e)
        {
        }

        /// <summary>
        /// Runs every 500 ms on the window thread while a connection is watched. It decides that
        /// the link is up when a local address matches 172.31.x.y followed by the entity's IPmask
        /// text.
        /// </summary>
        private void Timer_Action(object sender, EventArgs e)
        {
            
            
            // Collect the ip address of each network adapter
            bool ipExists = false;

            // The timer is switched off for the check and switched back on only in the final
            // "still connected" branch. In every other branch polling stops until a dial completes
            // or the user connects again.
            connectionTimer.Enabled = false;

            if (username.Text == "demo")
            {
                reconnectchk.Checked = false;
            }

            Regex rg = new Regex(@"(172\.31\.\d+\.\d+)" + activeConnection.IPmask);
            // A local address in 172.31.156.* with the same suffix turns auto reconnect off, so
            // any drop after that goes to the plain disconnect branches.
            Regex rgt = new Regex(@"(172\.31\.156\.\d+)" + activeConnection.IPmask);
            
            // Then using the machine name, get the IP address list..
            IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(System.Environment.MachineName);
            
            foreach (IPAddress ip in ipEntry.AddressList)
            {
                if (rg.IsMatch(ip.ToString()))
                {
                    ipExists = true;
                }

                if (rgt.IsMatch(ip.ToString()))
                {
                    reconnectchk.Checked = false;
                }
            }

            // Branches go in order. Redial needs vpnState 1, auto reconnect on and reconnectCount
            // below maxReconnect. With the state already 0 only a disconnect is reported. At the
            // limit the count exceeded message appears. With auto reconnect off the drop is
            // reported once.
            if (!ipExists && vpnState == 1 && reconnectchk.Checked && reconnectCount < maxReconnect)
            {
                // the connection dropped
                initialConnect = false; 
                connectionTimer.Enabled = false;
                logVpnStatus("*** Reconnecting ***\r\n", true);
                connectbtn.Enabled = false;
                disconnectbtn.Enabled = true;
                Connect(activeConnection);
            }
            else if (!ipExists && reconnectchk.Checked && reconnectCount < maxReconnect)
            {
                // the connection dropped
                
                connectionTimer.Enabled = false;
                logVpnStatus("*** Disconnect detected ***\r\n", true);
                connectbtn.Enabled = true;
                disconnectbtn.Enabled = false;
                vpnState = 0;
            }
            else if (!ipExists && reconnectCount >= maxReconnect)
            {
                connectionTimer.Enabled = false;
                // the connection dropped
                logVpnStatus("*** Reconnect count exceeded ***\r\n", true);
                connectbtn.Enabled = true;
                disconnectbtn.Enabled = false;
                vpnState = 0;
            }
            else if (!ipExists)
            {
                connectionTimer.Enabled = false;
                
                // unexpected disconnect
                logVpnStatus("*** Disconnect detected ***\r\n", true);
                connectbtn.Enabled = true;
                disconnectbtn.Enabled = false;
                vpnState = 0;
            }
            else
            {
                // the connection is ok, schedule another check
                connectionTimer.Enabled = true;
            }
            
            

        }


        private void connectbtn_Click(object sender, EventArgs e)
        {
            // Nothing happens without a selected row. The credentials are trimmed, encrypted into
            // the registry and written back to the boxes before the dial.
            if (gd2.SelectedRows.Count > 0)
            {
                reconnectCount = 0;
                GALDANOInfoEntity entity = (GALDANOInfoEntity)gd2.SelectedRows[0].DataBoundItem;

                string u = username.Text.Trim();
                string p = password.Text.Trim();

                regKey.SetValue("uname", Encrypt(u));
                regKey.SetValue("pwd", Encrypt(p));

                username.Text = u;
                password.Text = p;


                // Disable username/pass if demo checked
                if (username.Text == "demo")
                {
                    username.Text = "demo";
                    username.Enabled = false;
                    password.Text = "demo";
                    password.Enabled = false;
                    reconnectchk.Enabled = false;
                    reconnectchk.Checked = false;
                    demouser.Checked = true;
                }

                // Marks the dial as manual, so a failure resets the buttons instead of starting
                // the reconnect loop.
                initialConnect = true;

                Connect(entity);
                connectbtn.Enabled = false;
                disconnectbtn.Enabled = true;
            }

        }


        private void Form1_Closing(object sender, FormClosingEventArgs e)
        {
            if (vpnState == 1)
            {
                // MessageBoxDefaultButton.Button2 makes No the default, and No cancels the close.
                if (MessageBox.Show("Do not close the application while VPN connections are active. Launching the application again will help you close previously opened connections, but you may have to follow the special disconnect instructions in the tutorial or reboot to close all VPN connections. Are you sure you want to continue?", "Exit confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        



        private void server_ExceptionThrown(object sender, ExceptionEventArgs e)
        {
        }

        // The DNS proxy answers on threads of its own; the log is written on the window's thread.
        private void logDnsStatus(string log)
        {
            // BeginInvoke queues the append without blocking, so DNS threads do not wait on the
            // window thread.
            if (dnsstatus.InvokeRequired)
            {
                dnsstatus.BeginInvoke((MethodInvoker)delegate { dnsstatus.AppendText(log); });
            }
            else
            {
                dnsstatus.AppendText(log);
            }
        }

        /// <summary>
        /// Callers are the dialer events, which arrive on the form's thread, and Timer_Action, so
        /// it touches the control directly.
        /// </summary>
        private void logVpnStatus(string log, bool scrolltobottom)
        {
            vpnstatus.AppendText(log);
            if (scrolltobottom)
            {
                // Moving the caret to the end and scrolling to it keeps the newest line in view.
                vpnstatus.SelectionStart = vpnstatus.Text.Length;
                vpnstatus.ScrollToCaret();
            }
            
        }


        private void vpnstatus_Linkclicked(object sender, LinkClickedEventArgs e)
        {
            // The reseller id, URL-encoded, is appended after a "/" to whatever link text was
            // clicked.
            Process.Start(e.LinkText + "/" + HttpUtility.UrlEncode(resellerId));
        }

        private void vpnList_Redraw(object sender, EventArgs e)
        {
            if (redraw)
            {
                SetGd2DataSource();
            }
        }

        /// <summary>
        /// Layers two steps: TripleDES in ECB mode with a key that is the MD5 hash of strKey's
        /// ASCII bytes, then Windows data protection for the current user, then Base64. Any
        /// exception gives "".
        /// </summary>
        public string Encrypt(string strToEncrypt)
        {
            try
            {
                TripleDESCryptoServiceProvider objDESCrypto = new TripleDESCryptoServiceProvider();
                MD5CryptoServiceProvider objHashMD5 = new MD5CryptoServiceProvider();
                byte[] byteHash, byteBuff;
                byteHash = objHashMD5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(strKey));
                objDESCrypto.Key = byteHash;
                objDESCrypto.Mode = CipherMode.ECB;

                byteBuff = System.Text.Encoding.UTF8.GetBytes(strToEncrypt);
                // Protected for the signed-in Windows user too, so the key above alone does not read it.
                return Convert.ToBase64String(ProtectedData.Protect(objDESCrypto.CreateEncryptor().TransformFinalBlock(byteBuff, 0, byteBuff.Length), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return "";
            }
        }

        public string Decrypt(string strEncrypted)
        {
            // An empty stored value short-circuits to "" before Base64 decoding.
            if (strEncrypted == "")
            {
                return "";
            }

            try
            {
                TripleDESCryptoServiceProvider objDESCrypto = new TripleDESCryptoServiceProvider();
                MD5CryptoServiceProvider objHashMD5 = new MD5CryptoServiceProvider();
                byte[] byteHash, byteBuff;
                byteHash = objHashMD5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(strKey));
                objDESCrypto.Key = byteHash;
                objDESCrypto.Mode = CipherMode.ECB;
                // The order is the reverse of Encrypt: Base64, then unprotect, then TripleDES. Any
                // failure at any step, including bad Base64 or padding, gives "".
                byteBuff = unprotect(Convert.FromBase64String(strEncrypted));
                return System.Text.Encoding.UTF8.GetString(objDESCrypto.CreateDecryptor().TransformFinalBlock(byteBuff, 0, byteBuff.Length));
            }
            catch (Exception)
            {
                return "";
            }
        }
        // Values saved before they were protected for the Windows user are read as they are.
        private static byte[] unprotect(byte[] stored)
        {
            try
            {
                return ProtectedData.Unprotect(stored, null, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }
        /// <summary>
        /// Encrypt and Decrypt both derive the TripleDES key from this string, so changing it stops
        /// values already in the registry from reading back.
        /// </summary>
        private static string strKey = "REPLACE_WITH_ENCRYPTION_KEY";
        /// <summary>
        /// Opens the reseller page with the trimmed, URL-encoded username appended, and is bound to
        /// clicks on the picture box.
        /// </summary>
        private void goToReseller(object sender, MouseEventArgs e)
        {
            string u = username.Text.Trim();
            Process.Start(resellerHome + "&username=" + HttpUtility.UrlEncode(u));
        }
    }
}
