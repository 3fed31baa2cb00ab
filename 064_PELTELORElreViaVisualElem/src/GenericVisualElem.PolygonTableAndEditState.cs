/*
 * Implements vertex editing for polygon-style elements, a table element that hands its input and
 * painting to an edit dispatcher, and a snapshot of an element's edit state. A polygon's points
 * are X/Y pairs in a type tree under an array node. TreeLinkedPointList rebuilds its
 * TreeLinkedPoint wrappers from that tree after every add or remove. Each wrapper reads and writes
 * the owner's member list and refreshes the matching property view item. Mouse editing runs in two
 * steps: IsElementClickedToModify picks a vertex or the center and records the grab offset, then
 * HandleMouseInElement moves, inserts or removes that vertex over the down, move and up messages.
 * ElementEditState copies selection, property lookup tables and sub-element states from one
 * element and applies them to another.
 */
namespace PELTELOR.ElreVia.VisualElem {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Text;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Diagnostics;

    using PELTELOR.ElreVia.Core;
    using PELTELOR.ElreVia.Core.Objects;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.PropertyView;
    using PELTELOR.ElreVia.VisualElem;
    using PELTELOR.ElreVia.VisualPaintCommands;
    using PELTELOR.ElreVia.VisualObject;

    public partial class GenericVisualElem : GenericObject2, IVisualElem17, IVisualElem16, IVisualElem15, IVisualElem14, IVisualElem13, IVisualElem12, IVisualElem11, IVisualElem10, IVisualElem9, IVisualElem8, IVisualElem7, IVisualElem6, IVisualElem5, IVisualElem4, IVisualElem3, IVisualElem2, IVisualElem, IGenericObject, IArchivable, ICloneable, IComparable, IVisualElemMemberProvider, IVisualElemSpecialPainting {
        internal partial class VisualPolygon : GenericVisualElem.VisualElem {
            /// <summary>
            /// Shape kinds of the element. In this file only POLYLINE changes behavior: IsClicked
            /// checks for it and then tests each segment on its own instead of the filled outline.
            /// </summary>
            public enum VisualPolyShape {
                POLYGON,
                POLYLINE,
                POLYBEZIERS
            }

            // PtInPolygon
            // Requires: pts must be array of points, with first and last points
            // not having same coords.  pt is point to check for containment
            // in pts.  pts is assumed to be in screen coordinates.
            // Returns:
            //   true if pt in polygon defind by array pts, false otherwise.
            private bool PtInPolygon(Point[] pts, Point pt) {
                // Crossing-number test: k counts polygon edges crossed by a ray going right from
                // pt, and an odd count means inside. While ontop is set, the walk is moving along
                // a horizontal run of vertices on pt's own row, to the right of pt.
                int j, k, x, y, xPrev, yPrev, xLast;
                int r, l2;
                bool ontop = false;
                if(pts.Length == 0)
                    return false;
                // The last vertex starts out as the previous one, so the edge from the last vertex
                // back to the first closes the polygon without a repeated point.
                xPrev = pts[pts.Length - 1].X;
                yPrev = pts[pts.Length - 1].Y;
                xLast = xPrev;
                k = 0;
                l2 = 0;
                r = 0;
                for(j = 0; j < pts.Length; j++) {
                    x = pts[j].X;
                    y = pts[j].Y;
                    if(!ontop) {
                        // point pt is currently not on top
                        if(y == pt.Y && x >= pt.X) {
                            // current point lies on the horizontal line through pt
                            if(x == pt.X)
                                return false; // pt is a corner point
                            // A vertex on pt's row to the right of pt starts a horizontal run.
                            // xPrev and yPrev stay at the vertex before the run, so when the run
                            // ends it is judged as a single crossing.
                            ontop = true;
                        } else {
                            // True both for yPrev < pt.Y < y and for y <= pt.Y <= yPrev, so edges
                            // are counted in either direction. The equality falls on only one end
                            // of the edge, so a vertex shared by two edges is not counted twice.
                            if((yPrev < pt.Y) == (pt.Y < y)) {
                                // The whole edge lies right of pt, so the ray crosses it without
                                // computing an intersection.
                                if(pt.X < Math.Min(xPrev, x)) {
                                    k++;
                                } else if(pt.X > Math.Max(xPrev, x) || y == yPrev) {
                                    r++;
                                } else if(pt.X < (l2 = (x - xPrev) * (pt.Y - yPrev) / (y - yPrev) + xPrev)) {
                                    k++;
                                } else if(l2 == pt.X) {
                                    return false;
                                }
                            }
                            // The previous vertex only moves on here and when a horizontal run
                            // ends, never inside a run.
                            xPrev = x;
                            yPrev = y;
                        }
                    } else if(y == pt.Y) {
                        // point pt is currently on top
                        if(xLast < pt.X == pt.X < x || x == pt.X)
                            return false; // so ends crossing or touching at top border
                    } else {
                        // Leaving a horizontal run: the run counts as one crossing only if the
                        // path arrived from one side of pt's row and leaves to the other side. A
                        // run touched from the same side leaves k unchanged.
                        if((yPrev < pt.Y) == (pt.Y < y)) {
                            k++; // toggle inside flag
                        }
                        ontop = false;
                        xPrev = x;
                        yPrev = y;
                    }
                    // xLast always holds the x of the vertex just visited, even during a run. The
                    // on-top branch uses it to see whether a horizontal segment spans pt.X.
                    xLast = x;
                }
                // An odd crossing count means inside. Points on a border or corner have already
                // returned false. Example: square (0,0),(10,0),(10,10),(0,10) with pt (5,5): only
                // the edge (10,0) to (10,10) lies right of pt, so k is 1 and the result is true.
                return (k & 1) > 0;
            }

            // TypeConverter for Point
            private static readonly TypeConverter POINT_CONVERTER = TypeDescriptor.GetConverter(typeof(Point));

