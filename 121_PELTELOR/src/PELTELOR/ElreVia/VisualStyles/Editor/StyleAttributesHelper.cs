/*
 * Converts the attributes column between the strings in VALUES and their positions, where only
 * "hide" has a non-zero position.
 */
using System;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
	internal static class StyleAttributesHelper
	{
		internal static readonly String[] VALUES = new String[] { String.Empty, "hide" };

		/// <summary>
		/// Every index other than 1, negatives included, maps to the empty string.
		/// </summary>
		internal static string ValueFromIndex(int index)
		{
			switch (index)
			{
				case 1:
					return "hide";
				default:
					return String.Empty;
			}
		}

		/// <summary>
		/// Any value other than exactly "hide" gives 0, including null, because a C# string switch
		/// sends null to default.
		/// </summary>
		internal static int IndexFromValue(string value)
		{
			switch (value)
			{
				case "hide":
					return 1;
				default:
					return 0;
			}
		}
	}
}
