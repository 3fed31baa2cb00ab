/*
 * Maps outdated library display names to their replacement names, using a built-in table that is
 * merged once with entries from the OEM customization. The single instance is created by a static
 * initializer, and its private constructor fills the shared static dictionary.
 * LookForHardCodedLibrary first runs the merge if it is still pending. It then rewrites an
 * exact-version name into the wildcard form "Title, * (Company)" that the keys use, and looks it
 * up. On a hit, it parses the replacement into title and company; any exception in the lookup is
 * swallowed and reported as no replacement.
 */
using System;

using System.Diagnostics;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.LibManEditor
{
    /// <summary>
    /// A singleton class holding the list of libs to update hard-coded.
    /// This list will be extended by OEM's customization, if any
    /// </summary>
    class HardCodedUpdateProvider
    {
        /// <summary>
        /// Runs once, from the _singleton initializer. Static initializers run in text order, so
        /// _dictHardCodedLibs must stay declared before _singleton, or this constructor would find
        /// a null dictionary. Keys use the wildcard version so any version of an old library
        /// matches, and several old names map to the same replacement.
        /// </summary>
        private HardCodedUpdateProvider()
        {
            _dictHardCodedLibs.Add("AlarmManager Interfaces, * (Intern)", "Alarm Manager Interfaces, * (Intern)");
            _dictHardCodedLibs.Add("CmpErrors, * (System)", "CmpErrors Interfaces, * (System)");
            _dictHardCodedLibs.Add("Dataserver Interfaces 4, * (System)", "Data Server Interfaces, * (System)");
            _dictHardCodedLibs.Add("IBase, * (System)", "Base Interfaces, * (System)");
            _dictHardCodedLibs.Add("ICollections, * (System)", "Collections Interfaces, * (System)");
            _dictHardCodedLibs.Add("IIecVarAccess8, * (System)", "IecVarAccess Interfaces, * (System)");
            _dictHardCodedLibs.Add("IIoDrv, * (System)", "IoDriver Interfaces, * (System)");
            _dictHardCodedLibs.Add("IIoDrvBusControl, * (System)", "IoDriver Bus Control Interfaces, * (System)");
            _dictHardCodedLibs.Add("IIoDrvCIPServices, * (System)", "IoDriver CIPService Interfaces, * (System)");
            _dictHardCodedLibs.Add("IIoDrvDPV1C1, * (System)", "IoDriver DPV1C1 Interfaces, * (System)");
            _dictHardCodedLibs.Add("IIoDrvDPV1C2, * (System)", "IoDriver DPV1C2 Interfaces, * (System)");
            _dictHardCodedLibs.Add("IIoDrvEIPAcyclicServices, * (System)", "IoDriver EIPAcyclicService Interfaces, * (System)");
            _dictHardCodedLibs.Add("IIoDrvHilscher, * (System)", "IoDriver Hilscher Interfaces, * (System)");
            _dictHardCodedLibs.Add("IIoDrvParameter, * (System)", "IoDriver Parameter Interfaces, * (System)");
            _dictHardCodedLibs.Add("IIoDrvPNAcyclicServices, * (System)", "IoDriver PNAcyclicService Interfaces, * (System)");
            _dictHardCodedLibs.Add("IIoDrvProfibus, * (System)", "IoDriver Profibus Interfaces, * (System)");
            _dictHardCodedLibs.Add("IIoDrvProfiNet, * (System)", "IoDriver ProfiNet Interfaces, * (System)");
            _dictHardCodedLibs.Add("IIoDrvProfiNetDevice, * (PELTELOR - Smart Software Solutions GmbH)", "IoDriver ProfiNet Device Interfaces, * (PELTELOR - Smart Software Solutions GmbH)");
            _dictHardCodedLibs.Add("Monitoringdata Interfaces 3, * (System)", "Monitoring Data Interfaces, * (System)");
            _dictHardCodedLibs.Add("ISysTypes2, * (System)", "SysTypes Interfaces, * (System)");
            _dictHardCodedLibs.Add("SysTypes, * (System)", "SysTypes Interfaces, * (System)");
            // This key is not in "Title, * (Company)" form. It can only match a name that is
            // passed through unchanged, that is, one that does not parse to an exact version.
            _dictHardCodedLibs.Add("#SysTypes", "SysTypes Interfaces, * (System)");
            _dictHardCodedLibs.Add("TraceMgr Interfaces, * (System)", "Trace Mgr Interfaces, * (System)");
            _dictHardCodedLibs.Add("VisuInterfaces, * (System)", "Visu Interfaces, * (System)");
        }
        #region interface
        /// <summary> return the singleton instance </summary>
        internal static HardCodedUpdateProvider Singleton
        {
            // Returns the instance built by the static initializer; all lookup state is static and
            // shared by every caller.
            get { return _singleton; }
        }

        /// <summary>
        /// Checks if a provided library requires special operation
        /// </summary>
        /// <param name="stCurrentLibrary">library to check</param>
        /// <param name="stHardCodedReplacementTitle">Title of a hard-coded replacement if any</param>
        /// <returns>the display name of the hard-coded replacement library, empty if none</returns>
        internal string LookForHardCodedLibrary(string stCurrentLibrary, out string stHardCodedReplacementTitle, out string stCompany)
        {
            // Both outputs are cleared first so they are assigned on every path, including the
            // empty return after a caught exception.
            stHardCodedReplacementTitle = String.Empty;
            stCompany = String.Empty;
            try
            {
                // The flag is cleared before the customization is read, so the merge runs at most
                // once and a failure while reading is not retried. If the engine is not IEngine3,
                // the flag stays set and the check repeats on the next call.
                if (_bNeedToLookForHardcodedOemLibs && SystemInstances.Engine is PELTELOR.ElreVia.Core.IEngine3)
                {
                    _bNeedToLookForHardcodedOemLibs = false;
                    if (((PELTELOR.ElreVia.Core.IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("ProjectEnvironment", "HardCodedLibs"))
                    {
                        System.Collections.Generic.IDictionary<string, string> lib = ((PELTELOR.ElreVia.Core.IEngine3)SystemInstances.Engine).OEMCustomization.GetValue("ProjectEnvironment", "HardCodedLibs") as System.Collections.Generic.IDictionary<string, string>;
                        if (lib != null)
                        {
                            foreach (System.Collections.Generic.KeyValuePair<string, string> keyValue in lib)
                            {
                                // Entries with a null or empty replacement are skipped, and an OEM
                                // key already present never overwrites the built-in entry, so the
                                // table only grows.
                                if (keyValue.Value != null && keyValue.Value != String.Empty && !_dictHardCodedLibs.ContainsKey(keyValue.Key))
                                {
                                    _dictHardCodedLibs[keyValue.Key] = keyValue.Value;
                                }
                            }
                        }
                    }
                }

                string stNewLibraryDisplayName = String.Empty;
                string stTitle = String.Empty;
                AbstractVersion version = null;

                // A name that parses to title IBase, company System and an exact version becomes
                // "IBase, * (System)", which finds "Base Interfaces, * (System)". Names that fail
                // to parse or carry a non-exact version are looked up as given.
                if (Common.ParseDisplayName(stCurrentLibrary, out stTitle, out version, out stCompany))
                    if (version is ExactVersion)
                        stCurrentLibrary = stTitle + ", * (" + stCompany + ")";

                if (_dictHardCodedLibs.TryGetValue(stCurrentLibrary, out stNewLibraryDisplayName))
                {
                    // The parse result is ignored, and stCompany is overwritten with the
                    // replacement's company. On a miss, stCompany keeps the company from the first
                    // parse.
                    Common.ParseDisplayName(stNewLibraryDisplayName, out stHardCodedReplacementTitle, out version, out stCompany);
                    return stNewLibraryDisplayName;
                }
            }
            catch
            {
            }
            return String.Empty;
        }
        #endregion
        #region attributes
        // The list of pairs (Current Library - replaced by Library)
        /// <summary> the list of pairs (Current Library - replaced by Library) </summary>
        internal static LDictionary<string, string> _dictHardCodedLibs = new LDictionary<string, string>();

        /// <summary> the singleton instance </summary>
        internal static HardCodedUpdateProvider _singleton = new HardCodedUpdateProvider();
        /// <summary>
        /// Shared by all calls, and set to false by the first call that sees an IEngine3 engine.
        /// </summary>
        internal static bool _bNeedToLookForHardcodedOemLibs = true;
        #endregion
    }
}
