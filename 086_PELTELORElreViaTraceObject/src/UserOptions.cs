/*
 * Stores and reads the default trace appearance as a user-level option under a fixed subkey of the
 * option storage.
 */
using System;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.TraceObject
{
	internal static class UserOptions
	{
		private static readonly String TRACE_DEFAULTAPPEARANCE = "DefaultAppearance";
		private static readonly String SUB_KEY = "{B076B0A7-BDF8-4e27-84AB-47769B612937}";

		private static IOptionKey OptionKey
		{
			get
			{
				return SystemInstances.OptionStorage.GetRootKey(OptionRoot.USER).CreateSubKey(SUB_KEY);
			}
		}

		public static IAppearanceSettings DefaultAppearance
		{
			get
			{
				// The subkey is fetched anew on each access; null is returned when no
				// IAppearanceSettings value is stored.
				if (OptionKey.HasValue(TRACE_DEFAULTAPPEARANCE, typeof(IAppearanceSettings)))
					return (IAppearanceSettings)OptionKey[TRACE_DEFAULTAPPEARANCE];
				else
					return null;
			}
			set
			{
				OptionKey[TRACE_DEFAULTAPPEARANCE] = value;
			}
		}

	}
}
