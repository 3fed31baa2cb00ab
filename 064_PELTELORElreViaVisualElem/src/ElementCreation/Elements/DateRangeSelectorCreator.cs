/*
 * Builds a date range selector element of type VisuFbElemDateRangeSelector from three shared
 * helpers: one for the rectangular position, one for the attached-element instance name written to
 * m_sDateRangeSelectorClientInstanceName, and one for the time resolution. The public properties
 * forward straight to those helpers, so the values stay in the helpers until
 * SetVisualElementMembers copies them onto the element. That method applies the helpers first and
 * the optional font last.
 */
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements
{
	internal sealed class DateRangeSelectorCreator : Common.AbstractVisualElemCreator, IDateRangeSelectorCreator
	{
		private Common.Static.SimpleRectangularElementCreator _simpleRectangularElementCreator =
			new Common.Static.SimpleRectangularElementCreator();

		private Common.Static.AttachedElementSupportingElementCreator _attachedElementSupportingElementCreator =
			new Common.Static.AttachedElementSupportingElementCreator("m_sDateRangeSelectorClientInstanceName");

		private Common.Static.TimeResolutionElementCreator _timeResolutionElementCreator =
			new Common.Static.TimeResolutionElementCreator();

		/// <summary>
		/// Null until SetFont is called, and the font and its color are written to the element only
		/// while this is non-null.
		/// </summary>
		private Font _font;
		private Color _fontColor;


		protected override string TypeName
		{
			get { return "VisuFbElemDateRangeSelector"; }
		}


		protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
		{
			_simpleRectangularElementCreator.SetVisualElementMembers(genericVisualElem);
			_attachedElementSupportingElementCreator.SetVisualElementMembers(genericVisualElem);
			_timeResolutionElementCreator.SetVisualElementMembers(genericVisualElem);

			// The color is written only together with a font, so a color passed with a null font
			// never reaches m_TextProperties.Font.
			if (_font != null) SetFont(genericVisualElem, "m_TextProperties.Font", _font, _fontColor);
		}
		
		/// <summary>
		/// Returns the same three helper instances the properties write to, in the order
		/// SetVisualElementMembers applies them.
		/// </summary>
		protected override IEnumerable<object> GetUnderlyingCreators()
		{
			return new object[]{
				this._simpleRectangularElementCreator,
				this._attachedElementSupportingElementCreator,
				this._timeResolutionElementCreator
			};
		}


		public System.Drawing.Rectangle Position
		{
			get { return _simpleRectangularElementCreator.Position; }
			set { _simpleRectangularElementCreator.Position = value; }
		}


		public string AttachedElementInstanceName
		{
			get { return _attachedElementSupportingElementCreator.AttachedElementInstanceName; }
			set { _attachedElementSupportingElementCreator.AttachedElementInstanceName = value; }
		}
		
		
		public VisuEnumResolution Resolution
		{
			get { return _timeResolutionElementCreator.Resolution; }
			set { _timeResolutionElementCreator.Resolution = value; }
		}


		/// <summary>
		/// Only stores the pair, and nothing reaches the element until SetVisualElementMembers
		/// runs; a later call replaces both values.
		/// </summary>
		public void SetFont(Font font, Color color)
		{
			_font = font;
			_fontColor = color;
		}
	}
}
