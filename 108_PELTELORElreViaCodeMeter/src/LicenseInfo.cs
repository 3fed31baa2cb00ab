/*
 * Holds one licence as the licence runtime reports it. The constructor fixes the identity fields
 * and the state, while counters, times, activation contacts and quantity stay settable afterwards.
 * CodeMeterLicenseInfo adds the dongle that holds the licence. GetQuantity reads the two quantity
 * properties and returns them through out parameters together with a flag.
 */
using System;

namespace PELTELOR.ElreVia.CodeMeter
{
    /// <summary>
    /// A licence as the licence runtime reports it. Unset times are DateTime.MinValue, unset
    /// counters 0.
    /// </summary>
    public class LicenseInfo : ILicenseInfo
    {
        public LicenseInfo(string stName, string stCompany, string stDescription, uint nFirmCode, uint nProductCode, uint nFeatureMap, LicenseState state)
        {
            Name = stName;
            Company = stCompany;
            Description = stDescription;
            FirmCode = nFirmCode;
            ProductCode = nProductCode;
            FeatureMap = nFeatureMap;
            State = state;
            // Both times start at DateTime.MinValue so a caller can tell an unset time from a real
            // one; the counters need no such step because a uint field starts at 0.
            ActivationTime = DateTime.MinValue;
            ExpirationTime = DateTime.MinValue;
        }

        public string Name { get; private set; }
        public string Company { get; private set; }
        public string Description { get; private set; }
        public uint FirmCode { get; private set; }
        public uint ProductCode { get; private set; }
        public uint FeatureMap { get; private set; }
        public LicenseState State { get; private set; }
        public uint UnitCounter { get; set; }
        public uint UsagePeriod { get; set; }
        public DateTime ActivationTime { get; set; }
        public DateTime ExpirationTime { get; set; }
        public string ActivationUrl { get; set; }
        public string ActivationMail { get; set; }
        public bool IsAPLicense { get; set; }
        /// <summary>
        /// Quantity and QuantityDescription are not part of ILicenseInfo; they are the values that
        /// GetQuantity hands out.
        /// </summary>
        public uint Quantity { get; set; }
        public string QuantityDescription { get; set; }

        public bool GetQuantity(out uint nQuantity, out string stAddition)
        {
            nQuantity = Quantity;
            // A null description comes out as an empty string, so callers of GetQuantity never get
            // null in stAddition.
            stAddition = QuantityDescription ?? string.Empty;
            // A quantity of 0 counts as no quantity: Quantity 0 returns false with nQuantity 0,
            // while Quantity 5 returns true with nQuantity 5.
            return Quantity > 0;
        }

        public override string ToString()
        {
            // For example "Drivers (Firm, firm code 6000105, product code 800101): Active"; the
            // state is written by its enum name.
            return string.Format("{0} ({1}, firm code {2}, product code {3}): {4}", Name, Company, FirmCode, ProductCode, State);
        }
    }

    /// <summary>
    /// A licence read from a CodeMeter dongle.
    /// </summary>
    public class CodeMeterLicenseInfo : LicenseInfo
    {
        public CodeMeterLicenseInfo(string stName, string stCompany, string stDescription, uint nFirmCode, uint nProductCode, uint nFeatureMap, LicenseState state, CodeMeterDongleInfo dongle)
            : base(stName, stCompany, stDescription, nFirmCode, nProductCode, nFeatureMap, state)
        {
            Dongle = dongle;
        }

        /// <summary>
        /// The dongle that holds the licence.
        /// </summary>
        public CodeMeterDongleInfo Dongle { get; private set; }
    }
}
