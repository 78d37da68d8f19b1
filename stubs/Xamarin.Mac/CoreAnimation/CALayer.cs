// A plain stand-in for Apple's API: CoreAnimation's CALayer, which keeps what it is given.
using System;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
    public class CALayer : NSObject
    {
        public CGColor BackgroundColor { get; set; }

        public nfloat CornerRadius { get; set; }

        public bool MasksToBounds { get; set; }
    }
}
