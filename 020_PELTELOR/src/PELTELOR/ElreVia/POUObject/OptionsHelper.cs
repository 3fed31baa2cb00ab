/*
 * Persists POU settings (object type, extended FB, implemented interfaces, return type, language)
 * as static properties backed by the option storage under the Pou root. Each getter reads a named
 * value from a fixed subkey, checking that it exists and has the right type first. Otherwise the
 * getter returns a default: Program for the object type, false for flags and an empty string for
 * texts. Setters write the value back directly. MethodOptionsHelper stores only a language under
 * its own subkey and falls back to OptionsHelper.Language when it has none.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.POUObject
{
	abstract class OptionsHelper
	{	
		/// <summary>
		/// Fixed subkey name under the Pou root; values already stored are read back only while
		/// this name stays the same.
		/// </summary>
		private static readonly string SUB_KEY = "{91F4EF55-61BF-4caf-982C-521337499789}";

		#region Options
		//Keys
		private static readonly string OBJECT_TYPE = "ObjectType";
		private static readonly string FB_EXTENDS = "FBExtends";
		private static readonly string FB_EXTENDS_TYPE = "FBExtendsType";
		private static readonly string IMPLEMENTS = "Implements";
		private static readonly string IMPLEMENTS_TYPES = "ImplementsTypes";
		private static readonly string RETURN_TYPE = "ReturnType";
		private static readonly string LANGUAGE = "Language";

		/// <summary>
		/// Returns Program when the value is missing, of another type, or null.
		/// </summary>
		public static ObjectType ObjectType
		{
			get
			{
				if (OptionKey.HasValue(OBJECT_TYPE, typeof(ObjectType)) && 
					OptionKey[OBJECT_TYPE] != null)
					return (ObjectType)OptionKey[OBJECT_TYPE];

				return ObjectType.Program;
			}
			set { OptionKey[OBJECT_TYPE] = value; }
		}
		/// <summary>
		/// The typeof(bool) check in HasValue guards the cast, so a missing or differently typed
		/// value reads as false.
		/// </summary>
		public static bool FBExtends
		{
			get
			{
				return OptionKey.HasValue(FB_EXTENDS, typeof(bool)) &&
				(bool)OptionKey[FB_EXTENDS];
			}
			set { OptionKey[FB_EXTENDS] = value; }
		}
		public static string FBExtendsType
		{
			get
			{
				if (OptionKey.HasValue(FB_EXTENDS_TYPE, typeof(string))) 
					return (string)OptionKey[FB_EXTENDS_TYPE];

				return string.Empty;
			}
			set { OptionKey[FB_EXTENDS_TYPE] = value; }
		}
		public static bool Implements
		{
			get
			{
				return OptionKey.HasValue(IMPLEMENTS, typeof(bool)) &&
				(bool)OptionKey[IMPLEMENTS];
			}
			set { OptionKey[IMPLEMENTS] = value; }
		}
		public static string ImplementsTypes
		{
			get
			{
				if (OptionKey.HasValue(IMPLEMENTS_TYPES, typeof(string))) 
					return (string)OptionKey[IMPLEMENTS_TYPES];

				return string.Empty;
			}
			set { OptionKey[IMPLEMENTS_TYPES] = value; }
		}
		public static string ReturnType
		{
			get
			{
				if (OptionKey.HasValue(RETURN_TYPE, typeof(string))) 
					return (string)OptionKey[RETURN_TYPE];

				return string.Empty;
			}
			set { OptionKey[RETURN_TYPE] = value; }
		}
		public static string Language
		{
			get
			{
				if (OptionKey.HasValue(LANGUAGE, typeof(string))) 
					return (string)OptionKey[LANGUAGE];

				return string.Empty;
			}
			set { OptionKey[LANGUAGE] = value; }
		}
		#endregion

		/// <summary>
		/// Looked up again on every property access through CreateSubKey on the Pou root key.
		/// </summary>
		private static IOptionKey OptionKey
		{
			get
			{
				return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Pou).CreateSubKey(SUB_KEY);
			}
		}
	}
	abstract class MethodOptionsHelper
	{
		private static readonly string SUB_KEY = "{18056FEF-E91C-42a2-B529-161882EA752E}";

		#region Options
		//Keys
		private static readonly string LANGUAGE = "Language";

		public static string Language
		{
			get
			{
				if (OptionKey.HasValue(LANGUAGE, typeof(string))) 
					return (string)OptionKey[LANGUAGE];

				// Without a method-specific language the general POU language is used, which may
				// itself be an empty string.
				return OptionsHelper.Language;
			}
			set { OptionKey[LANGUAGE] = value; }
		}
		#endregion

		private static IOptionKey OptionKey
		{
			get
			{
				return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Pou).CreateSubKey(SUB_KEY);
			}
		}
        
	}
}
