/*
 * Collects the settings for a polygon element and writes them onto a GenericVisualElem. The
 * polygon's type, point list and center are held in this class, each with its own sign of being
 * assigned: a negative type, a null point array and a flag for the center. Border, fill color,
 * fill style and the animation expressions are forwarded to eight helper objects that own the
 * values and the member paths they write. SetVisualElementMembers runs the base class first, then
 * the type, the points and the center, then the bordered, colored and filled helpers and the
 * animated text, colored and general animation helpers; GetUnderlyingCreators hands all eight
 * helpers to the base class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Animation;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements
{
	/// <summary>
	/// Builds on TextElementCreator and meets IPolygonCreator2 by holding the point data itself and
	/// delegating the remaining settings to helper instances owned by this creator.
	/// </summary>
	internal sealed class PolygonCreator : TextElementCreator, IPolygonCreator2
	{
        #region member variables

        /// <summary>
        /// Starts at -1 as an unassigned marker; SetVisualElementMembers writes the type only when
        /// its integer value is zero or more.
        /// </summary>
        private VisuEnumPolygonType _type = (VisuEnumPolygonType)(-1);
        /// <summary>
        /// Null until the Position setter runs, and null leaves the element's points as they are.
        /// The setter stores the caller's array reference, so later changes to that array are seen
        /// when the members are written.
        /// </summary>
        private Point[] _position;
        /// <summary>
        /// Only meaningful while _bCenterSet is true.
        /// </summary>
        private Point _center;
        /// <summary>
        /// Needed because Point is a struct, so an unset center cannot be told apart from (0, 0);
        /// nothing resets the flag once the Center setter has run.
        /// </summary>
        private bool _bCenterSet;

        /// <summary>
        /// The frame color paths for this element type sit under the NormalColors and AlarmColors
        /// groups of m_StaticColors.
        /// </summary>
        private BorderedElementCreatorHelper _borderedElementCreatorHelper 
			= new BorderedElementCreatorHelper("m_StaticColors.NormalColors.dwFrameColor", 
				"m_StaticColors.AlarmColors.dwFrameColor");
		/// <summary>
		/// Gets the fill color paths from the same normal and alarm groups as the frame colors
		/// above.
		/// </summary>
		private ColoredElementCreatorHelper _coloredElementCreatorHelper 
			= new ColoredElementCreatorHelper("m_StaticColors.NormalColors.dwFillColor",
				"m_StaticColors.AlarmColors.dwFillColor");
		/// <summary>
		/// Created without a member path; it holds FillAttributes.
		/// </summary>
		private FilledElementCreatorHelper _filledElementCreatorHelper = new FilledElementCreatorHelper();

		/// <summary>
		/// The animated helpers each hold one group of expression strings exposed in the matching
		/// region below.
		/// </summary>
		private AnimatedTextElementCreatorHelper _animatedTextElementCreatorHelper = new AnimatedTextElementCreatorHelper();
		private AnimatedColoredElementCreatorHelper _animatedColoredElementCreatorHelper = new AnimatedColoredElementCreatorHelper();
		private AnimatedFilledElementCreatorHelper _animatedFilledElementCreatorHelper = new AnimatedFilledElementCreatorHelper();
		private AnimatedBorderedElementCreatorHelper _animatedBorderedElementCreatorHelper = new AnimatedBorderedElementCreatorHelper();
		private AnimatedElementCreatorHelper _animatedElementCreatorHelper = new AnimatedElementCreatorHelper();

        #endregion

        #region AbstractVisualElemCreator

		/// <summary>
		/// The element type name this creator reports to the base class.
		/// </summary>
		protected override string TypeName
		{
			get { return "VisuFbElemPolygon"; }
		}

		/// <summary>
		/// Writes the collected polygon settings: base members, then the type, the point list, the
		/// center and finally the helpers' members.
		/// </summary>
		protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
		{
			base.SetVisualElementMembers(genericVisualElem);
			// Any negative value, including the initial -1, skips the write.
			if (0 <= (int)_type)
			{
				// The type is written as the enum member's name via ToString, not as its number.
				SetVisualElementMember(genericVisualElem, "m_StaticType", _type.ToString());
			}

			// The as cast yields null when the element is not a VisualPolygon, and then the point
			// list is left unchanged.
			GenericVisualElem.VisualPolygon visualPolygon = genericVisualElem.GetVisualElem() as GenericVisualElem.VisualPolygon;
			if (visualPolygon != null && _position != null)
			{
				// Both loops treat the polygon as holding five points here. This one removes index
				// 0 once for each point the new array has fewer than five: a 3-point array gives i
				// = 2 then 1, so two points go and three remain, for five or more points the body
				// never runs, and an empty array removes all five.
				for (int i = 5 - _position.Length; 0 < i; --i)
				{
					visualPolygon.RemovePoint(0);
				}
				// The first five positions overwrite existing points in place and any later ones
				// are inserted at their own index, which appends them in order. Example: seven
				// points modify indices 0 to 4, then insert at 5 and at 6.
				for (int j = 0; j < _position.Length; ++j)
				{
					if (j < 5)
					{
						visualPolygon.ModifyPoint(j, _position[j]);
					}
					else
					{
						visualPolygon.InsertPoint(j, _position[j]);
					}
				}
			}

			// Both coordinates are written together, so the center is either fully applied or not
			// at all.
			if (_bCenterSet)
			{
				SetVisualElementMember(genericVisualElem, "m_StaticCenter.iX", _center.X);
				SetVisualElementMember(genericVisualElem, "m_StaticCenter.iY", _center.Y);
			}

			// Each helper writes the paths it manages; this sequence is the order in which their
			// writes reach the element.
			_borderedElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_coloredElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_filledElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_animatedTextElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_animatedColoredElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_animatedElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
		}
		#endregion
		
		#region IPolygonCreator Members

		public VisuEnumPolygonType Type
		{
			get { throw new Exception("Not yet implemented."); }
			// Assigning any non-negative value gets it written, while assigning a negative value
			// behaves like never assigning it.
			set { _type = value; }
		}

		public Point[] Position
		{
			get { throw new Exception("Not yet implemented."); }
			// Assigning null here again leaves the element's points untouched.
			set { _position = value; }
		}

		public Point Center
		{
			get { throw new Exception("Not yet implemented."); }
			// Also raises _bCenterSet, which makes SetVisualElementMembers write both center
			// coordinates.
			set { _center = value; _bCenterSet = true; }
		}

        #region IBorderedElementCreator Members

        /// <summary>
        /// Frame colors live in the bordered helper, which was given this element type's normal and
        /// alarm frame color paths.
        /// </summary>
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
        /// Border width, kept in the bordered helper together with the frame colors and pen style.
        /// </summary>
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

        #endregion

        #region IColoredElementCreator Members

        /// <summary>
        /// The fill color pair is held by the colored helper, which was given the normal and alarm
        /// fill color paths.
        /// </summary>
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
        #endregion

        #region IFilledElementCreator Members

        /// <summary>
        /// Stored in the filled helper, which SetVisualElementMembers calls after the colored
        /// helper.
        /// </summary>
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
        #endregion

        #region IPolygonCreator2 Members

        public Point[] DynamicPosition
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


        #region IColoredElementCreator2 Members

        /// <summary>
        /// Named style variants of the fill colors, held by the same colored helper as Color and
        /// ColorAlarm.
        /// </summary>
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
        #endregion

        #region IBorderedElementCreator2 Members

        /// <summary>
        /// Named style variants of the frame colors, held by the same bordered helper as FrameColor
        /// and FrameColorAlarm.
        /// </summary>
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
        /// Kept as strings in the general animation helper, which SetVisualElementMembers calls
        /// last.
        /// </summary>
        public string InvisibleExpression
        {
            get { return _animatedElementCreatorHelper.InvisibleExpression; }
            set { _animatedElementCreatorHelper.InvisibleExpression = value; }
        }

        public string DeactivateInputsExpression
        {
            get { return _animatedElementCreatorHelper.DeactivateInputsExpression; }
            set { _animatedElementCreatorHelper.DeactivateInputsExpression = value; }
        }
        #endregion

        #region IAnimatedTextElementCreator Members

        /// <summary>
        /// Text, tooltip and font expressions all go to the animated text helper, which
        /// SetVisualElementMembers calls right after the static helpers.
        /// </summary>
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
        /// The border expressions are held by the animated bordered helper, which
        /// GetUnderlyingCreators returns with the others.
        /// </summary>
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
        /// Color expressions are held by the animated colored helper, which SetVisualElementMembers
        /// calls after the animated text helper.
        /// </summary>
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
        /// The only expression kept by the animated filled helper.
        /// </summary>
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

        #endregion

        #region AbstractElementCreator

        /// <summary>
        /// Builds a fresh array of all eight helpers on every call, so the base class sees each
        /// helper of this creator and cannot change which helpers the creator holds.
        /// </summary>
        protected override IEnumerable<object> GetUnderlyingCreators()
        {
            return new object[] {
                _borderedElementCreatorHelper,
                _coloredElementCreatorHelper,
                _filledElementCreatorHelper,
                _animatedTextElementCreatorHelper,
                _animatedColoredElementCreatorHelper,
                _animatedFilledElementCreatorHelper,
                _animatedBorderedElementCreatorHelper,
                _animatedElementCreatorHelper
            };
        }
        #endregion
    }
}
