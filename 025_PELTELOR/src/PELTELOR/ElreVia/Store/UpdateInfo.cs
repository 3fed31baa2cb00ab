/*
 * Holds what ReadUpdateInfo parses from package.xml: the free flag, the first update URL, update
 * availability and license kind, which defaults to SL.
 */
namespace PELTELOR.ElreVia.Store
{
    internal class UpdateInfo
    {
        public enum LicenseType
        {
            SL,
            RL
        }

        public bool IsFree { get; set; }

        public string UpdateUrl { get; set; }

        public PELTELOR.ElreVia.PackageManagement.UpdateType UpdateType { get; set; }

        public LicenseType License { get; set; }
    }
}
