/*
 * Keeps a two-way map between compiled library project handles and the source projects reloaded
 * for them, closing a source project when it is replaced or cleared. It also walks a compiled
 * POU's parse tree to gather the positions and lengths at which execution can stop. The two
 * gathered lists are returned as parallel arrays, which BreakpointPositionList wraps with a time
 * stamp and uses to match a cursor position to one of those spots. BPImages loads the breakpoint
 * and watchpoint icons once and chooses one from a breakpoint's enabled, hit, watchpoint and
 * condition state.
 */
namespace PELTELOR.ElreVia.Breakpoints
{
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using System.Diagnostics;
	using System.Collections.Generic;

	using PELTELOR.ElreVia;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.LanguageModelUtilities;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.DeviceObject;
	using PELTELOR.ElreVia.PlcLogicObject;

	/// <summary>
	/// Both dictionaries are kept as mirror images, so a handle can be looked up from either side;
	/// the getters fall back to the handle passed in when no mapping exists.
	/// </summary>
	internal class ReloadedSourceLibraries
	{
		/// <summary>
		/// Maps a compiled library project handle to the handle of the source project reloaded for
		/// it.
		/// </summary>
		private Dictionary<int, int> _compiledToSource = new Dictionary<int, int>();
		private Dictionary<int, int> _sourceToCompiled = new Dictionary<int, int>();

		/// <summary>
		/// Remove all existing associations.
		/// This method usually is called to restore the initial state of an application
		/// session.
		/// </summary>
		internal void Clear()
		{
			// Each mapped source project is closed before the maps are emptied; the per-project
			// catch means one failing Close does not stop the others from being closed or the maps
			// from being cleared.
			foreach (int nSourceProjectHandle in _sourceToCompiled.Keys)
			{
				try
				{
					IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(nSourceProjectHandle);
					if (project != null)
						project.Close();
				}
				catch {}
			}
			_compiledToSource.Clear();
			_sourceToCompiled.Clear();
		}

		
		internal void PutSourceLibrary(int nCompiledProjectHandle, int nSourceProjectHandle)
		{
			// A compiled handle maps to at most one source project, so an earlier source project
			// for it is closed and both directions of the old pair are removed before the new pair
			// is stored.
			if (_compiledToSource.ContainsKey(nCompiledProjectHandle))
			{
				try
				{
					IProject project = SystemInstances.Engine.Projects.GetProjectByHandle((int)_compiledToSource[nCompiledProjectHandle]);
					if (project != null)
						project.Close();

					_sourceToCompiled.Remove (_compiledToSource[nCompiledProjectHandle]);
					_compiledToSource.Remove(nCompiledProjectHandle);
				}
				catch {}
			}

			// Stored even if closing the previous source project threw, so the new association
			// always takes effect.
			_compiledToSource[nCompiledProjectHandle] = nSourceProjectHandle;
			_sourceToCompiled[nSourceProjectHandle] = nCompiledProjectHandle;
		}

		
		internal bool HasSourceLibrary(int nCompiledProjectHandle)
		{
			return _compiledToSource.ContainsKey(nCompiledProjectHandle);
		}

		
		/// <summary>
		/// Returns the input handle unchanged when no source library is mapped, so a caller can use
		/// the result as a project handle either way.
		/// </summary>
		internal int GetSourceLibraryProjectHandle(int nCompiledProjectHandle)
		{
			if (_compiledToSource.ContainsKey(nCompiledProjectHandle))
				return (int)_compiledToSource[nCompiledProjectHandle];
			return nCompiledProjectHandle;
		}

		/// <summary>
		/// Accepts a source or a compiled handle: a known source handle is translated, and any
		/// other handle, including a compiled one, comes back as is.
		/// </summary>
		internal int GetCompiledLibraryProjectHandle(int nSourceOrCompiledProjectHandle)
		{
			if (_sourceToCompiled.ContainsKey(nSourceOrCompiledProjectHandle))
				return (int)_sourceToCompiled[nSourceOrCompiledProjectHandle];
			return nSourceOrCompiledProjectHandle;
		}
	}