            /// <summary>
            /// Class encapsulating the linking of points to three storage places: Member List, Type Tree and PropertyView
            /// </summary>
            private class TreeLinkedPointList {
                #region Member variables
                /// <summary>
                /// Array node whose structured children are the points. Invalidate(newParent)
                /// replaces it when a polygon is copied.
                /// </summary>
                IDynamicArrayNode m_RootNode;
                /// <summary>
                /// TreeLinkedPoint wrappers in the order of the root's children. The list is
                /// cleared and refilled on each rebuild, so index i is the i-th child that forms a
                /// valid point.
                /// </summary>
                ArrayList m_alPoints = new ArrayList();
                GenericVisualElem.VisualPolygon _owner;
                #endregion Member variables

                #region constructors
                public TreeLinkedPointList(IDynamicArrayNode parentNode, GenericVisualElem.VisualPolygon owner) {
                    _owner = owner;
                    m_RootNode = parentNode;

                    // Builds the list at once, so Count and the indexer are usable straight after
                    // construction.
                    FillListByParent();
                }
                #endregion constructors

                #region Public member functions

                /// <summary>
                /// The ArrayList of TreeLinkedPoints has to be rebuilt fully after the point tree has changed (added and removed)
                /// </summary>
                public void Invalidate(InvalidationFlags ifFlags) {
                    // Only IF_TYPENODE rebuilds the list. Any other flag leaves the current
                    // wrappers in place.
                    if(ifFlags == InvalidationFlags.IF_TYPENODE) {
                        FillListByParent();
                    }
                }

                /// <summary>
                /// Used for copying poligons. There is no need to copy the Member-List, but we need new Tree and PropertyView Elements
                /// under the new root.
                /// </summary>
                /// <param name="newParent">The new array root node</param>
                public void Invalidate(IDynamicArrayNode newParent) {
                    // The root is replaced before the rebuild, so the new wrappers bind to members
                    // under the new parent.
                    m_RootNode = newParent;
                    Invalidate(InvalidationFlags.IF_TYPENODE);
                }
                #endregion Public member functions

                #region Public properties
                public int Count {
                    get {
                        return m_alPoints.Count;
                    }
                }

                public TreeLinkedPoint this[int index] {
                    get {
                        // Out-of-range indexes throw from ArrayList. Callers such as GetPoint
                        // check Count first.
                        return (TreeLinkedPoint)m_alPoints[index];
                    }
                }

                /// <summary>
                /// Returns a detached copy of the current coordinates. Changing the array does not
                /// write back to the members.
                /// </summary>
                public Point[] AsPointArray() {
                    Point[] pts = new Point[this.Count];

                    for(int i = 0; i < pts.Length; ++i) {
                        pts[i] = new Point(this[i].X, this[i].Y);
                    }

                    return pts;
                }
                #endregion Public properties

                #region Private member functions
                /// <summary>
                /// Try to construct a TreeLinkedPoint from all StructuredTypeNodes known under m_RootNode.
                /// This fills the ArrayList m_alPoints.
                /// </summary>
                private void FillListByParent() {
                    // Clearing first means wrappers for removed or replaced nodes never survive a
                    // rebuild.
                    m_alPoints.Clear();

                    // Children that are not structured nodes are skipped. A structured child whose
                    // content is rejected with ArgumentException is also skipped, so one malformed
                    // point does not stop the rest, and Count can be smaller than the node's child
                    // count.
                    foreach(ITypeNode stn in m_RootNode) {
                        IStructuredTypeNode rootPointNode = stn as IStructuredTypeNode;
                        if(null != rootPointNode) {
                            try {
                                TreeLinkedPoint p = new TreeLinkedPoint(rootPointNode, _owner);
                                m_alPoints.Add(p);
                            } catch(System.ArgumentException) {
                            }
                        }
                    }
                }
                #endregion Private member functions
            } // TreeLinkedPointList

            /// <summary>
            /// A single Point that is currently linked to three points: Member List, Tree and PropertyView
            /// </summary>
            private class TreeLinkedPoint {
                /// <summary>
                /// Members for the coordinates, bound by FillPointByParent from the children named
                /// iX and iY.
                /// </summary>
                private IVisualElemMember m_vemX;
                private IVisualElemMember m_vemY;
                private GenericVisualElem.VisualPolygon _owner;

                /// <summary>
                /// Constructor taking the parent (that is some StructuredTypeNode containing an X coordinate and an Y coordinate)
                /// </summary>
                /// <param name="parentNode"></param>
                /// <exception cref="System.ArgumentException" />
                public TreeLinkedPoint(IStructuredTypeNode parentNode, GenericVisualElem.VisualPolygon owner) {
                    // The owner is required because the members and property view nodes are
                    // reached through _owner._owner.
                    if(null == owner) {
                        throw new ArgumentNullException("owner");
                    }
                    _owner = owner;
                    FillPointByParent(parentNode);
                }

                /// <summary>
                /// Assign from normal Point structure to this one.
                /// </summary>
                /// <param name="ptSrc"></param>
                public void AssignPoint(Point ptSrc) {
                    // X and Y go through their own setters, so each one updates its member and its
                    // property view item separately.
                    this.X = ptSrc.X;
                    this.Y = ptSrc.Y;
                }

                #region Public properties
                public int X {
                    get {
                        return GetIntValue(m_vemX);
                    }
                    set {
                        // The member is written first, then its Value is copied to the property
                        // view item so the grid shows the stored value. This step is skipped when
                        // no item exists for the member.
                        SetIntValue(m_vemX, value);
                        if(null != PiX)
                            PiX.DataObject = m_vemX.Value;
                    }
                }

                public int Y {
                    get {
                        return GetIntValue(m_vemY);
                    }
                    set {
                        SetIntValue(m_vemY, value);
                        if(null != PiY)
                            PiY.DataObject = m_vemY.Value;
                    }
                }

                public IVisualElemMember MemberX {
                    get {
                        return m_vemX;
                    }
                }

                public IVisualElemMember MemberY {
                    get {
                        return m_vemY;
                    }
                }
                #endregion Public properties

                #region Private member functions

