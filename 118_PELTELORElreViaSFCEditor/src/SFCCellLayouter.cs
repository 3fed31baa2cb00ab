using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.CommonUtility.GenericValue;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Printing;

namespace PELTELOR.ElreVia.SFCEditor
{
    /// <summary>
    /// Diese Klasse bestimmt das Layout eines SFCCell.
    /// </summary>
    internal class SFCCellLayouter : ISFCElementVisitor
    {
        private const int TEXTOFFSET=4;
        private const int TEXTOFFSET_Y = 2;

        private Rectangle _rect;
        private Point _curPos;
        private int _nPageWidth = -1;
        private int _nPageHeight = -1;
        private int _nPageYOffset = -1;
        private bool _bToplevel;
        private bool _bCalcActiveTransOnly;
        private OnlineVarRefEventHandler _ehVarRef;
        protected SFCGfxAdapter _adapter;
        private int _nProjectHandle;
        private Guid _objGuid;
        private OnlineState _onlineState;
        private bool _bFirstStep = true;
        private bool _bReadOnly;
        private ISFCElementFactory2 _factory;
        private int _yLowestCurPos; // parallel braches: the cells in the same col should nevertheless start at the same point, atm only transitions
        private LList<ISFCMacro> _macros;
        private bool _bExpandMacro;

        /// <summary>
        /// Standardkonstruktor.
        /// </summary>
        /// <param name="nProjectHandle">Projekthandle</param>
        /// <param name="objGuid">ObjectGuid des Objekts, auf das das Layout erstellt wird</param>
        /// <param name="adapter">adapter</param>
        /// <param name="onlineState">onlineState</param>
        /// <param name="bToplevel">Start im Toplevel</param>
        /// <param name="bCalcActiveTransOnly">calculate the __ variables of the transitions</param>
        /// <param name="bReadOnly">is this the SFC editor resp. is it readonly?</param>
        public SFCCellLayouter(int nProjectHandle, Guid objGuid, SFCGfxAdapter adapter, OnlineState onlineState, bool bToplevel, bool bCalcActiveTransOnly, bool bReadOnly)
        {
            this._adapter = adapter;
            this._nProjectHandle = nProjectHandle;
            this._objGuid = objGuid;
            this._onlineState = onlineState;
            // Editor mode starts one adapter grid in from the top-left corner. The page sizes stay
            // -1, so no page-break shifting happens here.
            this._curPos = new Point(SegmentPaintOffset, SegmentPaintOffset);
            this._bToplevel = bToplevel;
            this._ehVarRef = this._adapter.OnlineVarRefChanged;
            this._bCalcActiveTransOnly = bCalcActiveTransOnly;
            this._bReadOnly = bReadOnly;
            _factory = ComponentManager.Singleton.CreateInstance(Common.GUID_SFCELEMENTFACTORY) as ISFCElementFactory2;
        }

        /// <summary>
        /// Standardkonstruktor für den Print-Modus.
        /// </summary>
        /// <param name="nProjectHandle">Handle des Projektes, in dem sich das Objekt befindet</param>
        /// <param name="objGuid">Guid des Objektes</param>
        /// <param name="adapter">Adapter für den Zugriff auf die Zellen.</param>
        /// <param name="ctx">Context, describing the printing properties (size of pages, clipping)</param>
        /// <param name="bReadOnly">show as ReadOnly</param>
        public SFCCellLayouter(int nProjectHandle, Guid objGuid, SFCGfxAdapter adapter, IPrintContext ctx, bool bReadOnly )
        {
            this._adapter = adapter;
            this._nProjectHandle = nProjectHandle;
            this._objGuid = objGuid;
            this._onlineState = new OnlineState();
            this._curPos = new Point(2, 0);
            this._bToplevel = true;
            // With no handler, created watches are not subscribed to Changed.
            this._ehVarRef = null; //No online values in printing!

            this._bReadOnly = bReadOnly;

            // Im Printmode benötigen wir das Layout von ISFCSegment und ISFCImplementation.Calcluate,
            // um Sprünge über Seitenumbrüche zu verhindern! Die ganze PageWidth wird benutzt,
            // wir haben keinen Print-Border!
            
            // Wir verwenden die Seitengröße, um Sprünge über eine Seite zu verhindern!
            // Die paintenden Funktionen werden dann einen Clip um diesen Page-Bereich legen!
            int nPageWidth = ctx.FullPageRect.Width;
            int nPageHeight = ctx.FullPageRect.Height;

            // Height of the part of the full page above this page's rectangle. AdaptCurrentYPos
            // adds it so page breaks are computed in full-page coordinates.
            _nPageYOffset = ctx.FullPageRect.Height - ctx.ThisPageRect.Height;

            // 1. Falls die Breite der Seite kleiner als die Minmalbreite ist, nutzen wir über die ganze Seitenbreite (-1)
            if (nPageWidth < Math.Max(StepSizeWidth, ActionTotalWidth))
            {
                // -1 turns off horizontal page-break shifting in AdaptCurrentXPos, since not even
                // one element would fit within a page.
                nPageWidth = -1;
            }

            // 2. Falls die Höhe der Seite kleiner als die Minimalhöhe ist, nutzen wir über die ganze Seitenhöhe (-1)
            if (nPageHeight < StepSizeHeight + 2 * GridSize)
            {
                // -1 turns off vertical page-break shifting in AdaptCurrentYPos. The bound is one
                // step plus one adapter grid, the same height VisitStep asks for.
                nPageHeight = -1;
            }

            this._nPageWidth = nPageWidth;
            this._nPageHeight = nPageHeight;
        }

        /// <summary>
        /// Properties des ISFCElement, die angezeigt werden, wenn sie gesetzt sind:
        /// - dem Element.AttributeCollection wird ein das Attribut mit der angegebenen Guid hinzugefügt
        /// - der PropertyCell wird die Value des Attributes zugewiesen
        /// - die PropertyCell wird ausgelegt
        /// </summary>
        /// <param name="element">das Element</param>
        /// <param name="cell">die Zelle</param>
        protected void LayoutPropertyCell(ISFCElement element, SFCPropertyTextCell cell)
        {
            // The element must implement ISFCAttributeContainer; otherwise the cast throws
            // InvalidCastException.
            ISFCAttribute attr = ((ISFCAttributeContainer)element).GetAttribute(cell.AttributeGuid);
            string st;
            // attention: IEnumValue is an IGenericValue
            if (attr.Value is IEnumValue)
            {
                IEnumValue arbSibling = attr.Value as IEnumValue;
                st = arbSibling.GetDisplayIdentifier(arbSibling.LongValue);
            }
            else
            {
                st = attr.Value.SymbolicValue;
            }
            cell.Text = st;
            // An empty value hides the cell and yields a zero-size _rect, so the callers' height
            // sums and width maxima are unaffected.
            if (st.Length > 0)
            {
                int height = PropertySizeHeight;
                ISFCAttributeDescription3 attrDesc = _adapter.Implementation.GetAttributeDescription(attr.AttributeId) as ISFCAttributeDescription3;
                if (attrDesc != null && attrDesc.MultiLineEdit)
                { 
                    height = cell.GetPreferredHeight(PropertySizeWidth);
                    // Rounds the preferred height up to whole property rows. Example: row height
                    // 20, preferred 45: (45 + 19) / 20 * 20 = 60.
                    height = ((height + PropertySizeHeight - 1) / PropertySizeHeight) * PropertySizeHeight;
                }
                AdaptCurrentXPos(PropertySizeWidth);
                AdaptCurrentYPos(height);
                cell.LocalVisible = true;
                cell.Location = new Point(_curPos.X, _curPos.Y);
                cell.Size = new Size(PropertySizeWidth, height);

                _rect = new Rectangle(_curPos, cell.Size);
            }
            else {
                cell.LocalVisible = false;
                cell.Location = new Point(0, 0);
                cell.Size = new Size(0, 0);

                _rect = new Rectangle(_curPos, new Size(0, 0));
            }
        }