	/// <summary>
	/// Holds parallel arrays of packed source positions and their lengths, as produced by
	/// BreakpointCollector.Run, together with a time stamp supplied by the caller.
	/// </summary>
	internal class BreakpointPositionList
	{
		private long[] _positions;
		private int[] _lengths;
		private long _nTimeStamp;

		/// <summary>
		/// The arrays are stored by reference, not copied, so later changes by the caller show
		/// through Positions and Lengths.
		/// </summary>
		public BreakpointPositionList(long[] positions, int[] lengths, long nTimeStamp)
		{
			if (positions == null)
				throw new ArgumentNullException("positions");
			if (lengths == null)
				throw new ArgumentNullException("lengths");
			if (positions.Length != lengths.Length)
				throw new ArgumentException ("'positions' and 'lengths' must have the same size.");
			
			_positions = positions;
			_lengths = lengths;
			_nTimeStamp = nTimeStamp;
		}

		public long[] Positions
		{
			get { return _positions; }
		}

		public int[] Lengths
		{
			get { return _lengths; }
		}

		public long TimeStamp
		{
			get 
			{ 
				return _nTimeStamp;
			}
		}

		/// <summary>
		/// Ermittelt, ob die gegebene Position mit einer Breakpoint-Position zusammenpasst.
		/// </summary>
		/// <param name="nPosition">Position der Source, die abgeprüft werden soll.</param>
		/// <param name="nStartPosition">Returns the normalized position which is used for comparison.</param>
		/// <param name="nLength">Falls die Position mit 'nPosition' identisch ist, wird die Länge des
		/// Breakpoints zurückgegeben.</param>
		/// <returns>True, wenn die Positionen zusammenpassen.</returns>
		public bool IsPosition(long nPosition, out long nStartPosition, out int nLength)
		{
			Debug.Assert(_positions.Length == _lengths.Length);

			long nPositionLine;
			short nPositionOffset;
			// Both the queried position and each stored position are split into a line and an
			// offset within that line; only positions on the same line can match.
			PositionHelper.SplitPosition(nPosition, out nPositionLine, out nPositionOffset);

			for (int i = 0; i < _positions.Length; i++)
			{
				long nBpPositionLine;
				short nBpPositionOffset;

				PositionHelper.SplitPosition(_positions[i], out nBpPositionLine, out nBpPositionOffset);
				// A match needs the offset inside the half-open span [start, start + length); for
				// a stored entry at offset 4 with length 3, offsets 4, 5 and 6 match and 7 does
				// not.
				if (nBpPositionLine == nPositionLine &&
					nBpPositionOffset <= nPositionOffset &&
					nPositionOffset < nBpPositionOffset + _lengths[i])
				{
					nStartPosition = _positions[i];
					nLength = _lengths[i];
					return true;
				}

				// special case: Compiler delivers the position at the end of the
				//               row as the position if the cursor should be set
				//               on the breakpoint if the row is empty
				if (i == 0 && nBpPositionLine == nPositionLine &&
					nPositionOffset <= nBpPositionOffset)
				{
					nStartPosition = _positions[i];
					nLength = _lengths[i];
					return true;
				}
				// Mirrors the first-entry case for the last array entry: an offset at or past its
				// end on the same line is mapped to it. The i == 0 and last-index tests refer to
				// array order, not to the order of entries on the line.
				if (i == _positions.Length - 1 && nBpPositionLine == nPositionLine &&
					nPositionOffset >= nBpPositionOffset + _lengths[i])
				{
					nStartPosition = _positions[i];
					nLength = _lengths[i];
					return true;
				}
			}
			// No entry on the queried line covered or bordered the offset; -1 and 0 signal "no
			// position".
			nStartPosition = -1;
			nLength = 0;
			return false;
		}
	}

