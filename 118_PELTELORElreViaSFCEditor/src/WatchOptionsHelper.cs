using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// The user's online display mode that monitored values follow (the one the IEC text editor's
	/// inline values follow).
	/// </summary>
	internal static class WatchOptionsHelper
	{
		public static readonly string SUB_KEY = "{5D4C8A2B-3E1F-4B6A-9C7D-2E8F1A0B3C4D}";

		/// <summary>0: as the type gives it, 1: hexadecimal, 2: decimal; a missing value reads as 0.</summary>
		public static int DisplayMode
		{
			get
			{
				IOptionKey key = SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY);
				return key.HasValue("DisplayMode", typeof(int)) && key["DisplayMode"] != null ? (int)key["DisplayMode"] : 0;
			}
		}
	}
}