        /// <summary>
        /// Die Monitoring-Zelle wird ausgelegt und, falls ein Instanzpfad vorhanden ist,
        /// mit der OnlineVarRef ihres Ausdrucks verbunden.
        /// </summary>
        /// <param name="cell">die Zelle</param>
        protected void LayoutMonitoringCell(SFCMonitoringTextCell cell)
        {
            // Offline, the cell is hidden. Online, it is shown even when no watch could be
            // created.
            if (_onlineState.InstancePath != null)
            {
                string name = _onlineState.InstancePath + "." + cell.Expression;
                IVarRef monitoredVar = SystemInstances.LanguageModelMgr.GetVarReference(name);
                // Variables without address information, or flagged HasColon, get no watch.
                if (monitoredVar.AddressInfo != null && !monitoredVar.GetFlag(VarRefFlag.HasColon))
                {
                    IOnlineVarRef2 onlineMonitoredVar = SystemInstances.OnlineMgr.CreateWatch(monitoredVar) as IOnlineVarRef2;
                    if (onlineMonitoredVar != null)
                    {
                        onlineMonitoredVar.Tag = cell;
                        cell.OnlineVarRef = onlineMonitoredVar;
                        if (_ehVarRef != null)
                        {
                            onlineMonitoredVar.Changed += _ehVarRef;
                        }
                    }
                }

                cell.LocalVisible = true;
                cell.Location = new Point(_curPos.X, _curPos.Y);
                cell.Size = new Size(PropertySizeWidth, PropertySizeHeight);

                _rect = new Rectangle(_curPos, cell.Size);
            }
            else {
                cell.LocalVisible = false;
                cell.Location = new Point(0, 0);
                cell.Size = new Size(0, 0);

                _rect = new Rectangle(_curPos, new Size(0, 0));
            }
        }

        /// <summary>
        /// Breite des Steps.
        /// </summary>
        private int StepSizeWidth
        {
            get { return _adapter.StepWidth * _adapter.GridSize; }
        }

        /// <summary>
        /// Höhe des Steps.
        /// </summary>
        private int StepSizeHeight
        {
            // Example: grid 20 and StepHeight 2 give 40 + 8 + 22 = 70.
            get { return _adapter.StepHeight * _adapter.GridSize + TEXTOFFSET * 2 + InternalActionSize; }
        }

        /// <summary>
        /// Breite der Action.
        /// </summary>
        private int ActionSizeWidth
        {
            get { return _adapter.ActionWidth * _adapter.GridSize; }
        }

        /// <summary>
        /// Höhe der Action.
        /// </summary>
        private int ActionSizeHeight
        {
            get { return _adapter.GridSize + TEXTOFFSET; }
        }

        /// <summary>
        /// Breite der Action.
        /// </summary>
        private int ActionTotalWidth
        {
            get { return ActionSizeWidth + QualifierSizeWidth; }
        }

        /// <summary>
        /// Breite der Branch.
        /// </summary>
        private int BranchSizeWidth
        {
            get { return StepSizeWidth; }
        }

        /// <summary>
        /// Höhe einer Branch.
        /// </summary>
        private int BranchSizeHeight
        {
            get { return _adapter.GridSize; }
        }

        /// <summary>
        /// Breite des Qualifiers der Action.
        /// </summary>
        private int QualifierSizeWidth
        {
            get { return _adapter.QualifierWidth * _adapter.GridSize; }
        }

        /// <summary>
        /// Breite einer Property oder einem Monitoring.
        /// </summary>
        private int PropertySizeWidth
        {
            get { return _adapter.PropertyWidth * _adapter.GridSize; }   
        }

        /// <summary>
        /// Höhe einer Property oder einem Monitoring.
        /// </summary>
        private int PropertySizeHeight
        {
            get { return _adapter.GridSize; }
        }

        /// <summary>
        /// Abstand der Property-Zellen.
        /// </summary>
        private int PropertyCellsOffset
        {
            get { return _adapter.GridSize; }
        }

        /// <summary>
        /// Länge des Action-Pins.
        /// </summary>
        private int ActionPinLen
        {
            get { return _adapter.GridSize; }
        }

        /// <summary>
        /// Size auf step, size on internal actions differs slightly
        /// </summary>
        private int InternalActionSize
        {
            get { return _adapter.GridSize+2; }
        }

        /// <summary>
        /// X-Offset des oberen Pins.
        /// </summary>
        private int TopPinXOffset
        {
            get { return StepSizeWidth / 2; }
        }

        /// <summary>
        /// paint segments with an offset of GridSize
        /// </summary>
        private int SegmentPaintOffset
        {
            get { return _adapter.GridSize ; }
        }

        /// <summary>
        /// Prüfung im Printmodus, ob man in die aktuelle Spalte noch hineinpasst.
        /// </summary>
        /// <param name="nWidth">erforderliche Breite</param>
        private void AdaptCurrentXPos(int nWidth)
        {
            // Active only with a positive page width. The editor constructor leaves it at -1, and
            // so does the print constructor for pages narrower than a step or action.
            if (_nPageWidth > 0)
            {
                int nCurPage = _curPos.X / _nPageWidth;
                if (nCurPage != (_curPos.X + nWidth) / _nPageWidth)
                {
                    // Jumps to the next page column plus the segment paint offset. Example: page
                    // width 500, X 450, width 100: pages 0 and 1 differ, so X becomes 500 +
                    // SegmentPaintOffset. An element whose right edge lands exactly on the
                    // boundary also counts as crossing it.
                    _curPos.X = (nCurPage + 1) * _nPageWidth + SegmentPaintOffset;
                }
            }
        }

        /// <summary>
        /// Prüfung im Printmodus, ob man in die aktuelle Spalte noch hineinpasst.
        /// </summary>
        /// <param name="nHeight">erforderliche Höhe</param>
        private void AdaptCurrentYPos(int nHeight)
        {
            if (_nPageHeight > 0)
            {
                // Page numbers are counted in full-page coordinates, so _nPageYOffset is added to
                // the Y position, which is relative to this page's rectangle.
                int nCurPage = (_nPageYOffset + _curPos.Y) / _nPageHeight;
                if (nCurPage != (_curPos.Y + _nPageYOffset + nHeight) / _nPageHeight)
                {
                    // Moves to one pixel below the next page break, converted back into this
                    // page's coordinates. Example: page height 1000, _nPageYOffset 200, Y 750,
                    // height 100: 950 and 1050 lie on pages 0 and 1, so Y becomes 1000 + 1 - 200 =
                    // 801.
                    _curPos.Y = (nCurPage + 1) * _nPageHeight + 1 - _nPageYOffset;
                }
            }
        }

