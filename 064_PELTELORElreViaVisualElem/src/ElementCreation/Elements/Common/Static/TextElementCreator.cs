/*
 * Base for creators of static text elements. Its setters record text, tooltip, alignments and
 * font, and SetVisualElementMembers later writes only the values that were set. Each value goes to
 * its member path on the GenericVisualElem.
 */
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static
{
	internal abstract class TextElementCreator : AbstractVisualElemCreator, ITextElementCreator2
	{
		private string _stText;
		private string _stTooltip;
		/// <summary>
		/// The value -1 means "not set". SetVisualElementMembers writes an alignment only when its
		/// integer value is 0 or more, so a new creator leaves both alignments on the element
		/// unchanged.
		/// </summary>
		private VisuEnumHorizontalAlignment _horizontalAlignment = (VisuEnumHorizontalAlignment)(-1);
		private VisuEnumVerticalAlignment _verticalAlignment = (VisuEnumVerticalAlignment)(-1);

		private Font _font;
		/// <summary>
		/// Used only together with _font, and only written when _font is non-null.
		/// </summary>
		private Color _fontColor;

		private INamedStyleFont _styleColoredFont;

		/// <summary>
		/// When both font forms are set, both calls target the same Font path. The style font is
		/// written second.
		/// </summary>
		protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
		{
			if (_stText != null)
				SetVisualElementMember(genericVisualElem, "m_StaticTexts.pstText", _stText);

			if (_stTooltip != null)
				SetVisualElementMember(genericVisualElem, "m_StaticTexts.pstToolTip", _stTooltip);

			// The enum is written as its name string via ToString, not as its number.
			if ((int)_horizontalAlignment >= 0)
				SetVisualElementMember(genericVisualElem, "m_pStaticTextProperties..HorizontalAlignment", _horizontalAlignment.ToString());

			if ((int)_verticalAlignment >= 0)
				SetVisualElementMember(genericVisualElem, "m_pStaticTextProperties..VerticalAlignment", _verticalAlignment.ToString());

			if (_font != null)
				SetFont(genericVisualElem, "m_pStaticTextProperties..Font", _font, _fontColor);

			if (_styleColoredFont != null)
				SetFont(genericVisualElem, "m_pStaticTextProperties..Font", _styleColoredFont);
		}

		#region ITextElementCreator Members

		public string Text
		{
			get
			{
				throw new Exception("Not yet implemented.");
			}
			set
			{
				_stText = value;
			}
		}

		public string Tooltip
		{
			get
			{
				throw new Exception("Not yet implemented.");
			}
			set
			{
				_stTooltip = value;
			}
		}

		public VisuEnumHorizontalAlignment HorizontalAlignment
		{
			get
			{
				throw new Exception("Not yet implemented.");
			}
			set
			{
				_horizontalAlignment = value;
			}
		}

		public VisuEnumVerticalAlignment VerticalAlignment
		{
			get
			{
				throw new Exception("Not yet implemented.");
			}
			set
			{
				_verticalAlignment = value;
			}
		}

		#endregion
		#region ITextElementCreator2 Members

		/// <summary>
		/// Stores the explicit font; it is kept separate from the style font set through the other
		/// overload.
		/// </summary>
		public void SetFont(Font font, Color color)
		{
			_font = font;
			_fontColor = color;
		}

		public void SetFont(INamedStyleFont styleFont)
		{
			_styleColoredFont = styleFont;
		}

		#endregion
	}
}
