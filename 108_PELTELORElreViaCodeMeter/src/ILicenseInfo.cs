using System;

namespace PELTELOR.ElreVia.CodeMeter
{
    /// <summary>
    /// Read-only information about one licence.
    /// </summary>
    public interface ILicenseInfo
    {
        string Name { get; }
        string Company { get; }
        string Description { get; }
        uint FirmCode { get; }
        uint ProductCode { get; }
        uint FeatureMap { get; }
        LicenseState State { get; }
        uint UnitCounter { get; }
        uint UsagePeriod { get; }
        DateTime ActivationTime { get; }
        DateTime ExpirationTime { get; }
        string ActivationUrl { get; }
        string ActivationMail { get; }
        bool IsAPLicense { get; }

        /// <summary>
        /// False when the licence has no quantity.
        /// </summary>
        bool GetQuantity(out uint nQuantity, out string stAddition);
    }
}
