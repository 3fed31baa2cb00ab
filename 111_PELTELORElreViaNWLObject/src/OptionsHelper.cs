/*
 * Reads and writes the network editor's stored options: display flags, the default content of new
 * FBD, LD and IL networks, and the selection mode after an insertion. Each option is kept under
 * its own value name in one option subkey. Every property goes through OptionKey, which fetches
 * the subkey anew on each access. Getters fall back to false or 0 when a value is absent or not of
 * the expected type. Integer options are clamped to their upper bound both on read and on write.
 */
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.NWLObject
{
	abstract class OptionsHelper
	{
		/// <summary>
		/// Name of the subkey under the custom option root that holds all of these values. Values
		/// stored under a different subkey name are not found.
		/// </summary>
		public static readonly string SUB_KEY = "{E364D5B6-081C-495e-B183-7B798ACF5144}";

		#region Private Members

		#region Display Options
		/// <summary>
		/// Value names for the display flags; each reads as false when it is missing.
		/// </summary>
		private static readonly string SHOW_NETWORK_TITLE = "ShowNetworkTitle";
		private static readonly string SHOW_NETWORK_COMMENT = "ShowNetworkComment";
		private static readonly string SHOW_OPERAND_COMMENT = "ShowOperandComment";
		private static readonly string SHOW_SYMBOL_ADDRESS = "ShowSymbolAddress";
		private static readonly string SHOW_SYMBOL_COMMENT = "ShowSymbolComment";
		#endregion

		/// <summary>
		/// Value names for the content placed in a newly created network, one per language;
		/// accepted values are 0 to 2.
		/// </summary>
		private static readonly string DEFAULT_FBD_CONTENT = "DefaultFBDContent";
		private static readonly string DEFAULT_LD_CONTENT = "DefaultLDContent";
		private static readonly string DEFAULT_IL_CONTENT = "DefaultILContent";

		/// <summary>
		/// Value names for the selection behaviour after inserting an element; accepted values are
		/// 0 and 1.
		/// </summary>
		private static readonly string AFTER_INSERTION_SELECT_FBD = "AfterInsertionSelectFBD";
		private static readonly string AFTER_INSERTION_SELECT_LD = "AfterInsertionSelectLD";
		private static readonly string AFTER_INSERTION_SELECT_IL = "AfterInsertionSelectIL";
		#endregion

		#region Display Options

		/// <summary>
		/// Show network title
		/// </summary>
		public static bool ShowNetworkTitle
		{
			get {
				// HasValue is checked with typeof(bool) first, so the cast runs only when a bool
				// value is reported; otherwise the result is false.
				return
					OptionKey.HasValue(SHOW_NETWORK_TITLE, typeof(bool))
					&& (bool)OptionKey[SHOW_NETWORK_TITLE];
			}
			set { OptionKey[SHOW_NETWORK_TITLE] = value; }
		}

		/// <summary>
		/// Show network comment
		/// </summary>
		public static bool ShowNetworkComment
		{
			get {
				return
					OptionKey.HasValue(SHOW_NETWORK_COMMENT, typeof(bool))
					&& (bool)OptionKey[SHOW_NETWORK_COMMENT];
			}
			set { OptionKey[SHOW_NETWORK_COMMENT] = value; }
		}

		/// <summary>
		/// Show operand comment
		/// </summary>
		public static bool ShowOperandComment
		{
			get {
				return
					OptionKey.HasValue(SHOW_OPERAND_COMMENT, typeof(bool))
					&& (bool)OptionKey[SHOW_OPERAND_COMMENT];
			}
			set { OptionKey[SHOW_OPERAND_COMMENT] = value; }
		}

		/// <summary>
		/// Show symbol address
		/// </summary>
		public static bool ShowSymbolAddress
		{
			get {
				return
					OptionKey.HasValue(SHOW_SYMBOL_ADDRESS, typeof(bool))
					&& (bool)OptionKey[SHOW_SYMBOL_ADDRESS];
			}
			set { OptionKey[SHOW_SYMBOL_ADDRESS] = value; }
		}

		/// <summary>
		/// Show symbol comment
		/// </summary>
		public static bool ShowSymbolComment
		{
			get
			{
				return
					OptionKey.HasValue(SHOW_SYMBOL_COMMENT, typeof(bool))
					&& (bool)OptionKey[SHOW_SYMBOL_COMMENT];
			}
			set { OptionKey[SHOW_SYMBOL_COMMENT] = value; }
		}
		#endregion

		#region Default Content

		/// <summary>
		/// Default FBD content
		/// </summary>
		public static int DefaultFBDNetworkContent
		{
			get
			{
				// Only the upper bound is checked: a stored 5 reads as 0, while a stored 1 reads
				// as 1.
				return
					OptionKey.HasValue(DEFAULT_FBD_CONTENT, typeof(int))
					? (((int)OptionKey[DEFAULT_FBD_CONTENT] <= 2) ? (int)OptionKey[DEFAULT_FBD_CONTENT] : 0)
					: 0;
			}
			// Any value above 2 is written as 0, so setting 3 stores 0 and the getter later
			// returns 0.
			set { OptionKey[DEFAULT_FBD_CONTENT] = ((value > 2) ? 0 : value); }
		}

		/// <summary>
		/// Default LD content
		/// </summary>
		public static int DefaultLDNetworkContent
		{
			get
			{
				return
					OptionKey.HasValue(DEFAULT_LD_CONTENT, typeof(int))
					? (((int)OptionKey[DEFAULT_LD_CONTENT] <= 2) ? (int)OptionKey[DEFAULT_LD_CONTENT] : 0)
					: 0;
			}
			set { OptionKey[DEFAULT_LD_CONTENT] = ((value > 2) ? 0 : value); }
		}

		/// <summary>
		/// Default IL content
		/// </summary>
		public static int DefaultILNetworkContent
		{
			get
			{
				return
					OptionKey.HasValue(DEFAULT_IL_CONTENT, typeof(int))
					? (((int)OptionKey[DEFAULT_IL_CONTENT] <= 2) ? (int)OptionKey[DEFAULT_IL_CONTENT] : 0)
					: 0;
			}
			set { OptionKey[DEFAULT_IL_CONTENT] = ((value > 2) ? 0 : value); }
		}
		#endregion

		#region After Insertion Select

		/// <summary>
		/// After Insertion Select FBD
		/// 	0: focus input
		/// 	1: keep selection
		/// </summary>
		public static int AfterInsertionSelectFBD
		{
			get
			{
				// Same pattern with an upper bound of 1: a stored 2 reads as 0, which the summary
				// lists as focus input.
				return
					OptionKey.HasValue(AFTER_INSERTION_SELECT_FBD, typeof(int))
					? (((int)OptionKey[AFTER_INSERTION_SELECT_FBD] <= 1) ? (int)OptionKey[AFTER_INSERTION_SELECT_FBD] : 0)
					: 0;
			}
			// Any value above 1 is written as 0.
			set { OptionKey[AFTER_INSERTION_SELECT_FBD] = ((value > 1) ? 0 : value); }
		}

		/// <summary>
		/// After Insertion Select LD
		/// 	0: focus input
		/// 	1: keep selection
		/// </summary>
		public static int AfterInsertionSelectLD
		{
			get
			{
				return
					OptionKey.HasValue(AFTER_INSERTION_SELECT_LD, typeof(int))
					? (((int)OptionKey[AFTER_INSERTION_SELECT_LD] <= 1) ? (int)OptionKey[AFTER_INSERTION_SELECT_LD] : 0)
					: 0;
			}
			set { OptionKey[AFTER_INSERTION_SELECT_LD] = ((value > 1) ? 0 : value); }
		}

		/// <summary>
		/// After Insertion Select
		/// 	0: focus input
		/// 	1: keep selection
		/// </summary>
		public static int AfterInsertionSelectIL
		{
			get
			{
				return
					OptionKey.HasValue(AFTER_INSERTION_SELECT_IL, typeof(int))
					? (((int)OptionKey[AFTER_INSERTION_SELECT_IL] <= 1) ? (int)OptionKey[AFTER_INSERTION_SELECT_IL] : 0)
					: 0;
			}
			set { OptionKey[AFTER_INSERTION_SELECT_IL] = ((value > 1) ? 0 : value); }
		}
		#endregion

		#region Private static Members

		private static IOptionKey OptionKey
		{
			get
			{
				// Fetches the subkey through CreateSubKey on every access, with no caching. An
				// integer getter whose value is in range therefore resolves it three times per
				// read.
				return SystemInstances.OptionStorage.GetRootKey(OptionRoot.Custom)
					.CreateSubKey(SUB_KEY);
			}
		}
		#endregion
	}
}
