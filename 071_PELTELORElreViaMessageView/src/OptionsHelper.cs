/*
 * Stores three message-view column widths as integers under a fixed subkey of the user option
 * root. Each getter returns 0 when no int value is stored.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.MessageView
{
	internal static class OptionsHelper
	{
		private static readonly string PROJECT_COLUMN_WIDTH = "ProjectColumnWidth";
		private static readonly string OBJECT_COLUMN_WIDTH = "ObjectColumnWidth";
		private static readonly string POSITION_COLUMN_WIDTH = "PositionColumnWidth";
		private static readonly string SUB_KEY = "{C34498B3-5AE4-418B-B625-1C998D487302}";

		internal static int ProjectColumnWidth
		{
			get
			{
				// Checking for an int-typed value first keeps the cast below from running on a
				// missing value.
				if (OptionKey.HasValue(PROJECT_COLUMN_WIDTH, typeof(int)))
				{
					return (int)OptionKey[PROJECT_COLUMN_WIDTH];
				}
				return 0;
			}
			set { OptionKey[PROJECT_COLUMN_WIDTH] = value; }
		}

		internal static int ObjectColumnWidth
		{
			get
			{
				if (OptionKey.HasValue(OBJECT_COLUMN_WIDTH, typeof(int)))
				{
					return (int)OptionKey[OBJECT_COLUMN_WIDTH];
				}
				return 0;
			}
			set { OptionKey[OBJECT_COLUMN_WIDTH] = value; }
		}

		internal static int PositionColumnWidth
		{
			get
			{
				if (OptionKey.HasValue(POSITION_COLUMN_WIDTH, typeof(int)))
				{
					return (int)OptionKey[POSITION_COLUMN_WIDTH];
				}
				return 0;
			}
			set { OptionKey[POSITION_COLUMN_WIDTH] = value; }
		}

		private static IOptionKey OptionKey
		{
			// The subkey is obtained through CreateSubKey on every access, so each read and write
			// resolves the key again.
			get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY); }
		}
	}
}
