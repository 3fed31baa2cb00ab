// Part of the stand-in for the platform: the visual property of a visualization's object (property {477D844B-...};
// part 073 keeps it) with what the visualization is used as, as far as the visualization elements (064) read it.
namespace PELTELOR.ElreVia.VisualObject
{
    public interface IVisualProperty
    {
        VisualUsageType UsageType { get; }
    }

    /// <summary>What a visualization is used as: a plain one, a dialog, a numpad or keypad dialog.</summary>
    public enum VisualUsageType
    {
        None,
        Visu,
        Dialog,
        NumpadKeypad,
        // Further usages part 073 names: a popup, a frame-referenced one, a mouse monitor, a factory dialog;
        // its other spellings are aliases.
        Popup,
        FrameReferenced,
        MouseMonitor,
        FactoryDialog,
        Undefined = None,
        Default = Visu,
        Screen = Visu,
        Visualization = Visu,
        NumKeyPad = NumpadKeypad,
        // Part 073's code generation spellings; an icon dialog and an input's usage of its own.
        dialog = Dialog, Normal = Visu, Unknown = None, none = None, icondialog = 200, VAR_INPUT = 201
    }
}