        /// <summary>
        /// Falls der Monitoring-Wert gesetzt ist:
        /// - der SFCMonitoringCell wird die OnlineVarRef des Monitoring-Wertes zugewiesen
        /// </summary>
        /// <param name="cell">die Zelle</param>
        private void AddMonitoring(SFCMonitoringCell cell, string stVariable)
        {
            if (_onlineState.InstancePath != null)
            {
				string name = _onlineState.InstancePath + "." + stVariable;
                IVarRef monitoredVar = SystemInstances.LanguageModelMgr.GetVarReference(name);
                if (monitoredVar.AddressInfo != null && !monitoredVar.GetFlag(VarRefFlag.HasColon))
                {
                    IOnlineVarRef2 onlineMonitoredVar = SystemInstances.OnlineMgr.CreateWatch(monitoredVar) as IOnlineVarRef2;
                    if (onlineMonitoredVar != null)
                    {
                        onlineMonitoredVar.Tag = cell;
                        cell.OnlineVarRef = onlineMonitoredVar;
                        if (_ehVarRef != null)
                        {
                            onlineMonitoredVar.Changed += _ehVarRef;
                        }
                    }
                }
            }
        }// end: private void AddMonitoring(...)

        /// <summary>
        /// Falls erforderlich der Validated-Monitoring-Wert gesetzt ist:
        /// - der SFCMonitoringCell wird die OnlineVarRef des Monitoring-Wertes zugewiesen
        /// </summary>
        /// <param name="cell">die Zelle</param>
        private void AddValidatedMonitoring(SFCValidatedMonitoringCell cell, string stVariableValid)
        {
            // Validated monitoring is skipped for a null or empty name.
            if (_onlineState.InstancePath != null && stVariableValid != null && stVariableValid.Length > 0)
            {
                string name = _onlineState.InstancePath + "." + stVariableValid;
                IVarRef monitoredVar = SystemInstances.LanguageModelMgr.GetVarReference(name);
                if (monitoredVar.AddressInfo != null && !monitoredVar.GetFlag(VarRefFlag.HasColon))
                {
                    IOnlineVarRef2 onlineMonitoredVar = SystemInstances.OnlineMgr.CreateWatch(monitoredVar) as IOnlineVarRef2;
                    if (onlineMonitoredVar != null)
                    {
                        onlineMonitoredVar.Tag = cell;
                        cell.OnlineVarRefValid = onlineMonitoredVar;
                        if (_ehVarRef != null)
                        {
                            onlineMonitoredVar.Changed += _ehVarRef;
                        }
                    }
                }
            }
        }// end: private void AddValidatedMonitoring(...)

        /// <summary>
        /// Ein Segment wird ausgelegt:
        /// - suche die entsprechende Zelle
        /// - Alle enthaltenen Elemente werden ausgelegt
        /// </summary>
        /// <param name="sfcsegment">das Segment</param>
        public void VisitSegment(ISFCSegment sfcsegment)
        {
            // Default ist die Breite des Steps, falls sonst nichts am Segment ist
            Rectangle layoutRect = new Rectangle(_curPos, new Size(0, 0));
            // Elements are stacked downward. _curPos.Y is restored at the end so the caller
            // advances by the returned rectangle. An empty segment gives height 0 and width
            // StepSizeWidth.
            Point startCurPos = _curPos;
            for (int i = 0; i < sfcsegment.ElementCount; i++)
            {
                // Methode des Elementes aufrufen, damit sich dieses ausliegen kann.
                (sfcsegment.GetElement(i)).Accept(this);
                layoutRect.Height += _rect.Height;
                _curPos.Y += _rect.Height;
                if (layoutRect.Width < _rect.Width)
                {
                    layoutRect.Width = _rect.Width;
                }
            }
            // StepWidth ist Minimum
            if (layoutRect.Width < StepSizeWidth)
            {
                layoutRect.Width = StepSizeWidth;
            }

            _curPos.Y = startCurPos.Y;
            _rect = layoutRect;
        }// end: public void VisitSegment(ISFCSegment)
        
