/*
 * Draws a master-position axis with a tick scale and stacks one display row per tappet track of a
 * CAM object, plus a trailing empty row used to add a new track. UpdateObject rebuilds the table
 * of rows, keyed by track ID, from the object. It keeps row objects whose IDs survive, creates new
 * rows, and adds each new row's ID text box as a child control. OnPaint draws the axis and then
 * asks each row to paint itself. _bUpdatingObject is set during a rebuild, so painting and nested
 * rebuilds are skipped until the table is consistent again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.CAMObject;
using PELTELOR.ElreVia.ToolBox;
using System.Drawing;

namespace PELTELOR.ElreVia.CAMEditor
{
    public class CAMTappetControl : Panel
    {
        /// <summary>
        /// Maps track ID to its TappetTrackDisplayConfig row; rebuilt by UpdateObject and read by
        /// the hosting window for hit tests.
        /// </summary>
        Hashtable _Tracks;         
        int _iDisplayedTracks;
        /// <summary>
        /// True while UpdateObject runs; makes OnPaint and re-entrant UpdateObject calls return at
        /// once.
        /// </summary>
        bool _bUpdatingObject;
        ICAMObject2 _cam;        
        private CAMEditor _editor;
        
        public CAMTappetControl(CAMEditor editor)
        {
            _iDisplayedTracks = 0;
            _bUpdatingObject = false;
            _Tracks = new Hashtable();   
            _cam=null;
            _editor=editor;                        
        }
        
        public Hashtable Tracks
        { 
            get { return _Tracks; }                      
        }
        
        protected override void OnPaint(PaintEventArgs e)
        {
            // Nothing is drawn before the first UpdateObject or while a rebuild is halfway done.
            if( _cam == null || _bUpdatingObject)
				return;
			
			Font font = new Font("Arial",8);

			double dTrackLength = _cam.Dimension.dMasterEnd - _cam.Dimension.dMasterStart;

			// Picks the first of 12, 10, 15, 9, 8 that divides the master range evenly, else 10;
			// e.g. a range of 360 gives 12 steps of 30, 45 gives 15 steps of 3, and 7 falls back
			// to 10 steps of 0.7.
			int iGridCount=10;
			if(dTrackLength/12%1==0)
				iGridCount=12;
			else if(dTrackLength/10%1==0)
				iGridCount=10;
			else if(dTrackLength/15%1==0)
				iGridCount=15;
			else if(dTrackLength/9%1==0)
				iGridCount=9;
			else if(dTrackLength/8%1==0)
				iGridCount=8;
					
			double dGridSize = dTrackLength/iGridCount;
			
			int iPictureLeft = Common.TAPPETTEXTWIDTH+5;
			int iPictureRight = this.Size.Width - 5;
			
			// Achse, Beschriftung
			e.Graphics.DrawLine(Pens.Black,iPictureLeft,Common.TAPPETTRACKHEIGHT-20,iPictureRight,Common.TAPPETTRACKHEIGHT-20);
			
			string sBAchse = "master position [u]";
			SizeF size = e.Graphics.MeasureString(sBAchse,font);
			e.Graphics.DrawString(sBAchse,font,Brushes.Black,this.Size.Width-7-size.Width,Common.TAPPETTRACKHEIGHT-24-size.Height);

			// Ticks are inset by TAPPETSIZE at both ends of the drawn axis line.
			iPictureLeft+=Common.TAPPETSIZE;
			iPictureRight-=Common.TAPPETSIZE;

			// Skala
			
			double dGrid = _cam.Dimension.dMasterStart;
			
			for(int i=0;i<=iGridCount;i++)
			{
				// Tick x = left + (value - start) / (end - start) * (right - left); with start 0,
				// end 360, left 100 and right 460, the value 90 lands at 190.
				e.Graphics.DrawLine(Pens.Black,
					iPictureLeft+(int)( (dGrid -_cam.Dimension.dMasterStart) / (_cam.Dimension.dMasterEnd - _cam.Dimension.dMasterStart)*(iPictureRight-iPictureLeft)),
					Common.TAPPETTRACKHEIGHT-23,
					iPictureLeft+(int)( (dGrid -_cam.Dimension.dMasterStart) / (_cam.Dimension.dMasterEnd - _cam.Dimension.dMasterStart)*(iPictureRight-iPictureLeft)),
					Common.TAPPETTRACKHEIGHT-17);
			
				string s = string.Format("{0}",Round(dGrid,dGridSize));
				SizeF txtsize = e.Graphics.MeasureString(s,font);			
				e.Graphics.DrawString(s,font,Brushes.Black,
					iPictureLeft+(int)((dGrid-_cam.Dimension.dMasterStart) / (_cam.Dimension.dMasterEnd - _cam.Dimension.dMasterStart) * (iPictureRight-iPictureLeft) - txtsize.Width/2),
					Common.TAPPETTRACKHEIGHT-2-txtsize.Height);
				
				// The grid value is accumulated by repeated addition, so Round trims floating
				// drift from the labels.
				dGrid += dGridSize;
			}
						
			foreach(TappetTrackDisplayConfig track in _Tracks.Values)
			{
				track.Paint(e);
			}
			font.Dispose();
        }
        
        /// <summary>
        /// Rounds d to one decimal place below the leading digit of dStepSize: a step of 30 gives
        /// iE 0 and whole numbers, 0.5 gives iE -2 and two decimals, 250 gives iE 1 and rounding to
        /// tens. Exponents outside -15..15 leave d unrounded, keeping the digit count within what
        /// Math.Round accepts.
        /// </summary>
        private double Round(double d,double dStepSize)
        {
        	int iE = (int)Math.Floor(Math.Log10(dStepSize))-1;
        	if(iE >=-15 && iE <=15)
        	{
        		if(iE<0)
        			d = Math.Round(d,-iE);
        		else
        			d = Math.Round(d/Math.Pow(10,iE),0) * Math.Pow(10,iE);
        	}
        	return d;
        }
                
		/// <summary>
		/// Rebuilds the rows for cam; passing null clears every row. Rows are laid out top to
		/// bottom starting one TAPPETTRACKHEIGHT down, below the axis band.
		/// </summary>
		public void UpdateObject(ICAMObject2 cam)
		{
            if (_bUpdatingObject)
                return;

            _bUpdatingObject = true;
			
            _cam = cam;
			
            Hashtable OldTracks = new Hashtable();
            // Hashtable.Clone is shallow, so row objects moved back into _Tracks stay the same
            // instances, and whatever remains in OldTracks afterwards is dropped.
            OldTracks = (Hashtable)_Tracks.Clone();
			
            _iDisplayedTracks = 0;
            _Tracks.Clear();

            if (cam != null)
            {
                int iTop = Common.TAPPETTRACKHEIGHT;

                // Runs one extra time, with i equal to NumberOfTappetTracks, to add the trailing
                // empty row.
                for (int i = 0; i <= cam.NumberOfTappetTracks; i++)
                {
                    int iTrackId = 0;
                    bool bIdIsOld = false;
                    if (i < cam.NumberOfTappetTracks)
                    {
                        iTrackId = cam.GetTappetTrack(i).ID;
                        bIdIsOld = OldTracks.ContainsKey(iTrackId);
                    }
                    else
                    {
                        // Lowest unused ID counting from 1: with tracks 1, 2 and 4 this yields 3;
                        // with 1, 2 and 3 it yields 4.
                        iTrackId = 1;
                        while (iTrackId <= cam.NumberOfTappetTracks + 1)
                        {
                            if (cam.GetTappetTrackByID(iTrackId) == null)
                                break;                                                            
                            iTrackId++;
                        }
                        TappetTrackDisplayConfig ttdTrack = (TappetTrackDisplayConfig)OldTracks[iTrackId];
                        // An old row with that ID is reused only if it was itself an empty row,
                        // not one that showed a real track.
                        if( ttdTrack != null )
                            bIdIsOld = (ttdTrack.CAMTappetTrack == null);
                    }
						
                    if (bIdIsOld)
                    {
                        _Tracks.Add(iTrackId, OldTracks[iTrackId]);
                        OldTracks.Remove(iTrackId);
                    }
                    else
                    {
                        // New rows get their ID text box added to this panel; reused rows already
                        // have it.
                        _Tracks.Add(iTrackId, new TappetTrackDisplayConfig(new Rectangle(0, iTop, this.Size.Width - 1, Common.TAPPETTRACKHEIGHT), iTrackId, cam,_editor));
                        this.Controls.Add(((TappetTrackDisplayConfig)_Tracks[iTrackId])._tbTrackID);
                    }
                    TappetTrackDisplayConfig tappettrack = (TappetTrackDisplayConfig)_Tracks[iTrackId];
						
                    _iDisplayedTracks++;

                    tappettrack.PaintArea = new Rectangle(0, iTop, this.Size.Width - 1, Common.TAPPETTRACKHEIGHT);
                    iTop += tappettrack.PaintArea.Height;

                    // Set on every pass so a reused row is flagged by its current role, real or
                    // empty.
                    tappettrack.EmptyTrack = (i == cam.NumberOfTappetTracks);
						
                }
				
   			}
                
            // Text boxes of rows that were not carried over are taken off the panel.
            foreach (TappetTrackDisplayConfig ttdTrack in OldTracks.Values)
                this.Controls.Remove(ttdTrack._tbTrackID);
			
            Select();
            
            _bUpdatingObject = false;
                					
			Invalidate();
		}
	}
}
