// A plain stand-in for Apple's API: System.nfloat of Xamarin.Mac, the native floating point number of
// CoreGraphics and AppKit (64 bits here). Only the conversions and operators that 003_macos uses.
namespace System
{
#pragma warning disable CS8981 // the name is Apple's
    public readonly struct nfloat
    {
        private readonly double _value;

        private nfloat(double value)
        {
            _value = value;
        }

        public static implicit operator nfloat(int value)
        {
            return new nfloat(value);
        }

        public static implicit operator nfloat(float value)
        {
            return new nfloat(value);
        }

        public static implicit operator nfloat(double value)
        {
            return new nfloat(value);
        }

        public static explicit operator int(nfloat value)
        {
            return (int)value._value;
        }

        public static nfloat operator +(nfloat left, nfloat right)
        {
            return new nfloat(left._value + right._value);
        }

        public static nfloat operator -(nfloat left, nfloat right)
        {
            return new nfloat(left._value - right._value);
        }

        public static nfloat operator *(nfloat left, nfloat right)
        {
            return new nfloat(left._value * right._value);
        }

        public static nfloat operator /(nfloat left, nfloat right)
        {
            return new nfloat(left._value / right._value);
        }

        public static bool operator <(nfloat left, nfloat right)
        {
            return left._value < right._value;
        }

        public static bool operator >(nfloat left, nfloat right)
        {
            return left._value > right._value;
        }
    }
#pragma warning restore CS8981
}
