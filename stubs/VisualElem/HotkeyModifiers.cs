// Part of the stand-in for the platform: the enum HotkeyModifiers of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>The modifier keys of a hotkey, as flags (the generated code matches the low three bits;
    /// the property view lists them in the order Shift, Alt, Ctrl).</summary>
    [System.Flags]
    public enum HotkeyModifiers
    {
        None = 0,
        Shift = 1,
        Alt = 2,
        Ctrl = 4
    }
}
