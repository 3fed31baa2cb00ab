using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>
    /// Each GE_ or LT_ property compares the version of the current generation target against a
    /// fixed threshold. The target is read afresh on every access and never cached.
    /// </summary>
    public static class CompilerVersions
    {
        #region fixed version values to be compared against

        // compile switches later replace all these version values
        // by fixed local values to avoid several compiler versions
        // inside compiler plug-in directory
        private static readonly Version V31_3_2 = new Version(3, 1, 3, 2);
        // library used by 3.2 Lib (V3D manager reta)
        private static readonly Version V32 = new Version(3, 2, 0, 0);
        // API change with library at 3.2.0.2
        // additional VisuCheckSum method, used by 3.2 libs
        private static readonly Version V32_0_2 = new Version(3, 2, 0, 2);

        // New visualization handling did not work with ARM vis at ElreVia
        public static readonly Version V32_0_4 = new Version(3, 2, 0, 4);

        // Aggregate visualization with new library: 3.2.1.0
        private static readonly Version V32_1_1 = new Version(3, 2, 1, 1);

        // at 3.2.1.20 there were additional methods GetTranslator, GetNamespace, GetVisuFlags
        // this are now the 5.0 Visualization hooks
        private static readonly Version V32_1_20 = new Version(3, 2, 1, 20);

        // at 3.2.2.0 SetVisuFlags was replaced by SetVisuFlagsInternal
        // SetVisuFlagsInternal knows about multiple trigger and is called successively for each trigger
        private static readonly Version V32_2 = new Version(3, 2, 2, 0);

        // first module to be included in official internal library
        // there, this version is 3.2.4.0
        private static readonly Version V32_2_10 = new Version(3, 2, 2, 10);


        // V33_Library_Revision_3_3_0_0 = 25196, // starts Libraryrevision from 3.3 upwards
        // second part of version is layout revision, so these identifiers track revision of library
        // but only those for developing phase
        // big gap to _V2 stuff
        public static readonly Version V33 = new Version(3, 3, 0, 0);

        /// <summary>
        /// V33_Compiler_Revision_3_3_0_10 = 25288 ,	// Minimal Changes: Externals, minimal/methods
        /// </summary>
        private static readonly Version V33_0_10 = new Version(3, 3, 0, 10);

        /// <summary>
        /// V33_Compiler_Revision_3_3_0_20 = 25320,  // Mininmal: Code compatible
        /// </summary>
        public static readonly Version V33_0_20 = new Version(3, 3, 0, 20);

        /// <summary>
        /// Public thresholds may be compared against directly by other code; private ones are
        /// reachable only through the properties below.
        /// </summary>
        public static readonly Version V33_1_0 = new Version(3, 3, 1, 0);
        public static readonly Version V33_1_10 = new Version(3, 3, 1, 10);
        public static readonly Version V33_1_20 = new Version(3, 3, 1, 20);
        private static readonly Version V33_1_40 = new Version(3, 3, 1, 40);    // CallElement, StateChart

        public static readonly Version V33_2_0 = new Version(3, 3, 2, 0);

        public static readonly Version V34 = new Version(3, 4, 0, 0);
        public static readonly Version V341 = new Version(3, 4, 1, 0);
        public static readonly Version V34_2 = new Version(3, 4, 2, 0);
        public static readonly Version V34_3 = new Version(3, 4, 3, 0);
        public static readonly Version V34_4 = new Version(3, 4, 4, 0);
        public static readonly Version V34_5 = new Version(3, 4, 5, 0);

        private static readonly Version V35 = new Version(3, 5, 0, 0);
        public static readonly Version V35_1 = new Version(3, 5, 1, 0);
        public static readonly Version V35_1_20 = new Version(3, 5, 1, 20);
        public static readonly Version V35_2 = new Version(3, 5, 2, 0);
        public static readonly Version V35_3 = new Version(3, 5, 3, 0);
        public static readonly Version V35_3_40 = new Version(3, 5, 3, 40);
        public static readonly Version V35_3_60 = new Version(3, 5, 3, 60);
        public static readonly Version V35_4 = new Version(3, 5, 4, 0);
        #endregion

        #region comparison against current target version

        public static bool GE_V31_3_2 { get { return CurVer >= V31_3_2; } }
        public static bool GE_V32 { get { return CurVer >= V32; } }
        public static bool LT_V32 { get { return !GE_V32; } }
        public static bool GE_V32_0_2 { get { return CurVer >= V32_0_2; } }

        public static bool GE_V32_0_4 { get { return CurVer >= V32_0_4; } }
        public static bool LT_V32_0_4 { get { return !GE_V32_0_4; } }

        public static bool GE_V32_1_1 { get { return CurVer >= V32_1_1; } }
        public static bool LT_V32_1_1 { get { return !GE_V32_1_1; } }

        public static bool GE_V32_1_20 { get { return CurVer >= V32_1_20; } }
        public static bool LT_V32_1_20 { get { return !GE_V32_1_20; } }

        public static bool GE_V32_2 { get { return CurVer >= V32_2; } }

        public static bool GE_V32_2_10 { get { return CurVer >= V32_2_10; } }
        public static bool LT_V32_2_10 { get { return !GE_V32_2_10; } }


        public static bool LT_V33 { get { return !GE_V33; } }
        public static bool GE_V33 { get { return CurVer >= V33; } }
        public static bool GE_V33_0_10 { get { return CurVer >= V33_0_10; } }
        public static bool LT_V33_0_10 { get { return !GE_V33_0_10; } }
        public static bool GE_V33_0_20 { get { return CurVer >= V33_0_20; } }
        public static bool GE_V33_1_0 { get { return CurVer >= V33_1_0; } }
        public static bool LT_V33_1_0 { get { return !GE_V33_1_0; } }

        public static bool GE_V33_1_10 { get { return CurVer >= V33_1_10; } }
        public static bool GE_V33_1_20 { get { return CurVer >= V33_1_20; } }

        public static bool V33_1_40_ACTIVE { get { Version ver = CurVer; 
                                                    return ver >= V33_1_40 && ver < V33_2_0 
                                                    || ver >= V34; } }

        /// <summary>
        /// Some LT_ properties negate their GE_ partner and others compare directly; for the same
        /// threshold both give the same result.
        /// </summary>
        public static bool LT_V33_2_0 { get { return CurVer < V33_2_0; } }
        public static bool GE_V33_2_0 { get { return CurVer >= V33_2_0; } }

        public static bool GE_V34 { get { return CurVer >= V34; } }
        public static bool LT_V34 { get { return CurVer < V34; } }

        public static bool GE_V341 { get { return CurVer >= V341; } }

        public static bool GE_V34_3 { get { return CurVer >= V34_3; } }

        public static bool GE_V34_4 { get { return CurVer >= V34_4; } }

        public static bool LT_V34_3 { get { return CurVer < V34_3; } }

        public static bool GE_V34_2 { get { return CurVer >= V34_2; } }
        public static bool LT_V34_2 { get { return !GE_V34_2; } }

        /// <summary>
        /// LT_V34_5 and GE_V34_5 are exact complements, as are the other LT/GE pairs on one
        /// threshold.
        /// </summary>
        public static bool LT_V34_5 { get { return CurVer < V34_5; } }
        public static bool GE_V34_5 { get { return CurVer >= V34_5; } }

        public static bool GE_V35 { get { return CurVer >= V35; } }
        public static bool LT_V35 { get { return CurVer < V35; } }

        public static bool GE_V35_1 { get { return CurVer >= V35_1; } }
        /// <summary>
        /// Historic VisuElement classes create SPA array static in constructor
        /// </summary>
        public static bool LT_V35_1_20 { get { return CurVer < V35_1_20; } }

        public static bool LT_V35_4 { get { return CurVer < V35_4; } }

        public static bool LT_V35_1
        {
            get { return CurVer < V35_1; }
        }
        public static bool GE_V35_2 { get { return CurVer >= V35_2; } }
        public static bool GE_V35_3 { get { return CurVer >= V35_3; } }

        public static bool GE_V35_3_40 { get { return CurVer >= V35_3_40; } }
        public static bool GE_V35_3_60 { get { return CurVer >= V35_3_60; } }

        public static bool GE_V35_4 { get { return CurVer >= V35_4; } }


        #endregion

        #region versions tracking current target

        /// <summary>
        /// Every comparison above goes through this property, so changing the version manager's
        /// answer changes all of them at once.
        /// </summary>
        public static Version CurVer
        {
            get 
            {
                return CompilerVersionManager.CompilerVersionToUse();
            }
        }

        public static ICompilerVersionManager CompilerVersionManager
        {
            // Version lookups depend on Common supplying a manager; each property call reaches it.
            get { return Common.CompilerVersionManager; }
        }

        #endregion
    }
}
