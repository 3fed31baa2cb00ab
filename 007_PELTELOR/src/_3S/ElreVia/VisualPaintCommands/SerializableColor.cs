using System;

using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    /// <summary>
    /// Serializable color
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{DE38083D-5AA2-4FFB-8A8F-09D935061D50}")]
    public class SerializableColor : GenericObject2
    {
        /// <summary>
        /// copy of serialized color
        /// </summary>
        int m_iColor;
        /// <summary>
        /// deserialized color
        /// </summary>
        Color m_Color;

        /// <summary>
        /// default costructor
        /// </summary>
        public SerializableColor()
        {
        }

        /// <summary>
        /// constructor initialising a serializable color
        /// </summary>
        /// <param name="col">color which is to serialize</param>
        public SerializableColor(Color col)
        {
            m_Color = col;
        }

        /// <summary>
        /// gets the deserialized color
        /// </summary>
        public Color LoadedColor
        {
            get
            {
                return m_Color;
            }
        }


        #region Properties
        /// <summary>
        /// attribute to handle serialization of color
        /// </summary>
        [DefaultSerialization("SafeableColorInt"), StorageVersion("3.3.0.0")]
        int SafeableColor
        {
            get
            {
                // Saving always uses m_Color. A loaded value goes into m_iColor and becomes
                // visible in LoadedColor only after AfterDeserialize.
                return m_Color.ToArgb();
            }

            set
            {
                this.m_iColor = value;
            }
        }
        #endregion

        /// <summary>
        /// method is supposed to be called by serialization object after all
        /// values were deserialized
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();

            // m_iColor is negative for alpha of 128 or more, because the arithmetic shift copies
            // the sign bit, and the mask removes those bits. For example, 0x80FF0000 gives a=128,
            // r=255, g=0, b=0.
            int a = (m_iColor >> 24) & 0xff;
            int r = (m_iColor >> 16) & 0xff;
            int g = (m_iColor >> 8) & 0xff;
            int b = (m_iColor ) & 0xff;

            m_Color = Color.FromArgb(a,r,g,b);
        }
    }

    /// <summary>
    /// serializable point
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{DE325BE8-AD0A-49FB-8CB2-FD4A38973D2B}")]
    public class SerializablePoint :
        GenericObject2
    {
        #region attributes
        /// <summary>
        /// serialized point
        /// </summary>
        Point m_pt;
        int m_iX;
        int m_iY;
        #endregion

        #region constructor
        /// <summary>
        /// default constructor
        /// </summary>
        public SerializablePoint()
        {
        }

        /// <summary>
        /// constructor initialising a serializable point
        /// </summary>
        /// <param name="pt">point which is to serialize</param>
        public SerializablePoint(Point pt)
        {
            m_pt = pt;
        }
        #endregion


        #region public function
        /// <summary>
        /// gets the deserialized point
        /// </summary>
        public Point LoadedPoint
        {
            get { return m_pt; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// x value
        /// </summary>
        [StorageVersion("3.3.0.0"), DefaultSerialization("SafeablePointX")]
        int X
        {
            // Saving reads m_pt, while loading fills m_iX and m_iY. LoadedPoint keeps its old
            // value until AfterDeserialize runs.
            get { return m_pt.X; }
            set { this.m_iX = value; }
        }

        /// <summary>
        /// y value
        /// </summary>
        [DefaultSerialization("SafeablePointY"), StorageVersion("3.3.0.0")]
        int Y
        {
            get { return m_pt.Y; }
            set { this.m_iY = value; }
        }
        #endregion

        #region Post Deserialization
        /// <summary>
        /// method is supposed to be called by serialization object after all
        /// values were deserialized
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
            // The point is rebuilt only after both coordinates are set. A missing value stays 0.
            m_pt = new Point(m_iX, m_iY);
        }
        #endregion
    }

    /// <summary>
    /// serializable size
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{1CEEB891-09DA-4842-A38F-56774FB84159}")]
    public class SerializableSize :
        GenericObject2
    {
        #region attributes
        /// <summary>
        /// serialized size
        /// </summary>
        Size m_Size;

        int m_sizeX;
        int m_sizeY;
        #endregion

        #region constructor
        /// <summary>
        /// default constructor
        /// </summary>
        public SerializableSize()
        {
        }

        /// <summary>
        /// constructor initialising a serializable size
        /// </summary>
        /// <param name="size">size which is to serialize</param>
        public SerializableSize(Size size)
        {
            m_Size = size;
        }
        #endregion

        #region public function
        /// <summary>
        /// gets the deserialized size
        /// </summary>
        public Size LoadedSize
        {
            get { return m_Size; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// width
        /// </summary>
        [StorageVersion("3.3.0.0"), DefaultSerialization("SafeableSizeX")]
        int SizeX
        {
            get { return m_Size.Width; }
            set { this.m_sizeX = value; }
        }

        /// <summary>
        /// height
        /// </summary>
        [StorageVersion("3.3.0.0"), DefaultSerialization("SafeableSizeY")]
        int Y
        {
            // The property named Y carries the height, under the key SafeableSizeY.
            get { return m_Size.Height; }
            set { this.m_sizeY = value; }
        }
        #endregion

        #region Post Deserialization
        /// <summary>
        /// method is supposed to be called by serialization object after all
        /// values were deserialized
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
            // The size is rebuilt from the two loaded fields. Until then LoadedSize returns the
            // value from before loading.
            m_Size = new Size(m_sizeX, m_sizeY);
        }
        #endregion
    }

    /// <summary>
    /// serializable rectangle
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{AA272F68-E1C0-45D5-90BB-B460F9D5ABB5}")]
    public class SerializableRectangle :
        GenericObject2
    {
        #region attributes
        /// <summary>
        /// serialized rectangle
        /// </summary>
        Rectangle m_Rect;
        Point m_Location;
        Size m_Size;
        #endregion

        #region constructor
        /// <summary>
        /// default constructor
        /// </summary>
        public SerializableRectangle()
        {
        }

        /// <summary>
        /// constructor initialising a serializable rectangle
        /// </summary>
        /// <param name="rect">rectangle which is to serialize</param>
        public SerializableRectangle(Rectangle rect)
        {
            m_Rect = rect;
        }
        #endregion

        #region public function
        /// <summary>
        /// gets the deserialized rectangle
        /// </summary>
        public Rectangle LoadedRect
        {
            get { return m_Rect; }
        }
        #endregion
     
        #region properties
        /// <summary>
        /// localization
        /// </summary>
        [StorageVersion("3.3.0.0"), DefaultSerialization("SafeableRectLocation")]
        SerializablePoint Location
        {
            // Location and Size are stored as nested serializable objects instead of plain
            // integers.
            get { return new SerializablePoint(m_Rect.Location); }
            // The setter reads LoadedPoint, so the nested object must already have had
            // AfterDeserialize run, or its default point is taken. A null value throws
            // NullReferenceException.
            set { this.m_Location = value.LoadedPoint; }
        }

        /// <summary>
        /// size
        /// </summary>
        [StorageVersion("3.3.0.0"), DefaultSerialization("SafeableRectSize")]
        SerializableSize Size
        {
            get { return new SerializableSize(m_Rect.Size); }
            set { this.m_Size = value.LoadedSize; }
        }


        #endregion

        #region Post Deserialization
        /// <summary>
        /// method is supposed to be called by serialization object after all
        /// values were deserialized
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
            // The rectangle is rebuilt from the location and size captured by the two setters.
            m_Rect = new Rectangle(m_Location, m_Size);
        }
        #endregion
    }

    /// <summary>
    /// serializable font
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{6732F842-BAB8-47FC-823E-82DB1334F69B}")]
    public class SerializableFont :
        GenericObject2
    {
        #region attributes
        /// <summary>
        /// serialized font
        /// </summary>
        Font m_Font;
        /// <summary>
        /// serialized font name
        /// </summary>
        string m_stFontName;
        /// <summary>
        /// serialized font height
        /// </summary>
        int m_iFontHeight;
        /// <summary>
        /// serialized font style
        /// </summary>
        FontStyle m_FontStyle;
        #endregion

        #region constructor
        /// <summary>
        /// default constructor
        /// </summary>
        public SerializableFont()
        {
        }

        /// <summary>
        /// constructor initialising a serializable font
        /// </summary>
        /// <param name="ft">font which is to serialize</param>
        public SerializableFont(Font ft)
        {
            m_Font = ft;
        }
        #endregion
        
        #region public function
        /// <summary>
        /// gets the deserialized font
        /// </summary>
        public Font LoadedFont
        {
            get
            {
                System.Diagnostics.Debug.Assert(this.m_Font != null);
                return m_Font;
            }
        }
        #endregion
     
        #region Properties
        /// <summary>
        /// font name serializable
        /// </summary>
        [StorageVersion("3.3.0.0"), DefaultSerialization("SafeableFontName")]
        string FontName
        {
            get
            {
                System.Diagnostics.Debug.Assert(this.m_Font != null);
                return this.m_Font.Name;
            }
            set
            {
                this.m_stFontName = value;
            }
        }

        /// <summary>
        /// font height serializable
        /// </summary>
        [StorageVersion("3.3.0.0"), DefaultSerialization("SafeableFontHeight")]
        int FontHeight
        {
            get
            {
                System.Diagnostics.Debug.Assert(this.m_Font != null);
                // The size is truncated to an int, so a font of size 10.5 is saved as 10.
                return (int)m_Font.Size;
            }
            set
            {
                this.m_iFontHeight = value;
            }
        }        

        /// <summary>
        /// font style serializable
        /// </summary>
        [StorageVersion("3.3.0.0"), DefaultSerialization("SafeableFontStyle")]
        int FontStyle
        {
            get
            {
                System.Diagnostics.Debug.Assert(this.m_Font != null);
                // FontStyle is saved as the integer value of its flags. For example, Bold | Italic
                // gives 3.
                return (int)m_Font.Style;
            }
            set
            {
                this.m_FontStyle = (FontStyle)value;
            }
        }
        #endregion

        #region Post Deserialization
        /// <summary>
        /// method is supposed to be called by serialization object after all
        /// values were deserialized
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
            // The font is always recreated in pixels, whatever unit the saved font had. A 12-point
            // font therefore comes back as a 12-pixel font.
            m_Font = new Font(
            m_stFontName, m_iFontHeight, m_FontStyle, GraphicsUnit.Pixel);
        }
        #endregion
    }

    /// <summary>
    /// serializable brush
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{9BB03841-C83F-49E4-9A80-A4B85DC59701}")]
    public class SerializableBrush :
        GenericObject2
    {
        #region attributes
        /// <summary>
        /// serialized brush
        /// </summary>
        Brush m_br;
        /// <summary>
        /// color of serialized brush
        /// </summary>
        Color m_BrushColor;
        #endregion

        #region constructor
        /// <summary>
        /// default constructor
        /// </summary>
        public SerializableBrush()
        {
        }

        /// <summary>
        /// constructor initialising a serializable brush
        /// </summary>
        /// <param name="br">brush which is to serialize</param>
        public SerializableBrush(Brush br)
        {
            m_br = br;
        }
        #endregion
        
        #region public function
        /// <summary>
        /// gets the deserialized brush
        /// </summary>
        public Brush LoadedBrush
        {
            get
            {
                System.Diagnostics.Debug.Assert(this.m_br != null);
                return m_br;
            }
        }
        #endregion
     
        #region Properties
        /// <summary>
        /// serializable brush color
        /// </summary>
        [StorageVersion("3.3.0.0"), DefaultSerialization("SafeableBrushColor")]
        SerializableColor SafeableBrushColor
        {
            get
            {
                // Only SolidBrush can be saved. Any other brush type makes the cast below throw
                // InvalidCastException.
                System.Diagnostics.Debug.Assert(m_br is SolidBrush);
                return new SerializableColor(((SolidBrush)(this.m_br)).Color);
            }
            set
            {
                m_BrushColor = value.LoadedColor;
            }
        }
        #endregion

        #region Post Deserialization
        /// <summary>
        /// method is supposed to be called by serialization object after all
        /// values were deserialized
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
            // The loaded brush is always a new SolidBrush of the saved color.
            m_br = new SolidBrush(m_BrushColor);
        }
        #endregion
    }
    /// <summary>
    /// serializable pen
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{56BB7501-7921-46B1-A297-075A357DAB33}")]
    public class SerializablePen :
        GenericObject2
    {
        #region attributes
        /// <summary>
        /// color of serialized pen
        /// </summary>
        Color m_Color;
        /// <summary>
        /// serialized pen
        /// </summary>
        Pen m_Pen;
        /// <summary>
        /// pen line width of serialized pen
        /// </summary>
        float m_fLineWidth;
        /// <summary>
        /// pen dash style of serialized pen
        /// </summary>
        uint m_dwFlags;
        #endregion

        #region constructor
        /// <summary>
        /// default constructor
        /// </summary>
        public SerializablePen()
        {
        }

        /// <summary>
        /// constructor initialising a serializable pen
        /// </summary>
        /// <param name="pen">pen which is to serialize</param>
        public SerializablePen(Pen pen)
        {
            m_Pen = pen;
        }
        #endregion
        
        #region public function
        /// <summary>
        /// gets the deserialized pen
        /// </summary>
        public Pen LoadedPen
        {
            get
            {
                System.Diagnostics.Debug.Assert(m_Pen != null);
                return m_Pen;
            }
        }
        #endregion
     
        #region Properties
        /// <summary>
        /// serializable pen color
        /// </summary>
        [StorageVersion("3.3.0.0"), DefaultSerialization("SafeablePenColor")]
        SerializableColor SafeableColor
        {
            get
            {
                System.Diagnostics.Debug.Assert(this.m_Pen != null);
                return new SerializableColor(this.m_Pen.Color);
            }
            set
            {
                m_Color = value.LoadedColor;
            }
        }

        /// <summary>
        /// serializable pen line width
        /// </summary>
        [StorageVersion("3.3.0.0"), DefaultSerialization("SafeablePenLineWidth")]
        float LineWidth
        {
            get
            {
                System.Diagnostics.Debug.Assert(this.m_Pen != null);
                return m_Pen.Width;
            }
            set
            {
                this.m_fLineWidth = value;
            }
        }

        /// <summary>
        /// serializable pen dash style
        /// </summary>
        [StorageVersion("3.3.0.0"), DefaultSerialization("SafeablePenDashStyle")]
        uint Flags
        {
            // Only color, width and these four dash styles are saved. Solid, custom and any other
            // style are written as 0.
            get
            {
                System.Diagnostics.Debug.Assert(this.m_Pen != null);
                // Reading this property also overwrites m_dwFlags with the freshly mapped value.
                m_dwFlags = 0;
                switch (this.m_Pen.DashStyle)
                {
                    case System.Drawing.Drawing2D.DashStyle.Dash:
                        m_dwFlags = 1;
                        break;
                    case System.Drawing.Drawing2D.DashStyle.Dot:
                        m_dwFlags = 2;
                        break;
                    case System.Drawing.Drawing2D.DashStyle.DashDot:
                        m_dwFlags = 3;
                        break;
                    case System.Drawing.Drawing2D.DashStyle.DashDotDot:
                        m_dwFlags = 4;
                        break;
                }
                return m_dwFlags;
            }      
            set
            {
                m_dwFlags = value;
            }
        }
        #endregion

        #region Post Deserialization
        /// <summary>
        /// method is supposed to be called by serialization object after all
        /// values were deserialized
        /// </summary>
        public override void AfterDeserialize()
        {
            base.AfterDeserialize();
            // The pen starts with the default solid style. Flags outside 1 to 4 leave it solid.
            m_Pen = new Pen(this.m_Color, m_fLineWidth);
            if ((m_dwFlags > 0) && (m_dwFlags < 5))
            {
                switch (m_dwFlags)
                {
                    case 1:
                        this.m_Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                        break;
                    case 2:
                        this.m_Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                        break;
                    case 3:
                        this.m_Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
                        break;
                    case 4:
                        this.m_Pen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
                        break;
                }
            }
        }
        #endregion
    }
}
