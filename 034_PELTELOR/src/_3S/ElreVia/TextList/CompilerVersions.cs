using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// Whether the compiler version that the projects use is at least a given one. Each property
	/// asks the compiler version manager again on every access.
	/// </summary>
	internal static class CompilerVersions
	{
		static readonly Version V33_1_40 = new Version(3, 3, 1, 40);
		static readonly Version V34_3_10 = new Version(3, 4, 3, 10);
		static readonly Version V35_3 = new Version(3, 5, 3, 0);

		internal static bool V33_1_40_ACTIVE
		{
			get { return CurVer >= V33_1_40; }
		}

		internal static bool GE_V34_3_10
		{
			get { return CurVer >= V34_3_10; }
		}

		internal static bool GE_V35_3
		{
			get { return CurVer >= V35_3; }
		}

		private static Version CurVer
		{
			get
			{
				ICompilerVersionManager manager = (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName);
				return manager.CompilerVersionToUse();
			}
		}
	}
}
