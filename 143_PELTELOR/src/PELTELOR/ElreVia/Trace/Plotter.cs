/*
 * Wraps an FPlot plotting control in a user control that displays a trace record and turns mouse,
 * wheel and keyboard input into scrolling, zooming, channel selection and F-cursor dragging. The
 * record is not stored but fetched through the delegate given to Init on every use, so Init must
 * run before anything reads Record, and SetObjectGuid must be set before MultiChannel is used.
 * Input handlers change AxisViewSettings objects (the record's time and common Y settings, or
 * those held in an axis config's tag) and then call ScaleAxes or UpdatePlotScales to redraw. A
 * drag-state field carries a gesture from mouse down through mouse move to mouse up, and it also
 * picks the cursor shape and the zoom rectangle drawn in OnPaint. RefillFPlot rebuilds the plots
 * from the record's visible signals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Trace;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace {
    /// <summary>
    /// Event data for FCursorsChanged: the F-cursor count before and after a single add or remove,
    /// so a rise of one means an add and a fall of one means a removal.
    /// </summary>
    public class EventArgsFCursor : EventArgs {
        public EventArgsFCursor(int iNumBefore, int iNumNow) {
            m_iNumBefore = iNumBefore;
            m_iNumNow = iNumNow;
        }

        public int NumBefore {
            get {
                return m_iNumBefore;
            }
        }

        public int NumNow {
            get {
                return m_iNumNow;
            }
        }

        private int m_iNumBefore;
        private int m_iNumNow;
    }

    /// <summary>
    /// All input arrives on the hosted m_fplot; InitializeComponent and the constructor wire its
    /// events to the Trace_ handlers, which forward them to this control's OnMouse* methods so
    /// subscribers of Plotter still see them.
    /// </summary>
    public class Plotter : System.Windows.Forms.UserControl {
        /// <summary>
        /// Chooses what a left-button drag on empty plot area does: Scroll pans the view, Zoom
        /// draws a rectangle that becomes the visible area.
        /// </summary>
        public enum EMode {
            Zoom,
            Scroll
        };

        /// <summary>
        /// Factor per zoom step: a range of 100 becomes 83.3 when stretching (times 1/1.2) and 120
        /// when compressing.
        /// </summary>
        private const double STRETCH_FACTOR = 1.2;
        /// <summary>
        /// Pixels per arrow-key scroll step, and the cursor step when Ctrl is held; Ctrl scrolling
        /// uses 20 instead.
        /// </summary>
        private const int SCROLL_OFFSET = 10;

        public Plotter() {
            InitializeComponent();

            m_getRec = null;
            m_scaler = new FPlotScaler();
            // Starts idle: Scroll mode, horizontal scrolling, no drag and no captured cursor.
            m_mode = EMode.Scroll;
            m_fcCursorCaptured = null;
            m_bOverCursor = false;
            m_dragState = EDragState.None;
            m_bVScroll = false;
            m_pLastMousePos = new Point(0, 0);
            m_pCurMousePos = new Point(0, 0);
            m_pLastMouseMove = new Point(0, 0);

            // Draws the trigger lines in OnPaint; it belongs to this control and is released in
            // Dispose.
            m_penTriggerLine = new Pen(Color.Black, 2);

            m_getTriggerText = null;
            m_stMousePosition = "";

            // 'Override' the MouseWheel event.
            // (FPlot already handles the MouseWheel event, but it does it so that it can't be handled by the base class.)
            m_fplot.MouseWheel += new MouseEventHandler(Trace_MouseWheel);

            m_fplot.SetLeftBorder(105);
        }

        /// <summary>
        /// Raised after each cursor add or remove made through DoAddCursor or DoRemoveCursor.
        /// </summary>
        public event EventHandlerFCursor FCursorsChanged;

        /// <summary>
        /// Raised only when a handler is attached; the two counts are computed by the callers.
        /// </summary>
        private void RaiseFCursorsChanged(int iNumBefore, int iNumNow) {
            if (null != FCursorsChanged) {
                EventArgsFCursor args = new EventArgsFCursor(iNumBefore, iNumNow);
                FCursorsChanged(this, args);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                // The pen is set to null after disposal so a repeated call skips it.
                if (null != m_penTriggerLine) {
                    m_penTriggerLine.Dispose();
                    m_penTriggerLine = null;
                }
                if (null != components) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize the plotter
        /// </summary>
        /// <param name="getRec"></param>
        public void Init(Fun0<TraceRec> getRec, Fun1<bool,string> getTriggerText) {
            // Both delegates are required, since Record and UpdateTooltip invoke them without null
            // checks.
            if (null == getRec || null == getTriggerText) {
                throw new ArgumentNullException("Plotter");
            }
            m_getRec = getRec;
            m_getTriggerText = getTriggerText;
        }

        /// <summary>
        /// Key under which the multi-channel option is stored in the user project options.
        /// </summary>
        public void SetObjectGuid(Guid gdObj) {
            m_gdObj = gdObj;
        }

        /// <summary>
        /// Recommended minimum height for the instance of the Plotter.
        /// </summary>
        public int MinimumHeight {
            get {
                return m_fplot.MinimumHeight;
            }
        }

        /// <summary>
        /// Get the trace's record.
        /// </summary>
        private TraceRec Record {
            get {
                // Invoked on every access, so a different record returned by the delegate takes
                // effect at once; before Init the delegate is null and invoking it throws.
                return m_getRec();
            }
        }

        /// <summary>
        /// Get/set the current mode.
        /// </summary>
        public EMode InteractionMode {
            get {
                return m_mode;
            }
            set {
                // Refreshes the cursor shape so the new mode shows without moving the mouse.
                m_mode = value;
                UpdateMouseCursor();
            }
        }

        /// <summary>
        /// Toggles the manner of scrolling.
        /// </summary>
        /// <param name="bVScroll">If true, scrolling up/down is done on the Y, otherwise, on the X axis.</param>
        public void SetVScroll(bool bVScroll) {
            // Called at mouse down with the Ctrl state, and from key down and key up during a
            // scroll drag, so the direction can switch mid-gesture.
            m_bVScroll = bVScroll;
            UpdateMouseCursor();
        }

        /// <summary>
        /// Sets the appropriate mouse cursor.
        /// </summary>
        private void UpdateMouseCursor() {
            m_fplot.Cursor = DetermineMouseCursor();
        }

        /// <summary>
        /// Determine the appropriate mouse cursor.
        /// </summary>
        /// <returns>The mouse cursor</returns>
        private System.Windows.Forms.Cursor DetermineMouseCursor() {
            // Priority: hovering over an F-cursor wins, then an active drag, then the mode; in
            // Zoom mode with the mouse over a cursor the default arrow shows.
            if (m_bOverCursor) {
                return System.Windows.Forms.Cursors.Default;
            }
            if (EDragState.None != m_dragState) {
                switch (m_dragState) {
                    case EDragState.Cursor:
                        return System.Windows.Forms.Cursors.Default;
                    case EDragState.Scroll:
                        return m_bVScroll ? System.Windows.Forms.Cursors.NoMoveVert : System.Windows.Forms.Cursors.NoMoveHoriz;
                    case EDragState.ZoomRect:
                        // The zoom cursor is loaded from an embedded resource through the engine's
                        // resource manager.
                        return SystemInstances.Engine.ResourceManager.GetCursor(this.GetType(), "PELTELOR.ElreVia.Trace.Resources.TraceZoomCursor.cur");
                    default:
                        Debug.Fail("Internal error");
                        return System.Windows.Forms.Cursors.Default;
                }
            }
            switch (InteractionMode) {
                case EMode.Scroll:
                    return System.Windows.Forms.Cursors.Hand;
                case EMode.Zoom:
                    return SystemInstances.Engine.ResourceManager.GetCursor(this.GetType(), "PELTELOR.ElreVia.Trace.Resources.TraceZoomCursor.cur");
                default:
                    Debug.Fail("Internal error");
                    return System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Are any bits already recorded?
        /// </summary>
        /// <returns>Has data?</returns>
        public bool HasData() {
            // True as soon as any signal's buffer holds a sample, visible or not; an empty signal
            // list gives false, and mouse move then ignores scroll drags.
            foreach (TraceSignal s in Record.Signals) {
                TraceBuffer buffer = s.Buffer;
                if (buffer.SampleCount > 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets/gets the multi-channel setting.
        /// </summary>
        public bool MultiChannel {
            get {
                return UserProjectOptions.IsMultiChannel(m_gdObj);
            }
            set {
                // Writes only on a change, so setting the same value touches neither the options
                // nor the mode.
                if (MultiChannel != value) {
                    UserProjectOptions.SetMultiChannel(m_gdObj, value);
                    // Separate channels are shown only when there is at least one signal.
                    m_fplot.MultiChannel = value && Record.Signals.Count > 0;
                    // Switching multi-channel on moves Zoom mode to Scroll; switching it off keeps
                    // the current mode.
                    if (value && InteractionMode == EMode.Zoom) {
                        InteractionMode = EMode.Scroll;
                    }
                }
            }
        }

        /// <summary>
        /// Reset the view settings to their initial values.
        /// </summary>
        public void ResetViewSettings() {
            // Resets the record's view settings, then recomputes the time axis and rescales.
            Record.ResetViewSettings();
            UpdatePlotScales();
        }

        /// <summary>
        /// Re-allocate and configure the current instance of the FPlot.
        /// </summary>
        public void RefillFPlot() {
            try {
                SuspendLayout();

                // Taken before the plots are removed so the same index can be selected again
                // afterwards.
                int iSelPlot = m_fplot.GetSelectedPlot();

                // Paired with EndUpdate and ResumeLayout in the finally block, so updating and
                // layout resume even if filling throws.
                m_fplot.BeginUpdate();

                // Clear the FPlot
                m_fplot.RemoveAllPlots();

                TraceRec rec = Record;

                // The one scaler created in the constructor is installed again on each refill.
                m_fplot.ChangeScaler(m_scaler);

                PlotDiagramConfig diagCfg = rec.DiagramConfig;

                m_fplot.SetCommonDiagramConfig(diagCfg);
                m_fplot.SetCommonXAxisConfig(rec.TAxisConfig);
                m_fplot.SetCommonYAxisConfig(rec.YAxisCommonConfig);

                m_fplot.MultiChannel = MultiChannel && Record.Signals.Count > 0;

                // Fill the FPlot with the records
                foreach (TraceSignal s in Record.Signals) {
                    // Only visible signals get a plot, so plot indexes count visible signals, not
                    // all signals.
                    if (s.Visible) {
                        m_fplot.AddPlot(s.YAxisConfig, s.PlotConfig, diagCfg);
                    }
                }

                // Clamps the old selection: if plot 3 was selected and 2 plots now exist, Min(1,
                // 3) selects 1; with no plots Min gives -1 and Max turns it into 0.
                m_fplot.SelectPlot(Math.Max(0, Math.Min(m_fplot.NumPlots - 1, iSelPlot)));

                UpdatePlotScales();

            } finally {
                m_fplot.EndUpdate();

                ResumeLayout(true);
            }
            // Runs only when refilling did not throw.
            UpdateTooltip();
        }

        public void UpdateTooltip() {
            // Fetches the trigger text with false and calls SetToolTip only when it differs from
            // the current tip.
            string thisTip = m_getTriggerText(false);
            if (thisTip != m_tooltip.GetToolTip(m_fplot)) {
                m_tooltip.SetToolTip(m_fplot, thisTip);
            }
        }


        /// <summary>
        /// Update the scales of the axes.
        /// </summary>
        public void UpdatePlotScales() {
            // Only the time axis is recomputed here, according to its mode; ScaleAxes then applies
            // all settings to the plot.
            AxisViewSettings avs = Record.ViewSettingsTime;
            switch (avs.mode) {
            case EAxisScaleMode.Normal: {
                // Normal mode shows the whole time span of the buffered entries.
                Interval range = Record.GetTimeRange((int)Record.BufferEntries);
                // With no time span, the appearance's configured min and max are used, times 1000
                // (the factor CanCompressTime notes as converting to us); a max below min is
                // raised to min so the interval is not reversed.
                if (range.Length == 0.0) {
                    IAxisSettings axs = Record.Appearance.TimeAxis;
                    range = new Interval(axs.MinVal * 1000, Math.Max(axs.MinVal, axs.MaxVal) * 1000);
                }
                avs.dTMin = range.Min;
                avs.dTMax = range.Max;
                break;
            }
            // ScrollOn shows a window of length dTRange ending at the newest time; data from 0 to
            // 5000 with dTRange 1000 gives 4000..5000.
            case EAxisScaleMode.ScrollOn: {
                Interval range = Record.GetTimeRange();
                if (range.Length == 0.0) {
                    // Without data the window starts at 0, and a negative dTRange is treated as 0.
                    range = new Interval(0, Math.Max(0, avs.dTRange));
                } else {
                    double dMin = range.Max - avs.dTRange;
                    // Math.Max keeps Max no smaller than Min when dTRange is negative.
                    range = new Interval(dMin, Math.Max(dMin, range.Max));
                }
                avs.dTMin = range.Min;
                avs.dTMax = range.Max;
                break;
            }
            // Fixed keeps the min and max set by zoom, scrolling or rectangle zoom.
            case EAxisScaleMode.Fixed:
				break;
            }
            // The range is rebuilt from min and max in every mode, so it matches them after any
            // case above.
            avs.dTRange = avs.dTMax - avs.dTMin;
			m_fplot.ScaleAxes();
        }

        /// <summary>
        /// Return an enumeration of the FPlot's cursors.
        /// </summary>
        public IList<FCursor> FCursors {
            get {
                // The live list held by FPlot; adding and removing through AddFCursor and
                // RemoveFCursor raises FCursorsChanged.
                return m_fplot.Cursors;
            }
        }
        
        private FCursor DoAddCursor(int iX) {
            FCursor fc;

            fc = m_fplot.AddCursor(iX);
            // After an add, the count before was one less than now.
            RaiseFCursorsChanged(m_fplot.Cursors.Count - 1, m_fplot.Cursors.Count);
            return fc;
        }

        private void DoRemoveCursor(FCursor fc) {
            m_fplot.RemoveCursor(fc);
            // After a removal, the count before was one more than now.
            RaiseFCursorsChanged(m_fplot.Cursors.Count + 1, m_fplot.Cursors.Count);
        }
        
        /// <summary>
        /// Add a new F-Cursor to the FPlot at the given control (!) coordinate.
        /// </summary>
        /// <param name="iX">Control X coordinate.</param>
        public void AddFCursor(int iX) {
            FCursor fc = DoAddCursor(iX);
            // The new cursor becomes selected, so arrow keys move it.
            m_fplot.SelectCursor(fc);
        }

        /// <summary>
        /// Removes an F-Cursor from the FPlot.
        /// </summary>
        /// <param name="fc">The cursor to remove.</param>
        public void RemoveFCursor(FCursor fc) {
            DoRemoveCursor(fc);
            IList<FCursor> fcl = m_fplot.Cursors;
            // The first remaining cursor is selected, if any, so HandleLeftRight has a selected
            // cursor to move.
            if (0 != fcl.Count) {
                m_fplot.SelectCursor(fcl[0]);
            }
        }

        /// <summary>
        /// Get the string representing the current mouse position within the plotter.
        /// </summary>
        public string MousePositionString {
            get {
                return m_stMousePosition;
            }
        }

        /// <summary>
        /// Update the mouse position string.
        /// </summary>
        public void UpdateMousePositionString() {
            // Uses the last hover position, so the text can be refreshed after the axes change
            // without a mouse move.
            UpdateMousePositionString(m_pLastMouseMove);
        }

        /// <summary>
        /// Update the mouse position string.
        /// </summary>
        /// <param name="pos">Point in control coordinate system</param>
        private void UpdateMousePositionString(Point pos) {
            int iPlot = m_fplot.GetPlotAt(pos.X, pos.Y);
            // -1 means the point is over no plot, which yields an empty string.
            if (iPlot != -1) {
                PlotAxis xa = m_fplot.XAxis;
                PlotAxis ya = m_fplot.GetYAxis(iPlot);
                // Both values come from one control point: time from the shared X axis, value from
                // the Y axis of the plot under the mouse, each formatted by its axis config.
                double x = xa.GlobalToAxis(new Vector2(pos.X, pos.Y));
                double y = ya.GlobalToAxis(new Vector2(pos.X, pos.Y));
                m_stMousePosition = Strings.Time + xa.Config.tValueToStr(x, 1) + Strings.Value + ya.Config.tValueToStr(y, 1);
            } else {
                m_stMousePosition = "";
            }
        }
        
        /// <summary>
        /// Is auto-fit possible?
        /// </summary>
        public bool CanAutoFit {
            get {
                // Auto-fit is offered only after the selected plot's Y axis has left Normal mode,
                // for example through a scroll that made it Fixed.
                return EAxisScaleMode.Normal != GetSelectedYAxisSettings().mode;
            }
        }

        /// <summary>
        /// Enable autofit.
        /// </summary>
        public void AutoFit() {
            // Returning to Normal lets the axis scale itself again.
            GetSelectedYAxisSettings().mode = EAxisScaleMode.Normal;
            UpdatePlotScales();
        }

        /// <summary>
        /// Returns the view settings of the Y axis of the plot.
        /// </summary>
        /// <returns>The view settings</returns>
        private AxisViewSettings GetSelectedYAxisSettings() {
            int iPlot = m_fplot.GetSelectedPlot();
            PlotAxis ya = m_fplot.GetYAxis(iPlot);
            // Each Y axis keeps its view settings in its config's tag; the index comes from the
            // selected plot.
            return (AxisViewSettings)ya.Config.tag;
        }
        /// <summary>
        /// 'Override' the mouse down action of the plotter.
        /// </summary>
        private void Trace_MouseDown(object sender, MouseEventArgs e) {
            // Select new plot with left or right mouse button
            int iPlot = m_fplot.GetPlotAt(e.X, e.Y);
            // A click with any button on another plot selects it; bPlotChanged then stops the same
            // click from grabbing a cursor.
            bool bPlotChanged = false;
            if (-1 != iPlot && iPlot != m_fplot.GetSelectedPlot()) {
                bPlotChanged = true;
                m_fplot.SelectPlot(iPlot);
            }

            if (MouseButtons.Left == e.Button) {
                // Gesture anchor: the start corner of a zoom rectangle, or the previous point for
                // incremental scrolling.
                m_pLastMousePos = e.Location;

                if (m_bOverCursor) {
                    if (!bPlotChanged) {
                        // The first cursor containing the point is captured; StartDrag here and
                        // StopDrag in mouse up bracket the drag.
                        foreach (FCursor fc in m_fplot.Cursors) {
                            if (fc.Contains(e.X, e.Y)) {
                                fc.StartDrag();

                                m_fplot.SelectCursor(fc);

                                m_fcCursorCaptured = fc;
                                m_dragState = EDragState.Cursor;

                                break;
                            }
                        }
                    }
                } else if (EMode.Scroll == InteractionMode) {
                    m_dragState = EDragState.Scroll;
                    // Holding Ctrl at press makes the drag scroll vertically.
                    SetVScroll(ModifierKeys == Keys.Control);
                } else if (EMode.Zoom == InteractionMode) {
                    m_dragState = EDragState.ZoomRect;
                    // Starts with a zero-size rectangle so OnPaint does not draw to a stale point.
                    m_pCurMousePos = m_pLastMousePos;
                }
            }

            // Forwards to this control's MouseDown so Plotter subscribers see clicks on the inner
            // plot.
            OnMouseDown(e);
        }

        /// <summary>
        /// 'Override' the mouse move action of the plotter.
        /// </summary>
        private void Trace_MouseMove(object sender, MouseEventArgs e) {
            // Kept for the public UpdateMousePositionString overload.
            m_pLastMouseMove = e.Location;

            // Update mouse cursor if over an f-cursor
            m_bOverCursor = false;
            // The hover flag is recomputed on every move and read by DetermineMouseCursor and
            // mouse down.
            foreach (FCursor fc in m_fplot.Cursors) {
                if (fc.Contains(e.X, e.Y)) {
                    m_bOverCursor = true;
                    break;
                }
            }

            UpdateMouseCursor();

            if (EDragState.None != m_dragState) {
                if (EDragState.Cursor == m_dragState) {
                    // General cursor operations
                    m_fcCursorCaptured.MoveCursor(e.X);
                } else if (EDragState.Scroll == m_dragState && HasData()) {
                    // Pans by the axis distance between the previous and current point, then makes
                    // the current point the previous one, so each move adds only its own step.
                    if (m_bVScroll) {
                        ScrollVertical(e.Location, m_pLastMousePos);
                    } else {
                        ScrollHorizontal(e.Location, m_pLastMousePos);
                    }
                    m_pLastMousePos = e.Location;
                } else if (EDragState.ZoomRect == m_dragState) {
                    // Invalidate makes OnPaint draw the rectangle to the new corner.
                    m_pCurMousePos = e.Location;
                    m_fplot.Invalidate();
                }
            }
            UpdateMousePositionString(e.Location);
            OnMouseMove(e);
        }

        /// <summary>
        /// 'Override' the mouse up action of the plotter.
        /// </summary>
        private void Trace_MouseUp(object sender, MouseEventArgs e) {
            // Only the left button ends gestures; other buttons are just forwarded.
            if (MouseButtons.Left == e.Button) {
                if (EDragState.Cursor == m_dragState) {
                    m_fcCursorCaptured.StopDrag();
                    m_fcCursorCaptured = null;
                } else if (EDragState.ZoomRect == m_dragState) {
                    // Normalises the rectangle to its top-left corner plus size: dragging from
                    // (100,50) to (40,150) gives corner (40,50), size 60 by 100; under 5 pixels in
                    // either direction, nothing is zoomed.
                    int xMin = Math.Min(m_pLastMousePos.X, e.X);
                    int yMin = Math.Min(m_pLastMousePos.Y, e.Y);
                    int xDistance = Math.Abs(e.X - m_pLastMousePos.X);
                    int yDistance = Math.Abs(e.Y - m_pLastMousePos.Y);
                     
                    // Zoom only if distance is large enough.
                    if (5 <= yDistance && 5 <= xDistance) {
                        PlotAxis xa = m_fplot.XAxis;
                        PlotAxis ya = m_fplot.YAxisCommon;
                        // Pixels are converted through the X axis and the common Y axis; the Y
                        // minimum is read at the bottom edge because pixel Y grows downward.
                        double xMin2 = xa.GlobalToAxis(new Vector2(xMin, yMin));
                        double xMax2 = xa.GlobalToAxis(new Vector2(xMin + xDistance, yMin));
                        // y axis is from top to bottom
                        double yMin2 = ya.GlobalToAxis(new Vector2(xMin, yMin + yDistance));
                        double yMax2 = ya.GlobalToAxis(new Vector2(xMin, yMin));
                        AxisViewSettings vsTime = ((AxisViewSettings)xa.Config.tag);
                        AxisViewSettings vsAmpl = ((AxisViewSettings)ya.Config.tag);
                        // Both axes become Fixed with the rectangle's values, so UpdatePlotScales
                        // leaves them until reset or auto-fit.
                        vsTime.mode = EAxisScaleMode.Fixed;
                        vsTime.dTMin = xMin2;
                        vsTime.dTMax = xMax2;
                        vsTime.dTRange = xMax2 - xMin2;
                        vsTime.bTickMarkFixedDistance = false;
                        vsAmpl.mode = EAxisScaleMode.Fixed;
                        vsAmpl.dTMin = yMin2;
                        vsAmpl.dTMax = yMax2;
                        vsAmpl.dTRange = yMax2 - yMin2;
                        vsAmpl.bTickMarkFixedDistance = false;

                        m_fplot.ScaleAxes();
                    }
                }
                // Cleared on every left release, also after a rectangle too small to zoom.
                m_dragState = EDragState.None;
                UpdateMouseCursor();
            }
            OnMouseUp(e);
        }

        /// <summary>
        /// 'Override' the mouse wheel action of the plotter.
        /// </summary>
        private void Trace_MouseWheel(object sender, MouseEventArgs e) {
            // Delta is integer-divided by 120: one notch forward (120) gives 1.2^-1, about 0.833,
            // narrowing the range; one notch back gives 1.2; a Delta smaller than 120 in size
            // gives 1. Ctrl limits the zoom to the Y axis.
            double dFactor = Math.Pow(STRETCH_FACTOR, -e.Delta/120);
            Zoom(dFactor, ModifierKeys == Keys.Control);
            OnMouseWheel(e);
        }

        /// <summary>
        /// Scroll the vertical axis (Y) of the current plot.
        /// </summary>
        /// <param name="pCur">Current position (in screen coordinates).</param>
        /// <param name="pLast">Last position (in screen coordinates).</param>
        private void ScrollVertical(Point pCur, Point pLast) {
            // Acts on the selected plot's Y axis settings, for mouse drags and for the Up and Down
            // keys.
            int iPlotCur = m_fplot.GetSelectedPlot();
            PlotAxis axCurY = m_fplot.GetYAxis(iPlotCur);

            // dDiff is the axis distance moved; subtracting it from min and max moves the view
            // with the pointer.
            double dDiff = axCurY.GlobalToAxis(P2V(pCur)) - axCurY.GlobalToAxis(P2V(pLast));
            AxisViewSettings vs = (AxisViewSettings)axCurY.Config.tag;

            // For positive dDiff, dTMin minus dDiff must not fall below double.MinValue; otherwise
            // dTMax minus dDiff must not exceed double.MaxValue; if it would, the scroll is
            // skipped.
            if ((0 < dDiff && double.MinValue + dDiff <= vs.dTMin) // Assert: No overflow
                || (0 >= dDiff && double.MaxValue + dDiff >= vs.dTMax)) {
                // Scrolling fixes the axis so automatic scaling does not undo it.
                vs.mode = EAxisScaleMode.Fixed;
                vs.dTMin -= dDiff;
                vs.dTMax -= dDiff;
                m_fplot.ScaleAxes();
            }
        }

        /// <summary>
        /// Scroll the horizontal axis (X) of the current plot.
        /// </summary>
        /// <param name="pCur">Current position (in screen coordinates).</param>
        /// <param name="pLast">Last position (in screen coordinates).</param>
        private void ScrollHorizontal(Point pCur, Point pLast) {

            // Horizontal scrolling moves the record's shared time settings, not a per-plot axis.
            double dDiff = m_fplot.XAxis.GlobalToAxis(P2V(pCur)) - m_fplot.XAxis.GlobalToAxis(P2V(pLast));

            AxisViewSettings vs = Record.ViewSettingsTime; // Assert: No overflow
            // Same guard as ScrollVertical, but tested against the Int64 limits.
            if ((0 < dDiff && Int64.MinValue + dDiff <= vs.dTMin) || (0 >= dDiff && Int64.MaxValue + dDiff >= vs.dTMax)) {
                // Fixed mode stops ScrollOn from following the newest data.
                vs.mode = EAxisScaleMode.Fixed;

                vs.dTMin -= dDiff;
                vs.dTMax -= dDiff;
                m_fplot.ScaleAxes();
            }
        }

        private static Vector2 P2V(Point p) {
            // GlobalToAxis takes float vectors, so integer pixels are widened here.
            return new Vector2((float)p.X, (float)p.Y);
        }

        public void StretchTime() {
            // A factor below 1 narrows the time range, so less time spans the width.
            Zoom(1 / STRETCH_FACTOR, false);
        }

        public void CompressTime() {
            Zoom(STRETCH_FACTOR, false);
        }

        public bool CanStretchTime() {
            // Stretching stops once the visible time range is below 10.
            return 10 <= Record.ViewSettingsTime.dTRange;
        }

        public bool CanCompressTime() {
            // Compressing is allowed while the visible range is at most the larger of ten times
            // the recorded span and the configured range times 1000; span 2000 and configured
            // range 5 give max(20000, 5000) = 20000.
            Interval tr = Record.GetTimeRange();
            IAxisSettings config = Record.Appearance.TimeAxis;
            double dRange = EAxisScaleMode.Fixed == config.Mode ? config.MaxVal - config.MinVal : config.Range;
            dRange *= 1000.0; // convert to us
            return Record.ViewSettingsTime.dTRange <= Math.Max(10 * tr.Length, dRange);
        }

        private static bool CanZoomY(double dFactor, AxisViewSettings vs) {
            // When shrinking, factor times range over dTMin must stay at least 1e-14 in size: min
            // 1e6 with range 1e-9 and factor 1 gives 1e-15 and is refused; with dTMin 0 and a
            // nonzero range the quotient is infinite and passes.
            if (dFactor < 1) {
                // zeroline
                return Math.Abs(dFactor * (vs.dTRange / vs.dTMin)) >= 1e-14; // assert: no overflow
            }
            double dNewRange = vs.dTRange;
            double dMean = vs.dTMin / 2 + vs.dTMax / 2; // .Min and .Max can be MinMaxValues which can't be added
            // When growing, the widened bounds around the mean must stay inside the double range,
            // and range times factor must not exceed double.MaxValue.
            double dHalfRange = dNewRange / 2;
            // zoom bounds are: <= double.MaxValue and >= double.MinValue and range <= double.MaxValue / dFactor
            return (dMean + dHalfRange * dFactor <= double.MaxValue
                && dMean - dHalfRange * dFactor >= double.MinValue
                && vs.dTRange <= double.MaxValue / dFactor);
        }

        private void Zoom(double dFactor, bool bOnlyYAxis) {
            // A factor of zero or below would collapse or reverse the range.
            if (dFactor <= 0) {
                throw new ArgumentException("Invalid zoom factor");
            }
            AxisViewSettings vs = null;
            bool bDo = true;
            if (bOnlyYAxis) {
                // Y-only zoom uses the selected plot's Y settings in multi-channel mode, otherwise
                // the record's common Y settings.
                if (MultiChannel) {
                    int iPlotCur = m_fplot.GetSelectedPlot();
                    PlotAxis axCurY = m_fplot.GetYAxis(iPlotCur);
                    vs = (AxisViewSettings)axCurY.Config.tag;
                } else if (!MultiChannel) {
                    vs = Record.ViewSettingsYCommon;
                }
                bDo = CanZoomY(dFactor, vs);
            } else if (!bOnlyYAxis) {
                vs = Record.ViewSettingsTime;
                // For time, a factor below 1 needs CanStretchTime and one above 1 needs
                // CanCompressTime; exactly 1 passes both.
                bDo = (dFactor >= 1 || CanStretchTime())
                    && (dFactor <= 1 || CanCompressTime());
            }
            if (bDo) {
                System.Diagnostics.Debug.Assert(null != vs);

                double dRange = vs.dTMax - vs.dTMin;
                // The product is capped at double.MaxValue.
                double dNewRange = Math.Min(double.MaxValue, dRange * dFactor);
                // Fixed axes, and Normal Y axes, become Fixed and scale around the centre: 0..100
                // with factor 1/1.2 gives range 83.33 and mean 50, so 8.33..91.67.
                if (EAxisScaleMode.Fixed == vs.mode || (EAxisScaleMode.Normal == vs.mode && bOnlyYAxis)) {
                    vs.mode = EAxisScaleMode.Fixed;
                    double dMean = vs.dTMin / 2 + vs.dTMax / 2; // .Min and .Max can be MinMaxValues which can't be added
                    vs.dTMin = Math.Max(double.MinValue, dMean - dNewRange / 2);
                    vs.dTMax = Math.Min(double.MaxValue, dMean + dNewRange / 2);
                    vs.dTRange = dNewRange;
                    vs.bTickMarkFixedDistance = false;
                } else if (EAxisScaleMode.ScrollOn == vs.mode || (EAxisScaleMode.Normal == vs.mode && !bOnlyYAxis)) { // some code duplication remained for better readability
                    vs.mode = EAxisScaleMode.ScrollOn;
                    vs.dTMin = Math.Max(double.MinValue, vs.dTMax - dNewRange);
                    vs.dTRange = dNewRange;
                    vs.bTickMarkFixedDistance = false;
                }
                // Recomputes the time axis from its mode and rescales all axes.
                UpdatePlotScales();
            }
        }

        /// <summary>
        /// 'Override' the key down action of the plotter.
        /// </summary>
        private void Trace_KeyDown(object sender, KeyEventArgs e) {
            // Pressing Ctrl during a scroll drag switches to vertical scrolling; & here joins two
            // bools.
            if (e.Control & EDragState.Scroll == m_dragState) {
                SetVScroll(true);
            }
            // make "+" and "-" possible (both from normal and numeric keypad)
            Keys key = e.KeyCode;
            // Main-keyboard plus and minus are mapped to the keypad codes so one case handles
            // both.
            if (Keys.Oemplus == key) {
                key = Keys.Add;
            } else if (Keys.OemMinus == key) {
                key = Keys.Subtract;
            }
            switch (key) {
                case Keys.Tab: // jump to other channel
                    // Tab cycles through plots with wrap-around: with 3 plots, Tab from 2 goes to
                    // 0 and Shift+Tab from 0 goes to 2.
                    int iSelPlot = m_fplot.GetSelectedPlot();
                    int iNextPlot = iSelPlot + (e.Shift ? -1 : 1); // backward with shift
                    if (0 > iNextPlot) {
                        iNextPlot = (int)m_fplot.NumPlots - 1;
                    } else if (iNextPlot >= (int)m_fplot.NumPlots) {
                        iNextPlot = 0;
                    }
                    m_fplot.SelectPlot(iNextPlot);
                    break;
                case Keys.Back: // (Un-)zoom
                    ResetViewSettings();
                    break;
                // Up and Down act as a vertical mouse move of 10 pixels (20 with Ctrl) between
                // point 0 and the offset, with opposite signs for the two keys.
                case Keys.Up:
                    int iUpDistance = e.Control ? 20 : SCROLL_OFFSET;
                    ScrollVertical(new Point(0,0), new Point (0, -iUpDistance));
                    break;
                case Keys.Down:
                    int iDownDistance = e.Control ? 20 : SCROLL_OFFSET;
                    ScrollVertical(new Point(0,0), new Point (0, iDownDistance));
                    break;
                case Keys.Left:
                case Keys.Right:
                    HandleLeftRight(e);
                    break;
                case Keys.Add:
                case Keys.Subtract:
                    // Plus narrows the range by 1/1.2, minus widens it by 1.2.
                    double dFactor = key == Keys.Add ? 1 / STRETCH_FACTOR : STRETCH_FACTOR;
                    // On Cntrl, zoom only one axis
                    Zoom(dFactor, Keys.Control == ModifierKeys);
                    break;
                // Separator and all other keys are ignored.
                case Keys.Separator:
                    break;
                default:
                    break;
            }
        }

        private void HandleLeftRight(KeyEventArgs e) {
            // -1 for Left, +1 for Right; it signs both scroll and cursor steps.
            int iMultipicator = Keys.Left == e.KeyCode ? -1 : 1;
            IList<FCursor> l = m_fplot.Cursors;
            // With Alt or no cursors, arrows scroll the time axis by 10 pixels (20 with Ctrl), as
            // if the mouse moved from iDiff to 0.
            if (e.Alt || 0 == l.Count) { // scroll if alt pressed or there is no cursor
                int iDiff = iMultipicator * (e.Control ? 20 : SCROLL_OFFSET);
                ScrollHorizontal(new Point(0, 0), new Point(iDiff, 0));
            } else {
                // Otherwise the selected cursor moves; if none is selected nothing happens.
                FCursor fcLast = Fun.Find<FCursor>(delegate(FCursor fc_) { return fc_.Selected; }, l);
                if (null == fcLast) {
                    return;
                }
                // With Shift and exactly two cursors, the other cursor moves instead, and the
                // selection stays as it is.
                if (e.Shift && 2 == l.Count) { // Change between the two cursors
                    fcLast = l[0] == fcLast ? l[1] : l[0];
                }
                // Cursors step 1 pixel, or 10 with Ctrl: Ctrl+Left moves a cursor at x=200 to 190.
                int iDiff = iMultipicator * (e.Control ? SCROLL_OFFSET : 1);
                fcLast.MoveCursor(fcLast.GetXCoord() + iDiff);
            }
        }

        /// <summary>
        /// 'Override' the key up action of the plotter.
        /// </summary>
        private void Trace_KeyUp(object sender, KeyEventArgs e) {
            // A key up with KeyValue 17 during a scroll drag returns to horizontal scrolling.
            if (17 == e.KeyValue && EDragState.Scroll == m_dragState) {
                SetVScroll(false);
            }
        }

        /// <summary>
        /// Do additional painting.
        /// </summary>
        private void OnPaint(object sender, PaintEventArgs e) {
            // During a zoom drag, draws a dashed gray rectangle between anchor and current point,
            // normalised as in Trace_MouseUp.
            if (EDragState.ZoomRect == m_dragState) {
                float p1x = Math.Min(m_pLastMousePos.X, m_pCurMousePos.X);
                float p1y = Math.Min(m_pLastMousePos.Y, m_pCurMousePos.Y);
                float xDist = Math.Abs(m_pCurMousePos.X - m_pLastMousePos.X);
                float yDist = Math.Abs(m_pCurMousePos.Y - m_pLastMousePos.Y);

                // The temporary pen is disposed by the using block.
                using (Pen p = new Pen(Color.Gray,1)) { 
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash; 
                    e.Graphics.DrawRectangle(p, p1x, p1y, xDist, yDist); 
                } 
            } 

            TraceRec rec = Record;
            // Each stored trigger time is drawn as a vertical line; a null history draws none.
            if (null != rec.Status.alTriggerTimeStampHistory) {
                foreach (ulong dtime in rec.Status.alTriggerTimeStampHistory) {
                    // Timestamps are used as they are when the record is in microseconds,
                    // otherwise multiplied by 1000, so 5 becomes 5000.
                    double d = rec.MicroSeconds ? (double)dtime : dtime * 1000;
                    m_fplot.DrawVLine(e.Graphics, m_penTriggerLine, d);
                }
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Plotter));
            this.m_fplot = new PELTELOR.ElreVia.FPlot.FPlotControl();
            this.m_tooltip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            resources.ApplyResources(this.m_fplot, "m_fplot");
            this.m_fplot.MultiChannel = false;
            this.m_fplot.Name = "m_fplot";
            this.m_fplot.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            this.m_fplot.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Trace_KeyDown);
            this.m_fplot.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Trace_KeyUp);
            this.m_fplot.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Trace_MouseDown);
            this.m_fplot.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Trace_MouseMove);
            this.m_fplot.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Trace_MouseUp);
            // 
            // m_tooltip
            // 
            this.m_tooltip.AutoPopDelay = 5000;
            this.m_tooltip.InitialDelay = 500;
            this.m_tooltip.ReshowDelay = 500;
            this.m_tooltip.ShowAlways = true;
            this.m_tooltip.UseAnimation = false;
            this.m_tooltip.UseFading = false;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_fplot);
            this.Name = "Plotter";
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Gesture running between left mouse down and up; None when idle.
        /// </summary>
        private enum EDragState {
                None,
                Cursor,
                ZoomRect,
                Scroll,
            };

        private System.ComponentModel.IContainer components;
        private PELTELOR.ElreVia.FPlot.FPlotControl m_fplot;
        private System.Windows.Forms.ToolTip m_tooltip;

        private Guid m_gdObj;

        /// <summary>
        /// Source of the displayed record, set by Init.
        /// </summary>
        private Fun0<TraceRec> m_getRec;
        /// <summary>
        /// Scaler handed to the FPlot on each RefillFPlot.
        /// </summary>
        private FPlotScaler m_scaler;
        private EMode m_mode;
        /// <summary>
        /// Non-null only during a Cursor drag.
        /// </summary>
        private FCursor m_fcCursorCaptured;
        /// <summary>
        /// True while the mouse is over an F-cursor, as found on the last move.
        /// </summary>
        private bool m_bOverCursor;
        private EDragState m_dragState;
        private bool m_bVScroll;
        /// <summary>
        /// Anchor of the current gesture, moved forward on each scroll step.
        /// </summary>
        private Point m_pLastMousePos;
        /// <summary>
        /// Moving corner of the zoom rectangle.
        /// </summary>
        private Point m_pCurMousePos;
        /// <summary>
        /// Last hover position, used to refresh the position text.
        /// </summary>
        private Point m_pLastMouseMove;
        private Pen m_penTriggerLine;
        /// <summary>
        /// Returns the tooltip text; UpdateTooltip passes false.
        /// </summary>
        private Fun1<bool, string> m_getTriggerText;
        /// <summary>
        /// Text exposed by MousePositionString, empty outside any plot.
        /// </summary>
        private string m_stMousePosition;
    }
}
