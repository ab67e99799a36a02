using System;
using System.Collections.Generic;
using EvlaBex;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    public class RegistryFolderTests : IDisposable
    {
        /// <summary>
        /// A unique key per run keeps runs apart. Dispose removes the shared parent from every
        /// hive.
        /// </summary>
        private readonly string name = @"SOFTWARE\RegistryFolderTests\" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// In these tests only the third argument differs: true creates a missing key, false leaves
        /// it missing.
        /// </summary>
        private static readonly Dictionary<RegistryKey, Func<string, bool, bool, RegistryFolder>> Hives =
            new Dictionary<RegistryKey, Func<string, bool, bool, RegistryFolder>>
            {
                { Registry.LocalMachine, RegistryFolder.FolderFromLocalMachine },
                { Registry.ClassesRoot, RegistryFolder.FolderFromClasses },
                { Registry.CurrentUser, RegistryFolder.FolderFromUser },
                { Registry.CurrentConfig, RegistryFolder.FolderFromConfig },
            };

        public void Dispose()
        {
            foreach (var hive in Hives.Keys)
            {
                // With false, a hive where the test made no key does not throw.
                hive.DeleteSubKeyTree(@"SOFTWARE\RegistryFolderTests", false);
            }
        }

        [Fact]
        public void OpensOrCreatesTheKeyUnderEachHive()
        {
            foreach (var hive in Hives)
            {
                using (var folder = hive.Value(this.name, true, true))
                {
                    Assert.True(folder.Valid);
                    folder.SetString("Name", hive.Key.Name);
                }
                using (var key = hive.Key.OpenSubKey(this.name))
                {
                    Assert.Equal(hive.Key.Name, key.GetValue("Name"));
                }
            }
        }

        [Fact]
        public void LeavesAMissingKeyAloneWhenNotAskedToCreateIt()
        {
            foreach (var hive in Hives)
            {
                using (var folder = hive.Value(this.name, true, false))
                {
                    Assert.False(folder.Valid);
                }
                Assert.Null(hive.Key.OpenSubKey(this.name));
            }
        }

        [Fact]
        public void GetsSetsAndDeletesValuesAndSubkeys()
        {
            using (var folder = RegistryFolder.FolderFromLocalMachine(this.name))
            {
                folder.SetBool("On", true);
                folder.SetString("Text", "true");
                Assert.True(folder.GetBool("On", false));
                // GetBool does not parse strings: a stored "true" reads as false, not as the
                // default.
                Assert.False(folder.GetBool("Text", true));
                Assert.True(folder.GetBool("Missing", true));

                folder.SetInt("Number", 42);
                folder.SetString("NumberText", "17");
                Assert.Equal(42, folder.GetInt("Number", 0));
                // GetInt parses a numeric string such as "17" but gives the default for other
                // text. GetString gives the default for a DWORD instead of converting it.
                Assert.Equal(17, folder.GetInt("NumberText", 0));
                Assert.Equal(5, folder.GetInt("Text", 5));
                Assert.Equal(5, folder.GetInt("Missing", 5));
                Assert.Equal("none", folder.GetString("Number", "none"));

                // An unset default value reads as an empty string.
                Assert.Equal("", folder.DefaultString);
                folder.SetDefault("main");
                Assert.Equal("main", folder.GetDefaultString("none"));

                folder.DeleteValue("Text");
                Assert.Equal("gone", folder.GetString("Text", "gone"));

                RegistryFolder.FolderFromLocalMachine(this.name + @"\Child\Grandchild").Close();
                RegistryFolder.FolderFromLocalMachine(this.name + @"\Leaf").Close();
                // "Child" has a grandchild, so this removes a whole subtree. The form taking false
                // is only shown on a key without subkeys.
                folder.DeleteSubFolder("Child");
                folder.DeleteSubFolder("Leaf", false);
                folder.Save();
            }
            using (var key = Registry.LocalMachine.OpenSubKey(this.name))
            {
                Assert.Empty(key.GetSubKeyNames());
            }
        }
    }
}
