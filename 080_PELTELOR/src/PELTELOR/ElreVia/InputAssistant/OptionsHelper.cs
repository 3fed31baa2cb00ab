/*
 * Reads and writes the input assistant's user settings under one subkey of the option storage. The
 * generic Get returns a stored value only when it exists with the requested type and is not null;
 * otherwise it returns the given default. Set writes through the same key. Sizes, enums and Guids
 * are stored as ints or strings and converted back here, and each category's filter is kept under
 * a key built from the category's class name.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>
	/// The input assistant's settings of the user (dialog size, last tab, category, item and filters,
	/// the columns and check boxes), kept in the option storage. A value that is missing or stored
	/// with another type reads as its default.
	/// </summary>
	internal static class OptionsHelper
	{
		/// <summary>
		/// Tab indices as they are stored in SelectedTab.
		/// </summary>
		public const int nTABINDEX_TEXTSEARCH = 0;
		public const int nTABINDEX_CATEGORIES = 1;

		private static readonly string SUB_KEY = "InputAssistant";

		/// <summary>
		/// The key is fetched, and created if needed, on every access rather than cached.
		/// </summary>
		private static IOptionKey OptionKey
		{
			get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.PathsData).CreateSubKey(SUB_KEY); }
		}

		private static T Get<T>(string stName, T defaultValue)
		{
			IOptionKey key = OptionKey;
			// A value stored with another type, or stored as null, reads as the default.
			return key.HasValue(stName, typeof(T)) && key[stName] != null ? (T)key[stName] : defaultValue;
		}

		private static void Set(string stName, object value)
		{
			OptionKey[stName] = value;
		}

		public static bool HasDialogSize()
		{
			// Both dimensions must be stored as ints; the DialogSize getter cannot tell this,
			// because it returns zero for a missing value.
			return OptionKey.HasValue("DialogWidth", typeof(int)) && OptionKey.HasValue("DialogHeight", typeof(int));
		}

		public static Size DialogSize
		{
			// Each dimension missing gives 0, so a fresh store yields Size(0, 0).
			get { return new Size(Get("DialogWidth", 0), Get("DialogHeight", 0)); }
			set { Set("DialogWidth", value.Width); Set("DialogHeight", value.Height); }
		}

		public static int SelectedTab
		{
			// Without a stored value the dialog opens on the Categories tab.
			get { return Get("SelectedTab", nTABINDEX_CATEGORIES); }
			set { Set("SelectedTab", value); }
		}

		public static string SelectedCategoryName
		{
			get { return Get("SelectedCategoryName", string.Empty); }
			// Null is written as an empty string, so the getter never returns null.
			set { Set("SelectedCategoryName", value ?? string.Empty); }
		}

		public static string SelectedItem
		{
			get { return Get("SelectedItem", string.Empty); }
			set { Set("SelectedItem", value ?? string.Empty); }
		}

		public static Guid SelectedTextSearchFilter
		{
			get
			{
				Guid guid;
				// The Guid is stored as text; missing or unparsable text reads as Guid.Empty.
				return Guid.TryParse(Get("SelectedTextSearchFilter", string.Empty), out guid) ? guid : Guid.Empty;
			}
			set { Set("SelectedTextSearchFilter", value.ToString()); }
		}

		/// <summary>The filter last chosen for the category (by its class).</summary>
		public static Filter GetCategoryFilter(IInputAssistantCategory category)
		{
			if (category == null)
				return Filter.NoFilter;
			// The filter is stored as an int under "Filter_" plus the class's full name, so all
			// instances of one category class share one filter. A missing value gives NoFilter.
			return (Filter)Get("Filter_" + category.GetType().FullName, (int)Filter.NoFilter);
		}

		public static void SetCategoryFilter(IInputAssistantCategory category, Filter filter)
		{
			// A null category stores nothing.
			if (category != null)
				Set("Filter_" + category.GetType().FullName, (int)filter);
		}

		public static bool StructuredView
		{
			get { return Get("StructuredView", true); }
			set { Set("StructuredView", value); }
		}

		public static bool ShowDocumentation
		{
			get { return Get("ShowDocumentation", true); }
			set { Set("ShowDocumentation", value); }
		}

		public static bool WithArgumentsInImplementation
		{
			get { return Get("WithArgumentsInImplementation", true); }
			set { Set("WithArgumentsInImplementation", value); }
		}

		public static bool WithArgumentsInDeclaration
		{
			get { return Get("WithArgumentsInDeclaration", false); }
			set { Set("WithArgumentsInDeclaration", value); }
		}

		public static bool InsertWithNamespace
		{
			get { return Get("InsertWithNamespace", false); }
			set { Set("InsertWithNamespace", value); }
		}

		public static bool ShowAddressColumn
		{
			get { return Get("ShowAddressColumn", false); }
			set { Set("ShowAddressColumn", value); }
		}

		public static bool ShowOriginColumn
		{
			get { return Get("ShowOriginColumn", false); }
			set { Set("ShowOriginColumn", value); }
		}

		public static bool ShowTypeColumn
		{
			get { return Get("ShowTypeColumn", true); }
			set { Set("ShowTypeColumn", value); }
		}
	}
}
