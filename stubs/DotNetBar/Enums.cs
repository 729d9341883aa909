// A stand-in for DevComponents.DotNetBar written for this build from its callers: the
// enumerations they name, with the values they use.
using System;

namespace DevComponents.DotNetBar
{
    /// <summary>Visual style of bars and items; stored only.</summary>
    public enum eDotNetBarStyle { OfficeXP, Office2003, VS2005 }

    /// <summary>The side of the form a bar docks to.</summary>
    public enum eDockSide { None, Left, Right, Top, Bottom }

    /// <summary>Border of a styled element.</summary>
    public enum eBorderType { None, SingleLine }

    /// <summary>The sides a border is drawn on.</summary>
    [Flags]
    public enum eBorderSide { None = 0, Left = 1, Right = 2, Top = 4, Bottom = 8 }

    /// <summary>Keyboard shortcuts; stored only (the canvas and panes read their own keys).</summary>
    public enum eShortcut { Ins, Del, F1, CtrlA, CtrlC, CtrlV, CtrlX, CtrlZ }

    /// <summary>How a button shows its image and text.</summary>
    public enum eButtonStyle { Default, ImageAndText }

    /// <summary>What a bar holds: a row of items, or docked controls.</summary>
    public enum eLayoutType { Toolbar, DockContainer }

    /// <summary>The grip of a bar; a caption shows the bar's title above its content.</summary>
    public enum eGrabHandleStyle { None, Caption }

    /// <summary>Side bar look; stored only.</summary>
    public enum eSideBarAppearance { Traditional, Flat }

    /// <summary>Side bar colours; stored only.</summary>
    public enum eSideBarColorScheme { Default, SystemColors }

    /// <summary>Tab strip look; stored only.</summary>
    public enum eTabStripStyle { Flat, Office2007Document }

    /// <summary>How tabs are laid out; stored only (tabs always share one line).</summary>
    public enum eTabLayoutType { SingleLineFit }

    /// <summary>Where the tabs of a tab control sit.</summary>
    public enum eTabStripAlignment { Top, Bottom }

    /// <summary>Tab colour; stored only.</summary>
    public enum eTabItemColor { Default }
}
