using System;
using System.Drawing;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.VisualElem.Trace.Common
{
	/// <summary>
	/// A trace font that names no style font (an explicit one), seen as a font description: name and
	/// size as stored, the style from the font flags where the font has them. It has no style entry
	/// (no identifier) and no colour of its own.
	/// </summary>
	internal sealed class ExplicitFontDescription : INamedFontDescription
	{
		private readonly string _stName;
		private readonly int _iSize;
		private readonly FontStyle _style;

		public ExplicitFontDescription(IFontDesc fontDesc, IFontDesc2 fontDesc2)
		{
			if (fontDesc == null)
				throw new ArgumentNullException("fontDesc");

			_stName = fontDesc.Name;
			_iSize = (int)fontDesc.Size;
			_style = fontDesc2 != null ? Utils.GetFontStyle(fontDesc2.Flags) : FontStyle.Regular;
		}

		public string Identifier
		{
			get { return null; }
		}

		public string LocalizedName
		{
			get { return _stName; }
		}

		public object Color
		{
			get { return System.Drawing.Color.Empty; }
		}

		public string Name
		{
			get { return _stName; }
		}

		public int Size
		{
			get { return _iSize; }
		}

		public FontStyle Style
		{
			get { return _style; }
		}
	}
}
