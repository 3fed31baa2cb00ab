/*
 * Stores the property view's column widths as an int array under a per-user options subkey. The
 * value name is "ColumnWidths" plus the writable CURRENT_SUFFIX, so changing the suffix reads and
 * writes a separate stored value.
 */
using System;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.PropertyView
{
	////////////////////////////////////////////////////////////////////////////
	// class OptionsHelper

	internal abstract class OptionsHelper
	{
		public static int[] ColumnWidths
		{
			get
			{
				// Returns null when HasValue finds no int[] stored under the current name.
				if (OptionKey.HasValue(COLUMN_WIDTHS + CURRENT_SUFFIX, typeof(int[])))
					return (int[])(OptionKey[COLUMN_WIDTHS + CURRENT_SUFFIX]);
				else
					return null;
			}
			set
			{
				OptionKey[COLUMN_WIDTHS + CURRENT_SUFFIX] = value;
			}
		}



		private static IOptionKey OptionKey
			{ get { return Core.SystemInstances.OptionStorage.GetRootKey(OptionRoot.USER).CreateSubKey(SUB_KEY); } }

		private static readonly String		COLUMN_WIDTHS	= "ColumnWidths";
		public static readonly string		SUB_KEY			= "{4FE70FD1-0489-4716-BF82-20C55BE3DC64}";
		public static String				CURRENT_SUFFIX	= "";
	}
}
