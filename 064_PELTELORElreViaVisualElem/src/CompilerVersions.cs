/*
 * Answers feature gates by comparing the compiler version chosen by CompilerVersionManager against
 * fixed four-part thresholds. Each GE_ property fetches that version anew on every read and casts
 * it to System.Version, so no result is cached and each read follows the current choice.
 */
using System;

namespace PELTELOR.ElreVia.VisualElem
{
	static class CompilerVersions
	{
		public static bool GE_3_3_1_0
		{
			get { return ((System.Version)CompilerVersionManager.CompilerVersionToUse()) >= V33_1_0; }
		}
		public static bool GE_3_3_2_0
		{
			get { return ((System.Version)CompilerVersionManager.CompilerVersionToUse()) >= V33_2_0; }
		}
		public static bool GE_34
		{
			get { return ((System.Version)CompilerVersionManager.CompilerVersionToUse()) >= V34; }
		}
		public static bool GE_34_1
		{
			get { return ((System.Version)CompilerVersionManager.CompilerVersionToUse()) >= V34_1; }
		}
		public static bool GE_34_3
		{
			get { return ((System.Version)CompilerVersionManager.CompilerVersionToUse()) >= V34_3; }
		}
		internal static bool GE_V34_4
		{
			get { return ((System.Version)CompilerVersionManager.CompilerVersionToUse()) >= V34_4; }
		}
		internal static bool GE_V35_1
		{
			get { return ((System.Version)CompilerVersionManager.CompilerVersionToUse()) >= V35_1; }
		}
		internal static bool GE_V35_2
		{
			get { return ((System.Version)CompilerVersionManager.CompilerVersionToUse()) >= V35_2; }
		}
		internal static bool GE_V35_4
		{
			get { return ((System.Version)CompilerVersionManager.CompilerVersionToUse()) >= V35_4; }
		}

		/// <summary>
		/// These thresholds are set when the type initializes, before any getter can run, so their
		/// place below the properties does not matter.
		/// </summary>
		public static readonly Version V33_1_0 = new Version(3, 3, 1, 0);
		public static readonly Version V33_2_0 = new Version(3, 3, 2, 0);
		public static readonly Version V34 = new Version(3, 4, 0, 0);
		public static readonly Version V34_1 = new Version(3, 4, 1, 0);
		public static readonly Version V34_3 = new Version(3, 4, 3, 0);
		static readonly Version V34_4 = new Version(3, 4, 4, 0);
		static readonly Version V35_1 = new Version(3, 5, 1, 0);
		static readonly Version V35_2 = new Version(3, 5, 2, 0);
		static readonly Version V35_4 = new Version(3, 5, 4, 0);
	}
}
