/*
 * Configures a text field visual element, then writes the settings into a GenericVisualElem when
 * the base class asks for them. The static position and the shadow type are kept in this class,
 * each with its own way of marking whether it was set. Border, fill colour, fill style, text
 * animation and general animation settings go through to helper objects. SetVisualElementMembers
 * runs the base class first, then writes the position and shadow type only if they were given,
 * then lets each helper write its members.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Animation;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static;


namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements
{
	// This is the implementation of the interface. Note that most of it is already done in the corresponding helper classes,
    // this file usually just delegates everything to the respective helper.
	internal sealed class TextfieldCreator : TextElementCreator, ITextfieldCreator2, ITextfieldCreator
	{
        #region ITextfieldCreator Members

        /// <summary>
        /// Rectangle is a struct that defaults to an empty rectangle at 0,0, so the flag below is
        /// what marks a position as really given.
        /// </summary>
        private Rectangle _position;
        private bool _bPositionSet;
        /// <summary>
        /// Get or set the current position
        /// </summary>
        public Rectangle Position
        {
            get { throw new Exception("Not yet implemented."); }
            // Storing a value also sets the flag, which makes SetVisualElementMembers write all
            // four position members.
            set
            {
                _position = value;
                _bPositionSet = true;
            }
        }

        // Delegate everything to the helpers (remember: helpers are composition, so we got instances of the helper here!)
        public Color FrameColor { get { return _borderedElementCreatorHelper.FrameColor; } set { _borderedElementCreatorHelper.FrameColor = value; } }
        public Color FrameColorAlarm { get { return _borderedElementCreatorHelper.FrameColorAlarm; } set { _borderedElementCreatorHelper.FrameColorAlarm = value; } }
        public int LineWidth { get { return _borderedElementCreatorHelper.LineWidth; } set { _borderedElementCreatorHelper.LineWidth = value; } }
        public VisuEnumPenStyle FrameAttributes { get { return _borderedElementCreatorHelper.FrameAttributes; } set { _borderedElementCreatorHelper.FrameAttributes = value; } }


        /// <summary>
        /// Color and ColorAlarm go to the colored helper, which writes them to the normal and alarm
        /// fill colour members.
        /// </summary>
        public Color Color { get { return _coloredElementCreatorHelper.Color; } set { _coloredElementCreatorHelper.Color = value; } }
        public Color ColorAlarm { get { return _coloredElementCreatorHelper.ColorAlarm; } set { _coloredElementCreatorHelper.ColorAlarm = value; } }


        public VisuEnumBrushStyle FillAttributes { get { return _filledElementCreatorHelper.FillAttributes; } set { _filledElementCreatorHelper.FillAttributes = value; } }

        /// <summary>
        /// Stores the value in _shadowType, whose initial -1 means that no shadow type has been
        /// chosen.
        /// </summary>
        public VisuEnumShadow ShadowType { get { throw new Exception("Not yet implemented."); } set { _shadowType = value; } }



        /// <summary>
        /// The style-based colours go to the same helpers as the plain colours above, so each
        /// helper decides how the two kinds are written.
        /// </summary>
        public INamedStyleColor StyleColor { get { return _coloredElementCreatorHelper.StyleColor; } set { _coloredElementCreatorHelper.StyleColor = value; } }
        public INamedStyleColor StyleColorAlarm { get { return _coloredElementCreatorHelper.StyleColorAlarm; } set { _coloredElementCreatorHelper.StyleColorAlarm = value; } }
        public INamedStyleColor StyleFrameColor { get { return _borderedElementCreatorHelper.StyleFrameColor; } set { _borderedElementCreatorHelper.StyleFrameColor = value; } }
        public INamedStyleColor StyleFrameColorAlarm { get { return _borderedElementCreatorHelper.StyleFrameColorAlarm; } set { _borderedElementCreatorHelper.StyleFrameColorAlarm = value; } }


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

        #endregion

        #region TextElementCreator members
        /// <summary>
        /// The element type name this creator gives to the TextElementCreator base class.
        /// </summary>
        protected override string TypeName { get { return "VisuFbElemTextfield"; } }

        /// <summary>
        /// Position and shadow are written only when they were set, so an unset value leaves that
        /// member of the element untouched.
        /// </summary>
        protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            base.SetVisualElementMembers(genericVisualElem);

            // set static position for textfield
            if (_bPositionSet)
            {
	            // Writes each component as an integer. For example, new Rectangle(10, 20, 100, 30)
	            // gives iX=10, iY=20, iWidth=100 and iHeight=30.
	            SetVisualElementMember(genericVisualElem, "m_StaticPosition.iX", _position.X);
				SetVisualElementMember(genericVisualElem, "m_StaticPosition.iY", _position.Y);
				SetVisualElementMember(genericVisualElem, "m_StaticPosition.iWidth", _position.Width);
				SetVisualElementMember(genericVisualElem, "m_StaticPosition.iHeight", _position.Height);
            }


            // shadow type. Only if the user has defined a shadow type
            if ((int)_shadowType >= 0)
                SetVisualElementMember(genericVisualElem, "m_ShadowType", _shadowType.ToString());


            // Delegate the other settings to the helpers (remember: helpers are composition, so we got instances of the helper here!)
            _borderedElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            // Only the bordered, colored, filled, text-animation and general animation helpers
            // write here.
            _coloredElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _filledElementCreatorHelper.SetVisualElementMembers(genericVisualElem);

            _animatedTextElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _animatedElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
        }
	    #endregion

        #region Implement creator helpers
        /// <summary>
        /// For a text field, normal and alarm border colours go to the dwFrameColor members of the
        /// NormalColors and AlarmColors groups.
        /// </summary>
        private BorderedElementCreatorHelper _borderedElementCreatorHelper = new BorderedElementCreatorHelper("m_StaticColors.NormalColors.dwFrameColor", "m_StaticColors.AlarmColors.dwFrameColor");
        /// <summary>
        /// Fill colours go to the dwFillColor members of the same two colour groups.
        /// </summary>
        private ColoredElementCreatorHelper _coloredElementCreatorHelper = new ColoredElementCreatorHelper("m_StaticColors.NormalColors.dwFillColor", "m_StaticColors.AlarmColors.dwFillColor");
        private FilledElementCreatorHelper _filledElementCreatorHelper = new FilledElementCreatorHelper();
        /// <summary>
        /// Starts at -1, a value the check in SetVisualElementMembers treats as unset. Any
        /// non-negative value is written through ToString, so a defined enum value goes out as its
        /// name.
        /// </summary>
        private VisuEnumShadow _shadowType = (VisuEnumShadow)(-1);
        private AnimatedTextElementCreatorHelper _animatedTextElementCreatorHelper = new AnimatedTextElementCreatorHelper();
        private AnimatedElementCreatorHelper _animatedElementCreatorHelper = new AnimatedElementCreatorHelper();

        protected override IEnumerable<Object> GetUnderlyingCreators()
        {
            // Returns a new array on each call holding all five helper instances, in the order
            // their fields are declared.
            return new Object[] { _borderedElementCreatorHelper, _coloredElementCreatorHelper, _filledElementCreatorHelper, _animatedTextElementCreatorHelper, _animatedElementCreatorHelper };
        }
        #endregion
    }
}
