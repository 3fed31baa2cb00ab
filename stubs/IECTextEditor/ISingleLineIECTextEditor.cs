// Part of the stand-in for the platform: the single-line IEC text editor (created by its TypeGuid) that
// dialogs put in place of a text box to get syntax colouring, IntelliSense and the input assistant.
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.IECTextEditor
{
    /// <summary>Supplies the IntelliSense items for an access path (e.g. "inst." lists the members of inst).</summary>
    public delegate void IntelliSenseItemsCallback(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate);

    /// <summary>Asked for each character typed; true when the caller handled it.</summary>
    public delegate bool UserInputCallback(char c);

    public interface ISingleLineIECTextEditor
    {
        Control Control { get; }
        string Text { get; set; }
        Rectangle Bounds { get; set; }
        Font Font { get; set; }
        Color ForeColor { get; set; }
        Color BackColor { get; set; }
        int SelectionStart { get; }
        int SelectionLength { get; }
        IInputAssistantCategory[] InputAssistantCategories { get; set; }
        void Select(int nStart, int nLength);
        void SelectAll();
        void SetIntelliSenseItemsCallback(IntelliSenseItemsCallback callback);
        void SetUserInputCallback(UserInputCallback callback);
    }

    /// <summary>The editor that can be made read-only.</summary>
    public interface ISingleLineIECTextEditor2 : ISingleLineIECTextEditor
    {
        bool ReadOnly { get; set; }
    }

    /// <summary>The editor whose keys Enter, Tab and Escape may be left to the dialog, with its key events.</summary>
    /// <summary>The editor that tells when its text changes.</summary>
    public interface ISingleLineIECTextEditor3 : ISingleLineIECTextEditor2
    {
        event System.EventHandler TextChanged;

        event KeyEventHandler KeyDown;
    }

    public interface ISingleLineIECTextEditor6 : ISingleLineIECTextEditor3
    {
        bool AcceptsEnter { get; set; }
        bool AcceptsTab { get; set; }
        bool AcceptsEscape { get; set; }
        event KeyEventHandler KeyDown;
    }
}
