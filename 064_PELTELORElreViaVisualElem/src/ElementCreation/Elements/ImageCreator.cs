/*
 * Collects the settings for an image element and writes them onto a GenericVisualElem when the
 * base creator asks for its members. Every public property except the two transparency settings
 * forwards to one of eleven helper objects. Each helper owns the values for one concern (bitmap,
 * clipping, scaling, rectangle, border or a group of animation expressions) and the member paths
 * it writes. The transparency settings are held here, each paired with a flag so that only
 * assigned values are written. SetVisualElementMembers lets the base class write first, then
 * writes transparency, then calls the static helpers and the animated text, colored and general
 * animation helpers in a fixed order, while GetUnderlyingCreators hands all eleven helpers to the
 * base class.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Static;
using PELTELOR.ElreVia.VisualElem.ElementCreation.Elements.Common.Animation;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements
{
	/// <summary>
	/// Builds on TextElementCreator and meets IImageCreator2 by composition: state lives in helper
	/// instances created in field initializers, so every ImageCreator owns its own set and no
	/// helper is shared between creators.
	/// </summary>
	internal sealed class ImageCreator : TextElementCreator, IImageCreator2
	{
		/// <summary>
		/// The helper is given the element member path for the bitmap identifier; BitmapID reads
		/// and writes the value kept inside this helper.
		/// </summary>
		private BitmapElementCreatorHelper _bitmapElementCreatorHelper
			= new BitmapElementCreatorHelper("m_stStaticID");
		/// <summary>
		/// Takes two member paths, one for the clip flag and one for the frame flag, which back the
		/// Clipping and ShowFrame properties below.
		/// </summary>
		private ClippingElementCreatorHelper _clippingElementCreatorHelper 
			= new ClippingElementCreatorHelper("m_bClipFrame", "m_bShowFrame");
		/// <summary>
		/// Holds ScaleType and writes it to the member path passed here.
		/// </summary>
		private ScalingElementCreatorHelper _scalingElementCreatorHelper 
			= new ScalingElementCreatorHelper("m_nIsotropicType");
		/// <summary>
		/// Created without a member path, unlike the static helpers above; it holds Position and
		/// Center for this creator.
		/// </summary>
		private RectangularElementCreatorHelper _rectangularElementCreatorHelper = new RectangularElementCreatorHelper();
		/// <summary>
		/// Both color paths sit directly under m_StaticColors for this element type; PolygonCreator
		/// gives its bordered helper different paths, so the paths belong to the element type and
		/// not to the helper class.
		/// </summary>
		private BorderedElementCreatorHelper _borderedElementCreatorHelper
			= new BorderedElementCreatorHelper("m_StaticColors.dwNormalColor",
																"m_StaticColors.dwAlarmColor");

        /// <summary>
        /// Holds the absolute and relative movement expressions exposed in the
        /// IAnimatedRectangularElementCreator region and is one of the objects
        /// GetUnderlyingCreators returns.
        /// </summary>
        private AnimatedRectangularElementCreatorHelper _animatedRectangularElementCreatorHelper = new AnimatedRectangularElementCreatorHelper();

        /// <summary>
        /// Holds the text, tooltip, text list and font expressions exposed in the
        /// IAnimatedTextElementCreator region.
        /// </summary>
        private AnimatedTextElementCreatorHelper _animatedTextElementCreatorHelper = new AnimatedTextElementCreatorHelper();
        /// <summary>
        /// Holds the toggle, normal and alarm color expressions.
        /// </summary>
        private AnimatedColoredElementCreatorHelper _animatedColoredElementCreatorHelper = new AnimatedColoredElementCreatorHelper();
        /// <summary>
        /// Holds only BitmapIDExpression.
        /// </summary>
        private AnimatedBitmapElementCreatorHelper _animatedBitmapElementCreatorHelper = new AnimatedBitmapElementCreatorHelper();
        /// <summary>
        /// Holds the line width, frame color and frame attribute expressions.
        /// </summary>
        private AnimatedBorderedElementCreatorHelper _animatedBorderedElementCreatorHelper = new AnimatedBorderedElementCreatorHelper();
        /// <summary>
        /// Holds the invisibility and input deactivation expressions that every animated element
        /// exposes.
        /// </summary>
        private AnimatedElementCreatorHelper _animatedElementCreatorHelper = new AnimatedElementCreatorHelper();

		/// <summary>
		/// Only meaningful while _bTransparentSet is true.
		/// </summary>
		private bool _bTransparent;
		/// <summary>
		/// Only meaningful while _bTransparentColorSet is true.
		/// </summary>
		private System.Drawing.Color _transparentColor;
		/// <summary>
		/// A separate flag lets an explicit false still be written, while leaving Transparent
		/// unassigned leaves m_bTransparent untouched; only the Transparent setter raises it and
		/// nothing resets it.
		/// </summary>
		private bool _bTransparentSet;
		/// <summary>
		/// Needed because System.Drawing.Color is a struct with no null state; once set, the flag
		/// stays raised, so a creator reused for several elements keeps writing the last color
		/// assigned.
		/// </summary>
		private bool _bTransparentColorSet;

		#region AbstractVisualElemCreator

		/// <summary>
		/// The element type name this creator reports to the base class.
		/// </summary>
		protected override string TypeName
		{
			get { return "VisuFbElemImage"; }
		}

		/// <summary>
		/// Pushes the collected settings onto the element: base class first, then the two optional
		/// transparency members, then the helpers, each of which writes its own member paths.
		/// </summary>
		protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
		{
			// Runs before the image-specific writes so the members set below are applied after
			// whatever the base class writes.
			base.SetVisualElementMembers(genericVisualElem);

			// Example: a creator whose Transparent was never assigned skips this write, while one
			// given Transparent = false writes false.
			if (_bTransparentSet)
			{
				SetVisualElementMember(genericVisualElem, "m_bTransparent", _bTransparent);
			}
			if (_bTransparentColorSet)
			{
                // Colors go through SetColor rather than SetVisualElementMember, as the boolean
                // above does.
                SetColor(genericVisualElem, "m_dwTransparentColor", _transparentColor);
            }

			// Each helper writes only the paths it was constructed with or manages itself; this
			// sequence is the order in which their writes reach the element.
			_bitmapElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_clippingElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_scalingElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_rectangularElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
			_borderedElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            // The animated helpers follow the static ones, text first, then color, then the
            // general invisibility and input expressions.
            _animatedTextElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _animatedColoredElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
            _animatedElementCreatorHelper.SetVisualElementMembers(genericVisualElem);
		}
		#endregion
		
		#region IImageCreator Members

        #region IRectangularElementCreator

        /// <summary>
        /// Kept in the rectangular helper, so a value set here reaches the element only through
        /// that helper's SetVisualElementMembers call.
        /// </summary>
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
        /// Also stored in the rectangular helper, alongside Position.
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
        #endregion

        #region IBitmapElementCreator Members

		/// <summary>
		/// Stored in the bitmap helper, which was constructed with the m_stStaticID path.
		/// </summary>
		public string BitmapID {
			get {
				return _bitmapElementCreatorHelper.BitmapID;
			}
			set {
				_bitmapElementCreatorHelper.BitmapID = value;
			}
		}

        #endregion

        #region IScalingElementCreator Members
		
        /// <summary>
        /// Stored in the scaling helper, which was constructed with the m_nIsotropicType path.
        /// </summary>
        public VisuEnumIsotropicType ScaleType {
			get {
				return _scalingElementCreatorHelper.ScaleType;
			}
			set {
				_scalingElementCreatorHelper.ScaleType = value;
			}
		}
        #endregion

        #region IClippingElementCreator Members
		
        /// <summary>
        /// Clipping and ShowFrame share the clipping helper, which received one member path for
        /// each.
        /// </summary>
        public bool Clipping {
			get {
				return _clippingElementCreatorHelper.Clipping;
			}
			set {
				_clippingElementCreatorHelper.Clipping = value;
			}
		}

		public bool ShowFrame {
			get {
				return _clippingElementCreatorHelper.ShowFrame;
			}
			set {
				_clippingElementCreatorHelper.ShowFrame = value;
			}
		}
        #endregion

        #region IBorderedElementCreator Members
  
        /// <summary>
        /// The border width is held by the bordered helper together with the frame colors and pen
        /// style below.
        /// </summary>
        public int LineWidth {
			get {
				return _borderedElementCreatorHelper.LineWidth;
			}
			set {
				_borderedElementCreatorHelper.LineWidth = value;
			}
		}

		/// <summary>
		/// The frame colors live in the bordered helper, which received the normal and alarm color
		/// paths of this element type.
		/// </summary>
		public Color FrameColor {
			get {
				return _borderedElementCreatorHelper.FrameColor;
			}
			set {
				_borderedElementCreatorHelper.FrameColor = value;
			}
		}

		public Color FrameColorAlarm {
			get {
				return _borderedElementCreatorHelper.FrameColorAlarm;
			}
			set {
				_borderedElementCreatorHelper.FrameColorAlarm = value;
			}
		}

		/// <summary>
		/// Pen style of the frame, kept in the same bordered helper.
		/// </summary>
		public VisuEnumPenStyle FrameAttributes {
			get {
				return _borderedElementCreatorHelper.FrameAttributes;
			}
			set {
				_borderedElementCreatorHelper.FrameAttributes = value;
			}
		}

        #endregion

        #region IImageCreator2 Members

        /// <summary>
        /// Assigning a value also raises _bTransparentSet, which is what makes
        /// SetVisualElementMembers write m_bTransparent.
        /// </summary>
        public bool Transparent
		{
			get { throw new Exception("Not yet implemented."); }
			set { _bTransparent = value; _bTransparentSet = true; }
		}

		/// <summary>
		/// Assigning a value also raises _bTransparentColorSet, which makes SetVisualElementMembers
		/// write m_dwTransparentColor through SetColor.
		/// </summary>
		public Color TransparentColor
		{
			get { throw new Exception("Not yet implemented."); }
			set { _transparentColor = value; _bTransparentColorSet = true; }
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
        /// The expressions are kept as strings in the general animation helper, which
        /// SetVisualElementMembers calls last.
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

        #region IAnimatedRectangularElementCreator Members

        /// <summary>
        /// Movement expressions are strings held in the animated rectangular helper, one per axis,
        /// rotation or scaling term.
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

        /// <summary>
        /// The relative movement expressions address the top-left and bottom-right corners
        /// separately, one string per coordinate.
        /// </summary>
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

        #region IAnimatedBitmapElementCreator Members

        /// <summary>
        /// The only expression kept by the animated bitmap helper.
        /// </summary>
        public string BitmapIDExpression
        {
            get
            {
                return _animatedBitmapElementCreatorHelper.BitmapIDExpression;
            }
            set
            {
                _animatedBitmapElementCreatorHelper.BitmapIDExpression = value;
            }
        }
        #endregion

        #endregion

        #region AbstractElementCreator

        /// <summary>
        /// Builds a fresh array of all eleven helpers on every call, so the base class sees each
        /// helper of this creator and cannot change which helpers the creator holds.
        /// </summary>
        protected override IEnumerable<object> GetUnderlyingCreators()
        {
            return new object[] {
                _bitmapElementCreatorHelper, 
                _clippingElementCreatorHelper, 
                _scalingElementCreatorHelper,
                _rectangularElementCreatorHelper,
                _borderedElementCreatorHelper,
                _animatedRectangularElementCreatorHelper,
                _animatedTextElementCreatorHelper,
                _animatedColoredElementCreatorHelper,
                _animatedBitmapElementCreatorHelper,
                _animatedBorderedElementCreatorHelper,
                _animatedElementCreatorHelper
            };
        }
        #endregion
	}
}
