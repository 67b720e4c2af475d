/*
 * Reads and writes values under one subkey of either the current-user or the local-machine
 * registry hive. The constructor fixes the hive and a path prefix, and each indexer joins that
 * prefix with the caller's key on every access. Writes create the subkey on demand and store
 * booleans as 1 or 0. The typed getters all go through the object getter, so a missing key or
 * value yields the caller's default. GetValue is a separate parser for "{name=value, ...}"
 * strings.
 */
using System;

using Microsoft.Win32;

namespace Veldetor.Core
{
    public sealed class Registry
    {
        public enum Root { User, Machine }

        private const string REGISTRY_ROOT = "Veldetor.Registry.Root";
        private const string REGISTRY_ROOT_DEFAULT = @"Software\Veldetor\Veldetor v2\";

        private string _regRoot;
        private Root _root;

        /// <summary>
        /// If the setting lookup throws or returns null, the finally block falls back to the
        /// built-in prefix, so _regRoot is never null after construction.
        /// </summary>
        internal Registry(Root root)
        {
            try
            {
                _root = root;
                _regRoot = TelraraApp.Config.AppSettings(REGISTRY_ROOT);
            }
            catch
            {
            }
            finally
            {
                if (_regRoot == null)
                {
                    _regRoot = REGISTRY_ROOT_DEFAULT;
                }
            }
        }

        private RegistryKey RootHive()
        {
            switch (_root)
            {
                case Root.User: return Microsoft.Win32.Registry.CurrentUser;
                case Root.Machine: return Microsoft.Win32.Registry.LocalMachine;
            }

            return null;
        }

        /// <summary>
        /// Keys are appended to the prefix with no separator, so "Settings" becomes
        /// "Software\Veldetor\Veldetor v2\Settings" with the default prefix.
        /// </summary>
        public object this[string key, string name]
        {
            get { return this[key, name, (object)null]; }
            set 
            {
                // CreateSubKey opens the key if it exists and creates it otherwise, so a write
                // never fails for a missing path.
                using (RegistryKey regkey = RootHive().CreateSubKey(_regRoot + key))
                {
                    if (value is bool)
                    {
                        // Booleans are written as integers, which the bool getter turns back into
                        // true for any nonzero value.
                        regkey.SetValue(name, (bool)value ? 1 : 0);
                    }
                    else
                    {
                        regkey.SetValue(name, value);
                    }                    
                } 
            }
        }

        public object this[string key, string name, object defaultValue]
        {
            get
            {
                using (RegistryKey regkey = RootHive().OpenSubKey(_regRoot + key))
                {
                    if (regkey == null)
                    {
                        return defaultValue;
                    }

                    object value = regkey.GetValue(name);

                    if (value == null)
                    {
                        return defaultValue;
                    }

                    return value;
                }
            }
        }

        /// <summary>
        /// Accepts the forms a boolean may take in the registry. Any exception while reading yields
        /// the default rather than propagating.
        /// </summary>
        public bool this[string key, string name, bool defaultValue]
        {
            get
            {
                try
                {
                    object value = this[key, name, (object)defaultValue];
                
                    if (value == null)
                    {
                        return defaultValue;
                    }

                    if (value is bool)
                    {
                        return (bool)value;
                    }

                    if (value is int)
                    {
                        return ((int)value) != 0;
                    }

                    if (value is string)
                    {
                        // The match is case-sensitive, so "True" gives true but "true" gives
                        // false.
                        return ((string)value).StartsWith("T");
                    }

                    return defaultValue;
                }
                catch
                {
                    return defaultValue;
                }
            }
        }

        public int this[string key, string name, int defaultValue]
        {
            get
            {
                // A stored value that is not an int, such as a string, makes this cast throw
                // InvalidCastException.
                return (int)this[key, name, (object)defaultValue];
            }
        }

        public string this[string key, string name, string defaultValue]
        {
            get
            {
                return (string)this[key, name, (object)defaultValue];
            }
        }

        /// <summary>
        /// For source "{a=1, b=2}" and key "b", the items are "a=1" and " b=2". The second matches
        /// after trimming and gives "2". If no item matches, the result is an empty string.
        /// </summary>
        public string GetValue(string source, string key)
        {
            string[] items = source.Replace("{", "").Replace("}", "").Split(',');

            foreach (string item in items)
            {
                if (item.Trim().StartsWith(key + "="))
                {
                    // Only the text between the first and second '=' is returned, so "c=x=y"
                    // yields "x". Trailing spaces inside the item are kept.
                    string[] parts = item.Split('=');

                    if (parts.Length > 1)
                    {
                        return parts[1];
                    }
                }                
            }

            return string.Empty;
        }
    }
}
