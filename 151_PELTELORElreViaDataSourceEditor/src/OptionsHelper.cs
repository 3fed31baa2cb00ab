/*
 * Keeps the editor's view settings as values under one fixed sub key of the machine-wide option
 * root. These are the structured-view flag, the documentation flag, the selected category and the
 * selected item. Every property access fetches the key again through CreateSubKey, so nothing is
 * cached between calls.
 */
using System;

using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;


namespace PELTELOR.ElreVia.DataSourceEditor
{
	#region helper class

	/// <summary>
	/// Static options helper class.
	/// </summary>
	abstract class OptionsHelper
	{
		private static readonly string SUB_KEY = "{92174B9E-275F-4a68-99F6-2EEA68E17CC2}";
		private static readonly string STRUCTURED_VIEW = "StructuredView";
		private static readonly string SHOW_DOCUMENTATION = "ShowDocumentation";
		private static readonly string SELECTED_CATEGORY = "SelectedCategory";
		private static readonly string SELECTED_ITEM = "SelectedItem";

		private static IOptionKey OptionKey
		{
			get
			{
				return SystemInstances.OptionStorage.
					GetRootKey(OptionRoot.HKLM).
					CreateSubKey(SUB_KEY);
			}
		}

		public static bool StructuredView
		{
			get
			{
				// A missing value, or one stored with another type, falls back to a default. The
				// default is true for both flags, Guid.Empty for the category and null for the
				// item.
				return OptionKey.HasValue(STRUCTURED_VIEW, typeof(bool)) ? (bool)OptionKey[STRUCTURED_VIEW] : true;
			}
			set
			{
				OptionKey[STRUCTURED_VIEW] = value;
			}
		}

		public static bool ShowDocumentation
		{
			get
			{
				return OptionKey.HasValue(SHOW_DOCUMENTATION, typeof(bool)) ? (bool)OptionKey[SHOW_DOCUMENTATION] : true;
			}
			set
			{
				OptionKey[SHOW_DOCUMENTATION] = value;
			}
		}

		public static Guid SelectedCategory
		{
			get
			{
				return OptionKey.HasValue(SELECTED_CATEGORY, typeof(Guid)) ? (Guid)OptionKey[SELECTED_CATEGORY] : Guid.Empty;
			}
			set
			{
				OptionKey[SELECTED_CATEGORY] = value;
			} 
		}

		public static string SelectedItem
		{
			get
			{
                return OptionKey.HasValue(SELECTED_ITEM, typeof(string)) ? (string)OptionKey[SELECTED_ITEM] : null;
			}
			set
			{
				OptionKey[SELECTED_ITEM] = value;
			}
		}
	}
	#endregion
}
