using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.IECTextEditor
{
	/// <summary>
	/// The user's online display options that the inline values follow.
	/// </summary>
	internal static class OnlineOptionsHelper
	{
		public static readonly string SUB_KEY = "{5D4C8A2B-3E1F-4B6A-9C7D-2E8F1A0B3C4D}";

		private static readonly string DISPLAY_MODE = "DisplayMode";

		/// <summary>0: as the type gives it, 1: hexadecimal, 2: decimal; a missing value reads as 0.</summary>
		public static int DisplayMode
		{
			get
			{
				IOptionKey key = SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY);
				return key.HasValue(DISPLAY_MODE, typeof(int)) && key[DISPLAY_MODE] != null ? (int)key[DISPLAY_MODE] : 0;
			}
		}
	}
}