	/// <summary>
	/// Ermittelt die für den Breakpoint möglichen Positionen im Quelltext, d.h. sind an dieser
	/// Position zwischen Anweisungen eine <see cref="PELTELOR.ElreVia.Core.LanguageModel.IBreakPointStatement"/>-Anweisung.
	/// </summary>
	internal class BreakpointCollector : IExprVisitor
	{
		/// <summary>
		/// Set after an explicit breakpoint statement is recorded, so that the next
		/// CollectBreakpoint call adds nothing; CollectNonStatementBreakpoint neither reads nor
		/// resets it.
		/// </summary>
		private bool _skipNext;
        /// <summary>
        /// The POU being scanned; its BreakpointList restricts which statement positions are
        /// accepted.
        /// </summary>
        private ICompiledPOU _cpou;

		/// <summary>
		/// Parallel lists: entry i of _lengthList is the length belonging to entry i of
		/// _positionList.
		/// </summary>
		private ArrayList _positionList = new ArrayList();
		private ArrayList _lengthList = new ArrayList();

		/// <summary>
		/// Instances are only created inside Run, so the lists and flags always start empty for
		/// each scan.
		/// </summary>
		private BreakpointCollector()
		{}

		/// <summary>
		/// Positions come out in visiting order, which is post-order for compound statements: a
		/// statement's nested parts are recorded before the statement itself.
		/// </summary>
		public static void Run (ICompiledPOU compiledPOU, out long[] positions, out int[] lengths)
		{
			BreakpointCollector visitor = new BreakpointCollector();
		    visitor._cpou = compiledPOU;
			// With no POU or no parse tree, nothing is visited and both output arrays are empty
			// rather than null.
			if (compiledPOU != null && compiledPOU.ParseTree != null)
				compiledPOU.ParseTree.AcceptVisitor (visitor);

			positions = new long[visitor._positionList.Count];
			visitor._positionList.CopyTo (positions);
			lengths = new int[visitor._lengthList.Count];
			visitor._lengthList.CopyTo (lengths);
		}

		#region IExprVisitor Members

		public void visit(IVariableExpression variable)
		{
			// halten nicht
		}

		public void visit(IAddressExpression address)
		{
			// halten nicht
		}

		public void visit(ILiteralExpression literal)
		{
			// halten nicht
		}

		public void visit(IBaseExpression baseexp)
		{
			// halten nicht
		}

		public void visit(IThisExpression thisexp)
		{
			// halten nicht
		}

		public void visit(ICommentStatement comment)
		{
			// halten nicht 
			// eigentlich möglich, braucht man aber nicht
		}

		/// <summary>
		/// The statement's own BPPosition value is stored as is, not rebuilt with CombinePosition,
		/// and it skips the table check that CollectBreakpoint applies.
		/// </summary>
		public void visit(IBreakPointStatement bpstate)
		{
			_positionList.Add (bpstate.BPPosition);
			_lengthList.Add ((int)bpstate.Position.Length);
			_skipNext = true;
		}

		public void visit(IEmptyStatement empty)
		{
			CollectBreakpoint (empty);
		}

		public void visit(IPragmaStatement pragma)
		{
			// halten nicht
		}

		public void visit(ILabelStatement label)
		{
			CollectBreakpoint (label);
		}
		
		public void visit(IContinueStatement cont)
		{
			CollectBreakpoint (cont);
		}

		public void visit(IExitStatement exit)
		{
			CollectBreakpoint(exit);
		}
		
		/// <summary>
		/// Each branch body is visited and then also recorded by its own position, gated on the
		/// CASE statement's step flag; the CASE statement itself is recorded last.
		/// </summary>
		public void visit(ICaseStatement casest)
		{
			casest.Switch.AcceptVisitor(this);
			ICase[] acasest = casest.Cases;
			foreach (ICase onecase in acasest)
			{
				onecase.Label.AcceptVisitor(this);
				onecase.Controlled.AcceptVisitor(this);
				CollectNonStatementBreakpoint(onecase.Controlled, casest);
			}
			if (casest.Else != null)
			{
				casest.Else.AcceptVisitor(this);
				CollectNonStatementBreakpoint(casest.Else, casest);
			}

			CollectBreakpoint(casest);
		}
		
