using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Collections;

namespace PELTELOR.ElreVia.TaskEditor
{
	/// <summary>
	/// Contains the information about the code position. 
	/// </summary>
	public class WordDescriptor
	{
		private Position[] _position;
		/// <summary>
		/// Constructor, creates the positions for one 32 bit word.
		/// </summary>
		public WordDescriptor()
		{
			// Index 0 to 31 is the bit number in one coverage word. Any other index throws
			// IndexOutOfRangeException.
			_position = new Position[32];
		}
		/// <summary>
		/// Sets and gets the position description, every array index corresponds to a statement.
		/// </summary>
		public Position this[int index]
		{
			get
			{
				return _position[index];
			}
			set
			{
				_position[index] = value;
			}
		}
	}

	/// <summary>
	/// Visits the statements of a POU, records the statement positions for the coverage
	/// and optionally inserts the instrumentation statements.
	/// </summary>
	public class CoverageVisitor : IExprVisitor
	{
		/// <summary>
		/// Contains the bits in an 32 bit word.
		/// </summary>
		private int _bitCount;
		/// <summary>
		/// Contains the number of 32 bit words, which has been added.
		/// </summary>
		private int _wordCount;
		/// <summary>
		/// Contains the number of statements.
		/// </summary>
		private int _count;
		private Stack _stack = new Stack();
		/// <summary>
		/// Contains a list of statements.
		/// </summary>
		private ArrayList _positions = new ArrayList();
		/// <summary>
		/// Contains the code description with statement position and length.
		/// </summary>
		private WordDescriptor _wd = new WordDescriptor();
		/// <summary>
		/// Contains the type of break.
		/// </summary>
		private Stack _stBreak = new Stack();
		/// <summary>
		/// Contains the compiled POU.
		/// </summary>
		private ICompiledPOU _compiledPOU;
		/// <summary>
		/// Contains the guid of an application.
		/// </summary>
		private Guid _appGuid;
		/// <summary>
		/// Flag if the instrumented code should be created.
		/// </summary>
		private bool _instrument;
		/// <summary>
		/// Constructor, creates and instance of coverage visitor for one POU.
		/// </summary>
		/// <param name="ApplicationGuid">Guid of an application</param>
		/// <param name="compiledPOU">Information of a compiled POU</param>
		/// <param name="instrument">Flag if the instrumented code should be created</param>
		public CoverageVisitor(Guid ApplicationGuid, ICompiledPOU compiledPOU, bool instrument)
		{
			_compiledPOU = compiledPOU;
			_appGuid = ApplicationGuid;
			_instrument = instrument;
			// The first descriptor is registered up front, so StatementPositions always holds at
			// least one entry. The last entry is empty when the number of positions is a multiple
			// of 32.
			_positions.Add(_wd);
		}
		/// <summary>
		/// Gets the positions of a POU.
		/// </summary>
		public ArrayList StatementPositions
		{
			get
			{
				return _positions;
			}
		}
		/// <summary>
		/// Gets the number of statements.
		/// </summary>
		public int Statements
		{
			get
			{
				return _count;
			}
		}
		/// <summary>
		/// visits a while statement
		/// </summary>
		/// <param name="whilst">the while</param>
		public void visit(IWhileStatement whilst)
		{
			// Each statement visit leaves one BreakType on _stBreak for its parent to pop. A loop
			// absorbs an EXIT or CONTINUE from its body, because code after the loop is reachable
			// again. Return passes through.
			if (whilst.Controlled != null)
			{
				whilst.Controlled.AcceptVisitor(this);
				BreakType bt = (BreakType)_stBreak.Pop();
				if (bt == BreakType.ExitContinue)
				{
					_stBreak.Push(BreakType.None);
				}
				else
				{
					_stBreak.Push(bt);
				}
			}
		}
		/// <summary>
		/// visits a repeat statement
		/// </summary>
		/// <param name="repeat">the repeat</param>
		public void visit(IRepeatStatement repeat)
		{
			if (repeat.Controlled != null)
			{
				repeat.Controlled.AcceptVisitor(this);
				BreakType bt = (BreakType)_stBreak.Pop();
				if (bt == BreakType.ExitContinue)
				{
					_stBreak.Push(BreakType.None);
				}
				else
				{
					_stBreak.Push(bt);
				}
			}

		}
		/// <summary>
		/// visits a for statement
		/// </summary>
		/// <param name="forloop"></param>
		public void visit(IForStatement forloop)
		{
			if (forloop.Controlled != null)
			{
				forloop.Controlled.AcceptVisitor(this);
				BreakType bt = (BreakType)_stBreak.Pop();
				if (bt == BreakType.ExitContinue)
				{
					_stBreak.Push(BreakType.None);
				}
				else
				{
					_stBreak.Push(bt);
				}
			}
		}
		/// <summary>
		/// visits an exit statement
		/// </summary>
		/// <param name="exit">the exit</param>
		public void visit(IExitStatement exit)
		{
			// Makes the rest of the enclosing sequence unreachable, up to the end of the loop.
			_stBreak.Push(BreakType.ExitContinue);
		}
		/// <summary>
		/// visits a continue statement
		/// </summary>
		/// <param name="cont">the continue</param>
		public void visit(IContinueStatement cont)
		{
			_stBreak.Push(BreakType.ExitContinue);
		}
		/// <summary>
		/// visits a sequence of statements
		/// </summary>
		/// <param name="seq">the statement sequence</param>
		public void visit(ISequenceStatement seq)
		{
			int i = 0;
			BreakType brkType = BreakType.None;

			// posSeq heads the chain of positions covered by the checkpoint at the start of the
			// sequence. Its code position 0 is only a placeholder, and the statements are appended
			// after it.
			Position posSeq = new Position(0);
			Position last = posSeq;
			foreach (IStatement st in seq.Statements)
			{
				int depth = _stBreak.Count;
				st.AcceptVisitor(this);
				i++;
				Position next = new Position(st.Position.Position);
				last.Append(next);
				BreakType bt = BreakType.None;
				// A statement whose visit pushes nothing counts as no break.
				if (_stBreak.Count > depth)
				{
					bt = (BreakType)_stBreak.Peek();
				}
				if (bt != BreakType.None)
				{
					// break statement is used, unreachable code behind
					if (i < seq.Statements.Length)
					{
						// only insert checkpoint in case we are not at the end of the parent expression
						last = new Position(0);

						// insert check point for the following unreachable statement in any case
						if (_instrument == true)
						{
							// The checkpoint is built before AddPosition, because both use the
							// current word and bit. Swapping them would set the bit of the next
							// position.
							ISequenceStatement prot1 = CreateProfilingStatement();
							if (prot1 != null)
							{
								seq.InsertStatement(i, prot1);
							}
							// Moves i past the inserted checkpoint, so it again matches the index
							// of the next statement in the live sequence.
							i++;
							// last now heads a new chain for the unreachable statements that
							// follow, and that chain gets its own bit.
							AddPosition(last);
						}
						else
						{
							// Without instrumentation only the checkpoints are counted. _count is
							// never raised when instrumenting, so Statements is meaningful only in
							// that mode.
							_count++;
						}
					}
					// Keeps the larger BreakType by the enum's numeric order.
					if (bt > brkType)
					{
						brkType = bt;
					}
				}
				if (_stBreak.Count > depth)
				{
					_stBreak.Pop();
				}
			}
			if (_instrument == true)
			{
				// The start checkpoint is inserted at index 0 only after the loop, so the indices
				// used for the inserts above stay valid. Because of this order, nested and
				// mid-sequence checkpoints get their bits before the sequence start does.
				ISequenceStatement protStart = CreateProfilingStatement();
				if (protStart != null)
				{
					seq.InsertStatement(0, protStart);
				}
				AddPosition(posSeq);
			}
			else
			{
				_count++;
			}
			// The combined break type tells the parent whether statements after this sequence are
			// reachable.
			_stBreak.Push(brkType);
		}
		/// <summary>
		/// visits an assignment expression
		/// </summary>
		/// <param name="assign">the expression</param>
		public void visit(IAssignmentExpression assign)
		{
		}
		/// <summary>
		/// visits an if statement
		/// </summary>
		/// <param name="ifst">the statement</param>
		public void visit(IIfStatement ifst)
		{
			BreakType brkType = BreakType.None;
			if (ifst.IfThen != null)
			{
				ifst.IfThen.AcceptVisitor(this);
				BreakType bt = (BreakType)_stBreak.Pop();
				// The IF reports the largest break type of any of its branches, including when
				// there is no ELSE.
				if (bt > brkType)
				{
					brkType = bt;
				}
			}
			if (ifst.ElseIf != null)
			{
				foreach (IElseIf eseif in ifst.ElseIf)
				{
					eseif.Controlled.AcceptVisitor(this);
					BreakType bt = (BreakType)_stBreak.Pop();
					if (bt > brkType)
					{
						brkType = bt;
					}
				}
			}
			if (ifst.IfElse != null)
			{
				ifst.IfElse.AcceptVisitor(this);
				BreakType bt = (BreakType)_stBreak.Pop();
				if (bt > brkType)
				{
					brkType = bt;
				}
			}
			_stBreak.Push(brkType);
		}
		/// <summary>
		/// visits an return statement
		/// </summary>
		/// <param name="returnst">the statement</param>
		public void visit(IReturnStatement returnst)
		{
			_stBreak.Push(BreakType.Return);
		}
		/// <summary>
		/// visits an jump label statemant
		/// </summary>
		/// <param name="gotost">the statement</param>
		public void visit(IJumpStatement gotost)
		{
			// A jump is handled like a RETURN.
			_stBreak.Push(BreakType.Return);
		}
		/// <summary>
		/// visits a label statement
		/// </summary>
		/// <param name="label">the label</param>
		public void visit(ILabelStatement label)
		{
			_stBreak.Push(BreakType.Return);
		}
		/// <summary>
		/// visits a comment statement
		/// </summary>
		/// <param name="comment">the statemetn</param>
		public void visit(ICommentStatement comment)
		{
			_stBreak.Push(BreakType.None);
		}
		/// <summary>
		/// visits a pragma statement
		/// </summary>
		/// <param name="pragma">the statement</param>
		public void visit(IPragmaStatement pragma)
		{
			_stBreak.Push(BreakType.None);
		}
		/// <summary>
		/// visits an expression statement
		/// </summary>
		/// <param name="expstat">the statement</param>
		public void visit(IExpressionStatement expstat)
		{
			_stBreak.Push(BreakType.None);
		}
		/// <summary>
		/// visits a call expression 
		/// </summary>
		/// <param name="call">the expression statement</param>
		public void visit(ICallExpression call)
		{
			_stBreak.Push(BreakType.None);
		}

