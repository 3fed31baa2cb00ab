/*
 * Builds a lamp element of type VisuFbElemLamp from two helpers: one holds the bound variable,
 * invisibility, tooltip and position, and the other holds the scaling mode written to
 * m_BitmapInfo.m_nIsotropicType. Every property except the background image forwards to those
 * helpers; the background image is kept here. SetVisualElementMembers lets each helper write its
 * members and then writes the background bitmap ID.
 */
using System.Collections.Generic;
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
	internal sealed class LampCreator : Common.AbstractVisualElemCreator, ILampCreator
	{
		/// <summary>
		/// Starts as Standard, so a bitmap ID is written even when BackgroundImage is never set.
		/// </summary>
		private VisuEnumBackgroundImage _backgroundImage = VisuEnumBackgroundImage.Standard;
		private Common.Static.BooleanElementCreatorHelper _booleanElementCreatorHelper =
			new Common.Static.BooleanElementCreatorHelper("m_pVariable..pVariable");
		private Common.Static.ScalingElementCreatorHelper _scalingElementCreatorHelper =
			new Common.Static.ScalingElementCreatorHelper("m_BitmapInfo.m_nIsotropicType");
		
		protected override string TypeName
		{
			get { return "VisuFbElemLamp"; }
		}


		protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
		{
			_booleanElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_scalingElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			

			// The ID is the fixed prefix plus the enum value's name, so Standard gives
			// Element-Lamp-Lamp1-Standard, and renaming an enum member changes the ID that is
			// written.
			SetVisualElementMember(genericVisualElem, "m_Background.m_stBitmapID", "Element-Lamp-Lamp1-" + _backgroundImage.ToString());
		}


		public VisuEnumBackgroundImage BackgroundImage
		{
			get { throw new System.Exception("Not yet implemented."); }
			set { _backgroundImage = value; }
		}


		public string Variable
		{
			get { return _booleanElementCreatorHelper.Variable; }
			set { _booleanElementCreatorHelper.Variable = value; }
		}


		public string Invisible
		{
			get { return _booleanElementCreatorHelper.Invisible; }
			set { _booleanElementCreatorHelper.Invisible = value; }
		}


		public string Tooltip
		{
			get { return _booleanElementCreatorHelper.Tooltip; }
			set { _booleanElementCreatorHelper.Tooltip = value; }
		}


		/// <summary>
		/// Position is held by the boolean helper together with the variable, invisibility and
		/// tooltip, not in a separate field here.
		/// </summary>
		public System.Drawing.Rectangle Position
		{
			get { return _booleanElementCreatorHelper.Position; }
			set { _booleanElementCreatorHelper.Position = value; }
		}


		public VisuEnumIsotropicType ScaleType
		{
			get { return _scalingElementCreatorHelper.ScaleType; }
			set { _scalingElementCreatorHelper.ScaleType = value; }
		}


		protected override IEnumerable<object> GetUnderlyingCreators()
		{
			return new object[] { _booleanElementCreatorHelper, _scalingElementCreatorHelper };
		}
	}
}