		public void visit(ICaseLabelStatement caselabel)
		{
			IExpression[] aexp = caselabel.cases;
			foreach (IExpression exp in aexp)
				exp.AcceptVisitor(this);

			CollectBreakpoint(caselabel);
		}
		
		public void visit(ICaseRangeExpression caserange)
		{
			caserange.Low.AcceptVisitor(this);
			caserange.High.AcceptVisitor(this);
		}

		public void visit(IGlobalScopeExpression globexp)
		{
			globexp.Base.AcceptVisitor(this);
		}

		public void visit(IDeRefAccessExpression deref)
		{
			deref.Base.AcceptVisitor(this);
		}

		public void visit(ICompoAccessExpression compo)
		{
			compo.Left.AcceptVisitor(this);
			compo.Right.AcceptVisitor(this);
		}

		public void visit(IIndexAccessExpression indexaccess)
		{
			indexaccess.Var.AcceptVisitor(this);
			IExpression[] acc = indexaccess.Accesses;
			foreach (IExpression expaccess in acc)
				expaccess.AcceptVisitor(this);
		}

		public void visit(IConversionExpression conv)
		{
			conv.Exp.AcceptVisitor(this);
		}

		public void visit(IOperatorExpression op)
		{
			IExpression[] aOperands = op.Operands;
			foreach (IExpression operand in aOperands)
				operand.AcceptVisitor(this);
		}

		public void visit(ICallExpression call)
		{
			if (call.Condition != null)
				call.Condition.AcceptVisitor(this);
			call.Callee.AcceptVisitor(this);
			IAssignmentExpression[] aInputs = call.InputAssigns;
			IAssignmentExpression[] aOutputs = call.OutputAssigns;

			foreach (IAssignmentExpression exp in aInputs)
			{
				exp.AcceptVisitor(this);
			}

			foreach (IAssignmentExpression exp in aOutputs)
			{
				exp.AcceptVisitor(this);
			}
		}

		/// <summary>
		/// The expression is visited first so that anything nested is recorded before the statement
		/// that holds it.
		/// </summary>
		public void visit(IExpressionStatement expstat)
		{
			expstat.Expr.AcceptVisitor(this);
			CollectBreakpoint(expstat);
		}

		public void visit(IJumpStatement gotost)
		{
			if (gotost.Condition != null)
			{
			    gotost.Condition.AcceptVisitor(this);
			}

			CollectBreakpoint(gotost);
		}

		public void visit(IReturnStatement returnst)
		{
			if (returnst.Condition != null)
			{
				returnst.Condition.AcceptVisitor(this);
			}

			CollectBreakpoint(returnst);
		}

		/// <summary>
		/// ELSIF conditions are recorded as stop positions of their own, gated on the IF
		/// statement's flag; the THEN and ELSE branches only add what they contain.
		/// </summary>
		public void visit(IIfStatement ifst)
		{
			ifst.Condition.AcceptVisitor(this);
			ifst.IfThen.AcceptVisitor(this);
			IElseIf[] elseifs = ifst.ElseIf;
			if (elseifs != null)
			{
				foreach (IElseIf elseif in elseifs)
				{
					elseif.Condition.AcceptVisitor(this);
					CollectNonStatementBreakpoint(elseif.Condition, ifst);
					elseif.Controlled.AcceptVisitor(this);
				}
			}

			if (ifst.IfElse != null)
			{
				ifst.IfElse.AcceptVisitor(this);
			}

			CollectBreakpoint(ifst);
		}

		public void visit(IAssignmentExpression assign)
		{
			assign.LValue.AcceptVisitor(this);
			assign.RValue.AcceptVisitor(this);
		}

		/// <summary>
		/// The sequence itself is recorded after all of its statements, so its position follows
		/// theirs in the output.
		/// </summary>
		public void visit(ISequenceStatement seq)
		{
			IStatement[] seqstatements =seq.Statements;
			foreach (IStatement statement in seqstatements)
				statement.AcceptVisitor(this);
			CollectBreakpoint(seq);
		}

