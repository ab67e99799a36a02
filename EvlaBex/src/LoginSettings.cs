/*
 * Keeps the login provider's settings as values under one LocalMachine registry key and copies
 * them to and from an XML file. LoginSettings opens that key through its RegistryFolder base, and
 * each property maps one value name to a typed get or set: flags become the text "1" or "0",
 * CodePage, SecurityProtocol and DirectAccessInterval become DWORDs, and the rest are strings with
 * a fallback. SaveToFile reads the exported properties and writes one child element per setting
 * under a namespaced root. LoadFromFile parses such a file and assigns each property, which writes
 * straight into the registry. The static DeleteSettings removes the key tree without needing an
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace EvlaBex
{
    /// <summary>
    /// Usable only if the base constructor opened or created the key. Check Valid first, since
    /// every getter and setter dereferences the key and fails when it is null.
    /// </summary>
    public class LoginSettings : RegistryFolder
    {
        #region Registry Keys
        public const string SOFTWARE_KEY = @"SOFTWARE";
        public const string SWIVEL_KEY = @"CydaLix";
        public const string CRED_PROV_KEY = "Swivel Credential Provider";
        /// <summary>
        /// Full path below LocalMachine, built by joining the three names with backslashes. The
        /// constructor opens it, and DeleteSettings removes it in two steps.
        /// </summary>
        public const string WINLOGON_KEY = SOFTWARE_KEY + "\\" + SWIVEL_KEY + "\\" + CRED_PROV_KEY;

        public const string SWIVELIP = "SwivelIP";
        public const string SWIVELPORT = "SwivelPort";
        public const string SWIVELCONTEXT = "SwivelContext";
        public const string SWIVELSECRET = "SwivelSecret";
        public const string SWIVELSSL = "SwivelSSL";
        public const string SWIVEL_ALLOW_SELF_CERT = "SwivelAllowSelfCert";
        public const string ALLOW_DEFAULT_AUTHENTICATION = "AllowDefaultAuthentication";
        public const string ALLOW_OFFLINE_AUTHENTICATION = "AllowOfflineAuthentication";
        public const string TEST_MODE = "TestMode";
        public const string IGNORE_DOMAIN_PREFIX = "IgnoreDomainPrefix";
        public const string IGNORE_DOMAIN_SUFFIX = "IgnoreDomainSuffix";
        public const string ALLOW_UNKNOWN_USERS_ONLINE = "AllowUnknownUsersOnline";
        public const string ALLOW_UNKNOWN_USERS_OFFLINE = "AllowUnknownUsersOffline";

        /// <summary>
        /// These value names have no public constant, so other code reaches them only through the
        /// properties below.
        /// </summary>
        private const string REQUIRE_FOR_LOCK_SCREEN = "RequireForLockScreen";
        private const string CODE_PAGE = "CodePage";
        private const string TURING_WIDTH_SCALE = "TuringWidthScalePercent";
        private const string TURING_HEIGHT_SCALE = "TURingHeightScalePercent";
        private const string REMOTE_ONLY = "RemoteOnly";
        private const string PASSWORD_CACHING = "PasswordCaching";
        private const string DIRECT_ACCESS = "DirectAccess";
        private const string DIRECT_ACCESS_INTERVAL = "DirectAccessInterval";
        private const string DIRECT_ACCESS_DOMAIN_NAME = "DirectAccessDomainName";
        private const string DIRECT_ACCESS_INTERNET_URL = "DirectAccessInternetUrl";
        private const string DIRECT_ACCESS_NETWORK_LOCATION_SERVER = "DirectAccessNetworkLocationServer";
        private const string ONETOUCHTIMEOUT = "OneTouchTimeout";
        private const string TRUSTED_USERS = "TrustedUsers";
        /// <summary>
        /// Defines the Swivel logging level. 
        /// </summary>
        private const string LOGGING_LEVEL = "LoggingLevel";
        /// <summary>
        /// Defines the file to which the log will be written.
        /// </summary>
        private const string LOGGING_LOCATION = "LoggingLocation";
        private const string SECURITY_PROTOCOL = "SecurityProtocol";
        #endregion

        public const string SELECTED_CREDENTIAL = "SelectedCredential";

        /// <summary>
        /// Root element name and namespace used by SaveToFile. LoadFromFile checks neither; it
        /// takes whatever namespace the loaded root element has.
        /// </summary>
        private const string XML_CONFIG_ROOT = "PINsafeLoginConfig";
        private const string XML_CONFIG_NAMESPACE = "http://schema.vendor.example/login";

        /// <summary>
        /// Most element names reuse the registry value names, so a setting's element in the file
        /// carries the same name as its registry value.
        /// </summary>
        private const string XML_CONFIG_SWIVELIP = SWIVELIP;
        private const string XML_CONFIG_SWIVELPORT = SWIVELPORT;
        private const string XML_CONFIG_SWIVELCONTEXT = SWIVELCONTEXT;
        private const string XML_CONFIG_SWIVELSECRET = SWIVELSECRET;
        private const string XML_CONFIG_SWIVELSSL = SWIVELSSL;
        private const string XML_CONFIG_SWIVELALLOWSELFCERT = SWIVEL_ALLOW_SELF_CERT;
        private const string XML_CONFIG_TESTMODE = TEST_MODE;

        private const string XML_CONFIG_ALLOW_DEFAULT_AUTHENTICATION = ALLOW_DEFAULT_AUTHENTICATION;
        private const string XML_CONFIG_ALLOW_OFFLINE_AUTHENTICATION = ALLOW_OFFLINE_AUTHENTICATION;
        private const string XML_CONFIG_IGNORE_DOMAIN_PREFIX = IGNORE_DOMAIN_PREFIX;
        private const string XML_CONFIG_IGNORE_DOMAIN_SUFFIX = IGNORE_DOMAIN_SUFFIX;
        private const string XML_CONFIG_ALLOW_UNKNOWN_USERS_ONLINE = ALLOW_UNKNOWN_USERS_ONLINE;
        private const string XML_CONFIG_ALLOW_UNKNOWN_USERS_OFFLINE = ALLOW_UNKNOWN_USERS_OFFLINE;
        private const string XML_CONFIG_REQUIRE_FOR_LOCK_SCREEN = REQUIRE_FOR_LOCK_SCREEN;

        private const string XML_CONFIG_CODE_PAGE = CODE_PAGE;
        private const string XML_CONFIG_TURING_WIDTH_SCALE = "TURingWidthScalePercent";
        private const string XML_CONFIG_TURING_HEIGHT_SCALE = TURING_HEIGHT_SCALE;

        private const string XML_CONFIG_REMOTE_ONLY = REMOTE_ONLY;
        private const string XML_CONFIG_PASSWORD_CACHING = PASSWORD_CACHING;
        private const string XML_CONFIG_DIRECT_ACCESS = DIRECT_ACCESS;

        private const string XML_CONFIG_ONE_TOUCH_TIMEOUT = ONETOUCHTIMEOUT;

        private const string XML_CONFIG_TRUSTED_USERS = TRUSTED_USERS;
        private const string XML_CONFIG_LOGGING_LEVEL = LOGGING_LEVEL;
        private const string XML_CONFIG_LOGGING_LOCATION = LOGGING_LOCATION;
        private const string XML_CONFIG_SECURITY_PROTOCOL = SECURITY_PROTOCOL;

        private const string XML_CONFIG_SELECTED_CREDENTIAL = SELECTED_CREDENTIAL;

        public const string DIRECT_ACCESS_CREDENTIAL = "DirectAccessCredential";
        private const string XML_CONFIG_DIRECT_ACCESS_CREDENTIAL = DIRECT_ACCESS_CREDENTIAL;

        /// <summary>
        /// Removes the provider key with all its subkeys, then removes the parent only if nothing
        /// else is left under it. A missing SOFTWARE or parent key makes the call do nothing.
        /// </summary>
        public static void DeleteSettings()
        {
            // Opened writable because the parent deletion below needs write access to SOFTWARE.
            using (var s = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SOFTWARE_KEY, true))
            {
                if (s != null)
                {
                    var flag = false;
                    using (var cp = s.OpenSubKey(SWIVEL_KEY, true))
                    {
                        if (cp != null)
                        {
                            // With throwOnMissingSubKey false, a repeat call does not throw once
                            // the provider key is already gone.
                            cp.DeleteSubKeyTree(CRED_PROV_KEY, throwOnMissingSubKey: false);
                            cp.Flush();
                            // Flush pushes the subtree deletion through before the parent is
                            // counted. Only a parent with no values and no subkeys left is removed.
                            flag = cp.ValueCount == 0 && cp.SubKeyCount == 0;
                        }
                    }

                    // The parent is deleted only after cp's using block has closed its handle, and
                    // only when flag found it empty, so other values or subkeys there survive.
                    if (flag)
                    {
                        s.DeleteSubKey(SWIVEL_KEY, throwOnMissingSubKey: false);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the full path writable, creating it when missing. On failure the base leaves the
        /// key null rather than throwing.
        /// </summary>
        public LoginSettings() : base(WINLOGON_KEY, true)
        { }

        public string SwivelIP
        {
            get { return GetString(SWIVELIP); }
            set { SetString(SWIVELIP, value); }
        }

        public string SwivelPort
        {
            // A default applies only while the value is absent or not text. Once a string is
            // stored, it wins even when empty.
            get { return GetString(SWIVELPORT, "8080"); }
            set { SetString(SWIVELPORT, value); }
        }

        public string SwivelContext
        {
            get { return GetString(SWIVELCONTEXT, "pinsafe"); }
            set { SetString(SWIVELCONTEXT, value); }
        }

        public string SwivelSecret
        {
            get { return GetString(SWIVELSECRET); }
            set { SetString(SWIVELSECRET, value); }
        }

        public bool SwivelSSL
        {
            get { return GetBool(SWIVELSSL, false); }
            set { SetBool(SWIVELSSL, value); }
        }


        public bool AllowDefaultAuthentication
        {
            get { return GetBool(ALLOW_DEFAULT_AUTHENTICATION, false);}
            set { SetBool(ALLOW_DEFAULT_AUTHENTICATION, value); }
        }

        public bool AllowOfflineAuthentication
        {
            get { return GetBool(ALLOW_OFFLINE_AUTHENTICATION, false); }
            set { SetBool(ALLOW_OFFLINE_AUTHENTICATION, value); }
        }

        public bool SwivelAllowSelfCert
        {
            // Defaults to true while the value is absent, unlike most flags here, so only a stored
            // "0" turns it off.
            get { return GetBool(SWIVEL_ALLOW_SELF_CERT, true); }
            set { SetBool(SWIVEL_ALLOW_SELF_CERT, value); }
        }

        public bool TestMode
        {
            get { return GetBool(TEST_MODE, false); }
            set { SetBool(TEST_MODE, value); }
        }

        public bool IgnoreDomainPrefix
        {
            // Both domain flags default to true while unset, matching the true defaults
            // LoadFromFile uses for them.
            get { return GetBool(IGNORE_DOMAIN_PREFIX, true); }
            set { SetBool(IGNORE_DOMAIN_PREFIX, value); }
        }

        public bool IgnoreDomainSuffix
        {
            get { return GetBool(IGNORE_DOMAIN_SUFFIX, true); }
            set { SetBool(IGNORE_DOMAIN_SUFFIX, value); }
        }

        public bool AllowUnknownUsersOnline
        {
            get { return GetBool(ALLOW_UNKNOWN_USERS_ONLINE, false); }
            set { SetBool(ALLOW_UNKNOWN_USERS_ONLINE, value); }
        }

        public bool AllowUnknownUsersOffline
        {
            get { return GetBool(ALLOW_UNKNOWN_USERS_OFFLINE, false); }
            set { SetBool(ALLOW_UNKNOWN_USERS_OFFLINE, value); }
        }

        public bool RequireForLockScreen
        {
            get { return GetBool(REQUIRE_FOR_LOCK_SCREEN, false); }
            set { SetBool(REQUIRE_FOR_LOCK_SCREEN, value); }
        }

        public int CodePage
        {
            // Written as a DWORD by SetInt. GetInt also accepts a stored string that parses as an
            // int, and falls back to 0 for anything else.
            get { return GetInt(CODE_PAGE, 0); }
            set { SetInt(CODE_PAGE, value); }
        }

        public int SecurityProtocol
        {
            get { return GetInt(SECURITY_PROTOCOL, 0); }
            set { SetInt(SECURITY_PROTOCOL, value); }
        }

        public string TURingWidthScalePercent
        {
            get { return GetString(TURING_WIDTH_SCALE, "100"); }
            set { SetString(TURING_WIDTH_SCALE, value); }
        }

        public string TURingHeightScalePercent
        {
            get { return GetString(TURING_HEIGHT_SCALE, "100"); }
            set { SetString(TURING_HEIGHT_SCALE, value); }
        }

        public string SelectedCredential
        {
            get { return GetString(SELECTED_CREDENTIAL); }
            set { SetString(SELECTED_CREDENTIAL, value); }
        }

        public bool RemoteOnly
        {
            get { return GetBool(REMOTE_ONLY, false); }
            set { SetBool(REMOTE_ONLY, value); }
        }

        public bool PasswordCaching
        {
            get { return GetBool(PASSWORD_CACHING, false); }
            set { SetBool(PASSWORD_CACHING, value); }
        }

        public bool DirectAccess
        {
            get { return GetBool(DIRECT_ACCESS, false); }
            set { SetBool(DIRECT_ACCESS, value); }
        }

        /// <summary>
        /// Minutes since a user's last logon after which Direct Access asks for it again.
        /// </summary>
        public int DirectAccessInterval
        {
            get { return GetInt(DIRECT_ACCESS_INTERVAL, 0); }
            set { SetInt(DIRECT_ACCESS_INTERVAL, value); }
        }

        public string DirectAccessDomainName
        {
            get { return GetString(DIRECT_ACCESS_DOMAIN_NAME); }
            set { SetString(DIRECT_ACCESS_DOMAIN_NAME, value); }
        }

        public string DirectAccessInternetUrl
        {
            get { return GetString(DIRECT_ACCESS_INTERNET_URL); }
            set { SetString(DIRECT_ACCESS_INTERNET_URL, value); }
        }

        public string DirectAccessNetworkLocationServer
        {
            get { return GetString(DIRECT_ACCESS_NETWORK_LOCATION_SERVER); }
            set { SetString(DIRECT_ACCESS_NETWORK_LOCATION_SERVER, value); }
        }

        public string DirectAccessCredential
        {
            get { return GetString(DIRECT_ACCESS_CREDENTIAL); }
            set { SetString(DIRECT_ACCESS_CREDENTIAL, value); }
        }

        public string OneTouchTimeout
        {
            get { return GetString(ONETOUCHTIMEOUT, "60"); }
            set { SetString(ONETOUCHTIMEOUT, value); }
        }

        public List<string> TrustedUsers
        {
            get
            {
                // Users are kept in one string joined by "+?,". For example, "a+?,b" reads as [a,
                // b], and with StringSplitOptions.None, "a+?,+?,b" reads as [a, "", b].
                var users = GetString(TRUSTED_USERS);
                return string.IsNullOrEmpty(users) ? new List<string>() : 
                    new List<string>(users.Split(new String[] { "+?," }, StringSplitOptions.None));
            }
            // An empty list joins to the empty string, which the getter turns back into an empty
            // list. A null list makes string.Join throw.
            set { SetString(TRUSTED_USERS, string.Join("+?,", value)); }
        }

        public string LoggingLevel
        {
            get { return GetString(LOGGING_LEVEL, "0"); }
            set { SetString(LOGGING_LEVEL, value); }
        }

        public string LoggingLocation
        {
            // Log path used while no value is stored; LoadFromFile uses the same text for a
            // missing element.
            get { return GetString(LOGGING_LOCATION, @"C:\Users\Public\Documents\SwivelCP.log"); }
            set { SetString(LOGGING_LOCATION, value); }
        }

        /// <summary>
        /// Produces the same joined text that the registry value holds, read through the
        /// TrustedUsers getter.
        /// </summary>
        private string getTrustedUsersAsString()
        {
            return string.Join("+?,", TrustedUsers);
        }

        private void setTrustedUsersWithString(string value)
        {
            // Splitting "" yields one empty entry, which joins back to "". A file without users
            // therefore stores "" and TrustedUsers then reads as an empty list.
            TrustedUsers = new List<string>(value.Split(new String[] { "+?," }, StringSplitOptions.None));
        }

        /// <summary>
        /// Writes the current registry settings to filename as indented XML, one element per
        /// setting. The Direct Access interval, domain name, internet URL and network location
        /// server are not among them.
        /// </summary>
        public void SaveToFile(string filename)
        {
            // The StreamWriter replaces any existing file at that path.
            using (var stream = new StreamWriter(filename))
            {
                // CloseOutput false leaves closing the stream to the using block around it.
                var settings = new XmlWriterSettings {Indent = true, CloseOutput = false};
                var xml = XmlWriter.Create(stream, settings);
                xml.WriteStartDocument();

                xml.WriteStartElement(XML_CONFIG_ROOT, XML_CONFIG_NAMESPACE);

                xml.WriteElementString(XML_CONFIG_SWIVELIP, SwivelIP);
                xml.WriteElementString(XML_CONFIG_SWIVELPORT, SwivelPort);
                xml.WriteElementString(XML_CONFIG_SWIVELCONTEXT, SwivelContext);
                xml.WriteElementString(XML_CONFIG_SWIVELSECRET, SwivelSecret);
                // bool.ToString writes "True" or "False", which GetElementBool parses back on
                // load. The registry itself holds "1" or "0".
                xml.WriteElementString(XML_CONFIG_SWIVELSSL, SwivelSSL.ToString());
                xml.WriteElementString(XML_CONFIG_SWIVELALLOWSELFCERT, SwivelAllowSelfCert.ToString());
                xml.WriteElementString(XML_CONFIG_TESTMODE, TestMode.ToString());

                xml.WriteElementString(XML_CONFIG_ALLOW_DEFAULT_AUTHENTICATION, AllowDefaultAuthentication.ToString());
                xml.WriteElementString(XML_CONFIG_ALLOW_OFFLINE_AUTHENTICATION, AllowOfflineAuthentication.ToString());
                xml.WriteElementString(XML_CONFIG_IGNORE_DOMAIN_PREFIX, IgnoreDomainPrefix.ToString());
                xml.WriteElementString(XML_CONFIG_IGNORE_DOMAIN_SUFFIX, IgnoreDomainSuffix.ToString());
                xml.WriteElementString(XML_CONFIG_ALLOW_UNKNOWN_USERS_ONLINE, AllowUnknownUsersOnline.ToString());
                xml.WriteElementString(XML_CONFIG_ALLOW_UNKNOWN_USERS_OFFLINE, AllowUnknownUsersOffline.ToString());
                xml.WriteElementString(XML_CONFIG_REQUIRE_FOR_LOCK_SCREEN, RequireForLockScreen.ToString());

                // Invariant culture keeps the digits free of culture-specific formatting.
                xml.WriteElementString(XML_CONFIG_CODE_PAGE, CodePage.ToString(CultureInfo.InvariantCulture));
                xml.WriteElementString(XML_CONFIG_SECURITY_PROTOCOL, SecurityProtocol.ToString(CultureInfo.InvariantCulture));
                xml.WriteElementString(XML_CONFIG_TURING_WIDTH_SCALE, TURingWidthScalePercent);
                xml.WriteElementString(XML_CONFIG_TURING_HEIGHT_SCALE, TURingHeightScalePercent);

                xml.WriteElementString(XML_CONFIG_SELECTED_CREDENTIAL, SelectedCredential);

                xml.WriteElementString(XML_CONFIG_REMOTE_ONLY, RemoteOnly.ToString());
                xml.WriteElementString(XML_CONFIG_PASSWORD_CACHING, PasswordCaching.ToString());
                xml.WriteElementString(XML_CONFIG_DIRECT_ACCESS, DirectAccess.ToString());
                xml.WriteElementString(XML_CONFIG_DIRECT_ACCESS_CREDENTIAL, DirectAccessCredential);

                xml.WriteElementString(XML_CONFIG_ONE_TOUCH_TIMEOUT, OneTouchTimeout);

                // The element holds the raw "+?," joined text, so setTrustedUsersWithString can
                // split it back the same way.
                xml.WriteElementString(XML_CONFIG_TRUSTED_USERS, getTrustedUsersAsString());
                xml.WriteElementString(XML_CONFIG_LOGGING_LEVEL, LoggingLevel);
                xml.WriteElementString(XML_CONFIG_LOGGING_LOCATION, LoggingLocation);

                xml.WriteEndElement();
                // Pushes the writer's buffered output into the StreamWriter before the using block
                // disposes it. Without this the file could be left short or empty.
                xml.Flush();
            }
        }

        /// <summary>
        /// Reads an XML settings file and stores every setting it handles into the registry. Each
        /// element is looked up by name in the root's namespace, and defaults fill in for missing
        /// or unparsable elements.
        /// </summary>
        public void LoadFromFile(string filename)
        {
            using (var stream = new StreamReader(filename))
            {
                var xmlString = stream.ReadToEnd();

                var document = new XmlDocument();
                // With no resolver, DTDs and external references in the file are not fetched while
                // parsing.
                document.XmlResolver = null;
                document.LoadXml(xmlString);

                var root = document.DocumentElement; // settings element
                if (root == null)
                {
                    throw new XmlException("Empty Document");
                }

                // Children are matched in the root's own namespace, so a file written without the
                // namespace still loads.
                var ns = root.NamespaceURI;

                // Each assignment writes straight to the registry. A missing element therefore
                // resets that setting to the default given here rather than keeping the stored
                // value, and an exception partway leaves the earlier settings already written.
                SwivelIP = GetElementValue(root, ns, XML_CONFIG_SWIVELIP, "");
                SwivelPort = GetElementValue(root, ns, XML_CONFIG_SWIVELPORT, "8080");
                SwivelContext = GetElementValue(root, ns, XML_CONFIG_SWIVELCONTEXT, "pinsafe");
                SwivelSecret = GetElementValue(root, ns, XML_CONFIG_SWIVELSECRET, "");
                // The load default is true, while the registry getter defaults to false. A file
                // without this element turns SSL on.
                SwivelSSL = GetElementBool(root, ns, XML_CONFIG_SWIVELSSL, true);
                SwivelAllowSelfCert = GetElementBool(root, ns, XML_CONFIG_SWIVELALLOWSELFCERT, true);
                TestMode = GetElementBool(root, ns, XML_CONFIG_TESTMODE, false);

                AllowDefaultAuthentication = GetElementBool(root, ns, XML_CONFIG_ALLOW_DEFAULT_AUTHENTICATION, false);
                AllowOfflineAuthentication = GetElementBool(root, ns, XML_CONFIG_ALLOW_OFFLINE_AUTHENTICATION, false);
                IgnoreDomainPrefix = GetElementBool(root, ns, XML_CONFIG_IGNORE_DOMAIN_PREFIX, true);
                IgnoreDomainSuffix = GetElementBool(root, ns, XML_CONFIG_IGNORE_DOMAIN_SUFFIX, true);
                AllowUnknownUsersOnline = GetElementBool(root, ns, XML_CONFIG_ALLOW_UNKNOWN_USERS_ONLINE, false);
                AllowUnknownUsersOffline = GetElementBool(root, ns, XML_CONFIG_ALLOW_UNKNOWN_USERS_OFFLINE, false);
                RequireForLockScreen = GetElementBool(root, ns, XML_CONFIG_REQUIRE_FOR_LOCK_SCREEN, false);

                CodePage = GetElementInt(root, ns, XML_CONFIG_CODE_PAGE, 0);
                SecurityProtocol = GetElementInt(root, ns, XML_CONFIG_SECURITY_PROTOCOL, 0);

                TURingWidthScalePercent = GetElementValue(root, ns, XML_CONFIG_TURING_WIDTH_SCALE, "100");
                TURingHeightScalePercent = GetElementValue(root, ns, XML_CONFIG_TURING_HEIGHT_SCALE, "100");

                // "none" is stored when the element is missing, whereas an unset registry value
                // reads as "".
                SelectedCredential = GetElementValue(root, ns, XML_CONFIG_SELECTED_CREDENTIAL, "none");

                RemoteOnly = GetElementBool(root, ns, XML_CONFIG_REMOTE_ONLY, false);
                PasswordCaching = GetElementBool(root, ns, XML_CONFIG_PASSWORD_CACHING, false);
                DirectAccess = GetElementBool(root, ns, XML_CONFIG_DIRECT_ACCESS, false);
                DirectAccessCredential = GetElementValue(root, ns, XML_CONFIG_DIRECT_ACCESS_CREDENTIAL, "requestless");

                OneTouchTimeout = GetElementValue(root, ns, XML_CONFIG_ONE_TOUCH_TIMEOUT, "60");

                setTrustedUsersWithString(GetElementValue(root, ns, XML_CONFIG_TRUSTED_USERS, ""));
                LoggingLevel = GetElementValue(root, ns, XML_CONFIG_LOGGING_LEVEL, "0");
                LoggingLocation = GetElementValue(root, ns, XML_CONFIG_LOGGING_LOCATION, @"C:\Users\Public\Documents\SwivelCP.log");
            }
        }

        /// <summary>
        /// Parses an element as an int, using defInt when it is missing or not a number. For
        /// example, "443" gives 443, while "12x" or an empty element gives defInt.
        /// </summary>
        private static int GetElementInt(XmlElement settingsElem, string ns, string elemName, int defInt)
        {
            var v = defInt;
            if (!int.TryParse(GetElementValue(settingsElem, ns, elemName, defInt.ToString(CultureInfo.InvariantCulture)), out v))
            {
                // TryParse sets v to 0 on failure, so it is reset here to keep the default.
                v = defInt;
            }
            return v;
        }

        /// <summary>
        /// bool.TryParse ignores case, so "true", "TRUE" and "False" all parse. "1" or "yes" fail
        /// and yield defaultBool.
        /// </summary>
        private static bool GetElementBool(XmlElement settingsElem, string ns, string elemName, bool defaultBool)
        {
            bool v;
            if (!bool.TryParse(GetElementValue(settingsElem, ns, elemName, defaultBool.ToString()), out v))
            {
                v = defaultBool;
            }
            return v;
        }

        /// <summary>
        /// The indexer returns the first direct child element with this local name and namespace. A
        /// present but empty element returns "", not defaultValue; for example, &lt;SwivelPort/&gt;
        /// stores an empty port.
        /// </summary>
        private static string GetElementValue(XmlElement settingsElem, string ns, string elemName, string defaultValue)
        {
            var elem = settingsElem[elemName, ns];
            if (elem != null)
            {
                return elem.InnerText;
            }
            return defaultValue;
        }
    }
}
