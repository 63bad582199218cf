// Stand-in for Xamarin.Essentials' Preferences: the app's key/value settings, kept in a JSON file in
// the app's data folder (LocalApplicationData/ElveMex/preferences.json). FilePath, or else the
// ELVEMEX_PREFERENCES environment variable, points it elsewhere (tests use this to isolate it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object sync = new object();
        static string filePath;

        public static string FilePath
        {
            get => filePath
                ?? Environment.GetEnvironmentVariable("ELVEMEX_PREFERENCES")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ElveMex", "preferences.json");
            set => filePath = value;
        }

        public static bool ContainsKey(string key)
        {
            lock (sync)
            {
                return Load().ContainsKey(key);
            }
        }

        public static void Remove(string key)
        {
            lock (sync)
            {
                var values = Load();
                if (values.Remove(key))
                    Save(values);
            }
        }

        /// <summary>
        /// Only string, int, double and bool values are kept here, with no sharedName argument,
        /// whereas Xamarin.Essentials also stores long, float and DateTime, takes a sharedName on
        /// each call and has Clear.
        /// </summary>
        public static string Get(string key, string defaultValue) => Read(key, defaultValue);

        public static int Get(string key, int defaultValue) => Read(key, defaultValue);

        public static double Get(string key, double defaultValue) => Read(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);

        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, int value) => Write(key, value);

        public static void Set(string key, double value) => Write(key, value);

        public static void Set(string key, bool value) => Write(key, value);

        static T Read<T>(string key, T defaultValue)
        {
            lock (sync)
            {
                return Load().TryGetValue(key, out var text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            }
        }

        // A null value removes the key.
        static void Write(string key, object value)
        {
            lock (sync)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                Save(values);
            }
        }

        static Dictionary<string, string> Load()
        {
            var path = FilePath;
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        static void Save(Dictionary<string, string> values)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }
}
