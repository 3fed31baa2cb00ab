/*
 * Console form of the licensing reporter: it writes each missing license's ToString to standard
 * error instead of showing a dialog, then ends the process with exit code 1, so the return is
 * never reached.
 */
using PELTELOR.ElreVia.CodeMeter;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Licensing;
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Main
{
    class NoUiLicensingInitializationReporter : LicensingInitializationReporter
    {
        protected override bool ReportMissingLicences(List<RequiredLicenseInfo> missingLicenses)
        {
            foreach (RequiredLicenseInfo missingLincense in missingLicenses)
            {
                Console.Error.WriteLine(missingLincense.ToString());
            }
            Environment.Exit(1);
            return false;
        }
    }
}
