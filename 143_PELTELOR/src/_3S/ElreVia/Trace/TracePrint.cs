using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Creates one or more lines for the trace printout. Several lines can be put in one "PrintStack". If one 
    /// or more strings don't fit on a page the next page will start with the next PrintString.
    /// </summary>
    internal class TracePrintLine
    {
        /// <summary>
        /// Attribute with the key for the Print Line
        /// </summary>
	    string _stKey = string.Empty;

        /// <summary>
        /// Attribute with the value for the Print Line
        /// </summary>
	    string _stValue = string.Empty;

        /// <summary>
        /// Attribute with the text to identify the indent
        /// </summary>
	    string _stIndentText = string.Empty;

        /// <summary>
        /// Constructor for the <see cref="TracePrintLine"/>
        /// </summary>
        /// <param name="stKey">Is a <see cref="string"/> with the key for the PrintLine</param>
        /// <param name="stValue">Is a <see cref="string"/> with the value for the PrintLine</param>
        /// <param name="stIndentText">Is a <see cref="string"/> with the Text to identify the indent.</param>
	    public TracePrintLine(string stKey, string stValue, string stIndentText)
	    {
		    _stKey = stKey;
		    _stValue = stValue;
		    _stIndentText = stIndentText;
	    }

        /// <summary>
        /// Constructor for the <see cref="TracePrintLine"/>
        /// </summary>
        /// <remarks>
        /// With this constructor the PrintLine will be the key without a value 
        /// underline.
        /// </remarks>
        /// <param name="stKey">Is a <see cref="string"/> with the key for the PrintLine</param>
	    public TracePrintLine(string stKey)
	    {
		    _stKey = stKey;
	    }

	    /// <summary>
	    /// Print the content of the stack
	    /// </summary>
	    /// <param name="g">the graphics of the prnting page</param>
	    /// <param name="pageRect">the size of the page</param>
	    /// <param name="font">the font to be used</param>
	    /// <param name="brush">the brush (color) to be used</param>
	    /// <returns>the printed height of the content or -1 if the content didn't fit to the page rest</returns>
	    public int Print(System.Drawing.Graphics g, System.Drawing.Rectangle pageRect, System.Drawing.Font font, System.Drawing.Brush brush)
	    {
		    int nTopDistance = pageRect.Top;
		    int nIndentWidth = 0;
            System.Drawing.Rectangle rectIndentPage;

            // calculate the RectIndentPage if a indenttext is defined
		    if (_stIndentText != string.Empty)
            {
			    // The indent text is only measured, never drawn. Its width shifts the line to the
			    // right.
			    System.Drawing.Size sizIndentLine = g.MeasureString(_stIndentText, font, pageRect.Width).ToSize();
			    nIndentWidth = sizIndentLine.Width;
		    }			
				
            // Size of rectangle for printing
		    int nWidthPage = pageRect.Width - nIndentWidth;
		    int nRequiredHeight = 0;
		    int nFirstColumnWidth = 0;
		    if (_stKey != string.Empty)
		    {
                // the size for the key text
                System.Drawing.Size sizKey = g.MeasureString(_stKey, font, nWidthPage).ToSize();
                // the size for the value text
                System.Drawing.Size sizValue = g.MeasureString(_stValue, font, nWidthPage - sizKey.Width).ToSize();
                // the minimum of the required height for PrintLIne.
			    nRequiredHeight = Math.Max(sizKey.Height, sizValue.Height);
			    nFirstColumnWidth = sizKey.Width;
		    }
		    else
		    {
			    // Without a key the value gets the whole width left after the indent.
			    nRequiredHeight = (g.MeasureString(_stValue, font, nWidthPage)).ToSize().Height;
		    }

            // Test whether the string(s) fit on page
		    if (nTopDistance + nRequiredHeight > pageRect.Bottom)
		    {
			    // Nothing has been drawn at this point, so the whole line moves to the next page.
			    return -1;
		    }
		    rectIndentPage = new System.Drawing.Rectangle(pageRect.X + nIndentWidth, nTopDistance, pageRect.Width - nIndentWidth, nRequiredHeight);

            // Draw string
		    if (_stKey != string.Empty)
		    {
			    g.DrawString(_stKey, font, brush, rectIndentPage);
			    // The value is drawn right after the key column.
			    rectIndentPage.X += nFirstColumnWidth;
			    rectIndentPage.Width -= nFirstColumnWidth;
		    }
		    if (_stValue != string.Empty)
            {
			    g.DrawString( _stValue, font, brush, rectIndentPage);
		    }

		    return nRequiredHeight;
	    }


    }

    /// <summary>
    /// The class to Print the Trace
    /// </summary>
    internal class TracePrintPainter : IPrintPainterEx, IDisposable
    {
        #region Constants
        /// <summary>
        /// Constant for the left border between the Textbox and the Trace-Diagram
        /// </summary>
		const int BORDER_LEFT = 140;
        /// <summary>
        /// Constant for the bottom border between the Print Textbox and the Trace-Diagram 
        /// </summary>
		const int BORDER_BOTTOM = 75;
        /// <summary>
        /// Constant for the Spacer
        /// </summary>
		const int SPACER = 50;
		#endregion

		#region Attribute
        /// <summary>
        /// Attribute with the trace
        /// </summary>
	    ITraceEditor			_trace;
	

        /// <summary>
        /// Attribute with the curent line
        /// </summary>
	    int						_nCurrentLine;
        /// <summary>
        /// Attribute with the Font
        /// </summary>
	    System.Drawing.Font		_font;
        /// <summary>
        /// Attribute with the Brush
        /// </summary>
        System.Drawing.Brush _brush;

        /// <summary>
        /// Attribute width the text height
        /// </summary>
        int _nTextHeight;
        /// <summary>
        /// Attribute with the rectangle of the page
        /// </summary>
	    System.Drawing.Rectangle _rectPage;
        /// <summary>
        /// Attribute which graphics will be printed
        /// </summary>
	    System.Drawing.Graphics _g;


        /// <summary>
        /// Attribute if the first pag is printed
        /// </summary>
	    bool				_bFirstPage;
        /// <summary>
        /// Attribute with the List of <see cref="TracePrintLine"/> 
        /// </summary>
	    List<TracePrintLine>   _alTracePrintLines;

        /// <summary>
        /// Attribute for the FPlot display driver that is used for painting
        /// </summary>
        IDisplayDriver _driver;
        #endregion

        /// <summary>
        /// Constructor of the <see cref="TracePrintPainter"/>
        /// </summary>
        /// <param name="trace">Is a <see cref="ITraceEditor"/> with the Traceeditor that has to be printed</param>
	    public TracePrintPainter(ITraceEditor trace)
	    {
		    System.Diagnostics.Debug.Assert(trace != null);
		    _trace = trace;

		    // The font belongs to the view control, so Dispose leaves it alone.
		    _font = ((IView)_trace).Control.Font;
		    _brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);

		    // -1 means the documentation lines have not been built yet. PrintDocumentation builds
		    // them on its first call and keeps the index across pages.
		    _nCurrentLine = -1; // erst dann sind Zeilen vorhanden
		    // PrintRecord measures the real height before it uses this value.
		    _nTextHeight = 20;		// calculated with font, but here "hard" coded

		    _g = null;
		    _bFirstPage = true;
		    _alTracePrintLines = new List<TracePrintLine>();

		    _driver = new DisplayDriverWinForms();
	    }

        /// <summary>
        /// Dispose the attribute <see cref="_brush"/> and set it to null.
        /// </summary>
        public void Dispose()
        {
            // The null check and reset make repeated Dispose calls harmless.
            if (_brush != null)
            {
                _brush.Dispose();
                _brush = null;
            }
        }

        /// <summary>
        /// Implements <see cref="IPrintPainter.PrintPage"/>
        /// </summary>
        /// <param name="ctx">Is the <see cref="IPrintContext"/> in which the Trace has to be printed</param>
        /// <param name="nConsumedHeight">Is the Consumed height</param>
        /// <returns>Is <c>true</c> if the Trace has to be printed on some pages</returns>
        public bool PrintPage(IPrintContext ctx, out int nConsumedHeight)
	    {
		    // ctx must also implement IPrintContext2, or the cast throws InvalidCastException.
		    IPrintContext2 prv = (IPrintContext2) ctx;
		    nConsumedHeight = 0;
		    // The helpers draw through _g, so it must be set before any of them is called.
		    _g = ctx.Graphics;

		    if (prv.TypeOfPrint == PrintType.prtFile)
		    {
			    return PrintFile(ctx, out nConsumedHeight);
		    }
		    else if (prv.TypeOfPrint == PrintType.prtDocumentation)
		    {
			    return PrintDocumentation(ctx, out nConsumedHeight);
		    }

		    // Other print types print nothing and request no further page.
		    return false;
	    }

        /// <summary>
        /// Helpfunction for the <see cref="PrintPage"/>
        /// </summary>
        /// <param name="ctx">Is the <see cref="IPrintContext"/> in which the Trace has to be printed</param>
        /// <param name="nConsumedHeight">Is the Consumed height</param>
        private bool PrintFile(IPrintContext ctx, out int nConsumedHeight)
	    {
		    nConsumedHeight = 0;			// for IPrintPainterEx used
		    if (PrintRecord(ctx, out nConsumedHeight))
		    {
			    // Later pages skip the graph and start the description at the top.
			    _bFirstPage = false;	// don't print instance path of object
			    return true;
		    }
		    return false;
	    }

	    /// <summary>
        /// Helpfunction for the <see cref="PrintPage"/>
	    /// </summary>
        /// <param name="ctx">Is the <see cref="IPrintContext"/> in which the Trace has to be printed</param>
        /// <param name="nConsumedHeight">Is the Consumed height</param>
        /// <returns>Is <c>true</c> if <i>nConsumedHeight</i> is smaller the printed height</returns>
	    private bool PrintDocumentation(IPrintContext ctx, out int nConsumedHeight)
	    {
		    nConsumedHeight = 0;			// for IPrintPainterEx used
		    // The lines are built once. Later pages resume at _nCurrentLine.
		    if (_nCurrentLine == -1)
		    {
			    _alTracePrintLines = CreateDocumentationLines();
			    _nCurrentLine = 0;
		    }

		    int nRequiredHeight;
		    TracePrintLine TracePrintLine;

		    System.Drawing.Rectangle pageRect = ctx.ThisPageRect;
		    int nTopDistance = pageRect.Top;

		    while (_nCurrentLine < _alTracePrintLines.Count)
		    {
			    TracePrintLine = _alTracePrintLines[_nCurrentLine];
			    System.Drawing.Rectangle	rectT = new System.Drawing.Rectangle(ctx.ThisPageRect.X, nTopDistance, ctx.ThisPageRect.Width, ctx.ThisPageRect.Height - nConsumedHeight);
			    nRequiredHeight = TracePrintLine.Print(_g, rectT, _font, _brush);
			    if (nRequiredHeight < 0 && nTopDistance == ctx.FullPageRect.Top)
			    {
				    // A line taller than a whole page never fits, so at the top of a new page it is
				    // drawn cut off at the page end.
				    rectT.Height = int.MaxValue / 2;
				    nRequiredHeight = Math.Min(TracePrintLine.Print(_g, rectT, _font, _brush), pageRect.Height);
			    }
			    if (nRequiredHeight < 0)
			    {
				    // The line that didn't fit stays current and is printed first on the next
				    // page. true asks for another page.
				    return true;
			    }
			    _nCurrentLine++;
			    nTopDistance += nRequiredHeight;
			    nConsumedHeight += nRequiredHeight;
		    }

		    // All lines are printed, so no further page is needed.
		    return false;
	    }

        /// <summary>
        /// Create a list with <see cref="TracePrintLine"/> that has to bee printed.
        /// </summary>
        /// <returns>Is a <see cref="List{TracePrintLine}"/> with the <see cref="TracePrintLine"/> .</returns>
	    private List<TracePrintLine> CreateDocumentationLines()
	    {
		    List<TracePrintLine> alTracePrintLines = new List<TracePrintLine>();
		    string stEmptyIndent = " ";
		    // This text is only measured, so it fixes the indent width and is never printed.
		    const string stIndent = "XXX";
    		
		    alTracePrintLines.Add(new TracePrintLine(Strings.TraceSettings + ": "));
		    alTracePrintLines.Add(new TracePrintLine(Strings.RefreshRate + ": ", _trace.TraceSettings.nRefreshDuration.ToString() + " ms", stIndent));
		    alTracePrintLines.Add(new TracePrintLine(Strings.TraceEntrySize + ": ", _trace.TraceSettings.uiBufferPerVariable.ToString(), stIndent));
		    // A single space as key gives an empty line one font line high.
		    alTracePrintLines.Add(new TracePrintLine(stEmptyIndent));

		    ITraceRecord3 tr = _trace.Record.Record;

		    alTracePrintLines.Add(new TracePrintLine(Strings.Record + " '" + _trace.MetaObject.Name + "':"));
		    alTracePrintLines.Add(new TracePrintLine(Strings.TriggerVariable + ": ", PH.DisplayName(tr.stTriggerVariable),stIndent));
            string egde = string.Empty;
            // An edge value not listed here leaves the text empty.
            switch (tr.teTriggerEdge)
            {
                case TriggerEdge.TRIG_EDGE_NONE:
                    egde = Strings.TextNone;
                    break;
                case TriggerEdge.TRIG_EDGE_POS:
                    egde = Strings.TextPositive;
                    break;
                case TriggerEdge.TRIG_EDGE_NEG:
                    egde = Strings.TextNegative;
                    break;
                case TriggerEdge.TRIG_EDGE_POS_NEG:
                    egde = Strings.TextBoth;
                    break;
            }
		    alTracePrintLines.Add(new TracePrintLine(Strings.TriggerEdge + ": ", egde, stIndent));
            alTracePrintLines.Add(new TracePrintLine(Strings.PostTrigger + ": ", tr.uiPostTriggerSamples.ToString(), stIndent));
		    alTracePrintLines.Add(new TracePrintLine(Strings.TriggerLevel + ": ", tr.stTriggerLevel, stIndent));
		    alTracePrintLines.Add(new TracePrintLine(Strings.Task + ": ", tr.stTaskName, stIndent));
		    alTracePrintLines.Add(new TracePrintLine(Strings.RecordInEvery + ": ", tr.uiEveryNCycles.ToString() + Strings.thCycle, stIndent));
		    alTracePrintLines.Add(new TracePrintLine(Strings.RecordCondition + ": ", tr.stCondition, stIndent));
            alTracePrintLines.Add(new TracePrintLine(Strings.BufferSize + ": ", tr.uiBufferEntries.ToString(), stIndent));
            alTracePrintLines.Add(new TracePrintLine(Strings.Comment + ": ", tr.stComment, stIndent));
            alTracePrintLines.Add(new TracePrintLine(Strings.GenerateVisuCode + ": ", tr.bGenerateVisuCode.ToString(), stIndent));
    		
		    string stVariables = string.Empty;
		    // Each variable name ends with a line break. The names wrap inside one value, so the
		    // whole list must fit into what is left of one page.
		    foreach(ITraceVariable trVar in tr.VariableList)
		    {
			    string stTemp = PH.DisplayName(trVar.stVariableName);
			    if (stVariables == string.Empty)
				    stVariables = stTemp + "\n";
			    else
				    stVariables += stTemp + "\n";
		    }
		    alTracePrintLines.Add(new TracePrintLine(Strings.Variables + ": ", stVariables, stIndent));
            alTracePrintLines.Add(new TracePrintLine(" "));
            alTracePrintLines.Add(new TracePrintLine(" "));
            		
		    return alTracePrintLines;
	    }

	    /// <summary>
        /// Print the Record
        /// </summary>
        /// <param name="ctx">Is the <see cref="IPrintContext"/> in which the Trace has to be printed</param>
        /// <param name="nConsumedHeight">Is the Consumed height</param>
	    /// <returns>Is <c>true</c> if the Record fits on the prin page</returns>
	    private bool PrintRecord(IPrintContext ctx, out int nConsumedHeight)
	    {
            TraceRec tr =  _trace.Record;
            ITraceRecord3 record = tr.Record;
            // After this translation every drawing call works in page-local coordinates. That is
            // why _rectPage is placed at 0,0 and PageBreakNeeded can compare against its height.
            _g.TranslateTransform(ctx.ThisPageRect.Left, ctx.ThisPageRect.Top);
            _rectPage = new System.Drawing.Rectangle(0, 0, ctx.ThisPageRect.Width, ctx.ThisPageRect.Height);
            // This reads _rectPage after it is set for the current page.
            nConsumedHeight = _rectPage.Height;
		
            // text height required
            _nTextHeight = _g.MeasureString("GgXxYy|", _font, _rectPage.Width).ToSize().Height;

            //Size of the graph
            int nGraphHeight = _rectPage.Height / 2 + 150;

            // First paint the signals, then text areas
            if (_bFirstPage)
            {
                // PageBreakNeeded draws the whole description as a trial and then clears the page
                // to white, so it must run before PrintSignals; otherwise the clear would wipe out
                // the plotted signals.
                bool bBreak = PageBreakNeeded(record, nGraphHeight);
                if (bBreak)
                    nGraphHeight = _rectPage.Height;
                PrintSignals(tr, nGraphHeight);
                if (bBreak)
                    return true;
            }

            // On the first page the description starts one text line below the graph. On later
            // pages there is no graph, so it starts at 0.
            int nDescTop = _bFirstPage ? nGraphHeight + _nTextHeight : 0;
            PrintDescription(record, nDescTop);

            return false;
        }

        /// <summary>
        /// Print the Signals
        /// </summary>
        /// <param name="tr">Is a <see cref="TraceRec"/> with the Space for the Signals</param>
        /// <param name="nGraphHeight">Is the Hight of the Signals</param>
        private void PrintSignals(TraceRec tr, int nGraphHeight)
        {
            using (PlotAxis aT = CreateTimeAxis(tr, nGraphHeight))
                using (PlotSheet ps = _trace.MultiChannel ? CreateMultiChannel(tr, aT, nGraphHeight) : CreateSingleChannel(tr, aT, nGraphHeight))
                        PrintPlotSheet(_trace.Record, aT, ps);
        }

        /// <summary>
        /// Create the Time Axis
        /// </summary>
        /// <param name="tr">Is a <see cref="TraceRec"/> where the property <see cref="TraceRec.TAxisConfig"/> is.</param>
        /// <param name="nGraphHeight">Is the Hight of the Signals</param>
        /// <returns> A new instance of <see cref="PlotAxis"/> for the time</returns>
        private PlotAxis CreateTimeAxis(TraceRec tr, int nGraphHeight)
        {
            // The time axis starts BORDER_LEFT from the left edge and BORDER_BOTTOM above the
            // bottom of the graph area. It runs to the right page edge; on a page 800 wide that is
            // 660.
            Vector2 axisPosT = new Vector2(BORDER_LEFT, nGraphHeight - BORDER_BOTTOM);
            double dAxisSize = _rectPage.Width - BORDER_LEFT;
            return new PlotAxis(tr.TAxisConfig, axisPosT, dAxisSize, _driver);
        }

        /// <summary>
        /// Create the Multichannel Variables.
        /// </summary>
        /// <param name="tr">Is a <see cref="TraceRec"/> where the property <see cref="TraceRec.VisibleVariablesCount"/> is.</param>
        /// <param name="aT">Is the Axis for the Time</param>
        /// <param name="nGraphHeight">Is the Hight of the Signals</param>
        /// <returns>A new Instance of <see cref="PlotSheet"/> for the TimeAxis</returns>
        private PlotSheet CreateMultiChannel(TraceRec tr, PlotAxis aT, int nGraphHeight)
        {
            // Both scaler callbacks cast each axis config tag to AxisViewSettings, so every axis
            // added to this sheet must carry such a tag.
            FixedScaler scaler = new FixedScaler(GetAxisInterval, GetAxisInterval, GetFixedSpacing, GetFixedSpacing);
            PlotSheet ps = new PlotSheet(new Vector2(_rectPage.Width, _rectPage.Height), scaler, _driver, true);
            ps.AddAxis(aT);
            int nNumberVisable = tr.VisibleVariablesCount; // counts all visable variables 

            // With no visible signal only the time axis is added, and the division below never
            // sees a zero count.
            if (nNumberVisable == 0)
                return ps;

            // Each visible signal gets an equal band above the time axis, with SPACER between
            // bands. For example, with the axis at y 575 and 3 visible signals, (575 - 2 * 50) / 3
            // = 158, so the bands are 0-158, 208-366 and 416-574. The count has to match the
            // number of Signals with Visible set, or the bands won't fit the space.
            int nDistance = (int)(aT.Pos.y - (nNumberVisable - 1) * SPACER) / nNumberVisable;
            int nHeight = 0;
            foreach (TraceSignal sig in tr.Signals)
            {
                if (sig.Visible)
                {
                    // The Y axis origin sits at the bottom of its band and the axis is nDistance
                    // long, so it reaches up to the top of the band.
                    Vector2 axisPosY = new Vector2(BORDER_LEFT, nHeight + nDistance);
                    PlotAxis aY = new PlotAxis(sig.YAxisConfig, axisPosY, nDistance, _driver);
                    ps.AddAxis(aY);
                    PlotDiagram pd = new PlotDiagram(tr.DiagramConfig, aT, aY, _driver, true);
                    ps.AddDiagram(pd);
                    pd.AddPlot(sig.PlotConfig);
                    // The next band starts below this one, after the spacer.
                    nHeight += nDistance + SPACER;
                }
            }

            return ps;
        }

        /// <summary>
        /// Create the SingleChannel variables
        /// </summary>
        /// <param name="tr">Is a <see cref="TraceRec"/> where the <see cref="TraceRec.DiagramConfig"/> and <see cref="TraceRec.YAxisCommonConfig"/> is</param>
        /// <param name="aT">Is the Axis for the Time</param>
        /// <param name="nGraphHeight">Is the Hight of the Signals</param>
        private PlotSheet CreateSingleChannel(TraceRec tr, PlotAxis aT, int nGraphHeight)
        {
            // Create Composite Config
            Vector2 axisPosY = aT.Pos;
            // The common Y axis starts at the time axis origin and runs up to the top of the page,
            // so its length equals the y of that origin.
            double dAxisSize = aT.Pos.y;
            FixedScaler scaler = new FixedScaler(GetAxisInterval, GetAxisInterval, GetFixedSpacing, GetFixedSpacing);

            PlotSheet ps = new PlotSheet(new Vector2(_rectPage.Width, _rectPage.Height), scaler, _driver, true);
            PlotAxis aY = new PlotAxis(tr.YAxisCommonConfig, axisPosY, dAxisSize, _driver);
            ps.AddAxis(aT);
            ps.AddAxis(aY);
            PlotDiagram pd = new PlotDiagram(tr.DiagramConfig, aT, aY, _driver, true);
            ps.AddDiagram(pd);

            foreach (TraceSignal sig in tr.Signals)
                if (sig.Visible)
                    pd.AddPlot(sig.PlotConfig);

            return ps;
        }


        /// <summary>
        /// Empty function for nop
        /// </summary>
        private static void Nop()
        {
            // nop
        }

        /// <summary>
        /// Print the <see cref="PlotSheet"/>
        /// </summary>
        /// <param name="tr">Is a <see cref="TraceRec"/> where <see cref="TraceRec.Status"/> and <see cref="TraceRecStatus.alTriggerTimeStampHistory"/> is.</param>
        /// <param name="aT">Is the Axis for the Time</param>
        /// <param name="ps">Is the <see cref="PlotSheet"/> which will be printed.</param>
        private void PrintPlotSheet(TraceRec tr, PlotAxis aT, PlotSheet ps)
        {
            // The axes must be scaled before drawing so that the fixed intervals and spacing from
            // the callbacks take effect.
            ps.ScaleAxes();

            // Anti-aliasing enabled for gdi+ drawing
            System.Drawing.Drawing2D.SmoothingMode smOld = _g.SmoothingMode;
            _g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            using (IDrawContext canvas = new DrawContextWinForms(_g))
            {
                ps.Draw(canvas);

                // draw cursors
                using (IPen cursorPen = _driver.CreatePen(new PenConfig(System.Drawing.Color.Black, EDashing.DASH_SOLID )))
                {
                    foreach (FCursor fc in _trace.FCursors)
                    {
                        // Each editor cursor is rebuilt at its print position. Its x value is
                        // mapped through the print time axis and rounded to a whole pixel.
                        int nx = (int)Math.Round(aT.AxisToGlobal(fc.GetXValue()).x);
                        // The printed cursor is only drawn, so its callback does nothing.
                        FCursor cursor = new FCursor(nx, aT, Nop);
                        cursor.SetSelected(fc.Selected);
                        cursor.Draw(canvas, cursorPen);
                    }
                }

                // Triggertimestamps as lines
                List<ulong> alTimestamps = tr.Status.alTriggerTimeStampHistory;
                // A null history means no trigger lines are drawn.
                if (alTimestamps != null)
                {
                    using (System.Drawing.Pen penTriggerline = new System.Drawing.Pen(System.Drawing.Color.Black, 2.0f))
                    {
                        foreach (ulong ul in alTimestamps)
                        {
                            FPlotControl.DrawVLine(_g, 0, aT, penTriggerline, ul);
                        }
                    }
                }
            }

            _g.SmoothingMode = smOld;
        }

        /// <summary>
        /// Get's the axis <see cref="Interval"/> for the interval value from <see cref="AxisViewSettings"/> as param's for the constructor of <see cref="PlotAxis"/>.
        /// </summary>
        /// <param name="aT">Is a <see cref="PlotAxis"/> where the config tag (<see cref="PlotAxisConfig"/>) is the <see cref="AxisViewSettings"/></param>
        /// <returns> A new instance of <see cref="Interval"/></returns>
        private static Interval GetAxisInterval(PlotAxis aT)
        {
            // The cast throws if the tag is missing or of another type.
            AxisViewSettings avSettings = (AxisViewSettings)aT.Config.tag;
            return new Interval(avSettings.dTMin, avSettings.dTMax);
        }

        /// <summary>
        /// Get the <see cref="AxisViewSettings.bTickMarkFixedDistance"/> from the <see cref="AxisViewSettings"/> as param's for the constructor of <see cref="PlotAxis"/>
        /// </summary>
        /// <param name="a">Is a <see cref="PlotAxis"/> where the config tag (<see cref="PlotAxisConfig"/>) is the <see cref="AxisViewSettings"/>.</param>
        /// <returns>Is the a <see cref="bool"/> with the <see cref="AxisViewSettings.bTickMarkFixedDistance"/></returns>
        private static bool GetFixedSpacing(PlotAxis a)
        {
            AxisViewSettings avSettings = (AxisViewSettings)a.Config.tag;
            return avSettings.bTickMarkFixedDistance;
        }

        /// <summary>
        /// Print the Description of the <see cref="ITraceRecord3"/>.
        /// </summary>
        /// <param name="tr">Is a <see cref="ITraceRecord3"/> where the description has to bee printed.</param>
        /// <param name="nDescTop">Is the top where the description has to be printed.</param>
        private int PrintDescription(ITraceRecord3 tr, int nDescTop)
        {
            // Each part returns the y at which the next part starts, so the order here is the
            // order on paper.
            int y = nDescTop;
            y = PrintLegend(tr, y);
            y = PrintTrigger(y);
            y = PrintRecordDescription(tr, y);
            y = PrintRecordComment(tr, y, _rectPage.Height);
            return y;
        }

        /// <summary>
        /// Test wether the page break is needed
        /// </summary>
        /// <param name="tr">Is a <see cref="ITraceRecord3"/> where the description is</param>
        /// <param name="nGraphHeight">Is the hight of the signals to be printed</param>
        /// <returns>Is <c>true</c>if the page break is needed.</returns>
        private bool PageBreakNeeded(ITraceRecord3 tr, int nGraphHeight)
        {
            int y = nGraphHeight + _nTextHeight;
            int nEnd = PrintDescription(tr, y);
            _g.Clear(System.Drawing.Color.White);
            return nEnd > (_rectPage.Top + _rectPage.Height);
        }

        /// <summary>
        /// Print the trigger.
        /// </summary>
        /// <param name="iY">Is an <see cref="int"/> with the hight at which the trigger has to be printed.</param>
        /// <returns>Is an <see cref="int"/> with the hight below the trigger text plus <i>_nTextHeight</i> (<see cref="_nTextHeight"/>).</returns>
        private int PrintTrigger(int iY)
        {
            string stT = _trace.GetTriggerText(true);
            // An empty trigger text takes no space.
            if (stT == "")
                return iY;

            int nTextHeightTr = _g.MeasureString(stT, _font, _rectPage.Width).ToSize().Height;
            _g.DrawString(stT, _font, _brush, 0, iY);
            // One blank line follows the trigger text.
            return iY + nTextHeightTr + _nTextHeight;
        }

        /// <summary>
        /// Print the legend.
        /// </summary>
        /// <param name="tr">Is a <see cref="ITraceRecord"/> where the legend has to be printed.</param>
        /// <param name="iY">Is an <see cref="int"/> with the hight at which the trigger has to be printed.</param>
        /// <returns>Is an <see cref="int"/> with at the end of the <see cref="ITraceRecord"/>.</returns>
        private int PrintLegend(ITraceRecord tr, int iY)
        {
            // The legend sample is BORDER_BOTTOM wide (75).
            int LEGEND_WIDTH = BORDER_BOTTOM;
            int nSpace = 3;
            int nPageWidth = _rectPage.Width;

            System.Drawing.PointF pos = new System.Drawing.PointF(BORDER_LEFT, iY);
            foreach (ITraceVariable tvar in tr.VariableList)
            {
                switch(tvar.nGraphType)
                {
                    case (int) TraceGraphStyle.XMARKS:
                    {
                        // The cross half-size is 15% of the text height. At height 20 this gives
                        // 3, so 75 / (3 + 10) = 5 crosses.
                        int nD = (int)(_nTextHeight * 0.15);
                        int nDistance = 10;
                        int nNr = LEGEND_WIDTH / (nD + nDistance);
                        using (System.Drawing.Pen penMarks = new System.Drawing.Pen(System.Drawing.Color.FromArgb(tvar.nGraphColor), 3))
                        {
                            System.Drawing.PointF markPos = new System.Drawing.PointF(pos.X + nD, pos.Y + _nTextHeight / 2);
                            for (int i = 0; i < nNr; i++)
                            {
                                _g.DrawLine(penMarks, markPos.X - nD, markPos.Y - nD, markPos.X + nD, markPos.Y + nD);
                                _g.DrawLine(penMarks, markPos.X + nD, markPos.Y - nD, markPos.X - nD, markPos.Y + nD);
                                markPos.X += nD + nDistance;
                            }
                        }

                        break;
                    }
                    case (int) TraceGraphStyle.STEP:
                    {
                        // The step is drawn 10 inside the top and bottom of the text line.
                        int nDebug = 10;
                        using (System.Drawing.Pen penMarksSTEP = new System.Drawing.Pen(System.Drawing.Color.FromArgb(tvar.nGraphColor), 5))
                        {
                            _g.DrawLine(penMarksSTEP, pos.X, pos.Y + _nTextHeight - nDebug, pos.X + LEGEND_WIDTH / 2, pos.Y + _nTextHeight - nDebug);
                            _g.DrawLine(penMarksSTEP, pos.X + LEGEND_WIDTH / 2, pos.Y + _nTextHeight - nDebug, pos.X + LEGEND_WIDTH / 2, pos.Y + nDebug);
                            _g.DrawLine(penMarksSTEP, pos.X + LEGEND_WIDTH / 2, pos.Y + nDebug, pos.X + LEGEND_WIDTH, pos.Y + nDebug);
                        }
                        break;
                    }
                    case (int) TraceGraphStyle.POINTS:
                    {
                        // Here nRad only sets the spacing. Each dot is a fixed 5 by 5 ellipse.
                        int nRad = (int)(_nTextHeight * 0.15);
                        int nDistance = 10;
                        int nNr = LEGEND_WIDTH / (nRad + nDistance);
                        using (System.Drawing.Brush brushPoints = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(tvar.nGraphColor)))
                        {
                            System.Drawing.PointF pointPos = new System.Drawing.PointF(pos.X + nRad, pos.Y + _nTextHeight / 2);
                            for (int i = 0; i < nNr; i++)
                            {
                                _g.FillEllipse(brushPoints, pointPos.X - 1, pointPos.Y - 1, 5, 5);
                                pointPos.X += nRad + nDistance;
                            }
                        }
                        break;
                    }
                    case (int) TraceGraphStyle.CONTINUE:
                    // Graph types not listed here show a solid line.
                    default:
                    {
                        using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(tvar.nGraphColor), 5))
                        {
                            _g.DrawLine(pen, pos.X, pos.Y + _nTextHeight / 2, pos.X + LEGEND_WIDTH, pos.Y + _nTextHeight / 2);
                        }
                        break;
                    }
                }
                string stFCursorValue = _trace.GetFCursorValue(tvar);
                string stStringToPrint = PH.DisplayName(tvar.stVariableName);
                // The colon is added only when a cursor value follows.
                if (stFCursorValue != string.Empty)
                    stStringToPrint += ": ";
                _g.DrawString(stStringToPrint, _font, _brush, pos.X + LEGEND_WIDTH + nSpace, pos.Y);

                // The measured name width places the cursor value right after the name.
                int nStringWidth = _g.MeasureString(stStringToPrint, _font, nPageWidth).ToSize().Width;
                if (stFCursorValue != string.Empty)
                    _g.DrawString(stFCursorValue, _font, _brush, pos.X + nStringWidth + LEGEND_WIDTH + nSpace, pos.Y);
                
                pos.Y += _nTextHeight;
            }

            // Two blank lines follow the legend.
            return (int)pos.Y + _nTextHeight * 2;
        }

        /// <summary>
        /// Print infos about the record.
        /// </summary>
        /// <param name="tr">Is a <see cref="ITraceRecord3"/> where the information has to be printed.</param>
        /// <param name="iY">Is an <see cref="int"/> with the hight at which the trigger has to be printed.</param>
        /// <returns>Is an <see cref="int"/> with the bottom of the information area.</returns>
        private int PrintRecordDescription(ITraceRecord3 tr, int iY)
        {
            int y = iY;

            _g.DrawString(Strings.Configuration + ": ", _font, _brush, 0, y);
            y += _nTextHeight;
            _g.DrawString("\t" + Strings.TriggerVariable + ": " + tr.stTriggerVariable, _font, _brush, 0, y);
            y += _nTextHeight;

            string stText = string.Empty;
            switch (tr.teTriggerEdge)
            {
                case TriggerEdge.TRIG_EDGE_NONE:
                    stText = Strings.TextNone;
                    break;
                case TriggerEdge.TRIG_EDGE_POS:
                    stText = Strings.TextPositive;
                    break;
                case TriggerEdge.TRIG_EDGE_NEG:
                    stText = Strings.TextNegative;
                    break;
                case TriggerEdge.TRIG_EDGE_POS_NEG:
                    stText = Strings.TextBoth;
                    break;
            }

            _g.DrawString("\t" + Strings.TriggerEdge + ": " + stText, _font, _brush, 0, y);
            y += _nTextHeight;
            _g.DrawString("\t" + Strings.PostTrigger + ": " + tr.uiPostTriggerSamples, _font, _brush, 0, y);
            y += _nTextHeight;
            _g.DrawString("\t" + Strings.TriggerLevel + ": " + tr.stTriggerLevel, _font, _brush, 0, y);
            y += _nTextHeight;
            _g.DrawString("\t" + Strings.Task + ": " + tr.stTaskName, _font, _brush, 0, y);
            y += _nTextHeight;
            _g.DrawString("\t" + Strings.RecordInEvery + ": " + tr.uiEveryNCycles + Strings.thCycle, _font, _brush, 0, y);
            y += _nTextHeight;
            _g.DrawString("\t" + Strings.RecordCondition + ": " + tr.stCondition, _font, _brush, 0, y);
            y += _nTextHeight;
            _g.DrawString("\t" + Strings.BufferSize + ": " + tr.uiBufferEntries, _font, _brush, 0, y);
            y += _nTextHeight;
            _g.DrawString("\t" + Strings.GenerateVisuCode + ": " + tr.bGenerateVisuCode, _font, _brush, 0, y);
            y += _nTextHeight;
    
            return y;
        }

        /// <summary>
        /// Print the comment in the <see cref="ITraceRecord"/>
        /// </summary>
        /// <param name="tr">Is a <see cref="ITraceRecord"/> where the comment is.</param>
        /// <param name="iY">Is an <see cref="int"/> where the comment has to be printed.</param>
        /// <param name="nPageHeight">Is an <see cref="int"/> with the hight of the page</param>
        /// <returns>Is an <see cref="int"/> with the hight after the comment.</returns>
        private int PrintRecordComment(ITraceRecord tr, int iY, int nPageHeight)
        {
            int nPageWidth = _rectPage.Width;
            // print comment
            string stPrintString = "\t" + Strings.Comment + ": ";
            int nStringWidth = _g.MeasureString(stPrintString, _font, nPageWidth).ToSize().Width;
            // The comment wraps to the right of its label and is clipped at the page bottom.
            System.Drawing.RectangleF stringrect = new System.Drawing.RectangleF(nStringWidth, iY, nPageWidth - nStringWidth, nPageHeight - iY);

            _g.DrawString(stPrintString, _font, _brush, 0, iY);
            _g.DrawString(tr.stComment, _font, _brush, stringrect);

            return iY + 2* _nTextHeight;
        }

	}
}
