/*
 * Runs a Windows service that serves one client at a time over a message-mode named pipe and
 * reports network and sign-in state to it as text lines. OnStart loads settings and starts a
 * server thread. That thread accepts a client, replays queued messages on a task, and passes each
 * line it reads to ProcessPipeMessage. Address changes and the "CheckNetwork" request trigger a
 * reachability check that sends one status message. Messages sent while no client is connected are
 * queued, except "ServiceDisconnecting". "DisplayDirectAccess" compares the cached last logins of
 * untrusted logged-in users with the configured interval, and may set a registry flag and send
 * "LockWorkStation".
 */
using EvlaBex;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace com.cydalix.directaccessmanager
{
    public partial class DirectAccessManagerService : ServiceBase
    {

        /// <summary>
        /// Replaced on each Configure call, so values read from it reflect the settings as loaded
        /// at the last OnStart.
        /// </summary>
        LoginSettings settings;
        /// <summary>
        /// Current pipe instance, created anew for each client. OnStop disposes it so that a
        /// blocked WaitForConnection or ReadLine on the server thread throws and the thread can
        /// end.
        /// </summary>
        NamedPipeServerStream pipeServer;
        /// <summary>
        /// Holds messages produced while no client is connected; SendMessageListToDAM drains it
        /// first-in first-out after the next connection. It is a concurrent queue because the
        /// address-change handler, session events and the server thread all touch it.
        /// </summary>
        readonly ConcurrentQueue<String> messageList = new ConcurrentQueue<string>();
        /// <summary>
        /// Serialises writes to writer so that lines from the replay task and from SendMessageToDAM
        /// are not interleaved on the pipe.
        /// </summary>
        readonly object writeLock = new object();
        Thread serverThread;
        /// <summary>
        /// Both are recreated with each pipe instance in ServerThreadMethod. The writer is shared
        /// by the replay task and by every caller of SendMessageToDAM.
        /// </summary>
        StreamReader reader;
        StreamWriter writer;
        PipeSecurity pipeSecurity;
        /// <summary>
        /// Cleared by a null read, a "ClientDisconnecting" message or a session change. Clearing it
        /// ends the inner read loop and makes SendMessageToDAM queue instead of write.
        /// </summary>
        bool clientConnected;
        Logger logger;
        /// <summary>
        /// Set in OnStart and cleared in OnStop. It ends both loops of the server thread and
        /// decides whether that thread's exceptions are swallowed.
        /// </summary>
        bool serviceRunning;
        bool directAccessModeEnabled;
        /// <summary>
        /// Minutes; forced to 0 when direct access mode is off.
        /// </summary>
        int directAccessLoginInterval;
        bool ignoreDomainPrefix;
        bool ignoreDomainSuffix;
        /// <summary>
        /// Compared by exact string equality with names already passed through FixUsername. Entries
        /// therefore match only in that lower-case, domain-stripped form.
        /// </summary>
        List<string> trustedUsers;


        /// <summary>
        /// Creates settings and a logger only so the constructor can log; Configure replaces both
        /// at start. Setting CanHandleSessionChangeEvent is what makes the service controller call
        /// OnSessionChange.
        /// </summary>
        public DirectAccessManagerService()
        {
            settings = new LoginSettings();
            logger = new Logger(settings);
            logger.LogTrace("DirectAccessManagerService constructor started");
            CanHandleSessionChangeEvent = true;
            InitializeComponent();
            logger.LogTrace("DirectAccessManagerService InitializeComponent completed");
        }

        /// <summary>
        /// Reloads settings and copies the values used by the pipe and lock logic into fields, so a
        /// restart picks up changes. DirectAccessDomainName, the internet URL and the location
        /// server are still read from settings at each check.
        /// </summary>
        private void Configure()
        {
            logger.LogTrace("DirectAccessManagerService configuration started");

            settings = new LoginSettings();
            logger = new Logger(settings);
            directAccessModeEnabled = settings.DirectAccess;
            // With direct access off, DisplayDirectAccess returns before the interval is used, so
            // the 0 never reaches the cutoff calculation.
            directAccessLoginInterval = directAccessModeEnabled ? settings.DirectAccessInterval : 0;
            logger.LogTrace("DirectAccessMode enabled: " + directAccessModeEnabled);
            logger.LogTrace("DirectAccess Login Interval: " + directAccessLoginInterval);
            ignoreDomainPrefix = settings.IgnoreDomainPrefix;
            logger.LogTrace("IgnoreDomainPrefix = " + ignoreDomainPrefix);
            ignoreDomainSuffix = settings.IgnoreDomainSuffix;
            logger.LogTrace("IgnoreDomainSuffix = " + ignoreDomainSuffix);
            trustedUsers = settings.TrustedUsers;
            logger.LogTrace("DirectAccessManagerService instance created");
        }

        protected override void OnStart(string[] args)
        {
            Configure();
            // Start Service
            logger.LogDebug("Starting Direct Access Service");
            pipeSecurity = new PipeSecurity();
            // The interactive-logon well-known SID gets read/write and is the one rule on the
            // pipe, so programs running in a logged-on user's session can connect.
            var id = new SecurityIdentifier(WellKnownSidType.InteractiveSid, null);
            pipeSecurity.SetAccessRule(new PipeAccessRule(id, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            logger.LogTrace("Direct Access Service: pipe enabled");

            // Create a new thread to accept client connections and read their messages
            serviceRunning = true;
            // serviceRunning is set before the thread starts; otherwise the outer loop would end
            // after the first client.
            serverThread = new Thread(this.ServerThreadMethod);
            serverThread.Start();
            logger.LogTrace("Direct Access Service: thread started");
            // From here on, each network address change runs the reachability check in
            // AddressChangedCallback and reports its result to the client or the queue.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(AddressChangedCallback);
            logger.LogTrace("Direct Access Service Started");
        }

        /// <summary>
        /// Serves clients one after another. Each pass creates a pipe, blocks until a client
        /// connects, and replays queued messages on a separate task. It then reads lines until the
        /// client goes or the service stops. ReadLine blocks, so the 100 ms sleep only paces the
        /// loop between lines. Exceptions are caught only while serviceRunning is false; any other
        /// exception propagates out of the thread.
        /// </summary>
        private void ServerThreadMethod()
        {
            try
            {
                do
                {
                    // Prepare a new pipe and wait for connection to client from the Direct Access Manager application
                    pipeServer = new NamedPipeServerStream("AuthControlDirectAccessPipe", PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 0, 0, pipeSecurity);
                    // The reader and writer wrap the new pipe before it connects and are replaced
                    // with it on the next pass.
                    reader = new StreamReader(pipeServer);
                    writer = new StreamWriter(pipeServer);
                    logger.LogTrace("Waiting for pipe connection");
                    // Blocks until a client connects, or until OnStop disposes the pipe, which
                    // throws into the filtered catch below.
                    pipeServer.WaitForConnection();
                    logger.LogDebug("Pipe Connected");
                    clientConnected = true;

                    // The replay runs on its own task so the read loop starts at once; its writes
                    // share writeLock with live messages.
                    Task task = new Task(this.SendMessageListToDAM);
                    task.Start();

                    do
                    {
                        Thread.Sleep(100);
                        var input = reader.ReadLine();
                        // ReadLine returns null at end of stream, that is, when the client has
                        // closed its end.
                        if (input == null)
                        {
                            // The client has gone without saying so
                            clientConnected = false;
                        }
                        else if (!string.IsNullOrEmpty(input))
                        {
                            ProcessPipeMessage(input);
                        }
                    }
                    while (clientConnected && serviceRunning);
                    logger.LogTrace("Connection Closed");
                    // Disposing frees the single allowed instance (the maximum is 1), so the next
                    // pass can create the pipe name again.
                    pipeServer.Dispose();
                } while (serviceRunning);
            }
            catch (Exception) when (!serviceRunning)
            {
                // OnStop has disposed the pipe that this thread waited on or read from
            }
        }

        // Proper shutdown
        protected override void OnStop()
        {
            // Cleared first so that the exception the server thread gets from the disposed pipe is
            // swallowed by its filtered catch.
            serviceRunning = false;
            // Null-conditional because OnStop can run before the server thread has created any
            // pipe.
            pipeServer?.Dispose();
        }

        /// <summary>
        /// Writes the line straight to the client while one is marked connected, and otherwise
        /// queues it for replay. If the pipe fails during a write, the IOException or
        /// ObjectDisposedException is only logged, and that message is neither delivered nor
        /// queued.
        /// </summary>
        private void SendMessageToDAM(String message)
        {
            logger.LogTrace("SendMessageToDAM message = " + message);
            if (clientConnected)
            {
                // message sent to client, one writer at a time; a client that has gone is only logged
                try
                {
                    lock (writeLock)
                    {
                        writer.WriteLine(message);
                        writer.Flush();
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    logger.LogDebug("Exception sending message: " + e.Message);
                }
            }
            else
            {
                // If message is not disconnected message add to list for when client reconnects
                if (!message.Equals("ServiceDisconnecting"))
                {
                    // "ServiceDisconnecting" is never queued, so a later client does not receive
                    // it when it connects.
                    logger.LogTrace("adding message to list = " + message);
                    messageList.Enqueue(message);
                }
            }
        }

        /// <summary>
        /// Returns the oldest queued message, or null when the queue is empty.
        /// </summary>
        private string GetNextMessage()
        {
            string message;
            if (messageList.TryDequeue(out message))
            {
                logger.LogDebug("Message from list = " + message);
                return message;
            }
            return null;
        }

        /// <summary>
        /// Drains the queue in order while the client stays connected. A disconnect stops the loop
        /// and leaves the remaining messages queued for the next client.
        /// </summary>
        private void SendMessageListToDAM()
        {
            logger.LogTrace("SendMessageListToDAM start");
            while (!messageList.IsEmpty)
            {
                if (!clientConnected)
                {
                    break;
                }
                string message = GetNextMessage();
                if (!string.IsNullOrEmpty(message))
                {
                    lock (writeLock)
                    {
                        writer.WriteLine(message);
                        writer.Flush();
                    }
                }
            }
            logger.LogTrace("SendMessageListToDAM end");
        }

        /// <summary>
        /// Matches the whole line exactly and case-sensitively, and ignores any other text. It runs
        /// on the server thread, so a slow "CheckNetwork" or "DisplayDirectAccess" delays reading
        /// the next line.
        /// </summary>
        private void ProcessPipeMessage(string message)
        {
            logger.LogDebug("Message from client pipe = " + message);

            switch (message)
            {
                case "setDAFlag=true":
                    {
                        SetDAFlag(true);
                        break;
                    }

                case "setDAFlag=false":
                    {
                        SetDAFlag(false);
                        break;
                    }

                case "ClientDisconnecting":
                    {
                        logger.LogDebug("ClientDisconnecting");
                        // The read loop exits once this call returns, and later messages go to the
                        // queue until a new client connects.
                        clientConnected = false;
                        break;
                    }


                case "DisplayDirectAccess":
                    {
                        DisplayDirectAccess();
                        break;
                    }

                case "CheckNetwork":
                    {
                        // Runs the same check as a network address change, with this service as
                        // the sender.
                        AddressChangedCallback(this, EventArgs.Empty);
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Stores the flag as the string "1" or "0" under HKLM, which needs write access there; the
        /// installer runs the service as LocalSystem. If the key is missing, that is only logged
        /// and no key or value is created. Any exception is logged and swallowed.
        /// </summary>
        private void SetDAFlag(bool value)
        {
            logger.LogTrace("SetDAFlag");
            try
            {
                // Left open: under Mono, disposing it would empty the settings' own handle on this key
                Microsoft.Win32.RegistryKey myKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CydaLix\Swivel Credential Provider", true);
                if (myKey != null)
                {
                    if (value)
                    {
                        logger.LogTrace("DAFlag set to true");
                        myKey.SetValue("DAFlag", "1", Microsoft.Win32.RegistryValueKind.String);
                    }
                    else
                    {
                        logger.LogTrace("DAFlag set to false");
                        myKey.SetValue("DAFlag", "0", Microsoft.Win32.RegistryValueKind.String);
                    }
                }
                else
                {
                    logger.LogTrace("myKey null");
                }
                
            }
            catch (Exception e)
            {
                logger.LogDebug("Exception setting DA flag: " + e);
            }
        }

        /// <summary>
        /// Lock and both kinds of disconnect first tell the client "ServiceDisconnecting" and then
        /// mark it gone; logoff only marks it gone. The pipe is left open, so the read loop notices
        /// only after its pending ReadLine returns. Other reasons go straight to the base class.
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            logger.LogDebug("OnSessionChange Reason = " + changeDescription.Reason);
            logger.LogDebug("OnSessionChange sessionID = " + changeDescription.SessionId);
            switch (changeDescription.Reason)
            {
                case SessionChangeReason.SessionLogoff:
                    {
                        logger.LogTrace("SessionLogoff");
                        clientConnected = false;
                        break;
                    }

                case SessionChangeReason.RemoteDisconnect:
                case SessionChangeReason.ConsoleDisconnect:
                case SessionChangeReason.SessionLock:
                    {
                        logger.LogTrace("SessionLock");
                        // Sent before clientConnected is cleared, because in the other order
                        // SendMessageToDAM would take the queue path, which drops this message.
                        SendMessageToDAM("ServiceDisconnecting");
                        clientConnected = false;
                        break;
                    }
            }

            base.OnSessionChange(changeDescription);
        }

        /// <summary>
        /// Builds the path under the all-users documents folder, creates the folder if it is
        /// absent, and returns it with a trailing backslash.
        /// </summary>
        public static string GetLoggerFolder()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\AuthControlDirectAccessService\";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }

        /// <summary>
        /// Chooses one of four messages. Without internet it sends "NoInternetConnection". With
        /// internet and a reachable network location server it sends "OnLAN". Otherwise a ping to
        /// the direct access domain name decides between "DirectAccessFound" and
        /// "DirectAccessNotFound". Example: with internet working, the location server unreachable
        /// and the domain answering, NLS is false and the ping is true, so "DirectAccessFound" is
        /// sent.
        /// </summary>
        private void AddressChangedCallback(object sender, EventArgs e)
        {
            logger.LogDebug("AddressChangedCallback");
            logger.LogDebug("-----------------------Check for direct access-----------------------");
            if (CheckInternetAccess())
            {
                logger.LogDebug("Internet connection - True");
                if (CheckNLS())
                {
                    // if on lan we don't need to check anything else
                    SendMessageToDAM("OnLAN");
                    logger.LogDebug("NLS - True");
                }
                else
                {
                    logger.LogDebug("NLS - False");
                    if (PingAddress(settings.DirectAccessDomainName))
                    {
                        SendMessageToDAM("DirectAccessFound");
                    }
                    else
                    {
                        SendMessageToDAM("DirectAccessNotFound");
                        logger.LogDebug("Domain connection - False");
                    }
                }
            }
            else
            {
                logger.LogDebug("No internet connection");
                logger.LogTrace("DisplayTwoFactor = true");
                SendMessageToDAM("NoInternetConnection");
            }

            logger.LogDebug("-----------------------End-----------------------");
        }

        /// <summary>
        /// Checks for any available adapter first, then opens a read of the configured URL. Any
        /// exception, including an HTTP error status, counts as no access. The response stream is
        /// disposed without its body being read.
        /// </summary>
        private bool CheckInternetAccess()
        {
            logger.LogTrace("CheckInternetAccess");
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                logger.LogTrace("No active Network Adapters");
                return false;
            }
            try
            {
                using (WebClient client = new WebClient())
                using (client.OpenRead(settings.DirectAccessInternetUrl))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                logger.LogTrace("Error connecting to internet: " + e.Message);
                if (e.InnerException != null) logger.LogTrace("Inner exception: " + e.InnerException.Message);
                return false;
            }
        }

        /// <summary>
        /// Pings the configured network location server with a 5 s timeout, and only an ICMP
        /// success counts. Only PingException is caught, so an unset host name throws
        /// ArgumentNullException to the caller.
        /// </summary>
        private bool CheckNLS()
        {
            logger.LogTrace("CheckNLS");
            using (Ping pingSender = new Ping())
            {
                PingReply reply;
                try
                {
                    reply = pingSender.Send(settings.DirectAccessNetworkLocationServer, 5000);
                    return reply != null && reply.Status == IPStatus.Success;
                }
                catch (PingException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Works like CheckNLS with a 2 s timeout. PingException, raised for example when the name
        /// does not resolve, counts as unreachable.
        /// </summary>
        private bool PingAddress(string address)
        {
            logger.LogDebug("Pinging Address");
            using (Ping pingSender = new Ping())
            {
                PingReply reply;
                try
                {
                    reply = pingSender.Send(address, 2000);
                    return reply != null && reply.Status == IPStatus.Success;
                }
                catch (PingException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the UserName property of Win32_ComputerSystem through WMI. Each value is
        /// normalised with FixUsername, and null and trusted names are dropped. The result decides
        /// whether DisplayDirectAccess locks.
        /// </summary>
        private List<string> GetLoggedInUsers()
        {
            logger.LogTrace("Checking logged in users");
            using (var objectSearcher = new System.Management.ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem"))
            using (var wmiCollection = objectSearcher.Get())
            {
                var loggedInUsers = new List<string>(wmiCollection.Count);
                foreach (System.Management.ManagementBaseObject mo in wmiCollection)
                {
                    string username = FixUsername(mo["UserName"] as string);
                    if (username != null)
                    {
                        logger.LogTrace(string.Format("User \"{0}\" is logged in", username));
                        if (IsTrusted(username))
                        {
                            logger.LogTrace("User is trusted - ignoring");
                        }
                        else
                        {
                            loggedInUsers.Add(username);
                        }
                    }
                }
                return loggedInUsers;
            }
        }

        /// <summary>
        /// Strips at most one domain part and then lower-cases. With ignoreDomainPrefix,
        /// "CORP\Alice" becomes "alice"; with only ignoreDomainSuffix, "Alice@corp" becomes
        /// "alice". When both are set, a name with a backslash loses only its prefix, so "A\b@c"
        /// becomes "b@c".
        /// </summary>
        private string FixUsername(string username)
        {
            if (username == null)
            {
                logger.LogTrace("FixUsername: null");
                return null;
            }
            logger.LogTrace("FixUsername: " + username);

            // Now strip of the prefix or suffix if necessary
            // We assume that if we are ignoring the domain as part
            // of the login name we can remove to be on the safe side
            if (this.ignoreDomainPrefix && username.Contains("\\"))
            {
                // Keeps what follows the last backslash, so "A\B\c" gives "c".
                username = username.Substring(username.LastIndexOf('\\') + 1);
                logger.LogTrace("FixUsername: prefix removed: " + username);
            }
            else if (this.ignoreDomainSuffix && username.Contains("@"))
            {
                // Cuts at the first @, so "a@b@c" gives "a".
                username = username.Substring(0, username.IndexOf('@'));
                logger.LogTrace("FixUsername: suffix removed: " + username);
            }

            // One final hazard... our filenames are case sensitive so we need them the
            // same case each time or we will get conflicts under Windows 8 (and possibly
            // on other platforms)
            username = username.ToLowerInvariant();

            logger.LogTrace("FixUsername: returning name " + username);
            return username;
        }

        /// <summary>
        /// Null counts as untrusted.
        /// </summary>
        private bool IsTrusted(string username)
        {
            return username != null && this.trustedUsers.Contains(username);
        }

        /// <summary>
        /// Turns a user name into a file base name by replacing characters that Windows forbids in
        /// file names with two-character codes.
        /// </summary>
        private static string GetFilenameForUsername(string username)
        {
            // Remapped characters are:
            //   "   _s
            //   \   _b
            //   /   _f
            //   :   _c
            //   *   _a
            //   ?   _q
            //   <   _l
            //   >   _g
            //   |   _p
            //   _   _u
            StringBuilder result = new StringBuilder(username);
            result.Replace("\"", "_s");
            result.Replace("\\", "_b");
            result.Replace("/", "_f");
            result.Replace(":", "_c");
            result.Replace("*", "_a");
            result.Replace("?", "_q");
            result.Replace("<", "_l");
            result.Replace(">", "_g");
            result.Replace("|", "_p");
            result.Replace("_", "_u");
            return result.ToString();
        }

        /// <summary>
        /// Creates each folder level under the common application data folder; CreateDirectory does
        /// nothing for a level that already exists. It returns the builder so the caller can append
        /// a file name, and because it runs on every lookup the folders exist even when no cache
        /// file does.
        /// </summary>
        private StringBuilder GetCacheFolder()
        {
            // Folder in which we store files is
            // %PROGRAMDATA%\<company>\Credential Provider\DirectAccess\
            StringBuilder path = new StringBuilder();

            path.Append(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)); // C:\ProgramData\
            path.Append("\\CydaLix");
            Directory.CreateDirectory(path.ToString());

            path.Append("\\Credential Provider");
            Directory.CreateDirectory(path.ToString());

            path.Append("\\DirectAccess");
            Directory.CreateDirectory(path.ToString());

            logger.LogDebug("Created cache folder: " + path);
            return path;
        }

        /// <summary>
        /// Example: "alice" gives the cache folder path followed by \alice.cache.
        /// </summary>
        private string CacheFileForUser(string username)
        {
            StringBuilder result = GetCacheFolder();
            string basename = GetFilenameForUsername(username);

            result.Append("\\");
            result.Append(basename);
            result.Append(".cache");

            string filename = result.ToString();

            logger.LogDebug(string.Format("Cache file for {0} is {1}", username, filename));

            return filename;
        }

        /// <summary>
        /// Reads the first 8 bytes of the cache file as a little-endian count of seconds since the
        /// Unix epoch and converts that to a DateTime. A missing file returns DateTime.MinValue,
        /// which is earlier than any cutoff. A file shorter than 8 bytes throws
        /// EndOfStreamException.
        /// </summary>
        private DateTime LastLogin(string username)
        {
            string filename = CacheFileForUser(username);

            if (!File.Exists(filename))
                return DateTime.MinValue;

            using (Stream stream = new FileStream(filename, FileMode.Open))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                return new DateTime(1970, 1, 1).AddSeconds(reader.ReadInt64());
            }
        }

        /// <summary>
        /// Locks when any untrusted logged-in user last logged in before now minus the interval.
        /// Example: with an interval of 60 and a check at 12:00 UTC, the cutoff is 11:00. A user
        /// whose file says 10:30, or who has no file, falls before it, so the flag is set and
        /// "LockWorkStation" is sent. With no users, nothing happens.
        /// </summary>
        private void DisplayDirectAccess()
        {
            if (!this.directAccessModeEnabled)
            {
                logger.LogTrace("Direct Access Mode not enabled");
                return;
            }

            logger.LogTrace("Direct Access Mode active: checking users...");

            // Get our list of logged-in users
            List<string> users = GetLoggedInUsers();

            // Include only the users who haven't logged
            // in within the interval
            bool display = false;
            // The cutoff is taken in UTC, to match the epoch-seconds time read by LastLogin.
            DateTime cutoff = DateTime.UtcNow.Subtract(TimeSpan.FromMinutes(directAccessLoginInterval));
            logger.LogDebug("Login cutoff time is " + cutoff);

            foreach (string user in users)
            {
                DateTime lastLogin = LastLogin(user);
                logger.LogTrace(string.Format("Last login time for \"{0}\" was {1}", user, lastLogin));
                if (lastLogin < cutoff)
                {
                    logger.LogDebug(string.Format("Locking workstation because of user \"{0}\"", user));
                    display = true;
                    // One stale user is enough, so the loop stops at the first one.
                    break;
                }
                else
                {
                    logger.LogTrace(string.Format("User \"{0}\" does not require re-authentication", user));
                }
            }

            if (display)
            {
                // We display 2FA credential provider so user must login with 2FA token
                SetDAFlag(true);
                // The flag is written before the message, so the registry value is already set
                // when the client receives it.
                SendMessageToDAM("LockWorkStation");
            }
        }
    }
}
