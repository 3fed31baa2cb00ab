/*
 * Checks CodeMeter licenses for plug-ins and reports the missing ones while the plug-in cache is
 * built; this class reports through a dialog and its subclass through the console. Both public
 * methods read LicenseProtectionData as a string array. Element 0 must be "CodeMeter", elements 1
 * and 2 are the numeric firm and product codes, elements 3 and 4 are firm and product texts for
 * the report, and later elements may hold the flag AllowNetwork. ReportMissingLicenses collects
 * entries and hands them to the virtual ReportMissingLicences, which subclasses override to change
 * how they are shown.
 */
using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.Controls.MessageBoxes;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Licensing;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Main
{
    class LicensingInitializationReporter : ILicensingInitializationReporter
    {
        #region ILicensingInitializationReporter Members

        /// <summary>
        /// Returns true only when the data starts with "CodeMeter" and FindByProductCode returns
        /// without throwing; the dongle it finds is disposed at once. A parse error, a short array
        /// or an exception from the search yields false. For example, "CodeMeter", "10", "20", "F",
        /// "P", "AllowNetwork" searches firm 10 and product 20 with network access allowed.
        /// </summary>
        public bool CheckLicense(PlugInInformation plugInInfo)
        {
            if (plugInInfo == null)
            {
                throw new ArgumentNullException("plugInInfo");
            }

            if (plugInInfo.LicenseProtectionData == null)
            {
                throw new ArgumentNullException("plugInInfo.LicenseProtectionData");
            }

            if (plugInInfo.LicenseProtectionData.Length > 0 && plugInInfo.LicenseProtectionData[0] == "CodeMeter")
            {
                // This is supposed to look like this:
                // provider="PELTELOR.ElreVia.Drivers.DotNetDriver" id="d793e12a-015d-4789-9bec-089ea2b1c66e">
                //     <license>
                //         <id>CodeMeter</id>
                //         <firmCode>6000105</firmCode>
                //         <productCode>800101</productCode>
                //         <firmItemReference>305050</firmItemReference>
                //         <productItemReference>1</productItemReference>
                try
                {
                    uint nFirm = uint.Parse(plugInInfo.LicenseProtectionData[1]);
                    uint nProduct = uint.Parse(plugInInfo.LicenseProtectionData[2]);
                    bool bAllowNetwork = false;
                    // Flags start at index 5, so the firm and product texts at indexes 3 and 4 are
                    // never read as flags.
                    for (int i = 5; i < plugInInfo.LicenseProtectionData.Length; i++)
                    {
                        if (plugInInfo.LicenseProtectionData[i].Equals("AllowNetwork"))
                        {
                            bAllowNetwork = true;
                        }
                    }
                    using (CodeMeterDongle test = CodeMeterDongle.FindByProductCode(nFirm, nProduct, bAllowNetwork))
                    {
                        return (true);
                    }
                }
                catch { }
            }
            return (false);
        }

        public bool ReportMissingLicenses(IEnumerable<PlugInInformation> plugInInfos)
        {
            List<RequiredLicenseInfo> missingLicenses = new List<RequiredLicenseInfo>();

            if (plugInInfos != null)
            {
                foreach (PlugInInformation plugInInfo in plugInInfos)
                {
                    // Entries that are not CodeMeter-protected, or that cannot be parsed into the
                    // two codes and two texts, are skipped silently, so the list may end up empty.
                    if (plugInInfo.LicenseProtectionData.Length > 0 && plugInInfo.LicenseProtectionData[0] == "CodeMeter")
                    {
                        try
                        {
                            uint nFirm = uint.Parse(plugInInfo.LicenseProtectionData[1]);
                            uint nProduct = uint.Parse(plugInInfo.LicenseProtectionData[2]);
                            string stFirm = plugInInfo.LicenseProtectionData[3];
                            string stProduct = plugInInfo.LicenseProtectionData[4];

                            RequiredLicenseInfo info = new RequiredLicenseInfo(
                                nFirm,
                                nProduct,
                                plugInInfo.Title,
                                plugInInfo.Description,
                                plugInInfo.Company,
                                stFirm,
                                stProduct,
                                false);
                            missingLicenses.Add(info);
                        }
                        catch { }
                    }
                }
            }
            return (ReportMissingLicences(missingLicenses));
        }

        /// <summary>
        /// Shows the dialog modally and maps its outcome. Disabling the requiring plug-ins returns
        /// true, loading them anyway returns false, and any other result ends the process with exit
        /// code 1.
        /// </summary>
        protected virtual bool ReportMissingLicences(List<RequiredLicenseInfo> missingLicenses)
        {
            MissingLicenseDialog dlg = new MissingLicenseDialog();
            dlg.ShowInTaskbar = true;
            dlg.ShowIcon = true;
            dlg.Initialize(missingLicenses);
            dlg.ShowDialog();
            switch (dlg.Result)
            {
                case MissingLicenseDialogResult.DisableRequiringPlugIns:
                    return (true);
                case MissingLicenseDialogResult.LoadRequiringPlugInsAnyway:
                    return (false);
                default:
                    Environment.Exit(1);
                    return (false);
            }
        }
        #endregion
    }
}
