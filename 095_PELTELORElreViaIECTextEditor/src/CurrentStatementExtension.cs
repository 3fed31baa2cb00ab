/*
 * Tracks where the online application is halted and shares it with its painting subclasses through
 * protected fields. On Initialize and on each current-statement event, it asks the breakpoint
 * manager for the current statement and splits the position into a line id and an offset. It then
 * resolves the line in this editor's document, flags an implicit return, and repaints the margin
 * and text area. Offline it only clears _bHasCurrentStatement. The halt may be in another object
 * or instance, so subclasses compare project handle, object guid and instance path before using
 * the line.
 */
namespace PELTELOR.ElreVia.IECTextEditor
{
	using System;
	using System.Diagnostics;

	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.TextDocument;
	using PELTELOR.ElreVia.Breakpoints;
	using PELTELOR.ElreVia.Core.Components;
	
	internal abstract class CurrentStatementExtension : TextAreaExtension
	{
		protected IECTextEditor _textEditor;
		/// <summary>
		/// The other state fields are meaningful only while this is true; offline they keep their
		/// previous values.
		/// </summary>
		protected bool _bHasCurrentStatement = false;
		protected int _nCurrentProjectHandle;
		protected Guid _currentObjectGuid;
		protected int _nCurrentLine;
		protected short _nCurrentOffset;
		protected int _nCurrentLength;
		protected string _stCurrentInstancePath;
		protected bool _bImplicitReturn;

		//--------------------------------------------------------------------
		public virtual void Initialize(IECTextEditor textEditor)
		{
			if(textEditor == null)
				throw new ArgumentNullException("textEditor");
			this._textEditor = textEditor;

			BPMgr.CurrentStatementChanged += new EventHandler(this.OnCurrentStatementChanged);
			// Called once directly so the state is loaded before the first paint. _textEditor must
			// already be set, because the handler reads it.
			this.OnCurrentStatementChanged(this, EventArgs.Empty);
		}
		public virtual void Uninitialize()
		{
			BPMgr.CurrentStatementChanged -= new EventHandler(this.OnCurrentStatementChanged);
		}

		//--------------------------------------------------------------------------------
		public void Invalidate()
		{
			// Recomputes the state as if the manager had signalled a change.
			this.OnCurrentStatementChanged(this, EventArgs.Empty);
		}

		//--------------------------------------------------------------------------------
		protected static IBPManager BPMgr
		{
			get
			{
				return (IBPManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IBPManager).FullName);
			}
		}
		
		//--------------------------------------------------------------------------------
		void OnCurrentStatementChanged(object sender, EventArgs e)
		{
			if (this._textEditor.OnlineState.OnlineApplication != Guid.Empty)
			{
				string stFlags;
				long nPosition;
				int nDbgInstPathID;
				this._bHasCurrentStatement = BPMgr.GetCurrentStatement(this._textEditor.OnlineState.OnlineApplication, out this._nCurrentProjectHandle, out this._currentObjectGuid, out nPosition, out this._nCurrentLength, out this._stCurrentInstancePath, out stFlags, out nDbgInstPathID);
				
				long textId;
				PositionHelper.SplitPosition(nPosition, out textId, out this._nCurrentOffset);
				
				ITextDocument textDocument = this._textEditor.GetTextDocument(false);
				Debug.Assert(textDocument != null);
				// The line is resolved in this editor's document even when the halt is in another
				// object, which is why painters first compare project, object and instance path.
				this._nCurrentLine = (int)textDocument.FindLineById(textId);

				long nImplicitReturnPosition;
				int nImplicitReturnLength;
				// True only when the halted position equals the implicit return position. That
				// position is looked up for the halted object, not for the editor's object. A declaration has none.
				this._bImplicitReturn = !this._textEditor.IsDeclarationEditor() && BPMgr.GetImplicitReturnPosition(this._nCurrentProjectHandle, this._currentObjectGuid, out nImplicitReturnPosition, out nImplicitReturnLength) && nPosition == nImplicitReturnPosition;

				this._textEditor.SynEdControl.MarginArea.Repaint();
				this._textEditor.SynEdControl.TextArea.Invalidate();
			}
			else
			{
				this._bHasCurrentStatement = false;
			}
		}
	}
}
