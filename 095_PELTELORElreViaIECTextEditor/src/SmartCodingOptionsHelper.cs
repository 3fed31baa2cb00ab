/*
 * Exposes five on/off editor settings as static properties stored as bool values under one subkey
 * of the machine-level option root. Every read and write goes through the OptionKey getter.
 * EnableAutoDeclare, EnableIntelliSense and EnableAutoFormat read as true until a bool false is
 * stored, while EnableCoolIntelliSense and EnableIntelliSenseWithNamespace read as false until a
 * bool true is stored.
 */
namespace PELTELOR.ElreVia.IECTextEditor
{
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Options;

	internal abstract class SmartCodingOptionsHelper
	{
		#region fields

		private static readonly string ENABLE_AUTODECLARE = "EnableAutoDeclare";

		private static readonly string ENABLE_INTELLISENSE = "EnableIntelliSense";

		private static readonly string ENABLE_COOLINTELLISENSE = "EnableCoolIntelliSense";

		private static readonly string ENABLE_INTELLISENSEWITHNAMESPACE = "EnableIntelliSenseWithNamespace";

		private static readonly string ENABLE_AUTOFORMAT = "EnableAutoFormat";

		/// <summary>
		/// Name of the subkey under the machine root that holds all five values, so any other code
		/// reading these settings must use the same name.
		/// </summary>
		private static readonly string SUB_KEY = "{24F0D403-55B9-41af-A07F-8C46BDAEEF8E}";

		#endregion

		#region properties

		public static bool EnableAutoDeclare
		{
			get
			{
				// The || short-circuits, so when HasValue reports no bool value the cast is never
				// reached and the result is true; only a stored false turns this off.
				return !OptionKey.HasValue(ENABLE_AUTODECLARE, typeof(bool)) || (bool)OptionKey[ENABLE_AUTODECLARE];
			}
			set
			{
				OptionKey[ENABLE_AUTODECLARE] = value;
			}
		}

		public static bool EnableIntelliSense
		{
			get
			{
				return !OptionKey.HasValue(ENABLE_INTELLISENSE, typeof(bool)) || (bool)OptionKey[ENABLE_INTELLISENSE];
			}
			set
			{
				OptionKey[ENABLE_INTELLISENSE] = value;
			}
		}

		public static bool EnableCoolIntelliSense
		{
			get
			{
				// The && gives the opposite default: with no stored bool this is false, and only a
				// stored true turns it on.
				return OptionKey.HasValue(ENABLE_COOLINTELLISENSE, typeof(bool)) && (bool)OptionKey[ENABLE_COOLINTELLISENSE];
			}
			set
			{
				OptionKey[ENABLE_COOLINTELLISENSE] = value;
			}
		}

		public static bool EnableIntelliSenseWithNamespace
		{
			get
			{
				return OptionKey.HasValue(ENABLE_INTELLISENSEWITHNAMESPACE, typeof(bool)) && (bool)OptionKey[ENABLE_INTELLISENSEWITHNAMESPACE];
			}
			set
			{
				OptionKey[ENABLE_INTELLISENSEWITHNAMESPACE] = value;
			}
		}

		public static bool EnableAutoFormat
		{
			get
			{
				return !OptionKey.HasValue(ENABLE_AUTOFORMAT, typeof(bool)) || (bool)OptionKey[ENABLE_AUTOFORMAT];
			}
			set
			{
				OptionKey[ENABLE_AUTOFORMAT] = value;
			}
		}

		private static IOptionKey OptionKey
		{
			get
			{
				// The getter runs again on every property access and keeps no key in a field, so
				// each get and set makes its own GetRootKey and CreateSubKey calls.
				return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Machine).CreateSubKey(SUB_KEY);
			}
		}

		#endregion

	}
}
