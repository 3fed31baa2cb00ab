using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Animation;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements
{
    /// <summary>
    /// Creator for elements of type "VisuFbElemSimple". The only state it holds itself is the
    /// static type. Every other property forwards to one of the helper objects below, so the value
    /// read back is whatever that helper stores.
    /// </summary>
    sealed class SimpleElemCreator : TextElementCreator, ISimpleElemCreator2
        , IRectangularElementCreator
        , IFilledElementCreator
        , IAnimatedElementCreator
        , IAnimatedRectangularElementCreator
        , IAnimatedTextElementCreator
        , IAnimatedBorderedElementCreator
        , IAnimatedColoredElementCreator
        , IAnimatedFilledElementCreator
        , IGradientElementCreator
    {
        #region Members

        /// <summary>
        /// -1 means "not set". Because the check in SetVisualElementMembers is 0 &lt;= (int)_type,
        /// any negative value, not only -1, keeps m_StaticType out of the written members.
        /// </summary>
        VisuEnumSimpleType _type = (VisuEnumSimpleType)(-1);

        RectangularElementCreatorHelper _rectangularElementCreatorHelper = new RectangularElementCreatorHelper();
        /// <summary>
        /// The two strings are the member paths written into the element for the normal and alarm
        /// border colours. LineCreator gives the same helper type different paths, so one helper
        /// type serves both element kinds.
        /// </summary>
        BorderedElementCreatorHelper _borderedElementCreatorHelper = new BorderedElementCreatorHelper(
            "m_StaticColors.NormalColors.dwFrameColor"
            , "m_StaticColors.AlarmColors.dwFrameColor");
        /// <summary>
        /// The fill colours go under the NormalColors and AlarmColors fill paths. Color,
        /// ColorAlarm, StyleColor and StyleColorAlarm are all held by this one helper.
        /// </summary>
        ColoredElementCreatorHelper _coloredElementCreatorHelper = new ColoredElementCreatorHelper(
            "m_StaticColors.NormalColors.dwFillColor"
            , "m_StaticColors.AlarmColors.dwFillColor");
        FilledElementCreatorHelper _filledElementCreatorHelper = new FilledElementCreatorHelper();
        GradientElementCreatorHelper _gradientElementCreatorHelper = new GradientElementCreatorHelper();

        AnimatedRectangularElementCreatorHelper _animatedRectangularElementCreatorHelper =
            new AnimatedRectangularElementCreatorHelper();
        AnimatedTextElementCreatorHelper _animatedTextElementCreatorHelper =
            new AnimatedTextElementCreatorHelper();
        AnimatedColoredElementCreatorHelper _animatedColoredElementCreatorHelper =
            new AnimatedColoredElementCreatorHelper();
        AnimatedFilledElementCreatorHelper _animatedFilledElementCreatorHelper =
            new AnimatedFilledElementCreatorHelper();
        AnimatedBorderedElementCreatorHelper _animatedBorderedElementCreatorHelper =
            new AnimatedBorderedElementCreatorHelper();
        AnimatedElementCreatorHelper _animatedElementCreatorHelper =
            new AnimatedElementCreatorHelper();

        #endregion Members

        #region Methods

        /// <summary>
        /// This is the same string the factory maps to SimpleElemCreator. Change both together, or
        /// creating this element by name stops working.
        /// </summary>
        protected override string TypeName
        {
            get { return "VisuFbElemSimple"; }
        }

        /// <summary>
        /// Writes the base-class members first, then the static type, then each helper's members in
        /// a fixed order.
        /// </summary>
        protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            base.SetVisualElementMembers(genericVisualElem);

            // Simple element members

            if (0 <= (int)_type)
            {
                // Reached only for a non-negative type. ToString writes the enum member's name
                // rather than its number. A non-negative value with no named member is written as
                // its digits.
                SetVisualElementMember(genericVisualElem, "m_StaticType", _type.ToString());
            }

            // Each helper writes only the members it holds. The bordered and colored helpers write
            // under the paths passed to their constructors.
            _rectangularElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _borderedElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _coloredElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _filledElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _gradientElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _animatedTextElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _animatedColoredElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _animatedElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
        }

        #endregion Methods

        #region ISimpleElemCreator Members

        /// <summary>
        /// Sets the static type of the element. CAUTION! If not set, no member will be generated in the vmm file but will be
        /// handled by default with 0 (Rectangle).
        /// </summary>
        /// <value>The type.</value>
        public VisuEnumSimpleType Type
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                // There is no range check here. Setting a negative value returns the element to
                // the "not set" state, and no m_StaticType is written.
                _type = value;
            }
        }

        /// <summary>
        /// Sets the static position.
        /// </summary>
        /// <value>The position.</value>
        public Rectangle Position
        {
            get
            {
                return _rectangularElementCreatorHelper.Position;
            }
            set
            {
                _rectangularElementCreatorHelper.Position = value;
            }
        }

        /// <summary>
        /// Held by the same helper as Position.
        /// </summary>
        public Point Center
        {
            get
            {
                return _rectangularElementCreatorHelper.Center;
            }
            set
            {
                _rectangularElementCreatorHelper.Center = value;
            }
        }

        /// <summary>
        /// Sets the static border color for a normal state of the element.
        /// </summary>
        /// <value>The color of the frame.</value>
        public Color FrameColor
        {
            get
            {
                return _borderedElementCreatorHelper.FrameColor;
            }
            set
            {
                _borderedElementCreatorHelper.FrameColor = value;
            }
        }

        /// <summary>
        /// Static border line color for an alarm state.
        /// </summary>
        /// <value>The color of the frame alarm.</value>
        public Color FrameColorAlarm
        {
            get
            {
                return _borderedElementCreatorHelper.FrameColorAlarm;
            }
            set
            {
                _borderedElementCreatorHelper.FrameColorAlarm = value;
            }
        }

        /// <summary>
        /// Static border line width.
        /// </summary>
        /// <value>Width of the line.</value>
        public int LineWidth
        {
            get
            {
                return _borderedElementCreatorHelper.LineWidth;
            }
            set
            {
                _borderedElementCreatorHelper.LineWidth = value;
            }
        }

        /// <summary>
        /// Static border line style.
        /// </summary>
        /// <value>The frame attributes.</value>
        public VisuEnumPenStyle FrameAttributes
        {
            get
            {
                return _borderedElementCreatorHelper.FrameAttributes;
            }
            set
            {
                _borderedElementCreatorHelper.FrameAttributes = value;
            }
        }

        /// <summary>
        /// Static fill color for a normal state.
        /// </summary>
        /// <value>The color.</value>
        public Color Color
        {
            get
            {
                return _coloredElementCreatorHelper.Color;
            }
            set
            {
                _coloredElementCreatorHelper.Color = value;
            }
        }

        /// <summary>
        /// Static fill color for an alarm state.
        /// </summary>
        /// <value>The color alarm.</value>
        public Color ColorAlarm
        {
            get
            {
                return _coloredElementCreatorHelper.ColorAlarm;
            }
            set
            {
                _coloredElementCreatorHelper.ColorAlarm = value;
            }
        }

        /// <summary>
        /// Static fill style.
        /// </summary>
        /// <value>The fill attributes.</value>
        public VisuEnumBrushStyle FillAttributes
        {
            get
            {
                return _filledElementCreatorHelper.FillAttributes;
            }
            set
            {
                _filledElementCreatorHelper.FillAttributes = value;
            }
        }

        /// <summary>
        /// Sets the static fill color for a normal state according to a style color.
        /// </summary>
        /// <value>The color of the style.</value>
        public INamedStyleColor StyleColor
        {
            get
            {
                return _coloredElementCreatorHelper.StyleColor;
            }
            set
            {
                _coloredElementCreatorHelper.StyleColor = value;
            }
        }

        /// <summary>
        /// Static fill color for an alarm state according to a style color.
        /// </summary>
        /// <value>The color of the style alarm.</value>
        public INamedStyleColor StyleColorAlarm
        {
            get
            {
                return _coloredElementCreatorHelper.StyleColorAlarm;
            }
            set
            {
                _coloredElementCreatorHelper.StyleColorAlarm = value;
            }
        }

        /// <summary>
        /// Sets the static border color for a normal state according to a style color.
        /// </summary>
        /// <value>The color of the style frame.</value>
        public INamedStyleColor StyleFrameColor
        {
            get
            {
                return _borderedElementCreatorHelper.StyleFrameColor;
            }
            set
            {
                _borderedElementCreatorHelper.StyleFrameColor = value;
            }
        }

        /// <summary>
        /// Static border line color for an alarm state according to a style color.
        /// </summary>
        /// <value>The color of the style frame alarm.</value>
        public INamedStyleColor StyleFrameColorAlarm
        {
            get
            {
                return _borderedElementCreatorHelper.StyleFrameColorAlarm;
            }
            set
            {
                _borderedElementCreatorHelper.StyleFrameColorAlarm = value;
            }
        }

        #endregion

        #region IAnimatedElementCreator Members

        /// <summary>
        /// Animated visibility expression.
        /// </summary>
        /// <value>The invisible expression.</value>
        public string InvisibleExpression
        {
            get
            {
                return _animatedElementCreatorHelper.InvisibleExpression;
            }
            set
            {
                _animatedElementCreatorHelper.InvisibleExpression = value;
            }
        }

        /// <summary>
        /// Expression for deactivating the user input.
        /// </summary>
        /// <value>The deactivate inputs expression.</value>
        public string DeactivateInputsExpression
        {
            get
            {
                return _animatedElementCreatorHelper.DeactivateInputsExpression;
            }
            set
            {
                _animatedElementCreatorHelper.DeactivateInputsExpression = value;
            }
        }

        #endregion

        #region IAnimatedRectangularElementCreator Members

        /// <summary>
        /// This property and the seven after it store their expression strings unchanged in the
        /// animated rectangular helper. No parsing or checking is done here.
        /// </summary>
        public string AbsoluteMovementX
        {
            get
            {
                return _animatedRectangularElementCreatorHelper.AbsoluteMovementX;
            }
            set
            {
                _animatedRectangularElementCreatorHelper.AbsoluteMovementX = value;
            }
        }

        public string AbsoluteMovementY
        {
            get
            {
                return _animatedRectangularElementCreatorHelper.AbsoluteMovementY;
            }
            set
            {
                _animatedRectangularElementCreatorHelper.AbsoluteMovementY = value;
            }
        }

        public string AbsoluteMovementRotation
        {
            get
            {
                return _animatedRectangularElementCreatorHelper.AbsoluteMovementRotation;
            }
            set
            {
                _animatedRectangularElementCreatorHelper.AbsoluteMovementRotation = value;
            }
        }

        public string AbsoluteMovementScaling
        {
            get
            {
                return _animatedRectangularElementCreatorHelper.AbsoluteMovementScaling;
            }
            set
            {
                _animatedRectangularElementCreatorHelper.AbsoluteMovementScaling = value;
            }
        }

        public string RelativeMovementTopLeftX
        {
            get
            {
                return _animatedRectangularElementCreatorHelper.RelativeMovementTopLeftX;
            }
            set
            {
                _animatedRectangularElementCreatorHelper.RelativeMovementTopLeftX = value;
            }
        }

        public string RelativeMovementTopLeftY
        {
            get
            {
                return _animatedRectangularElementCreatorHelper.RelativeMovementTopLeftY;
            }
            set
            {
                _animatedRectangularElementCreatorHelper.RelativeMovementTopLeftY = value;
            }
        }

        public string RelativeMovementBottomRightX
        {
            get
            {
                return _animatedRectangularElementCreatorHelper.RelativeMovementBottomRightX;
            }
            set
            {
                _animatedRectangularElementCreatorHelper.RelativeMovementBottomRightX = value;
            }
        }

        public string RelativeMovementBottomRightY
        {
            get
            {
                return _animatedRectangularElementCreatorHelper.RelativeMovementBottomRightY;
            }
            set
            {
                _animatedRectangularElementCreatorHelper.RelativeMovementBottomRightY = value;
            }
        }

        #endregion

        #region IAnimatedTextElementCreator Members

        /// <summary>
        /// Sets the an expression for dynamic text for the element.
        /// </summary>
        /// <value>The text variable expression.</value>
        public string TextVariableExpression
        {
            get
            {
                return _animatedTextElementCreatorHelper.TextVariableExpression;
            }
            set
            {
                _animatedTextElementCreatorHelper.TextVariableExpression = value;
            }
        }

        /// <summary>
        /// Sets an expression for a dynamic tooltip for the element.
        /// </summary>
        /// <value>The tooltip variable expression.</value>
        public string TooltipVariableExpression
        {
            get
            {
                return _animatedTextElementCreatorHelper.TooltipVariableExpression;
            }
            set
            {
                _animatedTextElementCreatorHelper.TooltipVariableExpression = value;
            }
        }

        /// <summary>
        /// Specifies a text list by its name. CAUTION! 
        /// A reference to that text list object is defined by the element automatically.
        /// It is the user's responsibility to ensure that the textlist exists and does contain useful texts.
        /// </summary>
        /// <value>The textlist.</value>
        public string Textlist
        {
            get
            {
                return _animatedTextElementCreatorHelper.Textlist;
            }
            set
            {
                _animatedTextElementCreatorHelper.Textlist = value;
            }
        }

        /// <summary>
        /// Specifies an expression which returns the index of the text from the selected string list to display as dynamic text. CAUTION! 
        /// The text list member defines the text list to use, the user is responsible to ensure that the text list contains
        /// the text at the specified position.
        /// </summary>
        /// <value>The index of the text.</value>
        public string TextIndex
        {
            get
            {
                return _animatedTextElementCreatorHelper.TextIndex;
            }
            set
            {
                _animatedTextElementCreatorHelper.TextIndex = value;
            }
        }

        /// <summary>
        /// Specifies an expression which returns the index of the text from the selected string list to display as a
        /// dynamic tooltip. CAUTION! The text list member defines the text list to use, the user is responsible to ensure
        /// that the text list contains the text at the specified position.
        /// </summary>
        /// <value>The index of the tooltip.</value>
        public string TooltipIndex
        {
            get
            {
                return _animatedTextElementCreatorHelper.TooltipIndex;
            }
            set
            {
                _animatedTextElementCreatorHelper.TooltipIndex = value;
            }
        }

        /// <summary>
        /// Specifies an expression which returns the name of the font used for display of the elements dynamic text.
        /// </summary>
        /// <value>The name of the font.</value>
        public string FontNameExpression
        {
            get
            {
                return _animatedTextElementCreatorHelper.FontNameExpression;
            }
            set
            {
                _animatedTextElementCreatorHelper.FontNameExpression = value;
            }
        }

        /// <summary>
        /// Specifies an expression returning the height of the font used for display of the elements dynamic text.
        /// </summary>
        /// <value>The height of the font.</value>
        public string FontHeightExpression
        {
            get
            {
                return _animatedTextElementCreatorHelper.FontHeightExpression;
            }
            set
            {
                _animatedTextElementCreatorHelper.FontHeightExpression = value;
            }
        }

        /// <summary>
        /// Specifies an expression returning the flags of the font used for display of the elements dynamic text.
        /// </summary>
        /// <value>The font flags.</value>
        public string FontFlagsExpression
        {
            get
            {
                return _animatedTextElementCreatorHelper.FontFlagsExpression;
            }
            set
            {
                _animatedTextElementCreatorHelper.FontFlagsExpression = value;
            }
        }

        /// <summary>
        /// An expression.
        /// </summary>
        /// <value>The char set expression.</value>
        public string CharSetExpression
        {
            get
            {
                return _animatedTextElementCreatorHelper.CharSetExpression;
            }
            set
            {
                _animatedTextElementCreatorHelper.CharSetExpression = value;
            }
        }

        /// <summary>
        /// Specifies an expression returning the color of the font used for display of the elements dynamic text.
        /// </summary>
        /// <value>The color of the font.</value>
        public string FontColorExpression
        {
            get
            {
                return _animatedTextElementCreatorHelper.FontColorExpression;
            }
            set
            {
                _animatedTextElementCreatorHelper.FontColorExpression = value;
            }
        }

        #endregion

        #region IAnimatedBorderedElementCreator Members

        /// <summary>
        /// Dynamic border line width.
        /// </summary>
        /// <value>The width of the line expression.</value>
        public string LineWidthExpression
        {
            get
            {
                return _animatedBorderedElementCreatorHelper.LineWidthExpression;
            }
            set
            {
                _animatedBorderedElementCreatorHelper.LineWidthExpression = value;
            }
        }

        /// <summary>
        /// An expression returning the border line color for a normal state.
        /// </summary>
        /// <value>The color of the frame expression.</value>
        public string FrameColorExpression
        {
            get
            {
                return _animatedBorderedElementCreatorHelper.FrameColorExpression;
            }
            set
            {
                _animatedBorderedElementCreatorHelper.FrameColorExpression = value;
            }
        }

        /// <summary>
        /// An expression returning the border line color for an alarm state.
        /// </summary>
        /// <value>The color of the frame alarm expression.</value>
        public string FrameColorAlarmExpression
        {
            get
            {
                return _animatedBorderedElementCreatorHelper.FrameColorAlarmExpression;
            }
            set
            {
                _animatedBorderedElementCreatorHelper.FrameColorAlarmExpression = value;
            }
        }

        /// <summary>
        /// An expression returning the border line style.
        /// </summary>
        /// <value>The frame attributes expression.</value>
        public string FrameAttributesExpression
        {
            get
            {
                return _animatedBorderedElementCreatorHelper.FrameAttributesExpression;
            }
            set
            {
                _animatedBorderedElementCreatorHelper.FrameAttributesExpression = value;
            }
        }

        #endregion

        #region IAnimatedColoredElementCreator Members

        /// <summary>
        /// An expression returning a toggle color for the element.
        /// If the expression is true, the element will use the toggle color instead of the value of .ColorExpression.
        /// </summary>
        /// <value>The color of the toggle.</value>
        public string ToggleColorExpression
        {
            get
            {
                return _animatedColoredElementCreatorHelper.ToggleColorExpression;
            }
            set
            {
                _animatedColoredElementCreatorHelper.ToggleColorExpression = value;
            }
        }

        /// <summary>
        /// An expression returning the fill color for a normal state.
        /// </summary>
        /// <value>The color expression.</value>
        public string ColorExpression
        {
            get
            {
                return _animatedColoredElementCreatorHelper.ColorExpression;
            }
            set
            {
                _animatedColoredElementCreatorHelper.ColorExpression = value;
            }
        }

        /// <summary>
        /// An expression returning the fill color for an alarm state.
        /// </summary>
        /// <value>The color alarm expression.</value>
        public string ColorAlarmExpression
        {
            get
            {
                return _animatedColoredElementCreatorHelper.ColorAlarmExpression;
            }
            set
            {
                _animatedColoredElementCreatorHelper.ColorAlarmExpression = value;
            }
        }

        #endregion

        #region IAnimatedFilledElementCreator Members

        /// <summary>
        /// An expression returning the fill style.
        /// </summary>
        /// <value>The fill attributes expression.</value>
        public string FillAttributesExpression
        {
            get
            {
                return _animatedFilledElementCreatorHelper.FillAttributesExpression;
            }
            set
            {
                _animatedFilledElementCreatorHelper.FillAttributesExpression = value;
            }
        }

        #endregion

        #region IGradientElementCreator Members

        /// <summary>
        /// Determines weather to use a gradient as background or not.
        /// </summary>
        /// <value><c>true</c> if [use gradient]; otherwise, <c>false</c>.</value>
        public bool UseGradient
        {
            get
            {
                return _gradientElementCreatorHelper.UseGradient;
            }
            set
            {
                _gradientElementCreatorHelper.UseGradient = value;
            }
        }

        /// <summary>
        /// Sets the gradient to use as background.
        /// </summary>
        /// <value>The gradient.</value>
        public GradientView Gradient
        {
            get
            {
                return _gradientElementCreatorHelper.Gradient;
            }
            set
            {
                _gradientElementCreatorHelper.Gradient = value;
            }
        }

        #endregion

        #region IElementCreatorBase Members

        /// <summary>
        /// Keep this list in step with the helper fields above. It is how the base class gets the
        /// full set of helpers this creator owns.
        /// </summary>
        protected override IEnumerable<object> GetUnderlyingCreators()
        {
            // A new array is built on each call, so a caller that changes it does not change the
            // set held here.
            return new object[] {
                    _rectangularElementCreatorHelper
                    , _borderedElementCreatorHelper
                    , _coloredElementCreatorHelper
                    , _filledElementCreatorHelper
                    , _gradientElementCreatorHelper
                    , _animatedRectangularElementCreatorHelper
                    , _animatedTextElementCreatorHelper
                    , _animatedColoredElementCreatorHelper
                    , _animatedFilledElementCreatorHelper
                    , _animatedBorderedElementCreatorHelper
                    , _animatedElementCreatorHelper
                    };
        }

        #endregion
    }
}
