using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Animation;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements
{
    /// <summary>
    /// Creator for elements of type "VisuFbElemLine". Position, colours, text and visibility
    /// animation go through helpers. Width, pen style and line direction are kept in fields on this
    /// class and written directly.
    /// </summary>
    sealed class LineCreator : TextElementCreator, ILineCreator2
        , IRectangularElementCreator
        , ITextElementCreator
        , IAnimatedElementCreator
        , IAnimatedTextElementCreator
        , IAnimatedColoredElementCreator
    {
        /// <summary>
        /// 1 is only the stored default. No width member is written until the LineWidth setter sets
        /// _bLineWidthSet, so an element with no width set gets no _StaticLineWidth member at all.
        /// </summary>
        private int _iLineWidth = 1;
        private bool _bLineWidthSet = false;

        /// <summary>
        /// -1 means "not set". Any negative value keeps _StaticPenStyle out of the written members.
        /// </summary>
        private VisuEnumPenStyle _lineStyle = (VisuEnumPenStyle)(-1);

        /// <summary>
        /// A separate flag is needed because false is both the default and a valid value. Setting
        /// FromTopLeft to false still writes false, while leaving it unset writes nothing.
        /// </summary>
        private bool _bFromTopLeft = false;
        private bool _bFromTopLeftSet = false;

        RectangularElementCreatorHelper _rectangularElementCreatorHelper =
            new RectangularElementCreatorHelper();
        /// <summary>
        /// This is the same helper type as in SimpleElemCreator, but with the line's member paths.
        /// Color and ColorAlarm are therefore written to dwNormalColor and dwAlarmColor rather than
        /// to a fill or frame colour.
        /// </summary>
        ColoredElementCreatorHelper _coloredElementCreatorHelper =
            new ColoredElementCreatorHelper(
                "m_StaticColors.dwNormalColor"
                , "m_StaticColors.dwAlarmColor");
        AnimatedTextElementCreatorHelper _animatedTextElementCreatorHelper =
            new AnimatedTextElementCreatorHelper();
        AnimatedColoredElementCreatorHelper _animatedColoredElementCreatorHelper =
            new AnimatedColoredElementCreatorHelper();
        AnimatedElementCreatorHelper _animatedElementCreatorHelper =
            new AnimatedElementCreatorHelper();

        /// <summary>
        /// This is the same string the factory maps to LineCreator. Change both together.
        /// </summary>
        protected override string TypeName
        {
            get { return "VisuFbElemLine"; }
        }

        /// <summary>
        /// Unlike SimpleElemCreator, the helpers write first and the line's own members come last.
        /// Each line member is written only when it was set.
        /// </summary>
        protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
        {
            base.SetVisualElementMembers(genericVisualElem);

            _rectangularElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _coloredElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _animatedTextElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _animatedColoredElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _animatedElementCreatorHelper.SetVisualElementMembers(genericVisualElem);

            // Line element members

            if (_bLineWidthSet)
            {
                // Written as an int with no range check, so a width of 0 or a negative width set
                // through LineWidth is written as given.
                SetVisualElementMember(genericVisualElem
                    , "m_StaticElementLook._StaticLineWidth", _iLineWidth);
            }

            if (0 <= (int)_lineStyle)
            {
                // Written as the pen style's enum name, not its number.
                SetVisualElementMember(genericVisualElem
                    , "m_StaticElementLook._StaticPenStyle", _lineStyle.ToString());
            }

            if (_bFromTopLeftSet)
            {
                // Written as a bool.
                SetVisualElementMember(genericVisualElem
                    , "m_StaticElementLook._bLineFromTopLeft", _bFromTopLeft);
            }
        }

        #region ILineElementCreator Members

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
        /// Static color for a normal state.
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
        /// Static color for an alarm state.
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
        /// Static line width.
        /// </summary>
        /// <value>Width of the line.</value>
        public int LineWidth
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _iLineWidth = value;
                // Setting this flag is what makes the width appear in the output, even when the
                // value equals the default of 1.
                _bLineWidthSet = true;
            }
        }

        /// <summary>
        /// Static line style.
        /// </summary>
        /// <value>The line style.</value>
        public VisuEnumPenStyle LineStyle
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                // A negative value returns the style to "not set".
                _lineStyle = value;
            }
        }

        /// <summary>
        /// Determines weather the endpoint of the line is the upper left corner of the element or not.
        /// </summary>
        /// <value><c>true</c> if [from top left]; otherwise, <c>false</c>.</value>
        public bool FromTopLeft
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                _bFromTopLeft = value;
                // Marks the direction as set, so that false is written too.
                _bFromTopLeftSet = true;
            }
        }

        /// <summary>
        /// Sets the static fill color for a normal state according to a style color.
        /// </summary>
        /// <value>The color of the style.</value>
        public INamedStyleColor StyleColor
        {
            // Held by the same helper as Color and ColorAlarm.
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
        /// Sets the expression evaluated to supply the dynamic line width.
        /// </summary>
        /// <value>The width of the line expression.</value>
        public string LineWidthExpression
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                throw new Exception("Not yet implemented.");
            }
        }

        /// <summary>
        /// Sets the expression evaluated to supply the dynamic line style.
        /// </summary>
        /// <value>The line style expression.</value>
        public string LineStyleExpression
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                throw new Exception("Not yet implemented.");
            }
        }

        /// <summary>
        /// Sets the expression evaluated to supply determination weather the endpoint of the line is the upper left corner
        /// of the element or not.
        /// </summary>
        /// <value>The from top left expression.</value>
        public string FromTopLeftExpression
        {
            get
            {
                throw new Exception("Not yet implemented.");
            }
            set
            {
                throw new Exception("Not yet implemented.");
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

        #region IElementCreatorBase Members

        /// <summary>
        /// Only the five helpers are listed. The width, pen style and direction fields live on this
        /// class and are not part of this list.
        /// </summary>
        protected override IEnumerable<object> GetUnderlyingCreators()
        {
            // A new array is built on each call, so a caller that changes it does not change the
            // set held here.
            return new object[] {
                    _rectangularElementCreatorHelper
                    , _coloredElementCreatorHelper
                    , _animatedTextElementCreatorHelper
                    , _animatedColoredElementCreatorHelper
                    , _animatedElementCreatorHelper
                    };
        }

        #endregion
    }
}
