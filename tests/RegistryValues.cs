using Microsoft.Win32;
using System;
using System.Collections.Generic;
using Xunit;

// The tests share the registry and the update server's folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IMSilentUpdate.Tests
{
    /// <summary>
    /// Sets HKLM values and keys for one test, and puts back what was there when disposed.
    /// </summary>
    sealed class RegistryValues : IDisposable
    {
        private readonly List<Action> restore = new List<Action>();

        private static RegistryKey Hklm()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        }

        /// <summary>Sets a value, or removes it when value is null.</summary>
        public RegistryValues Set(string keyName, string name, object value)
        {
            if (!RemoveKeyAtEnd(keyName))
            {
                object old = Hklm().OpenSubKey(keyName).GetValue(name);
                restore.Add(() => Write(keyName, name, old));
            }
            Write(keyName, name, value);
            return this;
        }

        public RegistryValues AddKey(string keyName)
        {
            RemoveKeyAtEnd(keyName);
            Hklm().CreateSubKey(keyName).Dispose();
            return this;
        }

        /// <summary>Removes a key of values only; it comes back with them at the end.</summary>
        public RegistryValues RemoveKey(string keyName)
        {
            using (RegistryKey key = Hklm().OpenSubKey(keyName))
            {
                if (key == null)
                {
                    return this;
                }
                restore.Add(() => Hklm().CreateSubKey(keyName).Dispose());
                foreach (string name in key.GetValueNames())
                {
                    Set(keyName, name, key.GetValue(name));
                }
            }
            Hklm().DeleteSubKeyTree(keyName);
            return this;
        }

        /// <summary>Whether the key, or one above it, is missing and so removed at the end.</summary>
        private bool RemoveKeyAtEnd(string keyName)
        {
            string[] parts = keyName.Split('\\');
            for (int i = 1; i <= parts.Length; i++)
            {
                string prefix = string.Join("\\", parts, 0, i);
                if (Hklm().OpenSubKey(prefix) == null)
                {
                    restore.Add(() => Hklm().DeleteSubKeyTree(prefix, false));
                    return true;
                }
            }
            return false;
        }

        private static void Write(string keyName, string name, object value)
        {
            using (RegistryKey key = Hklm().CreateSubKey(keyName))
            {
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }

        public void Dispose()
        {
            restore.Reverse();
            restore.ForEach(action => action());
        }
    }
}
