// A plain stand-in for Apple's API: the keychain of Security (SecKeyChain, SecRecord). The keychain keeps its
// records in a file in the user's home folder ($HOME/.safeid-keychain.json), so a key outlives the process.
// A record is found by its kind, service and account.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Foundation;

namespace Security
{
    public enum SecKind
    {
        GenericPassword,
    }

    public enum SecStatusCode
    {
        Success = 0,
        DuplicateItem = -25299,
        ItemNotFound = -25300,
    }

    public class SecRecord
    {
        public SecRecord(SecKind secKind)
        {
            Kind = secKind;
        }

        public SecKind Kind { get; }

        public string Account { get; set; }

        public string Service { get; set; }

        public string Description { get; set; }

        public NSData ValueData { get; set; }
    }

    public static class SecKeyChain
    {
        private static readonly object _fileLock = new object();

        public static SecStatusCode Add(SecRecord record)
        {
            lock (_fileLock)
            {
                var items = Read();
                if (items.Any(i => Matches(i, record)))
                {
                    return SecStatusCode.DuplicateItem;
                }
                items.Add(new KeychainItem
                {
                    Kind = record.Kind,
                    Service = record.Service,
                    Account = record.Account,
                    Description = record.Description,
                    Value = record.ValueData == null ? null : Convert.ToBase64String(record.ValueData.ToArray())
                });
                Write(items);
                return SecStatusCode.Success;
            }
        }

        public static SecRecord QueryAsRecord(SecRecord query, out SecStatusCode result)
        {
            lock (_fileLock)
            {
                var item = Read().FirstOrDefault(i => Matches(i, query));
                if (item == null)
                {
                    result = SecStatusCode.ItemNotFound;
                    return null;
                }
                result = SecStatusCode.Success;
                return new SecRecord(item.Kind)
                {
                    Service = item.Service,
                    Account = item.Account,
                    Description = item.Description,
                    ValueData = item.Value == null ? null : NSData.FromStream(new MemoryStream(Convert.FromBase64String(item.Value)))
                };
            }
        }

        public static SecStatusCode Remove(SecRecord record)
        {
            lock (_fileLock)
            {
                var items = Read();
                if (items.RemoveAll(i => Matches(i, record)) == 0)
                {
                    return SecStatusCode.ItemNotFound;
                }
                Write(items);
                return SecStatusCode.Success;
            }
        }

        private static bool Matches(KeychainItem item, SecRecord query)
        {
            return item.Kind == query.Kind && item.Service == query.Service && item.Account == query.Account;
        }

        // The home folder is read at each call: it can change while the process runs (a test gives each case its own).
        private static string FilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".safeid-keychain.json");
        }

        private static List<KeychainItem> Read()
        {
            var path = FilePath();
            if (!File.Exists(path))
            {
                return new List<KeychainItem>();
            }
            return JsonSerializer.Deserialize<List<KeychainItem>>(File.ReadAllText(path));
        }

        private static void Write(List<KeychainItem> items)
        {
            File.WriteAllText(FilePath(), JsonSerializer.Serialize(items));
        }

        private class KeychainItem
        {
            public SecKind Kind { get; set; }

            public string Service { get; set; }

            public string Account { get; set; }

            public string Description { get; set; }

            public string Value { get; set; }
        }
    }
}
