/*
 * Answers, for the compiler version currently in use, whether it is at least (or, in one case,
 * below) one of a set of fixed version thresholds. Each flag property fetches the current version
 * afresh through CurVer and compares it with one of the static Version fields. System.Version
 * ordering compares major, minor, build and revision in turn. Nothing is cached, so a flag
 * reflects whatever CompilerVersionManager reports at the moment of the call.
 */
using System;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// Statische Properties zur Abfrage, ob die Version eines ElreVia-Compilers während des
    /// Betriebs mindestens gleich einer bestimmten ist.
    /// </summary>
    /// <remarks>
    /// Diese Properties greifen auf <see cref="Common.CompilerVersionManager.CompilerVersionToUse"/>
    /// zurück.
    /// </remarks>
    public static class CompilerVersions
    {
        public static bool GE_34_0_0
        {
            get
            {
                return CurVer >= V_34_0_0;
            }
        }
        public static bool GE_34_1
        {
            get
            {
                return CurVer >= V_34_1;
            }
        }
        public static bool GE_34_2
        {
            get
            {
                return CurVer >= V_34_2;
            }
        }
        public static bool GE_35_1
        {
            get
            {
                return CurVer >= V_35_1;
            }
        }
        public static bool GE_33
        {
            get
            {
                return CurVer >= V_33;
            }
        }
        public static bool GE_32_0_3
        {
            get
            {
                return CurVer >= V_32_0_3;
            }
        }
        public static bool GE_32_0_4
        {
            get
            {
                return CurVer >= V_32_0_4;
            }
        }
        public static bool GE_32_1_1
        {
            get
            {
                return CurVer >= V_32_1_1;
            }
        }
        public static bool LT_32_1_1
        {
            get
            {
                return CurVer < V_32_1_1;
            }
        }
        public static bool GE_33_0_10
        {
            get
            {
                return CurVer >= V_33_0_10;
            }
        }
        public static bool GE_33_0_20
        {
            get
            {
                return CurVer >= V_33_0_20;
            }
        }
        public static bool GE_33_1
        {
            get
            {
                return CurVer >= V_33_1;
            }
        }
        public static bool GE_33_1_10
        {
            get
            {
                return CurVer >= V_33_1_10;
            }
        }
        public static bool GE_33_2
        {
            get
            {
                return CurVer >= V_33_2;
            }
        }
        /// <summary>
        /// Queried on every access, so each flag reads the value at call time.
        /// </summary>
        private static Version CurVer
        {
            get
            {
                return Common.CompilerVersionManager.CompilerVersionToUse();
            }
        }
        public static readonly Version V_34_0_0 = new Version(3, 4, 0, 0);
        public static readonly Version V_34_1 = new Version(3, 4, 1, 0);
        public static readonly Version V_34_2 = new Version(3, 4, 2, 0);
        private static readonly Version V_35_1 = new Version(3, 5, 1, 0);
        private static readonly Version V_32_0_3 = new Version(3, 2, 0, 3);
        private static readonly Version V_32_0_4 = new Version(3, 2, 0, 4);
        private static readonly Version V_32_1_1 = new Version(3, 2, 1, 1);
        private static readonly Version V_33 = new Version(3, 3, 0, 0);
        private static readonly Version V_33_0_10 = new Version(3, 3, 0, 10);
        private static readonly Version V_33_0_20 = new Version(3, 3, 0, 20);
        private static readonly Version V_33_1 = new Version(3, 3, 1, 0);
        private static readonly Version V_33_1_10 = new Version(3, 3, 1, 10);
        private static readonly Version V_33_2 = new Version(3, 3, 2, 0);
    }
}