		// Expressions
		public void visit(IOperatorExpression op)
		{
		}
		public void visit(IConversionExpression conv)
		{
		}
		public void visit(IThisExpression thisexp)
		{
		}
		public void visit(IBaseExpression baseexp)
		{
		}
		public void visit(ILiteralExpression literal)
		{
		}
		public void visit(IAddressExpression address)
		{
		}
		public void visit(IVariableExpression variable)
		{
		}
		public void visit(IIndexAccessExpression indexaccess)
		{
		}
		public void visit(ICompoAccessExpression compo)
		{
		}
		public void visit(IDeRefAccessExpression deref)
		{
		}
		public void visit(IGlobalScopeExpression globexp)
		{
		}

		// Statements
		public void visit(IEmptyStatement empty)
		{
			_stBreak.Push(BreakType.None);
		}
		/// <summary>
		/// visits a case range expression
		/// </summary>
		/// <param name="caserange">the case range expression</param>
		public void visit(ICaseRangeExpression caserange)
		{
		}

		/// <summary>
		/// visits a case label statement
		/// </summary>
		/// <param name="caselabel">the case label statement</param>
		public void visit(ICaseLabelStatement caselabel)
		{
		}

		/// <summary>
		/// visits a case statement
		/// </summary>
		/// <param name="casest">the case</param>
		public void visit(ICaseStatement casest)
		{
			BreakType brkType = BreakType.None;
			// Same rule as for IF: the largest break type of any case, including ELSE, is
			// reported.
			foreach (ICase icase in casest.Cases)
			{
				if (icase.Controlled != null)
				{
					icase.Controlled.AcceptVisitor(this);
					BreakType bt = (BreakType)_stBreak.Pop();
					if (bt > brkType)
					{
						brkType = bt;
					}
				}
			}
			if (casest.Else != null)
			{
				casest.Else.AcceptVisitor(this);
				BreakType bt = (BreakType)_stBreak.Pop();
				if (bt > brkType)
				{
					brkType = bt;
				}
			}
			_stBreak.Push(brkType);
		}
		/// <summary>
		/// visits an breakpoint statement
		/// </summary>
		/// <param name="bpstate">the statment</param>
		public void visit(IBreakPointStatement bpstate)
		{
		}
		/// <summary>
		/// visits a define reference
		/// </summary>
		/// <param name="defref">the define reference</param>
		public void visit(IDefineReference defref)
		{
		}
		/// <summary>
		/// visits a variable reference
		/// </summary>
		/// <param name="varref">the variable reference</param>
		public void visit(IVariableReference varref)
		{
		}
		/// <summary>
		/// visits a type reference
		/// </summary>
		/// <param name="typeref">the type reference</param>
		public void visit(ITypeReference typeref)
		{
		}
		/// <summary>
		/// visits an pou reference
		/// </summary>
		/// <param name="pouref">the pou reference</param>
		public void visit(IPouReference pouref)
		{
		}
		/// <summary>
		/// visits an defined expression
		/// </summary>
		/// <param name="defexp">the expression</param>
		public void visit(IDefinedExpression defexp)
		{
		}
		/// <summary>
		/// visits an pragma operator expression
		/// </summary>
		/// <param name="popexp">the expression</param>
		public void visit(IPragmaOperatorExpression popexp)
		{
		}
		/// <summary>
		/// visits an pragma if statement
		/// </summary>
		/// <param name="pifst"></param>
		public void visit(IPragmaIfStatement pifst)
		{
		}
		/// <summary>
		/// visits an define statement.
		/// </summary>
		/// <param name="defstate">the define statement</param>
		public void visit(IDefineStatement defstate)
		{
		}

