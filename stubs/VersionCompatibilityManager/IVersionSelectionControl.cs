// Part of the stand-in for the platform: a page of the version compatibility dialog (part 054), offered
// by the library (083), visual element (122) and style (121) parts through their providers.
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VersionCompatibilityManager
{
    public interface IVersionSelectionControl
    {
        bool NewVersionAvailable(bool bAutomaticCheck);
        void Initialize();
        void Save();
        void Cancel();
        Dictionary<string, string> SetAllItemsToNewestVersion();
    }

    public interface IVersionSelectionControlProvider
    {
        UserControl GetControl();
        string ProviderName { get; }
    }
}
