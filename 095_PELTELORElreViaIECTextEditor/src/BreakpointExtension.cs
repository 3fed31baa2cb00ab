/*
 * Shared base for the breakpoint painters. It subscribes to the breakpoint manager's set, cleared
 * and changed events and keeps two lazily built caches keyed by physical line.
 * _activeBreakpointsPerLine groups by line the breakpoints of the current online application and
 * instance path, and _validBreakpointLines holds the lines where a breakpoint may be placed. A
 * null cache means stale: the getters rebuild it on their next call, and Invalidate nulls either
 * cache and repaints the margin. The manager events drop only the active cache, so the valid lines
 * stay until a caller passes validBreakpoints as true.
 */
namespace PELTELOR.ElreVia.IECTextEditor
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.TextDocument;
	using PELTELOR.ElreVia.Breakpoints;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core.Components;

	using System.Diagnostics;

	/// <summary>
	/// Paints the TextEditor background for online breakpoints
	/// </summary>
	internal abstract class BreakpointExtension : TextAreaExtension
	{
		protected IECTextEditor _textEditor;
		/// <summary>
		/// Maps a physical line to the breakpoints shown on it, in the order GetBreakpoints
		/// returned them. It is null until first needed or after Invalidate.
		/// </summary>
		protected LDictionary<int, LList<IBP>> _activeBreakpointsPerLine;
		/// <summary>
		/// Holds the physical lines that accept a breakpoint. It is null until first needed or
		/// after Invalidate.
		/// </summary>
		protected LHashSet<int> _validBreakpointLines;

		public virtual void Initialize(IECTextEditor textEditor)
		{
			if(textEditor == null)
				throw new ArgumentNullException("textEditor");
			this._textEditor = textEditor;
			
			// Each of these events only drops the active cache. The event data is not inspected,
			// so changes in other objects also cause a rebuild.
			BPMgr.BreakpointSet += new BPEventHandler(this.OnBreakpointSet);
			BPMgr.BreakpointCleared += new BPEventHandler(this.OnBreakpointCleared);
			BPMgr.BreakpointChanged += new BPEventHandler(this.OnBreakpointChanged);
		}

		public virtual void Uninitialize()
		{
			BPMgr.BreakpointSet -= new BPEventHandler(this.OnBreakpointSet);
			BPMgr.BreakpointCleared -= new BPEventHandler(this.OnBreakpointCleared);
			BPMgr.BreakpointChanged -= new BPEventHandler(this.OnBreakpointChanged);
		}

		//--------------------------------------------------------------------------------
		public void Invalidate(bool activeBreakpoints, bool validBreakpoints)
		{
			// Each flag drops its own cache. The margin is repainted even when both flags are
			// false.
			if(activeBreakpoints)
			{
				this._activeBreakpointsPerLine = null;
			}
			if(validBreakpoints)
			{
				this._validBreakpointLines = null;
			}
			this._textEditor.SynEdControl.MarginArea.Repaint();
		}

		//--------------------------------------------------------------------------------
		protected IEnumerable<IBP> GetActiveBreakpoints(int nPhysicalLine)
		{
			// Because this method is an iterator, the cache is built on the first MoveNext, not
			// when the method is called.
			if(this._activeBreakpointsPerLine == null)
			{
				// The dictionary is created before the online check. Offline it stays empty but
				// non-null, so later calls skip the rebuild and yield nothing until Invalidate
				// clears it.
				this._activeBreakpointsPerLine = new LDictionary<int, LList<IBP>>();
				
				if(this._textEditor.OnlineState.OnlineApplication != Guid.Empty)
				{
					// we're in online mode:
					// breakpoints can only be active in online mode
					IBP[] breakpoints = BPMgr.GetBreakpoints(this._textEditor.OnlineState.OnlineApplication, this._textEditor.ProjectHandle, this._textEditor.ObjectGuid, this._textEditor.OnlineState.InstancePath);
					Debug.Assert(breakpoints != null);
					
					long position;
					int nLength;
					// Reports whether the object has an implicit return and where it lies; each
					// breakpoint's position is compared with it below.
					bool bHasImplicitReturnBreakpoint = BPMgr.GetImplicitReturnPosition(this._textEditor.ProjectHandle, this._textEditor.ObjectGuid, out position, out nLength);
					
					ITextDocument textDocument = this._textEditor.GetTextDocument(false);
					Debug.Assert(textDocument != null);
					foreach(IBP breakpoint in breakpoints)
					{
						if(bHasImplicitReturnBreakpoint && position == breakpoint.Position && !this._textEditor.IsDeclarationEditor())
						{
							// we have a breakpoint on implicit return:
							// it is displayed on the last line
							LList<IBP> thisLineBreakpointList;
							// TryGetValue leaves the list null when the line has no entry yet, and
							// that null triggers creating a list.
							this._activeBreakpointsPerLine.TryGetValue(this._textEditor.SynEdControl.Buffer.LineCount - 1, out thisLineBreakpointList);
							if(thisLineBreakpointList == null)
							{
								thisLineBreakpointList = new LList<IBP>();
								this._activeBreakpointsPerLine[this._textEditor.SynEdControl.Buffer.LineCount - 1] = thisLineBreakpointList;
							}
							thisLineBreakpointList.Add(breakpoint);
						}
						else
						{
							long textId;
							short nTextOffset;
							// The position splits into a line id and an offset, and the id is
							// resolved to the line's current physical index.
							PositionHelper.SplitPosition(breakpoint.Position, out textId, out nTextOffset);
							int nBPLine = (int)textDocument.FindLineById(textId);
							// A negative index means the line id is not in this document, so the
							// breakpoint is not shown.
							if(nBPLine >= 0)
							{
								LList<IBP> thisLineBreakpointList;
								this._activeBreakpointsPerLine.TryGetValue(nBPLine, out thisLineBreakpointList);
								if(thisLineBreakpointList == null)
								{
									thisLineBreakpointList = new LList<IBP>();
									this._activeBreakpointsPerLine[nBPLine] = thisLineBreakpointList;
								}
								thisLineBreakpointList.Add(breakpoint);
							}
						}
					}
				}
			}
			LList<IBP> lstBreakpoints;
			// A line with no entry yields an empty sequence.
			this._activeBreakpointsPerLine.TryGetValue(nPhysicalLine, out lstBreakpoints);
			if(lstBreakpoints != null)
			{
				foreach(IBP breakpoint in lstBreakpoints)
				{
					yield return breakpoint;
				}
			}
		}
		
		//--------------------------------------------------------------------------------
		protected bool IsValidBreakpointLine(int nPhysicalLine)
		{
			if(this._validBreakpointLines == null)
			{
				this._validBreakpointLines = new LHashSet<int>();
				
				long[] breakpointPositions;
				int[] moduleIDs;

				// The IBPManager3 overload also takes the online application, which is Guid.Empty
				// when offline. Other managers are queried by project and object only.
				if (BPMgr is IBPManager3)
				{
					(BPMgr as IBPManager3).GetBreakpointPositions(this._textEditor.OnlineState.OnlineApplication, this._textEditor.ProjectHandle, this._textEditor.ObjectGuid, out breakpointPositions, out moduleIDs);
				}
				else
				{
					BPMgr.GetBreakpointPositions(this._textEditor.ProjectHandle, this._textEditor.ObjectGuid, out breakpointPositions, out moduleIDs);
				}

				// When the position array is null, only the implicit return line can be added.
				if(breakpointPositions != null)
				{
					ITextDocument textDocument = this._textEditor.GetTextDocument(false);
					Debug.Assert(textDocument != null);
					for(int i = 0; i < breakpointPositions.Length; ++i)
					{
						long textId;
						short nTextOffset;
						PositionHelper.SplitPosition(breakpointPositions[i], out textId, out nTextOffset);
						// This is the same id-to-line mapping used for active breakpoints; ids not
						// found in the document are dropped.
						int nBPLine = (int)textDocument.FindLineById(textId);

						if (nBPLine >= 0)
						{
							this._validBreakpointLines.Add(nBPLine);
						}
					}
				}
				
				long nImplicitReturnPosition;
				int nImplicitReturnLength;
				bool bHasImplicitReturnBreakpoint = BPMgr.GetImplicitReturnPosition(this._textEditor.ProjectHandle, this._textEditor.ObjectGuid, out nImplicitReturnPosition, out nImplicitReturnLength);
				// The last buffer line counts as valid when the object has an implicit return.
				// This matches where GetActiveBreakpoints files a breakpoint on it.
				if(bHasImplicitReturnBreakpoint && !this._textEditor.IsDeclarationEditor())
				{
					this._validBreakpointLines.Add(this._textEditor.SynEdControl.Buffer.LineCount - 1);
				}
			}
			return this._validBreakpointLines.Contains(nPhysicalLine);
		}
		
		//--------------------------------------------------------------------------------
		void OnBreakpointSet(object sender, BPEventArgs e)
		{
			// do not spare the OnlineHelper.IsSameApplication method, but call Invalidate
			this.Invalidate(true, false);
		}
		//--------------------------------------------------------------------------------
		void OnBreakpointCleared(object sender, BPEventArgs e)
		{
			// do not spare the OnlineHelper.IsSameApplication method, but call Invalidate
			this.Invalidate(true, false);
		}
		//--------------------------------------------------------------------------------
		void OnBreakpointChanged(object sender, BPEventArgs e)
		{
			// do not spare the OnlineHelper.IsSameApplication method, but call Invalidate
			this.Invalidate(true, false);
		}
		//--------------------------------------------------------------------------------
		protected static IBPManager BPMgr
		{
			// Each access asks the instance factory again; nothing is cached here.
			get
			{
				return (IBPManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IBPManager).FullName);
			}
		}
	}
}
