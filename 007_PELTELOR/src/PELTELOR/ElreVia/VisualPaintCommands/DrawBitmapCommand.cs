/*
 * Holds a bitmap-drawing command and its offline variant, which are loaded from a binary command
 * stream or through attribute-based serialization. The reading constructor reads a bitmap id, four
 * corner points and flags, and derives an angle and an axis-aligned rectangle from the points.
 * Execute draws nothing. The offline variant only adds moving and scaling of the stored rectangle.
 */
using System.Drawing;
using System.Text;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    #region DrawBitmapCommand
    [StorageVersionAttribute("3.3.0.0")]
    [TypeGuidAttribute("{2CA20D4C-3CC1-4a21-B216-A0B210A01281}")]
    public class DrawBitmapCommand : RectangleCommandBase
    {
        [DefaultDuplicationAttribute(Core.Objects.DuplicationMethod.SameRef)]
        [DefaultSerializationAttribute("DrawBitmapID")]
        [StorageVersionAttribute("3.3.0.0")]
        protected string BitmapID
        {
            get { return m_stBitmapID; }
            set { m_stBitmapID = value; }
        }

        [DefaultSerialization("DrawBitmapFlags")]
        [StorageVersionAttribute("3.3.0.0")]
        [DefaultDuplicationAttribute(Core.Objects.DuplicationMethod.SameRef)]
        protected uint BitmapFlags
        {
            get { return m_dwBitmapFlags; }
            set { m_dwBitmapFlags = value; }
        }

        [StorageVersionAttribute("3.3.0.0")]
        [DefaultDuplicationAttribute(Core.Objects.DuplicationMethod.SameRef)]
        [DefaultSerialization("DrawRectCommandAngle")]
        protected float Angle
        {
            get { return m_fAngle; }
            set
            {
                // A NaN angle from storage is stored as 0, so later angle arithmetic never sees
                // NaN.
                if (float.IsNaN(value))
                    value = 0;
                m_fAngle = value;
            }
        }

        private string m_stBitmapID = string.Empty;
        private uint m_dwBitmapFlags;
        private float m_fAngle;

        public DrawBitmapCommand()
        {
        }

        /// <summary>
        /// Deserialization Member
        /// </summary>
        /// <param name="rh">ReadHelper</param>
        public DrawBitmapCommand(ReadHelper rh)
        {
            // The bitmap id is a word-length-prefixed string decoded with the system default code
            // page.
            ushort wLength = rh.ReadWord();
            m_stBitmapID = rh.ReadString(wLength, Encoding.Default);

            Point[] points = Read4PointRectangle(rh);

            m_dwBitmapFlags = rh.ReadDWord();
            // This DWORD is read and discarded only to advance the stream past it.
            rh.ReadDWord();
            m_fAngle = GeometricUtils.CalculateAngleByPoints(points);
            // Unlike DrawImageCommand, the rectangle is spanned by points 0 and 2 even when the
            // points are rotated. The rotation survives only in m_fAngle.
            Rectangle = RectangleCommandBase.GetRectangle(points[0].X, points[0].Y, points[2].X, points[2].Y);
        }

        public override void Execute(Graphics g, IVisualEditorRenderer rend)
        {
            // do nothing here
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("DrawBitmapCommand:\r\n\tBitmapID: {0}, BitmapFlags: {1}\r\n\t, Angle: {2}\r\n\t{3}",
                 m_stBitmapID, m_dwBitmapFlags, m_fAngle, base.ToString());
            return sb.ToString();
        }
    }
    #endregion //DrawBitmapCommand

    #region OfflineDrawBitmapCommand
    [StorageVersionAttribute("3.3.0.0")]
    [TypeGuidAttribute("{B7111E06-1AB9-4a32-8EC9-21A1849DCD79}")]
    public class OfflineDrawBitmapCommand : DrawBitmapCommand, IOfflinePositionablePaintCommand
    {
        public OfflineDrawBitmapCommand()
        {
        }

        public OfflineDrawBitmapCommand(ReadHelper rh)
            : base(rh)
        {
        }

        #region IOfflinePaintPositionable Members

        public System.Drawing.Rectangle SurroundingRectangle
        {
            get { return Rectangle; }
        }

        public void Scale(System.Drawing.Point ptRef, double x, double y)
        {
            // Scaling about ptRef is delegated to OfflineRectCommandHelper, and the result
            // replaces the stored rectangle.
            Rectangle = OfflineRectCommandHelper.Scale(Rectangle, ptRef, x, y);
        }

        public void Offset(int x, int y)
        {
            // Rectangle is a struct returned by value, so the copy is offset and then assigned
            // back. Calling Offset on the property directly would change only a temporary.
            Rectangle rect = Rectangle;
            rect.Offset(x, y);
            Rectangle = rect;
        }
        #endregion

        public override string ToString()
        {
            return string.Format("OfflineDrawBitmapCommand:\n\t{0}", base.ToString());
        }
    }
    #endregion //OfflineDrawBitmapCommand

}
