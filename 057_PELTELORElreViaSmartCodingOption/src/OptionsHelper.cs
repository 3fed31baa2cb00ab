/*
 * Stores the smart coding switches as bool values in one sub-key of the environment option root.
 * Each property goes through the OptionKey property. The getter asks HasValue for a bool under its
 * name and returns a fixed default when there is none; otherwise it casts the stored value. The
 * setter writes the value straight back. Defaults differ per switch, so a missing entry does not
 * always mean off.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.SmartCodingOptions
{
	internal abstract class OptionsHelper
	{
		private static readonly string ENABLE_AUTODECLARE = "EnableAutoDeclare";

		private static readonly string ENABLE_INTELLISENSE = "EnableIntelliSense";
		private static readonly string ENABLE_COOLINTELLISENSE = "EnableCoolIntelliSense";
		private static readonly string ENABLE_INTELLISENSEWITHNAMESPACE = "EnableIntelliSenseWithNamespace";
		private static readonly string ENABLE_AUTOFORMAT = "EnableAutoFormat";
		private static readonly string ENABLE_AUTOCROSSREF = "EnableAutoCrossRef";

		private static readonly string ENABLE_FBAUTONAMES = "EnableFBAutoNames";

		/// <summary>
		/// Name of the sub-key that holds every value of this class.
		/// </summary>
		private static readonly string SUB_KEY = "{24F0D403-55B9-41af-A07F-8C46BDAEEF8E}";

		public static bool EnableAutoDeclare
		{
			get
			{
				if (!OptionKey.HasValue(ENABLE_AUTODECLARE, typeof(bool))) return true;

				return (bool)OptionKey[ENABLE_AUTODECLARE];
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
				if (!OptionKey.HasValue(ENABLE_INTELLISENSE, typeof(bool))) return true;

				return (bool)OptionKey[ENABLE_INTELLISENSE];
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
				// Cool IntelliSense and the namespace switch default to false when nothing is
				// stored; the other five switches default to true.
				if (!OptionKey.HasValue(ENABLE_COOLINTELLISENSE, typeof(bool))) return false;

				return (bool)OptionKey[ENABLE_COOLINTELLISENSE];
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
				if (!OptionKey.HasValue(ENABLE_INTELLISENSEWITHNAMESPACE, typeof(bool))) return false;

				return (bool)OptionKey[ENABLE_INTELLISENSEWITHNAMESPACE];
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
				if (!OptionKey.HasValue(ENABLE_AUTOFORMAT, typeof(bool))) return true;

				return (bool)OptionKey[ENABLE_AUTOFORMAT];
			}
			set
			{
				OptionKey[ENABLE_AUTOFORMAT] = value;
			}
		}

		public static bool EnableAutoCrossRef
		{
			get
			{
				if (!OptionKey.HasValue(ENABLE_AUTOCROSSREF, typeof(bool))) return true;

				return (bool)OptionKey[ENABLE_AUTOCROSSREF];
			}
			set
			{
				OptionKey[ENABLE_AUTOCROSSREF] = value;
			}
		}

		public static bool EnableFBAutoNames
		{
			get
			{
				if (!OptionKey.HasValue(ENABLE_FBAUTONAMES, typeof(bool))) return true;

				return (bool)OptionKey[ENABLE_FBAUTONAMES];
			}
			set
			{
				OptionKey[ENABLE_FBAUTONAMES] = value;
			}
		}
		private static IOptionKey OptionKey
		{
			get
			{
				// Each access fetches the root key and calls CreateSubKey again. A getter
				// therefore reaches the store twice, once for HasValue and once for the indexer.
				return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Environment).CreateSubKey(SUB_KEY);
			}
		}
	}
}
