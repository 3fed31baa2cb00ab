namespace PELTELOR.ElreVia.CodeMeter
{
    /// <summary>
    /// A licence that a plug-in needs and that was not found: its firm and product codes with
    /// their names, and the plug-in's title, description and company.
    /// </summary>
    public class RequiredLicenseInfo
    {
        public RequiredLicenseInfo(uint nFirmCode, uint nProductCode, string stName, string stDescription, string stCompany, string stFirm, string stProduct, bool bAllowNetwork)
        {
            FirmCode = nFirmCode;
            ProductCode = nProductCode;
            Name = stName;
            Description = stDescription;
            Company = stCompany;
            FirmName = stFirm;
            ProductName = stProduct;
            AllowNetwork = bAllowNetwork;
        }

        public uint FirmCode { get; private set; }
        public uint ProductCode { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Company { get; private set; }
        public string FirmName { get; private set; }
        public string ProductName { get; private set; }
        public bool AllowNetwork { get; private set; }

        /// <summary>
        /// One line: e.g. "Drivers (Firm): licence Firm/Product (firm code 6000105, product code 800101) missing".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1}): licence {2}/{3} (firm code {4}, product code {5}) missing",
                Name, Company, FirmName, ProductName, FirmCode, ProductCode);
        }
    }
}
