// Stand-in for DotRas, the Windows RAS library, which is not served and needs Windows.
// It dials an entry only when the phone book holds it, reports the dial's states and keeps
// the connections it dialled in a file, so that they outlive the program as RAS connections do.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace DotRas
{
    public enum RasConnectionState
    {
        /// <summary>
        /// Seven states, walked in this order by Dial; the library's enum has many more,
        /// Disconnected among them.
        /// </summary>
        OpenPort, PortOpened, ConnectDevice, DeviceConnected, Authenticate, Authenticated, Connected
    }

    public sealed class RasHandle
    {
        internal RasHandle(string entryName)
        {
            EntryName = entryName;
        }

        internal string EntryName { get; }
    }

    public sealed class RasDialOptions
    {
        /// <summary>
        /// Every argument is ignored here, while the library's options keep them and the dial
        /// follows them.
        /// </summary>
        public RasDialOptions(bool usePrefixSuffix, bool pausedStates, bool setModemSpeaker, bool setSoftwareCompression, bool disableConnectedUI, bool disableReconnectUI, bool disableReconnect, bool noUser, bool router, bool customDial, bool useCustomScripting)
        {
        }
    }

    public sealed class RasEapOptions
    {
        public RasEapOptions(bool nonInteractive, bool logOn, bool preview)
        {
        }
    }

    public sealed class RasDevice
    {
        public string Name { get; internal set; }
    }

    public sealed class RasConnection
    {
        // The connections that outlive this program, one "entry|device" a line.
        static readonly string ActivePath = Path.Combine(Path.GetTempPath(), "dotras-connections.txt");
        static readonly object Sync = new object();

        public string EntryName { get; private set; }
        public RasDevice Device { get; private set; }

        public static IEnumerable<RasConnection> GetActiveConnections()
        {
            lock (Sync)
            {
                return ReadActive().Select(l => l.Split('|'))
                    .Select(f => new RasConnection { EntryName = f[0], Device = new RasDevice { Name = f[1] } }).ToList();
            }
        }

        public void HangUp()
        {
            lock (Sync)
            {
                File.WriteAllLines(ActivePath, ReadActive().Where(l => l != EntryName + "|" + Device.Name));
            }
        }

        internal static void Add(string entryName, string deviceName)
        {
            lock (Sync)
            {
                File.WriteAllLines(ActivePath, ReadActive().Concat(new[] { entryName + "|" + deviceName }));
            }
        }

        static List<string> ReadActive()
        {
            return File.Exists(ActivePath) ? File.ReadAllLines(ActivePath).Where(l => l.Contains("|")).ToList() : new List<string>();
        }
    }

    public class StateChangedEventArgs : EventArgs
    {
        internal StateChangedEventArgs(RasConnectionState state)
        {
            State = state;
        }

        public RasConnectionState State { get; }
    }

    public class DialCompletedEventArgs : EventArgs
    {
        internal DialCompletedEventArgs(RasHandle handle, Exception error, bool cancelled, bool connected)
        {
            Handle = handle;
            Error = error;
            Cancelled = cancelled;
            Connected = connected;
        }

        public RasHandle Handle { get; }
        public Exception Error { get; }
        public bool Cancelled { get; }
        public bool Connected { get; }
    }

    public class RasConnectionEventArgs : EventArgs
    {
    }

    public class RasPhoneBook : Component
    {
        public RasPhoneBook(IContainer container)
        {
            container.Add(this);
        }

        public ISynchronizeInvoke SynchronizingObject { get; set; }
    }

    public class RasConnectionWatcher : Component, ISupportInitialize
    {
        public RasConnectionWatcher(IContainer container)
        {
            container.Add(this);
        }

        public RasHandle Handle { get; set; }
        public ISynchronizeInvoke SynchronizingObject { get; set; }
        /// <summary>
        /// Never raised, and Handle is never watched, so a dropped connection goes unnoticed here;
        /// the library's watcher raises this event when the watched connection ends.
        /// </summary>
        public event EventHandler<RasConnectionEventArgs> Disconnected;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class RasDialer : Component
    {
        // A dial in progress; cleared when it completes or is cancelled.
        volatile RasHandle dialing;

        public RasDialer(IContainer container)
        {
            container.Add(this);
        }

        public string EntryName { get; set; }
        public string PhoneBookPath { get; set; }
        public NetworkCredential Credentials { get; set; }
        public RasEapOptions EapOptions { get; set; }
        public RasDialOptions Options { get; set; }
        public ISynchronizeInvoke SynchronizingObject { get; set; }
        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<DialCompletedEventArgs> DialCompleted;

        public RasHandle DialAsync()
        {
            RasHandle handle = new RasHandle(EntryName);
            string phoneBook = PhoneBookPath;
            dialing = handle;
            ThreadPool.QueueUserWorkItem(_ => Dial(handle, phoneBook));
            return handle;
        }

        public void DialAsyncCancel()
        {
            RasHandle handle = dialing;
            if (handle != null)
            {
                dialing = null;
                Raise(() => DialCompleted?.Invoke(this, new DialCompletedEventArgs(handle, null, true, false)));
            }
        }

        void Dial(RasHandle handle, string phoneBook)
        {
            // Nothing is dialled: the dial succeeds whenever the entry's section is in the phone
            // book, and Credentials go unused, where the library hands the entry to RAS, which can
            // fail on the line or at authentication.
            if (!File.Exists(phoneBook) || !File.ReadAllLines(phoneBook).Contains("[" + handle.EntryName + "]"))
            {
                Complete(handle, new InvalidOperationException("The phone book entry '" + handle.EntryName + "' does not exist."));
                return;
            }
            foreach (RasConnectionState state in Enum.GetValues(typeof(RasConnectionState)))
            {
                if (dialing != handle)
                {
                    return;
                }
                Raise(() => StateChanged?.Invoke(this, new StateChangedEventArgs(state)));
                Thread.Sleep(100);
            }
            Complete(handle, null);
        }

        void Complete(RasHandle handle, Exception error)
        {
            if (dialing != handle)
            {
                return;
            }
            dialing = null;
            if (error == null)
            {
                // The device name is made up from the entry's first word, so the entry "PPTP
                // Germany" gives "WAN Miniport (PPTP)".
                RasConnection.Add(handle.EntryName, "WAN Miniport (" + handle.EntryName.Split(' ')[0] + ")");
            }
            Raise(() => DialCompleted?.Invoke(this, new DialCompletedEventArgs(handle, error, false, error == null)));
        }

        void Raise(Action action)
        {
            if (SynchronizingObject != null && SynchronizingObject.InvokeRequired)
            {
                SynchronizingObject.BeginInvoke(action, null);
            }
            else
            {
                action();
            }
        }
    }
}