        /// <summary>
        /// Die Branch wird ausgelegt und von SFCElementContainer auf die entsprechenden 
        /// Positionen gesetzt.
        /// </summary>
        /// <param name="sfcbranch">die Branch</param>
        public void VisitBranch(ISFCBranch sfcbranch)
        {
            // From here on, steps are nested, so every later step gets the top gap in VisitStep.
            _bToplevel = false;

            // Branch-Cell suchen
            SFCBranchCell bc = _adapter.GetCell(sfcbranch.Id) as SFCBranchCell;
            System.Diagnostics.Debug.Assert(bc != null);

            Rectangle layoutRect = new Rectangle(_curPos, new Size(0, 0));
            Point startCurPos = _curPos;

            // Position der Branch setzen
            AdaptCurrentXPos(BranchSizeWidth);
            AdaptCurrentYPos(BranchSizeHeight);

            // Page-break shifts of the branch line in Y and X. Both are added to the branch cell's
            // location and layout size.
            int nUpperYOffset = _curPos.Y - startCurPos.Y; 
            
            int nXOffset = _curPos.X - startCurPos.X;

            bc.ClearSegmentInfo();
            // Default pin length of half a branch height. nSegmentHeight starts equal to it and
            // grows for the last segment when properties are placed.
            int nLowerPinLen = BranchSizeHeight/2;
            int nSegmentHeight = nLowerPinLen;
            int nPinXOffset  = TopPinXOffset;

            int nCurHeight  = _curPos.Y;
            // Segments start one branch height below the branch line.
            _curPos.Y += BranchSizeHeight;
 
            int nXEndUpper = _curPos.X;
            int nXEndLower = _curPos.X;
            // Alle Segmente innerhalb der Branch an die entsprechende Position setzen, 
            // sowie den Branch selbst positionieren.
            for (int i = 0; i < sfcbranch.SegmentCount; i++)
            {
                int nLeftX = _curPos.X;
                int nPropLeft = 0;
                int nPropHeight = 0;
                // (falls vorhanden) ganz rechts vom letzten Segment die Properties
                if( i == sfcbranch.SegmentCount - 1 ) {
                    int nRightX = _curPos.X;
                    int nPropStartY = _curPos.Y;

                    _curPos.X = _curPos.X - startCurPos.X + PropertyCellsOffset;
                    _curPos.Y = 0;
                    foreach (SFCCell cell in bc.Cells)
                    {
                        if (cell is SFCPropertyTextCell)
                        {
                            LayoutPropertyCell(sfcbranch, cell as SFCPropertyTextCell);
                            nPropHeight += _rect.Height;
                            _curPos.Y += _rect.Height;
                            if (nPropLeft < _rect.Width)
                            {
                                nPropLeft = _rect.Width;
                            }
                        }
                    }
                    if (nPropLeft > 0)
                    {
                        nPropLeft += PropertyCellsOffset + _curPos.X - nRightX;
                    }
                    _curPos.X = nRightX;

                    if (nPropHeight > 0)
                    {
                        // sichern, dass der Branch wenigstens gezeichnet wird. Damit erhält man eine Property-Box  mit Rahmen!
                        // das ist auch von der Breite her sinnvoll, denn mehr ist auch nicht frei
                        _curPos.Y = nCurHeight + nPropHeight; // change back
                        // The last segment then starts below the property boxes, and its pin grows
                        // to match. Example: branch height 20 and 60 of properties: the segment
                        // starts 60 below the line instead of 20, and PinLenLast becomes 10 + 40 =
                        // 50.
                        nSegmentHeight += nPropHeight - BranchSizeHeight;
                    }
                    else
                    {
                        _curPos.Y = nPropStartY;
                    }
                }
                // Methode des Segmentes aufrufen, damit sich dieses ausliegen kann.
                (sfcbranch.GetSegment(i)).Accept(this);
                layoutRect.Width += _rect.Width + _curPos.X - nLeftX + nPropLeft;
                if( i > 0 )
                    layoutRect.Width+= SegmentPaintOffset;

                nXEndUpper = _curPos.X;
                // Zusätzliche Segment-Position an die Branch weitergeben.
                int nYSegmentOffset = 0;
                if (sfcbranch.GetSegment(i).ElementCount>0)
                {
                    // Determines if the last element is a jump
                    SFCVirtualJumpFinder finder = new SFCVirtualJumpFinder();
                    sfcbranch.GetSegment(i).Accept(finder);
                    // A segment ending in a jump does not join the lower branch line. It neither
                    // moves the lower end nor records a height, so it keeps 0.
                    if ( !finder.IsJump ) {
                        nXEndLower = _curPos.X;
                        nYSegmentOffset = _curPos.Y - startCurPos.Y - nUpperYOffset + _rect.Height;
                    }
                }
                // One position and one height are recorded for each segment, in segment order.
                bc.AddSegmentPosition(_curPos.X - startCurPos.X + nPinXOffset - nXOffset);
                bc.AddSegmentHeight(nYSegmentOffset);
                // The next segment starts to the right of this one, after one SegmentPaintOffset
                // gap.
                _curPos.X += _rect.Width + SegmentPaintOffset;
                int nNewHeight = _rect.Height;
                if (nPropHeight > 0)
                {
                    nNewHeight += nPropHeight - BranchSizeHeight;
                }
                if (layoutRect.Height < nNewHeight)
                {
                    layoutRect.Height = nNewHeight;
                }
            }
            // Positionen zurücksetzen
            _curPos = startCurPos;

            // Linkes und rechtes X-Offset der Pins berechnen
            nXEndUpper -= _curPos.X + nXOffset;
            nXEndLower -= _curPos.X + nXOffset;

            // Adds the upper and lower branch lines and the page shift above the branch.
            layoutRect.Height += BranchSizeHeight * 2;
            layoutRect.Height += nUpperYOffset;

            layoutRect.Width += nXOffset;
            _rect = layoutRect;
            _curPos = startCurPos;
            bc.Parallel = sfcbranch.Parallel;
            bc.YOffsetTop = nUpperYOffset;
            bc.PinLen = nLowerPinLen;
            bc.PinLenLast = nSegmentHeight;
            bc.XOffset = nPinXOffset;
            bc.XEndUpper = nXEndUpper + nPinXOffset;
            bc.XEndLower = nXEndLower + nPinXOffset;
            bc.Location = new Point(_curPos.X + nPinXOffset + nXOffset, _curPos.Y + nUpperYOffset);
            bc.LayoutHeight = layoutRect.Height;
            bc.LayoutWidth = layoutRect.Width;
            // The +1 keeps the cell one pixel wide when there is only one segment, where the upper
            // end is 0.
            bc.Size = new Size(nXEndUpper + 1, BranchSizeHeight);
            {
                SFCTextCell tcELabel = _adapter.GetCell(sfcbranch.Name.Id) as SFCTextCell;
                System.Diagnostics.Debug.Assert(tcELabel != null);
                tcELabel.Text = sfcbranch.Name.Value.Value;
                tcELabel.ReadOnly = IsOnline() || _bReadOnly;
                // The label sits left of the cell, in the space between the segment's left edge
                // and the first pin.
                tcELabel.Location = new Point(TEXTOFFSET - nPinXOffset, bc.YOffsetTop + nLowerPinLen - _adapter.GridSize / 2);
                tcELabel.Attributes = (Common.CheckInvalidChars(sfcbranch.Name.Value.Value)) ? _adapter.OperandTextAttrs : _adapter.ErrorTextAttrs;
                // Only parallel branches show their name.
                if (bc.Parallel)
                {
                    tcELabel.LocalEnabled = true;
                    tcELabel.LocalVisible = true;
                    tcELabel.Editable = true;
                }
                else
                {
                    tcELabel.LocalEnabled = false;
                    tcELabel.LocalVisible = false;
                    tcELabel.Editable = false;
                }

                tcELabel.Editable = !_bReadOnly;
                tcELabel.Size = new Size(nPinXOffset - TEXTOFFSET * 2, BranchSizeHeight);
            }
        }// end: public void VisitBranch(ISFCBranch)

