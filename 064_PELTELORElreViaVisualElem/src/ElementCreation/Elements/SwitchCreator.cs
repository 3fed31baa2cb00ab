/*
 * Builds one of several switch elements whose type name and background bitmap both depend on the
 * chosen switch type; the defaults are a push switch with the standard background. Three helpers
 * hold the boolean binding and position, the scaling mode and the switch behaviour.
 * SetVisualElementMembers runs the helpers first and then writes the bitmap ID. TypeName is
 * computed from _switchType each time it is read, so changing SwitchType also changes the type
 * name reported.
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
	internal sealed class SwitchCreator : Common.AbstractVisualElemCreator, ISwitchCreator
	{
		/// <summary>
		/// Both TypeName and the bitmap ID are built from this field, so the two name the same
		/// switch kind.
		/// </summary>
		private VisuEnumSwitchType _switchType = VisuEnumSwitchType.PushSwitch;
		private VisuEnumBackgroundImage _backgroundImage = VisuEnumBackgroundImage.Standard;
		private Common.Static.BooleanElementCreatorHelper _booleanElementCreatorHelper =
			new Common.Static.BooleanElementCreatorHelper("m_pVariable..pVariable");
		private Common.Static.ScalingElementCreatorHelper _scalingElementCreatorHelper =
			new Common.Static.ScalingElementCreatorHelper("m_BitmapInfo.m_nIsotropicType");
		private Common.Static.SwitchElementCreatorHelper _switchElementCreatorHelper =
			new Common.Static.SwitchElementCreatorHelper();
		
		protected override string TypeName
		{
			// The enum member's name is appended unchanged, so RockerSwitch gives
			// VisuFbElemRockerSwitch.
			get { return "VisuFbElem" + _switchType.ToString(); }
		}


		protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
		{
			_booleanElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_scalingElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_switchElementCreatorHelper.SetVisualElementMembers(genericVisualElem);

			// Maps each of the five listed switch types to its name; any other value leaves the
			// middle part empty, and the ID becomes Element-Switch--Standard with the default
			// background.
			string sSwitchType = "";
			switch (_switchType)
			{
				case VisuEnumSwitchType.DipSwitch:
					sSwitchType = "DipSwitch";
					break;
				case VisuEnumSwitchType.PowerSwitch:
					sSwitchType = "PowerSwitch";
					break;
				case VisuEnumSwitchType.PushSwitch:
					sSwitchType = "PushSwitch";
					break;
				case VisuEnumSwitchType.PushSwitchLed:
					sSwitchType = "PushSwitchLed";
					break;
				case VisuEnumSwitchType.RockerSwitch:
					sSwitchType = "RockerSwitch";
					break;
			}
			
			// For example, PushSwitchLed with the Standard background writes
			// Element-Switch-PushSwitchLed-Standard.
			SetVisualElementMember(genericVisualElem, "m_Background.m_stBitmapID", "Element-Switch-" + sSwitchType + "-" + _backgroundImage.ToString());
		}


		public VisuEnumSwitchType SwitchType
		{
			get { throw new System.Exception("Not yet implemented."); }
			set { _switchType = value; }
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


		/// <summary>
		/// Position is held by the boolean helper together with the variable, invisibility and
		/// tooltip expressions.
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
			// Returns the same three helpers, in the order SetVisualElementMembers applies them.
			return new object[] { _booleanElementCreatorHelper, _scalingElementCreatorHelper, _switchElementCreatorHelper };
		}
	}
}
