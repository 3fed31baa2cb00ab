/*
 * Draws the editor's current CAM object as four stacked plots of slave position, velocity,
 * acceleration and jerk over the master axis, and turns mouse actions on them into selection,
 * point insertion and point dragging. UpdateObject rescales the axes from the object's dimension
 * and extreme values, then Graphs_Update rebuilds every curve, point and selection marker. Each
 * plot's mouse handlers hit-test with an ObjectWith method, store the hit in the editor's
 * Selection and, during a drag, rewrite the selected point through an UpdateGraphWithActual method
 * that calls UpdateObject again. Heights and visibility live in OptionsHelper and are reapplied by
 * Graphs_Resize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PELTELOR.ElreVia.CAMObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ToolBox;
using PELTELOR.ElreVia._PlotLib;

using PELTELOR.ElreVia;

namespace PELTELOR.ElreVia.CAMEditor
{
	/// <summary>
	/// The position picture box sits directly on the control, while the velocity, acceleration and
	/// jerk boxes sit in the nested panels _panel1, _panel2 and _panel3, each separated from the
	/// box above by a splitter; the constructor puts one PlotLib control inside each box.
	/// </summary>
	public class CAMGraphWindow : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Splitter _splitter1;
		private System.Windows.Forms.PictureBox _pbVelocity;
		private System.Windows.Forms.PictureBox _pbAcceleration;
		private System.Windows.Forms.Panel _panel1;
		private System.Windows.Forms.Panel _panel2;
		private System.Windows.Forms.Splitter _splitter3;
		private System.Windows.Forms.Splitter _splitter2;
		private System.Windows.Forms.PictureBox _pbDisablePosition;
		private System.Windows.Forms.PictureBox _pbDisableVelocity;
		private System.Windows.Forms.PictureBox _pbDisableJerk;
		private System.Windows.Forms.PictureBox _pbDisableAcceleration;
		private System.Windows.Forms.PictureBox _pbPosition;
		private System.Windows.Forms.Label _lPosition;
		private System.Windows.Forms.Label _lVelocity;
		private System.Windows.Forms.Label _lJerk;
		private System.Windows.Forms.Label _lAcceleration;
		private System.Windows.Forms.Panel _panel3;
		private System.Windows.Forms.PictureBox _pbJerk;

		public const int SPACEFORLABEL  = 10;

		/// <summary>
		/// Number of master positions sampled for each curve in Graphs_Update; the field is static,
		/// so changing it affects every graph window at once.
		/// </summary>
		internal static int _iNumberOfGridPoints = 200;


		// the PlotLib instances for the main positions, velocity, acceleration and jerk
		private bool _bUpdateSizes;
		/// <summary>
		/// Each PlotLib gets a single axis system in CreateStandardCAMPlotLibInstance and is
		/// reached here as GetAxis(0); the mouse handlers instead reach it through GetGraph(0), the
		/// curve that Graphs_Update adds first.
		/// </summary>
		private PELTELOR.ElreVia._PlotLib.PlotLib _plPosition;
		private PELTELOR.ElreVia._PlotLib.PlotLib _plVelocity;
		private PELTELOR.ElreVia._PlotLib.PlotLib _plAcceleration;
		private PELTELOR.ElreVia._PlotLib.PlotLib _plJerk;

		// reference to the CAMEditor
		private CAMEditor _editor = null;

		private System.ComponentModel.IContainer components;

		// Mouse state-handling variables
		private System.DateTime _dtTimeClick; 
		/// <summary>
		/// Drag state shared by all four plots: 0 is idle, 1 means the left button went down on a
		/// point that may be dragged on that plot, and 2 means the first drag step has already
		/// saved an undo copy. _dtTimeClick above holds the time of that press for the 300 ms check
		/// on release.
		/// </summary>
		private int _iMouseDragState = 0;
		/// <summary>
		/// Set while a drag step rewrites the CAM object, so a MouseMove raised during that update
		/// does not start a second rewrite.
		/// </summary>
		private bool _bUpdatingGraph = false;
		private System.Windows.Forms.PictureBox _pbEnableVelocity;
		private System.Windows.Forms.PictureBox _pbEnableAcceleration;
		private System.Windows.Forms.PictureBox _pbEnableJerk;
		private System.Windows.Forms.PictureBox _pbEnablePosition;
		/// <summary>
		/// Red warnings shown in place of a curve whose rounded axis range is infinite or NaN;
		/// UpdateObject turns them on and Graphs_Resize turns them off while their graph is hidden.
		/// </summary>
		private System.Windows.Forms.Label _lVelocityInfinite;
		private System.Windows.Forms.Label _lAccelerationInfinite;
		private System.Windows.Forms.Label _lJerkInfinite;

		// 
		// User defined cursor.
		//
		private System.Windows.Forms.Cursor _cursorFinger;


		/// <summary>
		/// Needs the owning editor, which supplies the CAM object, the selection, the toolbox state
		/// and undo storage.
		/// </summary>
		public CAMGraphWindow( CAMEditor editor )
		{
			_editor = editor;

			// load cursor from resources
			_cursorFinger = SystemInstances.Engine.ResourceManager.GetCursor( this.GetType(), "PELTELOR.ElreVia.CAMEditor.Resources.Hand.cur" );
			
			// The designer controls must exist before anything below, because heights are copied
			// into the picture boxes and the plots are added to them.
			InitializeComponent();

			_plPosition = new PELTELOR.ElreVia._PlotLib.PlotLib();
			_plVelocity = new PELTELOR.ElreVia._PlotLib.PlotLib();
			_plAcceleration = new PELTELOR.ElreVia._PlotLib.PlotLib();
			_plJerk = new PELTELOR.ElreVia._PlotLib.PlotLib();

			// Each plot first gets its single axis system with provisional 0..360 frontiers; the
			// real scales arrive with the first UpdateObject.
			CreateStandardCAMPlotLibInstance( _plPosition );
			CreateStandardCAMPlotLibInstance( _plVelocity );
			CreateStandardCAMPlotLibInstance( _plAcceleration );
			CreateStandardCAMPlotLibInstance( _plJerk );

			// Initialize heights
			_pbPosition.Height = OptionsHelper.PositionHeight;
			_pbVelocity.Height = OptionsHelper.VelocityHeight;
			_pbAcceleration.Height = OptionsHelper.AccelerationHeight;
			_pbJerk.Height = OptionsHelper.JerkHeight;

			// Initialize visiblity			
			_plPosition.Visible = OptionsHelper.ShowPosition;
			_plVelocity.Visible = OptionsHelper.ShowVelocity;
			_plAcceleration.Visible = OptionsHelper.ShowAcceleration;
			_plJerk.Visible = OptionsHelper.ShowJerk;

			// Initialize event hanling
			_pbPosition.Resize += new EventHandler( Graphs_Resize );
			// One handler serves all four boxes and re-lays out every graph at once. The heights
			// and visibility above are set before these handlers are attached, so those
			// assignments do not run Graphs_Resize.
			_pbVelocity.Resize += new EventHandler( Graphs_Resize );
			_pbAcceleration.Resize += new EventHandler( Graphs_Resize );
			_pbJerk.Resize += new EventHandler( Graphs_Resize );

			// Each plot converts pixels with its own axis system, but all handlers share
			// _editor.Selection, _iMouseDragState, _bUpdatingGraph and _dtTimeClick.
			_plPosition.MouseDown += new MouseEventHandler( eh_plPosition_MouseDown );
			_plVelocity.MouseDown += new MouseEventHandler( eh_plVelocity_MouseDown );
			_plAcceleration.MouseDown += new MouseEventHandler( eh_plAcceleration_MouseDown );
			_plJerk.MouseDown += new MouseEventHandler( eh_plJerk_MouseDown );

			_plPosition.MouseClick += new MouseEventHandler( eh_plPosition_MouseClick );
			_plVelocity.MouseClick += new MouseEventHandler( eh_plVelocity_MouseClick );
			_plAcceleration.MouseClick += new MouseEventHandler( eh_plAcceleration_MouseClick );
			_plJerk.MouseClick += new MouseEventHandler( eh_plJerk_MouseClick );

			_plPosition.MouseUp += new MouseEventHandler( eh_plPosition_MouseUp );
			_plVelocity.MouseUp += new MouseEventHandler( eh_plVelocity_MouseUp );
			_plAcceleration.MouseUp += new MouseEventHandler( eh_plAcceleration_MouseUp );
			_plJerk .MouseUp += new MouseEventHandler( eh_plJerk_MouseUp );

			// The plot becomes a child of its picture box, so the mouse coordinates its handlers
			// receive are relative to the plot, and Graphs_Resize sizes the plot from the box's
			// width and height.
			_pbPosition.Controls.Add( _plPosition );
			_pbVelocity.Controls.Add( _plVelocity );
			_pbAcceleration.Controls.Add( _plAcceleration );
			_pbJerk.Controls.Add( _plJerk );

			_plPosition.MouseMove += new MouseEventHandler( eh_plPosition_MouseMove );
			_plVelocity.MouseMove += new MouseEventHandler( eh_plVelocity_MouseMove );
			_plAcceleration.MouseMove += new MouseEventHandler( eh_plAcceleration_MouseMove );
			_plJerk.MouseMove += new MouseEventHandler( eh_plJerk_MouseMove );
		}

		// if no height is stored (first display) the heights are calculated
		internal void SetFinalHeight( int iHeight )
		{
			// Runs only when no position height is stored yet. Example: a 600 px control gives
			// 200, 150, 120 and 120 px. Each height is stored in OptionsHelper as it is set.
			// Mono keeps a control at least 1 px high, so a box that got no height yet reports 1.
			if( OptionsHelper.PositionHeight <= 1 )
			{
				_pbPosition.Height = OptionsHelper.PositionHeight = this.Size.Height/3;
				_pbVelocity.Height = OptionsHelper.VelocityHeight = this.Size.Height/4;
				_pbAcceleration.Height = OptionsHelper.AccelerationHeight = this.Size.Height/5;
				_pbJerk.Height = OptionsHelper.JerkHeight = this.Size.Height/5;
				Invalidate();
			}
		}

		// sets min and max value for grid division
		// modified for arbitrary functions/wrong input
		// so that the function does not change variables
		internal static void Round( double a, double b, out double dMin, out double dMax )
		{
			// Widens [a, b] outward to whole multiples of the power of ten just below the span.
			// Example: a = -3, b = 47 gives span 50, exponent 1 and base 10, so dMin = floor(-0.3)
			// * 10 = -10 and dMax = ceil(4.7) * 10 = 50. An infinite or NaN bound makes the span
			// non-finite and both results NaN, which UpdateObject tests for.
			double dHelp = b-a;	
			// Equal bounds would send Log10 a zero span, so the range collapses to the single
			// value a instead.
			if ( dHelp == 0 )
			{
				// no curve visible, nothing to calculate	
				dMin = dMax = a;
			}
			else
			{
				// important for different start/kp values!!!
				double dExp = System.Math.Floor( System.Math.Log10(dHelp) );
				double dBase = System.Math.Pow( 10, dExp );
 
				dMin = System.Math.Floor( a/dBase ) * dBase;
				dMax = System.Math.Ceiling( b/dBase ) * dBase;
			}
		}

		// sets the associated object to the graph after graphwindow is initialized
		public void UpdateObject()
		{
			// Nothing is redrawn without a CAM object or when it lacks ICAMObject2. Otherwise
			// every plot gets a master scale from the object's dimension and a slave scale rounded
			// by Round, and Graphs_Update refills the curves inside one BeginUpdate/EndUpdate
			// bracket per plot.
			ICAMObject co = _editor.GetCAMObject(false);
			if( co == null) 
			{
				return; 
			}
			if ( !( co is ICAMObject2 ))
			{
				// not compatible interface
				return;
			}
			ICAMObject2 co2 = (ICAMObject2) co;

			// All four plots stay in update mode until both the scales and the graph data are
			// replaced.
			_plPosition.BeginUpdate();
			_plVelocity.BeginUpdate();
			_plAcceleration.BeginUpdate();
			_plJerk.BeginUpdate();

			// Set X Values
			SetMasterScale(_plPosition, co2.Dimension);


			// Set Y Values
			double dMin, dMax;					

			// Min with 0 and Max with 0 keep zero on every slave axis: a slave range 20..80 is
			// rounded as 0..80, so no axis starts above zero or ends below it.
			Round( System.Math.Min(0,co2.Dimension.dSlaveStart), System.Math.Max(0,co2.Dimension.dSlaveEnd), out dMin, out dMax );
			SetSlaveScale(_plPosition, "slave position [u]", dMin, dMax); 


			// Velocity

			//X-axis
			SetMasterScale(_plVelocity, co2.Dimension);

			//Y-axis
			Round( System.Math.Min(0,co2.MinVelocity), System.Math.Max(0,co2.MaxVelocity), out dMin, out dMax );
			// The warning is shown only while the velocity graph itself is shown, that is while
			// its enable label is hidden, and the rounded range came out infinite or NaN, which
			// Round gives for any infinite or NaN velocity limit.
			_lVelocityInfinite.Visible = !_lVelocity.Visible && ( double.IsInfinity(dMin) || double.IsNaN(dMin) || double.IsInfinity(dMax) || double.IsNaN(dMax) );
			SetSlaveScale(_plVelocity, "slave velocity [u/u]", dMin, dMax); 

			
			// Acceleration

			//X-axis
			SetMasterScale(_plAcceleration, co2.Dimension);

			//Y-axis
			Round( System.Math.Min(0,co2.MinAcceleration), System.Math.Max(0,co2.MaxAcceleration), out dMin, out dMax );
			_lAccelerationInfinite.Visible = !_lAcceleration.Visible && ( double.IsInfinity(dMin) || double.IsNaN(dMin) || double.IsInfinity(dMax) || double.IsNaN(dMax) );
			SetSlaveScale(_plAcceleration, "slave acceleration [u/u²]", dMin, dMax); 

				
			// Jerk

			//X-axis
			SetMasterScale(_plJerk, co2.Dimension);

			//Y-axis
			Round( System.Math.Min(0,co2.MinJerk), System.Math.Max(0,co2.MaxJerk), out dMin, out dMax );
			_lJerkInfinite.Visible = !_lJerk.Visible && ( double.IsInfinity(dMin) || double.IsNaN(dMin) || double.IsInfinity(dMax) || double.IsNaN(dMax) );
			SetSlaveScale(_plJerk, "slave jerk [u/u³]", dMin, dMax); 
				

			//	Fill Values
			Graphs_Update();

			// EndUpdate comes only after Graphs_Update has replaced every graph, and the explicit
			// Invalidate makes each plot repaint with the new scales and data.
			_plPosition.EndUpdate();
			_plVelocity.EndUpdate();
			_plAcceleration.EndUpdate();
			_plJerk.EndUpdate();

			_plPosition.Invalidate();
			_plVelocity.Invalidate();
			_plAcceleration.Invalidate();
			_plJerk.Invalidate();
		}

		// changes the current selection if it is no longer part of the cam
		private bool CheckSelection()
		{
			// Clears the editor's selection when it is a point or segment that the current CAM
			// object no longer holds, compared with Equals, and then returns false; any other
			// selection is kept and gives true.
			ICAMObject co = _editor.GetCAMObject(false);
			ICAMObject2 co2 = co as ICAMObject2;
			
			if ( _editor.Selection is ICAMPoint)
			{
				// The not-found test sits inside the loop: a match breaks out first, and only
				// reaching the last index without a match clears the selection.
				for( int i=0; i < co2.NumberOfPoints; i++)
				{
					ICAMPoint p = co2.GetPoint(i);
					if( p.Equals(_editor.Selection))
					{
						break;
					}
					if( i == co2.NumberOfPoints-1)
					{
						_editor.Selection = null;
						return false;
					}
				}
			}
			else if ( _editor.Selection is ICAMSegment )
			{
				// search for segment in co2
				for( int i=0; i < co2.NumberOfSegments; i++)
				{
					ICAMSegment seg = co2.GetSegment(i);
					if( seg.Equals(_editor.Selection))
					{
						break;
					}
					if( i == co2.NumberOfSegments-1)
					{
						// segment not found set selection to null
						_editor.Selection = null;
						return false;
					}
				}
			}

			return true;
		}

		// update of the graphs
		private void Graphs_Update()
		{
			// check selection
			CheckSelection();
	
			// Setting last nIndex at 0 to erase the previous index set
			int iPosIndex = 0;
			int iVelIndex = 0;
			int iAccIndex = 0;
			int iJerkIndex = 0;

			ICAMObject2 co = _editor.GetCAMObject(false) as ICAMObject2;
			// Stops before any plot is touched when an axis system or the CAM object is missing,
			// so the graphs from the previous call stay on screen.
			if( _plPosition.GetAxis( 0 ) == null || _plVelocity.GetAxis( 0 ) == null || _plAcceleration.GetAxis( 0 ) == null || _plJerk.GetAxis( 0 ) == null || co == null )
			{
				return;
			}

		
			// Clear the plots						
			_plPosition.ClearGraphList();
			// Graph slots are rebuilt from scratch on each call in this order: slot 0 the sampled
			// curve, then on the position plot the tappet marks if there are any, then a selection
			// marker if anything is selected, and last the CAM points. The FillData calls further
			// down advance the index counters in the same order, so a graph added or dropped in
			// one place but not the other puts data on the wrong pen.
			GraphTypeConfigClass posGraph1 = new GraphTypeConfigClass();
			posGraph1.pPen = new Pen(Color.Black,1);
			_plPosition.AddGraph( _plPosition.GetAxis( 0 ), posGraph1 );

			
			_plVelocity.ClearGraphList();
			GraphTypeConfigClass posGraph2 = new GraphTypeConfigClass();
			posGraph2.pPen = new Pen(Color.Blue,1);
			_plVelocity.AddGraph( _plVelocity.GetAxis( 0 ), posGraph2 );


			_plAcceleration.ClearGraphList();
			GraphTypeConfigClass posGraph3 = new GraphTypeConfigClass();
			posGraph3.pPen = new Pen(Color.Green,1);
			_plAcceleration.AddGraph( _plAcceleration.GetAxis( 0 ), posGraph3 );


			_plJerk.ClearGraphList();			
			GraphTypeConfigClass posGraph4 = new GraphTypeConfigClass();
			posGraph4.pPen = new Pen(Color.Orange,1);
			_plJerk.AddGraph( _plJerk.GetAxis( 0 ), posGraph4 );


			// Fill tappets
			object[][] aaArrayT1 = new object[1][];
			object[][] aaArrayT2 = new object[1][];

			// The first pass counts the tappets over all tracks so one flat array can hold them;
			// the second pass stores each tappet's master position and the slave value there, so
			// the marks lie on the position curve.
			int nTappetCnt = 0;
			for( int iTrack = 0; iTrack < co.NumberOfTappetTracks; ++iTrack )
			{
				nTappetCnt += co.GetTappetTrack( iTrack ).NumberOfTappets;
			}
			aaArrayT1[0] = new object[nTappetCnt];			
			aaArrayT2[0] = new object[nTappetCnt];			
			int iTappetCnt = 0;
			for( int iTrack = 0; iTrack < co.NumberOfTappetTracks; ++iTrack )
			{
				ICAMTappetTrack track = co.GetTappetTrack( iTrack );
				for( int iTappet = 0; iTappet < track.NumberOfTappets; ++iTappet, ++iTappetCnt )
				{
					ICAMTappet tap = track.GetTappet( iTappet );
					aaArrayT1[0][iTappetCnt] = tap.X;
					aaArrayT2[0][iTappetCnt] = co.CalcSlaveValue( tap.X );
				}
			}

			// The tappet slot is created only when there are tappets, matching the guarded
			// FillData further down.
			if( nTappetCnt > 0 )
			{
				GraphTypeConfigClass configT = new GraphTypeConfigClass();
				configT.pPen = new Pen(Color.Gray, 1);
				configT.nType = 6;
				_plPosition.AddGraph( _plPosition.GetAxis( 0 ), configT );
			}


			// Fill marker line
			object[][] aaArray1 = new object[1][];
			object[][] aaArray21 = new object[1][];
			object[][] aaArray22 = new object[1][];
			object[][] aaArray23 = new object[1][];
			object[][] aaArray24 = new object[1][];

			// A selected point gets two-entry marker arrays with the same graph type as the plain
			// points, both entries filled with the point's values later; a selected segment gets
			// type 1 and its arrays are sized after sampling. The 4 px pens draw the marker over
			// the 1 px curves.
			if( _editor.Selection != null)
			{
				GraphTypeConfigClass configLine = new GraphTypeConfigClass();
				configLine.pPen = new Pen( Color.Black, 4);
				GraphTypeConfigClass configLine1 = new GraphTypeConfigClass();
				configLine1.pPen = new Pen( Color.Blue, 4);
				GraphTypeConfigClass configLine2 = new GraphTypeConfigClass();
				configLine2.pPen = new Pen( Color.Green, 4);
				GraphTypeConfigClass configLine3 = new GraphTypeConfigClass();
				configLine3.pPen = new Pen( Color.Orange, 4);

				if( _editor.Selection is ICAMPoint )
				{
					aaArray1[0] = new object[2];
					aaArray21[0] = new object[2];
					aaArray22[0] = new object[2];
					aaArray23[0] = new object[2];
					aaArray24[0] = new object[2];
					configLine.nType = 6;
					configLine1.nType = 6;
					configLine2.nType = 6;					
					configLine3.nType = 6;
				}
				else if( _editor.Selection is ICAMSegment )
				{
					configLine.nType = 1;
					configLine1.nType = 1;
					configLine2.nType = 1;
					configLine3.nType = 1;
				}
				// Marker slots sit right after the curve on the velocity, acceleration and jerk
				// plots, and after the tappet slot on the position plot.
				_plPosition.AddGraph( _plPosition.GetAxis( 0 ), configLine );
				_plVelocity.AddGraph( _plVelocity.GetAxis( 0 ), configLine1 );
				_plAcceleration.AddGraph( _plAcceleration.GetAxis( 0 ), configLine2 );
				_plJerk.AddGraph( _plJerk.GetAxis( 0 ), configLine3 );
			}

			// Fill Points
			object[][] aaArray2 = new object[1][];
			object[][] aaArray31 = new object[1][];
			object[][] aaArray32 = new object[1][];
			object[][] aaArray33 = new object[1][];
			object[][] aaArray34 = new object[1][];

			// The selected point is left out of the plain point set, so with 5 points and a point
			// selected each array holds 4 entries. This relies on the selection matching exactly
			// one point; CheckSelection has already cleared a point selection that matches none.
			aaArray2[0] = new object[co.NumberOfPoints - (_editor.Selection is ICAMPoint? 1:0)];
			aaArray31[0] = new object[co.NumberOfPoints - (_editor.Selection is ICAMPoint? 1:0)];
			aaArray32[0] = new object[co.NumberOfPoints - (_editor.Selection is ICAMPoint? 1:0)];
			aaArray33[0] = new object[co.NumberOfPoints - (_editor.Selection is ICAMPoint? 1:0)];
			aaArray34[0] = new object[co.NumberOfPoints - (_editor.Selection is ICAMPoint? 1:0)];
			iTappetCnt = 0;

			for (int i=0; i<co.NumberOfPoints; i++ )
			{
				ICAMPoint pointHelp = co.GetPoint(i);
				// iTappetCnt is reused here as the write position into the point arrays, advancing
				// only for points that are stored.
				if( !pointHelp.Equals(_editor.Selection) )
				{
					aaArray2[0][iTappetCnt] = pointHelp.X;
					aaArray31[0][iTappetCnt] = pointHelp.Y;

					aaArray32[0][iTappetCnt] = pointHelp.V;
					aaArray33[0][iTappetCnt] = pointHelp.A;
					aaArray34[0][iTappetCnt] = pointHelp.J;
					iTappetCnt++;
				}
			}

			// Fill grid
			object[][] aaArrayA = new object[1][];
			object[][] aaArrayA1 = new object[1][];
			object[][] aaArrayA2 = new object[1][];
			object[][] aaArrayA3 = new object[1][];
			object[][] aaArrayA4 = new object[1][];
			aaArrayA[0] = new object[_iNumberOfGridPoints];
			aaArrayA1[0] = new object[_iNumberOfGridPoints];
			aaArrayA2[0] = new object[_iNumberOfGridPoints];
			aaArrayA3[0] = new object[_iNumberOfGridPoints];
			aaArrayA4[0] = new object[_iNumberOfGridPoints];

			// Samples the master range in _iNumberOfGridPoints equal steps starting at
			// dMasterStart, so the end itself is not sampled. Example: master 0..360 with 200
			// points gives a step of 1.8 and samples 0, 1.8, ..., 358.2.
			double dXStep = (co.Dimension.dMasterEnd - co.Dimension.dMasterStart)/_iNumberOfGridPoints;
			double dX = co.Dimension.dMasterStart;
			int iSelectedPointCnt = 0;
			for( int i=0; i < _iNumberOfGridPoints; i++ )
			{
				// For a segment selection this first pass only counts the samples inside the
				// segment, so the marker arrays can be sized exactly afterwards.
				if( _editor.Selection is ICAMSegment && ((ICAMSegment)_editor.Selection).IsInside(dX) )
				{
					// count number in selection
					iSelectedPointCnt++;
				}
				aaArrayA[0][i] = dX;
				aaArrayA1[0][i] = co.CalcSlaveValue( dX );
				aaArrayA2[0][i] = co.CalcVelValue( dX );
				aaArrayA3[0][i] = co.CalcAccValue( dX );
				aaArrayA4[0][i] = co.CalcJerkValue( dX );
				dX += dXStep;
			}

			if( iSelectedPointCnt > 0 )
			{
				aaArray1[0] = new object[iSelectedPointCnt];
				aaArray21[0] = new object[iSelectedPointCnt];
				aaArray22[0] = new object[iSelectedPointCnt];
				aaArray23[0] = new object[iSelectedPointCnt];
				aaArray24[0] = new object[iSelectedPointCnt];
				
				// fill selection
				dX = co.Dimension.dMasterStart;
				// The second pass repeats the same dX accumulation from dMasterStart, so it visits
				// the same sample values, IsInside answers the same way and exactly
				// iSelectedPointCnt entries are written.
				iSelectedPointCnt = 0;
				for( int i=0; i < _iNumberOfGridPoints; i++ )
				{
					if( _editor.Selection is ICAMSegment && ((ICAMSegment)_editor.Selection).IsInside(dX) )
					{
						aaArray1[0][iSelectedPointCnt] = dX;
						aaArray21[0][iSelectedPointCnt] = co.CalcSlaveValue( dX );
						aaArray22[0][iSelectedPointCnt] = co.CalcVelValue( dX );
						aaArray23[0][iSelectedPointCnt] = co.CalcAccValue( dX );
						aaArray24[0][iSelectedPointCnt] = co.CalcJerkValue( dX );
						iSelectedPointCnt++;
					}
					dX += dXStep;
				}
			}

	
			// add Graph		
			GraphTypeConfigClass configTPoint = new GraphTypeConfigClass();
			// The plain points get the last slot on every plot, matching the final FillData call
			// in each branch below.
			configTPoint.pPen = new Pen(Color.Black, 1);
			configTPoint.nType = 6;
			_plPosition.AddGraph( _plPosition.GetAxis( 0 ), configTPoint );

			GraphTypeConfigClass configTPoint1 = new GraphTypeConfigClass();
			configTPoint1.pPen = new Pen(Color.Blue, 1);
			configTPoint1.nType = 6;
			_plVelocity.AddGraph( _plVelocity.GetAxis( 0 ), configTPoint1 );

			GraphTypeConfigClass configTPoint2 = new GraphTypeConfigClass();
			configTPoint2.pPen = new Pen(Color.Green, 1);
			configTPoint2.nType = 6;
			_plAcceleration.AddGraph( _plAcceleration.GetAxis( 0 ), configTPoint2 );

			GraphTypeConfigClass configTPoint3 = new GraphTypeConfigClass();
			configTPoint3.pPen = new Pen(Color.Orange, 1);
			configTPoint3.nType = 6;
			_plJerk.AddGraph( _plJerk.GetAxis( 0 ), configTPoint3 );


			// fill graphs			
			_plPosition.FillData(iPosIndex++,aaArrayA,aaArrayA1);
			_plVelocity.FillData(iVelIndex++,aaArrayA,aaArrayA2);
			_plAcceleration.FillData(iAccIndex++,aaArrayA,aaArrayA3);
			_plJerk.FillData(iJerkIndex++,aaArrayA,aaArrayA4);

			// Tappet data goes into slot 1 of the position plot, right after the curve, as created
			// above.
			if( nTappetCnt > 0 )
			{
				_plPosition.FillData(iPosIndex++,aaArrayT1,aaArrayT2);
			}

			if( _editor.Selection != null)
			{
				// Update lineselection
				if( _editor.Selection is ICAMPoint )
				{
					ICAMPoint selPoint = (ICAMPoint)_editor.Selection;
					// Both marker entries get the selected point's coordinates, giving a two-entry
					// set at a single location on each plot.
					aaArray1[0][0] = aaArray1[0][1] = selPoint.X;
					aaArray21[0][0] = aaArray21[0][1] = selPoint.Y;
					aaArray22[0][0] = aaArray22[0][1] = selPoint.V;
					aaArray23[0][0] = aaArray23[0][1] = selPoint.A;
					aaArray24[0][0] = aaArray24[0][1] = selPoint.J;
				}
					//	fill markered selection data
				if( _editor.Selection is ICAMSegment || ( _editor.Selection is ICAMPoint && !( _editor.Selection is ICAMPoint2 ) ) )
				{
					// Segments, and points without the ICAMPoint2 editability flags, get a marker
					// on all four plots, followed by the plain points.
					_plPosition.FillData(iPosIndex++,aaArray1,aaArray21);
					_plVelocity.FillData(iVelIndex++,aaArray1,aaArray22);
					_plAcceleration.FillData(iAccIndex++,aaArray1,aaArray23);
					_plJerk.FillData(iJerkIndex++,aaArray1,aaArray24);

					//   Fill points
					_plPosition.FillData(iPosIndex++,aaArray2,aaArray31);
					_plVelocity.FillData(iVelIndex++,aaArray2,aaArray32);
					_plAcceleration.FillData(iAccIndex++,aaArray2,aaArray33);
					_plJerk.FillData(iJerkIndex++,aaArray2,aaArray34);
				}
				else if( _editor.Selection is ICAMPoint2 )
				{
					// Each marker is filled only on plots where that quantity of the point is
					// editable; the counter still advances past the marker slot, so that slot
					// stays empty and the plain points still land in the last slot.
					ICAMPoint2 selPoint = (ICAMPoint2) _editor.Selection;
					
					if( selPoint.IsYEditable )
						_plPosition.FillData(iPosIndex,aaArray1,aaArray21);
					iPosIndex++;

					_plPosition.FillData(iPosIndex++,aaArray2,aaArray31);
					
					
					if( selPoint.IsVEditable )
						_plVelocity.FillData(iVelIndex,aaArray1,aaArray22);
					iVelIndex++;
					_plVelocity.FillData(iVelIndex++,aaArray2,aaArray32);

					if( selPoint.IsAEditable )
						_plAcceleration.FillData(iAccIndex,aaArray1,aaArray23);
					iAccIndex++;
					_plAcceleration.FillData(iAccIndex++,aaArray2,aaArray33);

					if( selPoint.IsJEditable )
						_plJerk.FillData(iJerkIndex,aaArray1,aaArray24);
					iJerkIndex++;
					_plJerk.FillData(iJerkIndex++,aaArray2,aaArray34);
					
					
				}


			}
			// just points have to be drawn
			else
			{
				// Fill points
				_plPosition.FillData(iPosIndex++,aaArray2,aaArray31);
				_plVelocity.FillData(iVelIndex++,aaArray2,aaArray32);
				_plAcceleration.FillData(iAccIndex++,aaArray2,aaArray33);
				_plJerk.FillData(iJerkIndex++,aaArray2,aaArray34);
			}
		}

		// visibility handling, autosizing of the graph
		private void Graphs_Resize( object o, System.EventArgs e )
		{			
			// Setting heights below raises Resize on the picture boxes again; the flag makes those
			// nested calls return at once and is cleared at the end.
			if( _bUpdateSizes == false)
			{
				// Prevents multiple calls, including the event loop for performance
				_bUpdateSizes = true;

				_plPosition.Visible = OptionsHelper.ShowPosition;
				_pbDisablePosition.Visible = OptionsHelper.ShowPosition;
				_pbEnablePosition.Visible = !OptionsHelper.ShowPosition;
                _lPosition.Visible = !OptionsHelper.ShowPosition;

				if( !OptionsHelper.ShowPosition)
				{
					// A hidden graph collapses to an 18 px strip holding its enable icon and
					// label.
					_pbPosition.Height = 18;
				}
				else
				{
					// A shown graph stores its current height, including any change made by
					// dragging a splitter, so it can be restored after being hidden.
					OptionsHelper.PositionHeight = _pbPosition.Height;
					
				}

				_plVelocity.Visible = OptionsHelper.ShowVelocity;
				_pbDisableVelocity.Visible = OptionsHelper.ShowVelocity;
				_pbEnableVelocity.Visible = !OptionsHelper.ShowVelocity;
			    _lVelocity.Visible = !OptionsHelper.ShowVelocity;
				// The &= can only switch the infinity warning off: it stays on only if it already
				// was and the graph is shown.
				_lVelocityInfinite.Visible &= !_lVelocity.Visible;

				if( !OptionsHelper.ShowVelocity)
				{
					_pbVelocity.Height = 18;
				}
				else
				{
					OptionsHelper.VelocityHeight = _pbVelocity.Height;
				}
			
				_plAcceleration.Visible = OptionsHelper.ShowAcceleration;
				_pbDisableAcceleration.Visible = OptionsHelper.ShowAcceleration;
				_pbEnableAcceleration.Visible = !OptionsHelper.ShowAcceleration;
			    _lAcceleration.Visible = !OptionsHelper.ShowAcceleration;
				_lAccelerationInfinite.Visible &= !_lAcceleration.Visible;

				if( !OptionsHelper.ShowAcceleration)
				{
					_pbAcceleration.Height = 18;
				}
				else
				{
					OptionsHelper.AccelerationHeight = _pbAcceleration.Height;
				}

				_plJerk.Visible = OptionsHelper.ShowJerk;
				_pbDisableJerk.Visible = OptionsHelper.ShowJerk;
				_pbEnableJerk.Visible = !OptionsHelper.ShowJerk;
			    _lJerk.Visible = !OptionsHelper.ShowJerk;
				_lJerkInfinite.Visible &= !_lJerk.Visible;

				if( !OptionsHelper.ShowJerk)
				{
					_pbJerk.Height = 18;
				}
				else
				{
					OptionsHelper.JerkHeight = _pbJerk.Height;
				}

				// Panel heights are rebuilt bottom-up from the boxes they contain. Example: jerk
				// 100, acceleration 120 and velocity 150 with 3 px splitters give _panel3 100,
				// _panel2 223 and _panel1 376.
				_panel3.Height = _pbJerk.Height;
				_panel2.Height = _panel3.Height + _splitter3.Height + _pbAcceleration.Height;
				_panel1.Height = _panel2.Height + _splitter2.Height + _pbVelocity.Height;
						
						
				ICAMObject2 co = _editor.GetCAMObject(false) as ICAMObject2;
				if( co != null )
				{
					// When the slave range does not cross zero, that is the product of its ends is
					// zero or more as for 0..80, the first ResizeView argument is 20 px smaller in
					// height than for a range like -10..50; the same test is used below with each
					// curve's extreme values.
					if( co.Dimension.dSlaveStart * co.Dimension.dSlaveEnd >= 0 )
					{
						_plPosition.ResizeView(new Point(_pbPosition.Width-40,_pbPosition.Height - 20-5),_pbPosition.Width, _pbPosition.Height-5, true);
					}
					else
					{
						_plPosition.ResizeView(new Point(_pbPosition.Width-40,_pbPosition.Height - 5),_pbPosition.Width,_pbPosition.Height-5, true);
					}
				    // Every plot is then given 40 px less width in the first argument and moved 30
				    // px right, both heights keeping 5 px off the box.
				    _plPosition.MoveView(new Point(30,0),0,5);
					_plPosition.Invalidate();

					if( co.MaxVelocity * co.MinVelocity >= 0 )
					{
						_plVelocity.ResizeView(new Point(_pbVelocity.Width-40,_pbVelocity.Height - 20-5),_pbVelocity.Width,_pbVelocity.Height-5, true);
					}
					else
					{
						_plVelocity.ResizeView(new Point(_pbVelocity.Width-40,_pbVelocity.Height - 5),_pbVelocity.Width,_pbVelocity.Height-5, true);
					}
					_plVelocity.MoveView(new Point(30,0),0,5);
					_plVelocity.Invalidate();

					if( co.MaxAcceleration * co.MinAcceleration >= 0 )
					{
						_plAcceleration.ResizeView(new Point(_pbAcceleration.Width-40,_pbAcceleration.Height - 20-5),_pbAcceleration.Width,_pbAcceleration.Height-5, true);
					}
					else
					{
						_plAcceleration.ResizeView(new Point(_pbAcceleration.Width-40,_pbAcceleration.Height - 5),_pbAcceleration.Width,_pbAcceleration.Height-5, true);
					}
					_plAcceleration.MoveView(new Point(30,0),0,5);
					_plAcceleration.Invalidate();

					if( co.MaxJerk * co.MinJerk >= 0 )
					{
						_plJerk.ResizeView(new Point(_pbJerk.Width-40,_pbJerk.Height - 20-5),_pbJerk.Width,_pbJerk.Height-5, true);
					}
					else
					{
						_plJerk.ResizeView(new Point(_pbJerk.Width-40,_pbJerk.Height - 5),_pbJerk.Width,_pbJerk.Height-5, true);
					}
					_plJerk.MoveView(new Point(30,0),0,5);
					_plJerk.Invalidate();			
				}

				// Axes and curves are rebuilt for the new layout before the control repaints.
				if( _editor.GetCAMObject(false) != null)
				{
					UpdateObject();				
				}

				Invalidate();

				// Cleared only after UpdateObject and Invalidate, so resize events they raise are
				// ignored as well.
				_bUpdateSizes = false;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The plots are disposed explicitly here together with the designer components before
			// the base control is disposed.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			
				_plPosition.Dispose();
				_plVelocity.Dispose();
				_plAcceleration.Dispose();
				_plJerk.Dispose();
			}
			
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CAMGraphWindow));
			this._splitter1 = new System.Windows.Forms.Splitter();
			this._panel1 = new System.Windows.Forms.Panel();
			this._lVelocityInfinite = new System.Windows.Forms.Label();
			this._pbEnableVelocity = new System.Windows.Forms.PictureBox();
			this._lVelocity = new System.Windows.Forms.Label();
			this._pbDisableVelocity = new System.Windows.Forms.PictureBox();
			this._panel2 = new System.Windows.Forms.Panel();
			this._lAccelerationInfinite = new System.Windows.Forms.Label();
			this._pbEnableAcceleration = new System.Windows.Forms.PictureBox();
			this._panel3 = new System.Windows.Forms.Panel();
			this._lJerkInfinite = new System.Windows.Forms.Label();
			this._pbEnableJerk = new System.Windows.Forms.PictureBox();
			this._lJerk = new System.Windows.Forms.Label();
			this._pbDisableJerk = new System.Windows.Forms.PictureBox();
			this._pbJerk = new System.Windows.Forms.PictureBox();
			this._lAcceleration = new System.Windows.Forms.Label();
			this._pbDisableAcceleration = new System.Windows.Forms.PictureBox();
			this._splitter3 = new System.Windows.Forms.Splitter();
			this._pbAcceleration = new System.Windows.Forms.PictureBox();
			this._splitter2 = new System.Windows.Forms.Splitter();
			this._pbVelocity = new System.Windows.Forms.PictureBox();
			this._pbDisablePosition = new System.Windows.Forms.PictureBox();
			this._pbPosition = new System.Windows.Forms.PictureBox();
			this._lPosition = new System.Windows.Forms.Label();
			this._pbEnablePosition = new System.Windows.Forms.PictureBox();
			this._panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._pbEnableVelocity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._pbDisableVelocity)).BeginInit();
			this._panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._pbEnableAcceleration)).BeginInit();
			this._panel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._pbEnableJerk)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._pbDisableJerk)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._pbJerk)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._pbDisableAcceleration)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._pbAcceleration)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._pbVelocity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._pbDisablePosition)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._pbPosition)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._pbEnablePosition)).BeginInit();
			this.SuspendLayout();
			// 
			// _splitter1
			// 
			this._splitter1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._splitter1.Cursor = System.Windows.Forms.Cursors.HSplit;
			resources.ApplyResources(this._splitter1, "_splitter1");
			this._splitter1.Name = "_splitter1";
			this._splitter1.TabStop = false;
			// 
			// _panel1
			// 
			resources.ApplyResources(this._panel1, "_panel1");
			this._panel1.Controls.Add(this._lVelocityInfinite);
			this._panel1.Controls.Add(this._pbEnableVelocity);
			this._panel1.Controls.Add(this._lVelocity);
			this._panel1.Controls.Add(this._pbDisableVelocity);
			this._panel1.Controls.Add(this._panel2);
			this._panel1.Controls.Add(this._splitter2);
			this._panel1.Controls.Add(this._pbVelocity);
			this._panel1.Name = "_panel1";
			// 
			// _lVelocityInfinite
			// 
			resources.ApplyResources(this._lVelocityInfinite, "_lVelocityInfinite");
			this._lVelocityInfinite.ForeColor = System.Drawing.Color.Red;
			this._lVelocityInfinite.Name = "_lVelocityInfinite";
			// 
			// _pbEnableVelocity
			// 
			resources.ApplyResources(this._pbEnableVelocity, "_pbEnableVelocity");
			this._pbEnableVelocity.Name = "_pbEnableVelocity";
			this._pbEnableVelocity.TabStop = false;
			this._pbEnableVelocity.Click += new System.EventHandler(this.lVelocity_Click);
			// 
			// _lVelocity
			// 
			resources.ApplyResources(this._lVelocity, "_lVelocity");
			this._lVelocity.Name = "_lVelocity";
			this._lVelocity.Click += new System.EventHandler(this.lVelocity_Click);
			// 
			// _pbDisableVelocity
			// 
			resources.ApplyResources(this._pbDisableVelocity, "_pbDisableVelocity");
			this._pbDisableVelocity.Name = "_pbDisableVelocity";
			this._pbDisableVelocity.TabStop = false;
			this._pbDisableVelocity.Click += new System.EventHandler(this.pbDisableVelocity_Click);
			// 
			// _panel2
			// 
			resources.ApplyResources(this._panel2, "_panel2");
			this._panel2.Controls.Add(this._lAccelerationInfinite);
			this._panel2.Controls.Add(this._pbEnableAcceleration);
			this._panel2.Controls.Add(this._panel3);
			this._panel2.Controls.Add(this._lAcceleration);
			this._panel2.Controls.Add(this._pbDisableAcceleration);
			this._panel2.Controls.Add(this._splitter3);
			this._panel2.Controls.Add(this._pbAcceleration);
			this._panel2.Name = "_panel2";
			// 
			// _lAccelerationInfinite
			// 
			resources.ApplyResources(this._lAccelerationInfinite, "_lAccelerationInfinite");
			this._lAccelerationInfinite.ForeColor = System.Drawing.Color.Red;
			this._lAccelerationInfinite.Name = "_lAccelerationInfinite";
			// 
			// _pbEnableAcceleration
			// 
			resources.ApplyResources(this._pbEnableAcceleration, "_pbEnableAcceleration");
			this._pbEnableAcceleration.Name = "_pbEnableAcceleration";
			this._pbEnableAcceleration.TabStop = false;
			this._pbEnableAcceleration.Click += new System.EventHandler(this.lAcceleration_Click);
			// 
			// _panel3
			// 
			resources.ApplyResources(this._panel3, "_panel3");
			this._panel3.Controls.Add(this._lJerkInfinite);
			this._panel3.Controls.Add(this._pbEnableJerk);
			this._panel3.Controls.Add(this._lJerk);
			this._panel3.Controls.Add(this._pbDisableJerk);
			this._panel3.Controls.Add(this._pbJerk);
			this._panel3.Name = "_panel3";
			// 
			// _lJerkInfinite
			// 
			resources.ApplyResources(this._lJerkInfinite, "_lJerkInfinite");
			this._lJerkInfinite.ForeColor = System.Drawing.Color.Red;
			this._lJerkInfinite.Name = "_lJerkInfinite";
			// 
			// _pbEnableJerk
			// 
			resources.ApplyResources(this._pbEnableJerk, "_pbEnableJerk");
			this._pbEnableJerk.Name = "_pbEnableJerk";
			this._pbEnableJerk.TabStop = false;
			this._pbEnableJerk.Click += new System.EventHandler(this.lJerk_Click);
			// 
			// _lJerk
			// 
			resources.ApplyResources(this._lJerk, "_lJerk");
			this._lJerk.Name = "_lJerk";
			this._lJerk.Click += new System.EventHandler(this.lJerk_Click);
			// 
			// _pbDisableJerk
			// 
			resources.ApplyResources(this._pbDisableJerk, "_pbDisableJerk");
			this._pbDisableJerk.Name = "_pbDisableJerk";
			this._pbDisableJerk.TabStop = false;
			this._pbDisableJerk.Click += new System.EventHandler(this.pbDisableJerk_Click);
			// 
			// _pbJerk
			// 
			this._pbJerk.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this._pbJerk, "_pbJerk");
			this._pbJerk.Name = "_pbJerk";
			this._pbJerk.TabStop = false;
			// 
			// _lAcceleration
			// 
			resources.ApplyResources(this._lAcceleration, "_lAcceleration");
			this._lAcceleration.Name = "_lAcceleration";
			this._lAcceleration.Click += new System.EventHandler(this.lAcceleration_Click);
			// 
			// _pbDisableAcceleration
			// 
			resources.ApplyResources(this._pbDisableAcceleration, "_pbDisableAcceleration");
			this._pbDisableAcceleration.Name = "_pbDisableAcceleration";
			this._pbDisableAcceleration.TabStop = false;
			this._pbDisableAcceleration.Click += new System.EventHandler(this.pbDisableAcceleration_Click);
			// 
			// _splitter3
			// 
			this._splitter3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._splitter3.Cursor = System.Windows.Forms.Cursors.HSplit;
			resources.ApplyResources(this._splitter3, "_splitter3");
			this._splitter3.Name = "_splitter3";
			this._splitter3.TabStop = false;
			// 
			// _pbAcceleration
			// 
			this._pbAcceleration.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this._pbAcceleration, "_pbAcceleration");
			this._pbAcceleration.Name = "_pbAcceleration";
			this._pbAcceleration.TabStop = false;
			// 
			// _splitter2
			// 
			this._splitter2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._splitter2.Cursor = System.Windows.Forms.Cursors.HSplit;
			resources.ApplyResources(this._splitter2, "_splitter2");
			this._splitter2.Name = "_splitter2";
			this._splitter2.TabStop = false;
			// 
			// _pbVelocity
			// 
			this._pbVelocity.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this._pbVelocity, "_pbVelocity");
			this._pbVelocity.Name = "_pbVelocity";
			this._pbVelocity.TabStop = false;
			// 
			// _pbDisablePosition
			// 
			resources.ApplyResources(this._pbDisablePosition, "_pbDisablePosition");
			this._pbDisablePosition.Name = "_pbDisablePosition";
			this._pbDisablePosition.TabStop = false;
			this._pbDisablePosition.Click += new System.EventHandler(this.pbDisablePositionWindow_Click);
			// 
			// _pbPosition
			// 
			resources.ApplyResources(this._pbPosition, "_pbPosition");
			this._pbPosition.Name = "_pbPosition";
			this._pbPosition.TabStop = false;
			// 
			// _lPosition
			// 
			resources.ApplyResources(this._lPosition, "_lPosition");
			this._lPosition.Name = "_lPosition";
			this._lPosition.Click += new System.EventHandler(this.lPosition_Click);
			// 
			// _pbEnablePosition
			// 
			resources.ApplyResources(this._pbEnablePosition, "_pbEnablePosition");
			this._pbEnablePosition.Name = "_pbEnablePosition";
			this._pbEnablePosition.TabStop = false;
			this._pbEnablePosition.Click += new System.EventHandler(this.lPosition_Click);
			// 
			// CAMGraphWindow
			// 
			this.Controls.Add(this._pbEnablePosition);
			this.Controls.Add(this._lPosition);
			this.Controls.Add(this._pbDisablePosition);
			this.Controls.Add(this._panel1);
			this.Controls.Add(this._splitter1);
			this.Controls.Add(this._pbPosition);
			this.Name = "CAMGraphWindow";
			resources.ApplyResources(this, "$this");
			this._panel1.ResumeLayout(false);
			this._panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._pbEnableVelocity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._pbDisableVelocity)).EndInit();
			this._panel2.ResumeLayout(false);
			this._panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._pbEnableAcceleration)).EndInit();
			this._panel3.ResumeLayout(false);
			this._panel3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._pbEnableJerk)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._pbDisableJerk)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._pbJerk)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._pbDisableAcceleration)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._pbAcceleration)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._pbVelocity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._pbDisablePosition)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._pbPosition)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._pbEnablePosition)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// sets values for the diplay of the master axis
		/// </summary>
		/// <param name="pl">The PlotLib instance to be changed</param>
		/// <param name="dim">The Dimension object</param>
		internal static void SetMasterScale( PELTELOR.ElreVia._PlotLib.PlotLib pl, ICAMArea dim )
		{
			// Variable creation
			double len;

			Pen p = new Pen(Color.Black, 1);
			Pen p2 = new Pen(Color.Gray, 1);
			p2.DashStyle = DashStyle.Dash;
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			
			// X-axis
			AxisSystemInterface axsys = pl.GetAxis( 0 );
			if( axsys == null)
			{
				return;
			}
			// The X frontiers are the raw master start and end, while len only drives the tick
			// spacing and is at least 1.
			object[] ofront = new object[2];
			ofront[0] = dim.dMasterStart;
			ofront[1] = dim.dMasterEnd;				
			len = System.Math.Max(1,dim.dMasterEnd - dim.dMasterStart);

			// area divided in subareas for center-alignment			

			SubDivisionConfigClass[] psubx = new SubDivisionConfigClass[2];		
			psubx[0] = new SubDivisionConfigClass();
			// Minor tick spacing is ten to the power of log10(len) - 1.5 truncated toward zero.
			// Examples: len 360 gives 2.56 - 1.5 = 1.06, truncated to 1, spacing 10; len 10 gives
			// -0.5, truncated to 0, spacing 1; len 1 gives -1.5, truncated to -1, spacing 0.1.
			psubx[0].fDistance = (float) System.Math.Pow(10,(int)(System.Math.Log10(len)-1.5));

			psubx[0].fDivision = 0;						
			psubx[0].nSize = 2;
			psubx[0].nTypeOfLabel = 0;
			psubx[0].pDirection = new System.Drawing.Point(1,-1);
			psubx[0].pPen = p;
			psubx[0].bGrid = false;
						
			psubx[1] = new SubDivisionConfigClass();
			// Labelled ticks with grid lines are at least twice the minor spacing: for len 360,
			// max(20, 10^(2 - 1) = 10) gives 20, so labels every 20 and minor ticks every 10.
			psubx[1].fDistance = System.Math.Max( psubx[0].fDistance*2, (float)System.Math.Pow(10,(int)System.Math.Log10(len)-1) );
			psubx[1].fDivision = 0;
			psubx[1].nSize = 5;
			psubx[1].nLabelAlignmentType = 38;
			psubx[1].pDirection = new System.Drawing.Point(1,-1);
			psubx[1].pPen = p;
			psubx[1].pGridPen = p2;
			psubx[1].bGrid = true;
			psubx[1].fLabelFont = new Font("Arial",8 );
			psubx[1].nTypeOfLabel = 1;
			psubx[1].sfLabelFormat = sf;
			psubx[1].bLabelColor = (SolidBrush) Brushes.Black;

			// Reads the current settings, replaces only the X subdivisions and frontiers and
			// writes them back, so the Y settings made by SetSlaveScale are kept.
			PELTELOR.ElreVia._PlotLib.AxisSystemConfigClass axs = axsys.GetProperties();
			axs.psubX = psubx;
			axs.XFrontiers = ofront;
			axsys.EditProperties(axs);
		}

		/// <summary>
		/// sets divisions for the slave axis
		/// </summary>
		/// <param name="pl">The PlotLib instance handle</param> 
		/// <param name="stDescriptionYText">The description for the slave axis</param> 
		/// <param name="dMin">The minimum Y value</param>
		/// <param name="dMax">The maximum Y value</param>
		internal static void SetSlaveScale( PELTELOR.ElreVia._PlotLib.PlotLib pl, string stDescriptionYText, double dMin, double dMax)
		{
			Pen p = new Pen(Color.Black, 1);
			Pen p2 = new Pen(Color.Gray, 1);
			double len=0;
			p2.DashStyle = DashStyle.Dash;
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			AxisSystemInterface axsys = pl.GetAxis( 0 );
			if( axsys == null)
			{
				return;
			}
			
			object[] ofront = new object[2];
     
			ofront[0] = dMin;
			ofront[1] = dMax;
			// The frontiers come straight from Round and may be NaN when a curve is unbounded.
			len = dMax-dMin;
			
			// area divided in subareas for center-alignment
			
			SubDivisionConfigClass[] psuby = new SubDivisionConfigClass[2];
			psuby[0] = new SubDivisionConfigClass();			
			psuby[0].fDistance = (float)(len * Math.Pow(10,(int)(Math.Log10(len)-2)) );

			// isubdiv is the range's leading digit after rounding: len 60 gives 60 / 10 = 6, and
			// len 250 gives 2.5, which Math.Round turns into 2.
			int isubdiv = (int) Math.Round( len/Math.Pow(10,Math.Floor(Math.Log10(len))) );
			int ilabeldistance = 1 ;

			//--- calculate subdivision
			if( isubdiv == 5 || isubdiv == 4 )
			{ ilabeldistance = 2; }
			else if( isubdiv == 3)
			{ isubdiv = 6; ilabeldistance = 2; }
			else if( isubdiv < 3)
			{ isubdiv = 4; ilabeldistance = 2; }
			
			//---	temporary fix, until arbitrary closings of the grid are available
			psuby[0].fDistance = 0;

			// Small leading digits are spread out: 3 becomes 6 steps and 1 or 2 become 4, each
			// with ilabeldistance 2; 4 and 5 keep their value with ilabeldistance 2, and 6 to 10
			// keep it with 1. The minor level gets isubdiv * ilabeldistance divisions, so len 250
			// gives 4 labelled and 8 minor divisions.
			psuby[0].fDivision = isubdiv * ilabeldistance;						
			psuby[0].nSize = 2;
			psuby[0].nTypeOfLabel = 0;
			psuby[0].pDirection = new System.Drawing.Point(1,-1);
			psuby[0].pPen = p;
			psuby[0].bGrid = false;
			
			
			psuby[1] = new SubDivisionConfigClass();
			psuby[1].fDistance = 0;
			// The labelled level uses isubdiv itself and carries the grid lines and labels.
			psuby[1].fDivision = isubdiv;
			psuby[1].nSize = 5;
			psuby[1].nLabelAlignmentType = 22;
			psuby[1].pDirection = new System.Drawing.Point(1,-1);
			psuby[1].pPen = p;
			psuby[1].pGridPen = p2;
			psuby[1].bGrid = true;
			psuby[1].fLabelFont = new Font("Arial",8 );
			psuby[1].nTypeOfLabel = 1;
			psuby[1].sfLabelFormat = sf;
			psuby[1].bLabelColor = (SolidBrush) Brushes.Black;

			PELTELOR.ElreVia._PlotLib.AxisSystemConfigClass axs = axsys.GetProperties();
			axs.psubY = psuby;
			// The X-axis description is set here rather than in SetMasterScale, so a plot only
			// gets its master label once this method has run.
			axs.stDescriptionXText = "master position [u]";
			axs.nDescriptionXStyle = 1;     
			axs.stDescriptionYText = stDescriptionYText;
			axs.nDescriptionYStyle = 8;
			// Replaces the 4 set when the axis system was created.
			axs.nForceFrontiers = 0;
			axs.YFrontiers = ofront;
			axsys.EditProperties(axs);
		}

		/// <summary>
		/// creates a new instance of PlotLib, filled with the default values for cam editor
		/// </summary>
		/// <param name="pl">the plotlib instance to fill</param>
		internal static void CreateStandardCAMPlotLibInstance( PELTELOR.ElreVia._PlotLib.PlotLib pl )
		{
			// Adds the one axis system every other method reaches as index 0, with provisional
			// 0..360 frontiers on both axes that UpdateObject replaces; pens, arrows, converters
			// and description fonts are set only here, once per plot.
			Pen p = new Pen(Color.Black, 1);
			object[] ofront = new object[2];
				
			ofront[0] = 0;
			ofront[1] = 360;
			object[] ofront2 = new object[2];
	
			ofront2[0] = 0;
			ofront2[1] = 360;

			AxisSystemInterface axs	= pl.AddAxis();
					
			PELTELOR.ElreVia._PlotLib.AxisSystemConfigClass property = new AxisSystemConfigClass();

			property.nForceFrontiers = 4;
			property.pDirection = new System.Drawing.Point(1,-1);
			property.pPen = p;
			property.pPosition = new System.Drawing.Point(-2,1);
			property.XFrontiers = ofront;
			property.YFrontiers = ofront2;
			property.tcConverterX = new PlotLibTypeConverter();
			property.tcConverterY =  new PlotLibTypeConverter();
			property.nPaintArrow = 1;
			property.nArrowSize = 3;
			property.fDescriptionXFont = new Font("Arial", 8);
			property.fDescriptionYFont = new Font("Arial", 8);

			axs.EditProperties( property );
			
			// The background is set on the plot control itself, not on its axis system.
			pl.BackColor = Color.WhiteSmoke;
		}
		
		
		#region MouseEvents

		// Event handler for Visibility
		private void pbDisablePositionWindow_Click(object sender, System.EventArgs e)
		{
			// The current height is stored before hiding so lPosition_Click can restore it;
			// Graphs_Resize then shrinks the box to 18 px and swaps the disable icon for the label
			// and enable icon.
			OptionsHelper.PositionHeight = _pbPosition.Height;
			OptionsHelper.ShowPosition = false;
			Graphs_Resize( null, null );
		}

		/// <summary>
		/// Velocity counterpart of pbDisablePositionWindow_Click: store the height, hide, re-lay
		/// out.
		/// </summary>
		private void pbDisableVelocity_Click(object sender, System.EventArgs e)
		{
			OptionsHelper.VelocityHeight = _pbVelocity.Height;
			OptionsHelper.ShowVelocity = false;
			Graphs_Resize( null, null );
		}

		private void pbDisableAcceleration_Click(object sender, System.EventArgs e)
		{
			OptionsHelper.AccelerationHeight = _pbAcceleration.Height;
			OptionsHelper.ShowAcceleration = false;
			Graphs_Resize( null, null );
		}

		private void pbDisableJerk_Click(object sender, System.EventArgs e)
		{
			OptionsHelper.JerkHeight = _pbJerk.Height;
			OptionsHelper.ShowJerk = false;
			Graphs_Resize( null, null );
		}

		/// <summary>
		/// Both the label and the enable icon run this; the stored height is restored before
		/// Graphs_Resize, which then stores it back and re-lays out every graph.
		/// </summary>
		private void lPosition_Click(object sender, System.EventArgs e)
		{
			OptionsHelper.ShowPosition = true;
			_pbPosition.Height = OptionsHelper.PositionHeight;
			Graphs_Resize( null, null );
		}

		private void lVelocity_Click(object sender, System.EventArgs e)
		{
			OptionsHelper.ShowVelocity = true;
			_pbVelocity.Height = OptionsHelper.VelocityHeight;
			Graphs_Resize( null, null );
		}

		private void lAcceleration_Click(object sender, System.EventArgs e)
		{
			OptionsHelper.ShowAcceleration = true;		
			_pbAcceleration.Height = OptionsHelper.AccelerationHeight;
			Graphs_Resize( null, null );
		}

		private void lJerk_Click(object sender, System.EventArgs e)
		{
			OptionsHelper.ShowJerk = true;
			_pbJerk.Height = OptionsHelper.JerkHeight;
			Graphs_Resize( null, null );
		}

	
		// Event handler for MouseDown
		private void eh_plPosition_MouseDown(object sender, MouseEventArgs e)
		{
			// Any left press clears the selection unless the pointer tool hits a point or segment
			// on the position curve. A hit point becomes draggable, state 1, when it lacks
			// ICAMPoint2 or its Y is editable; a hit segment is only selected.
			IToolBoxItem item = _editor.SelectedToolBoxItem;
			if ( e.Button == MouseButtons.Left )
			{									
				bool clicked = true;
				if (item == CAMEditor.s_pointerToolBoxItem)
				{
					// The press time is taken before the hit test and compared with the release
					// time in eh_plPosition_MouseUp.
					_dtTimeClick = DateTime.Now;
					ICAMObject co = _editor.GetCAMObject( false);

					object obj = ObjectWithPosition(new Point(e.X, e.Y), co);
					if ( obj is ICAMPoint ) 
					{										
						_editor.Selection = obj;
						clicked = false;
						ICAMPoint2 p2 = obj as ICAMPoint2;
					
						if ( p2 == null || p2.IsYEditable )
						{
							_iMouseDragState = 1;
							Cursor = Cursors.Cross;
						}
					}
					else if ( obj is ICAMSegment)
					{
						_editor.Selection = obj;
						clicked = false;
					}

				}
				if ( clicked ) 
				{
					_editor.Selection = null;
				}
			}
		}

		private void eh_plPosition_MouseClick(object sender, MouseEventArgs e)
		{
			IToolBoxItem item = _editor.SelectedToolBoxItem;
			// With the point tool a click inserts a point at the clicked master and slave
			// position, but only inside the CAM's master and slave range, saving an undo copy
			// first; the plots are refreshed even when nothing was inserted.
			if ( e.Button == MouseButtons.Left && item == CAMEditor.s_pointToolBoxItem )
			{
				_editor.Selection = null;
				Point p1 = new Point(e.X, e.Y);
				PointF p = _plPosition.GetGraph( 0 ).GetAxisSystem().RealToVirtual (p1, _plPosition );
				ICAMObject co = _editor.GetCAMObject( true );

				if( co != null && co.Dimension.dMasterStart <= p.X && co.Dimension.dMasterEnd >= p.X  && co.Dimension.dSlaveStart <= p.Y && co.Dimension.dSlaveEnd >= p.Y )
				{				
					_editor.SaveCAMForUndo( co );
					// The slave value goes in as the second argument and the three other values
					// are 0; the velocity, acceleration and jerk plots put their clicked value
					// into the third, fourth and fifth argument instead.
					co.InsertPoint(p.X, p.Y, 0, 0, 0);
					_editor.ResetToolBox();				
				}
				UpdateObject();
			}
		}

		private void eh_plPosition_MouseMove(object sender, MouseEventArgs e)
		{
			// While idle the cursor only shows what a press would do: the hand over a hit object
			// with the pointer tool, a cross inside the insertable range with the point tool.
			// During a drag each move rewrites the point.
			if( _bUpdatingGraph == false)
			{
				if ( _iMouseDragState == 0)
				{					
					IToolBoxItem item = _editor.SelectedToolBoxItem;
					if( item == CAMEditor.s_pointerToolBoxItem )
					{						
						Point p1 = new Point(e.X, e.Y);
						ICAMObject co = _editor.GetCAMObject( false);

						if( co != null && ObjectWithPosition( p1, co ) != null )
						{
							Cursor = _cursorFinger;
						}
						else if( Cursor != Cursors.Default)
						{
							Cursor = Cursors.Default;
						}
					}
					else if( item == CAMEditor.s_pointToolBoxItem )
					{
						Point p1 = new Point(e.X, e.Y);
						PointF p = _plPosition.GetGraph( 0 ).GetAxisSystem().RealToVirtual( p1, _plPosition );
						ICAMObject co = _editor.GetCAMObject( false);

						//  endpoints cant be added
						if( co != null && co.Dimension.dMasterStart <= p.X && co.Dimension.dMasterEnd >= p.X && co.Dimension.dSlaveStart <= p.Y && co.Dimension.dSlaveEnd >= p.Y )
						{														
							Cursor = Cursors.Cross;
						}						
						else
						{							
							Cursor = Cursors.Default;
						}
					}
				}

				if ( _iMouseDragState != 0 )
				{
					_bUpdatingGraph = true;
					UpdateGraphWithActualPosition( e.X, e.Y );
				}
				// The flag is cleared on every move, so it only covers the
				// UpdateGraphWithActualPosition call above.
				_bUpdatingGraph = false;
			}
		}

		//  gets the position object at the given position
		//	p			position (mouse)
		//	co			camobject			
		private object ObjectWithPosition(Point p, ICAMObject co)
		{
			// Hit-testing works from the mouse's master position: the closest point is taken
			// first, then the segment containing that position.
			PointF realPoint = _plPosition.GetGraph( 0 ).GetAxisSystem().RealToVirtual( p, _plPosition );
			
			ICAMPoint2 referenceCop = co.GetClosestPoint( realPoint.X ) as ICAMPoint2;
			ICAMSegment referenceSegP = co.GetSegmentWithPoint( realPoint.X );

			// Both tests run only if the closest point is an ICAMPoint2 with editable Y and the
			// axis system offers VirtualToReal; otherwise null is returned even over a segment.
			if( referenceCop != null && referenceCop.IsYEditable )
			{
				// calculate distance
				AxisSystemInterface axis = _plPosition.GetGraph( 0 ).GetAxisSystem();
				if (axis  is AxisSystemInterface2 )
				{
					AxisSystemInterface2 axis2 = (AxisSystemInterface2) axis;
				
					PointF test = new PointF( (float)referenceCop.X, (float)referenceCop.Y );
					PointF test2 = axis2.VirtualToReal( test, _plPosition);
					// Point hit means a squared pixel distance under 25, so within 5 px: a point
					// drawn at (100,50) is hit from (103,53), 9 + 9 = 18, but not from (104,54),
					// 16 + 16 = 32.
					if( System.Math.Pow( (double)( test2.X - p.X ), 2 ) + System.Math.Pow( (double)( test2.Y - p.Y ), 2 ) < 25 )
					{
						return referenceCop;
					}
					// in case of neither Point2 nor Point with position cop==null
					if( referenceSegP != null )
					{
						// 5px precision of clicking
						float fY = (float) referenceSegP.GetY( realPoint.X );
						// Segment hit maps the curve value at the mouse's master position back to
						// pixels and compares only the vertical distance, which must be under 5
						// px.
						PointF test3 = new PointF( (float)realPoint.X, fY);
						PointF test4 = axis2.VirtualToReal( test3, _plPosition);
						if( System.Math.Abs( test4.Y - p.Y ) < 5  )
						{					
							return referenceSegP;
						}
					}
				}
			}
			return null;
		}

		private void eh_plPosition_MouseUp(object sender, MouseEventArgs e)
		{
			// A release more than 300 ms after the press applies the final mouse position once
			// more; a quicker release leaves the point as the moves left it. The drag state is
			// reset either way.
			TimeSpan differenceInTime = (DateTime.Now - _dtTimeClick);
			if ( e.Button == MouseButtons.Left  && differenceInTime.TotalMilliseconds > 300 && _iMouseDragState != 0 )
			{
				UpdateGraphWithActualPosition( e.X, e.Y);				
			}
			_iMouseDragState = 0;
			this.Cursor = System.Windows.Forms.Cursors.Default;
		}

		/// <summary>
		/// Applies a mouse position to the selected point while the pointer tool is active: the
		/// selection is cloned, given the new X and a clamped Y, and written back at its index
		/// before all plots are rebuilt.
		/// </summary>
		private void UpdateGraphWithActualPosition(int X, int Y)
		{			
			IToolBoxItem item = _editor.SelectedToolBoxItem;
			if ( _editor.Selection != null && _editor.Selection is ICAMPoint && item == CAMEditor.s_pointerToolBoxItem )
			{
				Point p1 = new Point(X, Y);
				PointF p = _plPosition.GetGraph( 0 ).GetAxisSystem().RealToVirtual( p1, _plPosition );
				ICAMPoint pNew = (ICAMPoint) ((ICAMPoint) _editor.Selection ).Clone();
				ICAMObject co = _editor.GetCAMObject( true );

				if( pNew != null && co != null )
				{
					// Only the first step of a drag, state 1, saves an undo copy and moves to
					// state 2, so a drag saves its undo copy once, before its first change.
					if( _iMouseDragState == 1 )
					{
						_iMouseDragState = 2;
						_editor.SaveCAMForUndo( co );
					}
					pNew.X = p.X;
					// Clamped to plus or minus 1e10: a mouse position that maps to 3e12 stores
					// 1e10.
					pNew.Y = System.Math.Min( 10000000000, System.Math.Max ( -10000000000, p.Y) );
					// The index is looked up with the old selection before ModifyPoint replaces
					// it, and Selection is then read back from that index so later Equals checks
					// find the stored point.
					int i = co.GetIndexOfPoint((ICAMPoint)_editor.Selection);
					co.ModifyPoint(i, pNew);
					_editor.Selection = co.GetPoint(i);
				}
				UpdateObject();				
			}
		}

		
		// Event handler for MouseDown
		private void eh_plVelocity_MouseDown(object sender, MouseEventArgs e)
		{
			IToolBoxItem item = _editor.SelectedToolBoxItem;
			if ( e.Button == MouseButtons.Left )
			{									
				bool clicked = true;
				if (item == CAMEditor.s_pointerToolBoxItem)
				{
					_dtTimeClick = DateTime.Now;
					ICAMObject co = _editor.GetCAMObject( false);

					// Same flow as the position plot, hit-testing velocity values and requiring
					// IsVEditable for a drag.
					object obj = ObjectWithVelocity(new Point(e.X, e.Y), co);					
					if ( obj is ICAMPoint ) 
					{										
						_editor.Selection = obj;
						clicked = false;
						ICAMPoint2 p2 = obj as ICAMPoint2;

						if ( p2 == null || p2.IsVEditable )
						{
							_iMouseDragState = 1;
							Cursor = Cursors.Cross;
						}
					}
					else if ( obj is ICAMSegment)
					{
						_editor.Selection = obj;
						clicked = false;
					}

				}
				if ( clicked ) 
				{
					_editor.Selection = null;
				}
			}
		}

		private void eh_plVelocity_MouseClick(object sender, MouseEventArgs e)
		{
			IToolBoxItem item = _editor.SelectedToolBoxItem;
			// A point is inserted wherever the click lands, with slave value 0 and the clicked
			// value as its velocity.
			if ( e.Button == MouseButtons.Left && item == CAMEditor.s_pointToolBoxItem )
			{
				_editor.Selection = null;
				Point p1 = new Point(e.X, e.Y);
				PointF p = _plVelocity.GetGraph( 0 ).GetAxisSystem().RealToVirtual (p1, _plVelocity );
				ICAMObject co = _editor.GetCAMObject( true );

				if( co != null )
				{				
					_editor.SaveCAMForUndo( co );
					co.InsertPoint(p.X, 0, p.Y, 0, 0);
					_editor.ResetToolBox();				
				}
				UpdateObject();
			}
		}

		private void eh_plVelocity_MouseMove(object sender, MouseEventArgs e)
		{
			// just cursor
			if( _bUpdatingGraph == false)
			{
				if ( _iMouseDragState == 0)
				{					
					IToolBoxItem item = _editor.SelectedToolBoxItem;
					if( item == CAMEditor.s_pointerToolBoxItem )
					{						
						Point p1 = new Point(e.X, e.Y);
						ICAMObject co = _editor.GetCAMObject( false);

						if( co != null && ObjectWithVelocity( p1, co ) != null )
						{
							Cursor = _cursorFinger;
						}
						else if( Cursor != Cursors.Default)
						{
							Cursor = Cursors.Default;
						}
					}
					else if( item == CAMEditor.s_pointToolBoxItem )
					{
						Point p1 = new Point(e.X, e.Y);
						PointF p = _plVelocity.GetGraph( 0 ).GetAxisSystem().RealToVirtual( p1, _plVelocity );
						ICAMObject co = _editor.GetCAMObject( false);

						//  endpoints cant be added
						if( co != null && co.Dimension.dMasterStart <= p.X && co.Dimension.dMasterEnd >= p.X )
						{														
							// Only the master range decides the cross cursor on this plot.
							Cursor = Cursors.Cross;
						}						
						else
						{							
							Cursor = Cursors.Default;
						}
					}
				}

				if ( _iMouseDragState != 0 )
				{
					_bUpdatingGraph = true;
					UpdateGraphWithActualVelocity( e.X, e.Y );
				}
				_bUpdatingGraph = false;
			}
		}

		private object ObjectWithVelocity(Point p, ICAMObject co)
		{
			PointF realPoint = _plVelocity.GetGraph( 0 ).GetAxisSystem().RealToVirtual( p, _plVelocity );
			
			ICAMPoint2 referenceCop = co.GetClosestPoint( realPoint.X ) as ICAMPoint2;
			ICAMSegment referenceSegP = co.GetSegmentWithPoint( realPoint.X );

			if( referenceCop != null && referenceCop.IsVEditable )
			{
				// calculate distance
				AxisSystemInterface axis = _plVelocity.GetGraph( 0 ).GetAxisSystem();
				if (axis  is AxisSystemInterface2 )
				{
					AxisSystemInterface2 axis2 = (AxisSystemInterface2) axis;

					// Same hit test as ObjectWithPosition on the velocity plot, with the point's V
					// and the segment's GetV in place of Y.
					PointF test = new PointF( (float)referenceCop.X, (float)referenceCop.V );
					PointF test2 = axis2.VirtualToReal( test, _plVelocity);
					if( System.Math.Pow( (double)( test2.X - p.X ), 2 ) + System.Math.Pow( (double)( test2.Y - p.Y ), 2 ) < 25 )
					{
						return referenceCop;
					}
					// in case of neither Point2 nor Point with position cop==null
					if( referenceSegP != null )
					{
						// 5px precision of clicking
						float fY = (float) referenceSegP.GetV( realPoint.X );
						PointF test3 = new PointF( (float)realPoint.X, fY);
						PointF test4 = axis2.VirtualToReal( test3, _plVelocity);
						if( System.Math.Abs( test4.Y - p.Y ) < 5  )
						{					
							return referenceSegP;
						}
					}
				}
			}
			return null;
		}

		private void eh_plVelocity_MouseUp(object sender, MouseEventArgs e)
		{
			TimeSpan differenceInTime = (DateTime.Now - _dtTimeClick);
			if ( e.Button == MouseButtons.Left  && differenceInTime.TotalMilliseconds > 300 && _iMouseDragState != 0 )
			{
				UpdateGraphWithActualVelocity( e.X, e.Y);				
			}
			// Ends the drag; unlike the position plot's release, the cursor is left as it is.
			_iMouseDragState = 0;
		}

		private void UpdateGraphWithActualVelocity(int X, int Y)
		{			
			IToolBoxItem item = _editor.SelectedToolBoxItem;
			if ( _editor.Selection != null && _editor.Selection is ICAMPoint && item == CAMEditor.s_pointerToolBoxItem )
			{
				Point p1 = new Point(X, Y);
				PointF p = _plVelocity.GetGraph( 0 ).GetAxisSystem().RealToVirtual( p1, _plVelocity );
				ICAMPoint pNew = (ICAMPoint) ((ICAMPoint) _editor.Selection ).Clone();
				ICAMObject co = _editor.GetCAMObject( true );

				if( pNew != null && co != null )
				{
					if( _iMouseDragState == 1 )
					{
						_iMouseDragState = 2;
						_editor.SaveCAMForUndo( co );
					}
					pNew.X = p.X;
					// Only X and V change on a velocity drag; Y, A and J keep their cloned values.
					pNew.V = System.Math.Min( 10000000000, System.Math.Max(-10000000000, p.Y) );
					int i = co.GetIndexOfPoint((ICAMPoint)_editor.Selection);
					co.ModifyPoint(i, pNew);
					_editor.Selection = co.GetPoint(i);
				}
				UpdateObject();				
			}
		}
		// Event handler for MouseDown
		private void eh_plAcceleration_MouseDown(object sender, MouseEventArgs e)
		{
			IToolBoxItem item = _editor.SelectedToolBoxItem;
			if ( e.Button == MouseButtons.Left )
			{									
				bool clicked = true;
				if (item == CAMEditor.s_pointerToolBoxItem)
				{
					_dtTimeClick = DateTime.Now;
					ICAMObject co = _editor.GetCAMObject( false);

					// Same flow again for acceleration values, requiring IsAEditable for a drag.
					object obj = ObjectWithAcceleration(new Point(e.X, e.Y), co);					
					if ( obj is ICAMPoint ) 
					{										
						_editor.Selection = obj;
						clicked = false;
						ICAMPoint2 p2 = obj as ICAMPoint2;

						if ( p2 == null || p2.IsAEditable )
						{
							_iMouseDragState = 1;
							Cursor = Cursors.Cross;
						}
					}
					else if ( obj is ICAMSegment)
					{
						_editor.Selection = obj;
						clicked = false;
					}

				}
				if ( clicked ) 
				{
					_editor.Selection = null;
				}
			}
		}

		private void eh_plAcceleration_MouseClick(object sender, MouseEventArgs e)
		{
			IToolBoxItem item = _editor.SelectedToolBoxItem;
			if ( e.Button == MouseButtons.Left && item == CAMEditor.s_pointToolBoxItem )
			{
				_editor.Selection = null;
				Point p1 = new Point(e.X, e.Y);
				PointF p = _plAcceleration.GetGraph( 0 ).GetAxisSystem().RealToVirtual (p1, _plAcceleration );
				ICAMObject co = _editor.GetCAMObject( true );

				if( co != null )
				{				
					_editor.SaveCAMForUndo( co );
					// The clicked value becomes the acceleration, the fourth argument, with slave
					// value and the others 0.
					co.InsertPoint(p.X, 0, 0, p.Y, 0);
					_editor.ResetToolBox();				
				}
				UpdateObject();
			}
		}

		private void eh_plAcceleration_MouseMove(object sender, MouseEventArgs e)
		{
			// just cursor
			if( _bUpdatingGraph == false)
			{
				if ( _iMouseDragState == 0)
				{					
					IToolBoxItem item = _editor.SelectedToolBoxItem;
					if( item == CAMEditor.s_pointerToolBoxItem )
					{						
						Point p1 = new Point(e.X, e.Y);
						ICAMObject co = _editor.GetCAMObject( false);

						if( co != null && ObjectWithAcceleration( p1, co ) != null )
						{
							Cursor = _cursorFinger;
						}
						else if( Cursor != Cursors.Default)
						{
							Cursor = Cursors.Default;
						}
					}
					else if( item == CAMEditor.s_pointToolBoxItem )
					{
						Point p1 = new Point(e.X, e.Y);
						PointF p = _plAcceleration.GetGraph( 0 ).GetAxisSystem().RealToVirtual( p1, _plAcceleration );
						ICAMObject co = _editor.GetCAMObject( false);

						//  endpoints cant be added
						if( co != null && co.Dimension.dMasterStart <= p.X && co.Dimension.dMasterEnd >= p.X )
						{														
							Cursor = Cursors.Cross;
						}						
						else
						{							
							Cursor = Cursors.Default;
						}
					}
				}

				if ( _iMouseDragState != 0 )
				{
					_bUpdatingGraph = true;
					UpdateGraphWithActualAcceleration( e.X, e.Y );
				}
				_bUpdatingGraph = false;
			}
		}

		private object ObjectWithAcceleration(Point p, ICAMObject co)
		{
			PointF realPoint = _plAcceleration.GetGraph( 0 ).GetAxisSystem().RealToVirtual( p, _plAcceleration );
			
			ICAMPoint2 referenceCop = co.GetClosestPoint( realPoint.X ) as ICAMPoint2;
			ICAMSegment referenceSegP = co.GetSegmentWithPoint( realPoint.X );

			if( referenceCop != null && referenceCop.IsAEditable )
			{
				// calculate distance
				AxisSystemInterface axis = _plAcceleration.GetGraph( 0 ).GetAxisSystem();
				if (axis  is AxisSystemInterface2 )
				{
					AxisSystemInterface2 axis2 = (AxisSystemInterface2) axis;

					// Acceleration hit test, using the point's A and the segment's GetA.
					PointF test = new PointF( (float)referenceCop.X, (float)referenceCop.A );
					PointF test2 = axis2.VirtualToReal( test, _plAcceleration);
					if( System.Math.Pow( (double)( test2.X - p.X ), 2 ) + System.Math.Pow( (double)( test2.Y - p.Y ), 2 ) < 25 )
					{
						return referenceCop;
					}
					// in case of neither Point2 nor Point with position cop==null
					if( referenceSegP != null )
					{
						// 5px precision of clicking
						float fY = (float) referenceSegP.GetA( realPoint.X );
						PointF test3 = new PointF( (float)realPoint.X, fY);
						PointF test4 = axis2.VirtualToReal( test3, _plAcceleration);
						if( System.Math.Abs( test4.Y - p.Y ) < 5  )
						{					
							return referenceSegP;
						}
					}
				}
			}
			return null;
		}

		private void eh_plAcceleration_MouseUp(object sender, MouseEventArgs e)
		{
			TimeSpan differenceInTime = (DateTime.Now - _dtTimeClick);
			if ( e.Button == MouseButtons.Left  && differenceInTime.TotalMilliseconds > 300 && _iMouseDragState != 0 )
			{
				UpdateGraphWithActualAcceleration( e.X, e.Y);				
			}
			_iMouseDragState = 0;
		}

		private void UpdateGraphWithActualAcceleration(int X, int Y)
		{			
			IToolBoxItem item = _editor.SelectedToolBoxItem;
			if ( _editor.Selection != null && _editor.Selection is ICAMPoint && item == CAMEditor.s_pointerToolBoxItem )
			{
				Point p1 = new Point(X, Y);
				PointF p = _plAcceleration.GetGraph( 0 ).GetAxisSystem().RealToVirtual( p1, _plAcceleration );
				ICAMPoint pNew = (ICAMPoint) ((ICAMPoint) _editor.Selection ).Clone();
				ICAMObject co = _editor.GetCAMObject( true );

				if( pNew != null && co != null )
				{
					if( _iMouseDragState == 1 )
					{
						_iMouseDragState = 2;
						_editor.SaveCAMForUndo( co );
					}
					pNew.X = p.X;
					// Same clamp as for position, applied to A; Y, V and J keep their cloned
					// values.
					pNew.A = System.Math.Min( 10000000000, System.Math.Max(-10000000000,p.Y) );
					int i = co.GetIndexOfPoint((ICAMPoint)_editor.Selection);
					co.ModifyPoint(i, pNew);
					_editor.Selection = co.GetPoint(i);
				}
				UpdateObject();				
			}
		}
		// Event handler for MouseDown
		private void eh_plJerk_MouseDown(object sender, MouseEventArgs e)
		{
			IToolBoxItem item = _editor.SelectedToolBoxItem;
			if ( e.Button == MouseButtons.Left )
			{									
				bool clicked = true;
				if (item == CAMEditor.s_pointerToolBoxItem)
				{
					_dtTimeClick = DateTime.Now;
					Point p1 = new Point(e.X, e.Y);
					PointF p = _plJerk.GetGraph( 0 ).GetAxisSystem().RealToVirtual( p1, _plJerk );
					ICAMObject co = _editor.GetCAMObject( false);

					// Jerk plot press: same flow with the jerk hit test, requiring IsJEditable for
					// a drag.
					object obj = ObjectWithJerk(new Point(e.X, e.Y), co);					
					if ( obj is ICAMPoint ) 
					{										
						_editor.Selection = obj;
						clicked = false;
						ICAMPoint2 p2 = obj as ICAMPoint2;

						if ( p2 == null || p2.IsJEditable )
						{
							_iMouseDragState = 1;
							Cursor = Cursors.Cross;
						}
					}
					else if ( obj is ICAMSegment)
					{
						_editor.Selection = obj;
						clicked = false;
					}

				}
				if ( clicked ) 
				{
					_editor.Selection = null;
				}
			}
		}

		private void eh_plJerk_MouseClick(object sender, MouseEventArgs e)
		{
			IToolBoxItem item = _editor.SelectedToolBoxItem;
			if ( e.Button == MouseButtons.Left && item == CAMEditor.s_pointToolBoxItem )
			{
				_editor.Selection = null;
				Point p1 = new Point(e.X, e.Y);
				PointF p = _plJerk.GetGraph( 0 ).GetAxisSystem().RealToVirtual (p1, _plJerk );
				ICAMObject co = _editor.GetCAMObject( true );

				if( co != null )
				{				
					_editor.SaveCAMForUndo( co );
					// The clicked value becomes the jerk, the last argument, with slave value and
					// the others 0.
					co.InsertPoint(p.X, 0, 0, 0, p.Y);
					_editor.ResetToolBox();				
				}
				UpdateObject();
			}
		}

		private void eh_plJerk_MouseMove(object sender, MouseEventArgs e)
		{
			// just cursor
			if( _bUpdatingGraph == false)
			{
				if ( _iMouseDragState == 0)
				{					
					IToolBoxItem item = _editor.SelectedToolBoxItem;
					if( item == CAMEditor.s_pointerToolBoxItem )
					{						
						Point p1 = new Point(e.X, e.Y);
						ICAMObject co = _editor.GetCAMObject( false);

						if( co != null && ObjectWithJerk( p1, co ) != null )
						{
							Cursor = _cursorFinger;
						}
						else if( Cursor != Cursors.Default)
						{
							Cursor = Cursors.Default;
						}
					}
					else if( item == CAMEditor.s_pointToolBoxItem )
					{
						Point p1 = new Point(e.X, e.Y);
						PointF p = _plJerk.GetGraph( 0 ).GetAxisSystem().RealToVirtual( p1, _plJerk );
						ICAMObject co = _editor.GetCAMObject( false);

						//  endpoints cant be added
						if( co != null && co.Dimension.dMasterStart <= p.X && co.Dimension.dMasterEnd >= p.X )
						{														
							Cursor = Cursors.Cross;
						}						
						else
						{							
							Cursor = Cursors.Default;
						}
					}
				}

				if ( _iMouseDragState != 0 )
				{
					_bUpdatingGraph = true;
					UpdateGraphWithActualJerk( e.X, e.Y );
				}
				_bUpdatingGraph = false;
			}
		}

		private Object ObjectWithJerk(Point p, ICAMObject co)
		{
			PointF realPoint = _plJerk.GetGraph( 0 ).GetAxisSystem().RealToVirtual( p, _plJerk );
			
			ICAMPoint2 referenceCop = co.GetClosestPoint( realPoint.X ) as ICAMPoint2;
			ICAMSegment referenceSegP = co.GetSegmentWithPoint( realPoint.X );

			if( referenceCop != null && referenceCop.IsJEditable )
			{
				// calculate distance
				AxisSystemInterface axis = _plJerk.GetGraph( 0 ).GetAxisSystem();
				if (axis  is AxisSystemInterface2 )
				{
					AxisSystemInterface2 axis2 = (AxisSystemInterface2) axis;

					// Jerk hit test, using the point's J and the segment's GetJ.
					PointF test = new PointF( (float)referenceCop.X, (float)referenceCop.J );
					PointF test2 = axis2.VirtualToReal( test, _plJerk);
					if( System.Math.Pow( (double)( test2.X - p.X ), 2 ) + System.Math.Pow( (double)( test2.Y - p.Y ), 2 ) < 25 )
					{
						return referenceCop;
					}
					// in case of neither Point2 nor Point with position cop==null
					if( referenceSegP != null )
					{
						// 5px precision of clicking
						float fY = (float) referenceSegP.GetJ( realPoint.X );
						PointF test3 = new PointF( (float)realPoint.X, fY);
						PointF test4 = axis2.VirtualToReal( test3, _plJerk);
						if( System.Math.Abs( test4.Y - p.Y ) < 5  )
						{					
							return referenceSegP;
						}
					}
				}
			}
			return null;
		}

		private void eh_plJerk_MouseUp(object sender, MouseEventArgs e)
		{
			TimeSpan differenceInTime = (DateTime.Now - _dtTimeClick);
			// Release handling matches the velocity plot: a late release reapplies the position,
			// the drag state resets and the cursor stays.
			if ( e.Button == MouseButtons.Left  && differenceInTime.TotalMilliseconds > 300 && _iMouseDragState != 0 )
			{
				UpdateGraphWithActualJerk( e.X, e.Y);				
			}
			_iMouseDragState = 0;
		}

		private void UpdateGraphWithActualJerk(int X, int Y)
		{			
			IToolBoxItem item = _editor.SelectedToolBoxItem;
			if ( _editor.Selection != null && _editor.Selection is ICAMPoint && item == CAMEditor.s_pointerToolBoxItem )
			{
				Point p1 = new Point(X, Y);
				PointF p = _plJerk.GetGraph( 0 ).GetAxisSystem().RealToVirtual( p1, _plJerk );
				ICAMPoint pNew = (ICAMPoint) ((ICAMPoint) _editor.Selection ).Clone();
				ICAMObject co = _editor.GetCAMObject( true );

				if( pNew != null && co != null )
				{
					if( _iMouseDragState == 1 )
					{
						_iMouseDragState = 2;
						_editor.SaveCAMForUndo( co );
					}
					pNew.X = p.X;
					// Only X and J change on a jerk drag, with J clamped to plus or minus 1e10.
					pNew.J = System.Math.Min( 10000000000, System.Math.Max(-10000000000,p.Y) );
					int i = co.GetIndexOfPoint((ICAMPoint)_editor.Selection);
					co.ModifyPoint(i, pNew);
					_editor.Selection = co.GetPoint(i);
				}
				UpdateObject();				
			}
		}
		#endregion
	}
}