        /// <summary>
        /// Das Transition wird ausgelegt und vom SFCElementContainer auf die entsprechenden 
        /// Positionen gesetzt.
        /// </summary>
        /// <param name="sfctrans">die Transition</param>
        public void VisitTransition(ISFCTransition sfctrans)
        {
            // Ist es eine Transition(true) oder ein ST (false)
            // Falls die Step-Transition einen Namen hat, der auf Transition oder Property zeigt, nehmen wir Transition
            bool bTransition = false;
            string stTrans = sfctrans.Name.Value.Value.Trim();
            // The trimmed name is looked up as a sub-object of this object. Only a transition or
            // property object makes this a named transition; anything else is an inline
            // expression.
            IMetaObjectStub myDev = Common.GetSubObjectByName(_nProjectHandle, _objGuid, stTrans, false);
            if (myDev != null)
            {
                if (typeof(PELTELOR.ElreVia.TransitionObject.ITransitionObject).IsAssignableFrom(myDev.ObjectType) ||
                    typeof(PELTELOR.ElreVia.PropertyObject.IPropertyObject).IsAssignableFrom(myDev.ObjectType))
                {
                    bTransition = true;
                }
            }

            SFCTransitionCell tc = _adapter.GetCell(sfctrans.Id) as SFCTransitionCell;
            System.Diagnostics.Debug.Assert(tc != null);

            // Position der Transition
            int removed = _curPos.Y;
            int transHeight = 2 * GridSize;
            AdaptCurrentXPos(StepSizeWidth);
            AdaptCurrentYPos(transHeight);
            // Vertical shift caused by a page break. The cell still starts at the old Y and is
            // lengthened by this amount, so its pin bridges the gap and the cross-bar lands on the
            // new page.
            int relposY = _curPos.Y - removed;
            // The cross-bar sits in the middle of the one-grid transition height, below any page
            // shift.
            tc.YOffset = GridSize + relposY;

            // Centres the one-grid-wide cell on the step pin. Example: step width 100 and grid 20
            // give TopPinXOffset 50, xOffset 40 and a cell pin offset of 10.
            int xOffset = TopPinXOffset - _adapter.GridSize / 2;
            tc.Location = new Point(_curPos.X + xOffset, removed);
            tc.Size = new Size(_adapter.GridSize, transHeight + relposY);
            tc.TopPinXOffset = TopPinXOffset - xOffset;
            tc.Transition = bTransition;

            {
                // OnlineState weitergeben.
                AddMonitoring(tc, sfctrans.VariableName);
                if (_bCalcActiveTransOnly)
                {
                    // The "__" variable is watched only when the layouter was asked to compute
                    // active transitions.
                    AddValidatedMonitoring(tc, sfctrans.VariableName + "__");
                }
            }

            SFCTextCell tcTransLabel = _adapter.GetCell(sfctrans.Name.Id) as SFCTextCell;
            System.Diagnostics.Debug.Assert(tcTransLabel != null);
            tcTransLabel.Text = sfctrans.Name.Value.Value;
            // im Onlinemodus ReadOnly!
            tcTransLabel.ReadOnly = IsOnline() || _bReadOnly;
            tcTransLabel.Editable = !_bReadOnly;
			tcTransLabel.Location = new Point(tc.Size.Width + 2, tc.YOffset - _adapter.GridSize / 2);
            string stExpression = sfctrans.Name.Value.Value.ToUpperInvariant().Trim();
            // TRUE and FALSE are matched case-insensitively after trimming and drawn as boolean
            // literals.
            if (stExpression == "FALSE" || stExpression == "TRUE")
            {
                tcTransLabel.Attributes = _adapter.BooleanLiteral;
            }
            else if (!Common.CheckInvalidChars(stExpression))
            {
                tcTransLabel.Attributes = _adapter.ErrorTextAttrs;
            }
            else {
                tcTransLabel.Attributes = _adapter.OperandTextAttrs;
            }
            AdaptOperatorCellSize(tcTransLabel, _adapter);

            // properties behind the transition
            int nPropHeight = 0;
            int nPropLeft = 0;
            int nStartX = _curPos.X;
            // Property cells use cell-local coordinates, to the right of the transition and level
            // with its label.
            _curPos.X = tc.LayoutRectangle.Width + PropertyCellsOffset;
            _curPos.Y = tc.YOffset - _adapter.GridSize / 2;
            int nRightX = _curPos.X;
            foreach (SFCCell cell in tc.Cells)
            {
                if (cell is SFCPropertyTextCell)
                {
                    LayoutPropertyCell(sfctrans, cell as SFCPropertyTextCell);
                    nPropHeight += _rect.Height;
                    _curPos.Y += _rect.Height;
                    if (nPropLeft < _rect.Width)
                    {
                        nPropLeft = _rect.Width;
                    }
                }
            }
            if (nPropLeft > 0)
            {
                nPropLeft += _curPos.X - nRightX + PropertyCellsOffset;
            }

            // end: properties behind the transition

            int nTransRectHeight = tc.LayoutRectangle.Height;
            // The cell grows downward when the property stack reaches below it.
            if ((nPropHeight + (tc.YOffset - _adapter.GridSize / 2)) > nTransRectHeight)
            {
                nTransRectHeight = (nPropHeight + (tc.YOffset - _adapter.GridSize / 2));
            }
            _curPos.Y = removed;
            _curPos.X = nStartX;
            tc.Size = new Size(tc.Size.Width, nTransRectHeight);
            // The rectangle starts at the segment's left edge, so xOffset is part of its width.
            _rect = new Rectangle(_curPos, new Size(xOffset + tc.LayoutRectangle.Width + nPropLeft, nTransRectHeight));

            // _yLowestCurPos is set through LowestPoint and stays 0 until then. A transition
            // ending above it gets a longer pin, so transitions in the same row of parallel
            // branches line up.
            if (_rect.Bottom < _yLowestCurPos)
            {
                tc.PinExtension = _yLowestCurPos - _rect.Bottom;
            }
            _bToplevel = false;
        }
        
        /// <summary>
        /// Half of the adapter grid, not the grid itself. Every "GridSize" in this class is a half
        /// grid, so 2 * GridSize is one adapter grid; an adapter grid of 20 gives 10 here.
        /// </summary>
        private int GridSize
        {
            get { return _adapter.GridSize / 2; }
        }

        /// <summary>
        /// The minimum is three adapter grids wide by one grid high. When the text needs more
        /// width, the whole preferred size is taken, height included.
        /// </summary>
        public static void AdaptOperatorCellSize(SFCCell cell, SFCGfxAdapter adapter)
        {
            cell.Size = new Size(3 * adapter.GridSize, adapter.GridSize);
            if (cell.PreferredSize.Width > cell.Size.Width)
            {
                cell.Size = cell.PreferredSize;
            }
        }

        /// <summary>
        /// Das Jump wird ausgelegt und vom SFCElementContainer auf die entsprechenden 
        /// Positionen gesetzt.
        /// </summary>
        /// <param name="sfcjump">der Jump</param>
        public void VisitJump(ISFCJump sfcjump)
        {
            SFCJumpCell sfcjc = _adapter.GetCell(sfcjump.Id) as SFCJumpCell;
            System.Diagnostics.Debug.Assert(sfcjc != null);

            // Position des Jumps
            int removed = _curPos.Y;
            // A jump is one and a half adapter grids high.
            int jumpHeight = 3 * GridSize;
            AdaptCurrentXPos(StepSizeWidth);
            AdaptCurrentYPos(jumpHeight);
            int relposY = _curPos.Y - removed;
            // The marker sits one adapter grid below the top, plus any page shift, in the same way
            // as in VisitTransition.
            sfcjc.YOffset = 2 * GridSize + relposY;
            int xOffset = TopPinXOffset - _adapter.GridSize / 2;
            sfcjc.Location = new Point(_curPos.X + xOffset, removed);
            sfcjc.Size = new Size(_adapter.GridSize, jumpHeight + relposY);
            sfcjc.TopPinXOffset = TopPinXOffset - xOffset;

            SFCTextCell tcJumpLabel = _adapter.GetCell(sfcjump.Name.Id) as SFCTextCell;
            System.Diagnostics.Debug.Assert(tcJumpLabel != null);
            tcJumpLabel.Text = sfcjump.Name.Value.Value;
            tcJumpLabel.ReadOnly = IsOnline() || _bReadOnly;
            tcJumpLabel.Editable = !_bReadOnly;
            tcJumpLabel.Location = new Point(sfcjc.Size.Width + 2, sfcjc.YOffset - _adapter.GridSize / 2);
            tcJumpLabel.Attributes = Common.CheckInvalidChars(sfcjump.Name.Value.Value) ? _adapter.OperandTextAttrs : _adapter.ErrorTextAttrs;
            AdaptOperatorCellSize(tcJumpLabel, _adapter);
                    
            // die Variablennamen kommen an die gleiche Stelle wie die Transitionsnamen
            // jede Property bekommt ihre eigene Zeile
            int nPropHeight = 0;
            int nPropLeft = 0;
            int nStartX = _curPos.X;
            _curPos.X = sfcjc.LayoutRectangle.Width + PropertyCellsOffset;
            _curPos.Y = sfcjc.YOffset - _adapter.GridSize / 2;
            int nRightX = _curPos.X;
            foreach (SFCCell cell in sfcjc.Cells)
            {
                if (cell is SFCPropertyTextCell)
                {
                    LayoutPropertyCell(sfcjump, cell as SFCPropertyTextCell);
                    nPropHeight += _rect.Height;
                    _curPos.Y += _rect.Height;
                    if (nPropLeft < _rect.Width)
                    {
                        nPropLeft = _rect.Width;
                    }
                }
            }
            if (nPropLeft > 0)
            {
                nPropLeft += _curPos.X - nRightX + PropertyCellsOffset;
            }

            int nTransRectHeight = sfcjc.LayoutRectangle.Height;
            if ((nPropHeight + (sfcjc.YOffset - _adapter.GridSize / 2)) > nTransRectHeight)
            {
                nTransRectHeight = (nPropHeight + (sfcjc.YOffset - _adapter.GridSize / 2));
            }

            _curPos.Y = removed;
            _curPos.X = nStartX;
            sfcjc.Size = new Size(sfcjc.Size.Width, nTransRectHeight);
            _rect = new Rectangle(_curPos, new Size(xOffset + sfcjc.LayoutRectangle.Width + nPropLeft, nTransRectHeight));
            _curPos.Y = removed;
            _bToplevel = false;
        }// end: public void VisitJump(ISFCJump)

