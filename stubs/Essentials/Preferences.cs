// Stand-in for Xamarin.Essentials.Preferences: the values are kept in a JSON file in the
// profile folder (.NET's ApplicationData folder), as the phone keeps them per app.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object locker = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "preferences.json");

        static Dictionary<string, string> Load()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>();
        }

        static T Read<T>(string key, T defaultValue)
        {
            lock (locker)
            {
                if (!Load().TryGetValue(key, out string val) || val == null)
                    return defaultValue;
                return (T)Convert.ChangeType(val, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        static void Write(string key, object value)
        {
            lock (locker)
            {
                var all = Load();
                all[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
            }
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);
        /// <summary>
        /// A null value is stored as an empty string, which Get then returns. Xamarin.Essentials
        /// instead removes the key, so Get gives the default.
        /// </summary>
        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, int value) => Write(key, value);
        public static void Set(string key, bool value) => Write(key, value);
    }
}
