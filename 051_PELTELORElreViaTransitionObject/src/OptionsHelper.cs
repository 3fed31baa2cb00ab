/*
 * Reads and writes the language setting kept in the project options under two option subkeys.
 */
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.TransitionObject
{	
	internal abstract class OptionsHelper
	{		
		
		#region fields
		private static readonly string LANGUAGE = "Language";
		private static readonly string SUB_KEY = "{F6CC06F4-26A7-4e7c-A7FF-D126289BD002}";
		private static readonly string SUB_KEY_POU = "{91F4EF55-61BF-4caf-982C-521337499789}";
		#endregion
		
		#region properties
		
		private static IOptionKey OptionKey
		{
			get
			{
				return	SystemInstances.OptionStorage.GetRootKey(OptionRoot.ProjectOptions).CreateSubKey(SUB_KEY);	
			}
		}
		
		private static IOptionKey OptionKeyPOU
		{
			get
			{
				return SystemInstances.OptionStorage.GetRootKey(OptionRoot.ProjectOptions).CreateSubKey(SUB_KEY_POU);
			}
		}
		
		public static string Language
		{
			get
			{
				// The getter checks the first subkey, then falls back to the second, and returns
				// an empty string when neither holds a string value. The setter writes only the
				// first, so once a value is set, the second is no longer consulted.
				if(OptionKey.HasValue(LANGUAGE, typeof(string)))
				{
					return (string)OptionKey[LANGUAGE];
				}
				if(OptionKeyPOU.HasValue(LANGUAGE, typeof(string)))
				{
					return (string)OptionKeyPOU[LANGUAGE];
				}
				return string.Empty;
			}
			set
			{
				OptionKey[LANGUAGE] = value;
			}
		}
		
		#endregion
	}

}
