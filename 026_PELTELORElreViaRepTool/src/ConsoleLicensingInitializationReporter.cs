/*
 * Answers plug-in licensing queries on the console through the CodeMeter dongle library.
 * CheckLicense grants a license only when a plug-in's protection data names CodeMeter and a dongle
 * lookup by firm and product code succeeds. ReportMissingLicenses, when enabled at construction,
 * prints a table of CodeMeter-protected plug-ins and then ends the process.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Licensing;
using PELTELOR.ElreVia.CodeMeter;

namespace PELTELOR.ElreVia.RepTool
{
    internal sealed class ConsoleLicensingInitializationReporter : ILicensingInitializationReporter
    {
        /// <summary>
        /// Set once by the constructor; when false, ReportMissingLicenses prints nothing and
        /// returns false.
        /// </summary>
        private bool _bReportMissingPlugins;

        internal ConsoleLicensingInitializationReporter(bool bReportMissingPlugins)
        {
            _bReportMissingPlugins = bReportMissingPlugins;
        }

        #region ILicensingInitializationReporter Members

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

            // Expected layout: entry 0 names the scheme and entries 1 and 2 hold firm and product
            // code as decimal text, e.g. {"CodeMeter", "100", "200"}.
            if (plugInInfo.LicenseProtectionData.Length > 0)
            {
                if (plugInInfo.LicenseProtectionData[0] == "CodeMeter")
                {
                    // Any failure here, such as fewer than three entries, non-numeric codes or an
                    // exception from the dongle lookup, is swallowed and yields false.
                    try
                    {
                        uint uiFirmCode = uint.Parse(plugInInfo.LicenseProtectionData[1]);
                        uint uiProductCode = uint.Parse(plugInInfo.LicenseProtectionData[2]);

                        // Reaching the return means the lookup did not throw; the dongle is
                        // disposed when the using block exits.
                        using (CodeMeterDongle craDongle = CodeMeterDongle.FindByProductCode(uiFirmCode, uiProductCode, false))
                        {
                            return true;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return false;
        }

        public bool ReportMissingLicenses(IEnumerable<PlugInInformation> plugInInfos)
        {
            if (plugInInfos != null)
            {
                if (_bReportMissingPlugins)
                {
                    bool bFoundAny = false;

                    foreach (PlugInInformation plugInInfo in plugInInfos)
                    {
                        if (plugInInfo.LicenseProtectionData.Length > 0)
                        {
                            if (plugInInfo.LicenseProtectionData[0] == "CodeMeter")
                            {
                                // The header is printed once, just before the first CodeMeter
                                // plug-in, so it is not printed if no plug-in qualifies.
                                if (!bFoundAny)
                                {
                                    Console.WriteLine("Some of your plug-ins require a license. However, no dongle with the suitable licenses could be found on your computer");
                                    Console.WriteLine();
                                    Console.WriteLine("Name / Company / Description / FirmCode / ProductCode");
                                    Console.WriteLine("-------------------------------------------------------------------------------------------------------------------------------------------------");

                                    bFoundAny = true;
                                }

                                // A plug-in with missing or unparsable codes is left out of the
                                // table; codes "100" and "200" print as "... / 100 / 200".
                                try
                                {
                                    uint uiFirmCode = uint.Parse(plugInInfo.LicenseProtectionData[1]);
                                    uint uiProductCode = uint.Parse(plugInInfo.LicenseProtectionData[2]);

                                    Console.WriteLine(string.Format("{0} / {1} / {2} / {3} / {4}", plugInInfo.Title, plugInInfo.Company, plugInInfo.Description, uiFirmCode, uiProductCode));
                                }
                                catch
                                { 
                                }
                            }
                        }
                    }

                    // Exits with code 1 whether or not a row was printed, so the final return is
                    // reached only when reporting is off or the list is null.
                    Environment.Exit(1);
                }
            }

            return false;
        }

        #endregion
    }
}
