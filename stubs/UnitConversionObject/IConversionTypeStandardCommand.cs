// Part of the stand-in for the platform: a kind of unit conversion whose control takes the standard commands (delete, clipboard).
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface IConversionTypeStandardCommand
    {
        bool CanExecuteStandardCommand(Guid commandGuid, Control control);

        void ExecuteEditDelete(Control control);

        void ExecuteCopyToClipboard(Control control);

        void ExecuteCutToClipboard(Control control);

        void ExecutePasteFromClipboard(Control control);
    }
}