        /// <summary>
        /// Der Step wird ausgelegt und vom SFCElementContainer auf die entsprechenden 
        /// Positionen gesetzt.
        /// </summary>
        /// <param name="sfcstep">der Step</param>
        public void VisitStep(ISFCStep sfcstep)
        {
            SFCStepCell sc = _adapter.GetCell(sfcstep.Id) as SFCStepCell;
            System.Diagnostics.Debug.Assert(sc != null);

            // Position setzen
            AdaptCurrentXPos(StepSizeWidth);
            Point unmodCurPos = _curPos;
            AdaptCurrentYPos(StepSizeHeight + 2 * GridSize);
            // Vertical shift caused by a page break. It is kept in YOffset, so the step box moves
            // down while its layout rectangle still starts at the unshifted position.
            int nYOffset = _curPos.Y - unmodCurPos.Y;
            sc.YOffset = nYOffset;
            // Only the very first step at top level sits flush with the start. Every later step,
            // and any step inside a branch, gets a half grid above it for the incoming pin.
            if (!_bFirstStep || !_bToplevel)
            {
                sc.YOffset += GridSize;
            }
            // Cleared after the first step or macro, so the flush placement happens at most once
            // per layouter.
            _bFirstStep = false;

            Rectangle layoutRect = new Rectangle(unmodCurPos, new Size(0, 0));

            sc.Location = new Point(_curPos.X, unmodCurPos.Y + sc.YOffset);
            sc.MainAction = Common.GetIdentifier(sfcstep.MainAction).Length > 0;
            sc.Size = new Size(StepSizeWidth, StepSizeHeight);
            sc.InitStep = sfcstep.InitStep;
            sc.LowerPinHeight = GridSize;
            sc.ActionPinLength = 0;
            sc.ActionPinOffset = ActionSizeHeight / 2; // Action-Pin in der Höhe der horizontalen Boxenmitte
            sc.TopPinXOffset = TopPinXOffset;

            if (sfcstep.ActionCount > 0)
            {
                sc.ActionPinLength = ActionPinLen;
            }

            // Arbeiten im Monitoring-Modus.
            {
                // Step activity is watched through the "._x" member of the step variable.
                AddMonitoring(sc, sfcstep.VariableName + "._x");

                // Step-Name-Cell 
                SFCTextCell tcELabel = _adapter.GetCell(sfcstep.Name.Id) as SFCTextCell;
                System.Diagnostics.Debug.Assert(tcELabel != null);
                tcELabel.Text = sfcstep.Name.Value.Value;
                // im Onlinemodus ReadOnly!
                tcELabel.ReadOnly = IsOnline() || _bReadOnly;
                tcELabel.Editable = !_bReadOnly;
                tcELabel.Location = new Point(TEXTOFFSET, TEXTOFFSET);
                tcELabel.Size = new Size(sc.Size.Width - TEXTOFFSET * 2, _adapter.GridSize);
                tcELabel.Attributes = Common.CheckInvalidChars(sfcstep.Name.Value.Value) ? _adapter.StepTextAttrs : _adapter.ErrorTextAttrs;
                
                // set positions of internal Actions
                SFCInternalActionCell ai = _adapter.GetCell(sfcstep.EntryAction.Id) as SFCInternalActionCell;
                System.Diagnostics.Debug.Assert(ai != null);
                ai.Location = new Point(0, sc.Size.Height - InternalActionSize);
                // Entry and exit markers sit in the bottom-left and bottom-right corners. They are
                // shown only when an action name is set.
                ai.LocalVisible = Common.GetIdentifier(sfcstep.EntryAction).Length > 0; ;
                ai.LocalEnabled = ai.LocalVisible;
                ai.Size = new Size(InternalActionSize, InternalActionSize);

                ai = _adapter.GetCell(sfcstep.ExitAction.Id) as SFCInternalActionCell;
                System.Diagnostics.Debug.Assert(ai != null);
                ai.Location = new Point(sc.Size.Width - InternalActionSize, sc.Size.Height - InternalActionSize);
                ai.LocalVisible = Common.GetIdentifier(sfcstep.ExitAction).Length > 0;
                ai.LocalEnabled = ai.LocalVisible;
                ai.Size = new Size(InternalActionSize, InternalActionSize);
            }

            // Falls Actions dran hängen: OnlineStatus dort weitergeben!
            {
                // in Actionsmode verändern sich andere Properties, fange da an zu zeichnen
                _curPos.Y = unmodCurPos.Y + sc.YOffset;
                _curPos.X = sc.AbsoluteBounds.Left + sc.LayoutRectangle.Width;

                // die Variablennamen kommen an die gleiche Stelle wie die Actions
                // jede Property bekommt ihre eigene Zeile
                int nStartX = _curPos.X;
                // Property cells use step-local coordinates, to the right of the step box after
                // one PropertyCellsOffset gap.
                _curPos.X = sc.Size.Width + PropertyCellsOffset;
                int nLeftX = _curPos.X;

                // With actions, the property cells start one action row down, and that row is
                // counted in the property height.
                _curPos.Y = sfcstep.ActionCount > 0 ? ActionSizeHeight : 0;
                int nSumIPropHeight = 0;
                if (sfcstep.ActionCount > 0)
                {
                    nSumIPropHeight = ActionSizeHeight;
                }
                int nMaxIPropWidth = 0;

                foreach (SFCCell cell in sc.Cells)
                {
                    if (cell is SFCPropertyTextCell)
                    {
                        LayoutPropertyCell(sfcstep, cell as SFCPropertyTextCell);
                        nSumIPropHeight += _rect.Height;
                        _curPos.Y += _rect.Height;
                        if (nMaxIPropWidth < _rect.Width)
                        {
                            nMaxIPropWidth = _rect.Width;
                        }
                    }
                    else if (cell is SFCMonitoringTextCell)
                    {
                        // The cell was made under the step's name then: a step renamed since has its time watched under its present name.
                        ((SFCMonitoringTextCell)cell).Expression = sfcstep.VariableName + ".t";
                        LayoutMonitoringCell(cell as SFCMonitoringTextCell);
                        nSumIPropHeight += _rect.Height;
                        _curPos.Y += _rect.Height;
                        if (nMaxIPropWidth < _rect.Width)
                        {
                            nMaxIPropWidth = _rect.Width;
                        }
                    }
                }
                if (nMaxIPropWidth > 0)
                {
                    nMaxIPropWidth += _curPos.X - nLeftX;
                }

                _curPos.X = nStartX;
                if (nMaxIPropWidth > 0)
                {
                    // Actions are placed to the right of the property column, so the action pin
                    // has to cross that column.
                    _curPos.X += nMaxIPropWidth + PropertyCellsOffset;
                }
                _curPos.Y = unmodCurPos.Y + sc.YOffset;
                // Betrachung der Action-Associations: Properties auch feststellen wie bei Step
                int nSumActionHeight = 0;
                int nMaxActionWidth = 0;

                for (int i = 0; i < sfcstep.ActionCount; i++)
                {
                    sfcstep.GetActionAssociation(i).Accept(this);
                    nSumActionHeight += _rect.Height;
                    _curPos.Y += _rect.Height;
                    if (nMaxActionWidth < _rect.Width)
                    {
                        nMaxActionWidth = _rect.Width;
                    }
                }
                if (nMaxActionWidth > 0)
                {
                    // The action pin is lengthened by the property column width. _curPos.X also
                    // keeps any page-column jump made by the first action, so the pin then reaches
                    // the new column.
                    sc.ActionPinLength += _curPos.X - nStartX;
                }
                else
                {
                    // Without actions, the property column alone gives the width to the right of
                    // the step.
                    nMaxActionWidth = _curPos.X - nStartX;
                    if (nMaxIPropWidth > 0)
                    {
                        _curPos.X -= PropertyCellsOffset;
                    }
                }
                
                layoutRect.Width = sc.LayoutRectangle.Width + nMaxActionWidth;
                // Tallest of the action stack, the property stack and the step box.
                layoutRect.Height = Math.Max(Math.Max(nSumActionHeight, nSumIPropHeight), sc.Size.Height);

                // Adds the gap above the step, including the page shift, and a half grid below for
                // the outgoing pin.
                layoutRect.Height += sc.YOffset + GridSize;
                if (layoutRect.Height < sc.LayoutRectangle.Height)
                {
                    layoutRect.Height = sc.LayoutRectangle.Height;
                }
                if (layoutRect.Width < sc.LayoutRectangle.Width)
                {
                    layoutRect.Width = sc.LayoutRectangle.Width;
                }
                if (layoutRect.Height > sc.LayoutRectangle.Height)
                {
                    // Stretches the lower pin to the bottom of the laid-out area, so the next
                    // element connects below tall action or property stacks.
                    sc.LowerPinHeight = layoutRect.Height - sc.Size.Height - sc.YOffset;
                }

                _curPos = unmodCurPos;
                _rect = layoutRect;
                _bToplevel = false;
            }
        }// end: public void VisitStep(ISFCStep)

