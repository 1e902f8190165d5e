// Stand-in for the Xam.Plugins.Settings package, which is not served here: string settings
// kept in a JSON file under the local app-data folder, so they outlive the app.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static Settings Current { get; } = new Settings();
    }

    public class Settings
    {
        private static string FilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.Create), "Plugin.Settings", "settings.json");
            }
        }

        /// <summary>
        /// This stub reads and writes only strings; the package also has overloads for other types
        /// such as bool, int and DateTime.
        /// </summary>
        public string GetValueOrDefault(string key, string defaultValue)
        {
            string value;
            return Read().TryGetValue(key, out value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            var values = Read();
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            return true;
        }

        private static Dictionary<string, string> Read()
        {
            return File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }
    }
}
