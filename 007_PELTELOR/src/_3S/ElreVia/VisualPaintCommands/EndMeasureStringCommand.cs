using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    /// <summary>
    /// Resembles the end masurement command
    /// </summary>
    [TypeGuid("{3263E1E0-4FD4-48F1-9463-1D42106A6165}")]
    [StorageVersion("3.5.0.0")]
    public class EndMeasureStringCommand : 
        CommandBase
    {
        /// <summary>
        /// discribes the number of commands
        /// </summary>
        uint    m_dwCount;
        /// <summary>
        /// indicates whether the command is formatted in intel byte order
        /// </summary>
        bool    _bIntelByteorder;

        /// <summary>
        /// default constructor
        /// </summary>
        public EndMeasureStringCommand()
        {

        }

        /// <summary>
        /// constructor which reads the command from an instance of IReadHelper
        /// </summary>
        /// <param name="rh"></param>
        public EndMeasureStringCommand(ReadHelper rh)
        {
            // The payload is one dword. The reader's byte order is kept so that the reply posted
            // from Execute uses the same order as the incoming command.
            m_dwCount     = rh.ReadDWord();                        
            _bIntelByteorder = rh.IntelByteOrder;
        }

        /// <summary>
        /// returns the size of the component as an array of bytes
        /// </summary>
        /// <param name="size">the size of the component</param>
        /// <param name="bIntelByteorder">indicates whether the data is formatted in intel byte order</param>
        /// <returns>the size of the component as an array of bytes</returns>
        private byte[] GetSizeAsBytes(Size size, bool bIntelByteorder)
        {
            // Each size becomes four bytes, and only the low 16 bits of width and height are kept.
            // Width 300 (0x012C) and height 20 give 2C 01 14 00 in Intel order and 01 2C 00 14
            // otherwise.
            byte[] arr = new byte[4];
            if (bIntelByteorder)
            {
                arr[0] = (byte)((uint)size.Width & (uint)0xFF);
                arr[1] = (byte)((uint)(size.Width >> 8) & (uint)0xFF);
                arr[2] = (byte)((uint)size.Height & (uint)0xFF);
                arr[3] = (byte)((uint)(size.Height >> 8) & (uint)0xFF);
            } else
            {
                // In non-Intel order the high byte of each 16-bit value comes first, while width
                // still comes before height.
                arr[1] = (byte)((uint)size.Width & (uint)0xFF);
                arr[0] = (byte)((uint)(size.Width >> 8) & (uint)0xFF);
                arr[3] = (byte)((uint)size.Height & (uint)0xFF);
                arr[2] = (byte)((uint)(size.Height >> 8) & (uint)0xFF);
            }
            return arr;
        }
        #region IVisualPaintCommand Members

        /// <include file="Includes/IVisualPaintCommand.xml" path="IVisualPaintCommand_doc/Execute/*" />
        public override void Execute(Graphics g, IVisualEditorRenderer rend)
        {
            Debug.Assert((rend.Data != null) && (rend.Data is VisuStateData));

            VisuStateData visuStateData = rend.Data as VisuStateData;
            Debug.Assert(visuStateData.MeasureStringData != null);
            // Only online renderers receive the measured sizes. For any other renderer this
            // command draws and sends nothing.
            if (rend is IOnlineEditorRenderer)
            {
                // Four bytes per measured size. An empty MeasureStringData posts a zero-length
                // array.
                int iSize = visuStateData.MeasureStringData.Count * 4;
                byte[] arrOut = new byte[iSize];
                int iCount = 0;

                // Sizes are written in the order MeasureStringData enumerates them, each at offset
                // iCount, which steps by 4.
                foreach (Size siz in visuStateData.MeasureStringData)
                {
                    byte[] arrTmp = GetSizeAsBytes(siz, this._bIntelByteorder);
                    arrTmp.CopyTo(arrOut, iCount);
                    iCount += 4;
                }
                ((IOnlineEditorRenderer)rend).PostEvent(518, (IntPtr)0, (IntPtr)0, Rectangle.Empty, arrOut);
            }
        }

        #endregion


        #region New properties for version 3.5.0.0
        /// <summary>
        /// gets/sets the count property
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Always), DefaultSerialization("EndMeasureStringCommandCount"), StorageVersion("3.5.0.0")]
        protected uint Count
        {
            get
            {
                return this.m_dwCount;
            }
            set
            {
                this.m_dwCount = value;
            }
        }
        #endregion


        /// <summary>
        /// returns the command as a string for debugging purposes
        /// </summary>
        /// <returns>command as string</returns>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat("EndMeasureStringCommand:\n\tCount: {0}", m_dwCount);
            return sb.ToString();
        }

    }


    #region DrawPieCommand power version with 2D transformation
    /// <summary>
    /// Resembles the pie command, drawing a pseudo-3dimensional pie or an arc. Additionally this class features 
    /// the possibility to positionate this object in 2 dimensions
    /// </summary>
    [TypeGuid("{920B747F-A7AA-40F1-AD3B-107D9E53E8D3}")]
    [StorageVersion("3.5.0.0")]
    public class DrawPieCommand :
        RectangleCommandBase
    {
        /// <summary>
        /// Maps the visible start and sweep angles onto the given rectangle by scaling each angle's
        /// tangent by Height / Width. On a square the angles stay unchanged.
        /// </summary>
        private class AngleTransformation
        {
            private readonly float _startAngle;
            private readonly float _sweepAngle;

            public AngleTransformation(Rectangle r, float startAngle, float sweepAngle)
            {                
                _startAngle = TransformAngle(r, startAngle);
                // The sweep is the difference of the two transformed end angles, so the
                // transformed start and end points lie on the same rays as the visible ones.
                _sweepAngle = TransformAngle(r, startAngle + sweepAngle) - this._startAngle;

                // A single 360 is added when the transformed end lies before the start. For
                // example, on a circle, start 0 with sweep -90 becomes sweep 270.
                if (_sweepAngle < 0)
                {
                    _sweepAngle += 360;
                }

                // A sweep of a full turn or more is kept as given, so a full ellipse is drawn.
                if (Math.Abs(sweepAngle) >= 360)
                {
                    _sweepAngle = sweepAngle;
                }
            }
            public float StartAngleDegrees
            {
                get { return _startAngle; }
            }
            public float SweepAngleDegrees
            {
                get { return _sweepAngle; }
            }

            /// <summary>
            /// Returns the visible clockwise angle in degrees. On a 200x100 rectangle, 45 degrees
            /// becomes 333.43 mathematical degrees after correction and is returned as 26.57.
            /// </summary>
            private float TransformAngle(Rectangle r, float angleVisible )
            {
                // convert visible degree angle to mathematical angle
                // mathematical angles are defined counter clock wise
                // a visible angle of 90˚ is equal to the mathematical angle of -90˚ ( = 360˚ - 90˚).
                double angleMathematical = (360 - angleVisible) * Math.PI / 180.0;
                // mathematical screen coordinate system
                //
                //            \ | 90     
                //          135\|/45
                //        ------+-------- 0 / 360        
                //        225/|\315        
                //         /  |  \
                //             270

                double sin = Math.Sin(angleMathematical);
                double cos = Math.Cos(angleMathematical);

                // Near 90 and 270 degrees the tangent has no finite value, and a zero width would
                // divide by zero. In both cases the visible angle is returned unchanged.
                if (Math.Abs(cos) < 1e-7 || r.Width == 0)
                {
                    return angleVisible;
                }

                // Math.Atan only yields -90 to 90 degrees, so the quadrant is restored below from
                // the signs of sin and cos. A zero height gives 0 here.
                double angleMathematicalTransformed = Math.Atan(Math.Tan(angleMathematical) * r.Height / r.Width);

                // Angles in the left half plane (cos < 0) are moved by 180 degrees back into that
                // half.
                if (cos < 0)
                {
                    angleMathematicalTransformed += Math.PI;
                }
                else if (sin < 0 && cos > 0)
                {
                    // Angles in the lower right quadrant are lifted from negative values into the
                    // 270 to 360 range.
                    angleMathematicalTransformed += 2 * Math.PI;
                }

                // Converts back to the visible clockwise angle, in the range used by the Graphics
                // calls.
                double angleVisibleTransformed = 2 * Math.PI - angleMathematicalTransformed;
                return (float)(angleVisibleTransformed * 180 / Math.PI);
            }

        }

        #region Enum
        /// <summary>
        /// enum for different pie command types
        /// </summary>
        protected enum PieType : ushort
        {
            /// <summary>
            /// These values come straight from the command buffer. Execute draws nothing for any
            /// other value on a rectangle of non-zero size.
            /// </summary>
            Arc = 0,
            Pie = 1
        };
        #endregion


        #region local variables
        /// <summary>
        /// indicates the type of the command. It can be one of the PieType members
        /// </summary>
        protected PieType m_Type;

        /// <summary>
        /// indicates the angle of the command
        /// </summary>
        float m_fAngleRad;

        /// <summary>
        /// indicates the angle at which the pie will start
        /// </summary>
        int m_iStartAngle;

        /// <summary>
        /// indicates the angle the circle sector will cover
        /// </summary>
        int m_iSweepAngle;
        #endregion

        #region Constructor
        /// <summary>
        /// default constructor
        /// </summary>
        public DrawPieCommand()
        {
        }

        /// <summary>
        /// constructor initialising this command from an ReadHelper object
        /// </summary>
        /// <param name="rh">reader which is used to parse the data</param>
        public DrawPieCommand(ReadHelper rh)
        {
            // The read order is fixed by the buffer layout: four corner points, then start angle,
            // sweep angle and type as 16-bit words. ReadWord yields a ushort here, so angles from
            // the buffer are never negative.
            Point[] arrPt = Read4PointRectangle(rh);
            m_iStartAngle = rh.ReadWord();
            m_iSweepAngle = rh.ReadWord();
            m_Type = (PieType)rh.ReadWord();
            // The rotation angle is derived from the corner points first, and the rectangle is
            // then stored unrotated so that Execute can apply the rotation to the Graphics object.
            m_fAngleRad = GeometricUtils.CalculateAngleByPoints(arrPt);
            Rectangle = GetRotatableRectangle(arrPt, m_fAngleRad);
        }
        #endregion

        #region IPaintCommand
        /// <include file="Includes/IVisualPaintCommand.xml" path="IVisualPaintCommand_doc/Execute/*" />
        public override void Execute(Graphics g, IVisualEditorRenderer rend)
        {
            // Everything drawn inside this block uses the rotated coordinate system. Disposing the
            // returned object undoes the transformation.
            using (RotateTransform(g, m_fAngleRad))
            {
                Rectangle visibleArea = TransformedRectangle(rend);
                Brush brush = rend.VisuState.FillState;
                Brush gradientBrush = null;

                IVisuState3 state3 = rend.VisuState as IVisuState3;
                if (state3 != null && state3.CurrentGradient != null && state3.bUseGradient)
                {
                    // The gradient area is one pixel larger on every side than the drawn shape.
                    // For example, 10,10 50x20 becomes 9,9 52x22.
                    Rectangle r = new Rectangle(visibleArea.X - 1, visibleArea.Y - 1, visibleArea.Width + 2, visibleArea.Height + 2);                    
                    brush = gradientBrush = state3.CurrentGradient.CreateGradientBrush(r);
                }
                // Angles are transformed for the rectangle actually drawn, after
                // TransformedRectangle, and not for the stored one.
                AngleTransformation angel = new AngleTransformation(visibleArea, m_iStartAngle, m_iSweepAngle);
                // With zero width or height no pie or arc is drawn. The rectangle's diagonal is
                // drawn as a line with the line pen instead.
                if (visibleArea.Width != 0 && visibleArea.Height != 0)
                {
                    switch (m_Type)
                    {
                        case PieType.Arc:
                            g.DrawArc((Pen)rend.VisuState.LineState, visibleArea, angel.StartAngleDegrees, angel.SweepAngleDegrees);
                            break;
                        case PieType.Pie:
                            g.FillPie(brush, visibleArea, angel.StartAngleDegrees, angel.SweepAngleDegrees);
                            g.DrawPie((Pen)rend.VisuState.LineState, visibleArea,angel.StartAngleDegrees,angel.SweepAngleDegrees);
                            break;
                    }
                }
                else
                {
                    // Hack: Fill line
                    g.DrawLine(
                    (Pen)rend.VisuState.LineState,
                    visibleArea.Left,
                    visibleArea.Top,
                    visibleArea.Right,
                    visibleArea.Bottom);
                }
                // The gradient applies to this one command. The flag is cleared so that later
                // fills use FillState unless the flag is set again.
                if (state3 != null && state3.bUseGradient)
                {
                    state3.bUseGradient = false;
                }
                if (gradientBrush != null)
                {
                    gradientBrush.Dispose();
                }
            }
        }
        #endregion

        #region New Properties for version 3.5.
        /// <summary>
        /// gets/sets the type of the circle sector
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Always), DefaultSerialization("DrawPieCommandType"), StorageVersion("3.5.0.0")]
        protected ushort Type
        {
            get
            {
                return (ushort)m_Type;
            }
            set
            {
                // Any ushort is accepted without a range check. Values other than Arc and Pie
                // cause Execute to draw nothing.
                m_Type = (PieType)value;
            }
        }


        /// <summary>
        /// gets/sets the angle of the command
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Always), DefaultSerialization("DrawPieCommandAngle"), StorageVersion("3.5.0.0")]
        protected float Angle
        {
            get
            {
                return this.m_fAngleRad;
            }
            set
            {
                // A NaN angle is stored as 0 so that the rotation applied in Execute stays
                // defined.
                if (float.IsNaN(value))
                {
                    value = 0;
                }
                this.m_fAngleRad = value;
            }
        }


        /// <summary>
        /// gets/sets the start angle of the command
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Always), DefaultSerialization("DrawPieCommandStartAngle"), StorageVersion("3.5.0.0")]
        protected int StartAngle
        {
            get
            {
                return this.m_iStartAngle;
            }
            set
            {
                this.m_iStartAngle = value;
            }
        }


        /// <summary>
        /// gets/sets the end angle of the command
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Always), DefaultSerialization("DrawPieCommandSweepAngle"), StorageVersion("3.5.0.0")]
        protected int SweepAngle
        {
            get
            {
                return this.m_iSweepAngle;
            }
            set
            {
                this.m_iSweepAngle = value;
            }
        }
        #endregion



        /// <summary>
        /// returns the command as a string for debugging purposes
        /// </summary>
        /// <returns>command as string</returns>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendFormat(
                "DrawPieCommand:\r\n" +
                "\tType: {0}, Angle: {1}, StartAngle: {2}, SweepAngle: {3}\r\n\t{4}",
                this.m_Type, this.m_fAngleRad, this.m_iStartAngle, this.m_iSweepAngle, base.ToString());
            return sb.ToString();
        }
    }
    #endregion

    #region OfflineDrawPieCommand
    /// <summary>
    /// This class features the same functionality than DrawPieCommand plus offline capabilitys
    /// </summary>
    [TypeGuid("{D20646AC-51C8-48EA-9E72-FBDAC9C05D4D}")]
    [StorageVersion("3.5.0.0")]
    public class OfflineDrawPieCommand :
        DrawPieCommand,
        IOfflinePositionablePaintCommand
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public OfflineDrawPieCommand()
        {
        }


        /// <summary>
        /// constructor initialising this command from an ReadHelper object
        /// </summary>
        /// <param name="rh">reader which is used to parse the data</param>
        public OfflineDrawPieCommand(ReadHelper rh)
            : base(rh)
        {            
        }


        #region IOfflinePositionablePaintCommand
        ///<inheritdoc/>
        public Rectangle SurroundingRectangle
        {
            get
            {
                return Rectangle;
            }
        }


        ///<inheritdoc/>
        public void Scale (Point ptRef, double x, double y)
        {
            Rectangle = OfflineRectCommandHelper.Scale(Rectangle, ptRef, x, y);
        }

        ///<inheritdoc/>
        public void Offset(int x, int y)
        {
            // Rectangle is a value type, so the offset is applied to a copy, and the copy must be
            // assigned back.
            Rectangle r = Rectangle;
            r.Offset(x, y);
            Rectangle = r;
        }
        #endregion

        /// <summary>
        /// returns the command as a string for debugging purposes
        /// </summary>
        /// <returns>command as string</returns>
        public override string ToString()
        {
            return string.Format("OfflineDrawPieCommand:\n\t{0}", base.ToString());
        }
    }
    #endregion



}