                /// <summary>
                /// Assign a value to a normal Member List entry. We don't use the TypeSafeInteger[] indexator
                /// because we have the IVisualElemMember that we need for that.
                /// </summary>
                /// <param name="vem"></param>
                /// <param name="i"></param>
                private static void SetIntValue(IVisualElemMember vem, int i) {
                    TypeSafeInteger ti = new TypeSafeInteger(vem);
                    ti.Assign(i);
                }

                /// <summary>
                /// Return an Integer Value from a normal Member List entry. We use the TypeSafeInteger structure
                /// because it provides conversion to integer based on data type.
                /// </summary>
                /// <param name="vem"></param>
                private static int GetIntValue(IVisualElemMember vem) {
                    TypeSafeInteger ti = new TypeSafeInteger(vem);
                    return ti.AsInt;
                }

                /// <summary>
                /// Try to construct a GenericVisualElem.VisualPolygon.Point from the StructuredTypeNode passed in.
                /// </summary>
                /// <param name="parentNode">Must contain an X coordinate and an Y coordinate</param>
                private void FillPointByParent(IStructuredTypeNode parentNode) {
                    // Every child must be a basic node named iX or iY. Any other child throws
                    // ArgumentException, which FillListByParent catches to drop this point.
                    foreach(ITypeNode stn in parentNode) {
                        IBasicTypeNode btn = stn as IBasicTypeNode;
                        if(null != btn) {
                            if(btn.Name == "iX") {
                                // The member is looked up by the node's complete path. The node's
                                // current value is passed as the last argument, or 0 when that
                                // value is null.
                                m_vemX = _owner._owner.GetVisualElemMember(btn.CompletePath, true,  (null != btn.Value ? btn.Value : 0));
                                continue;
                            }
                            if(btn.Name == "iY") {
                                m_vemY = _owner._owner.GetVisualElemMember(btn.CompletePath, true,  (null != btn.Value ? btn.Value : 0));
                                continue;
                            }
                            throw new ArgumentException("Invalid Structure for Point");
                        } else {
                            throw new ArgumentException("Invalid Structure for Point");
                        }
                    }
                }

                /// <summary>
                /// Return the PropertyViewItem (not the node) that corresponds to the X Member
                /// </summary>
                private IPropertyViewItem PiX {
                    get {
                        // The property view node is looked up by member id on every access, so the
                        // result is null whenever no node is currently registered for the id.
                        return GetPropertyViewItem(m_vemX.Id);
                    }
                }

                /// <summary>
                /// Return the PropertyViewItem (not the node) that corresponds to the Y Member
                /// </summary>
                private IPropertyViewItem PiY {
                    get {
                        return GetPropertyViewItem(m_vemY.Id);
                    }
                }

                /// <summary>
                /// Find the PropertyViewNode set by this object value id and extract the PropertyViewItem from it.
                /// </summary>
                /// <param name="lId"></param>
                /// <returns></returns>
                private IPropertyViewItem GetPropertyViewItem(long lId) {
                    IPropertyViewNode pvn = _owner._owner.GetPropertyViewNode(lId);
                    if(null == pvn) {
                        return null;
                    }
                    return pvn.Item;
                }

                #endregion Private member functions
            }

            // return the positionable members of the polygon
            public override IVisualElemMember[] GetPositionMembers() {
                // X and Y members are interleaved per point. Example: three points give six
                // entries, X0, Y0, X1, Y1, X2, Y2.
                IVisualElemMember[] ivemPos = new VisualElemMember[_points.Count * 2];
                for(int i = 0; i < _points.Count; i++) {
                    ivemPos[i * 2] = _points[i].MemberX;
                    ivemPos[i * 2 + 1] = _points[i].MemberY;
                }
                return ivemPos;
            }

            public override Rectangle GetRect() {
                // The bounds come from GetSurroundRect over the linked points, so they follow the
                // member values directly.
                return GetSurroundRect(_points);
            }

            /// <summary>
            /// Change the position of this element by adding values to X and Y
            /// </summary>
            /// <param name="xOffset">value to add to X</param>
            /// <param name="yOffset">value to add to Y</param>
            public override void Offset(int xOffset, int yOffset) {
                // Every vertex and the center are shifted by the same amount, so the center handle
                // stays with the shape. Lines also push the new geometry into their rectangle
                // members.
                for(int i = 0; i < _points.Count; i++) {
                    _points[i].X += xOffset;
                    _points[i].Y += yOffset;
                }
                _pCenter.X += xOffset;
                _pCenter.Y += yOffset;
                UpdateCenterNodes();
                if(_bLine)
                    AssignRectangleMembers();
            }

            public override void GetModifyPoint(out int nModifyPoint, out Point pElemPoint) {
                // The out value keeps the raw index, taken before the line clamp below. Example: a
                // 2-point line with _nModifyPoint 5 reports 5, while the field becomes 1 and
                // pElemPoint is point 1.
                nModifyPoint = _nModifyPoint;
                if(_nModifyPoint > _points.Count && _bLine)
                    _nModifyPoint = _points.Count - 1;
                // An index equal to Count stands for the center handle rather than a vertex.
                if(nModifyPoint == _points.Count) {
                    pElemPoint = _pCenter;
                }
                else {
                    pElemPoint = new Point(_points[_nModifyPoint].X, _points[_nModifyPoint].Y);
                }
            }

