/*
 * Stores the wizard's extends check state and extends type text as user-level options under a
 * fixed subkey. Each access reopens the key through CreateSubKey. Missing or wrongly typed values
 * read as false and the empty string.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.DUTObject
{
	abstract class OptionsHelper
	{
		#region Constants

		private static readonly string EXTENDS_TYPES = "ExtendsTypes";
		private static readonly string EXTENDS = "Extends";

		private static readonly string SUB_KEY = "{041B8DC2-D11E-472b-A4F1-F6D7D35093D0}";

		#endregion

		private static IOptionKey OptionKey
		{
			get
			{
				return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY);
			}
		}

		public static bool Extends
		{
			get
			{
				return OptionKey.HasValue(EXTENDS, typeof(bool)) && (bool)OptionKey[EXTENDS];
			}
			set
			{
				OptionKey[EXTENDS] = value;
			}
		}

		public static string ExtendsTypes
		{
			get
			{
				if (OptionKey.HasValue(EXTENDS_TYPES, typeof(string)))
					return (string)OptionKey[EXTENDS_TYPES];
				return string.Empty;
			}
			set
			{
				OptionKey[EXTENDS_TYPES] = value;
			}
		}
	}
}
