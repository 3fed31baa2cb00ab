// Part of the stand-in for the platform: an editor of options, one page of the options dialog; the option
// storage (part 015) finds all of them by this interface.
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Options
{
    public interface IOptionEditor
    {
        OptionRoot OptionRoot { get; }
        string Name { get; }
        string Description { get; }
        Icon SmallIcon { get; }
        Icon LargeIcon { get; }
        Control CreateControl();

        /// <summary>Takes the values of a control made by CreateControl into the options; false with a
        /// message and the failing control if a value is wrong.</summary>
        bool Save(Control control, ref string stMessage, ref Control failedControl);
    }

    public interface IOptionEditor2 : IOptionEditor
    {
        bool IsVisible();
    }
}
