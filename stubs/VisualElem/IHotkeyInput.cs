// Part of the stand-in for the platform: the hotkey configuration entries of the visualization (IHotkeyInput,
// IHotkeyAction, IExecuteMouseAction, IHotkeysNameChecker; part 073 implements them, 064 reads them; no part
// defines them), as far as 064 uses them.
namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>What a hotkey does when it is pressed.</summary>
    public interface IHotkeyAction
    {
    }

    /// <summary>A hotkey that acts like a mouse click on an element.</summary>
    public interface IExecuteMouseAction : IHotkeyAction
    {
    }

    /// <summary>One configured hotkey: the key, the element it belongs to and its action.</summary>
    public interface IHotkeyInput
    {
        IHotkey Hotkey { get; }
        int ElementId { get; }
        IHotkeyAction InputAction { get; }
        /// <summary>The hotkey's id in its configuration (part 073's HotkeyInput).</summary>
        long Id { get; }
    }

    public interface IHotkeysNameChecker
    {
        bool Check(string stCanonicalName, bool bThrowException);
    }
}
