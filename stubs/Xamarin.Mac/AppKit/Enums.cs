// A plain stand-in for Apple's API: the AppKit enumerations that 003_macos names (only the members it uses).
using System;

namespace AppKit
{
    public enum NSAlertStyle
    {
        Informational,
    }

    public enum NSBezelStyle
    {
    }

    public enum NSButtonType
    {
        MomentaryPushIn,
        Switch,
    }

    public enum NSCellStateValue
    {
        Off = 0,
        On = 1,
    }

    public enum NSImageName
    {
        Multiple,
        StatusUnavailable,
    }

    public enum NSImageScale
    {
        ProportionallyDown,
        None,
        ProportionallyUpOrDown,
    }

    public enum NSLayoutAttribute
    {
        NoAttribute,
        Left,
        Right,
        Top,
        Bottom,
        Leading,
        Trailing,
        Width,
        Height,
        CenterX,
        CenterY,
    }

    public enum NSLayoutConstraintOrientation
    {
        Horizontal,
        Vertical,
    }

    public enum NSLayoutRelation
    {
        Equal,
    }

    public enum NSLineBreakMode
    {
        ByWordWrapping,
    }

    public enum NSProgressIndicatorStyle
    {
        Spinning,
    }

    [Flags]
    public enum NSRemoteNotificationType
    {
        Badge = 1,
        Sound = 2,
        Alert = 4,
    }

    public enum NSTextAlignment
    {
        Left,
        Center,
    }

    public enum NSTextFieldBezelStyle
    {
        Rounded,
    }

    [Flags]
    public enum NSViewResizingMask
    {
        WidthSizable = 2,
        HeightSizable = 16,
    }
}
