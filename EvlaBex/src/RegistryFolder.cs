using System;
using Microsoft.Win32;

namespace EvlaBex
{
    /// <summary>
    /// Wraps one registry key. Callers should check Valid after construction, since open and create
    /// failures are swallowed.
    /// </summary>
    public class RegistryFolder : IDisposable
    {
        static public RegistryFolder FolderFromLocalMachine(string name, bool writeable = true, bool create = true)
        {
            return new RegistryFolder(name, writeable, create);
        }

        static public RegistryFolder FolderFromClasses(string name, bool writeable = true, bool create = true)
        {
            return new RegistryFolder(Registry.ClassesRoot, name, writeable, create);
        }

        static public RegistryFolder FolderFromUser(string name, bool writeable = true, bool create = true)
        {
            return new RegistryFolder(Registry.CurrentUser, name, writeable, create);
        }

        static public RegistryFolder FolderFromConfig(string name, bool writeable = true, bool create = true)
        {
            return new RegistryFolder(Registry.CurrentConfig, name, writeable, create);
        }

        protected RegistryFolder(string name, bool writeable = true, bool create = true) :
            this(Registry.LocalMachine, name, writeable, create)
        { }

        private RegistryFolder(RegistryKey baseKey, string name, bool writeable = true, bool create = true)
        {
            try
            {
                key = baseKey.OpenSubKey(name, writeable);
                if (key == null && create)
                {   // autocreate the key
                    // CreateSubKey always opens the key writable, even when the caller asked for a
                    // read-only folder.
                    key = baseKey.CreateSubKey(name);
                }
            }
            catch (Exception)
            {   // some thing went wrong, maybe access denied
                // On failure the folder stays usable as an object but Valid reports false, and
                // every accessor except Close will throw on the null key.
                key = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        public void Close()
        {
            if (key != null)
            {
                key.Close();
                key = null;
            }
        }

        public void Save()
        {
            key.Flush();
        }

        public void DeleteSubFolder(string name, bool isTree = true)
        {
            if (isTree)
            {
                key.DeleteSubKeyTree(name, throwOnMissingSubKey: false);
            }
            else
            {
                key.DeleteSubKey(name, throwOnMissingSubKey: false);
            }
        }

        public bool Valid { get { return key != null; } }

        public string GetString(string name, string defVal = "")
        {
            // A value that is not text, such as a number or binary, reads as the default.
            return key.GetValue(name, defVal) as string ?? defVal;
        }

        public void SetString(string name, string value)
        {
            key.SetValue(name, value, RegistryValueKind.String);
        }

        public bool GetBool(string name, bool defVal)
        {
            // Only the exact text "1" reads as true, so "true" or "01" read as false, and a value
            // that is not text reads as defVal.
            return 0 == string.CompareOrdinal(GetString(name, defVal ? "1" : "0"), "1");
        }

        public void SetBool(string name, bool value)
        {
            SetString(name, value ? "1" : "0");
        }

        public int GetInt(string name, int defVal)
        {
            // The value is fetched with no default so a missing name can be told apart from a
            // stored one.
            object v = key.GetValue(name);
            int value = defVal;
            if (v != null)
            {
                // if the value was stored as a string
                if (v is string)
                {
                    // try parsing the int
                    if (!int.TryParse(v.ToString(), out value))
                    {
                        // if it doesn't parse revert to the default
                        value = defVal;
                    }
                }
                else if (v is int) // if the value is directly an int
                {
                    // convert the value directly
                    value = (int)v;
                }
            }
            return value;
        }

        public void SetInt(string name, int value)
        {
            key.SetValue(name, value, RegistryValueKind.DWord);
        }

        public string DefaultString { get { return GetDefaultString(""); } }

        /// <summary>
        /// Gets the default value of the folder.
        /// </summary>
        public string GetDefaultString(string defValue)
        {
            // A null value name addresses the key's unnamed default value.
            return GetString(null, defValue);
        }

        public void SetDefault(string value)
        {
            key.SetValue(null, value);
        }

        public void DeleteValue(string name){
          key.DeleteValue(name,false);
        }

        private RegistryKey key;
    }
}
