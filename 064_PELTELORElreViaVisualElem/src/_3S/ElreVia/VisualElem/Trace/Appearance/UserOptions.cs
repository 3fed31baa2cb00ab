/*
 * Stores and reads the default trace appearance in option storage, under a fixed sub key of one
 * option root. The getter returns null unless a value of type IAppearanceSettings is stored.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.VisualElem.Trace.Appearance
{
	internal static class UserOptions
	{
		private static readonly string TRACE_DEFAULTAPPEARANCE = "DefaultAppearance";
		private static readonly string SUB_KEY = "{B0BEB7B7-835C-492D-930B-F30C8CDDF0F7}";

		internal static IAppearanceSettings DefaultAppearance
		{
			get
			{
				if(OptionKey.HasValue(TRACE_DEFAULTAPPEARANCE, typeof(IAppearanceSettings)))
					return (IAppearanceSettings)OptionKey[TRACE_DEFAULTAPPEARANCE];

				return null;
			}
			set { OptionKey[TRACE_DEFAULTAPPEARANCE] = value; }
		}

		/// <summary>
		/// Resolves the sub key again on every access; nothing is cached between calls.
		/// </summary>
		private static IOptionKey OptionKey
		{
			get { return SystemInstances.OptionStorage.GetRootKey((OptionRoot)4).CreateSubKey(SUB_KEY); }
		}
	}
}
