/*
 * Builds a profiling call tree for one application, instruments its compiled POUs for timing or
 * statement coverage, and watches the resulting controller variables while online. After each
 * compile of the application, UpdateCallTree rebuilds the task-rooted tree from the compile
 * context's signatures, and Instrument then rewrites the parse trees of nodes flagged Active
 * (timing) or Coverage. UpdateWatches must run after that, because it creates watches only for the
 * nodes Instrument recorded as covered. Incoming watch values are decoded bit by bit into counts
 * of unreached statements, into editor marks and into messages. Start, stop and reset work by
 * writing boolean control variables to the logged-in application.
 */
using System;
using System.Collections;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.TaskEditor
{
	/// <summary>
	/// Lives for one application of one project; callers should call CleanUp to detach the engine
	/// event handlers subscribed in the constructor.
	/// </summary>
	public class Profiler : IProfiler2, IProfiler
	{
		public event EventHandler CalltreeChanged;
		public event EventHandler ControlWatchesChanged;
		
		Guid _appGuid;
		int _projectHandle;
		  
		/// <summary>
		/// Nodes instrumented for coverage by the most recent Instrument pass, keyed by object
		/// Guid; UpdateWatches creates coverage watches only for these.
		/// </summary>
		private NodeDictionary _covered = new NodeDictionary();
		/// <summary>
		/// Every node ever seen, keyed by object Guid, kept across rebuilds so a node's Active and
		/// Coverage flags survive a recompile.
		/// </summary>
		private NodeDictionary _nodes = new NodeDictionary();
		private ProfilingInfoNodeList _calltree = new ProfilingInfoNodeList();	//tree of nodes
		/// <summary>
		/// Coverage watches keyed by watch expression; each entry ties a watch to its node,
		/// instance index and 32-bit word index.
		/// </summary>
		private OnlineVarDictionary _ovr = new OnlineVarDictionary();
		/// <summary>
		/// Control watches keyed by expression, filled from _watches by CreateControlWatch.
		/// </summary>
		OnlineCtrlVarDictionary _ovrControls = new OnlineCtrlVarDictionary();
		/// <summary>
		/// Control variables watched while profiling: one resets the collected values, the other
		/// switches profiling on and off.
		/// </summary>
		string[] _watches = new string[] { "__PRF_RESET", "__PRF_ON" };
		private Guid _currentTaskGuid = Guid.Empty;
		/// <summary>
		/// Shared by all instances and created on first use through the MessageCategory property.
		/// </summary>
		private static IMessageCategory _messageCategory = null;
		//will be used to detect changes in CalltreeDlg
		private long _timestampApp = 0, _timestampPool = 0;

		/// <summary>
		/// Subscribes to compile events at once; the view-opened handler is attached only if the
		/// engine frame already exists.
		/// </summary>
		public Profiler( Guid appGuid, int projectHandle )
		{
			_appGuid = appGuid;
			_projectHandle = projectHandle;
			
			SystemInstances.LanguageModelMgr.AfterCompile += new CompileEventHandler( OnAfterCompile );
			if( SystemInstances.Engine.Frame != null )
				SystemInstances.Engine.Frame.ViewOpened += new PELTELOR.ElreVia.Core.Views.ViewEventHandler( OnViewOpened );
		}
		
		public Guid CurrentTaskGuid
		{
			get { return _currentTaskGuid; }
			set { _currentTaskGuid = value; }
		}

		/// <summary>
		/// Compiles of other applications are ignored. The tree is rebuilt before instrumenting
		/// because Instrument walks _calltree.
		/// </summary>
		private void OnAfterCompile( object sender, CompileEventArgs e )
		{
			if( e.ApplicationGuid == _appGuid )
			{
				UpdateCallTree();
				Instrument();
			}
		}
		
		protected virtual void OnCalltreeChanged( EventArgs e )
		{
			if ( CalltreeChanged != null )
				CalltreeChanged( this, e );
		}
		
		protected virtual void OnControlWatchesChanged( EventArgs e )
		{
			if ( ControlWatchesChanged != null )
				ControlWatchesChanged( this, e );
		}
		
		
		////////////////////////////////
		// IProfiler implementation //
		////////////////////////////////

		public void CleanUp()
		{
			// Removing a newly created delegate detaches the earlier one, since delegates compare
			// equal when target and method match.
			SystemInstances.LanguageModelMgr.AfterCompile -= new CompileEventHandler( OnAfterCompile );
			if( SystemInstances.Engine.Frame != null )
				SystemInstances.Engine.Frame.ViewOpened -= new PELTELOR.ElreVia.Core.Views.ViewEventHandler( OnViewOpened );
		}

		/// <summary>
		/// Unhooks and releases every watch before clearing both dictionaries, so no OnOvrChanged
		/// call follows for a released watch.
		/// </summary>
		public void DeleteWatches()
		{
			foreach ( ProfilerVarRef pVarRef in _ovr.Values )
			{
				pVarRef.VarRef.Changed -= new OnlineVarRefEventHandler( OnOvrChanged );
				pVarRef.VarRef.Release();
			}
			_ovr.Clear();
			
			foreach ( IOnlineVarRef varRef in _ovrControls.Values )
			{
				varRef.Changed -= new OnlineVarRefEventHandler( OnOvrChanged );
				varRef.Release();
			}
			_ovrControls.Clear();
		}
		
		/// <summary>
		/// Reads all POUs called from the tasks from the application's compile context.
		/// Raises the OnCalltreeChanged() event to update the profiler dialog.
		/// </summary>
		/// <returns>true if there has been a change in the tree since the last update.
		/// </returns>
		public bool UpdateCallTree()
		{
			// Assumed changed until both timestamps of the compile context are seen to equal the
			// stored pair.
			bool updated = true;
			ICompileContext context = SystemInstances.LanguageModelMgr.GetCompileContext( _appGuid );
			
			if ( context == null )
				return false;

			if ( context.TimeStampContext == _timestampApp && context.TimeStampPool == _timestampPool )
				updated = false;
			else
			{
				_timestampApp = context.TimeStampContext;
				_timestampPool = context.TimeStampPool;
			}

			if ( updated )
			{
				// Clears every known node's Used flag; the rebuild sets it again on each node
				// still reachable, so those left false are the stale ones.
				foreach ( ProfilingInfoNode node in _nodes )
					node.Used = false;
			
				_calltree = new ProfilingInfoNodeList();
				// Each task shows up as a signature whose name carries this prefix; only such
				// signatures become roots of the tree.
				string taskPrefix = "CALLTASK__";
				foreach ( ISignature sig in context.AllSignatures )
				{
					if ( sig.Name.StartsWith( taskPrefix ) )
					{
						string sigName = sig.Name;
						Guid signGuid = sig.ObjectGuid;
						ProfilingInfoNode node = null;
						if ( _nodes.ContainsKey( signGuid ) )
						{
							node = _nodes[ signGuid ];
							node.Used = true;
						}
						else
						{
							node = new ProfilingInfoNode( sigName, sig.ObjectGuid, new string[ 0 ] );
							_nodes[ signGuid ] = node;
							node.Used = true;
						}
						_calltree.Add( node );
						BuildCallTreeRecursive( context, sig, node );
					}
				}
				
				// Nodes no longer reached after a recompile lose their timing and coverage flags,
				// so Instrument will not touch them.
				foreach ( ProfilingInfoNode node in _nodes )
				{
					if ( !node.Used )
					{
						node.Active = false;
						node.Coverage = false;
					}
				}
				
				//inform dialog of change
				EventArgs e = new EventArgs();
				OnCalltreeChanged( e );
			}			
			return updated;
		}
		
		/// <summary>
		/// Rebuilds a node's children from scratch out of the signature's callee ids, recursing
		/// depth first. A node reached from several parents is the same shared object, so its
		/// children are cleared and rebuilt on each visit.
		/// </summary>
		private void BuildCallTreeRecursive( 
			ICompileContext context, 
			ISignature sign, 
			ProfilingInfoNode node )
		{
			node.Children.Clear();
			
			foreach ( int calleeId in sign.CalleeIds )
			{
				ISignature calleeSign = context.GetSignatureById( calleeId );
				if ( calleeSign != null )
				{
					// The profiler's own POU and any library POU are left out of the tree.
					if ( calleeSign.Name == "__PROFILER" || calleeSign.LibraryPath.Length != 0 )
						continue;
					
					if ( calleeSign.POUType == Operator.Function ||
					     calleeSign.POUType == Operator.FunctionBlock ||
					     calleeSign.POUType == Operator.StructuredType )
					{
						ProfilingInfoNode newNode = null;
						if ( _nodes.ContainsKey( calleeSign.ObjectGuid ) )
						{
							newNode = _nodes[ calleeSign.ObjectGuid ];
							newNode.Used = true;
						}
						else
						{
							// A function block may have many instances, so all its instance paths
							// are stored; other POU kinds get the signature's OrgName as their
							// single instance.
							if ( calleeSign.POUType == Operator.FunctionBlock )
							{
								IVariable[] inner;
								ISignature[] innerSign;
								string[] instances = context.InstancePaths( 
									calleeSign, out inner, out innerSign );
								newNode = new ProfilingInfoNode( calleeSign.Name,
								                   calleeSign.ObjectGuid,
								                   instances );
								newNode.Used = true;
							}
							else
							{
								newNode = new ProfilingInfoNode( calleeSign.Name,
								                   calleeSign.ObjectGuid,
								                   new string[] { calleeSign.OrgName } );
								newNode.Used = true;
							}
							_nodes[ calleeSign.ObjectGuid ] = newNode;
						}
						if ( newNode != null )
						{
							ICompiledPOU compPOU = ((ICompileContextCommon)context).GetCompiledPOU( calleeSign.ObjectGuid );
							// Refreshed on every visit, so the count follows the latest compile
							// even for nodes reused from _nodes.
							newNode.Lines = GetNumStatements( compPOU );
							
							// A callee called more than once from the same parent is added and
							// descended into only once.
							if ( !node.Children.Contains( newNode ) )
							{
								node.AddChild( newNode );
								BuildCallTreeRecursive( context, calleeSign, newNode );
							}
						}
					}
				}
			}
		}
		
		public IProfilingInfoNode GetCallTree( string taskName )
		{
			// For example "Main" becomes "CALLTASK__MAIN"; the comparison is case-sensitive
			// against this uppercased form, so a root matches only if its stored name is upper
			// case. Returns null when no root matches.
			taskName = "CALLTASK__" + taskName;
			ProfilingInfoNode root = null;
			string taskUpper = taskName.ToUpperInvariant();
			
			foreach ( ProfilingInfoNode node in _calltree )
			{
				if ( node.Name == taskUpper )
				{
					root = node;
					break;
				}
			}
			
			return root;
		}
		
		/// <summary>
		/// True if any node in any task subtree is flagged for timing or coverage; UpdateWatches
		/// uses it to decide on control watches.
		/// </summary>
		public bool HasUnits()
		{
			foreach ( ProfilingInfoNode node in _calltree )
			{
				if ( IsActive( node ) )
					return true;
			}
			return false;
		}
		
		public void UnmarkUnits()
		{
			foreach ( ProfilingInfoNode node in _nodes.Values )
				node.Mark = false;
		}

		/// <summary>
		/// Depth-first check: a node counts as active if it or any descendant has Active or
		/// Coverage set.
		/// </summary>
		private bool IsActive( ProfilingInfoNode node )
		{
			if ( node.Active || node.Coverage )
				return true;
			
			foreach ( ProfilingInfoNode child in node.Children )
			{
				if ( IsActive( child ) )
					return true;
			}
			return false;
		}
		
		public bool IsActive()
		{
			foreach ( ProfilingInfoNode node in _calltree )
			{
				if ( IsActive( node ) )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Clears both flags on every root and, through the private overload, on every descendant;
		/// nodes held only in _nodes are not visited.
		/// </summary>
		public void DeactivateAll()
		{
			foreach ( ProfilingInfoNode node in _calltree )
			{
				node.Active = false;
				node.Coverage = false;
				foreach( ProfilingInfoNode child in node.Children )
				{
					DeactivateAll( child );
				}
			}
		}
		
		private void DeactivateAll( ProfilingInfoNode node )
		{
			node.Active = false;
			node.Coverage = false;
			foreach( ProfilingInfoNode child in node.Children )
			{
				DeactivateAll( child );
			}
		}
		
		
		/// <summary>
		/// Which instrumentation marker a compiled POU already carries.
		/// </summary>
		private enum InstrType : int { None, Timing, Coverage };
		/// <summary>
		/// Recognises instrumented code by shape: the root's first statement must be a sequence
		/// holding exactly one comment whose text is one of the two markers. The instrument methods
		/// insert the marker at index 0 last, which puts it in exactly that place.
		/// </summary>
		private bool IsInstrumented( ICompiledPOU compPOU, out InstrType type )
		{
			type = InstrType.None;
			bool found = false;
			
			ISequenceStatement treeRoot = (ISequenceStatement)compPOU.ParseTree;
			if ( treeRoot != null && treeRoot.Statements.Length > 0 )
			{
				ISequenceStatement seqs = treeRoot.Statements[0] as ISequenceStatement;
				if ( seqs != null && seqs.Statements.Length == 1 )
				{
					ICommentStatement csta = seqs.Statements[0] as ICommentStatement;
					if ( csta != null && csta.Text == "instrumented code: timing" )
					{
						type = InstrType.Timing;
						found = true;
					}
					else if ( csta != null && csta.Text == "instrumented code: coverage" )
					{
						type = InstrType.Coverage;
						found = true;
					}
				}
			}
			return found;
		}
		
		/// <summary>
		/// Wraps the POU body in start and stop timing calls on the node's profiler instance. A POU
		/// carrying either marker is left unchanged, so recompiling does not instrument it twice.
		/// </summary>
		private void InstrumentTiming( ICompiledPOU compPOU, ProfilingInfoNode node )
		{
			InstrType type;
			if ( IsInstrumented( compPOU, out type ) )
				return;
			
			ISequenceStatement treeRoot = (ISequenceStatement)compPOU.ParseTree;
			
			//parse statement to start timing
			if ( treeRoot == null )
				return;
			// Braces are doubled because of string.Format; for a node named FB the result is
			// "{implicit on}__PRF_FB.__starttiming();{implicit off}".
			string prefix = string.Format( "{{implicit on}}__PRF_{0}.__starttiming();{{implicit off}}",
			                               node.Name );
			IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner( prefix, false, false, true, false );
			IParser parser = SystemInstances.LanguageModelMgr.CreateParser( scanner );
			IExpressionTypifier typifier = SystemInstances.LanguageModelMgr.CreateTypifier( _appGuid, compPOU.SignatureId );
			ISequenceStatement code = parser.ParseStatement();
			typifier.TypifyStatement( code );
			if ( code != null )
				treeRoot.InsertStatement( 0, code );

			//visit all statements to find return statements
			TimingVisitor visitor = new TimingVisitor( _appGuid, compPOU );
			visitor.visit( treeRoot );
			
			//parse statement to stop timing
			string postfix = string.Format( "{{implicit on}}__PRF_{0}.__stoptiming();{{implicit off}}",
			                               node.Name );
			scanner = SystemInstances.LanguageModelMgr.CreateScanner( postfix, false, false, true, false );
			parser = SystemInstances.LanguageModelMgr.CreateParser( scanner );
			code = parser.ParseStatement();
			typifier.TypifyStatement( code );
			if ( code != null )
				treeRoot.AddStatement( code );
			
			//mark end of instrumented code
			string instrmark = "(*instrumented code: timing*)";
			scanner = SystemInstances.LanguageModelMgr.CreateScanner( instrmark, true, false, false, false );
			parser = SystemInstances.LanguageModelMgr.CreateParser( scanner );
			// A fresh typifier is created for the marker; the marker is inserted at index 0 after
			// the start call, so it ends up first, where IsInstrumented looks.
			typifier = SystemInstances.LanguageModelMgr.CreateTypifier( _appGuid, compPOU.SignatureId );
			code = parser.ParseStatement();
			typifier.TypifyStatement( code );
			if ( code != null )
				treeRoot.InsertStatement( 0, code );
		}
		
		/// <summary>
		/// Refills _covered on each pass, so it lists only the nodes instrumented this time.
		/// Returns false without change when no compile context exists.
		/// </summary>
		private bool Instrument()
		{
			_covered.Clear();
			
			ICompileContext context = SystemInstances.LanguageModelMgr.GetCompileContext( _appGuid );
			if ( context == null )
				return false;
			
			foreach( ProfilingInfoNode node in _calltree )
			{
				InstrumentTreeRecursive( context, node );
			}
			return true;
		}
		
		private void InstrumentTreeRecursive( ICompileContext context, ProfilingInfoNode node )
		{
			//instrument node
			ICompiledPOU compPOU = ((ICompileContextCommon)context).GetCompiledPOU( node.ObjectGuid );
			if ( compPOU != null )
			{
				// Timing takes priority: a node with both flags set gets timing only and is not
				// recorded in _covered.
				if ( node.Active )
					InstrumentTiming( compPOU, node );
				else if ( node.Coverage )
				{
					InstrumentCoverage( compPOU, node );
					_covered[ node.ObjectGuid ] = node;
				}
			}
			
			//instrument subtree
			foreach( ProfilingInfoNode child in node.Children )
			{
				InstrumentTreeRecursive( context, child );
			}
		}
		
		/// <summary>
		/// Records statement positions for the node and, when there are several instances, prepends
		/// code that stores which instance is running. Only an existing coverage marker stops it,
		/// so a POU already instrumented for timing still gets coverage code.
		/// </summary>
		private void InstrumentCoverage( ICompiledPOU compPOU, ProfilingInfoNode node )
		{
			InstrType type;
			if ( IsInstrumented( compPOU, out type ) && type == InstrType.Coverage )
				return;
			
			IScanner scanner = null;
			IParser parser = null;
			IExpressionTypifier typifier = null;
			ISequenceStatement treeRoot = (ISequenceStatement)compPOU.ParseTree;
			ISequenceStatement code = null;
			if ( treeRoot == null )
				return;

			//visit all statements to mark statements in sequence
			CoverageVisitor visitor0 = new CoverageVisitor( _appGuid, compPOU, true );
			try
			{
				// Exceptions while visiting are swallowed, so StatementPositions may hold only
				// what was collected before the failure.
				visitor0.visit( treeRoot );
			}
			catch{}
			node.StatementPositions = visitor0.StatementPositions;

			//create statement to identify instance when called multiple times
			if ( node.Instances[ 0 ].ToUpperInvariant() != node.Name.ToUpperInvariant() )
			{
				System.Text.StringBuilder csta = new System.Text.StringBuilder();
				csta.Append( "{implicit on}\r\n");
				// For instances "P.fb1" and "P.fb2" of FB this yields "IF (THIS = P.fb1) THEN
				// __PRF_FB_INSTVAR := 0; ELSIF (THIS = P.fb2) THEN __PRF_FB_INSTVAR := 1; END_IF",
				// so the instance variable holds that instance's index in Instances.
				csta.AppendFormat( "IF (THIS = {0}) THEN\r\n\t__PRF_{1}_INSTVAR := 0;\r\n", node.Instances[ 0 ], node.Name );
				for ( int i = 1; i < node.Instances.Length; i++ )
					csta.AppendFormat( "ELSIF (THIS = {0}) THEN\r\n\t__PRF_{1}_INSTVAR := {2};\r\n", node.Instances[ i ], node.Name, i );
				csta.Append( "END_IF\n\r" );
				csta.Append( "{implicit off}\r\n");
				scanner = SystemInstances.LanguageModelMgr.CreateScanner( csta.ToString(), true, false, true, false );
				parser = SystemInstances.LanguageModelMgr.CreateParser( scanner );
				typifier = SystemInstances.LanguageModelMgr.CreateTypifier( _appGuid, compPOU.SignatureId );
				code = parser.ParseStatement();
				typifier.TypifyStatement( code );
				if ( code != null )
				  	treeRoot.InsertStatement( 0, code );
			}
			
			//mark end of instrumented code
			string instrmark = "(*instrumented code: coverage*)";
			scanner = SystemInstances.LanguageModelMgr.CreateScanner( instrmark, true, false, false, false );
			parser = SystemInstances.LanguageModelMgr.CreateParser( scanner );
			typifier = SystemInstances.LanguageModelMgr.CreateTypifier( _appGuid, compPOU.SignatureId );
			code = parser.ParseStatement();
			typifier.TypifyStatement( code );
			if ( code != null )
				treeRoot.InsertStatement( 0, code );
		}
		
		/// <summary>
		/// Counts statements with a non-instrumenting CoverageVisitor; returns -1 when there is no
		/// compiled POU or parse tree, and whatever was counted if the visit throws.
		/// </summary>
		private int GetNumStatements( ICompiledPOU compPOU )
		{
			int numStatements = -1;
			if ( compPOU != null )
			{
				CoverageVisitor visitor = new CoverageVisitor( Guid.Empty, compPOU, false );
				ISequenceStatement treeRoot = (ISequenceStatement)compPOU.ParseTree;
				if ( treeRoot != null )
				{
					try
					{
						visitor.visit( treeRoot );
					}
					catch{}
					numStatements = visitor.Statements;
				}
			}
			return numStatements;
		}
		
		/// <summary>
		/// Failures, such as an expression that cannot be resolved, are swallowed and leave no
		/// entry for that expression.
		/// </summary>
		private void CreateControlWatch( string expression )
		{
			try
			{
				IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference( _appGuid, expression );
				_ovrControls[ expression ] = SystemInstances.OnlineMgr.CreateWatch( varRef );
				_ovrControls[ expression ].Changed += new OnlineVarRefEventHandler( OnOvrChanged );
			}
			catch{}
		}
		
		/// <summary>
		/// Watches one 32-bit word of the node's coverage array per instance, i covering instances
		/// and j the words. With Lines = 70, j runs 0..2, so two instances give six watches,
		/// __PRF_FB_LINES[0,0] to [1,2]. The first failure stops the loops and keeps the watches
		/// created so far.
		/// </summary>
		private void CreateWatch( ProfilingInfoNode node )
		{
			IVarRef varRef = null;
			IOnlineVarRef ovarRef = null;
			
			try
			{
				for ( int i = 0; i < node.Instances.Length; i++ )
				{
					for ( int j = 0; j <= node.Lines / 32; j++ )
				  	{
						varRef = SystemInstances.LanguageModelMgr.GetVarReference( _appGuid, "__PRF_" + node.Name +
						                                                          "_LINES[" + i + "," + j + "]" );
						ovarRef = SystemInstances.OnlineMgr.CreateWatch( varRef );
						ovarRef.Changed += new OnlineVarRefEventHandler( OnOvrChanged );
						_ovr[ ovarRef.Expression ] = new ProfilerVarRef( ovarRef, node, i, j );
					}
				}
			}
			catch{}
		}
		
		/// <summary>
		/// An editor matches when its description contains "&lt;application name&gt;.&lt;instance
		/// path&gt;" for the watch's instance, compared case-sensitively as a substring.
		/// </summary>
		private bool MatchEditor( ProfilerVarRef pvarRef, PELTELOR.ElreVia.POUEditor.IPOUEditor pouEditor )
		{
			IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub( _projectHandle, _appGuid );
			string pouName = stub.Name;
			
			string inst = pouName + "." + pvarRef.Node.Instances[ pvarRef.Instance ];
			return pouEditor.Description.IndexOf( inst ) >= 0;
		}
		
		/// <summary>
		/// Each bit of the watched word stands for one statement group: a set bit means reached, a
		/// clear bit adds an information message. Size is the number of bits used in this word,
		/// e.g. Lines = 70 leaves 70 % 32 = 6 in the final word.
		/// </summary>
		private void SetMessages( ProfilerVarRef pvarRef )
		{
			IProfilingInfoNode node = pvarRef.Node;
			uint value = (uint)pvarRef.VarRef.Value;
			int index = pvarRef.Index, size;
			ArrayList lines = node.StatementPositions;
			
			if ( index == lines.Count )
				size = (int)node.Lines % 32;
			else
				size = 32;
			if ( lines != null )
			{
				WordDescriptor word = (WordDescriptor)lines[ index ];
				uint mask = 1;
				for ( int i = 0; i < size; i++ )
				{
					if ( (mask & value) == 0 )
					{
						Position statementPos = word[ i ];
						if ( statementPos != null && statementPos.Next != null )
						{
							// A group of two gives "2 Statements not reached"; the message points
							// at the code position of the first position after the group's head.
							string message = string.Format( "{0} Statement{1} not reached", statementPos.GetLength(),
							                                statementPos.GetLength() == 1 ? "" : "s" );
							//Inform user
							statementPos = statementPos.Next;
							
							ProfilingMessage info = new ProfilingMessage( Severity.Information, message, 
							                                             node.ObjectGuid, statementPos.CodePosition );
							SystemInstances.MessageStorage.AddMessage( MessageCategory, info );
						}
					}
					mask = mask << 1;
				}
			}
		}
		
		/// <summary>
		/// Walks the same bit layout as SetMessages, marking every text position of unreached
		/// groups with 1 and unmarking reached ones with -1. The last word is taken as index Count
		/// - 1 here.
		/// </summary>
		private void SetMarksInEditor( ProfilerVarRef pvarRef, PELTELOR.ElreVia.POUEditor.IPOUEditor pouEditor )
		{
			IProfilingInfoNode node = pvarRef.Node;
			uint value = (uint)pvarRef.VarRef.Value;

			int index = pvarRef.Index, size;
			ArrayList lines = node.StatementPositions;
			if ( index == lines.Count - 1 )
				size = (int)node.Lines % 32;
			else
				size = 32;

			if ( lines != null )
			{
				WordDescriptor word = lines[ index ] as WordDescriptor;
				uint mask = 1;
				for ( int i = 0; i < size; mask = (mask << 1), i++ )
				{
					Position pos = word[ i ];
					if ( ( mask & value ) == 0 ) // mark statements not reached
					{
						// The head Position carries no code position; each following link is
						// marked in turn.
						while( pos.Next != null )
						{
							Position textPos = pos.Next;
							pouEditor.ImplementationEditorView.Mark( textPos.CodePosition, 1, pouEditor );
							
							pos = pos.Next;
						}
					}
					else		// unmark statements reached
					{
						while( pos.Next != null )
						{
							Position textPos = pos.Next;
							pouEditor.ImplementationEditorView.Mark( textPos.CodePosition, -1, pouEditor );
							
							pos = pos.Next;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Reports every coverage word; a word that fails to decode is skipped without stopping the
		/// rest.
		/// </summary>
		private void ShowMessages()
		{
			foreach ( ProfilerVarRef varRef in _ovr.Values )
			{
				try
				{
					SetMessages( varRef );
				}
				catch{}
			}
		}

		#region Private Properties
		
		private static IMessageCategory MessageCategory 
		{ 
			get 
			{
				if ( _messageCategory == null )
					_messageCategory = new ProfilingMessageCategory();
				
				return _messageCategory; 
			}
		}	

		#endregion	

		/// <summary>
		/// Handles both kinds of watch. A control watch with a valid value only tells the dialog to
		/// refresh. A coverage watch recomputes its node's unreached total, raises the node's
		/// change event, then marks every open POU editor showing the same instance. All exceptions
		/// are dropped.
		/// </summary>
		private void OnOvrChanged( IOnlineVarRef varRef )
		{
			try
			{
				if ( _ovrControls.ContainsKey( varRef.Expression.ToString() ) &&
				     varRef.State == VarRefState.Ok )
				{
					//inform dialog to update itself
					OnControlWatchesChanged( new EventArgs() );
				}

				if ( _ovr.ContainsKey( varRef.Expression ) &&
				    varRef.State == VarRefState.Ok )
				{
					ProfilerVarRef pVarRef = _ovr[ varRef.Expression ];
					//update coverage info
					pVarRef.Node.StatementsNotReached = ComputeNotReachedStatements( pVarRef.Node );
					pVarRef.Node.RaiseCoverageChanged(); //inform dialog to update itself
					
					//highlight in all opened editors
					IEditor[] editors = SystemInstances.Engine.EditorManager.GetEditors();
					foreach ( IEditor editor in editors )
					{
						if ( editor is PELTELOR.ElreVia.POUEditor.IPOUEditor )
						{
							if ( MatchEditor( pVarRef, editor as PELTELOR.ElreVia.POUEditor.IPOUEditor ) )
								SetMarksInEditor( pVarRef, editor as PELTELOR.ElreVia.POUEditor.IPOUEditor );
						}
					}
				}
			}
			catch{} //ignore exceptions
		}
		
		/// <summary>
		/// Sums unreached statements over every coverage watch of the node, covering all instances
		/// and words, not only the watch that changed.
		/// </summary>
		private int ComputeNotReachedStatements( ProfilingInfoNode node )
	  	{
			int nNotReached = 0;
			foreach ( ProfilerVarRef pvarRef in _ovr )
			{
				if( pvarRef.Node == node )
					nNotReached += GetNotReachedStatements( pvarRef );
			}
			return nNotReached;
	  	}
		
		/// <summary>
		/// Same bit decoding as SetMessages, but it adds group lengths instead of reporting them: a
		/// clear bit whose group has 3 positions after the head adds 3.
		/// </summary>
		private int GetNotReachedStatements( ProfilerVarRef pvarRef )
		{
			IProfilingInfoNode node = pvarRef.Node;
			uint value = (uint)pvarRef.VarRef.Value;
			int index = pvarRef.Index, size;
			ArrayList lines = node.StatementPositions;
			int notReached = 0;

			if ( index == lines.Count )
				size = (int)node.Lines % 32;
			else
				size = 32;
			if ( lines != null )
			{
				WordDescriptor word = (WordDescriptor)lines[ index ];
				uint mask = 1;
				for ( int i = 0; i < size; i++ )
				{
					if ( (mask & value) == 0 )
					{
						Position statementPos = word[ i ];
						if ( statementPos != null && statementPos.Next != null )
						{
							notReached += statementPos.GetLength();
						}
					}
					mask = mask << 1;
				}
			}
			return notReached;
		}

		
		/// <summary>
		/// Applies current coverage marks to a POU editor as it opens, so editors opened after
		/// values arrived still show them.
		/// </summary>
		private void OnViewOpened( object sender, PELTELOR.ElreVia.Core.Views.ViewEventArgs e )
		{
			if ( e.View is PELTELOR.ElreVia.POUEditor.IPOUEditor )
			{
				PELTELOR.ElreVia.POUEditor.IPOUEditor pouEditor = e.View as PELTELOR.ElreVia.POUEditor.IPOUEditor;
				foreach ( ProfilerVarRef pvarRef in _ovr.Values )
				{
					if( MatchEditor( pvarRef, pouEditor ) )
					{
						try
						{
							SetMarksInEditor( pvarRef, pouEditor );
						}
						catch{}
					}
				}
			}
		}
		
		/// <summary>
		/// Rebuilds all watches from scratch; call it after instrumentation so _covered is current.
		/// Control watches are created only when something is being profiled.
		/// </summary>
		public void UpdateWatches()
		{
			DeleteWatches();
			foreach ( ProfilingInfoNode node in _covered.Values )
			{
				CreateWatch( node );
			}

			if ( _covered.Values.Count > 0 || HasUnits() )
			{
				foreach ( string str in _watches )
					CreateControlWatch( str );
			}
		}
		
		/// <summary>
		/// Works only while logged in and with the control watch present; it writes TRUE to the
		/// on-switch, then logs a start line with application name and current time. Failures are
		/// swallowed.
		/// </summary>
		public void StartProfiling()
		{
			IOnlineApplication onlineApp = SystemInstances.OnlineMgr.GetApplication( _appGuid );
			if ( onlineApp != null 
			    && onlineApp.IsLoggedIn
			    && _ovrControls[ "__PRF_ON" ] != null )
			{
				try
				{
					_ovrControls[ "__PRF_ON" ].PreparedValue = (bool)true;
					onlineApp.WriteVariables( new IOnlineVarRef[1]{ _ovrControls[ "__PRF_ON" ] } );

					//add info to messages
					IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub( _projectHandle, _appGuid );
					string pouName = stub.Name;

					string message = string.Format( "--- {1} : {0} : {2} ---", 
					                               pouName, 
					                               SystemInstances.Engine.ResourceManager.GetString( typeof( Strings ),
					                                                                                "ProfilingStartedMsg" ),
					                               System.DateTime.Now );
					ProfilingMessage info = new ProfilingMessage( Severity.Text, message, Guid.Empty, 0 );
					SystemInstances.MessageStorage.AddMessage( MessageCategory, info );
				}
				catch{}
			}
		}
		/// <summary>
		/// Writes FALSE to the on-switch and, before logging the stop line, reports all unreached
		/// statements from the current watch values.
		/// </summary>
		public void StopProfiling()
		{
			IOnlineApplication onlineApp = SystemInstances.OnlineMgr.GetApplication( _appGuid );
			if ( onlineApp != null 
			    && onlineApp.IsLoggedIn
			    && _ovrControls[ "__PRF_ON" ] != null )
			{
				try
				{
					_ovrControls[ "__PRF_ON" ].PreparedValue = (bool)false;
					onlineApp.WriteVariables( new IOnlineVarRef[1]{ _ovrControls[ "__PRF_ON" ] } );
					
					ShowMessages();

					//add info to messages
					IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub( _projectHandle, _appGuid );
					string pouName = stub.Name;

					string message = string.Format( "--- {1} : {0} : {2} ---", 
					                               pouName, 
					                               SystemInstances.Engine.ResourceManager.GetString( typeof( Strings ),
					                                                                                "ProfilingStoppedMsg" ),
					                               System.DateTime.Now );
					ProfilingMessage info = new ProfilingMessage( Severity.Text, message, Guid.Empty, 0 );
					SystemInstances.MessageStorage.AddMessage( MessageCategory, info );
				}
				catch{}
			}
		}
		
		/// <summary>
		/// The reset write needs a login, but the local unreached counts are zeroed for covered
		/// nodes even when offline.
		/// </summary>
		public void ResetValues()
		{
			IOnlineApplication onlineApp = SystemInstances.OnlineMgr.GetApplication( _appGuid );
			if ( onlineApp != null 
			    && onlineApp.IsLoggedIn
			    && _ovrControls[ "__PRF_RESET" ] != null )
			{
				try
				{
					_ovrControls[ "__PRF_RESET" ].PreparedValue = (bool)true;
					onlineApp.WriteVariables( new IOnlineVarRef[1]{ _ovrControls[ "__PRF_RESET" ] } );
				}
				catch{}
			}
			foreach ( ProfilingInfoNode node in _covered.Values )
			{
				node.StatementsNotReached = 0;
			}
		}
		
		/// <summary>
		/// False unless the on-switch watch exists and holds a valid value; a value that is not a
		/// boolean also gives false.
		/// </summary>
		public bool IsRunning()
		{
			bool bRunning = false;
			if ( _ovrControls[ "__PRF_ON" ] != null )
			{
				if ( _ovrControls[ "__PRF_ON" ].State == VarRefState.Ok )
				{
					try
					{
						bRunning = (bool)_ovrControls[ "__PRF_ON" ].Value;
					}
					catch{}
				}
			}
			return bRunning;
		}

		/// <summary>
		/// True only when an online application exists for this Guid and is logged in.
		/// </summary>
		public bool IsOnline()
		{
			IOnlineApplication onlineApp = SystemInstances.OnlineMgr.GetApplication( _appGuid );
			return onlineApp != null && onlineApp.IsLoggedIn ? true : false;
		}
	}
}
