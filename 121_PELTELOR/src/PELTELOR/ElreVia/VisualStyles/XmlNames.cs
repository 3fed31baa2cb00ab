/*
 * Holds, as string constants, the element names and then the attribute names used in the
 * visualization style XML file. Code that reads or writes the file refers to these names instead
 * of literals.
 */
using System;
using System.Drawing;


namespace PELTELOR.ElreVia.VisualStyles
{
	/// <summary>
	/// Known basic style file XML Element and Attribute names, mostly for internal usage.
	/// </summary>
	internal static class XmlNames
	{
		/// <summary>
		/// RootElem names the document's root element. The following constants name the sections
		/// and entries beneath it.
		/// </summary>
		public const string RootElem = "VisualizationStyle";
		public const string General = "General";
		public const string StyleDef = "StyleDefinition";
		public const string Strings = "Strings";
		public const string String = "String";
		public const string Language = "Language";
		public const string StyleInfo = "StyleInfo";
		public const string Name = "Name";
		public const string Company = "Company";
		public const string Version = "Version";
		public const string Fonts = "Fonts";
		public const string Font = "Font";
		public const string FontName = "FontName";
		public const string FontSize = "FontSize";
		public const string FontStyle = "FontStyle";
		public const string Colors = "Colors";
		public const string Color = "Color";
		public const string Images = "Images";
		public const string Image = "Image";
		public const string AdditionalStyles = "AdditionalStyles";

		public const string StyleValue = "Value";
		/// <summary>
		/// The Attr-prefixed names are attribute names and are lower case, unlike the element names
		/// above.
		/// </summary>
		public const string AttrLang = "lang";
		public const string AttrIdent = "identifier";
		public const string AttrName = "name";
		public const string AttrImageType = "format";
		public const string AttrType = "type";
		public const string AttrAttributes = "attributes";
	}
}
