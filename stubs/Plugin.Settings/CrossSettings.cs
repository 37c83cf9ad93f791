// Stand-in for Xam.Plugins.Settings (not served here): the members DorsaNo's Settings helper
// calls, kept as JSON in a file in the app's data directory so that they outlive the process, as
// Android's shared preferences do.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        Guid GetValueOrDefault(string key, Guid defaultValue);
        string GetValueOrDefault(string key, string defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        bool AddOrUpdateValue(string key, Guid value);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, int value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "settings.json"); }
        }

        static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        static string Get(string key)
        {
            string value;
            return Load().TryGetValue(key, out value) ? value : null;
        }

        static bool Set(string key, string value)
        {
            var values = Load();
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            return true;
        }

        public Guid GetValueOrDefault(string key, Guid defaultValue)
        {
            var value = Get(key);
            return value == null ? defaultValue : Guid.Parse(value);
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return Get(key) ?? defaultValue;
        }

        public int GetValueOrDefault(string key, int defaultValue)
        {
            var value = Get(key);
            return value == null ? defaultValue : int.Parse(value);
        }

        public bool AddOrUpdateValue(string key, Guid value)
        {
            return Set(key, value.ToString());
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            return Set(key, value);
        }

        public bool AddOrUpdateValue(string key, int value)
        {
            return Set(key, value.ToString());
        }
    }
}
