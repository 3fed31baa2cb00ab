/*
 * Handle-based rectangle editing for visual elements, plus several element kinds built on it.
 * VisualElem hit-tests eight selection handles, maps a handle index to a point on a rectangle, and
 * applies a dragged handle point back to that rectangle. HandleMouseForRectEdit uses a handle
 * index and grab offset held in _nModifyPoint, _nXModify and _nYModify, which are the values
 * IsOnRectSelectionHandle reports. VisualRectElem keeps its rectangle in four owner members and
 * builds creation by dragging, stretching, offsetting and handle painting on these helpers.
 * VisualGroupElem passes update and owner calls to its nested elements. VisualPie sets up angle
 * and position members and a point array. The static s_pLast is shared by every element, so only
 * one drag at a time can track it.
 */
namespace PELTELOR.ElreVia.VisualElem{
public partial class GenericVisualElem:PELTELOR.ElreVia.Core.Objects.GenericObject2,PELTELOR.ElreVia.VisualElem.IVisualElem17,
PELTELOR.ElreVia.VisualElem.IVisualElem16,
PELTELOR.ElreVia.VisualElem.IVisualElem15,
PELTELOR.ElreVia.VisualElem.IVisualElem14,
PELTELOR.ElreVia.VisualElem.IVisualElem13,
PELTELOR.ElreVia.VisualElem.IVisualElem12,PELTELOR.ElreVia.VisualElem.IVisualElem11,PELTELOR.ElreVia.VisualElem.IVisualElem10,PELTELOR.ElreVia.VisualElem.IVisualElem9,PELTELOR.ElreVia.VisualElem.IVisualElem8,PELTELOR.ElreVia.VisualElem.IVisualElem7,PELTELOR.ElreVia.VisualElem.IVisualElem6,PELTELOR.ElreVia.VisualElem.IVisualElem5,PELTELOR.ElreVia.VisualElem.IVisualElem4,PELTELOR.ElreVia.VisualElem.IVisualElem3,PELTELOR.ElreVia.VisualElem.IVisualElem2,PELTELOR.ElreVia.VisualElem.IVisualElem,PELTELOR.ElreVia.VisualElem.IVisualElemMemberProvider,PELTELOR.ElreVia.VisualElem.IVisualElemSpecialPainting{
abstract internal partial class VisualElem:PELTELOR.ElreVia.Core.Objects.GenericObject2{
#region
/// <summary>
/// The eight handle positions run clockwise from TopLeft, and their integer values are the handle
/// indices used throughout. NumPointsInRect (8) is the handle count, which is why the hit-test loop
/// stops at 8. GetModifyCursor also treats index 8 as the centre point, and SetRectModifyPoint
/// rejects it.
/// </summary>
public enum RectEditPoint{TopLeft,Top,TopRight,Right,BottomRight,Bottom,BottomLeft,Left,NumPointsInRect}
#endregion
#region
/// <summary>
/// Returns true when no handle is held (_nModifyPoint &lt; 0) or when a release ends the drag; down
/// and move return false. On every path that gets past the early return, the control is invalidated
/// as needed and then forced to repaint through Update.
/// </summary>
private bool HandleMouseForRectEdit(System.Windows.Forms.Control control,MessageType mtType,int x,int y){
bool bRet=false;
if(_nModifyPoint < 0)
return true;
// Mouse coordinates refer to the extended rectangle, so they are shifted into plain GetRect space.
// For example, if rectElem.X is 12 and rect1.X is 10, x moves left by 2.
System.Drawing.Rectangle rectElem=this.GetRect(true,true,true);
System.Drawing.Rectangle rect1=this.GetRect();
x-=(rectElem.X-rect1.X);
y-=(rectElem.Y-rect1.Y);
// Adding the grab offset puts the point exactly on the handle, not where the cursor touched it.
// The result is clamped to zero and then snapped to the grid.
int xMod=System.Math.Max(x+_nXModify,0);
int yMod=System.Math.Max(y+_nYModify,0);
this.GetNextGridPoint(ref xMod,ref yMod);
System.Drawing.Point point=new System.Drawing.Point(xMod,yMod);
System.Drawing.Rectangle rect2,rect3,rectUpdate;
switch(mtType){
// A press records the snapped point and applies it at once. It also resets the drag state, which
// lets a new move or release be processed after an earlier EndDrag.
case MessageType.M_DOWN:
s_pLast=point;
rect2=this.GetRect();
rect3=this.GetRect();
// SetRectModifyPoint fails for any index that is not one of the eight handles, such as the centre
// index 8. In that case the point moves the centre rather than the rectangle. Otherwise the centre
// is recomputed from the new rectangle.
if(!SetRectModifyPoint(ref rect3,ref point,_nModifyPoint))
{
_pCenter=point;
UpdateCenterNodes();
}
else
CalculateRectCenter(ref _pCenter,rect3);
OnRectangleChanged(rect2,rect3);
control.Invalidate();
_dsDragState=DragState.None;
bRet=false;

break;
case MessageType.M_MOVE:
bRet=false;

// Moves that snap to the same point as the last one processed are ignored, so grid snapping
// filters out jitter. Once a release sets EndDrag, further moves are dropped until the next press.
if(s_pLast.X != point.X || s_pLast.Y != point.Y)
{
if(_dsDragState == DragState.None || _dsDragState == DragState.StartDrag)
{
s_pLast=point;
_dsDragState=DragState.StartDrag;
rect2=this.GetRect();
rect3=this.GetRect();
if(!SetRectModifyPoint(ref rect3,ref point,_nModifyPoint))
{
_pCenter=point;
UpdateCenterNodes();
}
else
CalculateRectCenter(ref _pCenter,rect3);
OnRectangleChanged(rect2,rect3);
control.Invalidate();
}
}

break;
case MessageType.M_UP:
// Only a release that follows a press or an active drag commits the change. It also raises the
// description change that the down and move paths skip.
if(_dsDragState == DragState.None || _dsDragState == DragState.StartDrag)
{
_dsDragState=DragState.EndDrag;
rectUpdate=this.GetRect();
rect3=this.GetRect();
if(!SetRectModifyPoint(ref rect3,ref point,_nModifyPoint))
{
_pCenter=point;
UpdateCenterNodes();
}
else
CalculateRectCenter(ref _pCenter,rect3);
OnRectangleChanged(rectUpdate,rect3);
OnElementDescriptionChanged();
control.Invalidate();
bRet=true;
}
else
bRet=false;
break;
}
control.Update();
return bRet;
}
#endregion
#region
/// <summary>
/// Moves one handle of the rectangle to the given point and leaves the opposite edges fixed. For
/// example, rect (10,10,100,50) with TopLeft moved to (20,5) becomes (20,5,90,55), so the right
/// edge stays at 110 and the bottom at 60. No normalising is done, so dragging past the opposite
/// edge leaves a negative width or height. Returns false, with rect unchanged, for any index
/// outside the eight handles.
/// </summary>
protected static bool SetRectModifyPoint(ref System.Drawing.Rectangle rect,ref System.Drawing.Point point,int nPoint){
switch((RectEditPoint)nPoint){
case RectEditPoint.TopLeft:
rect.Width-=(point.X-rect.X);
rect.Height-=(point.Y-rect.Y);
rect.X=point.X;
rect.Y=point.Y;
break;
case RectEditPoint.TopRight:
rect.Width=(point.X-rect.X);
rect.Height-=(point.Y-rect.Y);
rect.Y=point.Y;
break;
case RectEditPoint.BottomRight:
rect.Width=(point.X-rect.X);
rect.Height=(point.Y-rect.Y);
break;
case RectEditPoint.BottomLeft:
rect.Width-=(point.X-rect.X);
rect.X=point.X;
rect.Height=(point.Y-rect.Y);
break;
case RectEditPoint.Left:
rect.Width-=(point.X-rect.X);
rect.X=point.X;
break;
case RectEditPoint.Top:
rect.Height-=(point.Y-rect.Y);
rect.Y=point.Y;
break;
case RectEditPoint.Right:
rect.Width=(point.X-rect.X);
break;
case RectEditPoint.Bottom:
rect.Height=(point.Y-rect.Y);
break;
default:
return false;
}
return true;
}
/// <summary>
/// Gives handle positions on the last pixel inside the rectangle (Width-1, Height-1). The hit test
/// uses these positions. Midpoints use integer division, so X=10 and Width=101 put Top at x=60.
/// Unknown indices leave the point unchanged.
/// </summary>
protected static void GetRectModifyPoint(System.Drawing.Rectangle rect,ref System.Drawing.Point point,int nPoint){
int wHalf=rect.X+rect.Width/2;
int hHalf=rect.Y+rect.Height/2;
switch((RectEditPoint)nPoint){
case RectEditPoint.TopLeft:
point.X=rect.X;
point.Y=rect.Y;
break;
case RectEditPoint.TopRight:
point.X=rect.X+rect.Width-1;
point.Y=rect.Y;
break;
case RectEditPoint.BottomRight:
point.X=rect.X+rect.Width-1;
point.Y=rect.Y+rect.Height-1;
break;
case RectEditPoint.BottomLeft:
point.X=rect.X;
point.Y=rect.Y+rect.Height-1;
break;
case RectEditPoint.Left:
point.X=rect.X;
point.Y=hHalf;
break;
case RectEditPoint.Top:
point.X=wHalf;
point.Y=rect.Y;
break;
case RectEditPoint.Right:
point.X=rect.X+rect.Width-1;
point.Y=hHalf;
break;
case RectEditPoint.Bottom:
point.X=wHalf;
point.Y=rect.Y+rect.Height-1;
break;
default:
return;
}
}
/// <summary>
/// Same as GetRectModifyPoint, except that the right and bottom handles sit on the exclusive edge
/// (X+Width). Feeding such a point back into SetRectModifyPoint returns the original size. For
/// example, Right on (10,0,100,0) gives x=110, which sets Width back to 100.
/// </summary>
protected static void GetOriginalRectModifyPoint(System.Drawing.Rectangle rect,ref System.Drawing.Point point,int nPoint){
int wHalf=rect.X+rect.Width/2;
int hHalf=rect.Y+rect.Height/2;
switch((RectEditPoint)nPoint){
case RectEditPoint.TopLeft:
point.X=rect.X;
point.Y=rect.Y;
break;
case RectEditPoint.TopRight:
point.X=rect.X+rect.Width;
point.Y=rect.Y;
break;
case RectEditPoint.BottomRight:
point.X=rect.X+rect.Width;
point.Y=rect.Y+rect.Height;
break;
case RectEditPoint.BottomLeft:
point.X=rect.X;
point.Y=rect.Y+rect.Height;
break;
case RectEditPoint.Left:
point.X=rect.X;
point.Y=hHalf;
break;
case RectEditPoint.Top:
point.X=wHalf;
point.Y=rect.Y;
break;
case RectEditPoint.Right:
point.X=rect.X+rect.Width;
point.Y=hHalf;
break;
case RectEditPoint.Bottom:
point.X=wHalf;
point.Y=rect.Y+rect.Height;
break;
default:
return;
}
}
#endregion
/// <summary>
/// Swaps the held handle when the rectangle is flipped, so the drag keeps following the same screen
/// corner. For TopLeft with both flags, X gives TopRight and then Y gives BottomRight. Edge handles
/// respond only to their own axis. Values outside the enum, such as -1 or 8, are left unchanged.
/// </summary>
protected void MirrorModifyPoint(bool bXDirection,bool bYDirection){
switch((RectEditPoint)_nModifyPoint){
case RectEditPoint.TopLeft:
if(bXDirection)
_nModifyPoint=(int)RectEditPoint.TopRight;
if(bYDirection){
if(_nModifyPoint == (int)RectEditPoint.TopRight)
_nModifyPoint=(int)RectEditPoint.BottomRight;
else
_nModifyPoint=(int)RectEditPoint.BottomLeft;
}
break;
case RectEditPoint.TopRight:
if(bXDirection)
_nModifyPoint=(int)RectEditPoint.TopLeft;
if(bYDirection){
if(_nModifyPoint == (int)RectEditPoint.TopRight)
_nModifyPoint=(int)RectEditPoint.BottomRight;
else
_nModifyPoint=(int)RectEditPoint.BottomLeft;
}
break;
case RectEditPoint.BottomRight:
if(bXDirection)
_nModifyPoint=(int)RectEditPoint.BottomLeft;
if(bYDirection){
if(_nModifyPoint == (int)RectEditPoint.BottomLeft)
_nModifyPoint=(int)RectEditPoint.TopLeft;
else
_nModifyPoint=(int)RectEditPoint.TopRight;
}
break;
case RectEditPoint.BottomLeft:
if(bXDirection)
_nModifyPoint=(int)RectEditPoint.BottomRight;
if(bYDirection){
if(_nModifyPoint == (int)RectEditPoint.BottomLeft)
_nModifyPoint=(int)RectEditPoint.TopLeft;
else
_nModifyPoint=(int)RectEditPoint.TopRight;
}
break;
case RectEditPoint.Left:
if(bXDirection)
_nModifyPoint=(int)RectEditPoint.Right;
break;
case RectEditPoint.Top:
if(bYDirection)
_nModifyPoint=(int)RectEditPoint.Bottom;
break;
case RectEditPoint.Right:
if(bXDirection)
_nModifyPoint=(int)RectEditPoint.Left;
break;
case RectEditPoint.Bottom:
if(bYDirection)
_nModifyPoint=(int)RectEditPoint.Top;
break;
}
}
/// <summary>
/// Returns the first handle in enum order whose box contains the point, so overlapping boxes on
/// tiny rectangles resolve to the earlier index. Each box starts GetSelNeg before the handle and is
/// GetSelPos+GetSelNeg wide. The offsets are handle minus mouse, so adding them to the mouse
/// position later lands on the handle. An element that is not selected reports -1 and zero offsets.
/// </summary>
protected bool IsOnRectSelectionHandle(int x,int y,out int nXModify,out int nYModify,out int nModifyPoint){
nXModify=0;
nYModify=0;
nModifyPoint=-1;
if (!_bSelected)
return false;
System.Drawing.Point point=new System.Drawing.Point(x,y);
System.Drawing.Point ptPoint=System.Drawing.Point.Empty;
System.Drawing.Rectangle rect=this.GetRect(true,true,true);
for(int i=0;i < 8;i++){
GetRectModifyPoint(rect,ref ptPoint,i);
int nWidth=(int)GetSelPos()+(int)GetSelNeg();
System.Drawing.Rectangle rectSel=new System.Drawing.Rectangle(ptPoint.X-(int)GetSelNeg(),ptPoint.Y-(int)GetSelNeg(),nWidth,nWidth);
if(rectSel.Contains(point)){
nXModify=ptPoint.X-x;
nYModify=ptPoint.Y-y;
nModifyPoint=i;
return true;
}
}
return false;
}
protected bool IsOnRectSelectionHandle(int x,int y){
int xModify,
yModify,nPoint;
return IsOnRectSelectionHandle(x,y,out xModify,out yModify,out nPoint);
}
#region
/// <summary>
/// The last snapped point processed, shared across all elements and across both rectangle editing
/// and VisualRectElem creation. Move events that produce no new point are skipped by comparing
/// against it.
/// </summary>
protected static System.Drawing.Point s_pLast=System.Drawing.Point.Empty;
#endregion
#region
private static System.Windows.Forms.Cursor s_RotatedCrossCursor=null;
#endregion
}
/// <summary>
/// Stores its rectangle in the owner's four position members, not in fields, so GetRect always
/// reads the current member values.
/// </summary>
internal class VisualRectElem:VisualElem{
IVisualElemMember _vemX;
IVisualElemMember _vemY;
IVisualElemMember _vemWidth;
IVisualElemMember _vemHeight;
static int s_nXStart;
static int s_nYStart;
public VisualRectElem(GenericVisualElem owner,IVisualElemMemberList memberList,bool bInit):base(owner,memberList,bInit){
// Defaults apply when the owner has no value yet: 10,10 for position and 200×100 for size.
_vemX=owner.GetVisualElemMember("m_StaticPosition.iX",true,(object)10);
_vemY=owner.GetVisualElemMember("m_StaticPosition.iY",true,(object)10);
_vemWidth=owner.GetVisualElemMember("m_StaticPosition.iWidth",true,(object)200);
_vemHeight=owner.GetVisualElemMember("m_StaticPosition.iHeight",true,(object)100);
// A freshly initialised element is 150×30 at the origin, with its centre at (75,15).
if(bInit){
SetRect(0,0,150,30);
_pCenter=new System.Drawing.Point(150 / 2,30/ 2);
UpdateCenterNodes();
}
}
public override void Invalidate(InvalidationFlags ifFlags){}
public override bool HandleMouseInElement(System.Windows.Forms.Control control,MessageType mtType,int x,int y){
System.Diagnostics.Debug.Assert(false,"should not be called, case rectangle is handled in base class");
return false;
}
public override bool HandleMouseOnCreate(System.Windows.Forms.Control control,MessageType mtType,int x,int y){
// Snapping happens before any step, so both the start point and every later point lie on the grid.
bool bRet=false;
// Snapping hinzu
int nXx=x;
int nYy=y;
this.GetNextGridPoint(ref nXx,ref nYy);
x=nXx;
y=nYy;
switch(mtType){
case MessageType.M_DOWN:
// The start corner is kept in statics, because every move rebuilds the rectangle from it. Until
// the release the size can be negative when dragging up or left.
VisualElem.s_pLast.X=s_nXStart=_rRect.X=x;
VisualElem.s_pLast.Y=s_nYStart=_rRect.Y=y;
_rRect.Width=1;
_rRect.Height=1;
CalculateRectCenter(ref _pCenter,_rRect);
SetRect(_rRect.X,_rRect.Y,_rRect.Width,_rRect.Height);
OnElementDescriptionChanged();
control.Invalidate();
bRet=false;
break;
case MessageType.M_MOVE:
bRet=false;
if(VisualElem.s_pLast.X != x || VisualElem.s_pLast.Y != y){
VisualElem.s_pLast.X=x;
VisualElem.s_pLast.Y=y;
_rRect.X=s_nXStart;
_rRect.Y=s_nYStart;
_rRect.Width=x-s_nXStart;
_rRect.Height=y-s_nYStart;
CalculateRectCenter(ref _pCenter,_rRect);
SetRect(_rRect.X,_rRect.Y,_rRect.Width,_rRect.Height);
OnElementDescriptionChanged();
control.Invalidate();
}
break;
// A chain reset ends creation the same way a release does. The rectangle is normalised first.
case MessageType.M_UP:
case MessageType.IM_CHAIN_RESET:
_rRect.X=s_nXStart;
_rRect.Y=s_nYStart;
_rRect.Width=x-s_nXStart;
_rRect.Height=y-s_nYStart;
NormalizeRect(ref _rRect);
// A click without a drag gives a default 150×30 rectangle centred on the click. For example, a
// click at (100,100) gives (25,85,150,30). A drag along only one axis keeps its zero size in the
// other.
if(_rRect.Width == 0 && _rRect.Height == 0){
_rRect.X-=150/2;
_rRect.Y-=30/2;
_rRect.Width=150;
_rRect.Height=30;
}
CalculateRectCenter(ref _pCenter,_rRect);
SetRect(_rRect.X,_rRect.Y,_rRect.Width,_rRect.Height);
OnElementDescriptionChanged();
control.Invalidate();
bRet=true;
break;
}
return bRet;
}
public override System.Windows.Forms.Cursor GetModifyCursor(){
// Index 8 is the centre point and gets the rotated cross. Every other index goes to GetRectCursor,
// which throws for anything outside the eight handles, including -1.
if(_nModifyPoint == (int)RectEditPoint.NumPointsInRect + 0)
return RotatedCrossCursor;
else
return GetRectCursor(_nModifyPoint);
}
static System.Windows.Forms.Cursor GetRectCursor(int nPoint){
switch((RectEditPoint)nPoint){
case RectEditPoint.TopLeft:
case RectEditPoint.BottomRight:
return System.Windows.Forms.Cursors.SizeNWSE;
case RectEditPoint.TopRight:
case RectEditPoint.BottomLeft:
return System.Windows.Forms.Cursors.SizeNESW;
case RectEditPoint.Right:
case RectEditPoint.Left:
return System.Windows.Forms.Cursors.SizeWE;
case RectEditPoint.Top:
case RectEditPoint.Bottom:
return System.Windows.Forms.Cursors.SizeNS;
default:
throw new System.ArgumentException("Invalid Pointindex for GetRectCursor");
}
}
public override IVisualElemMember[] GetPositionMembers(){
// Members are returned in X, Y, Width, Height order.
IVisualElemMember[] vemMembers=new VisualElemMember[4];
vemMembers[0]=_vemX;
vemMembers[1]=_vemY;
vemMembers[2]=_vemWidth;
vemMembers[3]=_vemHeight;
return vemMembers;
}
public override System.Drawing.Rectangle GetRect(){
TypeSafeInteger x=new TypeSafeInteger(_vemX);
TypeSafeInteger y=new TypeSafeInteger(_vemY);
TypeSafeInteger width=new TypeSafeInteger(_vemWidth);
TypeSafeInteger height=new TypeSafeInteger(_vemHeight);
return new System.Drawing.Rectangle(x.AsInt,y.AsInt,width.AsInt,height.AsInt);
}
/// <summary>
/// Only the position and centre move; the size is untouched. Each property view item present is
/// refreshed on its own.
/// </summary>
public override void Offset(int xOffset,int yOffset){
TypeSafeInteger x=new TypeSafeInteger(_vemX);
TypeSafeInteger y=new TypeSafeInteger(_vemY);
_vemX.Value=x+(object)xOffset;
_vemY.Value=y+(object)yOffset;
if(PiX != null)
PiX.DataObject=_vemX.Value;
if(PiY != null)
PiY.DataObject=_vemY.Value;
_pCenter.X+=xOffset;
_pCenter.Y+=yOffset;
UpdateCenterNodes();
}
/// <summary>
/// Reports the held handle on the extended rectangle at its exclusive-edge position. When
/// AdjustOrientationMember reports a change, the owner's property tree is rebuilt.
/// </summary>
public override void GetModifyPoint(out int nModifyPoint,out System.Drawing.Point pElemPoint){
nModifyPoint=_nModifyPoint;
System.Drawing.Rectangle rect=this.GetRect(true,true,true);
System.Drawing.Point point=System.Drawing.Point.Empty;
GetOriginalRectModifyPoint(rect,ref point,_nModifyPoint);
pElemPoint=point;
if( ComplexPropertyChangeListener.WidthHeightComplexPropertyChangeListener.AdjustOrientationMember(_owner,rect.Width,rect.Height))
_owner.CreatePropertyTree();
}
/// <summary>
/// Applies a numeric offset to a handle's exclusive-edge position, using the same
/// rectangle-or-centre rule as a mouse drag.
/// </summary>
public override void ModifyPoint(int nModifyPoint,int xOffset,int yOffset,System.Drawing.Point pElemPoint,ModifyPointAction modifyPointAction){
System.Drawing.Rectangle rect1=GetRect();
System.Drawing.Rectangle rect2=GetRect();
System.Drawing.Point point=System.Drawing.Point.Empty;
GetOriginalRectModifyPoint(rect2,ref point,nModifyPoint);
point.X+=xOffset;
point.Y+=yOffset;
if(!SetRectModifyPoint(ref rect2,ref point,nModifyPoint))
{
_pCenter=point;
UpdateCenterNodes();
}
else
CalculateRectCenter(ref _pCenter,rect2);
OnRectangleChanged(rect1,rect2);
}
/// <summary>
/// Writes all four members through TypeSafeInteger. Property view items are refreshed only when all
/// four exist.
/// </summary>
public override void SetRect(int x,int y,int width,int height){
TypeSafeInteger tsPosX=new TypeSafeInteger(_vemX);
TypeSafeInteger tsPosY=new TypeSafeInteger(_vemY);
TypeSafeInteger tsWidth=new TypeSafeInteger(_vemWidth);
TypeSafeInteger tsHeight=new TypeSafeInteger(_vemHeight);
tsPosX.Assign(x);
tsPosY.Assign(y);
tsWidth.Assign(width);
tsHeight.Assign(height);
if (PiX != null && PiY != null && PiWidth != null && PiHeight != null){
PiX.DataObject=_vemX.Value;
PiY.DataObject=_vemY.Value;
PiWidth.DataObject=_vemWidth.Value;
PiHeight.DataObject=_vemHeight.Value;
}
OnElementDescriptionChanged();
}
/// <summary>
/// Scales the size by the factors. A negative factor flips that axis: the position moves back by
/// the scaled size and the size takes the absolute factor. For example, X=100, Width=50 and
/// xFactor=-2 give X=0 and Width=100, with the held handle mirrored. Either force flag mirrors the
/// handle even for a positive factor.
/// </summary>
public override void StretchElem(double xFactor,double yFactor,bool bForceMirrorX,bool bForceMirrorY){
TypeSafeInteger tsWidth=new TypeSafeInteger(_vemWidth);
TypeSafeInteger tsHeight=new TypeSafeInteger(_vemHeight);
bool bMirrorX=bForceMirrorX;
bool bMirrorY=bForceMirrorY;
if(xFactor < 0){
TypeSafeInteger tsXNew=new TypeSafeInteger(_vemX);
double dFactor=(double)(-1) * xFactor;
tsXNew.Assign(tsXNew + tsWidth * xFactor);
_vemWidth.Value=tsWidth * dFactor;
bMirrorX=true;
} else {
_vemWidth.Value=tsWidth * xFactor;
}
if(yFactor < 0){
TypeSafeInteger tsYNew=new TypeSafeInteger(_vemY);
double dFactor=(double)(-1) * yFactor;
tsYNew.Assign(tsYNew + tsHeight * yFactor);
_vemHeight.Value=tsHeight * dFactor;
bMirrorY=true;
} else {
_vemHeight.Value=tsHeight * yFactor;
}
MirrorModifyPoint(bMirrorX,bMirrorY);
// A size that reads as zero here is raised to 1, so the element stays at least one pixel wide and
// high.
if(tsHeight.AsInt == 0)
_vemHeight.Value=1;
if(tsWidth.AsInt == 0)
_vemWidth.Value=1;
if (PiX != null && PiY != null && PiWidth != null && PiHeight != null){
PiX.DataObject=_vemX.Value;
PiY.DataObject=_vemY.Value;
PiWidth.DataObject=_vemWidth.Value;
PiHeight.DataObject=_vemHeight.Value;
}
// The centre is recomputed last, after the final size is stored.
CalculateCenter(ref _pCenter);
}
public override bool IsClicked(int x,int y){
// Handle boxes can reach outside the rectangle, so they are tested before the area.
// Rectangle.Contains excludes the right and bottom edges.
if(IsOnRectSelectionHandle(x,y))
return true;
// pt that is tested
System.Drawing.Point point=new System.Drawing.Point(x,y);
// test point against rectangle
return this.GetRect(true,true,true).Contains(point);
}
public override bool IsClickedToEdit(int x,int y,ref System.Drawing.Rectangle rect){
// GetEditRect both fills rect and decides whether any editable area exists. When it has none, no
// click counts.
if(!GetEditRect(ref rect))
return false;
// pt that is tested
System.Drawing.Point point=new System.Drawing.Point(x,y);
// test point against rectangle
return rect.Contains(point);
}
public override bool IsElementClickedToModify(int x,int y){
System.Diagnostics.Debug.Assert(false,"should not be called, case rectangle is handled in base class");
return false;
}
public override void PaintSelection(System.Drawing.Graphics g){
if(!_bSelected)
return;
AssureSelectionPensAndBrushesSet();
// This static scratch rectangle is fully reassigned before it is read.
_rRect=this.GetRect(true,true,true);
int iHoriEdgePos=(_rRect.Bottom + _rRect.Top)/ 2;
int iVertEdgePos=(_rRect.Right + _rRect.Left)/ 2;
int nNeg=(int)GetSelNeg();
int nWidth=(int)GetSelWidth();
int i=1;
// With a hollow frame, i becomes 0 and the right and bottom handles move one pixel inward onto the
// last pixel. Otherwise they centre on the exclusive edge. For example, with Right=110 and nNeg=3,
// the handle starts at 107, or at 106 when hollow.
IVisualElemMember dwFrameFlags=_owner.GetVisualElemMember("m_StaticElementLook.dwFrameFlags",false,(object)0);
if(dwFrameFlags != null && dwFrameFlags.Value is string && (string)dwFrameFlags.Value == "PS_HOLLOW")
i=0;
// Each handle is outlined and then filled with the first-selection or plain selection pen and
// brush. The order runs clockwise from TopLeft, matching the enum.
g.DrawRectangle((_bFirstSelected)? _penFirstSelection:_penSelection,_rRect.X - nNeg,_rRect.Y - nNeg,nWidth,nWidth);
g.FillRectangle((_bFirstSelected)? _brushFirstSelectionTransparent:_brushSelectionTransparent,_rRect.X - nNeg,_rRect.Y - nNeg,nWidth,nWidth);
g.DrawRectangle((_bFirstSelected)? _penFirstSelection:_penSelection,iVertEdgePos - nNeg,_rRect.Top - nNeg,nWidth,nWidth);
g.FillRectangle((_bFirstSelected)? _brushFirstSelectionTransparent:_brushSelectionTransparent,iVertEdgePos - nNeg,_rRect.Top - nNeg,nWidth,nWidth);
g.DrawRectangle((_bFirstSelected)? _penFirstSelection:_penSelection,_rRect.Right - nNeg - 1 + i,_rRect.Top - nNeg,nWidth,nWidth);
g.FillRectangle((_bFirstSelected)? _brushFirstSelectionTransparent:_brushSelectionTransparent,_rRect.Right - nNeg - 1 + i,_rRect.Top - nNeg,nWidth,nWidth);
g.DrawRectangle((_bFirstSelected)? _penFirstSelection:_penSelection,_rRect.Right - nNeg - 1 + i,iHoriEdgePos - nNeg,nWidth,nWidth);
g.FillRectangle((_bFirstSelected)? _brushFirstSelectionTransparent:_brushSelectionTransparent,_rRect.Right - nNeg - 1 + i,iHoriEdgePos - nNeg,nWidth,nWidth);
g.DrawRectangle((_bFirstSelected)? _penFirstSelection:_penSelection,_rRect.Right - nNeg - 1 + i,_rRect.Bottom - nNeg - 1 + i,nWidth,nWidth);
g.FillRectangle((_bFirstSelected)? _brushFirstSelectionTransparent:_brushSelectionTransparent,_rRect.Right - nNeg - 1 + i,_rRect.Bottom - nNeg - 1 + i,nWidth,nWidth);
g.DrawRectangle((_bFirstSelected)? _penFirstSelection:_penSelection,iVertEdgePos - nNeg,_rRect.Bottom - nNeg - 1 + i,nWidth,nWidth);
g.FillRectangle((_bFirstSelected)? _brushFirstSelectionTransparent:_brushSelectionTransparent,iVertEdgePos - nNeg,_rRect.Bottom - nNeg - 1 + i,nWidth,nWidth);
g.DrawRectangle((_bFirstSelected)? _penFirstSelection:_penSelection,_rRect.Left - nNeg,_rRect.Bottom - nNeg - 1 + i,nWidth,nWidth);
g.FillRectangle((_bFirstSelected)? _brushFirstSelectionTransparent:_brushSelectionTransparent,_rRect.Left - nNeg,_rRect.Bottom - nNeg - 1 + i,nWidth,nWidth);
g.DrawRectangle((_bFirstSelected)? _penFirstSelection:_penSelection,_rRect.Left - nNeg,iHoriEdgePos - nNeg,nWidth,nWidth);
g.FillRectangle((_bFirstSelected)? _brushFirstSelectionTransparent:_brushSelectionTransparent,_rRect.Left - nNeg,iHoriEdgePos - nNeg,nWidth,nWidth);
// The base class paints after the handles, so its output lies on top of them.
base.PaintSelection(g);
}
public override bool RectangleEditMode{
get{
return true;
}
}
static System.Drawing.Rectangle s_rRect=System.Drawing.Rectangle.Empty;
/// <summary>
/// These look up the property view item for a member on each access. Every caller checks the result
/// for null.
/// </summary>
PELTELOR.ElreVia.PropertyView.IPropertyViewItem PiX{get{
return GetPropertyViewItem(_vemX);
}
}
PELTELOR.ElreVia.PropertyView.IPropertyViewItem PiY{get{
return GetPropertyViewItem(_vemY);
}
}
PELTELOR.ElreVia.PropertyView.IPropertyViewItem PiWidth{get{
return GetPropertyViewItem(_vemWidth);
}
}
PELTELOR.ElreVia.PropertyView.IPropertyViewItem PiHeight{get{
return GetPropertyViewItem(_vemHeight);
}
}
public enum VisualRectShape{RECTANGLE,ROUNDRECT,CIRCLE,LINE}
/// <summary>
/// Static, so all VisualRectElem instances and the creation drag share this one rectangle.
/// </summary>
static System.Drawing.Rectangle _rRect=System.Drawing.Rectangle.Empty;
}
internal class VisualGroupElem:VisualRectElem{
public VisualGroupElem(GenericVisualElem owner,IVisualElemMemberList memberList,bool bInit):base(owner,memberList,bInit){}
internal override System.Guid OwningObjectGuid{
set{
// A group with no nested array ignores the value, and the value is not stored on the group itself.
if(_owner._nestedElements != null)
foreach(IVisualElem elem in _owner._nestedElements){
elem.OwningObjectGuid=value;
}
}
}
internal override void Update(VisualUpdateFlags updateFlags){
if(_owner._nestedElements != null)
foreach(IVisualElem elem in _owner._nestedElements)
elem.Update(updateFlags);
}
/// <summary>
/// Returns true at the first nested element that needs updating, and false when there are none.
/// </summary>
internal override bool IsToUpdate(VisualUpdateFlags updateFlags){
if(_owner._nestedElements != null)
foreach(IVisualElem elem in _owner._nestedElements)
if(elem.IsToUpdate(updateFlags))
return true;
return false;
}
/// <summary>
/// Reads and writes the array reference held on the owner.
/// </summary>
internal override IVisualElem[] NestedElements{get{
return _owner._nestedElements;
}
set{
_owner._nestedElements=value;
}
}
}
internal partial class VisualPie:VisualElem{
static bool s_bDelete=false;
#region
IVisualElemMember _vemBeginAngle;
IVisualElemMember _vemEndAngle;
IVisualElemMember m_bCircleOnly;
System.Drawing.Rectangle m_rRect;
int m_nPoints;
IVisualElemMember _vemX;
IVisualElemMember _vemY;
IVisualElemMember _vemWidth;
IVisualElemMember _vemHeight;
/// <summary>
/// Fixed at four slots; m_nPoints counts how many are valid.
/// </summary>
System.Drawing.Point[] m_PointArray=new System.Drawing.Point[4];
#endregion
public VisualPie(GenericVisualElem owner,IVisualElemMemberList memberList,bool bInit,bool bUpdateCenter):base(owner,memberList,bInit){
m_nPoints=0;
_vemBeginAngle=owner.GetVisualElemMember("m_AngleBegin",true,(object)0);
// The defaults are a begin angle of 0, an end angle of 1 and a full pie rather than a line only.
_vemEndAngle=owner.GetVisualElemMember("m_AngleEnd",true,(object)1);
m_bCircleOnly=owner.GetVisualElemMember("m_ShowOnlyLine",true,(object)false);
// Position defaults to 0,0 with a 150×150 size and its centre at (75,75).
_vemX=_owner.GetVisualElemMember("m_StaticPosition.iX",false,(object)0);
_vemY=_owner.GetVisualElemMember("m_StaticPosition.iY",false,(object)0);
_vemWidth=_owner.GetVisualElemMember("m_StaticPosition.iWidth",false,(object)150);
_vemHeight=_owner.GetVisualElemMember("m_StaticPosition.iHeight",false,(object)150);
_vemCenterX=_owner.GetVisualElemMember("m_StaticCenter.iX",false,(object)75);
_vemCenterY=_owner.GetVisualElemMember("m_StaticCenter.iY",false,(object)75);
TypeSafeInteger tsBeginAngle=new TypeSafeInteger(_vemBeginAngle);
TypeSafeInteger tsEndAngle=new TypeSafeInteger(_vemEndAngle);
// Initialisation fills all four slots: the centre, the bottom-right corner (150,150), and the
// points on the circle at the begin and end angles, both cut to short.
if(bInit){
// init
m_rRect=new System.Drawing.Rectangle(0,0,150,150);
SetRect(0,0,150,150);
_pCenter=new System.Drawing.Point(150 / 2,150/ 2);
m_PointArray[0]=_pCenter;
m_PointArray[1]=new System.Drawing.Point(m_rRect.Right,m_rRect.Bottom);
m_PointArray[2]=new System.Drawing.Point();
m_PointArray[2]=GetPointOnCircle((short)tsBeginAngle.AsInt,m_PointArray[0]);
m_PointArray[3]=new System.Drawing.Point();
m_PointArray[3]=GetPointOnCircle((short)tsEndAngle.AsInt,m_PointArray[0]);
m_nPoints=4; // number of valid points
UpdateCenterNodes();
}
}
}
}
}
