using System;
using System.IO;
using Events;

namespace AirExplorer
{
    /// <summary>
    /// The settings store's event arguments and the paths and checks its callers ask it for.
    /// </summary>
    internal partial class XmlSettings
    {
        public class SettingsLoadedEventArgs : EventArgs
        {
            public SettingsLoadedEventArgs(string version)
            {
                Version = version;
            }

            public string Version { get; private set; }
        }

        public class ValueRequestedEventArgs : EventArgs
        {
            public ValueRequestedEventArgs(string key, object value)
            {
                Key = key;
                Value = value;
            }

            public string Key { get; private set; }

            public object Value { get; set; }
        }

        public class ValueChangedEventArgs : KeyValueEventArgs
        {
            public ValueChangedEventArgs(string key, object originalValue, object value) : base(key, originalValue, value)
            {
            }

            public object GetNewValue()
            {
                return GetValue();
            }
        }

        public string GetDataFolder()
        {
            return Folder;
        }

        public string GetLicenseFilePath()
        {
            return Path.Combine(Folder, "license.xml");
        }

        public string GetUpdateFlagPath()
        {
            return Path.Combine(Folder, "updates", "noautoupdate");
        }

        public bool IsEnabled(string key)
        {
            object value = GetValue(key);
            return value != null && (bool)value;
        }
    }
}
