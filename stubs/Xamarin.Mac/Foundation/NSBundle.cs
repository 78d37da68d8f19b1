// A plain stand-in for Apple's API: Foundation's NSBundle. The main bundle is the folder of the built
// program (AppContext.BaseDirectory): its Info.plist (an XML property list) and its resources lie there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Foundation
{
    public class NSBundle : NSObject
    {
        private static readonly NSBundle _mainBundle = new NSBundle(AppContext.BaseDirectory);
        private readonly string _path;
        private NSDictionary _infoDictionary;

        private NSBundle(string path)
        {
            _path = path.TrimEnd(System.IO.Path.DirectorySeparatorChar);
        }

        public static NSBundle MainBundle => _mainBundle;

        public string ResourcePath => _path;

        public NSDictionary InfoDictionary
        {
            get
            {
                if (_infoDictionary == null)
                {
                    var plistPath = System.IO.Path.Combine(_path, "Info.plist");
                    _infoDictionary = File.Exists(plistPath)
                        ? ReadDictionary(XDocument.Load(plistPath).Root.Element("dict"))
                        : new NSDictionary();
                }
                return _infoDictionary;
            }
        }

        // A <dict> of the property list: <string>, <integer>, <real> and <date> values are kept as their text,
        // <true/> and <false/> as "true" and "false", nested <dict>s as dictionaries; <array>s are left out.
        private static NSDictionary ReadDictionary(XElement dict)
        {
            var keys = new List<NSObject>();
            var values = new List<NSObject>();
            foreach (var key in dict.Elements("key"))
            {
                var value = key.ElementsAfterSelf().FirstOrDefault();
                if (value == null || value.Name == "array")
                {
                    continue;
                }
                keys.Add(new NSString(key.Value));
                if (value.Name == "dict")
                {
                    values.Add(ReadDictionary(value));
                }
                else if (value.Name == "true" || value.Name == "false")
                {
                    values.Add(new NSString(value.Name.LocalName));
                }
                else
                {
                    values.Add(new NSString(value.Value));
                }
            }
            return NSDictionary.FromObjectsAndKeys(values.ToArray(), keys.ToArray());
        }
    }
}
