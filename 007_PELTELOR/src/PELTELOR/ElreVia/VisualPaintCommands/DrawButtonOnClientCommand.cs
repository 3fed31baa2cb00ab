/*
 * Reads a button paint command from a binary stream and draws it as a raised or pressed rectangle.
 * The command's constructor reads the rectangle and the pressed flag, and a selector byte then
 * picks one of several nested drawing strategies, which read their own colour data from the same
 * stream. Each strategy keeps a back-reference to the command so that it can use the transformed
 * rectangle and the two shared DrawBaseRectangle helpers. The stream must be read in this order:
 * four points, pressed byte, selector byte, then the strategy's data. After deserialization the
 * back-reference is restored in AfterDeserialize, and the high-button strategies rebuild their
 * colour tables there.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    [StorageVersion("3.3.0.0")]
    [TypeGuidAttribute("{1CEC4139-947D-48E8-953A-30F16C264473}")]
    public class DrawButtonOnClientCommand : RectangleCommandBase
    {
        #region ** deklaration **
        /// <summary>
        /// Drawing strategy chosen by the selector byte; Execute delegates all painting to it.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Deep)]
        DrawButtonImplementation	_impl;
        /// <summary>
        /// Set from the stream; when true, strategies draw only a flat fill with a dark frame and
        /// skip the bevel.
        /// </summary>
        bool						_bPressed;

        #endregion

        #region ** initialisation **
        /// <summary>
        /// Leaves _impl null, so it must be assigned through ImplementationObject before Execute
        /// runs, because Execute asserts it is non-null.
        /// </summary>
        public DrawButtonOnClientCommand()
        {
        }

        /// <summary>
        /// Reads fields strictly in stream order, so reordering any read shifts every later value.
        /// </summary>
        public DrawButtonOnClientCommand(ReadHelper rh)
        {
            // Only points 0 and 2 are used, taken as opposite corners of the rectangle.
            Point[]	ptPoints = Read4PointRectangle(rh);

            Rectangle = RectangleCommandBase.GetRectangle(ptPoints[0].X,ptPoints[0].Y,
                                                            ptPoints[2].X,ptPoints[2].Y);

            // Any non-zero byte means pressed, so 0 gives false and both 1 and 255 give true.
            _bPressed = (0 == rh.ReadByte()) ? false : true;

            byte	bImpl = rh.ReadByte();

            // Selector 1 and 3 produce multi-ring bevels built from a base colour, and 2 and 4
            // produce a single-pixel bevel from three stored colours. Selectors 3 and 4 take their
            // fill from the renderer instead.
            switch (bImpl)
            {
                case 1:
                    _impl = new DrawHighButtonImplementation(this);
                    break;
                case 2:
                    _impl = new DrawNormalButtonImplementation(this);
                    break;
                case 3:
                    _impl = new DrawHighButtonGradientImplementation(this);
                    break;
                case 4:
                    _impl = new DrawNormalGradientButtonImplementation(this);
                    break;
                // Any other selector value, 0 included, gives the placeholder strategy, whose
                // FillData reads nothing from rh.
                default:
                    _impl = new DrawUnknownButtonImplementation(this);
                    break;
            }

            // Must run after _impl is created, because the strategy's colour data follows the
            // selector byte in the stream.
            _impl.FillData(rh);
        }
        #endregion

        #region properties
        /// <summary>
        /// Gives serialization access to the strategy; assigning it does not set the strategy's
        /// Parent, which AfterDeserialize handles.
        /// </summary>
        [DefaultSerializationAttribute("DrawButtonImplementation")]
        [StorageVersion("3.3.0.0")]
        public DrawButtonImplementation ImplementationObject
        {
            get { return _impl; }
            set { _impl = value; }
        }
        #endregion

        #region ** implementation **
        /// <summary>
        /// Re-links the strategy to this command, because strategies built with their parameterless
        /// constructor have no parent and their Execute dereferences _parent.
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize ();

            if(_impl != null)
            {
                _impl.Parent = this;
            }
        }

        public override void Execute(System.Drawing.Graphics g, IVisualEditorRenderer rend)
        {
            System.Diagnostics.Debug.Assert (null != _impl);
            _impl.Execute (g,rend,_bPressed);
        }

        #endregion

        #region ** helper methods **
        /// <summary>
        /// Fills r with a solid base colour and then outlines it in cFrame; the fill comes first so
        /// the frame stays visible on top.
        /// </summary>
        void DrawBaseRectangle(System.Drawing.Graphics g, Rectangle r, Color cBase, Color cFrame)
        {
            using (SolidBrush brushBase = new SolidBrush(cBase))
                g.FillRectangle (brushBase, r);
            using (Pen penFrame = new Pen(cFrame))
                g.DrawRectangle (penFrame, r);
        }

        /// <summary>
        /// Fills from the renderer's current fill state instead of a fixed colour. If the state
        /// supports IVisuState3 and has an active gradient, a gradient brush is used instead.
        /// </summary>
        void DrawBaseRectangle(System.Drawing.Graphics g, Rectangle r, Color cFrame, IVisualEditorRenderer rend)
        {
            System.Drawing.Brush brush = rend.VisuState.FillState;
            bool bOwnBrush = false;

            IVisuState3 state3 = rend.VisuState as IVisuState3;
            if(state3 != null && state3.CurrentGradient != null && state3.bUseGradient)
            {
                // must enlarge one pixel!
                Rectangle r2 = new Rectangle(r.X - 1, r.Y - 1, r.Width+2, r.Height+2);       
                // This brush is created here, so it is disposed below. The renderer's own
                // FillState brush is left alone, which is why bOwnBrush is tracked.
                brush = state3.CurrentGradient.CreateGradientBrush(r2);
                bOwnBrush = true;
            }
            g.FillRectangle (brush, r);
            if(bOwnBrush)
                brush.Dispose();
            using (Pen penFrame = new Pen(cFrame))
                g.DrawRectangle (penFrame, r);
            // Clears the gradient flag after one use, so the next call falls back to the plain
            // FillState brush unless the flag is set again.
            if(state3 != null && state3.bUseGradient)
                state3.bUseGradient = false;
        }
        #endregion

        #region  ** subclasses **
        /// <summary>
        /// Common base for the drawing strategies: each reads its own stream data in FillData and
        /// paints through Execute using the parent command's rectangle and helpers.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [TypeGuidAttribute("{F24352B5-5580-4abb-931F-E0D20257E992}")]
        public abstract class DrawButtonImplementation : GenericObject2
        {
            /// <summary>
            /// Back-reference that every Execute override relies on; it is null after the
            /// parameterless constructor until Parent is set.
            /// </summary>
            protected DrawButtonOnClientCommand _parent;

            /// <summary>
            /// Called once by the command's stream constructor, positioned just after the selector
            /// byte; it must consume exactly this strategy's data.
            /// </summary>
            public abstract void FillData(ReadHelper rh);
            public abstract void Execute(System.Drawing.Graphics g, IVisualEditorRenderer rend, bool bPressed);

            public DrawButtonImplementation()
            {
            }

            /// <summary>
            /// Rejects a null parent at once, because drawing without one would fail later inside
            /// Execute.
            /// </summary>
            public DrawButtonImplementation(DrawButtonOnClientCommand parentCmd)
            {
                if (parentCmd == null)
                {
                    throw new ArgumentNullException("parentCmd");
                }

                _parent = parentCmd;
            }

            public DrawButtonOnClientCommand Parent
            {
                get { return _parent; }
                set { _parent = value;}
            }

        }

        /// <summary>
        /// Flat-filled button with a one-pixel bevel: a light stroke on the left and top edges and
        /// a dark stroke on the right and bottom edges.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [TypeGuidAttribute("{CD674444-61ED-46ce-8C5E-4AD36AE52E88}")]
        public class DrawNormalButtonImplementation : DrawButtonImplementation
        {
            #region ** deklaration **
            [DefaultDuplication(DuplicationMethod.Deep)]
            Color _cBase;
            [DefaultDuplication(DuplicationMethod.Deep)]
            Color _cLight;
            [DefaultDuplication(DuplicationMethod.Deep)]
            Color _cDark;
            #endregion

            #region ** initialisation **
            public DrawNormalButtonImplementation()
            {
            }

            public DrawNormalButtonImplementation(DrawButtonOnClientCommand parentCmd) : base(parentCmd)
            {
            }
            #endregion

            #region ** properties **
            [DefaultSerializationAttribute("BaseColor")]
            [StorageVersion("3.3.0.0")]
            public SerializableColor BaseColor
            {
                get { return new SerializableColor(_cBase);}
                set { _cBase = value.LoadedColor; }
            }
    
            [DefaultSerializationAttribute("LightColor")]
            [StorageVersion("3.3.0.0")]
            public SerializableColor LightColor
            {
                get { return new SerializableColor(_cLight);}
                set { _cLight = value.LoadedColor;}
            }

            [DefaultSerializationAttribute("DarkColor")]
            [StorageVersion("3.3.0.0")]
            public SerializableColor DarkColor
            {
                get { return new SerializableColor(_cDark);}
                set { _cDark = value.LoadedColor;}
            }
            #endregion

            #region ** implementation **
            public override void FillData (ReadHelper rh)
            {
                // OR with 0xff000000 forces the alpha byte to fully opaque whatever the stream
                // holds, so all three colours are always drawn opaque.
                uint dw = rh.ReadDWord() | 0xff000000;

                _cBase = ReadHelper.FromDWord(dw);

                dw = rh.ReadDWord() | 0xff000000;

                _cLight = ReadHelper.FromDWord(dw);

                dw = rh.ReadDWord() | 0xff000000;

                _cDark = ReadHelper.FromDWord(dw);

            }

            public override void Execute (System.Drawing.Graphics g, IVisualEditorRenderer rend, bool bPressed)
            {
                Rectangle	rect = _parent.TransformedRectangle(rend);

                // A pressed button is framed in its own dark colour, and an unpressed button is
                // framed in black.
                Color	cFrame = (bPressed) ? _cDark : Color.Black;

                _parent.DrawBaseRectangle(g,rect,_cBase,cFrame);
        
                if (bPressed)
                    return;
        
                //  draw upper border brighter
                int		lLeft	= rect.Left;
                // Right-1 and Bottom-1 are the last pixel column and row inside the rectangle's
                // width and height, so the bevel lies inside the frame drawn by DrawRectangle.
                int		lRight	= rect.Right - 1;
                int		lTop	= rect.Top;
                int		lBottom	= rect.Bottom - 1;

                Point[] p = new Point[3];

                // Light stroke from the bottom-left corner, up to the top-left corner, then across
                // to the top-right corner.
                p[0] = new Point(lLeft,lBottom);
                p[1] = new Point(lLeft, lTop);
                p[2] = new Point(lRight, lTop);

                using (Pen penLight = new Pen(_cLight))
                    g.DrawLines(
                        penLight,
                        p);

                // The dark stroke starts one pixel below the top and ends one pixel right of the
                // left edge, so it does not overpaint the corners already drawn by the light
                // stroke.
                p[0] = new Point(lRight, lTop + 1);
                p[1] = new Point(lRight, lBottom);
                p[2] = new Point(lLeft + 1, lBottom);

                using (Pen penDark = new Pen(_cDark))
                    g.DrawLines(
                        penDark,
                        p);
            }
            #endregion
        }

        /// <summary>
        /// Same bevel as the normal button, but the face is filled from the renderer's fill brush
        /// or gradient rather than from _cBase.
        /// </summary>
        [StorageVersion("3.5.0.0")]
        [TypeGuidAttribute("{BFC256AF-B175-4F42-A329-40155D2D8E4E}")]
        public class DrawNormalGradientButtonImplementation : DrawButtonImplementation
        {
            #region ** deklaration **
            [DefaultDuplication(DuplicationMethod.Deep)]
            Color _cBase;
            [DefaultDuplication(DuplicationMethod.Deep)]
            Color _cLight;
            [DefaultDuplication(DuplicationMethod.Deep)]
            Color _cDark;
            #endregion

            #region ** initialisation **
            public DrawNormalGradientButtonImplementation()
            {
            }

            public DrawNormalGradientButtonImplementation(DrawButtonOnClientCommand parentCmd) : base(parentCmd)
            {
            }
            #endregion

            #region ** properties **

            [DefaultSerializationAttribute("BaseColor")]
            [StorageVersion("3.5.0.0")]
            public SerializableColor BaseColor
            {
                get { return new SerializableColor(_cBase);}
                set { _cBase = value.LoadedColor; }
            }
    
            [DefaultSerializationAttribute("LightColor")]
            [StorageVersion("3.5.0.0")]
            public SerializableColor LightColor
            {
                get { return new SerializableColor(_cLight);}
                set { _cLight = value.LoadedColor;}
            }

            [DefaultSerializationAttribute("DarkColor")]
            [StorageVersion("3.5.0.0")]
            public SerializableColor DarkColor
            {
                get { return new SerializableColor(_cDark);}
                set { _cDark = value.LoadedColor;}
            }

            #endregion

            #region ** implementation **
            public override void FillData (ReadHelper rh)
            {
                uint dw = rh.ReadDWord() | 0xff000000;

                _cBase = ReadHelper.FromDWord(dw);

                dw = rh.ReadDWord() | 0xff000000;

                _cLight = ReadHelper.FromDWord(dw);

                dw = rh.ReadDWord() | 0xff000000;

                _cDark = ReadHelper.FromDWord(dw);
            }

            public override void Execute (System.Drawing.Graphics g, IVisualEditorRenderer rend, bool bPressed)
            {
                Rectangle	rect = _parent.TransformedRectangle(rend);

                Color	cFrame = (bPressed) ? _cDark : Color.Black;
        
                // Uses the renderer-driven overload, so the fill comes from the renderer, and this
                // call also consumes the renderer's gradient flag.
                _parent.DrawBaseRectangle(g,rect, cFrame, rend);  
        
                if (bPressed)
                    return;

                //  draw upper border brighter
                int		lLeft	= rect.Left;
                int		lRight	= rect.Right - 1;
                int		lTop	= rect.Top;
                int		lBottom	= rect.Bottom - 1;

                Point[] p = new Point[3];

                p[0] = new Point(lLeft,lBottom);
                p[1] = new Point(lLeft, lTop);
                p[2] = new Point(lRight, lTop);
        
                using (Pen penLight = new Pen(_cLight))
                    g.DrawLines(
                        penLight,
                        p);

                p[0] = new Point(lRight, lTop + 1);
                p[1] = new Point(lRight, lBottom);
                p[2] = new Point(lLeft + 1, lBottom);

                using (Pen penDark = new Pen(_cDark))
                    g.DrawLines(
                        penDark,
                        p);
            }
            #endregion
        }

        /// <summary>
        /// Multi-ring bevel: up to 127 nested one-pixel rings whose light and dark shades are
        /// derived in HSL space from a single base colour.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [TypeGuidAttribute("{E7B43181-9548-44eb-9128-8DCAEDDF0D45}")]
        public class DrawHighButtonImplementation : DrawButtonImplementation
        {
            #region ** deklaration **
            /// <summary>
            /// Derived colour tables; rebuilt from _iColorCount and _dwBaseColor whenever they are
            /// null, both in FillData and in AfterDeserialize.
            /// </summary>
            ColorCalculator	_colorCalc;
            [DefaultDuplication(DuplicationMethod.Deep)]
            [DefaultSerializationAttribute("BaseColor")]
            [StorageVersion("3.3.0.0")]
            uint			_dwBaseColor;
            [DefaultDuplication(DuplicationMethod.Deep)]
            [DefaultSerializationAttribute("ColorCount")]
            [StorageVersion("3.3.0.0")]
            int				_iColorCount;
            #endregion

            #region ** initialisation **
            public DrawHighButtonImplementation()
            {
            }

            public DrawHighButtonImplementation(DrawButtonOnClientCommand parentCmd):base(parentCmd)
            {
            }
            #endregion

            /// <summary>
            /// Rebuilds the colour tables after loading, because only the count and base colour
            /// carry serialization attributes.
            /// </summary>
            public override void AfterDeserialize()
            {
                base.AfterDeserialize ();

                if (_colorCalc == null)
                {
                    _colorCalc = new ColorCalculator (_iColorCount, _dwBaseColor);
                }
            }

            #region ** implementation **
            public override void FillData (ReadHelper rh)
            {
                int	iColorCount = rh.ReadWord();

                // Clamps the count to 1..127, so 0 becomes 1 and 500 becomes 127. This keeps index
                // 0 valid for the pressed frame and limits the ring inset to 126 pixels.
                _iColorCount = Math.Max(1,Math.Min(iColorCount,127));

                // Stored raw; its alpha byte is ignored by the HSL conversion and forced to opaque
                // when the face is filled.
                _dwBaseColor = rh.ReadDWord();

                _colorCalc = new ColorCalculator (_iColorCount, _dwBaseColor);
            }

            public override void Execute (System.Drawing.Graphics g, IVisualEditorRenderer rend, bool bPressed)
            {
                System.Diagnostics.Debug.Assert(_colorCalc != null);

                Rectangle	rect = _parent.TransformedRectangle(rend);
                // The pressed frame uses the darkest shade, which is index 0 of the dark table.
                Color		cFrame = (bPressed) ? _colorCalc.GetDarkColor(0) : Color.Black;

                _parent.DrawBaseRectangle(
                    g,
                    rect,
                    Color.FromArgb ((int)_dwBaseColor | unchecked((int)0xff000000)),
                    cFrame);
        
                if (bPressed)
                    return;

                //  draw upper border brighter
                int		lLeft	= rect.Left;
                int		lRight	= rect.Right - 1;
                int		lTop	= rect.Top;
                int		lBottom	= rect.Bottom - 1;

                Point[] p = new Point[3];

                // Ring i is inset by i pixels on every side; index 0 is the outermost ring, with
                // the brightest light shade and the darkest dark shade.
                for (int i=0; i < _colorCalc.ColorCount; i++)
                {
                    int	iDistance	= i;
                    Color c1 = _colorCalc.GetDarkColor(i);
                    Color c2 = _colorCalc.GetLightColor(i);

                    // Light edge of ring i: left side from bottom to top, then top side to the
                    // right, each moved inward by i.
                    p[0] = new Point(lLeft +iDistance,lBottom  - iDistance);
                    p[1] = new Point(lLeft  + iDistance, lTop  + iDistance);
                    p[2] = new Point(lRight - iDistance, lTop  + iDistance);

                    using (Pen penLight = new Pen(c2))
                        g.DrawLines(
                            penLight,
                            p);

                    // Dark edge of ring i: right side downward and bottom side leftward, offset by
                    // one pixel at its start and end so it does not overwrite the light stroke's
                    // corners.
                    p[0] = new Point(lRight - iDistance, lTop + 1 + iDistance);
                    p[1] = new Point(lRight - iDistance, lBottom - iDistance);
                    p[2] = new Point(lLeft + 1 + iDistance, lBottom - iDistance);

                    using (Pen penDark = new Pen(c1))
                        g.DrawLines(
                            penDark,
                            p);
                }
            }
            #endregion

            #region ** helper methods **
        
            /// <summary>
            /// Builds two shade tables of equal length from one RGB base colour by changing only
            /// the HSL lightness. Hue and saturation are kept.
            /// </summary>
            private class	ColorCalculator
            {

                private	Color[]  _darkColors;
                private	Color [] _lightColors;

                public	ColorCalculator(int iColorCount, uint dwBaseColor)
                {
                    _darkColors = new Color[iColorCount];
                    _lightColors = new Color[iColorCount];

                    byte btH, btS, btL;

                    // Hue, saturation and lightness are each scaled to 0..255 bytes.
                    ColorRGB_2_HSL (dwBaseColor,out btH, out btS, out btL);

                    for (int i=0; i < iColorCount; i++)
                    {
                        // Integer arithmetic throughout. For btL=100 and a count of 2, i=0 gives
                        // 100+(1*78)/2=139 and i=1 gives 100+(2*78)/2=178. The Min caps btL=255
                        // with a count of 1, whose sum is 256, at 255.
                        byte	btNewL = Real2Byte(Math.Min(255, btL + ((i+1) * (128 - btL/2))/iColorCount));

                        // Stored in reverse, so in the example above index 0 holds 178 and index 1
                        // holds 139, making the outer ring the brightest.
                        _lightColors[iColorCount - i - 1] = GetColorFromHSL (btH, btS, btNewL);

                        // For btL=100 and a count of 2, i=0 gives 33+0=33 and i=1 gives
                        // 33+200/6=66, so the dark shades grow lighter towards the inner rings.
                        btNewL = Real2Byte(btL/3 + ((2 * i * btL)/(3*iColorCount)));

                        _darkColors[i] = GetColorFromHSL(btH,btS, btNewL);
                    }
                }

                /// <summary>
                /// Both tables are created with the same length in the constructor, so the dark
                /// table's length serves for both.
                /// </summary>
                public int ColorCount
                {
                    get { System.Diagnostics.Debug.Assert (_darkColors.Length == _lightColors.Length); return _darkColors.Length; }
                }

                public Color GetDarkColor(int iIndex)
                {
                    return _darkColors [iIndex];
                }

                public Color GetLightColor(int iIndex)
                {
                    return _lightColors[iIndex];
                }

                /// <summary>
                /// Converts HSL bytes to RGB and forces the alpha byte to opaque, because
                /// ColorHSL_2_RGB returns only the low 24 bits.
                /// </summary>
                Color GetColorFromHSL(byte btH, byte btS, byte btL)
                {            
                    uint dwCol = ColorHSL_2_RGB (btH, btS, btL);

                    return Color.FromArgb ((int)dwCol | unchecked((int)0xff000000));
                }

                /// <summary>
                /// Standard RGB-to-HSL conversion that reads only bits 0..23 of dwBaseColor as
                /// 0xRRGGBB. For pure red, 0xFF0000, it gives l=0.5, s=1/(2-1-0)=1,
                /// h=b_weight-g_weight=0, so the bytes are H=0, S=255, L=128.
                /// </summary>
                void ColorRGB_2_HSL (uint dwBaseColor, out byte btH, out byte btS, out byte btL)
                {            
                    float		r, g, b;
                    float		h = 0;

                    r = ((float)((0xff0000 & dwBaseColor) >> 16))/255f;
                    g = ((float)((0x00ff00 & dwBaseColor) >> 8))/255f;
                    b = ((float)(0x0000ff & dwBaseColor))/255f;

                    float s, l;

                    float	min = System.Math.Min (System.Math.Min(r,g), b);	
                    float	max = System.Math.Max (System.Math.Max(r,g), b);
            
                    float	delta = max - min;

                    l = (min + max) / 2;   

                    // Grey input, where all channels are equal, has no hue or saturation, which
                    // avoids dividing by delta=0 below.
                    if (delta == 0)           
                    {            
                        h = s = 0;        
                    }
                    else      
                    {          
                        if (l < 0.5)            
                            s = delta/(max + min);          
                        else         
                            s = delta/(2 - max - min);

                        // Each weight measures how far a channel is below the maximum, scaled by
                        // delta. The channel that holds the maximum then picks which third of the
                        // hue circle h falls in.
                        float	r_weight = (((max - r)/6) + (delta/2))/delta;
                        float	g_weight = (((max - g)/6) + (delta/2))/delta;
                        float	b_weight = (((max - b)/6) + (delta/2))/delta;

                        if (r == max)
                        {
                            h = b_weight - g_weight;
                        }
                        else if (g == max)
                        {
                            h = 1f/3f + r_weight - b_weight;
                        }            
                        else if (b == max)            
                        {
                            h = 2f/3f + g_weight - r_weight;            
                        }

                        // Wraps h back into 0..1, because the difference of weights can fall
                        // slightly outside that range.
                        if (h < 0)
                            h += 1;

                        if (h > 1)
                            h -= 1;
                    }
                    // Real2Byte rounds, so l=0.5 becomes 127.5 and then 128.
                    btH = Real2Byte(h*255);
                    btS = Real2Byte(s*255);
                    btL = Real2Byte(l*255);
                }    

                /// <summary>
                /// Inverse conversion that returns 0x00RRGGBB. Zero saturation gives grey with
                /// every channel equal to btL, and other values use the two-intermediate HSL
                /// formula.
                /// </summary>
                uint ColorHSL_2_RGB (byte btH, byte btS, byte btL)
                {            
                    float		h = (float)btH/255f;
                    float		s = (float)btS/255f;
                    float		l = (float)btL/255f;

                    byte	r,g,b;

                    if (0 == btS)         
                    {            
                        r = btL;            
                        g = btL;            
                        b = btL;        
                    }     
                    else      
                    {          
                        float		temp1,temp2;
                
                        if (l < 0.5)            
                            temp2 = l * (1 + s);          
                        else            
                            temp2 = l + s - (l*s);
    
                        temp1 = 2 * l - temp2;
    
                        // Red, green and blue sample the hue one third apart. Their arguments lie
                        // within -1/3..4/3, so the single wrap in Hue_2_RGB is enough.
                        r = Real2Byte(255 * Hue_2_RGB(temp1, temp2, h + 1f/3f));
                        g = Real2Byte(255 * Hue_2_RGB(temp1, temp2, h));
                        b = Real2Byte(255 * Hue_2_RGB(temp1, temp2, h - 1f/3f));
    
                    }
                    return (((uint)r) << 16) + (((uint)g) << 8) + (uint)b;
                }

                /// <summary>
                /// Piecewise hue ramp: it rises from f1 to f2 over the first sixth, holds f2 until
                /// one half, falls back to f1 by two thirds, and stays at f1 after that.
                /// </summary>
                float Hue_2_RGB (float f1, float f2, float fH)
                {
                    if (fH < 0)
                        fH++;

                    if (fH > 1)
                        fH--;

                    if (6*fH < 1)
                        return f1 + (f2 - f1) * 6 * fH;

                    if (2*fH < 1)
                        return f2;

                    if (3*fH < 2)
                        return f1 + (f2 - f1) * (2f/3f - fH) * 6;

                    return f1;
                }

                /// <summary>
                /// Rounds half up by adding 0.5 and truncating, so 127.5 gives 128 and 127.4 gives
                /// 127. This assumes f is non-negative and below 255.5.
                /// </summary>
                byte Real2Byte(float f)
                {                
                    return (byte)(f + 0.5);
                }

            }
        }
    #endregion

    #region button type gradient
        /// <summary>
        /// Same ring bevel and colour tables as the high button, but the face is filled through the
        /// renderer's brush or gradient instead of the stored base colour.
        /// </summary>
        [StorageVersion("3.5.0.0")]
        [TypeGuidAttribute("{83C3330F-2160-40F2-8580-0581151AC0CB}")]
        public class DrawHighButtonGradientImplementation : DrawButtonImplementation
        {
            #region ** deklaration **
            ColorCalculator	_colorCalc;
            [DefaultSerializationAttribute("BaseColor")]
            [DefaultDuplication(DuplicationMethod.Deep)]
            [StorageVersion("3.5.0.0")]
            uint			_dwBaseColor;
            [DefaultDuplication(DuplicationMethod.Deep)]
            [DefaultSerializationAttribute("ColorCount")]
            [StorageVersion("3.5.0.0")]
            int				_iColorCount;
            #endregion

            #region ** initialisation **
            public DrawHighButtonGradientImplementation()
            {
            }

            public DrawHighButtonGradientImplementation(DrawButtonOnClientCommand parentCmd):base(parentCmd)
            {
            }
            #endregion

            #region  ** implementation **
            /// <summary>
            /// Rebuilds the colour tables after loading, as the high button does, because only the
            /// count and base colour are stored.
            /// </summary>
            public override void AfterDeserialize()
            {
                base.AfterDeserialize ();

                if (_colorCalc == null)
                {
                    _colorCalc = new ColorCalculator (_iColorCount, _dwBaseColor);
                }
            }

            /// <summary>
            /// Same stream layout and 1..127 clamp as the high button: a word for the count, then a
            /// dword for the base colour.
            /// </summary>
            public override void FillData (ReadHelper rh)
            {
                int	iColorCount = rh.ReadWord();

                _iColorCount = Math.Max(1,Math.Min(iColorCount,127));

                _dwBaseColor = rh.ReadDWord();

                _colorCalc = new ColorCalculator (_iColorCount, _dwBaseColor);
            }

            public override void Execute (System.Drawing.Graphics g, IVisualEditorRenderer rend, bool bPressed)
            {
                System.Diagnostics.Debug.Assert(_colorCalc != null);

                Rectangle rect = _parent.TransformedRectangle(rend);
                Color cFrame = (bPressed) ? _colorCalc.GetDarkColor(0) : Color.Black;

                // The face comes from the renderer, while the ring colours still come from
                // _dwBaseColor. The gradient flag is cleared by this call.
                _parent.DrawBaseRectangle(g, rect, cFrame, rend);   
                if (bPressed)
                    return;

                //  draw upper border brighter
                int	lLeft	= rect.Left;
                int	lRight	= rect.Right - 1;
                int	lTop	= rect.Top;
                int	lBottom	= rect.Bottom - 1;

                Point[] p = new Point[3];

                for (int i=0; i < _colorCalc.ColorCount; i++)
                {
                    int	iDistance	= i;
                    Color c1 = _colorCalc.GetDarkColor(i);
                    Color c2 = _colorCalc.GetLightColor(i);

                    p[0] = new Point(lLeft +iDistance,lBottom  - iDistance);
                    p[1] = new Point(lLeft  + iDistance, lTop  + iDistance);
                    p[2] = new Point(lRight - iDistance, lTop  + iDistance);

                    using (Pen penLight = new Pen(c2))
                        g.DrawLines(
                            penLight,
                            p);

                    p[0] = new Point(lRight - iDistance, lTop + 1 + iDistance);
                    p[1] = new Point(lRight - iDistance, lBottom - iDistance);
                    p[2] = new Point(lLeft + 1 + iDistance, lBottom - iDistance);

                    using (Pen penDark = new Pen(c1))
                        g.DrawLines(
                            penDark,
                            p);
                    
                }
            }

            #endregion

            #region ** helper methods **
        
            /// <summary>
            /// Identical to the high button's calculator. A change to either shade formula has to
            /// be made in both classes to keep the two button kinds looking alike.
            /// </summary>
            private class	ColorCalculator
            {

                private	Color[]  _darkColors;
                private	Color [] _lightColors;

                public	ColorCalculator(int iColorCount, uint dwBaseColor)
                {
                    _darkColors = new Color[iColorCount];
                    _lightColors = new Color[iColorCount];

                    byte btH, btS, btL;

                    ColorRGB_2_HSL (dwBaseColor,out btH, out btS, out btL);

                    for (int i=0; i < iColorCount; i++)
                    {
                        byte	btNewL = Real2Byte(Math.Min(255, btL + ((i+1) * (128 - btL/2))/iColorCount));

                        _lightColors[iColorCount - i - 1] = GetColorFromHSL (btH, btS, btNewL);

                        btNewL = Real2Byte(btL/3 + ((2 * i * btL)/(3*iColorCount)));

                        _darkColors[i] = GetColorFromHSL(btH,btS, btNewL);
                    }
                }

                public int ColorCount
                {
                    get { System.Diagnostics.Debug.Assert (_darkColors.Length == _lightColors.Length); return _darkColors.Length; }
                }

                public Color GetDarkColor(int iIndex)
                {
                    return _darkColors [iIndex];
                }

                public Color GetLightColor(int iIndex)
                {
                    return _lightColors[iIndex];
                }

                Color GetColorFromHSL(byte btH, byte btS, byte btL)
                {            
                    uint dwCol = ColorHSL_2_RGB (btH, btS, btL);

                    return Color.FromArgb ((int)dwCol | unchecked((int)0xff000000));
                }

                void ColorRGB_2_HSL (uint dwBaseColor, out byte btH, out byte btS, out byte btL)
                {            
                    float		r, g, b;
                    float		h = 0;

                    r = ((float)((0xff0000 & dwBaseColor) >> 16))/255f;
                    g = ((float)((0x00ff00 & dwBaseColor) >> 8))/255f;
                    b = ((float)(0x0000ff & dwBaseColor))/255f;

                    float s, l;

                    float	min = System.Math.Min (System.Math.Min(r,g), b);	
                    float	max = System.Math.Max (System.Math.Max(r,g), b);
            
                    float	delta = max - min;

                    l = (min + max) / 2;   

                    if (delta == 0)           
                    {            
                        h = s = 0;        
                    }
                    else      
                    {          
                        if (l < 0.5)            
                            s = delta/(max + min);          
                        else         
                            s = delta/(2 - max - min);

                        float	r_weight = (((max - r)/6) + (delta/2))/delta;
                        float	g_weight = (((max - g)/6) + (delta/2))/delta;
                        float	b_weight = (((max - b)/6) + (delta/2))/delta;

                        if (r == max)
                        {
                            h = b_weight - g_weight;
                        }
                        else if (g == max)
                        {
                            h = 1f/3f + r_weight - b_weight;
                        }            
                        else if (b == max)            
                        {
                            h = 2f/3f + g_weight - r_weight;            
                        }

                        if (h < 0)
                            h += 1;

                        if (h > 1)
                            h -= 1;
                    }
                    btH = Real2Byte(h*255);
                    btS = Real2Byte(s*255);
                    btL = Real2Byte(l*255);
                }    

                uint ColorHSL_2_RGB (byte btH, byte btS, byte btL)
                {            
                    float		h = (float)btH/255f;
                    float		s = (float)btS/255f;
                    float		l = (float)btL/255f;

                    byte	r,g,b;

                    if (0 == btS)         
                    {            
                        r = btL;            
                        g = btL;            
                        b = btL;        
                    }     
                    else      
                    {          
                        float		temp1,temp2;
                
                        if (l < 0.5)            
                            temp2 = l * (1 + s);          
                        else            
                            temp2 = l + s - (l*s);
    
                        temp1 = 2 * l - temp2;
    
                        r = Real2Byte(255 * Hue_2_RGB(temp1, temp2, h + 1f/3f));
                        g = Real2Byte(255 * Hue_2_RGB(temp1, temp2, h));
                        b = Real2Byte(255 * Hue_2_RGB(temp1, temp2, h - 1f/3f));
    
                    }
                    return (((uint)r) << 16) + (((uint)g) << 8) + (uint)b;
                }

                float Hue_2_RGB (float f1, float f2, float fH)
                {
                    if (fH < 0)
                        fH++;

                    if (fH > 1)
                        fH--;

                    if (6*fH < 1)
                        return f1 + (f2 - f1) * 6 * fH;

                    if (2*fH < 1)
                        return f2;

                    if (3*fH < 2)
                        return f1 + (f2 - f1) * (2f/3f - fH) * 6;

                    return f1;
                }

                byte Real2Byte(float f)
                {                
                    return (byte)(f + 0.5);
                }

            }
            #endregion
        }

        #endregion

        #region  ** Unknown button type **
        /// <summary>
        /// Placeholder for selector values that match no known style; it draws a visible marker
        /// instead of a button.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [TypeGuidAttribute("{1D99A7D6-4DB5-4c82-9D16-DDB79B3F6198}")]
        public class DrawUnknownButtonImplementation : DrawButtonImplementation
        {

            #region ** initialisation **
            public DrawUnknownButtonImplementation()
            {
            }

            public DrawUnknownButtonImplementation(DrawButtonOnClientCommand parentCmd):base(parentCmd)
            {
            }
            #endregion

            #region ** implementation **
            /// <summary>
            /// Reads nothing from rh, so the stream is left positioned just after the selector
            /// byte.
            /// </summary>
            public override void FillData(ReadHelper rh)
            {
            }

            /// <summary>
            /// Ignores bPressed and draws the same marker in both states.
            /// </summary>
            public override void Execute(System.Drawing.Graphics g, IVisualEditorRenderer rend, bool bPressed)
            {
                Draw (g,rend, _parent.TransformedRectangle(rend));
            }

            /// <summary>
            /// Static so the marker can be drawn for a rectangle without any instance. It outlines
            /// the rectangle and writes the label with the renderer's current font and font brush,
            /// clipped to r.
            /// </summary>
            public static void Draw(System.Drawing.Graphics g, IVisualEditorRenderer rend, Rectangle r)
            {
                g.DrawRectangle (Pens.LightSalmon,r);
                g.DrawString ("Unknown Buttontype", rend.VisuState.FontState, rend.VisuState.FontBrush, r);
            }
            #endregion
        }
        #endregion
        #endregion
    }
}
