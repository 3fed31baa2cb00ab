using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    /// <summary>
    /// Definition of current Compiler Version
    /// </summary>
    static class CompilerVersions
	{
		private static readonly Version V35_4 = new Version(3, 5, 4, 0);

		internal static bool GE_V35_4
		{
			get
			{
				return (Version)Common.CompilerVersionManager.CompilerVersionToUse() >= V35_4;
			}
		}

	}
}
