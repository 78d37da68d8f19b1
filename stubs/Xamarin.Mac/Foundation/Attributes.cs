// A plain stand-in for Apple's API: the Foundation attributes of Xamarin.Mac that name a class, member,
// outlet, action or field for the Objective-C runtime. Here they only carry their names.
using System;

namespace Foundation
{
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, bool isWrapper)
        {
            Name = name;
            IsWrapper = isWrapper;
        }

        public string Name { get; }

        public bool IsWrapper { get; }
    }

    public class ExportAttribute : Attribute
    {
        public ExportAttribute()
        {
        }

        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; }
    }

    public class OutletAttribute : ExportAttribute
    {
        public OutletAttribute()
        {
        }
    }

    public class ActionAttribute : ExportAttribute
    {
        public ActionAttribute(string selector) : base(selector)
        {
        }
    }

    public class FieldAttribute : Attribute
    {
        public FieldAttribute(string symbolName, string libraryName)
        {
            SymbolName = symbolName;
            LibraryName = libraryName;
        }

        public string SymbolName { get; }

        public string LibraryName { get; }
    }

    public class PreserveAttribute : Attribute
    {
        public PreserveAttribute()
        {
        }

        public bool Conditional { get; set; }
    }
}