            public override void ModifyPoint(int nModifyPoint, int xOffset, int yOffset, Point pElemPoint, ModifyPointAction modifyPointAction) {
                int ptx, pty;
                switch(modifyPointAction) {
                    case ModifyPointAction.Move:
                        // Move adds the offsets to the vertex's current coordinates and stores the
                        // result.
                        ptx = _points[nModifyPoint].X;
                        pty = _points[nModifyPoint].Y;
                        ModifyPoint(nModifyPoint, new Point(ptx + xOffset, pty + yOffset));
                        break;

                    // The new point takes index nModifyPoint, and the vertices from there on move
                    // up by one slot.
                    case ModifyPointAction.AddAfter:
                        InsertPoint(nModifyPoint, pElemPoint);
                        break;

                    case ModifyPointAction.Remove:
                        RemovePoint(nModifyPoint);
                        break;
                }
                // The center is recomputed after every action, because each one can change the
                // vertex set.
                CalculatePolygonCenter(ref _pCenter, _points);
                OnElementDescriptionChanged();
            }
            public override void SetRect(int x, int y, int width, int height) {
                // Only translates the shape so its bounds start at (x, y); width and height are
                // not used. Example: bounds at (10,20) and SetRect(15,20,…) give Offset(5,0).
                Rectangle r = GetRect();
                Offset(x - r.X, y - r.Y);
            }
            public override void StretchElem(double xFactor, double yFactor, bool bForceMirrorX, bool bForceMirrorY) {
                // Scales each coordinate about the origin and casts the result to int, which
                // truncates toward zero. Example: X 7 with factor 1.5 becomes 10. The mirror flags
                // are not used here.
                for(int i = 0; i < _points.Count; ++i) {
                    _points[i].X = (int)(_points[i].X * xFactor);
                    _points[i].Y = (int)(_points[i].Y * yFactor);
                }
                CalculatePolygonCenter(ref _pCenter, _points);
            }

            public override Cursor GetModifyCursor() {
                return GenericVisualElem.VisualElem.RotatedCrossCursor;
            }

            private void AddPoint(Point ptoAdd) {
                // A line accepts at most two points. Further adds return without changing
                // anything.
                if(_bLine && _points.Count >= 2)
                    return;
                // A child node is added, the list is rebuilt so it includes the new node, and then
                // the last entry receives the coordinates.
                _PointArrayRoot.AddChild();
                _points.Invalidate(InvalidationFlags.IF_TYPENODE);
                _points[_points.Count - 1].AssignPoint(ptoAdd);
                if(_bLine) {
                    UpdateRectCenter();
                    AssignRectangleMembers();
                }
                // The property tree is rebuilt so the new point's X/Y entries appear in the
                // property view.
                _owner.CreatePropertyTree();
            }

            internal Point GetPoint(int iPos) {
                // An index at or past Count returns Point.Empty, which is (0,0).
                if(_points.Count > iPos) {
                    return new Point(_points[iPos].X, _points[iPos].Y);
                }
                return Point.Empty;
            }

            internal void RemovePoint(int nPos) {

                // Nothing is removed unless more than two points exist, so a polygon never drops
                // below two vertices. LineCanceled in HandleMouseOnCreate is subject to the same
                // guard.
                if(_points.Count > 2) {
                    _PointArrayRoot.RemoveChild(nPos);

                    // The X/Y members of the last entry in the list, as it stood before the
                    // rebuild, are removed from the member list.
                    _owner.VisualElemMemberList.Remove(_points[_points.Count - 1].MemberX);
                    _owner.VisualElemMemberList.Remove(_points[_points.Count - 1].MemberY);
                    this._points.Invalidate(InvalidationFlags.IF_TYPENODE);
                    // Keeps the modify index in range after removal. Example: 4 points with
                    // _nModifyPoint 3 become 3 points, and since 3 > 2 the index becomes 2.
                    if(_nModifyPoint > _points.Count - 1 && _nModifyPoint > 0)
                        _nModifyPoint--;
                    _owner.CreatePropertyTree();
                }

            }

            private void UpdateTreeNodeValues(int nPos) {
                // Shifts values one slot up, starting from the end so no value is overwritten
                // before it is copied. The loop stops at index 1 because it reads index i - 1.
                // Example: after AddChild gives 4 points and nPos is 1, slot 3 takes slot 2, and
                // slot 2 takes slot 1.
                for(int i = _points.Count - 1; i >= Math.Max(1, nPos); i--) {
                    _points[i].X = _points[i - 1].X;
                    _points[i].Y = _points[i - 1].Y;
                }
            }

            internal void InsertPoint(int nPos, Point ptoInsert) {
                // Lines never get inserted points, which keeps them at two vertices.
                if(_bLine)
                    return;
                // Order matters: the new empty slot must exist at the end before the values are
                // shifted, and the shift must finish before nPos is overwritten.
                _PointArrayRoot.AddChild();
                _points.Invalidate(InvalidationFlags.IF_TYPENODE);

                UpdateTreeNodeValues(nPos);

                _points[nPos].AssignPoint(ptoInsert);

                _owner.CreatePropertyTree();
            }

            internal void ModifyPoint(int nPos, Point ptoModify) {
                _points[nPos].AssignPoint(ptoModify);
            }

            /// <summary>
            /// Static, so every polygon shares it. It is set when a Ctrl+Shift mouse-down removed a
            /// vertex, so the following moves do not drag the vertex that now sits at that index.
            /// </summary>
            private static bool s_bDelete = false;