		/// <summary>
		/// visits the hastype expression
		/// </summary>
		/// <param name="hastype">the expression</param>
		public void visit(IHasTypeExpression hastype)
		{
		}

		/// <summary>
		/// visits the hasattribute expression
		/// </summary>
		/// <param name="hasattribute">the expression</param>
		public void visit(IHasAttributeExpression hasattribute)
		{
		}

		/// <summary>
		/// visits the hasvalue expression
		/// </summary>
		/// <param name="hasvalue">the expression</param>
		public void visit(IHasValueExpression hasvalue)
		{
		}

		/// <summary>
		/// visits a pragma assertion
		/// </summary>
		/// <param name="assertion">the pragma assertion</param>
		public void visit(IPragmaAssertion assertion)
		{
		}

		private ISequenceStatement CreateProfilingStatement()
		{
			string code = string.Format("{{implicit on}}\r\nIF __PRF_ON = TRUE AND IecTaskGetProfiling() THEN __PRF_{0}_LINES[__PRF_{0}_INSTVAR,{1}].{2} := TRUE; END_IF\r\n{{implicit off}}",
				_compiledPOU.Name, _wordCount, _bitCount
				);
			IScanner sc = SystemInstances.LanguageModelMgr.CreateScanner(code, false, false, true, false);
			IParser pa = SystemInstances.LanguageModelMgr.CreateParser(sc);
			// Typing uses this application and this POU's signature.
			IExpressionTypifier ty = SystemInstances.LanguageModelMgr.CreateTypifier(_appGuid, _compiledPOU.SignatureId);

			// The cast throws if the parser returns anything but a sequence.
			ISequenceStatement ss = (ISequenceStatement)pa.ParseStatement();
			ty.TypifyStatement(ss);
			return ss;
		}

