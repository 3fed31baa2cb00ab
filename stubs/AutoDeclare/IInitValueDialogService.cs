// Part of the stand-in for the platform: the init value dialog (part 148 AutoDeclare implements it).
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AutoDeclare
{
    public interface IInitValueDialogService
    {
        /// <summary>Shows the dialog for the variable; the init value built, null where the user cancelled.</summary>
        string Invoke(IWin32Window owner, string stVariable, string stType, string stInitValue, IMetaObjectStub invokedBy);
    }
}
