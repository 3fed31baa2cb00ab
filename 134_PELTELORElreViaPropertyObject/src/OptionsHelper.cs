/*
 * Persists the chosen implementation language under a subkey of the Srv option root. Reads prefer
 * that subkey, fall back to a second subkey, and return an empty string when neither holds a
 * string value.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.PropertyObject
{
	internal abstract class OptionsHelper
	{
		private static readonly string LANGUAGE = "Language";
		private static readonly string SUB_KEY = "{DEF543F3-66D7-4fdc-B0EF-3897673DAC6B}";
		private static readonly string SUB_KEY_POU = "{91F4EF55-61BF-4caf-982C-521337499789}";

		public static string Language
		{
			get
			{
				if (OptionKey.HasValue(LANGUAGE, typeof(string)))
					return (string)OptionKey[LANGUAGE];
				else if (OptionKeyPOU.HasValue(LANGUAGE, typeof(string)))
					return (string)OptionKeyPOU[LANGUAGE];
				else
					return string.Empty;
			}

			// Writes only the primary subkey, so a value found only under the fallback subkey
			// stays there.
			set
			{
				OptionKey[LANGUAGE] = value;
			}
		}

		private static IOptionKey OptionKey
		{
			get
			{
				return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Srv).CreateSubKey(SUB_KEY);
			}
		}

		private static IOptionKey OptionKeyPOU
		{
			get
			{
				return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Srv).CreateSubKey(SUB_KEY_POU);
			}
		}
	}
}
