// Stand-in for Xamarin.Essentials Preferences: values keep across launches in small JSON files,
// one per shared name, in the folder named by BUBBLES_PREFERENCES_DIR (read on each access).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private const string Shared = "preferences.json";
        private static readonly object Gate = new object();
        private static readonly JsonSerializerSettings KeepText = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        /// <summary>
        /// Only string, bool and int overloads exist here; Xamarin.Essentials also offers long,
        /// double, float and DateTime ones, plus ContainsKey, Remove and Clear.
        /// </summary>
        public static string Get(string key, string defaultValue) => Read(key, defaultValue, Shared);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, Shared);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue, Shared);
        public static string Get(string key, string defaultValue, string sharedName) => Read(key, defaultValue, sharedName);

        public static void Set(string key, string value) => Write(key, value, Shared);
        public static void Set(string key, bool value) => Write(key, value, Shared);
        public static void Set(string key, int value) => Write(key, value, Shared);
        public static void Set(string key, string value, string sharedName) => Write(key, value, sharedName);

        private static T Read<T>(string key, T defaultValue, string sharedName)
        {
            lock (Gate)
            {
                var values = Load(sharedName, out _);
                return values.TryGetValue(key, out var token) && token.Type != JTokenType.Null ? token.ToObject<T>() : defaultValue;
            }
        }

        // A null value removes the key.
        private static void Write(string key, object value, string sharedName)
        {
            lock (Gate)
            {
                var values = Load(sharedName, out var path);
                values.Remove(key);
                if (value != null)
                {
                    values[key] = JToken.FromObject(value);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        private static Dictionary<string, JToken> Load(string sharedName, out string path)
        {
            var folder = Environment.GetEnvironmentVariable("BUBBLES_PREFERENCES_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                folder = string.IsNullOrEmpty(appData) ? Directory.GetCurrentDirectory() : Path.Combine(appData, "bubblesgame");
            }
            path = Path.Combine(Path.GetFullPath(folder), sharedName);
            var text = File.Exists(path) ? File.ReadAllText(path) : "";
            return JsonConvert.DeserializeObject<Dictionary<string, JToken>>(text, KeepText) ?? new Dictionary<string, JToken>();
        }
    }
}