            // Surface mouse events to line/polygon object
            // This method is called after perceived mouse down(message=0), mouse movement(message=1) or mouse up(message=2).
            // It can therefore be used to change the shape of an already defined object or to draw a new one (return false in that case)
            public override bool HandleMouseInElement(Control cControl, MessageType iMessage, int x, int y) {
                bool bCompleted = false;

                // x and y are relative to this element
                // the surrounding rectangle's X and Y values have been subtracted.

                Rectangle original;
                // Shifts the coordinates by the offset between GetRect(true, true, true) and
                // GetRect(). IsClicked, IsElementClickedToModify and PaintSelection use the same
                // shift.
                original = GetRect(true, true, true);
                Rectangle r = this.GetRect();
                x = x - (original.X - r.X);
                y = y - (original.Y - r.Y);

                // Returns true at once when there are no points or no vertex or center has been
                // picked.
                if(_points.Count == 0 || _nModifyPoint < 0)
                    return true;

                // Gridpoint X and Y, replaces mouse position if necessary
                int gdx;
                int gdy;

                // Adds the grab offset recorded by IsElementClickedToModify, so the handle keeps
                // its distance from the cursor, and clamps negative results to 0. Example: a
                // vertex at 50 grabbed at 48 has offset 2, so a cursor at 60 gives 62.
                gdx = Math.Max(x + _nXModify, 0);
                gdy = Math.Max(y + _nYModify, 0);

                // Snaps the target to the grid. Later comparisons use the snapped point.
                this.GetNextGridPoint(ref gdx, ref gdy);

                Point gd = new Point(gdx, gdy);

                switch(iMessage) {
                    case MessageType.MouseDown:
                        // Records the starting position that MouseMove compares against, and
                        // resets the delete flag for this drag.
                        s_pLast = gd;
                        s_bDelete = false;
                        if(_nModifyPoint >= _points.Count) {

                            // Move center point
                            _pCenter = gd;
                            UpdateCenterNodes();
                        } else {
                            if(_nModifyPoint >= 0) {
                                // Ctrl+Shift removes the picked vertex, Ctrl alone inserts a point
                                // at its index, and a plain click moves the vertex to the snapped
                                // position.
                                if((Control.ModifierKeys & Keys.Control) != 0) {
                                    Debug.Assert(null != _PointArrayRoot);
                                    if((Control.ModifierKeys & Keys.Shift) != 0) {
                                        RemovePoint(_nModifyPoint);
                                        s_bDelete = true;
                                    } else {
                                        if(_nModifyPoint < _points.Count) {
                                            // insert point before selected one
                                            InsertPoint(_nModifyPoint, new Point(x, y));
                                        }
                                    }
                                } else {
                                    _points[_nModifyPoint].AssignPoint(gd);
                                }
                            }
                        }
                        cControl.Invalidate();
                        OnElementDescriptionChanged();
                        // Starting the drag lets the following MouseMove and MouseUp messages act
                        // on this vertex.
                        _dsDragState = DragState.IsDragging;
                        bCompleted = false;
                        break;

                    case MessageType.MouseMove:
                        bCompleted = false;
                        // Only a change in the snapped position triggers work, so small mouse
                        // moves inside one grid cell cause no repaint.
                        if(GenericVisualElem.VisualElem.s_pLast.X != gd.X || GenericVisualElem.VisualElem.s_pLast.Y != gd.Y) {

                            // Mouse has really been moved, so process request
                            if(_dsDragState == DragState.IsDragging || _dsDragState == DragState.JustAfterCreation) {


                                s_pLast = gd;

                                if(_nModifyPoint >= _points.Count) {
                                    // Move center point
                                    _pCenter = gd;
                                    UpdateCenterNodes();
                                } else {
                                    // After a removal in this drag, the vertex now at the same
                                    // index is left where it is.
                                    if(_nModifyPoint >= 0 && !s_bDelete) {
                                        _points[_nModifyPoint].AssignPoint(gd);
                                        CalculatePolygonCenter(ref _pCenter, _points);
                                    }
                                }
                                cControl.Invalidate();
                                OnElementDescriptionChanged();
                            }
                        }
                        break;

                    case MessageType.MouseUp:
                        if(_dsDragState == DragState.IsDragging || _dsDragState == DragState.JustAfterCreation) {
                            // When a vertex was deleted and Ctrl and Shift are still held, the
                            // final position is not assigned.
                            if(s_bDelete && (Control.ModifierKeys & Keys.Control) != 0 && (Control.ModifierKeys & Keys.Shift) != 0) {
                                s_bDelete = false;
                            } else {
                                if(_nModifyPoint >= _points.Count) {
                                    // Move center point
                                    _pCenter = gd;
                                    UpdateCenterNodes();
                                } else {
                                    if(_nModifyPoint >= 0) {
                                        _points[_nModifyPoint].AssignPoint(gd);
                                    }
                                }
                            }
                            // Clears the pick and the drag state and reports completion. The next
                            // edit needs a new IsElementClickedToModify.
                            _nModifyPoint = -1;
                            cControl.Invalidate();
                            OnElementDescriptionChanged();
                            _dsDragState = DragState.NotDragging;
                            bCompleted = true;
                            s_bDelete = false;
                        }
                        break;
                }
                // Control.Update repaints the invalidated areas immediately rather than waiting
                // for the message queue.
                cControl.Update();
                return bCompleted;
            }

            // Surface mouse events when creating new object
            // This method is called after perceived mouse down(message=0), mouse movement(message=1) or mouse up(message=2).
            // It can therefore be used to draw an already defined object or to end the drawing and return true.
            public override bool HandleMouseOnCreate(Control control, MessageType mtType, int x, int y) {
                bool bCompleted = false;
                int gdx = x;
                int gdy = y;


                // Snaps every creation click and move to the grid.
                this.GetNextGridPoint(ref gdx, ref gdy);
                x = gdx;
                y = gdy;

                switch(mtType) {
                    case MessageType.MouseDown:
                        s_pLast.X = x;
                        s_pLast.Y = y;
                        AddPoint(new Point(x, y));
                        OnElementDescriptionChanged();
                        control.Invalidate();
                        bCompleted = false;
                        // A line is finished as soon as its second point is placed.
                        if(_bLine && _points.Count == 2) {
                            bCompleted = true;
                        }
                        break;

                    case MessageType.MouseMove:
                        bCompleted = false;
                        if(s_pLast.X != x || s_pLast.Y != y) {
                            s_pLast.X = x;
                            s_pLast.Y = y;
                            control.Invalidate();
                            bCompleted = false;
                        }
                        break;
                    case MessageType.LineCanceled:
                        // Undo Line-point added with mousedown and mouse move
                        RemovePoint(_points.Count - 1);
                        control.Invalidate();
                        // draw process completed:
                        bCompleted = true;
                        break;

                    case MessageType.LineCompleted:
                        // A polygon finished with one point gets a second point 1 pixel down and
                        // right, because IsClicked needs at least two points.
                        if(_points.Count == 1 && !_bLine) {
                            AddPoint(new Point(_points[0].X + 1, _points[0].Y + 1));
                            OnElementDescriptionChanged();
                            control.Invalidate();
                        }
                        // The center is computed once the shape's points are final.
                        CalculatePolygonCenter(ref _pCenter, _points);
                        // draw process completed:
                        bCompleted = true;
                        break;
                }
                control.Update();
                return bCompleted;
            }

