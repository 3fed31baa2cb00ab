/*
 * Configures a frame visual element, one that embeds other visualizations, before the element is
 * created, and writes those settings into a GenericVisualElem when the base class asks for them.
 * Most properties pass straight through to helper objects that each own one aspect, such as
 * clipping, scaling, position, border, text and colour animation. The class itself keeps the list
 * of contained visualizations, per-visualization parameter values and the switch-frame variable.
 * SetContainedVisualizations must run before SetVisualizationParameter, because parameters are
 * addressed by their index in that list. SetVisualElementMembers then writes everything in one
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Animation;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements
{
    // This is the implementation of the interface. Note that most of it is already done in the corresponding helper classes,
    // this file usually just delegates everything to the respective helper.
	internal sealed class FrameCreator : TextElementCreator, IFrameCreator3, IFrameCreator2, IFrameCreator
	{       
        #region IFrameCreator Members
        /// <summary>
        /// Maps a member path of the form m_References.pReferences.[index].name to the value passed
        /// in; the value is kept as given, and only the first value stored for a path is kept.
        /// </summary>
        private Dictionary<String, String> _htFrameParameters = new Dictionary<String, String>();
        /// <summary>
        /// Stays null until SetContainedVisualizations is called; the position of each name in this
        /// array is the index used in parameter paths.
        /// </summary>
        private String[] _stsNewVisus;
        /// <summary>
        /// Stored only so it can be passed on with the visualization list in
        /// SetVisualElementMembers.
        /// </summary>
        private int _nProjectHandle;
        private Guid _gdUsingApplication;
        /// <summary>
        /// Stays null until set, and SetVisualElementMembers writes nothing for it while null.
        /// </summary>
        private String _stSwitchFrameVariable;


        // Delegate everything to the helpers (remember: helpers are composition, so we got instances of the helper here!)
        public System.Drawing.Rectangle Position { get { return _rectangularElementCreatorHelper.Position; } set { _rectangularElementCreatorHelper.Position = value; } }
        /// <summary>
        /// Position and Center are stored in the same rectangular helper, which writes them later.
        /// </summary>
        public Point Center { get { return _rectangularElementCreatorHelper.Center; } set { _rectangularElementCreatorHelper.Center = value; } }

        /// <summary>
        /// Both ScaleType and ScaleTypeExtended go to one scaling helper, which was built with the
        /// member name m_nIsotropicType.
        /// </summary>
        public VisuEnumIsotropicType ScaleType { get { return _scalingElementCreatorHelper.ScaleType; } set { _scalingElementCreatorHelper.ScaleType = value; } }

        /// <summary>
        /// Clipping and ShowFrame go to the clipping helper, which writes them to m_bClip and
        /// m_bDrawFrame.
        /// </summary>
        public bool Clipping { get { return _clippingElementCreatorHelper.Clipping; } set { _clippingElementCreatorHelper.Clipping = value; } }
        public bool ShowFrame  { get { return _clippingElementCreatorHelper.ShowFrame; } set { _clippingElementCreatorHelper.ShowFrame = value; } }

        public int LineWidth { get { return _borderedElementCreatorHelper.LineWidth; } set { _borderedElementCreatorHelper.LineWidth = value; } }
        public Color FrameColor { get { return _borderedElementCreatorHelper.FrameColor; } set { _borderedElementCreatorHelper.FrameColor = value; } }
        public Color FrameColorAlarm { get { return _borderedElementCreatorHelper.FrameColorAlarm; } set { _borderedElementCreatorHelper.FrameColorAlarm = value; } }
        public VisuEnumPenStyle FrameAttributes { get { return _borderedElementCreatorHelper.FrameAttributes; } set { _borderedElementCreatorHelper.FrameAttributes = value; } }

        /// <summary>
        /// Returns the stored array itself, not a copy, so it is null until
        /// SetContainedVisualizations has been called.
        /// </summary>
        public String[] ContainedVisualizations { get{ return _stsNewVisus;} }
 
        /// <summary>
        /// Only records the values; nothing reaches the element until SetVisualElementMembers runs.
        /// A second call replaces the list but keeps parameter entries already stored, and those
        /// entries still use indices from the earlier list.
        /// </summary>
        public void SetContainedVisualizations(String[] stsNewVisus, int nProjectHandle, Guid gdUsingApplication)
        {
            _stsNewVisus = stsNewVisus;
            _nProjectHandle = nProjectHandle;
            _gdUsingApplication = gdUsingApplication;
        }

        /// <summary>
        /// Looks up stVisuName in the contained list ignoring case and stores the value under a
        /// path built from the index of the first match. For example, with the list
        /// {"Main","Detail"}, the call ("detail", "Speed", "5") finds index 1 and stores "5" under
        /// m_References.pReferences.[1].Speed.
        /// </summary>
        public void SetVisualizationParameter(String stVisuName, String stParameterName, String stValue)
        {
            int nIndex = 0;
            bool bFound = false;
            if (_stsNewVisus != null)
            {
                while (!bFound && nIndex < _stsNewVisus.Length)
                {
                    if (stVisuName.Equals(_stsNewVisus[nIndex], StringComparison.OrdinalIgnoreCase))
                        bFound = true;
                    else
                        nIndex++;
                }
            }
            // Thrown when the list is null or holds no matching name, so
            // SetContainedVisualizations has to be called first.
            if (!bFound)
                throw new ArgumentException(string.Format(Strings.VisuNotFound_Error, stVisuName));

            // stParameterName is placed into the path unchanged, so it must already name a member
            // of the referenced visualization.
            String st = String.Format("m_References.pReferences.[{0}].{1}", nIndex, stParameterName);
            // Some parameters are overwritten by the visualization development environment. Therefore our values are overwritten. 
            // We keep them to allow at least compilation...
            if (!_htFrameParameters.ContainsKey(st))
                _htFrameParameters.Add(st, stValue);
        }
        public String SwitchFrameVariable { get { throw new Exception("Not yet implemented."); } set { _stSwitchFrameVariable = value; } }

        public INamedStyleColor StyleFrameColor { get { return _borderedElementCreatorHelper.StyleFrameColor; } set { _borderedElementCreatorHelper.StyleFrameColor = value; } }
        public INamedStyleColor StyleFrameColorAlarm { get { return _borderedElementCreatorHelper.StyleFrameColorAlarm; } set { _borderedElementCreatorHelper.StyleFrameColorAlarm = value; } }

        public VisuEnumIsotropicTypeExtended ScaleTypeExtended { get { return _scalingElementCreatorHelper.ScaleTypeExtended; } set { _scalingElementCreatorHelper.ScaleTypeExtended = value; } }


        public string InvisibleExpression { get { return _animatedElementCreatorHelper.InvisibleExpression; } set { _animatedElementCreatorHelper.InvisibleExpression = value; } }
        public string DeactivateInputsExpression { get { return _animatedElementCreatorHelper.DeactivateInputsExpression; } set { _animatedElementCreatorHelper.DeactivateInputsExpression = value; } }


        public string TextVariableExpression { get { return _animatedTextElementCreatorHelper.TextVariableExpression; } set { _animatedTextElementCreatorHelper.TextVariableExpression = value; } }
        public string TooltipVariableExpression { get { return _animatedTextElementCreatorHelper.TooltipVariableExpression; } set { _animatedTextElementCreatorHelper.TooltipVariableExpression = value; } }
        public string Textlist { get { return _animatedTextElementCreatorHelper.Textlist; } set { _animatedTextElementCreatorHelper.Textlist = value; } }
        public string TextIndex { get { return _animatedTextElementCreatorHelper.TextIndex; } set { _animatedTextElementCreatorHelper.TextIndex = value; } }
        public string TooltipIndex { get { return _animatedTextElementCreatorHelper.TooltipIndex; } set { _animatedTextElementCreatorHelper.TooltipIndex = value; } }
        public string FontNameExpression { get { return _animatedTextElementCreatorHelper.FontNameExpression; } set { _animatedTextElementCreatorHelper.FontNameExpression = value; } }
        public string FontHeightExpression { get { return _animatedTextElementCreatorHelper.FontHeightExpression; } set { _animatedTextElementCreatorHelper.FontHeightExpression = value; } }
        public string FontFlagsExpression { get { return _animatedTextElementCreatorHelper.FontFlagsExpression; } set { _animatedTextElementCreatorHelper.FontFlagsExpression = value; } }
        public string CharSetExpression { get { return _animatedTextElementCreatorHelper.CharSetExpression; } set { _animatedTextElementCreatorHelper.CharSetExpression = value; } }
        public string FontColorExpression { get { return _animatedTextElementCreatorHelper.FontColorExpression; } set { _animatedTextElementCreatorHelper.FontColorExpression = value; } }


        public string LineWidthExpression { get { return _animatedBorderedElementCreatorHelper.LineWidthExpression; } set { _animatedBorderedElementCreatorHelper.LineWidthExpression = value; } }
        public string FrameColorExpression { get { return _animatedBorderedElementCreatorHelper.FrameColorExpression; } set { _animatedBorderedElementCreatorHelper.FrameColorExpression = value; } }
        public string FrameColorAlarmExpression { get { return _animatedBorderedElementCreatorHelper.FrameColorAlarmExpression; } set { _animatedBorderedElementCreatorHelper.FrameColorAlarmExpression = value; } }
        public string FrameAttributesExpression { get { return _animatedBorderedElementCreatorHelper.FrameAttributesExpression; } set { _animatedBorderedElementCreatorHelper.FrameAttributesExpression = value; } }


        public string ToggleColorExpression { get { return _animatedColoredElementCreatorHelper.ToggleColorExpression; } set { _animatedColoredElementCreatorHelper.ToggleColorExpression = value; } }
        public string ColorExpression { get { return _animatedColoredElementCreatorHelper.ColorExpression; } set { _animatedColoredElementCreatorHelper.ColorExpression = value; } }
        public string ColorAlarmExpression { get { return _animatedColoredElementCreatorHelper.ColorAlarmExpression; } set { _animatedColoredElementCreatorHelper.ColorAlarmExpression = value; } }

        #endregion


        #region TextElementCreator Members
        /// <summary>
        /// The element type name this creator gives to the TextElementCreator base class.
        /// </summary>
        protected override string TypeName { get { return "VisuFbFrame"; } }

        /// <summary>
        /// Runs the base class first, then sets the contained visualizations, then writes the
        /// stored parameter paths, then the switch variable, and finally lets each helper write its
        /// own members.
        /// </summary>
        protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            base.SetVisualElementMembers(genericVisualElem);

            // Set of contained visualizations
            IVisualFrameInfo visuFrameInfo = genericVisualElem.FrameInformation;
            // The contained list is applied only when the frame info supports IVisualFrameInfo3.
            // Otherwise the list is not set, but the parameter paths below are still written.
            if (visuFrameInfo is IVisualFrameInfo3)
            {
                IVisualFrameInfo3 visuFrameInfoExtended = (IVisualFrameInfo3)visuFrameInfo;
                if (_stsNewVisus != null)
                    visuFrameInfoExtended.SetContainedVisualizations(_stsNewVisus, _nProjectHandle, _gdUsingApplication);
            }

            // Writes each stored parameter as a plain member assignment, using the key as the
            // member path.
            foreach (KeyValuePair<String, String> pair in _htFrameParameters)
                SetVisualElementMember(genericVisualElem, pair.Key, pair.Value);

            // Writes the variable as a string into the IntValue member of m_pSwitchFrameVariable.
            if (_stSwitchFrameVariable != null)
                SetVisualElementMember(genericVisualElem, "m_pSwitchFrameVariable..IntValue", _stSwitchFrameVariable);

            
            // These helpers write into the same element one after another, each filling the member
            // names it was built with.
            _clippingElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _scalingElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _rectangularElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _borderedElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _animatedTextElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _animatedColoredElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _animatedElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
        }
        #endregion

        #region Implement creator helpers
        /// <summary>
        /// Each helper receives the member paths of this element type, so the same helper class can
        /// target members with different names in other elements.
        /// </summary>
        private ClippingElementCreatorHelper _clippingElementCreatorHelper = new ClippingElementCreatorHelper("m_bClip", "m_bDrawFrame");
        private ScalingElementCreatorHelper _scalingElementCreatorHelper = new ScalingElementCreatorHelper("m_nIsotropicType");
        private RectangularElementCreatorHelper _rectangularElementCreatorHelper = new RectangularElementCreatorHelper();
        /// <summary>
        /// For a frame, the border colours go to m_StaticColors.dwNormalColor and
        /// m_StaticColors.dwAlarmColor.
        /// </summary>
        private BorderedElementCreatorHelper _borderedElementCreatorHelper = new BorderedElementCreatorHelper("m_StaticColors.dwNormalColor", "m_StaticColors.dwAlarmColor");
        private AnimatedTextElementCreatorHelper _animatedTextElementCreatorHelper = new AnimatedTextElementCreatorHelper();
        private AnimatedColoredElementCreatorHelper _animatedColoredElementCreatorHelper = new AnimatedColoredElementCreatorHelper();
        private AnimatedBorderedElementCreatorHelper _animatedBorderedElementCreatorHelper = new AnimatedBorderedElementCreatorHelper();
        private AnimatedElementCreatorHelper _animatedElementCreatorHelper = new AnimatedElementCreatorHelper();

        /// <summary>
        /// Returns a new array on each call that holds all eight helper instances, in the order
        /// their fields are declared.
        /// </summary>
        protected override IEnumerable<Object> GetUnderlyingCreators()
        {
            return new Object[] { _clippingElementCreatorHelper, _scalingElementCreatorHelper, _rectangularElementCreatorHelper, _borderedElementCreatorHelper, _animatedTextElementCreatorHelper, _animatedColoredElementCreatorHelper, _animatedBorderedElementCreatorHelper, _animatedElementCreatorHelper };
        }
        #endregion
    }
}
