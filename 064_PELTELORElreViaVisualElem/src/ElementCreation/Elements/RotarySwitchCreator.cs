/*
 * Builds a rotary switch element of type VisuFbElemRotarySwitch from three helpers, for the
 * boolean binding and position, the scaling mode and the switch behaviour, plus a few values kept
 * here. SetVisualElementMembers runs the helpers in turn and then writes the background bitmap ID.
 * It then writes the color-change flag and the orientation, but only if their setters were ever
 * called. All other properties forward to the helpers, so their state lives there.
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
	internal sealed class RotarySwitchCreator : Common.AbstractVisualElemCreator, IRotarySwitchCreator
	{
		private VisuEnumBackgroundImage _backgroundImage = VisuEnumBackgroundImage.Standard;
		private VisuEnumRotarySwitchOrientation _orientation;
		/// <summary>
		/// Paired with _bColorchangeSet: false is both the default and a real value, so only the
		/// flag tells an explicit false apart from never set.
		/// </summary>
		private bool _colorchange;
		private bool _bColorchangeSet;
		/// <summary>
		/// Set by the Orientation setter so that an orientation is written only when one was
		/// chosen; otherwise m_ElemDirection is not written.
		/// </summary>
		private bool _bOrientationSet;

		private Common.Static.BooleanElementCreatorHelper _booleanElementCreatorHelper =
			new Common.Static.BooleanElementCreatorHelper("m_pVariable..pVariable");
		private Common.Static.ScalingElementCreatorHelper _scalingElementCreatorHelper =
			new Common.Static.ScalingElementCreatorHelper("m_BitmapInfo.m_nIsotropicType");
		private Common.Static.SwitchElementCreatorHelper _switchElementCreatorHelper =
			new Common.Static.SwitchElementCreatorHelper();
		
		protected override string TypeName
		{
			get { return "VisuFbElemRotarySwitch"; }
		}


		protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
		{
			_booleanElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_scalingElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_switchElementCreatorHelper.SetVisualElementMembers(genericVisualElem);	
		
			// With the default background this writes Element-Switch-RotarySwitch-Standard; the
			// suffix is the enum member's name.
			SetVisualElementMember(genericVisualElem, "m_Background.m_stBitmapID", "Element-Switch-RotarySwitch-" + _backgroundImage.ToString());
			
			// A member whose flag is unset is not written, so setting the property once is what
			// makes this creator write it.
			if (_bColorchangeSet) SetVisualElementMember(genericVisualElem, "m_bColorChange", _colorchange);
			if (_bOrientationSet) SetVisualElementMember(genericVisualElem, "m_ElemDirection", _orientation);
		}


		public VisuEnumRotarySwitchOrientation Orientation
		{
			get { throw new System.Exception("Not yet implemented."); }
			// Setting any value, even the enum default, marks the orientation as set.
			set { _bOrientationSet = true; _orientation = value; }
		}
		
		public bool Colorchange
		{
			get { throw new System.Exception("Not yet implemented."); }
			set { _bColorchangeSet = true; _colorchange = value; }
		}

		public VisuEnumBackgroundImage BackgroundImage
		{
			get { throw new System.Exception("Not yet implemented."); }
			set { _backgroundImage = value; }
		}
		
		public VisuEnumSwitchBehaviour SwitchBehaviour
		{
			get { return _switchElementCreatorHelper.SwitchBehaviour; }
			set { _switchElementCreatorHelper.SwitchBehaviour = value; }
		}


		public string DeactivateInputs
		{
			get { return _switchElementCreatorHelper.DeactivateInputs; }
			set { _switchElementCreatorHelper.DeactivateInputs = value; }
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
			// Returns the same three helpers, in the same order as SetVisualElementMembers applies
			// them.
			return new object[] { _booleanElementCreatorHelper, _scalingElementCreatorHelper, _switchElementCreatorHelper };
		}
	}
}