            // Check, if mousepos is inside object
            public override bool IsClicked(int x, int y) {
                Point[] points = null, pointsPoly = null;
                Rectangle original;
                original = GetRect(true, true, true);
                Rectangle r = this.GetRect();
                x = x - (original.X - r.X);
                y = y - (original.Y - r.Y);

                points = _points.AsPointArray();

                // Vertex handles are tested before the shape itself, so a handle just outside the
                // outline still counts as a hit.
                if(IsOnSelectionHandle(x, y))
                    return true;
                if(_vps == VisualPolyShape.POLYLINE) {
                    // Polyline containment check - like Solid poly
                    for(int i = 0; i < _points.Count - 1; ++i) {
                        // Each segment becomes a four-corner band, and the signs of dx and dy keep
                        // the band around the segment. Example: if GetSelPos returned 3, segment
                        // (0,0) to (10,10) gives corners (-3,0), (10,13), (13,10), (0,-3).
                        pointsPoly = new Point[4];
                        int dx = GetSelPos();
                        int dy = GetSelPos();
                        if(points[i].X < points[i + 1].X)
                            dx = -dx;
                        if(points[i].Y < points[i + 1].Y)
                            dy = -dy;
                        pointsPoly[0].X = points[i].X + dx;
                        pointsPoly[0].Y = points[i].Y;
                        pointsPoly[1].X = points[i + 1].X;
                        pointsPoly[1].Y = points[i + 1].Y - dy;
                        pointsPoly[2].X = points[i + 1].X - dx;
                        pointsPoly[2].Y = points[i + 1].Y;
                        pointsPoly[3].X = points[i].X;
                        pointsPoly[3].Y = points[i].Y + dy;
                        bool ontop = this.PtInPolygon(pointsPoly, new Point(x, y));
                        if(ontop)
                            return ontop;
                    }

                    return false;
                }
                int ndx;
                int ndy;

                // Two points make a ±2 pixel band, and ndx flips for segments running down-right
                // or up-left. Example: (0,0) to (10,10) gives corners (-2,2), (8,12), (12,8),
                // (2,-2).
                if(_points.Count == 2) {
                    ndx = 2;
                    ndy = 2;
                    pointsPoly = new Point[4];
                    if((_points[1].X < _points[0].X && _points[1].Y < _points[0].Y)
                        || (_points[1].X > _points[0].X && _points[1].Y > _points[0].Y))
                        ndx = -2;
                    pointsPoly[0].X = points[0].X + ndx;
                    pointsPoly[0].Y = points[0].Y + ndy;
                    pointsPoly[1].X = points[1].X + ndx;
                    pointsPoly[1].Y = points[1].Y + ndy;
                    pointsPoly[2].X = points[1].X - ndx;
                    pointsPoly[2].Y = points[1].Y - ndy;
                    pointsPoly[3].X = points[0].X - ndx;
                    pointsPoly[3].Y = points[0].Y - ndy;
                    points = pointsPoly;
                } else if(_points.Count < 2) {
                    return false;
                }

                bool htoj = false;
                // GDI region test with fill mode 1, which is ALTERNATE. The region handle is
                // deleted afterwards so no GDI handle is left allocated.
                IntPtr ipHandle = CreatePolygonRgn(points, points.Length, 1);
                htoj = PtInRegion(ipHandle, x, y) > 0;
                DeleteObject(ipHandle);

                return htoj;
            }

            // Check, if position x,y in screen relative coordinates (relative to Scale and ScrollPos)
            public override bool IsClickedToEdit(int x, int y, ref Rectangle rect) {
                // Without an edit rectangle from GetEditRect the element cannot be clicked to
                // edit.
                if(!GetEditRect(ref rect))
                    return false;

                Point p = new Point(x, y);
                return rect.Contains(p);
            }

            // This method scans the neighborhood of the clicked-position for modifying points of the element.
            // It sets _nModifyPoint to the index of the point found, to _points.Count for the center point or to -1 if none is found.
            // It also sets _nXModify, _nYModify for offset to correct position when moving the modifying point.
            // Also called after clicking the element to edit - to separate between a simple click ond a editing click !!
            // The method member will be called repeatedly, if just the position of the mouse changes !!
            public override bool IsElementClickedToModify(int x, int y) {
                // Cleared first, so a miss leaves no stale pick for HandleMouseInElement.
                _nModifyPoint = -1;
                Rectangle original;
                original = GetRect(true, true, true);
                Rectangle r = this.GetRect();
                x = x - (original.X - r.X);
                y = y - (original.Y - r.Y);

                // Vertex handles take priority over the center. This call fills the grab offset
                // and the index directly.
                if(IsOnSelectionHandle(x, y, out _nXModify, out _nYModify, out _nModifyPoint)) {
                    return true;
                }

                // check whether the center point is within a radius of GetSelWidth for editing
                long lxDelta, lyDelta;
                // The distances are squared as long values, and the center is hit when it lies
                // within a radius of GetSelWidth. Example: center (100,100) and click (103,104)
                // give 9 + 16 = 25, which is a hit if GetSelWidth is 5.
                lxDelta = x - _pCenter.X;
                lyDelta = y - _pCenter.Y;
                if(lxDelta * lxDelta + lyDelta * lyDelta <= GetSelWidth() * GetSelWidth()) {
                    _nXModify = _pCenter.X - x;
                    _nYModify = _pCenter.Y - y;
                    _nModifyPoint = _points.Count;
                    return true;
                }

                // A miss resets the grab offset, so later mouse handling adds nothing.
                _nXModify = 0;
                _nYModify = 0;

                return false;
            }

