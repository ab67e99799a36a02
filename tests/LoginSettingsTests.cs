using System.Collections.Generic;
using System.IO;
using System.Xml;
using EvlaBex;
using Microsoft.Win32;
using Xunit;

// Every test shares the one settings key in the registry, so none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    public class LoginSettingsTests
    {
        public LoginSettingsTests()
        {
            // Each test begins with no settings key, so it sees defaults and not an earlier test's
            // values.
            LoginSettings.DeleteSettings();
        }

        [Fact]
        public void StoresSettingsUnderTheComponentKeyAndGivesDefaultsWhenUnset()
        {
            using (var settings = new LoginSettings())
            {
                // Valid holds even though no key existed beforehand.
                Assert.True(settings.Valid);
                Assert.Equal("8080", settings.SwivelPort);
                Assert.True(settings.SwivelAllowSelfCert);
                Assert.False(settings.DirectAccess);
                Assert.Equal(0, settings.CodePage);
                Assert.Empty(settings.TrustedUsers);
                Assert.Equal("0", settings.LoggingLevel);

                settings.SwivelIP = "localhost";
                settings.SwivelAllowSelfCert = false;
                settings.DirectAccess = true;
                settings.CodePage = 1252;
                settings.TrustedUsers = new List<string> { "alice", "bob" };
            }

            // Raw values after the settings are disposed: booleans are "0"/"1" strings, CodePage a
            // DWORD, and TrustedUsers joined with "+?,".
            using (var key = Registry.LocalMachine.OpenSubKey(LoginSettings.WINLOGON_KEY))
            {
                Assert.Equal("localhost", key.GetValue("SwivelIP"));
                Assert.Equal("0", key.GetValue("SwivelAllowSelfCert"));
                Assert.Equal("1", key.GetValue("DirectAccess"));
                Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("CodePage"));
                Assert.Equal(1252, key.GetValue("CodePage"));
                Assert.Equal("alice+?,bob", key.GetValue("TrustedUsers"));
            }

            using (var settings = new LoginSettings())
            {
                // A new instance splits the stored list back on that separator.
                Assert.Equal(new[] { "alice", "bob" }, settings.TrustedUsers);
                Assert.True(settings.DirectAccess);
            }
        }

        [Fact]
        public void ExportThenImportRestoresTheSettings()
        {
            var file = Path.GetTempFileName();
            using (var settings = new LoginSettings())
            {
                settings.SwivelIP = "localhost";
                settings.AllowUnknownUsersOnline = false;
                settings.AllowUnknownUsersOffline = true;
                settings.SecurityProtocol = 10;
                settings.TrustedUsers = new List<string> { "alice", "bob" };
                settings.SaveToFile(file);
            }
            // Clearing the registry between export and import shows that the values come from the
            // file, not the key.
            LoginSettings.DeleteSettings();

            using (var settings = new LoginSettings())
            {
                settings.LoadFromFile(file);
                Assert.Equal("localhost", settings.SwivelIP);
                Assert.False(settings.AllowUnknownUsersOnline);
                Assert.True(settings.AllowUnknownUsersOffline);
                Assert.Equal(10, settings.SecurityProtocol);
                Assert.Equal(new[] { "alice", "bob" }, settings.TrustedUsers);
            }
            File.Delete(file);
        }

        [Fact]
        public void ImportGivesMissingElementsTheirImportDefaultsAndRejectsAMalformedFile()
        {
            var file = Path.GetTempFileName();
            using (var settings = new LoginSettings())
            {
                File.WriteAllText(file, "<PINsafeLoginConfig><SwivelIP>localhost</SwivelIP></PINsafeLoginConfig>");
                // Elements missing from the file take their import defaults: SwivelSSL true,
                // "none" and "requestless" credentials.
                settings.LoadFromFile(file);
                Assert.Equal("localhost", settings.SwivelIP);
                Assert.True(settings.SwivelSSL);
                Assert.Equal("none", settings.SelectedCredential);
                Assert.Equal("requestless", settings.DirectAccessCredential);

                File.WriteAllText(file, "<PINsafeLoginConfig><SwivelIP>other</SwivelIP>");
                // An unclosed root throws XmlException and leaves the settings as they were.
                Assert.Throws<XmlException>(() => settings.LoadFromFile(file));
                Assert.Equal("localhost", settings.SwivelIP);
            }
            File.Delete(file);
        }

        [Fact]
        public void DeleteSettingsRemovesTheComponentKeyAndTheEmptyVendorKey()
        {
            using (var settings = new LoginSettings())
            {
                settings.SwivelIP = "localhost";
            }

            // This removes the component key and also the vendor key once the vendor key is left
            // empty.
            LoginSettings.DeleteSettings();

            using (var software = Registry.LocalMachine.OpenSubKey(LoginSettings.SOFTWARE_KEY))
            {
                Assert.Null(software.OpenSubKey(LoginSettings.SWIVEL_KEY));
            }
        }

        [Fact]
        public void DeleteSettingsKeepsAVendorKeyThatHoldsValuesOrAnotherProduct()
        {
            var vendor = LoginSettings.SOFTWARE_KEY + "\\" + LoginSettings.SWIVEL_KEY;
            // A sibling product under the vendor key must survive DeleteSettings.
            using (var key = Registry.LocalMachine.CreateSubKey(vendor + "\\Other Product"))
            {
                key.SetValue("Name", "other");
            }
            using (new LoginSettings())
            {
            }

            LoginSettings.DeleteSettings();

            using (var key = Registry.LocalMachine.OpenSubKey(vendor, true))
            {
                Assert.NotNull(key.OpenSubKey("Other Product"));
                Assert.Null(key.OpenSubKey(LoginSettings.CRED_PROV_KEY));
                key.DeleteSubKeyTree("Other Product");
                // Now the vendor key holds a value but no subkeys, which also keeps it from being
                // deleted.
                key.SetValue("Name", "vendor");
            }

            LoginSettings.DeleteSettings();

            using (var key = Registry.LocalMachine.OpenSubKey(vendor, true))
            {
                Assert.Equal("vendor", key.GetValue("Name"));
                // Removed by hand, since DeleteSettings keeps a vendor key that holds values.
                key.DeleteValue("Name");
            }
        }
    }
}