		/// <summary>
		/// The upper bound and the optional BY expression are recorded as separate stop positions;
		/// the start expression is only visited.
		/// </summary>
		public void visit(IForStatement forloop)
		{
			forloop.CounterStart.AcceptVisitor(this);
			forloop.UpperBound.AcceptVisitor(this);
			CollectNonStatementBreakpoint(forloop.UpperBound, forloop);
			if (forloop.By != null)
			{
				forloop.By.AcceptVisitor(this);
				CollectNonStatementBreakpoint(forloop.By, forloop);
			}
			forloop.Controlled.AcceptVisitor (this);
			CollectBreakpoint(forloop);
		}

		/// <summary>
		/// The UNTIL condition gets its own stop position after the body, while the WHILE condition
		/// below is only visited.
		/// </summary>
		public void visit(IRepeatStatement repeat)
		{
			repeat.Controlled.AcceptVisitor (this);
			repeat.Condition.AcceptVisitor (this);
			CollectNonStatementBreakpoint(repeat.Condition, repeat);
			CollectBreakpoint (repeat);
		}

		public void visit(IWhileStatement whilst)
		{
			whilst.Controlled.AcceptVisitor (this);
			whilst.Condition.AcceptVisitor (this);
			CollectBreakpoint (whilst);
		}

		public void visit(IDefineReference defref)
		{
			// halten nicht
		}

		public void visit(IVariableReference varref)
		{
			// halten nicht
		}

		public void visit(ITypeReference typeref)
		{
			// halten nicht
		}

		public void visit(IPouReference pouref)
		{
			// halten nicht
		}

		public void visit(IDefinedExpression defexp)
		{
			// halten nicht
		}

		public void visit(IPragmaOperatorExpression popexp)
		{
			// halten nicht
		}

		public void visit(IPragmaIfStatement pifst)
		{
			pifst.ConditionExpression.AcceptVisitor(this);
			pifst.IfThenStatement.AcceptVisitor(this);
			IElseIf[] elseifs = pifst.ElseIfs;
			if (elseifs != null)
			{
				foreach (IElseIf elseif in elseifs)
				{
					elseif.Condition.AcceptVisitor(this);
					elseif.Controlled.AcceptVisitor(this);
				}
			}

			if (pifst.IfElseStatement != null)
			{
				pifst.IfElseStatement.AcceptVisitor(this);
			}

		}

		public void visit(IDefineStatement defstate)
		{
			// halten nicht
		}

		public void visit(IHasTypeExpression hastype)
		{
			// halten nicht
		}

		public void visit(IHasAttributeExpression hasattribute)
		{
			// halten nicht
		}

		public void visit(IHasValueExpression hasvalue)
		{
			// halten nicht
		}

		public void visit(IPragmaAssertion assertion)
		{
			// halten nicht
		}
		#endregion

		/// <summary>
		/// Records a statement only when it carries the Step flag, has a source position, and
		/// passes the breakpoint table check; the length is taken from the same position.
		/// </summary>
		private void CollectBreakpoint(IStatement statement)
		{
			Debug.Assert (statement != null);
			// Consumes the flag set by an explicit breakpoint statement, so exactly one following
			// CollectBreakpoint call is dropped.
			if (_skipNext)
			{
				_skipNext = false;
				return;
			}

			if (statement.GetFlag(StatementFlag.Step) && statement.Position != null 
					&& TestBreakpointTable(statement.Position))
			{
				_positionList.Add (PositionHelper.CombinePosition (statement.Position.Position, statement.Position.PositionOffset));
				_lengthList.Add ((int)statement.Position.Length);
			}
		}

