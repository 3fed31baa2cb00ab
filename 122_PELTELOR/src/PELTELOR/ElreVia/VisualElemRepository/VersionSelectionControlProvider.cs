/*
 * Hands out the version selection control and its display name. Every GetControl call builds a new
 * VersionSelectionControl, so no profile state or once-only flag carries over from one control to
 * the next. ProviderName reads a resource string.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualPaintCommands;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VersionCompatibilityManager;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    [TypeGuid("{831DA52E-2A1B-4aa1-A5B6-080304B3C909}")]
    public class VersionSelectionControlProvider : IVersionSelectionControlProvider
    {
        #region IVersionSelectionControlProvider Members

        public UserControl GetControl()
        {
            // The new control has not been initialized yet, so the caller must call Initialize
            // before using Save or SetAllItemsToNewestVersion.
            return new VersionSelectionControl();
        }

        public string ProviderName
        {
            get { return Strings.VersionSelection_ProviderName; }
        }

        #endregion
    }
}
