namespace PELTELOR.ElreVia.IECTextEditor
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Breakpoints;

	using System.Diagnostics;

	/// <summary>
	/// Displays an implicit return after the current function body.
	/// </summary>
	/// <remarks>
	/// Displaying the implicit return breakpoint will be prettier and less error-prone if we ever agree that the last implicit statement of a function is a return statement.
	/// Some people complain about this.
	/// </remarks>
	internal class ImplicitReturnExtension : CurrentStatementExtension
	{
		#region Public

		//--------------------------------------------------------------------------------
		public override void Initialize(IECTextEditor textEditor)
		{
			// Must run first: it sets _textEditor and reads the current statement before the
			// breakpoint handlers can fire.
			base.Initialize(textEditor);
			
			BPMgr.BreakpointSet += new BPEventHandler(this.OnBreakpointSet);
			BPMgr.BreakpointCleared += new BPEventHandler(this.OnBreakpointCleared);
			BPMgr.BreakpointChanged += new BPEventHandler(this.OnBreakpointChanged);
		}

		//--------------------------------------------------------------------------------
		public override void Uninitialize()
		{
			base.Uninitialize();

			BPMgr.BreakpointSet -= new BPEventHandler(this.OnBreakpointSet);
			BPMgr.BreakpointCleared -= new BPEventHandler(this.OnBreakpointCleared);
			BPMgr.BreakpointChanged -= new BPEventHandler(this.OnBreakpointChanged);
		}

		//--------------------------------------------------------------------------------
		public override void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
		{
			base.PaintValidLine(g, nScreenLine, nPhysicalLine, nStart, nEnd, y);
			// The marker is drawn only online and only on the last physical line of the implementation.
			if(this._textEditor.OnlineState.OnlineApplication == Guid.Empty || this._textEditor.IsDeclarationEditor() || nPhysicalLine != this._textEditor.SynEdControl.Buffer.LineCount - 1)
				return;
			
			// The label is placed right after the last character of the last line.
			int offset = this._textEditor.SynEdControl.Buffer.GetLineEndOffset(nPhysicalLine);
			int left = this._textEditor.SynEdControl.OffsetToXY(nPhysicalLine, offset).X;
			
			// Halted on this editor's implicit return, as the margin's arrow shows it.
			bool isBreakpoint = this._bHasCurrentStatement && this._bImplicitReturn && this._nCurrentProjectHandle == this._textEditor.ProjectHandle
				&& this._currentObjectGuid == this._textEditor.ObjectGuid && this._stCurrentInstancePath == this._textEditor.OnlineState.InstancePath;
			
			bool breakpointEnabled;
			bool hasBreakpoint = this.IsBreakpointOnImplicitReturn(out breakpointEnabled);
			
			// Colour precedence: yellow when halted on the implicit return. Otherwise, with a
			// breakpoint there, light coral if enabled or light gray if disabled, both with a
			// coral-based border. Otherwise plain light gray.
			Color backgroundColor = Color.LightGray;
			Color borderColor = ControlPaint.Dark(backgroundColor);
			if(isBreakpoint)
			{
				backgroundColor = Color.Yellow;
				borderColor = ControlPaint.Dark(backgroundColor);
			}
			else if(hasBreakpoint)
			{
				backgroundColor = breakpointEnabled ? Color.LightCoral : Color.LightGray;
				borderColor = ControlPaint.Dark(Color.LightCoral);
			}

			// The font is 75% of the editor font size so the label fits within the line. It is
			// created and disposed on every paint of this line.
			using(Font font = new Font(FontFamily.GenericSansSerif, 0.75f * OptionsHelper.FontSize))
			using(Brush fillBrush = new SolidBrush(backgroundColor))
			using(Brush textBrush = new SolidBrush(borderColor))
			using(Pen borderPen = new Pen(borderColor))
			{
				Size textSize = g.MeasureString("RETURN", font, -1).ToSize();
				// The label is centred vertically. For example, LineHeight 16 and text height 12
				// give a top of y+2. One extra pixel of width keeps the text inside the border.
				Rectangle retSpot = new Rectangle(left, y + (this._textEditor.SynEdControl.TextArea.LineHeight - textSize.Height) / 2, textSize.Width + 1, textSize.Height);
				g.FillRectangle(fillBrush, retSpot);
				g.DrawRectangle(borderPen, retSpot);			
				g.DrawString("RETURN", font, textBrush, retSpot);
			}
		}

		#endregion Public

		#region Class Helpers

		//--------------------------------------------------------------------------------
		private bool IsBreakpointOnImplicitReturn(out bool bEnabled)
		{
			bEnabled = false;
			
			// The manager is queried on every paint of the last line. No cache is kept here.
			IBP[] breakpoints = BPMgr.GetBreakpoints(this._textEditor.OnlineState.OnlineApplication, this._textEditor.ProjectHandle, this._textEditor.ObjectGuid, this._textEditor.OnlineState.InstancePath);
			Debug.Assert(breakpoints != null);
			
			long position;
			int nLength;
			bool bHasImplicitReturnBreakpoint = BPMgr.GetImplicitReturnPosition(this._textEditor.ProjectHandle, this._textEditor.ObjectGuid, out position, out nLength);
			// Without an implicit return position there can be no breakpoint on it, whatever the
			// list holds.
			if(!bHasImplicitReturnBreakpoint)
				return false;
			
			bool breakpointFound = false;
			foreach(IBP breakpoint in breakpoints)
			{
				// The first breakpoint at the implicit return position decides the enabled state.
				if(breakpoint.Position == position)
				{
					bEnabled = breakpoint.IsEnabled;
					breakpointFound = true;
					break;
				}
			}
			
			if(!breakpointFound)
				return false;
			
			return true;
		}
		//--------------------------------------------------------------------------------
		void OnBreakpointSet(object sender, BPEventArgs e)
		{
			// do not spare the OnlineHelper.IsSameApplication method, but call Invalidate
			this.Invalidate();
		}
		//--------------------------------------------------------------------------------
		void OnBreakpointCleared(object sender, BPEventArgs e)
		{
			// do not spare the OnlineHelper.IsSameApplication method, but call Invalidate
			this.Invalidate();
		}
		//--------------------------------------------------------------------------------
		void OnBreakpointChanged(object sender, BPEventArgs e)
		{
			// do not spare the OnlineHelper.IsSameApplication method, but call Invalidate
			this.Invalidate();
		}

		#endregion Class Helpers
	}
}
