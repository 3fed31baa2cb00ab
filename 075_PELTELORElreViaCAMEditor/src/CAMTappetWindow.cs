/*
 * Hosts a CAMTappetControl and turns mouse input on it into tappet edits. With the pointer tool,
 * pressing a tappet selects it and starts a drag, and pressing one of four markers around it
 * toggles a pass flag. With the tappet tool, a click inside a row inserts a tappet, first creating
 * the track if the row is the empty one. Each edit saves undo state, changes the object from
 * GetCAMObject(true) and refreshes the control. UpdateObject re-reads the displayed object into
 * _cam, which every pixel-to-position mapping here divides by.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.CAMObject;
using PELTELOR.ElreVia.ToolBox;

namespace PELTELOR.ElreVia.CAMEditor
{

	public class CAMTappetWindow : UserControl
	{
    	private System.ComponentModel.IContainer components = null;

		private CAMTappetControl _TappetControl;
		private CAMEditor _editor;
		private ICAMObject2 _cam;

		/// <summary>
		/// Time of the most recent hit test, set by both eh_MouseDown and IsMouseOnObject;
		/// eh_MouseUp measures from it.
		/// </summary>
		private DateTime _dtTimeClick;
		/// <summary>
		/// 0 idle, 1 pressed on a tappet centre, 2 dragging with undo already saved.
		/// </summary>
		private int _iMouseDragState;
    	/// <summary>
    	/// Guards eh_MouseMove against re-entry while a drag step refreshes the control.
    	/// </summary>
    	private bool _bUpdatingGraph=false;
    	
        public const int MAXIMUMTAPPETIDS = 100;
        
		private Cursor _cursorFinger;
		
		public CAMTappetWindow(CAMEditor editor)
		{
			_editor=editor;
			
			_cursorFinger = SystemInstances.Engine.ResourceManager.GetCursor(GetType(), "PELTELOR.ElreVia.CAMEditor.Resources.Hand.cur");
			
			InitializeComponent();
			// Attached after InitializeComponent, which creates _TappetControl; each resize
			// rebuilds the rows so their widths follow the panel.
			_TappetControl.Resize += new EventHandler(TappetControlResized);
		}
		
		private void InitializeComponent()
		{
            this._TappetControl = new PELTELOR.ElreVia.CAMEditor.CAMTappetControl(_editor);
            this._TappetControl.AutoSize = true;
            this._TappetControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._TappetControl.Location = new System.Drawing.Point(0, 0);
            this._TappetControl.Name = "_TappetControl";
            this._TappetControl.Size = new System.Drawing.Size(400, 150);
            this._TappetControl.TabIndex = 0;
            this._TappetControl.MouseClick += new System.Windows.Forms.MouseEventHandler(this.eh_MouseClick);
            this._TappetControl.MouseUp += new System.Windows.Forms.MouseEventHandler(this.eh_MouseUp);
            this._TappetControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.eh_MouseDown);
            this._TappetControl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.eh_MouseMove);
            this.Controls.Add(this._TappetControl);
            this.Name = "CamTappetWindow";
            this.Size = new System.Drawing.Size(400, 418);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}
		private void eh_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)       
				return;
				
			// Only the pointer tool selects, drags or toggles flags; inserting is handled in
			// eh_MouseClick.
			IToolBoxItem toolBoxItem = _editor.SelectedToolBoxItem;

			if (toolBoxItem != CAMEditor.s_pointerToolBoxItem)
				return;

			TappetTrackDisplayConfig ttdConfig = null;

			// The loop assigns before testing, so with no hit ttdConfig ends as the last row
			// enumerated; it is null only when there are no rows.
			foreach (TappetTrackDisplayConfig track in _TappetControl.Tracks.Values)
			{
				ttdConfig = (TappetTrackDisplayConfig)track;
				if (ttdConfig.PaintArea.Contains(e.X, e.Y))
				{
					break;
				}
			}
			if (ttdConfig == null)
				return;
							
			ICAMTappetTrack sourceTrack = ttdConfig.CAMTappetTrack;
			// The empty trailing row has no track and nothing to hit.
			if (sourceTrack == null)
				return ;

			Rectangle paintArea = ttdConfig.PanelRect;

			for(int j=0;j<sourceTrack.NumberOfTappets;j++)
			{
				ICAMTappet tappet = sourceTrack.GetTappet(j);
				ICAMTappet tappetModified = null;
				
				// Tappet centre: the row's panel rectangle is inset by TAPPETSIZE on each side and
				// tappet.X is scaled from the master range; with panel X 0, width 340, TAPPETSIZE
				// 20 and range 0 to 360, a tappet at 180 sits at 20 + 300*180/360 = 170.
				int iX = paintArea.X+Common.TAPPETSIZE+(int)( ((paintArea.Width-2*Common.TAPPETSIZE) * (tappet.X-_cam.Dimension.dMasterStart)) / (_cam.Dimension.dMasterEnd-_cam.Dimension.dMasterStart));
				int iY = paintArea.Y + (int)(paintArea.Height/2);
								
				// The four flag markers sit diagonally from the centre at this offset on both
				// axes; a hit needs both distances under TAPPETARROWSIZE/2+1.
				int iOffsetMiddle = Common.TAPPETSIZE - Common.TAPPETARROWSIZE/2;
									
				_dtTimeClick = DateTime.Now;
				// A hit on the centre only selects the tappet and arms a drag; no copy is made and
				// nothing changes.
				if ( Math.Abs(iX-e.X) < Common.TAPPETARROWSIZE / 2+1 && Math.Abs(iY-e.Y) < Common.TAPPETARROWSIZE / 2+1 )
				{
					_editor.Selection = tappet;
					_TappetControl.Focus();
					_iMouseDragState=1;
					return;
				}
				// Lower right (screen y grows downward) toggles ignore on the positive pass;
				// below, lower left toggles negative ignore, upper right positive reset, upper
				// left negative reset. Each toggle clears the flag if set and sets it otherwise,
				// on a clone so ModifyTappet can swap old for new.
				if ( Math.Abs(iX+iOffsetMiddle-e.X) < Common.TAPPETARROWSIZE / 2+1	&& Math.Abs(iY+iOffsetMiddle-e.Y) < Common.TAPPETARROWSIZE / 2+1 )
				{
					tappetModified = (ICAMTappet)tappet.Clone();
					if ((tappetModified.PositivePass.ActionType & CAMTappetActionType.ignore) > 0)
						tappetModified.PositivePass.ActionType &= ~CAMTappetActionType.ignore;			
					else
						tappetModified.PositivePass.ActionType |= CAMTappetActionType.ignore;
				}
				if ( Math.Abs(iX-iOffsetMiddle-e.X) < Common.TAPPETARROWSIZE / 2+1 && Math.Abs(iY+iOffsetMiddle-e.Y) < Common.TAPPETARROWSIZE / 2+1 )
				{
					tappetModified = (ICAMTappet)tappet.Clone();
					if ((tappetModified.NegativePass.ActionType & CAMTappetActionType.ignore) > 0)
						tappetModified.NegativePass.ActionType &= ~CAMTappetActionType.ignore;			
					else
						tappetModified.NegativePass.ActionType |= CAMTappetActionType.ignore;
				}
				if ( Math.Abs(iX+iOffsetMiddle-e.X) < Common.TAPPETARROWSIZE / 2+1	&& Math.Abs(iY-iOffsetMiddle-e.Y) < Common.TAPPETARROWSIZE / 2+1 )
				{
					tappetModified = (ICAMTappet)tappet.Clone();
					if ((tappetModified.PositivePass.ActionType & CAMTappetActionType.reset) > 0)
						tappetModified.PositivePass.ActionType &= ~CAMTappetActionType.reset;			
					else
						tappetModified.PositivePass.ActionType |= CAMTappetActionType.reset;			
				}
				if ( Math.Abs(iX-iOffsetMiddle-e.X) < Common.TAPPETARROWSIZE / 2+1 && Math.Abs(iY-iOffsetMiddle-e.Y) < Common.TAPPETARROWSIZE / 2+1 )
				{
					tappetModified = (ICAMTappet)tappet.Clone();
					if ((tappetModified.NegativePass.ActionType & CAMTappetActionType.reset) > 0)
						tappetModified.NegativePass.ActionType &= ~CAMTappetActionType.reset;			
					else
						tappetModified.NegativePass.ActionType |= CAMTappetActionType.reset;
				}

				if (tappetModified!=null)
				{
         			// The track is looked up again by ID in camTarget, after undo is saved from
         			// that same object, so the change lands in the object returned for editing.
         			ICAMObject2 camTarget = _editor.GetCAMObject(true) as ICAMObject2;
        			_editor.SaveCAMForUndo(camTarget);
        			
        			
					camTarget.GetTappetTrackByID(sourceTrack.ID).ModifyTappet(tappet,tappetModified);
					_editor.Selection=tappetModified;
					_TappetControl.Focus();
					UpdateObject();
					return; 
				}
                else
                    _editor.Selection = null;
			
			}
		}
		
		/// <summary>
		/// Same geometry as eh_MouseDown but without changes; the nested absolute values test all
		/// four diagonal markers at once. Used to pick the hover cursor.
		/// </summary>
		private bool IsMouseOnObject(int X, int Y)
		{
			TappetTrackDisplayConfig ttdConfig = null;

			foreach (TappetTrackDisplayConfig track in _TappetControl.Tracks.Values)
			{
				ttdConfig = (TappetTrackDisplayConfig)track;
				if (ttdConfig.PaintArea.Contains(X, Y))
				{
					break;
				}
			}
			if (ttdConfig == null)
				return false;
							
			ICAMTappetTrack sourceTrack = ttdConfig.CAMTappetTrack;
			if (sourceTrack == null)
				return false ;

			Rectangle paintArea = ttdConfig.PanelRect;

			for(int j=0;j<sourceTrack.NumberOfTappets;j++)
			{
				ICAMTappet tappet = sourceTrack.GetTappet(j);
				
				int iX = paintArea.X+Common.TAPPETSIZE+(int)( ((paintArea.Width-2*Common.TAPPETSIZE) * (tappet.X-_cam.Dimension.dMasterStart)) / (_cam.Dimension.dMasterEnd-_cam.Dimension.dMasterStart));
				int iY = paintArea.Y + (int)(paintArea.Height/2);
								
				int iOffsetMiddle = Common.TAPPETSIZE - Common.TAPPETARROWSIZE/2;
									
				// Hovering refreshes _dtTimeClick as well, so the 300 ms test in eh_MouseUp counts
				// from the last hit test, not only from the press.
				_dtTimeClick = DateTime.Now;
				if ( Math.Abs(iX-X) < Common.TAPPETARROWSIZE/2+1 && Math.Abs(iY-Y) < Common.TAPPETARROWSIZE/2+1 )
				{
					return true;
				}
				
				if ( Math.Abs(Math.Abs(iX-X)-iOffsetMiddle) < Common.TAPPETARROWSIZE/2+1 && Math.Abs(Math.Abs(iY-Y)-iOffsetMiddle) < Common.TAPPETARROWSIZE/2+1 )
				{
					return true;
				}
			}
			
			return false;
		}

		
		private void eh_MouseMove(object sender, MouseEventArgs e)
		{
            if (_bUpdatingGraph)
                return;		
		
			// Only when idle does the cursor follow the tool; during a drag every move repositions
			// the selected tappet instead.
			if (_iMouseDragState == 0)
			{
				IToolBoxItem toolBoxItem = _editor.SelectedToolBoxItem;
	
				if (toolBoxItem == CAMEditor.s_pointerToolBoxItem)
				{
					if (IsMouseOnObject(e.X,e.Y))
						Cursor = _cursorFinger;
					else
						Cursor = Cursors.Default;
					return;
				}
	
				if (toolBoxItem == CAMEditor.s_tappetToolBoxItem)
				{
                    TappetTrackDisplayConfig ttdConfig = null;

                    foreach (TappetTrackDisplayConfig track in _TappetControl.Tracks.Values)
                    {
                        ttdConfig = (TappetTrackDisplayConfig)track;
                        if (ttdConfig.PaintArea.Contains(e.X, e.Y))
                        {
                            break;
                        }
                    }
                    Rectangle paintArea;
                    if (ttdConfig != null)
                    {
                        // Cross shows only over the inner part of a row, the same area where
                        // eh_MouseClick accepts an insert.
                        paintArea = ttdConfig.PanelRect;
                        paintArea.X += Common.TAPPETSIZE;
                        paintArea.Width -= 2 * Common.TAPPETSIZE;
                        if (paintArea.Contains(e.X, e.Y))
                            Cursor = Cursors.Cross;
                        else
                            Cursor = Cursors.Default;
                    }
                    else
                        Cursor = Cursors.Default;
				}
			
			}
			
			if (_iMouseDragState != 0)
			{
                _bUpdatingGraph = true;
				UpdateTappetWithActualPosition(e.X,e.Y);
				Cursor = Cursors.Cross;
                _bUpdatingGraph = false;
			}
		}
		
		private void eh_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A release within 300 ms of the last hit test skips the final reposition, so a quick
			// click on a tappet selects it without moving it.
			TimeSpan dt = DateTime.Now - _dtTimeClick;
			if (e.Button == MouseButtons.Left && dt.TotalMilliseconds > 300 && _iMouseDragState != 0)
				UpdateTappetWithActualPosition(e.X,e.Y);
				
			_iMouseDragState = 0;
		}
		
		/// <summary>
		/// Moves the selected tappet to the master position under X; Y only decides whether the
		/// point lies inside the row. The row is chosen by which track contains the selection, not
		/// by the mouse position.
		/// </summary>
		private void UpdateTappetWithActualPosition(int X, int Y)
		{
			IToolBoxItem toolBoxItem = _editor.SelectedToolBoxItem;

			if (_editor.Selection == null || !(_editor.Selection is ICAMTappet) ) return;

			if (toolBoxItem != CAMEditor.s_pointerToolBoxItem)
				return;

			TappetTrackDisplayConfig ttdConfig = null;

			foreach (TappetTrackDisplayConfig track in _TappetControl.Tracks.Values)
			{
				ttdConfig = (TappetTrackDisplayConfig)track;
				if( ttdConfig.CAMTappetTrack!=null && ttdConfig.CAMTappetTrack.GetIndexOfTappet((ICAMTappet)_editor.Selection) != -1)
					break;
			}
			if (ttdConfig == null)
				return;
							
			ICAMTappetTrack targetTrack = ttdConfig.CAMTappetTrack;

			Rectangle paintArea = ttdConfig.PanelRect;
			
			paintArea.X += Common.TAPPETSIZE;
			paintArea.Width -= 2 * Common.TAPPETSIZE;
			
			// Undo is saved once per drag, on the first move after the press.
			if (_iMouseDragState == 1)
			{
				_iMouseDragState = 2;
				_editor.SaveCAMForUndo(_cam);
			}
			
			ICAMObject2 camTarget = _editor.GetCAMObject(true) as ICAMObject2;
			if (camTarget==null)
				return;			
				
			// Points outside the inner area are ignored, so the tappet stays where it was last
			// placed.
			if (paintArea.Contains(X, Y))
			{
				ICAMTappet tappetNew = (ICAMTappet)((ICAMTappet)_editor.Selection).Clone();
				// Inverse of the drawing map: with inner X 20, width 300 and range 0 to 360, X 170
				// gives 150*360/300 = 180.
				tappetNew.X = ((X - paintArea.X) *  (_cam.Dimension.dMasterEnd-_cam.Dimension.dMasterStart)) / paintArea.Width + _cam.Dimension.dMasterStart;
				camTarget.GetTappetTrackByID(targetTrack.ID).ModifyTappet((ICAMTappet)_editor.Selection, tappetNew);
				_editor.Selection=tappetNew;
				_TappetControl.Focus();
                _TappetControl.UpdateObject(camTarget);
            }
		}

		private void eh_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)       
				return;
				
			IToolBoxItem toolBoxItem = _editor.SelectedToolBoxItem;

			if (toolBoxItem != CAMEditor.s_tappetToolBoxItem)
				return;

			TappetTrackDisplayConfig ttdConfig = null;

			foreach (TappetTrackDisplayConfig track in _TappetControl.Tracks.Values)
			{
				ttdConfig = (TappetTrackDisplayConfig)track;
				if (ttdConfig.PaintArea.Contains(e.X, e.Y))
				{
					break;
				}
			}
			if (ttdConfig == null)
				return;
							
			ICAMTappetTrack targetTrack = ttdConfig.CAMTappetTrack;

			Rectangle paintArea = ttdConfig.PanelRect;
			
			paintArea.X += Common.TAPPETSIZE;
			paintArea.Width -= 2 * Common.TAPPETSIZE;
			
			if (!paintArea.Contains(e.X, e.Y))
				return ;

			ICAMObject2 camTarget = _editor.GetCAMObject(true) as ICAMObject2;
			if (camTarget == null)
				return ;
				
        	// Undo is saved before both the possible track append and the insert.
        	_editor.SaveCAMForUndo(camTarget);

			if (targetTrack == null)
			{
				// The empty row has no track; one is appended with the ID shown in the row's text
				// box and then looked up again by that ID.
				if (camTarget.AppendTappetTrack((int)ttdConfig._tbTrackID.Value))
				{
					targetTrack = camTarget.GetTappetTrackByID((int)ttdConfig._tbTrackID.Value);
				}
			}
			else
				targetTrack = camTarget.GetTappetTrackByID(targetTrack.ID);
			
			if (targetTrack != null)
			{
				// InsertTappet returns the new tappet's index, which is used to select it.
				_editor.Selection = camTarget.GetTappetTrackByID(targetTrack.ID).GetTappet(targetTrack.InsertTappet((e.X - paintArea.X) *  (_cam.Dimension.dMasterEnd-_cam.Dimension.dMasterStart) / paintArea.Width + _cam.Dimension.dMasterStart));
				_TappetControl.Focus();
			}
			
			UpdateObject();
           _editor.ResetToolBox();


		}

		private void TappetControlResized(Object o, EventArgs e)
		{
			UpdateObject();
		}
		/// <summary>
		/// Re-reads the displayed object, skipping anything that is not ICAMObject2, and passes it
		/// to the control; _cam must be set before the mouse handlers map positions.
		/// </summary>
		public void UpdateObject()
		{
			ICAMObject cam = _editor.GetCAMObject(false) as ICAMObject2;
			if (cam == null || !(cam is ICAMObject2))
				return;

			ICAMObject2 cam2 = (ICAMObject2)cam;
			_TappetControl.UpdateObject(cam2);
			_cam = cam2;
		}
	}
}