        /// <summary>
        /// Die ActionAssociation wird ausgelegt und vom SFCActionContainer auf die entsprechenden 
        /// Positionen gesetzt.
        /// </summary>
        /// <param name="sfcaa">die ActionAssociation</param>
        public void VisitActionAssociation(ISFCActionAssociation sfcaa)
        {
            SFCActionCell ac = _adapter.GetCell(sfcaa.Id) as SFCActionCell;
            System.Diagnostics.Debug.Assert(ac != null);

            // Position setzen
            AdaptCurrentXPos(ActionTotalWidth);
            Point unmodCurPos = _curPos;
            AdaptCurrentYPos(ActionSizeHeight);
            int nTextYOffset = 2;
            int nTextXOffset = 4;
            // The qualifier takes the left QualifierSizeWidth, and the name cell follows it.
            ac.XOffset = QualifierSizeWidth;
            ac.Location = new Point(_curPos.X, _curPos.Y);
            ac.Size = new Size(ActionTotalWidth, ActionSizeHeight);   
            // Action activity is watched through the ".x" member.
            AddMonitoring(ac, sfcaa.VariableName + ".x");
            SFCTextCell propEQualifier = _adapter.GetCell(sfcaa.Qualifier.Id) as SFCTextCell;
            System.Diagnostics.Debug.Assert(propEQualifier != null);
            propEQualifier.Text = sfcaa.Qualifier.Value.Value;
            propEQualifier.ReadOnly = IsOnline() || _bReadOnly;
            propEQualifier.Editable = !_bReadOnly;
            propEQualifier.Location = new Point(nTextXOffset, nTextYOffset);
            propEQualifier.Size = new Size(ac.XOffset - 2 * nTextXOffset, _adapter.GridSize);
            propEQualifier.Attributes = (Common.CheckInvalidChars(sfcaa.Qualifier.Value.Value)) ? _adapter.OperandTextAttrs : _adapter.ErrorTextAttrs;

            propEQualifier = _adapter.GetCell(sfcaa.Name.Id) as SFCTextCell;
            System.Diagnostics.Debug.Assert(propEQualifier != null);
            propEQualifier.Text = sfcaa.Name.Value.Value;
            propEQualifier.ReadOnly = IsOnline() || _bReadOnly;
            propEQualifier.Editable = !_bReadOnly;
            propEQualifier.Location = new Point(ac.XOffset + nTextXOffset, nTextYOffset);
            propEQualifier.Size = new Size(ActionSizeWidth - 2 * nTextXOffset, _adapter.GridSize);
            propEQualifier.Attributes = (Common.CheckInvalidChars(sfcaa.Name.Value.Value)) ? _adapter.OperandTextAttrs : _adapter.ErrorTextAttrs;

            // Property cells use cell-local coordinates, to the right of the action box, starting
            // at Y = 0.
            _curPos.X = ac.LayoutRectangle.Width + PropertyCellsOffset;
            _curPos.Y = 0;
            int nStartX = _curPos.X;

            int nSumPropHeight = 0;
            int nMaxPropWidth = 0;
            foreach (SFCCell cell in ac.Cells)
            {
                if (cell is SFCPropertyTextCell)
                {
                    LayoutPropertyCell(sfcaa, cell as SFCPropertyTextCell);

                    nSumPropHeight += _rect.Height;
                    _curPos.Y += _rect.Height;
                    if (nMaxPropWidth < _rect.Width)
                    {
                        nMaxPropWidth = _rect.Width;
                    }
                }
            }
            if (nMaxPropWidth > 0)
            {
                nMaxPropWidth += _curPos.X - nStartX + PropertyCellsOffset;
            }
            // Das RECT entspricht dem Layout-Rechteck der Zelle,
            // erweitert um die Breite der Properties und die Höhe der Zelle
            {
                int nMaX = ac.LayoutRectangle.Width + nMaxPropWidth;
                int nMaY = ac.LayoutRectangle.Height;
                if (nMaY < nSumPropHeight)
                {
                    nMaY = nSumPropHeight;
                    // The action box is stretched to the height of the property stack so its frame
                    // encloses the stack.
                    ac.Size = new Size(ac.Size.Width, nMaY);
                }
                _curPos = unmodCurPos;
                _rect = new Rectangle(_curPos, new Size(nMaX, nMaY));
            }
        }// end: public void VisitActionAssociation(ISFCActionAssociation)

