// Stand-in for the Xam.Plugins.Settings package (not served here): the phone's app preferences,
// with just the calls the app makes, kept in a small JSON file in this user's local application
// data folder so that they outlive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        Guid GetValueOrDefault(string key, Guid defaultValue);
        void AddOrUpdateValue(string key, string value);
        void AddOrUpdateValue(string key, Guid value);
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
        static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "Plugin.Settings.json");

        public string GetValueOrDefault(string key, string defaultValue) =>
            Read().TryGetValue(key, out var value) ? value : defaultValue;

        public Guid GetValueOrDefault(string key, Guid defaultValue) =>
            Read().TryGetValue(key, out var value) ? Guid.Parse(value) : defaultValue;

        public void AddOrUpdateValue(string key, string value)
        {
            lock (this)
            {
                var values = Read();
                values[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }

        public void AddOrUpdateValue(string key, Guid value) => AddOrUpdateValue(key, value.ToString());

        static Dictionary<string, string> Read() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();
    }
}
