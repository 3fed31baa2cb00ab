/*
 * Keeps a polygon's vertices in a dynamic array node of the owner's type tree, read and written
 * through TreeLinkedPointList. An element named "Line" uses the m_StaticPositionPolygon member and
 * two points; all others use m_StaticPosition and default to five points. The polygon center is
 * the average of its vertices. A line uses the base class's center logic, and its position
 * rectangle members are rewritten from its two endpoints on invalidation.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PropertyView;


namespace PELTELOR.ElreVia.VisualElem
{
	public partial class GenericVisualElem
	{
		internal partial class VisualPolygon : VisualElem
		{
			#region winapi defintion
			[DllImport("gdi32.dll")]
			private static extern IntPtr CreatePolygonRgn(Point[] lppt, int cPoints, int fnPolyFillMode);

			[DllImport("gdi32.dll")]
			public static extern int PtInRegion(IntPtr hRgn, int x, int y);

			[DllImport("gdi32.dll")]
			public static extern int DeleteObject(IntPtr hObject);
			#endregion

			#region private
			TreeLinkedPointList _points;
			IDynamicArrayNode _PointArrayRoot;
			VisualPolyShape _vps;
			
			private bool _bLine;
			#endregion

			#region ctor
			public VisualPolygon(GenericVisualElem owner, IVisualElemMemberList memberList, bool bInit, bool bUpdateCenter):
				base( owner, memberList, bInit)
			{
				IVisualElemMember vem = null;
				_bLine = owner.ElementName.Equals("Line");

				if(_bLine)
					vem = owner.GetVisualElemMember("m_StaticPositionPolygon", true, null);
				else
					vem = owner.GetVisualElemMember("m_StaticPosition", true, null);
					
				System.Diagnostics.Debug.Assert( vem != null );
				ITypeNode tn = (ITypeNode) vem.Value;
				// When several children are dynamic arrays, the last one becomes the point root.
				foreach ( ITypeNode itnChild in (IEnumerable) tn )
				{
					if ( itnChild is IDynamicArrayNode )
						_PointArrayRoot = (IDynamicArrayNode) itnChild;
				}
				System.Diagnostics.Debug.Assert( _PointArrayRoot != null );
				_points = new TreeLinkedPointList(_PointArrayRoot, this);
				
				//only for intializiation
				if (bInit)
				{
					if ( _PointArrayRoot.ChildCount == 0 )
					{
						int childrenToAdd = 5;
						if (_bLine) childrenToAdd = 2;
						_PointArrayRoot.AddChildren( childrenToAdd );
						// The list is refreshed after children are added and before the new
						// entries are written through it.
						_points.Invalidate(InvalidationFlags.IF_TYPENODE);
						if(_bLine)
						{

							_points[0].X = 0;
							_points[0].Y = 30;
							_points[1].X = 150;
							_points[1].Y = 0;
						}
						else
						{
							_points[0].X = 10;
							_points[0].Y = 20;
							
							_points[1].X = 30;
							_points[1].Y = 10;
							
							_points[2].X = 50;
							_points[2].Y = 20;
							
							_points[3].X = 40;
							_points[3].Y = 40;
							
							_points[4].X = 20;
							_points[4].Y = 40;
						}
						

						// The property tree is rebuilt after the default points are written, so it
						// shows them.
						if ( bUpdateCenter )
							CalculatePolygonCenter( ref _pCenter, _points );
						_owner.CreatePropertyTree();
					}
				}
			}
			#endregion
			
			
			#region Update
			public override void Invalidate(InvalidationFlags ifFlags)
			{
				_points.Invalidate(ifFlags);
				if (_bLine)
					AssignRectangleMembers();
			}

			
			/// <summary>
			/// Bounding box of all points, at least 1x1. An empty list yields a 1x1 box at the
			/// origin.
			/// </summary>
			private Rectangle GetSurroundRect(TreeLinkedPointList pts)
			{
				Rectangle r = Rectangle.Empty;
				if (pts.Count > 0)
				{
					int leftMost = pts[0].X;
					int rightMost = leftMost;
					int topMost = pts[0].Y;
					int bottomMost = topMost;

					for (int i = 1; i<pts.Count; ++i)
					{
						if (pts[i].X < leftMost)
							leftMost = pts[i].X;
						else if (pts[i].X > rightMost)
							rightMost = pts[i].X;
							
						if (pts[i].Y < topMost)
							topMost = pts[i].Y;
						else if (pts[i].Y > bottomMost)
							bottomMost = pts[i].Y;
					}

					r = Rectangle.FromLTRB(leftMost, topMost, rightMost, bottomMost);
				}
				if (r.Width == 0)
					r.Width = 1;
				if (r.Height == 0)
					r.Height = 1;
				return r;
			}
			
			public override void UpdateRectCenter()
			{
				if (_bLine)
				{
					base.UpdateRectCenter();
					return;
				}
				CalculatePolygonCenter(ref _pCenter, _points);
			}

			public override void CalculateCenter( ref Point pCenter )
			{
				if (_bLine)
				{
					base.CalculateCenter(ref pCenter);
					return;
				}
				CalculatePolygonCenter(ref pCenter, _points);
			}
	
			/// <summary>
			/// Integer average of the vertices: the default five points (10,20), (30,10), (50,20),
			/// (40,40) and (20,40) give (30,26). An empty list gives Point.Empty.
			/// </summary>
			private void CalculatePolygonCenter( ref Point pCenter, TreeLinkedPointList pts )
			{
				if ( pts.Count <= 0 )
					pCenter = Point.Empty;
				else
				{
					int sumX = pts[0].X, sumY = pts[0].Y;
					for ( int i = 1 ; i < pts.Count  ; i++ )
					{
						sumX += pts[i].X;
						sumY += pts[i].Y;
					}
					pCenter.X = sumX/pts.Count;
					pCenter.Y = sumY/pts.Count;
				}
				UpdateCenterNodes();
				if (_bLine) AssignRectangleMembers();
			}	
			
			/// <summary>
			/// x comes from the first point's X and y from the second point's Y. Width is the
			/// second X minus the first, and height is the first Y minus the second. The default
			/// line (0,30)-(150,0) gives x=0, y=0, width 150, height 30. With any count other than
			/// two, both points are the first one, so width and height are 0.
			/// </summary>
			private void AssignRectangleMembers()
			{
				if(_points.Count > 0)
				{
					IVisualElemMember x = _owner.GetVisualElemMember("m_StaticPosition.iX", false, 0);
					IVisualElemMember y = _owner.GetVisualElemMember("m_StaticPosition.iY", false, 0);
					IVisualElemMember width = _owner.GetVisualElemMember("m_StaticPosition.iWidth", false, 0);
					IVisualElemMember height = _owner.GetVisualElemMember("m_StaticPosition.iHeight", false, 0);

					TypeSafeInteger tsix = new TypeSafeInteger(x);
					TypeSafeInteger tsiy = new TypeSafeInteger(y);
					TypeSafeInteger tsiWidth = new TypeSafeInteger(width);
					TypeSafeInteger tsiHeight = new TypeSafeInteger(height);
					int x1 = _points[0].X;
					int y1 = _points[0].Y;
					int y0 = y1;
					int x0 = x1;
					if(_points.Count == 2)
					{
						y0 = _points[1].Y;
						x0 = _points[1].X;
					}
					tsix.Assign(x1);
					tsiy.Assign(y0);
					tsiWidth.Assign(x0-x1);
					tsiHeight.Assign(y1 - y0);
				}
			}
			#endregion 
		}
	}
}
