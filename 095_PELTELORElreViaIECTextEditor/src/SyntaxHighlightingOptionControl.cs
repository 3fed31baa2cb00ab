/*
 * An options page lets the user pick one of a fixed list of text kinds and edit that kind's
 * foreground colour, background colour and font style. Each setting lives in a public static
 * property of OptionsHelper, found by reflection from the kind name plus a suffix. Selecting a
 * kind loads its three values into the controls. Any later change of a picker or check box writes
 * all three back at once. A sample label mirrors the current control values.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.IECTextEditor
{
	/// <summary>
	/// The page Syntax highlighting: for each kind of text its foreground and background colour and
	/// font style. A change is stored at once (the page's editor saves nothing more) and shown in
	/// the sample.
	/// </summary>
	public class SyntaxHighlightingOptionControl : UserControl
	{
		/// <summary>
		/// The kinds of text, by the names of their options (OptionsHelper.&lt;kind&gt;ForegroundColor,
		/// ...BackgroundColor, ...FontStyle).
		/// </summary>
		private static readonly string[] KINDS =
		{
			"Keyword", "Operator", "Identifier", "Comment", "DocComment", "Pragma", "Boolean", "Integer", "Real",
			"SingleByteString", "DoubleByteString", "Duration", "Date", "DateAndTime", "TimeOfDay", "DirectVariable",
			"Error", "FoldLine"
		};

		private readonly ListBox _kindListBox = new ListBox();
		private readonly Label _foregroundLabel = new Label();
		private readonly ColorPicker _foregroundColorPicker = new ColorPicker();
		private readonly Label _backgroundLabel = new Label();
		private readonly ColorPicker _backgroundColorPicker = new ColorPicker();
		private readonly CheckBox _boldCheckBox = new CheckBox();
		private readonly CheckBox _italicCheckBox = new CheckBox();
		private readonly CheckBox _underlineCheckBox = new CheckBox();
		private readonly Label _sampleLabel = new Label();
		/// <summary>
		/// True while ShowKind fills the controls, so the change events that filling raises do not
		/// write a half-loaded mix of old and new values back.
		/// </summary>
		private bool _bLoading;

		public SyntaxHighlightingOptionControl()
		{
			_kindListBox.SetBounds(8, 8, 180, 300);
			_kindListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			foreach (string stKind in KINDS)
			{
				// Falls back to the raw kind name when the resources have no SyntaxKind_ entry for
				// it.
				_kindListBox.Items.Add(Strings.ResourceManager.GetString("SyntaxKind_" + stKind, Strings.Culture) ?? stKind);
			}
			_foregroundLabel.SetBounds(200, 10, 120, 20);
			_foregroundLabel.Text = Strings.ResourceManager.GetString("SyntaxHighlighting_Foreground", Strings.Culture);
			_foregroundColorPicker.SetBounds(330, 8, 160, 22);
			_backgroundLabel.SetBounds(200, 40, 120, 20);
			_backgroundLabel.Text = Strings.ResourceManager.GetString("SyntaxHighlighting_Background", Strings.Culture);
			_backgroundColorPicker.SetBounds(330, 38, 160, 22);
			_boldCheckBox.SetBounds(200, 70, 90, 22);
			_boldCheckBox.Text = Strings.ResourceManager.GetString("SyntaxHighlighting_Bold", Strings.Culture);
			_italicCheckBox.SetBounds(290, 70, 90, 22);
			_italicCheckBox.Text = Strings.ResourceManager.GetString("SyntaxHighlighting_Italic", Strings.Culture);
			_underlineCheckBox.SetBounds(380, 70, 110, 22);
			_underlineCheckBox.Text = Strings.ResourceManager.GetString("SyntaxHighlighting_Underline", Strings.Culture);
			_sampleLabel.SetBounds(200, 104, 290, 40);
			_sampleLabel.BorderStyle = BorderStyle.FixedSingle;
			_sampleLabel.TextAlign = ContentAlignment.MiddleCenter;
			_sampleLabel.Text = "AaBbYyZz 012 := ;";
			Controls.AddRange(new Control[] { _kindListBox, _foregroundLabel, _foregroundColorPicker, _backgroundLabel, _backgroundColorPicker,
				_boldCheckBox, _italicCheckBox, _underlineCheckBox, _sampleLabel });
			Size = new Size(500, 320);

			// Handlers are attached before the first selection, so setting SelectedIndex to 0
			// below already fires ShowKind and loads the first kind.
			_kindListBox.SelectedIndexChanged += (s, e) => ShowKind();
			_foregroundColorPicker.SelectedColorChanged += (s, e) => StoreKind();
			_backgroundColorPicker.SelectedColorChanged += (s, e) => StoreKind();
			_boldCheckBox.CheckedChanged += (s, e) => StoreKind();
			_italicCheckBox.CheckedChanged += (s, e) => StoreKind();
			_underlineCheckBox.CheckedChanged += (s, e) => StoreKind();
			_kindListBox.SelectedIndex = 0;
		}

		/// <summary>The kind whose settings the page shows.</summary>
		public string SelectedKind
		{
			// With no selection the index is -1; Math.Max turns that into 0, so the first kind,
			// Keyword, is used.
			get { return KINDS[Math.Max(0, _kindListBox.SelectedIndex)]; }
			// A name not in KINDS, or null, gives -1 and clears the list selection; the getter
			// then reports Keyword.
			set { _kindListBox.SelectedIndex = Array.IndexOf(KINDS, value); }
		}

		/// <summary>
		/// For example, Keyword with ForegroundColor finds OptionsHelper.KeywordForegroundColor. If
		/// no such property exists, this returns null and the following GetValue or SetValue
		/// throws.
		/// </summary>
		private static PropertyInfo Option(string stKind, string stSetting)
		{
			return typeof(OptionsHelper).GetProperty(stKind + stSetting, BindingFlags.Static | BindingFlags.Public);
		}

		private void ShowKind()
		{
			_bLoading = true;
			try
			{
				string stKind = SelectedKind;
				// Null target and null index because the property is static and not indexed; the
				// cast unboxes the stored Color.
				_foregroundColorPicker.Color = (Color)Option(stKind, "ForegroundColor").GetValue(null, null);
				_backgroundColorPicker.Color = (Color)Option(stKind, "BackgroundColor").GetValue(null, null);
				FontStyle fontStyle = (FontStyle)Option(stKind, "FontStyle").GetValue(null, null);
				// Each style flag is tested separately; for example Bold|Underline checks Bold and
				// Underline and clears Italic.
				_boldCheckBox.Checked = (fontStyle & FontStyle.Bold) != 0;
				_italicCheckBox.Checked = (fontStyle & FontStyle.Italic) != 0;
				_underlineCheckBox.Checked = (fontStyle & FontStyle.Underline) != 0;
			}
			finally
			{
				_bLoading = false;
			}
			// Called after _bLoading is reset, from the values now in the controls.
			UpdateSample();
		}

		private void StoreKind()
		{
			if (_bLoading)
			{
				return;
			}
			string stKind = SelectedKind;
			// All three settings of the kind are rewritten, even when only one control changed.
			Option(stKind, "ForegroundColor").SetValue(null, _foregroundColorPicker.Color, null);
			Option(stKind, "BackgroundColor").SetValue(null, _backgroundColorPicker.Color, null);
			// Built from the check boxes; for example Bold and Italic checked give Bold|Italic.
			FontStyle fontStyle = (_boldCheckBox.Checked ? FontStyle.Bold : 0) | (_italicCheckBox.Checked ? FontStyle.Italic : 0)
				| (_underlineCheckBox.Checked ? FontStyle.Underline : 0);
			Option(stKind, "FontStyle").SetValue(null, fontStyle, null);
			UpdateSample();
		}

		private void UpdateSample()
		{
			// Computed from the check boxes, not read from OptionsHelper, so the sample matches
			// the controls in both callers.
			FontStyle fontStyle = (_boldCheckBox.Checked ? FontStyle.Bold : 0) | (_italicCheckBox.Checked ? FontStyle.Italic : 0)
				| (_underlineCheckBox.Checked ? FontStyle.Underline : 0);
			Font old = _sampleLabel.Font;
			_sampleLabel.Font = new Font(OptionsHelper.Font, OptionsHelper.FontSize, fontStyle);
			// The previous font is disposed only when it is not this control's own Font. The label
			// starts out with that inherited font, which must stay alive.
			if (old != null && old != Font)
			{
				old.Dispose();
			}
			// An empty colour falls back to the system window text and window colours.
			_sampleLabel.ForeColor = _foregroundColorPicker.Color.IsEmpty ? SystemColors.WindowText : _foregroundColorPicker.Color;
			_sampleLabel.BackColor = _backgroundColorPicker.Color.IsEmpty ? SystemColors.Window : _backgroundColorPicker.Color;
		}
	}
}
