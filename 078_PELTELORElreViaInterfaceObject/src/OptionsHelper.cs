/*
 * Stores the wizard page's EXTENDS choice and its base type text as per-project user options under
 * a fixed sub key. The sub key is created or opened again on each access.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using System;

namespace PELTELOR.ElreVia.InterfaceObject
{
	/// <summary>
	/// Gives access to the persistant options of the interface object.
	/// </summary>
	internal abstract class OptionsHelper
	{
		private static readonly string EXTENDS = "Extends";
		private static readonly string EXTENDS_TYPES = "ExtendsTypes";

		private static readonly string SUB_KEY = "{E4C51EB8-5FA6-4c51-A492-C57F7815D7D4}";

		private static IOptionKey OptionKey
		{
           get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.ProjectUser).CreateSubKey(SUB_KEY); }
		}


		public static bool Extends
		{
			// A missing value, or one not stored as bool, reads as false.
			get { return OptionKey.HasValue(EXTENDS, typeof(bool)) && (bool)OptionKey[EXTENDS]; }
			set { OptionKey[EXTENDS] = value; }
		}

		public static string ExtendsTypes
		{
			get
			{
				// A missing value, or one not stored as a string, reads as an empty string.
				return OptionKey.HasValue(EXTENDS_TYPES, typeof(string)) ? (string)OptionKey[EXTENDS_TYPES] : String.Empty;
			}
			set { OptionKey[EXTENDS_TYPES] = value; }
		}
	}
}