		/// <summary>
		/// Accepts a position only if some breakpoint in the POU's list has the same Position
		/// value; the offset within the line is not compared. Without a POU every position is
		/// accepted.
		/// </summary>
		private bool TestBreakpointTable(ISourcePosition sopo)
		{
            if (_cpou != null)
		    {
		        foreach (IBreakpoint breakpoint in _cpou.BreakpointList)
		        {
		            if (breakpoint.Position.Position == sopo.Position)
		                return true;
		        }
		        return false;
		    }

			return true;	
		}

		/// <summary>
		/// The gate uses the enclosing statement's flag, position and table entry, but the position
		/// and length recorded are those of the expression.
		/// </summary>
		private void CollectNonStatementBreakpoint(IExprement exprement, IStatement statement)
		{
			Debug.Assert (exprement != null && statement != null);
			
			if (statement.GetFlag(StatementFlag.Step) && statement.Position != null 
				&& TestBreakpointTable(statement.Position))
			{
				_positionList.Add (PositionHelper.CombinePosition (exprement.Position.Position, exprement.Position.PositionOffset));
				_lengthList.Add ((int)exprement.Position.Length);
			}
		}
	}

	/// <summary>
	/// Images are shared static instances built once; they are handed out by reference, not cloned.
	/// </summary>
	internal class BPImages
	{
		

		#region Breakpoint-Zeichner
		
		/// <summary>Symbol für aktivierten Haltepunkt</summary>
		public static readonly System.Drawing.Image IMAGE_ENABLED;
		/// <summary>Symbol für aktivierten Übersetzt-aber-noch-nicht-aktiven Haltepunkt</summary>
		public static readonly System.Drawing.Image IMAGE_ENABLEDPENDING;
		/// <summary>Symbol für bei Ablauf erreichten Haltepunkt</summary>
		public static readonly System.Drawing.Image IMAGE_ENABLEDHIT;
		/// <summary>Symbol für deaktivierten Haltepunkt</summary>
		public static readonly System.Drawing.Image IMAGE_DISABLED;
		/// <summary>Symbol für deaktivierten Übersetzt-aber-noch-nicht-aktiven Haltepunkt</summary>
		public static readonly System.Drawing.Image IMAGE_DISABLEDPENDING;
	    /// <summary>Symbol für konditionalen Haltepunkt</summary>
	    public static readonly System.Drawing.Image IMAGE_ENABLED_CONDITIONAL;
		/// <summary>Symbol für aktivierten Watchpoint</summary>
		public static readonly System.Drawing.Image IMAGE_ENABLED_WP;
		/// <summary>Symbol für aktivierten Übersetzt-aber-noch-nicht-aktiven Watchpoint</summary>
		public static readonly System.Drawing.Image IMAGE_ENABLEDPENDING_WP;
		/// <summary>Symbol für bei Ablauf erreichten Watchpoint</summary>
		public static readonly System.Drawing.Image IMAGE_ENABLEDHIT_WP;
		/// <summary>Symbol für deaktivierten Watchpoint</summary>
		public static readonly System.Drawing.Image IMAGE_DISABLED_WP;
		/// <summary>Symbol für deaktivierten Übersetzt-aber-noch-nicht-aktiven Watchpoint</summary>
		public static readonly System.Drawing.Image IMAGE_DISABLEDPENDING_WP;

