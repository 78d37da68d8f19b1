// A plain stand-in for Apple's API: Foundation's value classes NSString, NSData, NSDictionary, NSUrl and
// NSIndexPath. Each keeps the value it is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AppKit;

namespace Foundation
{
    public class NSString : NSObject, INSPasteboardWriting
    {
        private readonly string _value;

        public NSString(string value)
        {
            _value = value;
        }

        public static explicit operator NSString(string value)
        {
            return value == null ? null : new NSString(value);
        }

        public static implicit operator string(NSString value)
        {
            return value?._value;
        }

        public override bool Equals(object obj)
        {
            return obj is NSString other && other._value == _value;
        }

        public override int GetHashCode()
        {
            return _value == null ? 0 : _value.GetHashCode();
        }
    }

    public class NSData : NSObject
    {
        private readonly byte[] _bytes;

        private NSData(byte[] bytes)
        {
            _bytes = bytes;
        }

        public static NSData FromStream(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return new NSData(memory.ToArray());
            }
        }

        public static NSData FromString(string value)
        {
            return new NSData(Encoding.UTF8.GetBytes(value));
        }

        public byte[] ToArray()
        {
            return (byte[])_bytes.Clone();
        }

        // The bytes read as UTF-8 text.
        public override string ToString()
        {
            return Encoding.UTF8.GetString(_bytes);
        }
    }

    public class NSDictionary : NSObject
    {
        private readonly Dictionary<NSObject, NSObject> _items = new Dictionary<NSObject, NSObject>();

        public static NSDictionary FromObjectsAndKeys(NSObject[] objects, NSObject[] keys)
        {
            var dictionary = new NSDictionary();
            for (var i = 0; i < keys.Length; i++)
            {
                dictionary._items[keys[i]] = objects[i];
            }
            return dictionary;
        }

        public NSObject this[string key] => this[(NSObject)new NSString(key)];

        public NSObject this[NSObject key] => _items.TryGetValue(key, out var value) ? value : null;

        public bool ContainsKey(NSObject key)
        {
            return _items.ContainsKey(key);
        }
    }

    public class NSUrl : NSObject
    {
        public NSUrl(string urlString)
        {
            AbsoluteString = urlString;
        }

        public static NSUrl FromFilename(string path)
        {
            return new NSUrl(new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri);
        }

        public string AbsoluteString { get; }

        public string Path => new Uri(AbsoluteString).LocalPath;
    }

    public class NSIndexPath : NSObject
    {
        public nint Item { get; set; }
    }
}
