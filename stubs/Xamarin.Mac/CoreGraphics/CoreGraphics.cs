// A plain stand-in for Apple's API: CoreGraphics' geometry (CGPoint, CGSize, CGRect) and CGColor.
using System;

namespace CoreGraphics
{
    public struct CGPoint
    {
        public CGPoint(nfloat x, nfloat y)
        {
            X = x;
            Y = y;
        }

        public nfloat X { get; set; }

        public nfloat Y { get; set; }
    }

    public struct CGSize
    {
        public CGSize(nfloat width, nfloat height)
        {
            Width = width;
            Height = height;
        }

        public nfloat Width { get; set; }

        public nfloat Height { get; set; }
    }

    public struct CGRect
    {
        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public nfloat X { get; set; }

        public nfloat Y { get; set; }

        public nfloat Width { get; set; }

        public nfloat Height { get; set; }
    }

    // A colour for a layer; nothing is drawn with it here.
    public class CGColor
    {
    }
}
