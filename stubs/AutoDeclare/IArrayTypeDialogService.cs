// Part of the stand-in for the platform: the array type dialog (part 148 AutoDeclare implements it).
using System.Windows.Forms;

namespace PELTELOR.ElreVia.AutoDeclare
{
    public interface IArrayTypeDialogService
    {
        /// <summary>Shows the dialog with the type; the array type built, null where the user cancelled.</summary>
        string Invoke(IWin32Window owner, string stType);
    }
}