            // In Edit mode paint the handles at all the points of the element.
            public override void PaintSelection(Graphics g) {
                // Handles are drawn only while the element is selected.
                if(!_bSelected)
                    return;
                AssureSelectionPensAndBrushesSet();

                Rectangle original;
                original = GetRect(true, true, true);

                Rectangle r = this.GetRect();


                // The same rectangle difference that IsClicked subtracts from mouse positions is
                // added here, so handles appear where clicks hit them.
                int xOff = original.X - r.X;
                int yOff = original.Y - r.Y;
                int d = GetSelNeg();
                int w = GetSelWidth();

                for(int i = 0; i < _points.Count; ++i) {
                    // Each vertex gets a w×w square starting d pixels up and left of it. The first
                    // selected element uses its own pen and brush.
                    g.DrawRectangle(_bFirstSelected ? _penFirstSelection : _penSelection, _points[i].X - d + xOff, _points[i].Y - d + yOff, w, w);
                    g.FillRectangle(_bFirstSelected ? _brushFirstSelectionTransparent : _brushSelectionTransparent, _points[i].X - d + xOff, _points[i].Y - d + yOff, w, w);
                }
                base.PaintSelection(g);
            }

            public override bool RectangleEditMode {
                get {
                    // Polygons are edited by their vertices, not by a bounding rectangle.
                    return false;
                }
            }

            /// <summary>
            /// Convenience overload that discards the offset and index outputs.
            /// </summary>
            private bool IsOnSelectionHandle(int x, int y) {
                int i, j, l;
                return IsOnSelectionHandle(x, y, out i, out j, out l);
            }

            private bool IsOnSelectionHandle(int x, int y, out int nModifyX, out int nModifyY, out int nModifyPoint) {
                bool bRet = false;
                Point p = new Point(x, y);
                Rectangle r = Rectangle.Empty;
                nModifyX = nModifyY = 0;
                // Defaults for a miss. An unselected element never reports a handle.
                nModifyPoint = -1;
                // search for a point whose handle contains the position
                if(!_bSelected)
                    return false;
                for(int i = 0; i < _points.Count; ++i) {
                    // The handle rectangle starts GetSelNeg left and up of the vertex and is
                    // GetSelPos + GetSelNeg wide. The lowest matching index wins.
                    // Rectangle.Contains excludes the right and bottom edges.
                    r.X = _points[i].X - GetSelNeg();
                    r.Y = _points[i].Y - GetSelNeg();
                    r.Width = GetSelPos() + GetSelNeg();
                    r.Height = GetSelPos() + GetSelNeg();

                    if(r.Contains(p)) {
                        nModifyX = _points[i].X - x;
                        nModifyY = _points[i].Y - y;
                        nModifyPoint = i;
                        return true;
                    }
                }
                return bRet;
            }
        }

        /// <summary>
        /// Table element: a rectangle element whose cursor, extra clicks, mouse, keyboard and extra
        /// painting go to a table edit handler dispatcher.
        /// </summary>
        internal sealed class VisualTableElem : VisualRectElem, IVisualElemSpecialPainting {
            private PELTELOR.ElreVia.VisualElem.VisualEditActions.IVisualElemEditHandler _tableEditHandlerDispatcher;
            private string _stPathRowHeaderWidth;
            private string _stPathShowRowHeader;
            private string _stPathRowHeight;

            public VisualTableElem(
                GenericVisualElem owner,
                IVisualElemMemberList memberList,
                bool bInit,
                string stPathRowHeaderWidth,
                string stPathShowRowHeader,
                string stPathRowHeight)
                : base(owner, memberList, bInit) {
                // The dispatcher receives both the owning element and this visual element. The
                // three path strings are stored as given and exposed read-only.
                _tableEditHandlerDispatcher = new PELTELOR.ElreVia.VisualElem.Table.VisualEditActions.TableEditHandlerDispatcher(
                    owner,
                    this);
                _stPathRowHeaderWidth = stPathRowHeaderWidth;
                _stPathShowRowHeader = stPathShowRowHeader;
                _stPathRowHeight = stPathRowHeight;
            }

            public override Cursor GetCursor(int x, int y, ref CursorState csState) {
                Cursor retVal = null;
                // The dispatcher is asked for a cursor only while the table is selected. A null
                // answer falls back to the rectangle cursor.
                if(Selected) {
                    retVal = _tableEditHandlerDispatcher.GetCursor(x, y, ref csState);
                }
                if(null == retVal) {
                    retVal = base.GetCursor(x, y, ref csState);
                }
                return retVal;
            }

            public override bool IsClickedToModify(int x, int y) {
                // Rectangle handles are checked first, and the dispatcher only sees clicks they do
                // not claim.
                bool bRet = base.IsClickedToModify(x, y);
                if(!bRet) {
                    bRet = _tableEditHandlerDispatcher.IsClickedToModify(x, y);
                }
                return bRet;
            }

            internal override Guid OwningObjectGuid {
                set {
                    // The value is not stored here. It is only forwarded to each of the owner's
                    // sub-elements that implements IVisualElem.
                    foreach(object subElement in _owner._subElements.Values) {
                        if(subElement is IVisualElem) {
                            (subElement as IVisualElem).OwningObjectGuid = value;
                        }
                    }
                }
            }

            public override IUndoableAction[] HandleMouse(Control control, MessageType mtType, int x, int y, ref bool bProcessed) {
                IUndoableAction[] actions = null;
                // bProcessed starts as false, and message types other than down, move and up
                // return null actions.
                bProcessed = false;
                switch(mtType) {
                case MessageType.MouseDown:
                    actions = _tableEditHandlerDispatcher.HandleMouseDown(x, y, ref bProcessed);
                    break;
                case MessageType.MouseMove:
                    actions = _tableEditHandlerDispatcher.HandleMouseMove(x, y, ref bProcessed);
                    break;
                case MessageType.MouseUp:
                    actions = _tableEditHandlerDispatcher.HandleMouseUp(x, y, ref bProcessed);
                    break;
                }
                return actions;
            }

            /// <summary>
            /// Key-down and key-up events go to separate dispatcher calls, together with the mouse
            /// position.
            /// </summary>
            internal override void HandleKeyboardEvent(bool bDown, Keys key, Keys modifiers, int iMouseX, int iMouseY) {
                if(bDown) {
                    _tableEditHandlerDispatcher.HandleKeyDown(key, modifiers, iMouseX, iMouseY);
                }
                else {
                    _tableEditHandlerDispatcher.HandleKeyUp(key, modifiers, iMouseX, iMouseY);
                }
            }

