/*
 * Keeps the call stack table in step with the online state of an application. The constructor
 * defines the three columns and subscribes to four online manager events. Every handler except
 * logout calls BuildCallStackList between BeginUpdate and EndUpdate on the owning view.
 * BuildCallStackList clears the rows, walks the application's call stack from index 0, and turns
 * each entry that maps to a compiled POU and a breakpoint position into a CallstackNode. It then
 * assigns State, whose setter recolours the view and pushes the state into every row. ActivateNode
 * separately marks one row as the active one.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using System.Drawing;

namespace PELTELOR.ElreVia.Breakpoints
{
    /// <summary>
    /// Data model for the call stack view.
    /// </summary>
    internal class CallstackModel : AbstractTreeTableModel
    {
	    //----------------------------------------------------------------------------------
	    // member variables
	    //----------------------------------------------------------------------------------
	    #region member variables

	    // owning TreeTableView

	    private TreeTableView _treeTableView;
	    /// <summary>
	    /// Only written to: each rebuild that gets far enough stores the application name and the
	    /// task name here.
	    /// </summary>
	    private CallstackView _callStackView;
        /// <summary>
        /// Running and halt_on_bp draw the table in black and any other value in gray. BuildCallStackList sets
        /// the application's state after a rebuild that got past its guards, and None when nothing can be shown.
        /// </summary>
        private ApplicationState _applicationState;
	    #endregion

	    //----------------------------------------------------------------------------------
	    // constructors
	    //----------------------------------------------------------------------------------
	    #region constructors

	    /// <summary>
	    /// Standard constructor.
	    /// </summary>
	    /// <param name="treeTableView">The associated tree table view.</param>
	    /// <param name="callStackView">The associated call stack view.</param>
	    public CallstackModel(TreeTableView treeTableView, CallstackView callStackView)
	    {
		    // Both views are required, because the State setter and each rebuild write to them
		    // without further null checks.
		    if ( treeTableView == null ) 
		    {
			    throw new ArgumentNullException("treeTableView");
		    }

		    if ( callStackView == null ) 
		    {
			    throw new ArgumentNullException("CallstackView");
		    }

		    _treeTableView = treeTableView;
		    _callStackView = callStackView;

		    // The handlers act on the application named by e.GuidObject; logout only grays the
		    // table, and the other three rebuild it.
		    SystemInstances.OnlineMgr.AfterApplicationLogout += new AfterApplicationLogoutEventHandler(OnAfterApplicationLogout);
		    SystemInstances.OnlineMgr.ApplicationStateChanged += new ApplicationStateChangedEventHandler(OnApplicationStateChanged);
		    SystemInstances.OnlineMgr.CurrentPositionChanged += new CurrentPositionChangedEventHandler(OnCurrentPositionChanged);
		    SystemInstances.OnlineMgr.OperatingStateChanged += new OperatingStateChangedEventHandler(OnOperatingStateChanged);
		    
		    // Columns are added in the order POU, Location, InstancePath, with headers taken from
		    // the resource strings; only the POU column uses the icon renderer and icon editor.
		    UnderlyingModel.AddColumn(
			    SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "POU"),
			    System.Windows.Forms.HorizontalAlignment.Left,
			    IconLabelTreeTableViewRenderer.NormalString,
			    IconTextBoxTreeTableViewEditor.TextBox,
			    false);
		    
		    UnderlyingModel.AddColumn(
			    SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Location"),
			    System.Windows.Forms.HorizontalAlignment.Left,
			    LabelTreeTableViewRenderer.NormalString,
			    TextBoxTreeTableViewEditor.TextBox,
			    false);
		    
		    UnderlyingModel.AddColumn(
			    SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "InstancePath"),
			    System.Windows.Forms.HorizontalAlignment.Left,
			    LabelTreeTableViewRenderer.NormalString,
			    TextBoxTreeTableViewEditor.TextBox,
			    false);

	    }

	    #endregion
        
	    #region public properties
        /// <summary>
        /// Resolved again on every access by asking the component manager for the system instance
        /// registered under IBPManager's full type name.
        /// </summary>
        private static IBPManager BPMgr
        {
        	get
        	{
		        return (IBPManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance( typeof(IBPManager).FullName );
        	}
        }

        /// <summary>
        /// The application state to display.
        /// </summary>
        public PELTELOR.ElreVia.Core.Online.ApplicationState State
        {
            get
            {
                return _applicationState;
            }
            set
            {
                _applicationState = value ;

                if ( _applicationState == PELTELOR.ElreVia.Core.Online.ApplicationState.Running || _applicationState == PELTELOR.ElreVia.Core.Online.ApplicationState.halt_on_bp )
                {
                    _treeTableView.ForeColor = System.Drawing.Color.Black ;
                }
                else
                {
                    _treeTableView.ForeColor = System.Drawing.Color.Gray ;
                }

                // Update children
                for (int i = 0; i < UnderlyingModel.Sentinel.ChildCount; i++)
                {
                    // Each root row is treated as a CallstackNode: it receives the new state, and
                    // a change event carrying its index under the sentinel lets the view repaint
                    // it.
                    CallstackNode csNode = UnderlyingModel.Sentinel.GetChild(i) as CallstackNode;
                    csNode.State = _applicationState ;

                    this.RaiseChanged( new TreeTableModelEventArgs(
                    null,
                    Sentinel.GetIndex(csNode),
                    csNode));
                }
            }
        }
	    #endregion
        #region event handler
        /// <summary>
        /// Logout does not remove rows: setting None only grays the table and passes None to each
        /// existing row.
        /// </summary>
        private void OnAfterApplicationLogout(object sender, OnlineEventArgs e)
        {
            if ( e == null ) 
            {
              throw new ArgumentNullException("e");
            }
            State = ApplicationState.None;
        }

        private void OnCurrentPositionChanged(object sender, OnlineEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            // EndUpdate sits in finally so the view is released even if the rebuild throws.
            try
            {
                _treeTableView.BeginUpdate();
                BuildCallStackList(e);
            }
            finally
            {
                _treeTableView.EndUpdate();
            }
        }

        private void OnOperatingStateChanged(object sender, OnlineEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("OnOperatingStateChanged");
            }

            // Rebuilds only for a logged-in application with a current position whose operating
            // state carries the Breakpoint flag; other operating-state changes leave the table as
            // it is.
            IOnlineApplication app = SystemInstances.OnlineMgr.GetApplication(e.GuidObject);
            if (app == null || !app.IsLoggedIn || app.CurrentPosition == null)
            {
                return;
            }
            OperatingState opState = app.OperatingState;
            if ((opState & PELTELOR.ElreVia.Core.Online.OperatingState.Breakpoint) != 0)
            {
                try
                {
                    _treeTableView.BeginUpdate();
                    BuildCallStackList(e);
                }
                finally
                {
                    _treeTableView.EndUpdate();
                }
            }
        }

        private void OnApplicationStateChanged(object sender, OnlineEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            try
            {
                _treeTableView.BeginUpdate();
                BuildCallStackList(e);
            }
            finally
            {
                _treeTableView.EndUpdate();
            }
        }

        #endregion
        #region methods
        /// <summary>
        /// Build the call stack list
        /// </summary>
        public void BuildCallStackList(OnlineEventArgs e)
        {         
            // A rebuild needs a logged-in application with a current position that is either
            // Running or has the Breakpoint flag set. Otherwise the existing rows are kept and
            // grayed through State None.
            IOnlineApplication app = SystemInstances.OnlineMgr.GetApplication(e.GuidObject);       

            if (app == null || !app.IsLoggedIn || app.CurrentPosition == null || (app.ApplicationState != ApplicationState.Running && (app.OperatingState & OperatingState.Breakpoint) == 0))
            {
                State = PELTELOR.ElreVia.Core.Online.ApplicationState.None;
                return;
            }


		    // This flag picks the breakpoint lookup strategy, whether the top row uses the current
		    // statement, and whether a task name gets the exception suffix.
		    bool onBreakpoint = ( (app.OperatingState & OperatingState.Breakpoint) != 0 );
		    // build new call stack list
		    UnderlyingModel.ClearRootNodes();

		    // The rows are already cleared here, so when the compile context or the call stack is
		    // missing, the table stays empty and State keeps its previous value.
		    ICompileContext comcon =  Common.GetCompileContext(e.GuidObject);
		    if (comcon == null)
		        return;


		    ICallStackEntry[] callStack = app.CallStack;
		    if ( callStack == null ) 
		        return;
            
		    // Set the application
		    String appName = PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.GetApplicationNameByGuid( comcon.ApplicationGuid ) ;
		    // The application name is published before the current-statement check, so the view
		    // shows it even when that check ends the rebuild with no rows.
		    _callStackView.ApplicationName = appName;

            BPInfo curBPInfo;
            // Without the Breakpoint flag the current statement must be known, because the top row
            // takes its position from it. With the flag set, curBPInfo may stay default but is
            // never read.
            if (!GetCurrentBPInfo(e.GuidObject, out curBPInfo) && !onBreakpoint)
            {
                return;
            }

		    // Only CALLTASK__ entries overwrite this. When several occur, the last one in the
		    // stack wins, and the result is published after the loop.
		    String taskName = String.Empty ;

		    // For each stack entry ...
		    for ( int i = 0; i < callStack.Length; i++ )
		    {
			    IDataLocation po = callStack[i].LocationPOU;
			    IDataLocation io = callStack[i].LocationInstance;

			    ICompiledPOU cpou = null;
                IBreakpoint breakpoint = null;

                // On a breakpoint stop only the ICompileContext2 search is used. Otherwise the
                // exact lookup by area and offset runs first and the search is the fallback; a
                // context that is not ICompileContext2 gets no fallback.
                if (onBreakpoint)
                {
                    ICompileContext2 comcon2 = comcon as ICompileContext2;
                    if (comcon2 != null)
                    {
                        breakpoint = comcon2.FindBreakpointByCodePosition(po.Area, (uint)po.Offset, true, ref cpou);
                    }
                }
                else
                {
                    breakpoint = comcon.GetBreakpointByCodePosition(po.Area, (uint)po.Offset, ref cpou);

                    if (breakpoint == null)
                    {
                        ICompileContext2 comcon2 = comcon as ICompileContext2;
                        if (comcon2 != null)
                        {
                            breakpoint = comcon2.FindBreakpointByCodePosition(po.Area, (uint)po.Offset, true, ref cpou);
                        }
                    }
                }

			    // An entry without both a breakpoint and a compiled POU produces no row, so there
			    // can be fewer rows than stack entries.
			    if ( breakpoint != null && cpou != null )
			    {
				    // Compares only the first ten characters. A POU named "CALLTASK__Cyclic"
				    // yields no row and sets taskName to "Cyclic", or to "Cyclic (EXCEPTION) "
				    // when onBreakpoint is set.
				    if ( String.Compare(cpou.Name, 0, "CALLTASK__", 0, "CALLTASK__".Length) == 0 )
				    {
					    // get the task name
					    taskName = cpou.Name.Substring("CALLTASK__".Length);
					    if ( onBreakpoint )
					    {
						    taskName += " (EXCEPTION) ";
					    }
				    }
				    else
				    {
					    ISourcePosition pos = cpou.GetSourcePositionOfBreakpoint( breakpoint );
					    String instancePath = GetInstancePath(comcon, cpou, io.Area, (uint)io.Offset );

					    // The source position's project handle is translated through the BP
					    // manager implementation when one exists; otherwise it is used unchanged.
					    int projectHandle = Common.BPManagerImpl != null ? Common.BPManagerImpl.GetSourceLibraryProjectHandle(pos.ProjectHandle) : pos.ProjectHandle;

                        CallstackNode csNode = null;

                        // The top entry (i is 0) outside a breakpoint stop shows the current
                        // statement's position and length instead of the breakpoint's source
                        // range. The node stores i, the stack index, so skipped entries leave gaps
                        // in those numbers.
                        if (i == 0 && !onBreakpoint)
                        {
                            csNode = new CallstackNode(projectHandle, pos.ObjectGuid, curBPInfo.nPosition, curBPInfo.nLength, instancePath, appName, i, this.State);
                        }
                        else
                        {

                            csNode = new CallstackNode(projectHandle, pos.ObjectGuid, pos.Position, pos.Length, instancePath, appName, i, this.State);
                        }
					    UnderlyingModel.AddRootNode(csNode);

                        
                    }
			    }
		    }	

		    // State becomes the application's: halted on a breakpoint, a row's position can be shown.
		    _callStackView.TaskName = taskName;
		    State = app.ApplicationState;
	    }

        #region current breakpoint info
        /// <summary>
        /// Copies only the project handle, object guid, position and length of the current
        /// statement; substructure, device and flags are discarded. On failure it returns false and
        /// bpinfo stays a default BPInfo.
        /// </summary>
        private bool GetCurrentBPInfo(Guid applicationGuid, out BPInfo bpinfo)
        {
            bpinfo = new BPInfo();
            int nProjectHandle;
            Guid objectGuid;
            long nPosition;
            int nLength;
            string Substructure;
            string Device;
            int nAdditionflags;

            if (!BPMgr.GetCurrentStatement(applicationGuid, out nProjectHandle, out objectGuid, out nPosition, out nLength, out Substructure, out Device, out nAdditionflags))
            {
                return false;
            }

            bpinfo.nProjectHandle = nProjectHandle;
            bpinfo.objectGuid = objectGuid;
            bpinfo.nPosition = nPosition;
            bpinfo.nLength = nLength;

            return true;
        }
        #endregion

        #region Instance path funktions
        /// <summary>
        /// Returns "???" without a context or POU. It returns an empty string for POUs other than
        /// methods and actions or when no instance address matches. For a method (an action), it
        /// returns the instance path of its parent whose absolute address equals area and offset,
        /// e.g. "PLC_PRG.fb1" with method "M" gives "PLC_PRG.fb1.M".
        /// </summary>
        private string GetInstancePath(ICompileContext comcon, ICompiledPOU cpou, UInt16 usArea, UInt32 uiOffset)
	    {
		    if ( comcon == null || cpou == null )
		    {
			    return "???";
		    }

		    String instancePath = String.Empty;
		    // Only methods and actions get a path, and the candidate instance paths come from
		    // their parent's signature.
		    ISignature cposig = comcon.GetSignatureById( cpou.SignatureId );
		    if ( cposig != null && (cposig.POUType == Operator.Method || cposig.POUType == Operator.Action) )
		    {
			    ISignature divsig = comcon.GetSignatureById( cposig.ParentSignatureId );
			    if ( divsig != null )
			    {
				    IVariable[] vars;
				    ISignature[] sigs;
				    String[] instancePaths = comcon.InstancePaths( divsig, out vars, out sigs );
				    foreach ( String path in instancePaths )
				    {
					    // Only absolute addresses can match, and the first path whose area and
					    // offset equal the stack entry's instance location is taken.
					    IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference( comcon.ApplicationGuid, path );
					    // if area and offset of variable reference matches with area and index of
					    // the reference included in instance of the call stack, display path and method
					    if ( varRef.AddressInfo is IAbsoluteAddressInfo 
						    && (varRef.AddressInfo as IAbsoluteAddressInfo).Area == usArea
						    && (varRef.AddressInfo as IAbsoluteAddressInfo).Offset == uiOffset )
					    {
						    // The test uses Name while the appended text is OrgName.
						    if ( cposig.Name != "__MAIN" )
						    {
							    instancePath = path + "." + cposig.OrgName;
						    }
						    else
						    {
							    // the main method is not appended, only the path is displayed
							    instancePath = path;
						    }
						    break;
					    }
				    }
			    }
		    }
		    return instancePath;
	    }

	    #endregion
        #endregion
        #region public methods
        /// <summary>
        /// Compares by reference: the matching row becomes Activated and every other row is
        /// cleared, so a node not in the table deactivates all rows. Each row raises its own change
        /// event.
        /// </summary>
        public void ActivateNode(CallstackNode csNodeParam)
        {   

            // Update children
            for (int i = 0; i < UnderlyingModel.Sentinel.ChildCount; i++)
            {
                CallstackNode csNode = UnderlyingModel.Sentinel.GetChild(i) as CallstackNode;
                if (csNode == csNodeParam)
                {
                    csNode.Activated = true;

                }
                else
                {
                    csNode.Activated = false;
                }
                this.RaiseChanged(new TreeTableModelEventArgs(
                    null,
                    Sentinel.GetIndex(csNode),
                    csNode));
            }


        }

        #endregion
    }
}
