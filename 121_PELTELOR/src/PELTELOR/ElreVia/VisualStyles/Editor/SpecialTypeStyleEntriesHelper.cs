/*
 * Maps between the three style entry types that can be shown in the editor's type column and the
 * positions 0 to 2. SPECIAL_TYPES lists which types count as special, and the two switch methods
 * convert in both directions.
 */
using System;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
	internal static class SpecialTypeStyleEntriesHelper
	{
		internal static readonly String[] TYPE_VALUES = new String[] { "DINT", "UDINT", "STRING" };
		internal static VisualizationStyleEntryType[] SPECIAL_TYPES = new VisualizationStyleEntryType[] {
			VisualizationStyleEntryType.NumberList, VisualizationStyleEntryType.StringValue, VisualizationStyleEntryType.StringOptionList
		};

		/// <summary>
		/// Array.IndexOf returns -1 when the type is not in SPECIAL_TYPES, so any other result
		/// means the type is special.
		/// </summary>
		internal static bool IsSpecialType(VisualizationStyleEntryType type)
		{
			return -1 < Array.IndexOf(SPECIAL_TYPES, type);
		}

		/// <summary>
		/// This is the inverse of TypeFromIndex: NumberList gives 0, StringOptionList gives 1 and
		/// StringValue gives 2. Round trips return the start value, and any non-special type
		/// throws.
		/// </summary>
		internal static int IndexFromType(VisualizationStyleEntryType type)
		{
			switch (type)
			{
				case VisualizationStyleEntryType.NumberList:
					return 0;
				case VisualizationStyleEntryType.StringOptionList:
					return 1;
				case VisualizationStyleEntryType.StringValue:
					return 2;
				default:
					throw new InvalidOperationException("Cannot map type " + type.ToString() + " to an explicit type");
			}
		}

		/// <summary>
		/// Only 0, 1 and 2 are valid; anything else, including -1 from an unselected choice, throws
		/// InvalidOperationException.
		/// </summary>
		internal static VisualizationStyleEntryType TypeFromIndex(int iIndex)
		{
			switch (iIndex)
			{
				case 0:
					return VisualizationStyleEntryType.NumberList;
				case 1:
					return VisualizationStyleEntryType.StringOptionList;
				case 2:
					return VisualizationStyleEntryType.StringValue;
				default:
					throw new InvalidOperationException("Cannot map type " + iIndex.ToString() + " to an explicit type");
			}
		}
	}
}
