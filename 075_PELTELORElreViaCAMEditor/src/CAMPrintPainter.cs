/*
 * Prints a cam's position, velocity, acceleration and jerk curves as four plots, one plot per
 * PrintPage call. On the first call it reads the cam object from the editor, then builds and
 * scales four PlotLib instances. It fills each with a sampled curve plus the cam's defining
 * points, and the position plot also gets tappet positions. Later calls reuse those instances. The
 * _iCall counter is the shared state that picks which plot a call prints and tells the print
 * framework whether another page follows, so one instance handles one run of four page calls.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia._PlotLib;
using PELTELOR.ElreVia.CAMObject;
using PELTELOR.ElreVia.Core.Printing;

namespace PELTELOR.ElreVia.CAMEditor
{
	internal class CAMPrintPainter : IPrintPainterEx
	{
		/// <summary>
		/// Editor that supplies the cam object; it is read only on the first call.
		/// </summary>
		CAMEditor _ce;
		/// <summary>
		/// Plots built on the first call and kept, so later calls can print them on the following
		/// pages.
		/// </summary>
		PlotLib _plPosition;
		PlotLib _plVelocity;
		PlotLib _plAcceleration;
		PlotLib _plJerk;

		/// <summary>
		/// Number of PrintPage calls so far; values 0 to 3 select position, velocity, acceleration
		/// and jerk in that order.
		/// </summary>
		int _iCall;

		public CAMPrintPainter(CAMEditor ce)
		{
			_ce = ce;
			_iCall = 0;
		}

		/// <summary>
		/// Prints one plot per call and reports the whole page rectangle height as consumed.
		/// Returns true while plots remain, and false after the jerk plot or when the editor has no
		/// cam object.
		/// </summary>
		public bool PrintPage(IPrintContext ctx, out int nConsumedHeight)
		{
			Graphics g = ctx.Graphics;
			nConsumedHeight = 0;
			if(_iCall == 0)
			{
				Size s = ctx.ThisPageRect.Size;
				// Each plot is sized from a quarter of the page height minus 10; a 1000-high page
				// gives h = 240 and a plot height of 230.
				int h = s.Height / 4 - 10;
				ICAMObject2 camObject = (ICAMObject2)_ce.GetCAMObject(false);
				// Without a cam object nothing is built or printed, nConsumedHeight stays 0 and
				// _iCall stays 0.
				if(camObject == null)
					return false;

				_plPosition = new PlotLib();
				_plVelocity = new PlotLib();
				_plAcceleration = new PlotLib();
				_plJerk = new PlotLib();

				CAMGraphWindow.CreateStandardCAMPlotLibInstance(_plPosition);
				CAMGraphWindow.CreateStandardCAMPlotLibInstance(_plVelocity);
				CAMGraphWindow.CreateStandardCAMPlotLibInstance(_plAcceleration);
				CAMGraphWindow.CreateStandardCAMPlotLibInstance(_plJerk);

				_plPosition.Visible = true;
				_plVelocity.Visible = true;
				_plAcceleration.Visible = true;
				_plJerk.Visible = true;

				// Updates stay suspended while the plots are configured; the matching EndUpdate
				// calls run below, outside this block, on every call.
				_plPosition.BeginUpdate();
				_plVelocity.BeginUpdate();
				_plAcceleration.BeginUpdate();
				_plJerk.BeginUpdate();

				CAMGraphWindow.SetMasterScale(_plPosition, camObject.Dimension);
				double dMin, dMax;
				// The range is widened to include zero before rounding: a slave range of 10..50 is
				// rounded from 0..50, and -20..-5 from -20..0.
				CAMGraphWindow.Round(Math.Min(0, camObject.Dimension.dSlaveStart), Math.Max(0, camObject.Dimension.dSlaveEnd), out dMin, out dMax);
				CAMGraphWindow.SetSlaveScale(_plPosition, "slave position [u]", dMin, dMax);

				CAMGraphWindow.SetMasterScale(_plVelocity, camObject.Dimension);
				CAMGraphWindow.Round(Math.Min(0, camObject.MinVelocity), Math.Max(0, camObject.MaxVelocity), out dMin, out dMax);
				CAMGraphWindow.SetSlaveScale(_plVelocity, "slave velocity [u/u]", dMin, dMax);

				CAMGraphWindow.SetMasterScale(_plAcceleration, camObject.Dimension);
				CAMGraphWindow.Round(Math.Min(0, camObject.MinAcceleration), Math.Max(0, camObject.MaxAcceleration), out dMin, out dMax);
				CAMGraphWindow.SetSlaveScale(_plAcceleration, "slave acceleration [u/u²]", dMin, dMax);

				CAMGraphWindow.SetMasterScale(_plJerk, camObject.Dimension);
				CAMGraphWindow.Round(Math.Min(0, camObject.MinJerk), Math.Max(0, camObject.MaxJerk), out dMin, out dMax);
				CAMGraphWindow.SetSlaveScale(_plJerk, "slave jerk [u/u³]", dMin, dMax);

				_plPosition.Location = ctx.ThisPageRect.Location;
				_plPosition.Size = new Size(ctx.ThisPageRect.Size.Width, h - 10);
				// A product of zero or more means the slave range does not cross zero, as with 2
				// and 5 or 0 and 5. Then the first point's Y is h - 55. A crossing range such as
				// -2 and 5 (product -10) uses h - 5 instead. The other three plots repeat this
				// test on their own min and max.
				if(camObject.Dimension.dSlaveStart * camObject.Dimension.dSlaveEnd >= 0)
					_plPosition.ResizeView(new Point(_plPosition.Width - 80, h - 50 - 5), _plPosition.Width, h - 5, true);
				else
					_plPosition.ResizeView(new Point(_plPosition.Width - 80, h - 5), _plPosition.Width, h - 5, true);

				_plPosition.MoveView(new Point(_plPosition.Location.X + 40, _plPosition.Location.Y), _plPosition.Location.X, _plPosition.Location.Y);

				_plVelocity.Location = new Point(ctx.ThisPageRect.Location.X, ctx.ThisPageRect.Location.Y);
				_plVelocity.Size = new Size(ctx.ThisPageRect.Size.Width, h - 10);
				if(camObject.MaxVelocity * camObject.MinVelocity >= 0)
					_plVelocity.ResizeView(new Point(_plVelocity.Width - 80, h - 50 - 5), _plVelocity.Width, h - 5, true);
				else
					_plVelocity.ResizeView(new Point(_plVelocity.Width - 80, h - 5), _plVelocity.Width, h - 5, true);

				_plVelocity.MoveView(new Point(_plVelocity.Location.X + 40, _plVelocity.Location.Y), _plVelocity.Location.X, _plVelocity.Location.Y);

				_plAcceleration.Location = new Point(ctx.ThisPageRect.Location.X, ctx.ThisPageRect.Location.Y);
				_plAcceleration.Size = new Size(ctx.ThisPageRect.Size.Width, h - 10);
				if(camObject.MaxAcceleration * camObject.MinAcceleration >= 0)
					_plAcceleration.ResizeView(new Point(_plAcceleration.Width - 80, h - 50 - 5), _plAcceleration.Width, h - 5, true);
				else
					_plAcceleration.ResizeView(new Point(_plAcceleration.Width - 80, h - 5), _plAcceleration.Width, h - 5, true);

				_plAcceleration.MoveView(new Point(_plAcceleration.Location.X + 40, _plAcceleration.Location.Y), _plAcceleration.Location.X, _plAcceleration.Location.Y);

				_plJerk.Location = new Point(ctx.ThisPageRect.Location.X, ctx.ThisPageRect.Location.Y);
				_plJerk.Size = new Size(ctx.ThisPageRect.Size.Width, h - 10);
				if(camObject.MaxJerk * camObject.MinJerk >= 0)
					_plJerk.ResizeView(new Point(_plJerk.Width - 80, h - 50 - 5), _plJerk.Width, h - 5, true);
				else
					_plJerk.ResizeView(new Point(_plJerk.Width - 80, h - 5), _plJerk.Width, h - 5, true);

				// Unlike the other three plots, the jerk view is moved an extra 20 down in Y.
				_plJerk.MoveView(new Point(_plJerk.Location.X + 40, _plJerk.Location.Y + 20), _plJerk.Location.X, _plJerk.Location.Y);

				// Graph 0 of each plot is the sampled curve; the order of the AddGraph calls fixes
				// the graph indices that FillData uses below.
				_plPosition.ClearGraphList();
				GraphTypeConfigClass gtFunction = new GraphTypeConfigClass();
				gtFunction.pPen = new Pen(Color.Black);
				_plPosition.AddGraph(_plPosition.GetAxis(0), gtFunction);

				_plVelocity.ClearGraphList();
				GraphTypeConfigClass gtVelocity = new GraphTypeConfigClass();
				gtVelocity.pPen = new Pen(Color.Blue);
				_plVelocity.AddGraph(_plVelocity.GetAxis(0), gtVelocity);

				_plAcceleration.ClearGraphList();
				GraphTypeConfigClass gtAcceleration = new GraphTypeConfigClass();
				gtAcceleration.pPen = new Pen(Color.Green);
				_plAcceleration.AddGraph(_plAcceleration.GetAxis(0), gtAcceleration);

				_plJerk.ClearGraphList();
				GraphTypeConfigClass gtJerk = new GraphTypeConfigClass();
				gtJerk.pPen = new Pen(Color.Orange);
				_plJerk.AddGraph(_plJerk.GetAxis(0), gtJerk);

				Object[][] aTappetX = new Object[1][];
				Object[][] aTappetY = new Object[1][];

				int iTAnz = 0;
				// Tappets are counted over all tracks first, so the flat arrays can be sized
				// before they are filled.
				for(int i = 0; i < camObject.NumberOfTappetTracks; i++)
					iTAnz += camObject.GetTappetTrack(i).NumberOfTappets;

				aTappetX[0] = new Object[iTAnz];
				aTappetY[0] = new Object[iTAnz];

				int j = 0;
				for(int iTr = 0; iTr < camObject.NumberOfTappetTracks; iTr++)
				{
					ICAMTappetTrack tt = camObject.GetTappetTrack(iTr);
					for(int iT = 0;iT < tt.NumberOfTappets; iT++)
					{
						ICAMTappet t = tt.GetTappet(iT);
						aTappetX[0][j] = t.X;
						// Tappet Y is evaluated from the cam curve at the tappet's X rather than
						// read from the tappet.
						aTappetY[0][j] = camObject.CalcSlaveValue(t.X);
						j++;
					}
				}
				// The tappet graph is added only when tappets exist. It then becomes graph 1 of
				// the position plot and pushes the point graph to index 2.
				if(iTAnz > 0)
				{
					GraphTypeConfigClass gtTappet = new GraphTypeConfigClass();
					gtTappet.pPen = new Pen(Color.Gray);
					gtTappet.nType = PEN.TAB;
					_plPosition.AddGraph(_plPosition.GetAxis(0), gtTappet);
				}

				Object[][] aGridX = new Object[1][];
				Object[][] aGridY = new Object[1][];
				Object[][] aGridV = new Object[1][];
				Object[][] aGridJ = new Object[1][];
				Object[][] aGridA = new Object[1][];

				aGridX[0] = new Object[camObject.NumberOfPoints];
				aGridY[0] = new Object[camObject.NumberOfPoints];
				aGridV[0] = new Object[camObject.NumberOfPoints];
				aGridA[0] = new Object[camObject.NumberOfPoints];
				aGridJ[0] = new Object[camObject.NumberOfPoints];

				// Each defining point carries its own position, velocity, acceleration and jerk,
				// which become the point graphs of the four plots.
				for(int i = 0; i < camObject.NumberOfPoints; i++)
				{
					ICAMPoint p = camObject.GetPoint(i);
					aGridX[0][i] = p.X;
					aGridY[0][i] = p.Y;
					aGridV[0][i] = p.V;
					aGridA[0][i] = p.A;
					aGridJ[0][i] = p.J;
				}

				Object[][] aX = new Object[1][];
				Object[][] aPlotY = new Object[1][];
				Object[][] aPlotV = new Object[1][];
				Object[][] aPlotJ = new Object[1][];
				Object[][] aPlotA = new Object[1][];

				aX[0] = new Object[CAMGraphWindow._iNumberOfGridPoints];
				aPlotY[0] = new Object[CAMGraphWindow._iNumberOfGridPoints];
				aPlotV[0] = new Object[CAMGraphWindow._iNumberOfGridPoints];
				aPlotJ[0] = new Object[CAMGraphWindow._iNumberOfGridPoints];
				aPlotA[0] = new Object[CAMGraphWindow._iNumberOfGridPoints];

				// Samples start at dMasterStart and step by dDiff, so the last sample is one step
				// short of dMasterEnd. With master 0..360 and 4 grid points, dDiff is 90 and X
				// runs 0, 90, 180, 270.
				double dDiff = (camObject.Dimension.dMasterEnd - camObject.Dimension.dMasterStart) / CAMGraphWindow._iNumberOfGridPoints;
				double dX = camObject.Dimension.dMasterStart;
				for(int iGrid = 0; iGrid < CAMGraphWindow._iNumberOfGridPoints; iGrid++)
				{
					aX[0][iGrid] = dX;
					aPlotY[0][iGrid] = camObject.CalcSlaveValue(dX);
					aPlotV[0][iGrid] = camObject.CalcVelValue(dX);
					aPlotA[0][iGrid] =	camObject.CalcAccValue(dX);
					aPlotJ[0][iGrid] = camObject.CalcJerkValue(dX);
					dX += dDiff;
				}

				// Point graphs use the same pens as the curves but in PEN.TAB mode. Each becomes
				// graph 1 of its plot, except on the position plot when tappets exist.
				GraphTypeConfigClass gtGrid = new GraphTypeConfigClass();
				gtGrid.pPen = new Pen(Color.Black);
				gtGrid.nType = PEN.TAB;
				_plPosition.AddGraph(_plPosition.GetAxis(0), gtGrid);

				GraphTypeConfigClass gtGridV = new GraphTypeConfigClass();
				gtGridV.pPen = new Pen(Color.Blue);
				gtGridV.nType = PEN.TAB;
				_plVelocity.AddGraph(_plVelocity.GetAxis(0), gtGridV);

				GraphTypeConfigClass gtGridA = new GraphTypeConfigClass();
				gtGridA.pPen = new Pen(Color.Green);
				gtGridA.nType = PEN.TAB;
				_plAcceleration.AddGraph(_plAcceleration.GetAxis(0), gtGridA);

				GraphTypeConfigClass gtGridJ = new GraphTypeConfigClass();
				gtGridJ.pPen = new Pen(Color.Orange);
				gtGridJ.nType = PEN.TAB;
				_plJerk.AddGraph(_plJerk.GetAxis(0), gtGridJ);

				_plPosition.FillData(0, aX, aPlotY);
				_plVelocity.FillData(0, aX, aPlotV);
				_plAcceleration.FillData(0, aX, aPlotA);
				_plJerk.FillData(0, aX, aPlotJ);

				// These indices must match the AddGraph order above: tappets go to 1 and points to
				// 2 only when the tappet graph was added.
				if(iTAnz > 0)
				{
					_plPosition.FillData(1, aTappetX, aTappetY);
					_plPosition.FillData(2, aGridX, aGridY);
				}
				else
					_plPosition.FillData(1, aGridX, aGridY);

				_plVelocity.FillData(1, aGridX, aGridV);
				_plAcceleration.FillData(1, aGridX, aGridA);
				_plJerk.FillData(1, aGridX, aGridJ);
			}
			// This part runs on every call, including later pages, where the plots built on the
			// first call are reused.
			nConsumedHeight = ctx.ThisPageRect.Height;
			_plPosition.EndUpdate();
			_plVelocity.EndUpdate();
			_plAcceleration.EndUpdate();
			_plJerk.EndUpdate();
			_plPosition.Invalidate();
			_plVelocity.Invalidate();
			_plAcceleration.Invalidate();
			_plJerk.Invalidate();
			Rectangle rThisPage = ctx.ThisPageRect;
			PaintEventArgs pe = new PaintEventArgs(g, rThisPage);
			// The current clip is saved and replaced by the page rectangle while the plot prints.
			// At the end it is restored and the saved Region is disposed.
			Region reg = g.Clip;
			using(Region rClip = new Region(rThisPage))
				g.Clip = rClip;
			Color backcolor1 = _plPosition.BackColorOnSelection;
			Color backcolor2 =  _plPosition.BackColor;
			// _iCall picks the plot for this page, and that plot's backgrounds are set to white
			// before it prints.
			switch(_iCall)
			{
				case 0:
					_plPosition.BackColorOnSelection = Color.White;
					_plPosition.BackColor = Color.White;
					_plPosition.Print(pe);
					break;
				case 1:
					_plVelocity.BackColorOnSelection = Color.White;
					_plVelocity.BackColor =  Color.White;
					_plVelocity.Print(pe);
					break;
				case 2:
					_plAcceleration.BackColorOnSelection = Color.White;
					_plAcceleration.BackColor = Color.White;
					_plAcceleration.Print(pe);
					break;
				case 3:
					_plJerk.BackColorOnSelection = Color.White;
					_plJerk.BackColor = Color.White;
					_plJerk.Print(pe);
					break;
			}
			g.Clip = reg;
			reg.Dispose();
			// The comparison uses the value before the increment: calls 0, 1 and 2 return true so
			// another page follows, and call 3 returns false, ending the run.
			return _iCall++ != 3;
		}
	}
}
