/*
 * Drives the program's main form through reflection on its private fields and handlers, so each
 * name used here must match Form1. Form1Fixture builds one form for the class after writing
 * loopback settings to the registry; each test instance then hangs up live dial-up connections,
 * clears the demo box and hooks its own dial event. Server tests call LoadList first, which fills
 * the grid that Select reads, and wait on WaitForDial before reading the status text.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using DNS.Client.RequestResolver;
using DNS.Protocol;
using DNS.Protocol.ResourceRecords;
using DotRas;
using Microsoft.Win32;
using VPN;
using Xunit;

namespace Autoconnect.Tests
{
    // Drives Form1 as the program does. tests/run starts dnsmasq on 127.0.0.1 port 443 and the
    // list service stand-in on port 8765, and gives the run its own home, temp and appdata folders.
    // One window for all the tests: the first Form1 of a process owns the DNS proxy's port.
    public class Form1Fixture : IDisposable
    {
        public Form1Fixture()
        {
            // Written before the form is created, so a form that reads its settings when built
            // points its DNS and list requests at loopback.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(Form1.RegRoot);
            key.SetValue("dnsservers", "127.0.0.1");
            key.SetValue("listurl", "http://127.0.0.1:8765/");
            Form = new Form1();
            // The reseller picture loads in the background; its failure is delivered through
            // the message loop, and a second load before that is refused.
            bool pictureDone = false;
            PictureBox picture = (PictureBox)typeof(Form1).GetField("pPbox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
            picture.LoadCompleted += (s, e) => pictureDone = true;
            // Pumps messages in 25 ms steps, at most 200 of them or about 5 s, until LoadCompleted
            // fires.
            for (int i = 0; i < 200 && !pictureDone; i++)
            {
                Application.DoEvents();
                Thread.Sleep(25);
            }
        }

        public Form1 Form { get; }

        public void Dispose()
        {
            // Mono's tray icon fails when it is finalized after the display has gone.
            NotifyIcon tray = (NotifyIcon)typeof(Form1).GetField("vpn", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
            tray.Visible = false;
            Form.Dispose();
            GC.SuppressFinalize(tray);
        }
    }

    public class Form1Tests : IClassFixture<Form1Fixture>
    {
        readonly Form1 form;
        /// <summary>
        /// xUnit makes a new instance per test, and each instance adds its own handler to the
        /// shared dialer, so each test waits on its own event.
        /// </summary>
        readonly ManualResetEventSlim dialed = new ManualResetEventSlim();

        public Form1Tests(Form1Fixture fixture)
        {
            form = fixture.Form;
            foreach (RasConnection connection in RasConnection.GetActiveConnections())
            {
                connection.HangUp();
            }
            Get<CheckBox>("demouser").Checked = false;
            Get<RasDialer>("Dialer").DialCompleted += (s, e) => dialed.Set();
        }

        /// <summary>
        /// Covers static and instance non-public fields; a wrong name makes GetField return null so
        /// the call throws, and a wrong T fails the cast.
        /// </summary>
        T Get<T>(string name)
        {
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(form);
        }

        void Set(string name, object value)
        {
            typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).SetValue(form, value);
        }

        object Call(string name, params object[] args)
        {
            return typeof(Form1).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(form, args);
        }

        void LoadList(string user, string password)
        {
            Get<TextBox>("username").Text = user;
            Get<TextBox>("password").Text = password;
            Call("refreshbtn_Click", form, EventArgs.Empty);
            // The load counts as finished once the refresh button is enabled again, polled every
            // 50 ms at most 100 times, about 5 s.
            for (int i = 0; i < 100 && !Get<Button>("refreshbtn").Enabled; i++)
            {
                Thread.Sleep(50);
            }
            Call("vpnList_Redraw", form, EventArgs.Empty);
        }

        DataGridViewRow Select(string country)
        {
            // First throws if no bound GALDANOInfoEntity has that country, which fails the test.
            DataGridViewRow row = Get<DataGridView>("gd2").Rows.Cast<DataGridViewRow>().First(r => ((GALDANOInfoEntity)r.DataBoundItem).Country == country);
            row.Selected = true;
            return row;
        }

        // The form has no window handle here, so a dial completes on a pool thread. This handler,
        // added after the form's own, runs once that one has finished.
        string WaitForDial()
        {
            // Waits at most 5000 ms; a false result fails the test before the status is read.
            Assert.True(dialed.Wait(5000));
            return Get<RichTextBox>("vpnstatus").Text;
        }

        [Fact]
        public void DnsProxyRelaysQueriesToTheUpstreamAndLogsThem()
        {
            // Queries the form's DNS proxy on loopback port 53; the A answer checked below comes
            // from the upstream named in the registry.
            Request request = new Request { RecursionDesired = true };
            request.Questions.Add(new Question(new Domain("home.example"), RecordType.A, RecordClass.IN));
            // The log is a window of this thread, as in the program: the proxy's threads may not write to it.
            TextBox log = Get<TextBox>("dnsstatus");
            // Reading Handle creates the log's window on this thread; with the check on, an
            // unmarshalled write from a proxy thread throws.
            IntPtr logWindow = log.Handle;
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                IResponse response = new UdpRequestResolver(new IPEndPoint(IPAddress.Loopback, 53), 3000).Resolve(request, CancellationToken.None).Result;

                Assert.Equal(IPAddress.Parse("192.0.2.10"), ((IPAddressResourceRecord)response.AnswerRecords.Single()).IPAddress);
                // At most 40 × 50 ms, about 2 s, of message pumping lets log lines posted from the
                // proxy's threads arrive.
                for (int i = 0; i < 40 && !log.Text.Contains("home.example"); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                Assert.Contains("home.example A-> OK", log.Text);
            }
            finally
            {
                // The flag is static, so it is reset even when an assertion fails.
                Control.CheckForIllegalCrossThreadCalls = false;
            }
        }

        [Fact]
        public void ApplyAndLoadKeepsCredentialsAndShowsTheAccountsServers()
        {
            Get<CheckBox>("reconnectchk").Checked = true;
            LoadList("alice", "secret");

            RegistryKey key = Registry.CurrentUser.OpenSubKey(Form1.RegRoot);
            // The stored password must differ from the plain text and still decrypt back to it.
            Assert.NotEqual("secret", key.GetValue("pwd"));
            Assert.Equal("secret", form.Decrypt(key.GetValue("pwd").ToString()));
            // Protected for this user, not by the program's key alone; a value saved before that still reads.
            ProtectedData.Unprotect(Convert.FromBase64String(key.GetValue("pwd").ToString()), null, DataProtectionScope.CurrentUser);
            Assert.Equal("secret", form.Decrypt("gif+Z6c8qnw="));
            Assert.Equal("1", key.GetValue("areconnect"));
            Assert.Equal(4, Get<DataGridView>("gd2").Rows.Count);
            Assert.Equal(116, GALDANOListHelper.nextAppVersion);
            // The phonebook gets an SSTP Japan entry but no PPTP Japan one; the double-click test
            // depends on that absence.
            Assert.Contains("[SSTP Japan]", File.ReadAllLines(Form1.PBKPath));
            Assert.DoesNotContain("[PPTP Japan]", File.ReadAllLines(Form1.PBKPath));

            // The saved list and credentials are what the next start shows.
            using (Form1 next = new Form1())
            {
                Assert.Equal("alice", ((TextBox)typeof(Form1).GetField("username", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(next)).Text);
                Assert.Equal(4, SerialGALDANOHelper.EnableList.Count);
            }
        }

        [Fact]
        public void DemoCheckboxLoadsTheDemoServersOnly()
        {
            Get<CheckBox>("demouser").Checked = true;
            Assert.False(Get<TextBox>("username").Enabled);

            LoadList("demo", "demo");

            // The demo load must yield only servers whose Demo is "1", two of them.
            Assert.All(SerialGALDANOHelper.EnableList.Values, s => Assert.Equal("1", s.Demo));
            Assert.Equal(2, SerialGALDANOHelper.EnableList.Count);
        }

        [Fact]
        public void ConnectDialsTheChosenProtocolAndDisconnectHangsUp()
        {
            LoadList("alice", "secret");
            Get<RadioButton>("sstpvpntype").Checked = true;
            Select("Japan");

            Call("connectbtn_Click", form, EventArgs.Empty);

            Assert.Contains("Connected to Japan", WaitForDial());
            // A successful dial leaves vpnState at 1 and exactly one active connection.
            Assert.Equal(1, Get<int>("vpnState"));
            Assert.Equal("SSTP Japan", RasConnection.GetActiveConnections().Single().EntryName);

            Call("disconnectbtn_Click", form, EventArgs.Empty);
            Assert.Empty(RasConnection.GetActiveConnections());
            Assert.True(Get<Button>("connectbtn").Enabled);
        }

        [Fact]
        public void TheGridsContextMenuConnectsTheSelectedServer()
        {
            LoadList("alice", "secret");
            Get<RadioButton>("pptpvpntype").Checked = true;
            Select("Netherlands");

            // The menu must be the grid's own, so its Connect item acts on the row Select picked.
            Assert.Same(Get<ContextMenuStrip>("cms2"), Get<DataGridView>("gd2").ContextMenuStrip);
            Call("cmsiConnect_Click", form, EventArgs.Empty);

            Assert.Contains("Connected to Netherlands", WaitForDial());
            Assert.Equal("PPTP Netherlands", RasConnection.GetActiveConnections().Single().EntryName);
        }

        [Fact]
        public void DoubleClickFallsBackToPptpAndReportsAMissingEntry()
        {
            LoadList("alice", "secret");
            Get<RadioButton>("l2tpvpntype").Checked = true;
            DataGridView grid = Get<DataGridView>("gd2");
            int japan = Select("Japan").Index;

            // OnCellContentDoubleClick is protected, so reflection raises the double-click for
            // column 0 of the Japan row without a mouse.
            typeof(DataGridView).GetMethod("OnCellContentDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, japan) });

            // L2TP was chosen, yet the dialer uses the PPTP entry; with no PPTP Japan in the
            // phonebook the dial fails and vpnState returns to 0.
            Assert.Equal("PPTP Japan", Get<RasDialer>("Dialer").EntryName);
            Assert.Contains("Connection failed", WaitForDial());
            Assert.Equal(0, Get<int>("vpnState"));
            Assert.True(Get<Button>("connectbtn").Enabled);
        }

        [Fact]
        public void ConnectionWatchReconnectsAtMostTenTimes()
        {
            LoadList("alice", "secret");
            // A live connection to de1 is written straight into the fields with the count at 9,
            // one below the limit, so no real dial is needed first.
            Set("activeConnection", SerialGALDANOHelper.EnableList["de1"]);
            Set("vpnState", 1);
            Set("reconnectCount", 9);
            Get<CheckBox>("reconnectchk").Checked = true;

            // No 172.31 address on this machine: the watch takes the connection for dropped.
            Call("Timer_Action", form, EventArgs.Empty);
            // First tick: the count goes from 9 to 10 and a redial runs.
            Assert.Contains("*** Reconnecting ***", WaitForDial());
            Assert.Equal(10, Get<int>("reconnectCount"));

            Call("Timer_Action", form, EventArgs.Empty);
            // Second tick: at 10 the watch stops dialing and ends the status with the limit
            // message; TrimEnd drops trailing whitespace first.
            Assert.EndsWith("*** Reconnect count exceeded ***", Get<RichTextBox>("vpnstatus").Text.TrimEnd());
            Assert.Equal(0, Get<int>("vpnState"));
        }

        [Fact]
        public void ServerListSortsByTheClickedColumn()
        {
            LoadList("alice", "secret");
            IBindingList list = (IBindingList)Get<DataGridView>("gd2").DataSource;

            // ApplySort on the bound list does what a Country header click does, here descending.
            list.ApplySort(TypeDescriptor.GetProperties(typeof(GALDANOInfoEntity))["Country"], ListSortDirection.Descending);

            Assert.Equal(new[] { "USA", "Netherlands", "Japan", "Germany" }, list.Cast<GALDANOInfoEntity>().Select(s => s.Country));
        }
    }
}