		/// <summary>
		/// Runs once, on first use of the type; if any icon fails to load, the type initializer
		/// throws and every later use of BPImages fails as well.
		/// </summary>
		static BPImages()
		{
			#region Haltepunkt
			System.Drawing.Icon icon;
			icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(BreakpointNode), "PELTELOR.ElreVia.Breakpoints.Resources.EnabledBreakpoint.ico");
			// Each icon is converted to a bitmap through its native handle, so the stored images
			// are Image objects rather than Icon objects.
			IMAGE_ENABLED = System.Drawing.Bitmap.FromHicon(icon.Handle);
			icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(BreakpointNode), "PELTELOR.ElreVia.Breakpoints.Resources.EnabledPendingBreakpoint.ico");
			IMAGE_ENABLEDPENDING = System.Drawing.Bitmap.FromHicon(icon.Handle);
			icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(BreakpointNode), "PELTELOR.ElreVia.Breakpoints.Resources.EnabledHitBreakpoint.ico");
			IMAGE_ENABLEDHIT = System.Drawing.Bitmap.FromHicon(icon.Handle);
			icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(BreakpointNode), "PELTELOR.ElreVia.Breakpoints.Resources.DisabledBreakpoint.ico");
			IMAGE_DISABLED = System.Drawing.Bitmap.FromHicon(icon.Handle);
			icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(BreakpointNode), "PELTELOR.ElreVia.Breakpoints.Resources.DisabledPendingBreakpoint.ico");
			IMAGE_DISABLEDPENDING = System.Drawing.Bitmap.FromHicon(icon.Handle);
            icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(BreakpointNode), "PELTELOR.ElreVia.Breakpoints.Resources.EnabledConditionalBreakpoint.ico");
            IMAGE_ENABLED_CONDITIONAL = System.Drawing.Bitmap.FromHicon(icon.Handle);
            #endregion

            #region Watchpoint
			icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(BreakpointNode), "PELTELOR.ElreVia.Breakpoints.Resources.EnabledWatchpoint.ico");
			IMAGE_ENABLED_WP = System.Drawing.Bitmap.FromHicon(icon.Handle);
			icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(BreakpointNode), "PELTELOR.ElreVia.Breakpoints.Resources.EnabledPendingWatchpoint.ico");
			IMAGE_ENABLEDPENDING_WP = System.Drawing.Bitmap.FromHicon(icon.Handle);
			icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(BreakpointNode), "PELTELOR.ElreVia.Breakpoints.Resources.EnabledHitWatchpoint.ico");
			IMAGE_ENABLEDHIT_WP = System.Drawing.Bitmap.FromHicon(icon.Handle);
			icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(BreakpointNode), "PELTELOR.ElreVia.Breakpoints.Resources.DisabledWatchpoint.ico");
			IMAGE_DISABLED_WP = System.Drawing.Bitmap.FromHicon(icon.Handle);
			icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(BreakpointNode), "PELTELOR.ElreVia.Breakpoints.Resources.DisabledPendingWatchpoint.ico");
			IMAGE_DISABLEDPENDING_WP = System.Drawing.Bitmap.FromHicon(icon.Handle);
            #endregion
		}
		#endregion

        /// <summary>
        /// Ermittelt das Image, das ein Breakpoint in einem bestimmten Status haben muss.
        /// </summary>
        /// <param name="breakpoint">Der Breakpoint.</param>
        public static System.Drawing.Image GetImageForBreakpoint(IBP breakpoint)
        {
			System.Drawing.Image retImage = null;
			// Watchpoint state is checked first and hides the hit-free condition marker: a
			// watchpoint gets the hit, enabled or disabled watchpoint image. The pending images
			// are never returned by this method.
			if ( (breakpoint is IBP2) && ((IBP2)breakpoint).Watchpoint )
			{
				if ( breakpoint.IsEnabled )
				{
					if ( breakpoint.IsHit )
						retImage = BPImages.IMAGE_ENABLEDHIT_WP;
					else
						retImage = BPImages.IMAGE_ENABLED_WP;
				}
				else
					retImage = BPImages.IMAGE_DISABLED_WP;
			}
			else if ( breakpoint.IsEnabled )
			{
				// For ordinary breakpoints, being hit wins over having a condition; the
				// conditional image is used only for an enabled, not-hit IBP3 whose condition text
				// is non-empty.
				if ( breakpoint.IsHit )
					retImage = BPImages.IMAGE_ENABLEDHIT;
				else if (breakpoint is IBP3
				         && !string.IsNullOrEmpty (((IBP3)breakpoint).Condition))
                    retImage = BPImages.IMAGE_ENABLED_CONDITIONAL;
				else
					retImage = BPImages.IMAGE_ENABLED;
			}
			else
				retImage = BPImages.IMAGE_DISABLED;
            return retImage;
        }
	}
}
