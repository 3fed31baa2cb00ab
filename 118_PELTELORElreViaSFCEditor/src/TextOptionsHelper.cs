using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.SFCEditor
{
	/// <summary>
	/// The text options the chart is drawn with: the font (the SFC editor's own where set, else the
	/// text editor's) and the colour of boolean literals (the text editor's).
	/// </summary>
	internal static class TextOptionsHelper
	{
		/// <summary>The options of the IEC text editor.</summary>
		public static readonly string SUB_KEY = "{E364D5B6-081C-495e-B183-7B798ACF5144}";

		/// <summary>The SFC editor's own text options.</summary>
		public static readonly string SFC_SUB_KEY = "{3B0B5E62-8F1C-4C2F-A2F1-6F1E8C4B9D27}";

		private static IOptionKey TextKey
		{
			get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.PathsData).CreateSubKey(SUB_KEY); }
		}

		private static IOptionKey SFCKey
		{
			get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SFC_SUB_KEY); }
		}

		private static object Get(IOptionKey key, string stName, Type type)
		{
			return key.HasValue(stName, type) ? key[stName] : null;
		}

		public static string Font
		{
			get
			{
				object o = Get(SFCKey, "Font", typeof(string)) ?? Get(TextKey, "Font", typeof(string));
				return o != null ? (string)o : FontFamily.GenericMonospace.Name;
			}
			set { SFCKey["Font"] = value; }
		}

		public static float FontSize
		{
			get
			{
				object o = Get(SFCKey, "FontSize", typeof(float)) ?? Get(TextKey, "FontSize", typeof(float));
				return o != null ? (float)o : 10f;
			}
			set { SFCKey["FontSize"] = value; }
		}

		public static Color BooleanForegroundColor
		{
			get
			{
				object o = Get(TextKey, "BooleanForegroundColor", typeof(int));
				return o != null && (int)o != 0 ? Color.FromArgb((int)o) : Color.Navy;
			}
		}
	}
}
