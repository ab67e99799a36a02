using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EvlaBex;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Starts the built service under mono-service, as the README does, and talks to it over its
    /// pipe. There is one pipe name, so these tests stay in this one class.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// The pipe stub binds its Unix socket here. A clean stop must remove it.
        /// </summary>
        private static readonly string SocketPath = Path.Combine(Path.GetTempPath(), "CoreFxPipe_AuthControlDirectAccessPipe");

        private static readonly string User = Environment.UserName.ToLowerInvariant();

        /// <summary>
        /// The service's per-user last-login cache, named by the lower-cased user name.
        /// </summary>
        private static readonly string CacheFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "CydaLix", "Credential Provider", "DirectAccess", User + ".cache");

        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private Process service;
        private StreamReader reader;
        private StreamWriter writer;

        public ServiceTests()
        {
            Directory.CreateDirectory(this.folder);
            // A cache left by an earlier test would change what DisplayDirectAccess answers.
            File.Delete(CacheFile);
        }

        public void Dispose()
        {
            this.StopService();
            File.Delete(CacheFile);
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// Takes a free loopback port and closes it, so requests to this URL are refused.
        /// </summary>
        private static string ClosedUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        private void StartService(Action<LoginSettings> configure)
        {
            // Settings are written before the service starts because the service reads them on
            // start.
            LoginSettings.DeleteSettings();
            using (var settings = new LoginSettings())
            {
                settings.LoggingLevel = "4";
                settings.LoggingLocation = this.folder;
                settings.DirectAccessInternetUrl = ClosedUrl();
                configure(settings);
            }

            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DirectAccessManagerService.exe");
            // -l puts the mono-service lock file in this test's folder, so a lock from another run
            // cannot block the start.
            var info = new ProcessStartInfo("mono-service", "--debug \"-l:" + Path.Combine(this.folder, "lock") + "\" \"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Lets the service's Windows-style paths resolve on Linux.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            this.service = Process.Start(info);
            // The pipe opening is the sign that the service is up. The wait is up to 20 s.
            this.Connect();
        }

        private bool StopService()
        {
            if (this.service == null || this.service.HasExited)
            {
                // A service that has already exited counts as stopped.
                return true;
            }
            // mono-service catches SIGTERM only once OnStart has returned, a moment after the pipe
            // opens; a SIGTERM before that would end it without OnStop.
            for (var i = 0; i < 200 && !CatchesSigterm(this.service.Id); i++)
            {
                // 200 × 50 ms gives up to 10 s. After that the SIGTERM is sent anyway.
                Thread.Sleep(50);
            }
            // This uses kill rather than Process.Kill, which sends SIGKILL and so skips OnStop.
            Process.Start("kill", "-TERM " + this.service.Id).WaitForExit();
            var stopped = this.service.WaitForExit(10000);
            if (!stopped)
            {
                // Only a service still running 10 s after SIGTERM is killed. The false return
                // fails the stop test.
                this.service.Kill();
            }
            return stopped;
        }

        private static bool CatchesSigterm(int pid)
        {
            foreach (var line in File.ReadAllLines("/proc/" + pid + "/status"))
            {
                if (line.StartsWith("SigCgt:"))
                {
                    // SigCgt is a hex mask of caught signals, with bit n for signal n+1. Bit 14 is
                    // signal 15, SIGTERM.
                    return (Convert.ToUInt64(line.Substring(7).Trim(), 16) & (1UL << 14)) != 0;
                }
            }
            return false;
        }

        private void Connect()
        {
            var pipe = new NamedPipeClientStream(".", "AuthControlDirectAccessPipe");
            pipe.Connect(20000);
            this.reader = new StreamReader(pipe);
            // AutoFlush sends each command to the service at once.
            this.writer = new StreamWriter(pipe) { AutoFlush = true };
        }

        private string Ask(string message)
        {
            this.writer.WriteLine(message);
            return this.ReadLine();
        }

        private string ReadLine()
        {
            // The timed wait keeps a silent service from hanging the test. A null result means the
            // pipe closed.
            var line = this.reader.ReadLineAsync();
            Assert.True(line.Wait(20000), "the service did not answer");
            return line.Result;
        }

        /// <summary>
        /// The service sets DAFlag a moment after the message; the key is opened afresh until it
        /// shows the expected value or time runs out.
        /// </summary>
        private static string WaitForDAFlag(string expected)
        {
            object value = null;
            // 40 tries of 250 ms, up to 10 s. The result is the last value seen, or null when it
            // is not a string.
            for (var i = 0; i < 40 && !expected.Equals(value); i++)
            {
                Thread.Sleep(250);
                using (var key = Registry.LocalMachine.OpenSubKey(LoginSettings.WINLOGON_KEY))
                {
                    value = key.GetValue("DAFlag");
                }
            }
            return value as string;
        }

        private static void WriteLastLogin(DateTime utc)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
            using (var writer = new BinaryWriter(File.Create(CacheFile)))
            {
                // The cache holds the last login as a 64-bit count of seconds since 1970 UTC. For
                // example, 30 minutes ago is now minus 1800.
                writer.Write((long)(utc - new DateTime(1970, 1, 1)).TotalSeconds);
            }
        }

        [Fact]
        public void StartsFromTheSettingsWaitsForAClientAndStopsOnSigterm()
        {
            this.StartService(settings => { });

            Assert.True(this.StopService());
            // A stop by SIGTERM must exit 0 and remove the socket, which shows that OnStop
            // disposed the pipe.
            Assert.Equal(0, this.service.ExitCode);
            Assert.False(File.Exists(SocketPath));
            var log = File.ReadAllText(Path.Combine(this.folder, "CydaLixCP." + DateTime.Today.ToString("yyyyMMdd") + ".log"));
            Assert.Contains("DirectAccessMode enabled: False", log);
            Assert.Contains("Direct Access Service Started", log);
        }

        /// <summary>
        /// Starts the service with an internet URL that answers one request, on a LAN whose
        /// network location server is this machine.
        /// </summary>
        private HttpListener StartServiceOnTheLan()
        {
            var url = ClosedUrl();
            var internet = new HttpListener();
            internet.Prefixes.Add(url);
            internet.Start();
            // Only the first request to this URL gets an answer.
            internet.BeginGetContext(result => internet.EndGetContext(result).Response.Close(), null);
            this.StartService(settings =>
            {
                settings.DirectAccessInternetUrl = url;
                settings.DirectAccessNetworkLocationServer = "localhost";
            });
            return internet;
        }

        [Fact]
        public void SetDAFlagStoresTheFlagAndLeavesTheSettingsReadable()
        {
            using (this.StartServiceOnTheLan())
            {
                // setDAFlag sends no reply, so only the registry shows that it took effect.
                this.writer.WriteLine("setDAFlag=true");
                Assert.Equal("1", WaitForDAFlag("1"));
                // An answer between the two flag changes shows that the service still reads its
                // settings after writing DAFlag.
                Assert.Equal("OnLAN", this.Ask("CheckNetwork"));
                this.writer.WriteLine("setDAFlag=false");
                Assert.Equal("0", WaitForDAFlag("0"));
            }
        }

        [Fact]
        public void CheckNetworkFindsTheLanWhileTheInternetUrlAnswers()
        {
            using (this.StartServiceOnTheLan())
            {
                Assert.Equal("OnLAN", this.Ask("CheckNetwork"));
            }

            // The disposed listener now refuses requests, so the same running service reports no
            // internet.
            Assert.Equal("NoInternetConnection", this.Ask("CheckNetwork"));
        }

        [Fact]
        public void DisplayDirectAccessLocksAnUntrustedUserWithNoLastLogin()
        {
            this.StartService(settings =>
            {
                settings.DirectAccess = true;
                settings.DirectAccessInterval = 60;
            });

            // With no cache file there is no last login, so an untrusted user is locked and DAFlag
            // becomes "1".
            Assert.Equal("LockWorkStation", this.Ask("DisplayDirectAccess"));
            Assert.Equal("1", WaitForDAFlag("1"));
        }

        [Fact]
        public void DisplayDirectAccessLocksOnlyWhenTheLastLoginIsOlderThanTheInterval()
        {
            this.StartService(settings =>
            {
                settings.DirectAccess = true;
                settings.DirectAccessInterval = 60;
            });

            WriteLastLogin(DateTime.UtcNow.AddMinutes(-30));
            // A login 30 minutes ago is within the 60-minute interval, so no reply comes and the
            // next answer is for CheckNetwork.
            this.writer.WriteLine("DisplayDirectAccess");
            Assert.Equal("NoInternetConnection", this.Ask("CheckNetwork"));

            WriteLastLogin(DateTime.UtcNow.AddMinutes(-90));
            // A login 90 minutes ago is past the 60-minute interval, so the workstation is locked.
            Assert.Equal("LockWorkStation", this.Ask("DisplayDirectAccess"));
        }

        [Fact]
        public void DisplayDirectAccessIgnoresTrustedUsersAndDoesNothingWhenDirectAccessIsOff()
        {
            this.StartService(settings =>
            {
                settings.DirectAccess = true;
                settings.TrustedUsers = new List<string> { User };
            });
            // A trusted user gets no reply, as with DirectAccess off in the second start.
            this.writer.WriteLine("DisplayDirectAccess");
            Assert.Equal("NoInternetConnection", this.Ask("CheckNetwork"));
            this.StopService();

            this.StartService(settings => settings.DirectAccess = false);
            this.writer.WriteLine("DisplayDirectAccess");
            Assert.Equal("NoInternetConnection", this.Ask("CheckNetwork"));
        }

        [Fact]
        public void ClientDisconnectingLetsTheNextClientConnect()
        {
            this.StartService(settings => { });

            this.writer.WriteLine("ClientDisconnecting");
            // After ClientDisconnecting the service closes the pipe, so the read gives end of
            // stream.
            Assert.Null(this.ReadLine());

            this.Connect();
            Assert.Equal("NoInternetConnection", this.Ask("CheckNetwork"));

            // A client that leaves without a word, before its answer is sent
            this.writer.WriteLine("CheckNetwork");
            // Dropping the pipe before the answer is read must not stop the service from serving
            // the next client.
            this.writer.BaseStream.Dispose();
            this.Connect();
            Assert.Equal("NoInternetConnection", this.Ask("CheckNetwork"));
        }
    }
}
