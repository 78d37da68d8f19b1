// A plain stand-in for Apple's API: Foundation's NSUserDefaults. The standard user defaults are kept in a
// file in the user's home folder ($HOME/.safeid-defaults.json), so they outlive the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Foundation
{
    public class NSUserDefaults : NSObject
    {
        private static readonly NSUserDefaults _standardUserDefaults = new NSUserDefaults();
        private static readonly object _fileLock = new object();

        public static NSUserDefaults StandardUserDefaults => _standardUserDefaults;

        public string StringForKey(string defaultName)
        {
            lock (_fileLock)
            {
                return Read().TryGetValue(defaultName, out var value) ? value : null;
            }
        }

        public void SetString(string value, string defaultName)
        {
            lock (_fileLock)
            {
                var values = Read();
                values[defaultName] = value;
                File.WriteAllText(FilePath(), JsonSerializer.Serialize(values));
            }
        }

        // The home folder is read at each call: it can change while the process runs (a test gives each case its own).
        private static string FilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".safeid-defaults.json");
        }

        private static Dictionary<string, string> Read()
        {
            var path = FilePath();
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
        }
    }
}
