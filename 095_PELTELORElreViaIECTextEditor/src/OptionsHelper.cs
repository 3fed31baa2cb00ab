/*
 * Reads and writes the text editor options as named values in one option key under the PathsData
 * root. Each property has a getter that calls a typed reader with its default and a setter that
 * writes into the key; colours pass through GetColor and SetColor as ARGB integers, and enums and
 * font styles are cast to and from int. The key is fetched again on every access, so no state is
 * kept here. The groups cover tabs and indenting, wrapping and folding, fonts, highlights, the
 * margin, monitoring, and then a foreground, background and style for each kind of token.
 */
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.IECTextEditor
{
	/// <summary>
	/// The text editor options of the user, kept under SUB_KEY, where the Text menu of the text
	/// editor base keeps its view flags too: a change of either reaches the open editors through
	/// OptionChanged. Colours are stored as ARGB numbers, enums and font styles as numbers. A value
	/// that is missing or stored with another type reads as its default.
	/// </summary>
	internal static class OptionsHelper
	{
		/// <summary>
		/// Stored options are found only under this key name; a different string makes every option
		/// read as its default.
		/// </summary>
		public static readonly string SUB_KEY = "{E364D5B6-081C-495e-B183-7B798ACF5144}";

		private static IOptionKey OptionKey
		{
			// The key is fetched anew on each access, so nothing is cached and a value written
			// elsewhere shows on the next read.
			get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.PathsData).CreateSubKey(SUB_KEY); }
		}

		private static int GetInt(string stName, int nDefault)
		{
			IOptionKey key = OptionKey;
			// The typed HasValue test comes first, so a value of another type never reaches the
			// cast. Example: "4" stored as a string for TabSize reads as 4, the default.
			return key.HasValue(stName, typeof(int)) && key[stName] != null ? (int)key[stName] : nDefault;
		}

		private static bool GetBool(string stName, bool bDefault)
		{
			IOptionKey key = OptionKey;
			return key.HasValue(stName, typeof(bool)) && key[stName] != null ? (bool)key[stName] : bDefault;
		}

		private static Color GetColor(string stName, Color defaultColor)
		{
			// Color.Empty is stored as 0, and 0 reads back as Color.Empty (the editor's own colour).
			int nArgb = GetInt(stName, defaultColor.ToArgb());
			// Example: the default LineHighlightColor (232, 242, 254) has alpha 255, so it is
			// stored as the ARGB number 0xFFE8F2FE, which is -1510658 as an int; an opaque colour
			// is never 0 and never reads as Empty.
			return nArgb == 0 ? Color.Empty : Color.FromArgb(nArgb);
		}

		private static void SetColor(string stName, Color color)
		{
			// Color.Empty is written as 0, the value that GetColor maps back to Empty; opaque
			// colours are stored as negative ints because alpha 255 sets the sign bit.
			OptionKey[stName] = color.ToArgb();
		}

		private static string GetString(string stName, string stDefault)
		{
			IOptionKey key = OptionKey;
			// A stored null counts as missing, like a value of another type.
			return key.HasValue(stName, typeof(string)) && key[stName] != null ? (string)key[stName] : stDefault;
		}

		private static float GetFloat(string stName, float fDefault)
		{
			IOptionKey key = OptionKey;
			// The stored value must be a float. An int 12 stored for FontSize fails the test and
			// reads as the default 10.
			return key.HasValue(stName, typeof(float)) && key[stName] != null ? (float)key[stName] : fDefault;
		}

		public static int TabSize
		{
			// Tab and indent widths default to 4. They aren't range-checked, so a stored 0 or a
			// negative value comes back unchanged.
			get { return GetInt("TabSize", 4); }
			set { OptionKey["TabSize"] = value; }
		}

		public static int IndentSize
		{
			get { return GetInt("IndentSize", 4); }
			set { OptionKey["IndentSize"] = value; }
		}

		public static bool NoTabs
		{
			get { return GetBool("NoTabs", true); }
			set { OptionKey["NoTabs"] = value; }
		}

		public static int UndoCount
		{
			// The undo depth defaults to 100 and is returned as stored, without limits.
			get { return GetInt("UndoCount", 100); }
			set { OptionKey["UndoCount"] = value; }
		}

		public static Wrap Wrap
		{
			// An enum is stored as its int; a stored number that isn't in the enum is cast through
			// unchanged.
			get { return (Wrap)GetInt("Wrap", (int)Wrap.None); }
			set { OptionKey["Wrap"] = (int)value; }
		}

		public static int MaxLineLength
		{
			get { return GetInt("MaxLineLength", 80); }
			set { OptionKey["MaxLineLength"] = value; }
		}

		public static Folding Folding
		{
			get { return (Folding)GetInt("Folding", (int)Folding.Indent); }
			set { OptionKey["Folding"] = (int)value; }
		}

		public static AutoIndent AutoIndent
		{
			// The default is SmartWithCodeCompletion, stored as 3 because it is the fourth member
			// of AutoIndent.
			get { return (AutoIndent)GetInt("AutoIndent", (int)AutoIndent.SmartWithCodeCompletion); }
			set { OptionKey["AutoIndent"] = (int)value; }
		}

		public static string Font
		{
			// Only the family name is stored; the default is the name of the platform's generic
			// monospace family, read again on each get.
			get { return GetString("Font", FontFamily.GenericMonospace.Name); }
			set { OptionKey["Font"] = value; }
		}

		public static float FontSize
		{
			get { return GetFloat("FontSize", 10f); }
			set { OptionKey["FontSize"] = value; }
		}

		public static bool LineHighlight
		{
			get { return GetBool("LineHighlight", true); }
			set { OptionKey["LineHighlight"] = value; }
		}

		public static Color LineHighlightColor
		{
			// All default colours here are opaque, so none of them is confused with the 0 that
			// stands for Empty.
			get { return GetColor("LineHighlightColor", Color.FromArgb(232, 242, 254)); }
			set { SetColor("LineHighlightColor", value); }
		}

		public static bool BracketHighlight
		{
			get { return GetBool("BracketHighlight", true); }
			set { OptionKey["BracketHighlight"] = value; }
		}

		public static Color BracketHighlightColor
		{
			get { return GetColor("BracketHighlightColor", Color.LightGray); }
			set { SetColor("BracketHighlightColor", value); }
		}

		public static bool EolMarkers
		{
			get { return GetBool("EolMarkers", false); }
			set { OptionKey["EolMarkers"] = value; }
		}

		public static Color EolMarkerColor
		{
			get { return GetColor("EolMarkerColor", Color.Teal); }
			// Each highlight flag has a colour of its own; the colour is kept even while its flag
			// is off.
			set { SetColor("EolMarkerColor", value); }
		}

		public static bool WrapGuide
		{
			get { return GetBool("WrapGuide", false); }
			set { OptionKey["WrapGuide"] = value; }
		}

		public static Color WrapGuideColor
		{
			get { return GetColor("WrapGuideColor", Color.LightGray); }
			set { SetColor("WrapGuideColor", value); }
		}

		public static Color CaretColor
		{
			get { return GetColor("CaretColor", Color.Black); }
			set { SetColor("CaretColor", value); }
		}

		public static Color SelectionColor
		{
			// Caret and selection colours are read on each access like the rest, so a changed
			// value is picked up the next time it is read.
			get { return GetColor("SelectionColor", Color.FromArgb(173, 214, 255)); }
			set { SetColor("SelectionColor", value); }
		}

		public static Color MarginBackgroundColor
		{
			get { return GetColor("MarginBackgroundColor", Color.WhiteSmoke); }
			set { SetColor("MarginBackgroundColor", value); }
		}

		public static Color MarginForegroundColor
		{
			get { return GetColor("MarginForegroundColor", Color.Gray); }
			set { SetColor("MarginForegroundColor", value); }
		}

		public static Color MarginHighlightColor
		{
			get { return GetColor("MarginHighlightColor", Color.Black); }
			set { SetColor("MarginHighlightColor", value); }
		}

		/// <summary>
		/// Bracket highlighting in the margin is off by default, unlike bracket highlighting in the
		/// text.
		/// </summary>
		public static bool MarginBracketHighlight
		{
			get { return GetBool("MarginBracketHighlight", false); }
			set { OptionKey["MarginBracketHighlight"] = value; }
		}

		public static Color MarginBracketHighlightColor
		{
			get { return GetColor("MarginBracketHighlightColor", Color.Gray); }
			set { SetColor("MarginBracketHighlightColor", value); }
		}

		public static Color MarginFocusBorderColor
		{
			get { return GetColor("MarginFocusBorderColor", Color.SteelBlue); }
			set { SetColor("MarginFocusBorderColor", value); }
		}

		public static Color MarginNoFocusBorderColor
		{
			get { return GetColor("MarginNoFocusBorderColor", Color.LightGray); }
			set { SetColor("MarginNoFocusBorderColor", value); }
		}

		/// <summary>
		/// The margin font is stored separately from the text font and defaults to the same
		/// monospace family at size 8.
		/// </summary>
		public static string MarginFont
		{
			get { return GetString("MarginFont", FontFamily.GenericMonospace.Name); }
			set { OptionKey["MarginFont"] = value; }
		}

		public static float MarginFontSize
		{
			get { return GetFloat("MarginFontSize", 8f); }
			set { OptionKey["MarginFontSize"] = value; }
		}

		public static FontStyle MarginFontStyle
		{
			// FontStyle is a flags enum, so one stored number can combine styles. Example: Bold |
			// Italic is stored as 1 | 2 = 3.
			get { return (FontStyle)GetInt("MarginFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["MarginFontStyle"] = (int)value; }
		}

		public static bool MarginLineNumbers
		{
			get { return GetBool("MarginLineNumbers", true); }
			set { OptionKey["MarginLineNumbers"] = value; }
		}

		public static bool MarginHighlightCurrentLine
		{
			get { return GetBool("MarginHighlightCurrentLine", true); }
			set { OptionKey["MarginHighlightCurrentLine"] = value; }
		}

		public static ClickAction MarginClickAction
		{
			// Each modifier has its own click action. By default a plain click toggles a fold,
			// Shift selects it, Ctrl toggles it fully, and Alt does nothing.
			get { return (ClickAction)GetInt("MarginClickAction", (int)ClickAction.ToggleFold); }
			set { OptionKey["MarginClickAction"] = (int)value; }
		}

		public static ClickAction MarginShiftClickAction
		{
			get { return (ClickAction)GetInt("MarginShiftClickAction", (int)ClickAction.SelectFold); }
			set { OptionKey["MarginShiftClickAction"] = (int)value; }
		}

		public static ClickAction MarginControlClickAction
		{
			get { return (ClickAction)GetInt("MarginControlClickAction", (int)ClickAction.ToggleFoldFully); }
			set { OptionKey["MarginControlClickAction"] = (int)value; }
		}

		public static ClickAction MarginAltClickAction
		{
			get { return (ClickAction)GetInt("MarginAltClickAction", (int)ClickAction.None); }
			set { OptionKey["MarginAltClickAction"] = (int)value; }
		}

		public static bool EnableInlineMonitoring
		{
			// Inline monitoring is on unless the user stored false.
			get { return GetBool("EnableInlineMonitoring", true); }
			set { OptionKey["EnableInlineMonitoring"] = value; }
		}

		public static Color MonitoringForegroundColor
		{
			get { return GetColor("MonitoringForegroundColor", Color.Black); }
			set { SetColor("MonitoringForegroundColor", value); }
		}

		public static Color MonitoringBackgroundColor
		{
			// The monitoring and flow control colour pairs are independent; each pair has its own
			// opaque background.
			get { return GetColor("MonitoringBackgroundColor", Color.FromArgb(190, 230, 255)); }
			set { SetColor("MonitoringBackgroundColor", value); }
		}

		public static Color FlowControlForegroundColor
		{
			get { return GetColor("FlowControlForegroundColor", Color.Black); }
			set { SetColor("FlowControlForegroundColor", value); }
		}

		public static Color FlowControlBackgroundColor
		{
			get { return GetColor("FlowControlBackgroundColor", Color.FromArgb(200, 255, 200)); }
			set { SetColor("FlowControlBackgroundColor", value); }
		}

		public static int MonitoringFloatPrecision
		{
			// Precision and string length default to 6 and 20 and come back as stored, with no
			// range check.
			get { return GetInt("MonitoringFloatPrecision", 6); }
			set { OptionKey["MonitoringFloatPrecision"] = value; }
		}

		public static int MonitoringStringLength
		{
			get { return GetInt("MonitoringStringLength", 20); }
			set { OptionKey["MonitoringStringLength"] = value; }
		}

		/// <summary>The view flags of the Text menu (part 017 writes them into the same key).</summary>
		public static bool ViewWhitespace
		{
			// Both view flags are off by default and are written as plain bools, like the other
			// flags.
			get { return GetBool("ViewWhitespace", false); }
			set { OptionKey["ViewWhitespace"] = value; }
		}

		public static bool ViewIndentationGuides
		{
			get { return GetBool("ViewIndentationGuides", false); }
			set { OptionKey["ViewIndentationGuides"] = value; }
		}

		public static Color BooleanForegroundColor
		{
			// From here on, each token kind has a foreground, a background and a font style. Every
			// background defaults to Color.Empty, stored as 0, except the fold line's.
			get { return GetColor("BooleanForegroundColor", Color.Navy); }
			set { SetColor("BooleanForegroundColor", value); }
		}

		public static Color BooleanBackgroundColor
		{
			get { return GetColor("BooleanBackgroundColor", Color.Empty); }
			set { SetColor("BooleanBackgroundColor", value); }
		}

		public static FontStyle BooleanFontStyle
		{
			// Boolean literals default to bold. Among the token kinds only booleans, doc comments
			// and errors have a style other than Regular by default.
			get { return (FontStyle)GetInt("BooleanFontStyle", (int)FontStyle.Bold); }
			set { OptionKey["BooleanFontStyle"] = (int)value; }
		}

		public static Color DateForegroundColor
		{
			// The date, date and time, duration and time of day kinds all default to Navy text
			// with Regular style.
			get { return GetColor("DateForegroundColor", Color.Navy); }
			set { SetColor("DateForegroundColor", value); }
		}

		public static Color DateBackgroundColor
		{
			get { return GetColor("DateBackgroundColor", Color.Empty); }
			set { SetColor("DateBackgroundColor", value); }
		}

		public static FontStyle DateFontStyle
		{
			get { return (FontStyle)GetInt("DateFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["DateFontStyle"] = (int)value; }
		}

		public static Color DateAndTimeForegroundColor
		{
			get { return GetColor("DateAndTimeForegroundColor", Color.Navy); }
			set { SetColor("DateAndTimeForegroundColor", value); }
		}

		public static Color DateAndTimeBackgroundColor
		{
			get { return GetColor("DateAndTimeBackgroundColor", Color.Empty); }
			set { SetColor("DateAndTimeBackgroundColor", value); }
		}

		public static FontStyle DateAndTimeFontStyle
		{
			get { return (FontStyle)GetInt("DateAndTimeFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["DateAndTimeFontStyle"] = (int)value; }
		}

		public static Color DurationForegroundColor
		{
			get { return GetColor("DurationForegroundColor", Color.Navy); }
			set { SetColor("DurationForegroundColor", value); }
		}

		public static Color DurationBackgroundColor
		{
			get { return GetColor("DurationBackgroundColor", Color.Empty); }
			set { SetColor("DurationBackgroundColor", value); }
		}

		public static FontStyle DurationFontStyle
		{
			get { return (FontStyle)GetInt("DurationFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["DurationFontStyle"] = (int)value; }
		}

		public static Color TimeOfDayForegroundColor
		{
			get { return GetColor("TimeOfDayForegroundColor", Color.Navy); }
			set { SetColor("TimeOfDayForegroundColor", value); }
		}

		public static Color TimeOfDayBackgroundColor
		{
			get { return GetColor("TimeOfDayBackgroundColor", Color.Empty); }
			set { SetColor("TimeOfDayBackgroundColor", value); }
		}

		public static FontStyle TimeOfDayFontStyle
		{
			get { return (FontStyle)GetInt("TimeOfDayFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["TimeOfDayFontStyle"] = (int)value; }
		}

		public static Color DoubleByteStringForegroundColor
		{
			// Both string kinds default to Purple; they are kept apart, so each can be changed
			// alone.
			get { return GetColor("DoubleByteStringForegroundColor", Color.Purple); }
			set { SetColor("DoubleByteStringForegroundColor", value); }
		}

		public static Color DoubleByteStringBackgroundColor
		{
			get { return GetColor("DoubleByteStringBackgroundColor", Color.Empty); }
			set { SetColor("DoubleByteStringBackgroundColor", value); }
		}

		public static FontStyle DoubleByteStringFontStyle
		{
			get { return (FontStyle)GetInt("DoubleByteStringFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["DoubleByteStringFontStyle"] = (int)value; }
		}

		public static Color SingleByteStringForegroundColor
		{
			get { return GetColor("SingleByteStringForegroundColor", Color.Purple); }
			set { SetColor("SingleByteStringForegroundColor", value); }
		}

		public static Color SingleByteStringBackgroundColor
		{
			get { return GetColor("SingleByteStringBackgroundColor", Color.Empty); }
			set { SetColor("SingleByteStringBackgroundColor", value); }
		}

		public static FontStyle SingleByteStringFontStyle
		{
			get { return (FontStyle)GetInt("SingleByteStringFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["SingleByteStringFontStyle"] = (int)value; }
		}

		public static Color IntegerForegroundColor
		{
			// Integer and real literals share the Navy default with the time literals.
			get { return GetColor("IntegerForegroundColor", Color.Navy); }
			set { SetColor("IntegerForegroundColor", value); }
		}

		public static Color IntegerBackgroundColor
		{
			get { return GetColor("IntegerBackgroundColor", Color.Empty); }
			set { SetColor("IntegerBackgroundColor", value); }
		}

		public static FontStyle IntegerFontStyle
		{
			get { return (FontStyle)GetInt("IntegerFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["IntegerFontStyle"] = (int)value; }
		}

		public static Color RealForegroundColor
		{
			get { return GetColor("RealForegroundColor", Color.Navy); }
			set { SetColor("RealForegroundColor", value); }
		}

		public static Color RealBackgroundColor
		{
			get { return GetColor("RealBackgroundColor", Color.Empty); }
			set { SetColor("RealBackgroundColor", value); }
		}

		public static FontStyle RealFontStyle
		{
			get { return (FontStyle)GetInt("RealFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["RealFontStyle"] = (int)value; }
		}

		public static Color CommentForegroundColor
		{
			// Plain comments default to Green and doc comments to Teal italic.
			get { return GetColor("CommentForegroundColor", Color.Green); }
			set { SetColor("CommentForegroundColor", value); }
		}

		public static Color CommentBackgroundColor
		{
			get { return GetColor("CommentBackgroundColor", Color.Empty); }
			set { SetColor("CommentBackgroundColor", value); }
		}

		public static FontStyle CommentFontStyle
		{
			get { return (FontStyle)GetInt("CommentFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["CommentFontStyle"] = (int)value; }
		}

		public static Color DocCommentForegroundColor
		{
			get { return GetColor("DocCommentForegroundColor", Color.Teal); }
			set { SetColor("DocCommentForegroundColor", value); }
		}

		public static Color DocCommentBackgroundColor
		{
			get { return GetColor("DocCommentBackgroundColor", Color.Empty); }
			set { SetColor("DocCommentBackgroundColor", value); }
		}

		public static FontStyle DocCommentFontStyle
		{
			get { return (FontStyle)GetInt("DocCommentFontStyle", (int)FontStyle.Italic); }
			set { OptionKey["DocCommentFontStyle"] = (int)value; }
		}

		public static Color PragmaForegroundColor
		{
			get { return GetColor("PragmaForegroundColor", Color.Gray); }
			set { SetColor("PragmaForegroundColor", value); }
		}

		public static Color PragmaBackgroundColor
		{
			get { return GetColor("PragmaBackgroundColor", Color.Empty); }
			set { SetColor("PragmaBackgroundColor", value); }
		}

		public static FontStyle PragmaFontStyle
		{
			get { return (FontStyle)GetInt("PragmaFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["PragmaFontStyle"] = (int)value; }
		}

		public static Color DirectVariableForegroundColor
		{
			// Direct variables default to Maroon.
			get { return GetColor("DirectVariableForegroundColor", Color.Maroon); }
			set { SetColor("DirectVariableForegroundColor", value); }
		}

		public static Color DirectVariableBackgroundColor
		{
			get { return GetColor("DirectVariableBackgroundColor", Color.Empty); }
			set { SetColor("DirectVariableBackgroundColor", value); }
		}

		public static FontStyle DirectVariableFontStyle
		{
			get { return (FontStyle)GetInt("DirectVariableFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["DirectVariableFontStyle"] = (int)value; }
		}

		public static Color IdentifierForegroundColor
		{
			// Identifiers and operators default to Black text, the same as the caret default.
			get { return GetColor("IdentifierForegroundColor", Color.Black); }
			set { SetColor("IdentifierForegroundColor", value); }
		}

		public static Color IdentifierBackgroundColor
		{
			get { return GetColor("IdentifierBackgroundColor", Color.Empty); }
			set { SetColor("IdentifierBackgroundColor", value); }
		}

		public static FontStyle IdentifierFontStyle
		{
			get { return (FontStyle)GetInt("IdentifierFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["IdentifierFontStyle"] = (int)value; }
		}

		public static Color OperatorForegroundColor
		{
			get { return GetColor("OperatorForegroundColor", Color.Black); }
			set { SetColor("OperatorForegroundColor", value); }
		}

		public static Color OperatorBackgroundColor
		{
			get { return GetColor("OperatorBackgroundColor", Color.Empty); }
			set { SetColor("OperatorBackgroundColor", value); }
		}

		public static FontStyle OperatorFontStyle
		{
			get { return (FontStyle)GetInt("OperatorFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["OperatorFontStyle"] = (int)value; }
		}

		public static Color KeywordForegroundColor
		{
			// Keywords default to Blue.
			get { return GetColor("KeywordForegroundColor", Color.Blue); }
			set { SetColor("KeywordForegroundColor", value); }
		}

		public static Color KeywordBackgroundColor
		{
			get { return GetColor("KeywordBackgroundColor", Color.Empty); }
			set { SetColor("KeywordBackgroundColor", value); }
		}

		public static FontStyle KeywordFontStyle
		{
			get { return (FontStyle)GetInt("KeywordFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["KeywordFontStyle"] = (int)value; }
		}

		public static Color ErrorForegroundColor
		{
			get { return GetColor("ErrorForegroundColor", Color.Red); }
			set { SetColor("ErrorForegroundColor", value); }
		}

		public static Color ErrorBackgroundColor
		{
			get { return GetColor("ErrorBackgroundColor", Color.Empty); }
			set { SetColor("ErrorBackgroundColor", value); }
		}

		public static FontStyle ErrorFontStyle
		{
			// Errors default to Red with an underline.
			get { return (FontStyle)GetInt("ErrorFontStyle", (int)FontStyle.Underline); }
			set { OptionKey["ErrorFontStyle"] = (int)value; }
		}

		public static Color FoldLineForegroundColor
		{
			get { return GetColor("FoldLineForegroundColor", Color.Gray); }
			set { SetColor("FoldLineForegroundColor", value); }
		}

		public static Color FoldLineBackgroundColor
		{
			// The fold line is the one token kind whose default background is a colour rather than
			// Empty.
			get { return GetColor("FoldLineBackgroundColor", Color.Gainsboro); }
			set { SetColor("FoldLineBackgroundColor", value); }
		}

		public static FontStyle FoldLineFontStyle
		{
			get { return (FontStyle)GetInt("FoldLineFontStyle", (int)FontStyle.Regular); }
			set { OptionKey["FoldLineFontStyle"] = (int)value; }
		}

	}
}
