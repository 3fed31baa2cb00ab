/*
 * Opens the breakpoint dialog to create a breakpoint, from menus or as the batch command
 * "breakpoints new". ExecuteBatch first tries to prefill the dialog from the editor in front. It
 * takes the selection, adjusts it to a breakpoint position and looks up the compiled breakpoint at
 * that position in the online application's compile context. If no breakpoint exists there yet, it
 * creates one for the dialog. When no editor, online application or compiled position is
 * available, it falls back to ExecuteBatchX, which opens the dialog with no preset breakpoint. A
 * flag blocks nested ExecuteBatch calls while one is running.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.OnlineUI;

namespace PELTELOR.ElreVia.Breakpoints
{
	/// <summary>
	/// creates a new breakpoint.
	/// </summary>
	[ TypeGuid( "{48764EE6-13FC-4fbb-9D39-A0ACC26FBF41}" ) ]
	[ AssociatedOnlineHelpTopic( "core.Breakpoints.Breakpoints.chm::/New_Breakpoint.htm" ) ]
	public class NewBreakpointCommand : IStandardCommand
	{
		#region member variables
		/// <summary> Batch command</summary>
		private static readonly String[] BATCH_COMMAND = new string[] { "breakpoints",
																		"new"
		                                                              };
		#endregion

		#region IStandardCommand Members

		/// <summary>
		/// Creates the command arguments for the batch command string.
		/// </summary>
		/// <returns>Returns the command arguments.</returns>
		public string[] CreateBatchArguments()
		{
			// Nothing to encode, because ExecuteBatch accepts no arguments.
			return new string[0];
		}

		public string ToolTipText
		{
			get
			{
				return this.Name; // for this command name == tooltiptext
			}
		}

		/// <summary>
		/// Outside a context menu, visibility depends only on the device supporting breakpoints. In
		/// a context menu, several more conditions must hold. No breakpoint may be found at the
		/// current location. The front editor must have an online mode and must not be a device
		/// editor. Its online application must equal the non-empty active application.
		/// </summary>
		public bool IsVisible( bool bContextMenu )
		{
			// if we are using a context menu from a breakpoint we dont want this command because we want the breakpoint 
			// from the breakpoint context menu!
			if ( bContextMenu )
			{
				// if we are not on a breakpoint, show it
				IBP bp = Common.FindCurrentBreakpoint();
				return ( bp == null	&& SystemInstances.Engine.Projects.PrimaryProject != null
										&& SystemInstances.Engine.Frame != null
										&& OnlineDeviceFeatureHelper.CheckFeatureSupport( PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.Breakpoints )
										&& SystemInstances.Engine.Frame.EditorViewInFront != null
										&& SystemInstances.Engine.Frame.EditorViewInFront is IHasOnlineMode
										&& !( SystemInstances.Engine.Frame.EditorViewInFront is PELTELOR.ElreVia.DeviceEditor.IDeviceEditorFrame )
										&& ( SystemInstances.Engine.Frame.EditorViewInFront as IHasOnlineMode ).OnlineState.OnlineApplication != Guid.Empty
										&& Common.ActiveApplicationGuid != Guid.Empty
										&& Common.ActiveApplicationGuid == ( SystemInstances.Engine.Frame.EditorViewInFront as IHasOnlineMode ).OnlineState.OnlineApplication );
			}
			
			return OnlineDeviceFeatureHelper.CheckFeatureSupport( PELTELOR.ElreVia.Core.Online.OnlineFeatureEnum.Breakpoints );
		}

		public System.Drawing.Icon LargeIcon
		{
			get
			{
				return this.SmallIcon; // for this command smallicon == largeicon
			}
		}

		#endregion

		#region IExtendedCommand Members

		public string Description
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString( typeof( Strings ),
							"NewBreakpointCommandDescription" );
			}
		}

		public string Name
		{
			get
			{
				// The watchpoint caption is used when a primary project and an active application
				// exist and that application allows only watchpoints; otherwise the breakpoint
				// caption is used.
				if ( SystemInstances.Engine.Projects.PrimaryProject != null && Common.ActiveApplicationGuid != Guid.Empty && Common.Watchpointsonly(Common.ActiveApplicationGuid)) 
						{
						return SystemInstances.Engine.ResourceManager.GetString( typeof( Strings ), "NewWatchpointCommandName" );
						}
				else
				{
					return SystemInstances.Engine.ResourceManager.GetString( typeof( Strings ),
							"NewBreakpointCommandName" );
				}
			}
		}

		public bool Enabled
		{
			get
			{
				// Enabled requires an active application, device breakpoint support and a
				// logged-in online application.
				if ( Common.ActiveApplicationGuid == Guid.Empty )
				{
					return false;
				}
				if (!OnlineDeviceFeatureHelper.CheckFeatureSupport(OnlineFeatureEnum.Breakpoints))
				{
					return false;
				}

				PELTELOR.ElreVia.Core.Online.IOnlineApplication appOnline = SystemInstances.OnlineMgr.GetApplication( Common.ActiveApplicationGuid ) ;
				return appOnline != null && appOnline.IsLoggedIn ;

			}
		}


		/// <summary>
		/// Executes this command in batch mode.
		/// </summary>
		/// <param name="arguments">The arguments for this command.</param>
		public void ExecuteBatchX( string[] arguments )
		{
			// Uses the same argument and frame checks as ExecuteBatch. The dialog starts for the
			// primary project's active application with no breakpoint. On OK the breakpoint is
			// set, and it is enabled only if the dialog asks for immediate enabling.
			if ( arguments == null )
			{
				throw new ArgumentNullException( "arguments" );
			}

			if ( arguments.Length > 0 )
			{
				throw new BatchTooManyArgumentsException( this.BatchCommand , arguments.Length, 0 );
			}

			if ( SystemInstances.Engine.Frame == null )
			{
				throw new BatchInteractiveException( this.BatchCommand );
			}
			BreakpointDialog dlg = new BreakpointDialog();

			ObjectId oId = new ObjectId( SystemInstances.Engine.Projects.PrimaryProject.Handle,
										SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication );
			dlg.Initialize( oId, null, false );

			if ( dlg.ShowDialog( SystemInstances.FrameForm ) == System.Windows.Forms.DialogResult.OK )
			{
				Common.BPManager.SetBreakpoint( dlg.Breakpoint );
				if ( dlg.EnableImmediately )
				{
					Common.BPManager.EnableBreakpoint( dlg.Breakpoint );
				}
			}
		}

        /// <summary>
        /// Set for the whole body of ExecuteBatch so that a nested call returns at once; it is
        /// cleared in finally.
        /// </summary>
        private bool _bIsCommandoExecuting = false ;

        public void ExecuteBatch( string[] arguments )
        {
            // This check comes before argument validation, so a nested call returns silently even
            // with bad arguments.
            if ( _bIsCommandoExecuting )
            {
                return ;
            }
            if ( arguments == null )
            {
                throw new ArgumentNullException( "arguments" );
            }

            if ( arguments.Length > 0 )
            {
                throw new BatchTooManyArgumentsException( this.BatchCommand , arguments.Length, 0 );
            }

            if ( SystemInstances.Engine.Frame == null )
            {
                throw new BatchInteractiveException( this.BatchCommand );
            }
            try
            {
                _bIsCommandoExecuting = true ;

                Debug.Assert( SystemInstances.Engine.Projects.PrimaryProject != null ) ;
                Debug.Assert( SystemInstances.Engine.Frame != null ) ;
                // Every fallback to ExecuteBatchX below happens inside the try, so the flag stays
                // set during that dialog too and finally clears it.
                IEditorView afterFocus = SystemInstances.Engine.Frame.EditorViewInFront ;
                if ( afterFocus == null )
                {
                    ExecuteBatchX( arguments ) ;
                    return ;
                }

                IHasOnlineMode ohom = afterFocus as IHasOnlineMode ;
                if( ohom == null || ohom.OnlineState.OnlineApplication == Guid.Empty )
                {
                    ExecuteBatchX( arguments ) ;
                    return ;
                }

                Debug.Assert( ohom.OnlineState.OnlineApplication != Guid.Empty ) ;
                
                Int64 nPos ;
                Int32 nLen ;
                // nPos is the selection start and nLen its length; nLen is replaced by the
                // breakpoint's length once a compiled breakpoint is found.
                afterFocus.GetSelection( out nPos, out nLen ) ;


                // Adjust position to breakpoint position
                if ( afterFocus is IHasModifiableBreakpoints )
                {
                    nPos = (afterFocus as IHasModifiableBreakpoints).ModifyPositionForBreakpoint(nPos);
                }


                IBP bp = null ;
                Int64 bpPosCombination = 0 ;
                IBreakpoint foundBP = null ;
                // Finds the compiled POU of the editor's object and the breakpoint position at
                // nPos. Its PositionCombination is what gets compared with IBP.Position below.
                ICompileContext comCon = Common.GetCompileContext( ohom.OnlineState.OnlineApplication ) ;
                if ( comCon != null )
                {
                    ICompiledPOU cpou = Common.FindCompiledPOU( comCon, afterFocus as IEditorView ) ;
                    if ( cpou != null )
                    {
                        IBreakpointList bpList = cpou.BreakpointList ;
                        if ( bpList != null )
                        {
                            foundBP = bpList.FindBySourcePosition( new MySourcePosition( afterFocus.Editor.ProjectHandle,
                                afterFocus.Editor.ObjectGuid, nPos ) ) ;
                            if ( foundBP != null )
                            {
                                nLen = foundBP.Position.Length ;
                                bpPosCombination = foundBP.Position.PositionCombination ;
                            }
                        }
                    }
                }
                // Without a compiled breakpoint position the command falls back to the plain
                // dialog.
                if ( foundBP == null )
                {
                    ExecuteBatchX( arguments ) ;
                    return ;
                }

                // All breakpoints of this application and object for the editor's instance path.
                IBP[] bps = Common.BPManager.GetBreakpoints( ohom.OnlineState.OnlineApplication, 
                                                             afterFocus.Editor.ProjectHandle,
                                                             afterFocus.Editor.ObjectGuid, 
                                                             ohom.OnlineState.InstancePath ) ;

                Debug.Assert( bps != null ) ;
		
                // try to reset from application module
                                
                comCon = Common.GetCompileContext( ohom.OnlineState.OnlineApplication ) ;
                // Repeats the lookup with a freshly fetched compile context; when it succeeds,
                // nLen and bpPosCombination are taken from it again.
                if ( comCon != null )
                {
                    ICompiledPOU cpou = Common.FindCompiledPOU( comCon, afterFocus as IEditorView ) ;
                    if ( cpou != null )
                    {
                        IBreakpointList bpList = cpou.BreakpointList ;
                        if ( bpList != null )
                        {
                            IBreakpoint bpToSearch = bpList.FindBySourcePosition( new MySourcePosition( afterFocus.Editor.ProjectHandle,
                                afterFocus.Editor.ObjectGuid, nPos ) ) ;
                            if ( bpToSearch != null )
                            {
                                nLen = bpToSearch.Position.Length ;
                                bpPosCombination = bpToSearch.Position.PositionCombination ;

                            }
                        }
                    }
                }
		
                // An existing breakpoint matches only when both its position and its length equal
                // the compiled position, and the first match wins.
                foreach ( IBP breakPoint in bps )
                {
                    if ( breakPoint.Position == bpPosCombination 
                        && breakPoint.Length == nLen )
                    {
                        bp = breakPoint ;
                        break ;
                    }
                }

                if ( bp == null )
                {
                    // When none matches, a new breakpoint is created at the combined position and
                    // handed to the dialog; SetBreakpoint runs only if the dialog is confirmed.
                    bp = Common.BPManager.CreateBreakpoint( ohom.OnlineState.OnlineApplication, 
                                                            afterFocus.Editor.ProjectHandle, 
                                                            afterFocus.Editor.ObjectGuid, 
                                                            bpPosCombination, 
                                                            ohom.OnlineState.InstancePath, 
                                                            null, 
                                                            0, //no hit one, 
                                                            -1 ) ;
                }
                else
                {
                    // When a breakpoint already exists there, the dialog gets no preset
                    // breakpoint, just as in ExecuteBatchX.
                    bp = null ;
                }
        	
                BreakpointDialog dlg = new BreakpointDialog() ;
                {
                    ObjectId oId = new ObjectId( SystemInstances.Engine.Projects.PrimaryProject.Handle,
                        SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication ) ;
                    dlg.Initialize( oId, bp, false ) ;

                    if ( dlg.ShowDialog( SystemInstances.FrameForm ) == System.Windows.Forms.DialogResult.OK )
                    {
                        // Here the result is always enabled after being set, unlike ExecuteBatchX,
                        // which enables only on EnableImmediately.
                        bp = dlg.Breakpoint ;
                        Common.BPManager.SetBreakpoint( bp ) ;
                        Common.BPManager.EnableBreakpoint( bp ) ;
                    }
                }
            }
            finally
            {
                _bIsCommandoExecuting = false ;
            }
        }

	#endregion

		#region IStandardCommand Members
		public void AddedToUI()
		{
		}

		public System.Drawing.Icon SmallIcon
		{
			get
			{
				// Loaded from the embedded resource; LargeIcon returns this same icon.
				return SystemInstances.Engine.ResourceManager.GetIcon( this.GetType(),
					"PELTELOR.ElreVia.Breakpoints.Resources.NewBreakpointSmall.ico" );
			}
		}

		public void RemovedFromUI()
		{
		}

		#endregion

		#region ICommand Members
		public Guid Category
		{
			get
			{
				// Reports the breakpoint command category, not the view category used by the view
				// commands.
				return BreakpointCommandCategory.TypeGuid;
			}
		}

		
		public string[] BatchCommand
		{
			get
			{
				return BATCH_COMMAND;
			}
		}
		#endregion
	}
}