            public override void DoAdditionalPainting(Graphics graphics) {
                _tableEditHandlerDispatcher.DoAdditionalPainting(graphics);
            }

            internal string PathRowHeaderWidth {
                get { return _stPathRowHeaderWidth; }
            }

            internal string PathShowRowHeader {
                get { return _stPathShowRowHeader; }
            }

            internal string PathRowHeight {
                get { return _stPathRowHeight; }
            }

            protected override bool RepaintDuringRectangleEdit {
                get {
                    return false;
                }
            }

            #region IVisualElemSpecialPainting Members
            public SpecialPaintMode PaintMode {
                get {
                    // While a drag is running the table paints before the encapsulated content,
                    // and otherwise after it.
                    if (_dsDragState != DragState.NotDragging) {
                        return SpecialPaintMode.BeforeEncapsulated;
                    } else {
                        return SpecialPaintMode.AfterEncapsulated;
                    }
                }
            }

            public void Paint(SpecialPaintMode paintInfo, Graphics g) {
                if (null == g) {
                    throw new ArgumentNullException("g");
                }
                // Only the before-content pass draws anything: a dotted black outline of the
                // table's rectangle while it is being dragged.
                if (SpecialPaintMode.BeforeEncapsulated != paintInfo) {
                    return;
                }
                using (Pen p = new Pen(Color.Black)) {
                    p.DashStyle = DashStyle.Dot;
                    g.DrawRectangle(p, GetRect());
                }
            }

            #endregion
        }


        /// <summary>
        /// Snapshot of an element's editing state: selection, modify point, property view lookup
        /// tables, complex input tables by name, and the same state for each sub-element by key.
        /// </summary>
        private class ElementEditState : IVisualElemEditState {
            private bool _bSelected;
            private bool _bFirstSelected;
            private int _nModifyPoint;
            private Hashtable _htPropertyViewItem2TypeNodeId;
            private Hashtable _htObject2PropertyViewNode;
            private Dictionary<string, Hashtable> _dictComplexInputName2HashtablePropertyToNode =
                new Dictionary<string, Hashtable>();
            private Dictionary<string, Hashtable> _dictComplexInputName2HashtableObjectToProperty =
                new Dictionary<string, Hashtable>();
            private bool _bDelayedAfterSerialize;
            private Dictionary<string, ElementEditState> _dictSubElementEditState =
                new Dictionary<string, ElementEditState>();

            public ElementEditState(GenericVisualElem baseElem) {
                this._bSelected = baseElem.Selected;
                this._bFirstSelected = baseElem.FirstSelected;
                this._nModifyPoint = baseElem._veVisualElem.TheModifyPoint;
                // The Hashtable references are kept rather than copied, so the source element and
                // the restored element share the same tables.
                this._htPropertyViewItem2TypeNodeId = baseElem.m_htPropertyViewItem2TypeNodeId;
                this._htObject2PropertyViewNode = baseElem.m_htObject2PropertyViewNode;
                this._bDelayedAfterSerialize = baseElem._bDelayedAfterSerialize;

                // Tables are stored by complex input name, so AssignToElem can match them to the
                // new element's inputs.
                foreach (ComplexInput ci in baseElem._htConfiguredComplexInputs.Values) {
                    this._dictComplexInputName2HashtablePropertyToNode[ci.Name] = ci.PropertyItem2TypeNodeIdTable;
                    this._dictComplexInputName2HashtableObjectToProperty[ci.Name] = ci.Object2PropertyNodeTable;
                }

                // Sub-element states are captured recursively, keyed the same way as in
                // _subElements.
                foreach (DictionaryEntry de in baseElem._subElements) {
                    this._dictSubElementEditState.Add((string)de.Key, new ElementEditState((GenericVisualElem)de.Value as GenericVisualElem));
                }
            }

            public void AssignToElem(GenericVisualElem newElem) {
                newElem.Selected = this._bSelected;
                newElem.FirstSelected = this._bFirstSelected;
                newElem._veVisualElem.TheModifyPoint = this._nModifyPoint;
                newElem.m_htObject2PropertyViewNode = this._htObject2PropertyViewNode;
                newElem.m_htPropertyViewItem2TypeNodeId = this._htPropertyViewItem2TypeNodeId;
                newElem._bDelayedAfterSerialize = this._bDelayedAfterSerialize;
                // The complex inputs must exist before the loop below, so the saved tables have
                // somewhere to go. Inputs whose names were not saved keep their own tables.
                newElem.CreateComplexInputsIfNeeded();
                Hashtable ht;
                foreach (ComplexInput ci in newElem._htConfiguredComplexInputs.Values) {
                    if (this._dictComplexInputName2HashtablePropertyToNode.TryGetValue(ci.Name, out ht)) {
                        ci.PropertyItem2TypeNodeIdTable = ht;
                    }
                    if (this._dictComplexInputName2HashtableObjectToProperty.TryGetValue(ci.Name, out ht)) {
                        ci.Object2PropertyNodeTable = ht;
                    }
                }
                // Only sub-elements whose key also exists in the new element are restored. The
                // others are skipped.
                foreach (KeyValuePair<string, ElementEditState> kvp in this._dictSubElementEditState) {
                    if (newElem._subElements.ContainsKey(kvp.Key)) {
                        kvp.Value.AssignToElem(newElem._subElements[kvp.Key] as GenericVisualElem);
                    }
                }
            }
        }

        internal partial class EditorContext {
            private IVisualElemTargetConstraint[] _targetConstraints;
            private int _nProjectHandle;
            private Guid _gdObject;
            private VisualStyles.IVisualizationStyle _style;
            private IAvailableHotkeysProvider _availableHotkeys;
            private IHotkeysConfiguration _hotkeysConfig;
           
 
            /// <summary>
            /// Starts with no constraints, style or hotkey sources, a project handle of -1 and an
            /// empty object Guid.
            /// </summary>
            internal EditorContext() {
                this._targetConstraints = null;
                this._nProjectHandle = -1;
                this._gdObject = Guid.Empty;
                this._style = null;
                this._availableHotkeys = null;
                this._hotkeysConfig = null;
            }
        }
    }
}
