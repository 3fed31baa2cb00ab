/*
 * Holds the abstract root for paint commands and a base for commands that paint into one stored
 * rectangle. The base turns four serialized corner points into that rectangle. When the points are
 * rotated, it also yields a matrix that maps the unrotated rectangle back onto the points. Derived
 * commands read the points with Read4PointRectangle, build the rectangle and matrix once at load
 * time, and at paint time apply the matrix through Transform or RotateTransform inside a using
 * block. They then draw into TransformedRectangle.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
    #region CommandBase

    /// <summary>
    /// Root for all paint commands. Each command implements its paint functionality by overriding <see cref="CommandBase.Execute"/>.
    /// </summary>
    [StorageVersionAttribute("3.3.0.0")]
    [TypeGuidAttribute("{A3D25B6C-767C-4925-AC1B-D35DC9140AFC}")]
    public abstract class CommandBase : Core.Objects.GenericObject2, IVisualPaintCommand
    {
        public abstract void Execute(Graphics g, IVisualEditorRenderer rend);
    }
    #endregion //CommandBase

    #region RectnagleCommandBase

    /// <summary>
    /// Base for all commands which paint a certain rectangle.
    /// </summary>
    [TypeGuidAttribute("{621AB9B1-E24E-47CE-A5D2-4DE634E30BB2}")]
    [StorageVersionAttribute("3.3.0.0")]
    public abstract class RectangleCommandBase : CommandBase
    {
        /// <summary>
        /// Backing store that Rectangle, SafeableRectangle, TransformedRectangle, RotateTransform
        /// and ToString all read, so a change here is seen by every one of them.
        /// </summary>
        [DefaultDuplicationAttribute(Core.Objects.DuplicationMethod.SameRef)]
        private Rectangle m_Rect;

        [StorageVersionAttribute("3.3.0.0")]
        [DefaultSerialization("RectangleCommandBaseRect")]
        protected SerializableRectangle SafeableRectangle
        {
            get { return new SerializableRectangle(m_Rect); }
            set { m_Rect = value.LoadedRect; }
        }
        protected Rectangle Rectangle
        {
            get { return m_Rect; }
            set { m_Rect = value; }
        }
        protected Rectangle TransformedRectangle(IVisualEditorRenderer renderer)
        {
            // A renderer that implements ITransformingRenderer maps the stored rectangle into its
            // own coordinates; any other renderer gets the stored rectangle unchanged.
            if (renderer is ITransformingRenderer)
                return ((ITransformingRenderer)renderer).TransformRectangle(Rectangle);
            else
                return Rectangle;
        }

        public RectangleCommandBase()
        {
        }

        /// <summary>
        /// Normalizes two opposite corners given in any order into a rectangle with a non-negative
        /// size. For example, (10,20) and (4,5) give location (4,5) and size 6x15.
        /// </summary>
        protected static Rectangle GetRectangle(int x1, int y1, int x2, int y2)
        {
            Point pt = new Point(Math.Min(x1, x2), Math.Min(y1, y2));
            Size sz = new Size(Math.Abs(x1 - x2), Math.Abs(y1 - y2));
            return new Rectangle(pt, sz);
        }
        /// <summary>
        /// Expects four corners in order, with point 1 along the width edge from point 0 and point
        /// 3 along the height edge. Returns the unrotated rectangle anchored at point 0.
        /// </summary>
        protected static Rectangle GetRotatableRectangle(Point[] points, float angleRad)
        {
            Debug.Assert(points != null, "points != null");
            Debug.Assert(points.Length == 4, "points.Length == 4");
            if (Math.Abs(angleRad) > float.Epsilon)
            {
                // Each side length is the Euclidean distance from point 0, rounded by adding .5
                // before truncation. For example, point 0 (0,0) and point 1 (3,4) give a width of
                // 5.
                int iWidth = (int)(Math.Sqrt(
                    (points[1].X - points[0].X) * (points[1].X - points[0].X) +
                    (points[1].Y - points[0].Y) * (points[1].Y - points[0].Y)) + .5);
                int iHeight = (int)(Math.Sqrt(
                    (points[3].X - points[0].X) * (points[3].X - points[0].X) +
                    (points[3].Y - points[0].Y) * (points[3].Y - points[0].Y)) + .5);
                return RectangleCommandBase.GetRectangle(
                    points[0].X, points[0].Y, points[0].X + iWidth, points[0].Y + iHeight);
            }
            else
            {
                // With no rotation, points 0 and 2 are opposite corners, so they span the
                // rectangle directly.
                return RectangleCommandBase.GetRectangle(points[0].X, points[0].Y, points[2].X, points[2].Y);
            }
        }
        protected static Rectangle GetRotatableRectangleAndTransform(Point[] points, float angleRad,
            bool forceDisableTransform, out Matrix transform)
        {
            Debug.Assert(points != null, "points != null");
            Debug.Assert(points.Length == 4, "points.Length == 4");

            // When the transform is disabled, the rectangle is the plain box spanned by points 0
            // and 2, and no matrix is returned.
            if (forceDisableTransform)
            {
                transform = null;
                return GetRectangle(points[0].X, points[0].Y, points[2].X, points[2].Y);
            }
            Rectangle result = GetRotatableRectangle(points, angleRad);
            if (Math.Abs(angleRad) > float.Epsilon)
            {
                // A zero width or height would divide by zero in the coefficients below, so the
                // method falls back to the untransformed rectangle by calling itself with the
                // transform disabled.
                if (result.Width == 0 || result.Height == 0)
                {
                    return GetRotatableRectangleAndTransform(points, angleRad, true, out transform);
                }
                float mxx = (float)(points[1].X - points[0].X) / (float)result.Width;  // Coefficient for X in respect to X of Point[1]
                float mxy = (float)(points[3].X - points[0].X) / (float)result.Height; // Coefficient for X in respect to Y of Point[3]
                float tx = points[0].X - (mxx * result.Left) - (mxy * result.Top); // Offfset for X

                float myy = (float)(points[1].Y - points[0].Y) / (float)result.Width;  // Coefficient for Y in respect to Y of Point[1]
                float myx = (float)(points[3].Y - points[0].Y) / (float)result.Height; // Coefficient for Y in respect to X of Point[3]
                float ty = points[0].Y - (myy * result.Left) - (myx * result.Top); // Offset for Y
                // GDI+ maps x' = mxx*x + mxy*y + tx and y' = myy*x + myx*y + ty, which sends the
                // rectangle's top-left corner to point 0, its top-right corner to point 1 and its
                // bottom-left corner to point 3. Example: p0 (10,10), p1 (10,14) and p3 (7,10)
                // give the rectangle (10,10,4,3) with mxx 0, mxy -1, tx 20, myy 1, myx 0 and ty 0.
                // The corner (14,10) then maps to (10,14), which is p1.
                transform = new Matrix(mxx, myy, mxy, myx, tx, ty);
            }
            else
            {
                transform = null;
            }
            return result;
        }

        /// <summary>
        /// Same as the overload above, but the angle is derived from the points by GeometricUtils.
        /// </summary>
        protected static Rectangle GetRotatableRectangleAndTransform(Point[] points, bool forceDisableTransform,
            out Matrix transform)
        {
            float angleRad = GeometricUtils.CalculateAngleByPoints(points);
            return GetRotatableRectangleAndTransform(points, angleRad, forceDisableTransform, out transform);
        }

        /// <summary>
        /// Applies a rotation transform.
        /// </summary>
        /// <param name="g">The graphics context</param>
        /// <param name="angleRad">Angle in radiants, watch-hand direction is positive.</param>
        /// <returns>saver to a previous transformation</returns>
        protected GraphicsContextStateSaver RotateTransform(Graphics g, float angleRad)
        {
            // The saver is told whether the transform will change. A zero angle leaves the
            // graphics untouched.
            GraphicsContextStateSaver res = new GraphicsContextStateSaver(g, angleRad != 0f);
            if (angleRad != 0f)
            {
                Matrix trans = g.Transform;

                // Converts radians to degrees for GDI+ and rotates about the rectangle's top-left
                // corner, not its centre. The rotation is applied to a copy of the current
                // transform, which is then assigned back.
                trans.RotateAt(
                    (float)(angleRad * 180.0f / System.Math.PI),
                    new PointF(
                        Rectangle.X,
                        Rectangle.Y));
                g.Transform = trans;
            }
            return res;
        }
        /// <summary>
        /// Replaces the graphics transform with m instead of multiplying it in, so any transform
        /// already set on g is discarded until the saver restores it. A null m changes nothing.
        /// </summary>
        protected GraphicsContextStateSaver Transform(Graphics g, Matrix m)
        {
            GraphicsContextStateSaver res = new GraphicsContextStateSaver(g, m != null);
            if (m != null)
                g.Transform = m;
            return res;
        }

        /// <summary>
        /// Reads four points as consecutive (X, Y) pairs of signed shorts. The order of these reads
        /// is the order of fields in the stream.
        /// </summary>
        protected Point[] Read4PointRectangle(ReadHelper rh)
        {
            Debug.Assert(rh != null, "rh != null");
            Point[] result = new Point[4];
            for (int i = 0; i < 4; i++)
            {
                result[i].X = (int)rh.ReadShort();
                result[i].Y = (int)rh.ReadShort();
            }
            return result;
        }

        public override string ToString()
        {
            return "Rectangle: " + m_Rect;
        }
    }
    #endregion //RectangleCommandBase
}