		/// <summary>
		/// adds the position to the list of positions
		/// </summary>
		/// <param name="pos">the position</param>
		private void AddPosition(Position pos)
		{
			_wd[_bitCount] = pos;
			_bitCount++;
			// Positions 1 to 32 fill bits 0 to 31 of word 0. The 33rd position goes to word 1, bit
			// 0.
			if (_bitCount == 32)
			{
				// increment to the next 32bit word.
				_wordCount++;
				_bitCount = 0;
				_wd = new WordDescriptor();
				_positions.Add(_wd);
			}
		}

	}

	/// <summary>
	/// Describes a code position and the positions appended to it.
	/// </summary>
	public class Position
	{
		/// <summary>
		/// Singly linked node. A chain holds the code positions that share one coverage bit.
		/// </summary>
		private long _codePosition;
		private Position _next;
		/// <summary>
		/// Constuctor with code position.
		/// </summary>
		/// <param name="codePosition">code position of an expression</param>
		public Position(long codePosition)
		{
			_codePosition = codePosition;
			_next = null;
		}
		/// <summary>
		/// Gets the code position.
		/// </summary>
		public long CodePosition
		{
			get
			{
				return _codePosition;
			}
		}
		/// <summary>
		/// Gets the next position.
		/// </summary>
		public Position Next
		{
			get
			{
				return _next;
			}
		}
		/// <summary>
		/// Appends an position to the position object.
		/// </summary>
		/// <param name="pos">code position</param>
		public void Append(Position pos)
		{
			// jump to last position.
			Position last = this;
			// Walks to the tail, so the appended node keeps its own chain after it.
			while (last._next != null)
			{
				last = last._next;
			}
			last._next = pos;
		}
		/// <summary>
		/// Gets the length of the position list.
		/// </summary>
		/// <returns>Number of positions</returns>
		public int GetLength()
		{
			// Counts the nodes after this one, not this one. A head with three appended positions
			// returns 3, which leaves out the placeholder head.
			Position current = this;
			int i = 0;
			while (current._next != null)
			{
				i++;
				current = current._next;
			}
			return i;
		}
	}
}
