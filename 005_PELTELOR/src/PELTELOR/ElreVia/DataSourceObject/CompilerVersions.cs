/*
 * Compares the compiler version reported by Common.CompilerVersionManager against fixed version
 * thresholds and exposes each result as a static boolean flag. Each flag reads the current version
 * again on every access, so results follow whatever version is selected at that moment. The GE_
 * flags are plain greater-or-equal tests, while the two _ACTIVE flags accept a version window plus
 * everything from a later release on.
 */
using System;

namespace PELTELOR.ElreVia.DataSourceObject
{
	/// <summary>
	/// Holds constant versions of PELTELOR.ElreVia.CmpSPLogic.
	/// </summary>
	public static class CompilerVersions
	{
		public static readonly Version V33_1_10 = new Version(3,3,1,10);
		private static readonly Version V33_1_40 = new Version(3,3,1,40);
		private static readonly Version V33_2 = new Version(3,3,2,0);
		public static readonly Version V34 = new Version(3,4,0,0);
		public static readonly Version V34_1 = new Version(3,4,1,0);
		public static readonly Version V34_1_30 = new Version(3,4,1,30);
		public static readonly Version V34_2 = new Version(3,4,2,0);
		public static readonly Version V34_3 = new Version(3,4,3,0);
		public static readonly Version V35 = new Version(3, 5, 0, 0);
		private static readonly Version V35_1 = new Version(3, 5, 1, 0);
		private static readonly Version V35_2 = new Version(3, 5, 2, 0);
		private static readonly Version V35_3 = new Version(3, 5, 3, 0);
		private static readonly Version V35_4 = new Version(3, 5, 4, 0);

		public static bool GE_V33_1_10 { get { return CurVer >= V33_1_10; } }

		public static bool V33_1_40_ACTIVE { get { Version verCur = CurVer; return  ( verCur >= V33_1_40 && verCur < V33_2 || verCur >= V34); } }
		public static bool V34_1_30_ACTIVE { get { Version verCur = CurVer; return (verCur >= V34_1_30 && verCur < V34_2 || verCur >= V34_3) ; } }

		public static bool GE_V34 { get { return CurVer >= V34; } }
		public static bool GE_V34_1 { get { return CurVer >= V34_1; } }
		public static bool GE_V34_3 { get { return CurVer >= V34_3; } }

		public static bool GE_V35 { get { return CurVer >= V35; } }
		public static bool GE_V35_1 { get { return CurVer >= V35_1; } }
		public static bool GE_V35_2 { get { return CurVer >= V35_2; } }
		public static bool GE_V35_3 { get { return CurVer >= V35_3; } }
		public static bool GE_V35_4 { get { return CurVer >= V35_4; } }

		#region Private Methods

		private static Version CurVer { get { return Common.CompilerVersionManager.CompilerVersionToUse(); } }

		#endregion
	}
}