        /// <summary>
        /// Das Macro wird ausgelegt und vom SFCElementContainer auf die entsprechenden 
        /// Positionen gesetzt.
        /// </summary>
        /// <param name="sfcmacro">das Macro</param>
        public void VisitMacro(ISFCMacro sfcmacro)
        {
            // After ExpandMacro in print mode, the macro's own segment is laid out in place of the
            // macro box, once per ExpandMacro call.
            if (_adapter.PrintMode && _bExpandMacro)
            {
                // The first step of the expanded contents is not treated as the chart's first step
                // and gets the normal top gap.
                _bFirstStep = false;
                _bExpandMacro = false; // only the one expanded one
                sfcmacro.GetSegment().Accept(this);
            }
            else {
                // das Step-Part in sfcmacro wird genau wie VisitStep() behandelt

                SFCMacroCell sc = _adapter.GetCell(sfcmacro.Id) as SFCMacroCell;
                System.Diagnostics.Debug.Assert(sc != null);

                // Position setzen
                AdaptCurrentXPos(StepSizeWidth);
                Point unmodCurPos = _curPos;
                AdaptCurrentYPos(StepSizeHeight + 2 * GridSize);
                int nYOffset = _curPos.Y - unmodCurPos.Y;
                sc.YOffset = nYOffset;
                if (!_bFirstStep || !_bToplevel)
                {
                    sc.YOffset += GridSize;
                }
                _bFirstStep = false;

                sc.Location = new Point(_curPos.X, unmodCurPos.Y + sc.YOffset);
                sc.Size = new Size(StepSizeWidth, StepSizeHeight);
                sc.LowerPinHeight = GridSize;
                sc.TopPinXOffset = TopPinXOffset;

                // Step-Name-Cell 
                SFCTextCell tcELabel = _adapter.GetCell(sfcmacro.Name.Id) as SFCTextCell;
                System.Diagnostics.Debug.Assert(tcELabel != null);
                tcELabel.Text = sfcmacro.Name.Value.Value;
                // im Onlinemodus ReadOnly!
                tcELabel.ReadOnly = IsOnline() || _bReadOnly;
                tcELabel.Editable = !_bReadOnly;
                tcELabel.Location = new Point(TEXTOFFSET, TEXTOFFSET);
                tcELabel.Attributes = (Common.CheckInvalidChars(sfcmacro.Name.Value.Value)) ? _adapter.StepTextAttrs : _adapter.ErrorTextAttrs;
                tcELabel.Size = new Size(sc.Size.Width - TEXTOFFSET * 2, _adapter.GridSize);

                // die Variablennamen kommen an die entsprechende Stelle der Actions
                // jede Property bekommt ihre eigene Zeile
                _curPos.X = sc.LayoutRectangle.Width + PropertyCellsOffset;
                _curPos.Y = 0;
                int nStartX = _curPos.X;
                int nSumPropHeight = 0;
                int nMaxPropWidth = 0;
                foreach (SFCCell cell in sc.Cells)
                {
                    if (cell is SFCPropertyTextCell)
                    {
                        LayoutPropertyCell(sfcmacro, cell as SFCPropertyTextCell);
                        nSumPropHeight += _rect.Height;
                        _curPos.Y += _rect.Height;
                        if (nMaxPropWidth < _rect.Width)
                        {
                            nMaxPropWidth = _rect.Width;
                        }
                    }
                }
                if (nMaxPropWidth > 0)
                {
                    nMaxPropWidth += _curPos.X - nStartX + PropertyCellsOffset;
                }

                {
                    int rectWidth = sc.LayoutRectangle.Width + nMaxPropWidth;
                    int rectHeight = sc.LayoutRectangle.Height;

                    // The box grows to hold the property stack below any page shift, and the lower
                    // pin is stretched to the new bottom.
                    if (rectHeight < nYOffset + nSumPropHeight)
                    {
                        rectHeight = nYOffset + nSumPropHeight;
                        // set the new height and modify lowerpinheight accordingly
                        sc.LowerPinHeight = rectHeight - sc.Size.Height - sc.YOffset;
                    }

                    if (_adapter.PrintMode)
                    {
                        if (this._macros == null)
                            this._macros = new LList<ISFCMacro>();
                        // Each macro drawn as a box in print mode is collected so the caller can
                        // print its contents later through ExpandMacro.
                        this._macros.Add(sfcmacro);
                    }

                    // search macro for onlinevarrefs (ex: i = 5)
                    sc.ClearOnlineVarRefs();
                    if (_onlineState.InstancePath != null)
                    {
                        SFCMacroOnlineVarRefCollector finder = new SFCMacroOnlineVarRefCollector(sc, _onlineState.InstancePath, _ehVarRef);
                        sfcmacro.Accept(finder);
                    }

                    _curPos = unmodCurPos;
                    _rect = new Rectangle(_curPos, new Size(rectWidth, rectHeight));
                }
            }
            _bToplevel = false;
        }// end: public void VisitMacro(ISFCMacro)

        /// <summary>
        /// Prüft, ob die Seite gerade im onlinemodus ist.
        /// </summary>
        private bool IsOnline()
        {
            // Online means an online application Guid is set.
            return _onlineState.OnlineApplication != Guid.Empty;
        }// end: private bool IsOnline()

        public void LowestPoint(int yAmount)
        {
            _yLowestCurPos = yAmount;
        }

        /// <summary>
        /// Saves and restores only the rectangle height and the Y position; X and the width are
        /// kept.
        /// </summary>
        public HeightInfo HeightInformation
        {
            get { return new HeightInfo(this._rect, this._curPos); }
            set { 
                this._rect.Height = value.Rectangle.Height;
                this._curPos.Y = value.Point.Y;
            }
        }

        public ISFCMacro[] Macros
        {
            // null when no macro was collected.
            get { return this._macros == null ? null : this._macros.ToArray(); }
        }

        /// <summary>
        /// In print mode try to expand the macros as soon as possible, ex:
        ///  - align to a new page
        ///  - expand the macro with a new page
        /// </summary>
        /// <param name="sfcmacro">The ISFCMacro</param>
        internal void ExpandMacro(ISFCMacro sfcmacro, SFCTextInfoCell textInfoCell)
        {
            // Distance from the bottom of the last laid-out rectangle to the next page break.
            // Example: page height 1000, offset 0, Y 300, rectangle height 200: 1000 - 500 % 1000
            // = 500, so Y becomes 1000, the top of the next page.
            int nMaxRemaining = this._nPageHeight - (this._rect.Height + _nPageYOffset + this._curPos.Y) % this._nPageHeight;
            this._curPos.Y += this._rect.Height + nMaxRemaining;

            this._bExpandMacro = true;
            // Macros met in the expanded contents start a fresh list, so Macros afterwards lists
            // only those.
            this._macros = null; // clean the display, because this is for print only

            System.Diagnostics.Debug.Assert(textInfoCell != null);

            textInfoCell.ReadOnly = true;
            textInfoCell.Editable = false;
            textInfoCell.Location = new Point(_curPos.X, this._curPos.Y);
            AdaptOperatorCellSize(textInfoCell, _adapter);
            // The macro contents start one adapter grid below the info cell.
            this._curPos.Y += textInfoCell.Height + _adapter.GridSize;

            VisitMacro(sfcmacro);
        }

    }// end: internal class SFCCellLayouter : ISFCElementVisitor
}
