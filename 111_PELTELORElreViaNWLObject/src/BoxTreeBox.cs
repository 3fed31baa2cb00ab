/*
 * Models one box node of a box tree: a box type text ("AND" by default), a call type, an instance
 * operand, output items, input and output parameter lists, ordered input subtrees and EN/ENO
 * settings. A static table, filled once by the static constructor, maps operator names and symbols
 * to OperatorInfo. The pin count properties consult that table for operator-like calls and
 * otherwise scan the box type text. Per-input flags live in a second list that stays null until a
 * non-default flag is set under Common.NewSemantics. Once that list exists, AppendInputItem,
 * InsertInputItem and RemoveInputItem keep it index-aligned with the inputs, while SetInputTree
 * and ReplaceInput change only the inputs.
 */
namespace PELTELOR.ElreVia.NWLObject
{
	using System;
	using System.Drawing;
	using System.Diagnostics;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Utilities;

	[TypeGuidAttribute("{ACFC6F68-8E3A-4af5-BF81-3DD512095A46}")]
	[StorageVersion("3.3.0.0")]
	internal class BoxTreeBox : AbstractNWLItem, IBoxTreeBox6, IBoxTreeBox5, IBoxTreeBox4, IBoxTreeBox3, IBoxTreeBox2, IBoxTreeBox
	{
		#region IBoxTreeBox Members

		[DefaultSerialization("BoxType")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
		string _stBoxType = "AND";
		public string BoxType
		{
			get { return _stBoxType; }
			set { _stBoxType = value; }
		}

		[DefaultSerialization("CallType")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
		Operator _opCallType;
		public Operator CallType
		{
			get { return _opCallType; }
			set { _opCallType = value; }
		}
			
		/// <summary>
		/// Cloned on duplication, so each copy owns its own operand; the property has no setter, so
		/// callers change the operand's contents rather than replace it.
		/// </summary>
		[DefaultSerialization("Instance")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		Operand _opInstance = new Operand();
		public IOperand Instance
		{
			get { return _opInstance; }
		}

		[DefaultSerialization("OutputItems")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		OutputItemList _outputItemList = new OutputItemList();
		public IOutputItemList Outputs
		{
			get { return _outputItemList; }
		}

		public IBoxTree[] InputItemList
		{
			get { return _inputItems.ToArray(); }
		}

		/// <summary>
		/// Each input mutator makes the same change to _inputFlags at the same position when that
		/// list exists, so flag i always describes input i; a new input starts with default Flags.
		/// </summary>
		public void AppendInputItem(IBoxTree ibt)
		{
			_inputItems.Add(ibt);
			if (_inputFlags != null) _inputFlags.Add(new Flags());
		}
		public void InsertInputItem(int i, IBoxTree ibt)
		{
			_inputItems.Insert(i, ibt);
			if (_inputFlags != null) _inputFlags.Insert(i, new Flags());
		}
		public void RemoveInputItem(int i)
		{
			_inputItems.RemoveAt(i);
			if (_inputFlags != null) _inputFlags.RemoveAt(i);
		}

		[DefaultSerialization("Flags")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		Flags _flags = new Flags();
		public IFlags Flags {
			get { return _flags; }
		}

		[DefaultSerialization("InputItems")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
		LList<IBoxTree> _inputItems = new LList<IBoxTree>();
		/// <summary>
		/// Stays null, its StorageDefaultValue, while every input has default flags; SetInputFlag
		/// creates it on demand and InputFlags synthesizes defaults while it is null.
		/// </summary>
		[DefaultSerialization("InputFlags")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.4.5.0-3.4.99.99;3.5.2.0")]
		[StorageDefaultValue(null)]
		LList<IFlags2> _inputFlags = null;

		[DefaultSerialization("InputParam")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		ParamList _plInputParams = new ParamList();
		public IParamList InputParams
		{
			get { return _plInputParams; }
		}

		[DefaultSerialization("OutputParam")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		ParamList _plOutputParams = new ParamList();
		public IParamList OutputParams
		{
			get { return _plOutputParams; }
		}
		public bool IsOperand()
		{
			return false;
		}

		public void Visit(IBoxTreeVisitor ibtv)
		{
			ibtv.VisitBox(this);
		}

		public void ClearID()
		{
			Visit(new NWLItemVisitor(new NWLItemIdClearer()));
		}

		/// <summary>
		/// Replaces the subtree in place and leaves the input's flag entry unchanged; the index
		/// must already exist, so use AppendInputItem or InsertInputItem to grow the list.
		/// </summary>
		public void SetInputTree(int iIndex, IBoxTree ibtTree)
		{
			_inputItems[iIndex] = ibtTree;
		}

		#endregion

		#region IBoxTreeBox2 Members

		// EN and ENO
		[DefaultSerialization("EN")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.4.1.20")]
		bool? _bEn = null;
		[DefaultSerialization("ENO")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.4.1.20")]
		bool? _bEno = null;

		/// <summary>
		/// Both word names and symbols are keys, so "ADD" and "+" yield the same entry with display
		/// text "+"; the two counts are the fewest and most inputs, with Int32.MaxValue meaning no
		/// upper limit, e.g. MIN takes 2 or more, LIMIT exactly 3.
		/// </summary>
		static readonly LDictionary<string, OperatorInfo> OPERATORS
			= new LDictionary<string, OperatorInfo>();
		static BoxTreeBox()
		{
			OPERATORS.Add("ADR", new OperatorInfo("ADR", false, 1, 1));
			OPERATORS.Add("BITADR", new OperatorInfo("BITADR", false, 1, 1));
			OPERATORS.Add("INDEXOF", new OperatorInfo("INDEXOF", false, 1, 1));
			OPERATORS.Add("SIZEOF", new OperatorInfo("SIZEOF", false, 1, 1));
			OPERATORS.Add("INI", new OperatorInfo("INI", false, 2, 2));
			OPERATORS.Add("ABS", new OperatorInfo("ABS", false, 1, 1));
			OPERATORS.Add("LIMIT", new OperatorInfo("LIMIT", false, 3, 3));
			OPERATORS.Add("MIN", new OperatorInfo("MIN", false, 2, Int32.MaxValue));
			OPERATORS.Add("MAX", new OperatorInfo("MAX", false, 2, Int32.MaxValue));
			OPERATORS.Add("TRUNC", new OperatorInfo("TRUNC", false, 1, 1));
			OPERATORS.Add("TRUNC_INT", new OperatorInfo("TRUNC_INT", false, 1, 1));
			OPERATORS.Add("MUX", new OperatorInfo("MUX", false, 3, Int32.MaxValue));
			OPERATORS.Add("SEL", new OperatorInfo("SEL", false, 3, 3));
			OPERATORS.Add("ROL", new OperatorInfo("ROL", false, 2, 2));
			OPERATORS.Add("ROR", new OperatorInfo("ROR", false, 2, 2));
			OPERATORS.Add("SHL", new OperatorInfo("SHL", false, 2, 2));
			OPERATORS.Add("SHR", new OperatorInfo("SHR", false, 2, 2));
			OPERATORS.Add("EXP", new OperatorInfo("EXP", false, 1, 1));
			OPERATORS.Add("EXPT", new OperatorInfo("EXPT", false, 2, 2));
			OPERATORS.Add("SQRT", new OperatorInfo("SQRT", false, 1, 1));
			OPERATORS.Add("LN", new OperatorInfo("LN", false, 1, 1));
			OPERATORS.Add("LOG", new OperatorInfo("LOG", false, 1, 1));
			OPERATORS.Add("SIN", new OperatorInfo("SIN", false, 1, 1));
			OPERATORS.Add("COS", new OperatorInfo("COS", false, 1, 1));
			OPERATORS.Add("TAN", new OperatorInfo("TAN", false, 1, 1));
			OPERATORS.Add("ASIN", new OperatorInfo("ASIN", false, 1, 1));
			OPERATORS.Add("ACOS", new OperatorInfo("ACOS", false, 1, 1));
			OPERATORS.Add("ATAN", new OperatorInfo("ATAN", false, 1, 1));
			OPERATORS.Add("ADD", new OperatorInfo("+", true, 2, Int32.MaxValue));
			OPERATORS.Add("+", new OperatorInfo("+", true, 2, Int32.MaxValue));
			OPERATORS.Add("SUB", new OperatorInfo("-", true, 2, 2));
			OPERATORS.Add("-", new OperatorInfo("-", true, 2, 2));
			OPERATORS.Add("MUL", new OperatorInfo("*", true, 2, Int32.MaxValue));
			OPERATORS.Add("*", new OperatorInfo("*", true, 2, Int32.MaxValue));
			OPERATORS.Add("**", new OperatorInfo("**", true, 2, 2));
			OPERATORS.Add("DIV", new OperatorInfo("/", true, 2, 2));
			OPERATORS.Add("/", new OperatorInfo("/", true, 2, 2));
			OPERATORS.Add("MOD", new OperatorInfo("MOD", true, 2, 2));
			OPERATORS.Add("AND", new OperatorInfo("AND", true, 2, Int32.MaxValue));
			OPERATORS.Add("&", new OperatorInfo("AND", true, 2, Int32.MaxValue));
			OPERATORS.Add("ANDN", new OperatorInfo("ANDN", false, 2, Int32.MaxValue));
			OPERATORS.Add("OR", new OperatorInfo("OR", true, 2, Int32.MaxValue));
			OPERATORS.Add("|", new OperatorInfo("OR", true, 2, Int32.MaxValue));
			OPERATORS.Add("ORN", new OperatorInfo("ORN", false, 2, Int32.MaxValue));
			OPERATORS.Add("XOR", new OperatorInfo("XOR", true, 2, Int32.MaxValue));
			OPERATORS.Add("XORN", new OperatorInfo("XORN", false, 2, Int32.MaxValue));
			OPERATORS.Add("NOT", new OperatorInfo("NOT", false, 1, 1));
			OPERATORS.Add("EQ", new OperatorInfo("=", true, 2, 2));
			OPERATORS.Add("=", new OperatorInfo("=", true, 2, 2));
			OPERATORS.Add("NE", new OperatorInfo("<>", true, 2, 2));
			OPERATORS.Add("<>", new OperatorInfo("<>", true, 2, 2));
			OPERATORS.Add("GE", new OperatorInfo(">=", true, 2, 2));
			OPERATORS.Add(">=", new OperatorInfo(">=", true, 2, 2));
			OPERATORS.Add("GT", new OperatorInfo(">", true, 2, 2));
			OPERATORS.Add(">", new OperatorInfo(">", true, 2, 2));
			OPERATORS.Add("LE", new OperatorInfo("<=", true, 2, 2));
			OPERATORS.Add("<=", new OperatorInfo("<=", true, 2, 2));
			OPERATORS.Add("LT", new OperatorInfo("<", true, 2, 2));
			OPERATORS.Add("<", new OperatorInfo("<", true, 2, 2));
			OPERATORS.Add("MOVE", new OperatorInfo(":=", true, 1, 1));
			OPERATORS.Add(":=", new OperatorInfo(":=", true, 1, 1));
			OPERATORS.Add("TIME", new OperatorInfo("TIME", false, 0, 0));
			OPERATORS.Add("__ADRINST", new OperatorInfo("__ADRINST", false, 0, 0));
			OPERATORS.Add("SUPER^", new OperatorInfo("SUPER^", false, 0, 0));
			OPERATORS.Add("AND_THEN", new OperatorInfo("AND_THEN", true, 2, Int32.MaxValue));
			OPERATORS.Add("OR_ELSE", new OperatorInfo("OR_ELSE", true, 2, Int32.MaxValue));
		}

		public OperatorInfo OperatorInfo
		{
			get
			{
				OperatorInfo oi;
				// Lookup is case-insensitive and ignores surrounding blanks, so " add " finds
				// "ADD". A type not in the table but containing "_TO_", e.g. "INT_TO_REAL", gets a
				// new entry allowing exactly one input. Anything else yields null.
				if (OPERATORS.TryGetValue(this.BoxType.ToUpperInvariant().Trim(), out oi))
					return oi;
				if (this.IsConversionOperator)
					return new OperatorInfo(this.BoxType.ToUpperInvariant().Trim(), false, 1, 1);
				return null;
			}
		}
		private bool IsConversionOperator
		{
			get
			{
				string typeName = this.BoxType.ToUpperInvariant().Trim();
				return typeName != null && typeName.IndexOf("_TO_") >= 0;
			}
		}

		public int MinInputPinCount
		{
			get
			{
				// Operator-like calls take the table minimum. Other calls scan the box type text:
				// if the first token is already EOF, as for an empty or blank type, no inputs are
				// needed; otherwise at least 2.
				if (Common.OperatorLikeCall(this))
				{
					OperatorInfo oi = this.OperatorInfo;
					if (oi != null)
						return oi.MinInputPinCount;
					if (this.IsConversionOperator)
						return 1;
					return 2;
				}
				else
				{
					IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(this.BoxType, false, false, false, false);
					Debug.Assert(scanner != null);
					IToken dummy;
					if (scanner.GetNext(out dummy) == TokenType.EOF)
						return 0;
					return 2;
				}
			}
		}

		public int MaxInputPinCount
		{
			get
			{
				// Mirrors MinInputPinCount, but an operator-like call without table info allows 0
				// inputs. An Inline call allows none before any scanning, and any other call with
				// a non-empty type allows an unbounded count.
				if (Common.OperatorLikeCall(this))
				{
					OperatorInfo oi = this.OperatorInfo;
					if (oi != null)
						return oi.MaxInputPinCount;
					if (this.IsConversionOperator)
						return 1;
					return 0;
				}
				else
				{
					if (this.CallType == Operator.Inline)
						return 0;
					IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(this.BoxType, false, false, false, false);
					Debug.Assert(scanner != null);
					IToken dummy;
					if (scanner.GetNext(out dummy) == TokenType.EOF)
						return 0;
					return Int32.MaxValue;
				}
			}
		}

		public int MinOutputPinCount
		{
			get
			{
				// An operator-like call, a Ret or a Jmp must have exactly one result pin at
				// minimum; other calls may have none.
				if (Common.OperatorLikeCall(this) || this.CallType == Operator.Ret || this.CallType == Operator.Jmp)
					return 1;
				return 0;
			}
		}

		public int MaxOutputPinCount
		{
			get
			{
				// Operator-like calls yield at most one output, Inline calls none, and everything
				// else is unbounded.
				if (Common.OperatorLikeCall(this))
					return 1;
				if (this.CallType == Operator.Inline)
					return 0;
				return Int32.MaxValue;
			}
		}

		public bool EnEnoPossible
		{
			get { return true; }
		}

		public bool? En
		{
			get { return _bEn; }
			set { _bEn = value; }
		}
		public bool? Eno
		{
			get { return _bEno; }
			set { _bEno = value; }
		}

		#endregion

		#region IBoxTreeBox3 Members
		public IFlags2[] InputFlags
		{
			get {
				// Without a stored list each call builds fresh default Flags, one per input, so
				// the array length always equals the input count; changes to those objects are not
				// kept, so use SetInputFlag instead.
				if (_inputFlags != null)
					return _inputFlags.ToArray();
				Flags[] flags = new Flags[_inputItems.Count];
				for (int i = 0; i < _inputItems.Count; i++)
				{
					flags[i] = new Flags();
				}
				return flags;
			}
		}

		public void SetInputFlag(int nIndex, IFlags2 flags)
		{
			// The list is only created for a flag that differs from default, meaning a modifier
			// other than None or an edge trigger, and only under Common.NewSemantics; it is padded
			// with defaults up to the input count. A default flag with no list is dropped, since
			// InputFlags already reports defaults for every input.
			if (_inputFlags == null && flags != null)
			{
				if (flags.Modifier != FlagsModifier.None || ((IFlags)flags).Ftrig || ((IFlags)flags).Rtrig)
				{
					if(Common.NewSemantics)
					{
						_inputFlags = new LList<IFlags2>();
						while (_inputFlags.Count < _inputItems.Count) 
						{
							_inputFlags.Add(new Flags());
						}
					}
				}
			}
			if (_inputFlags != null && flags != null)
			{
				// nIndex must be within the current input count, because the list was padded to
				// exactly that many entries.
				_inputFlags[nIndex] = flags;
			}
		}

		public void ReplaceInput(int nIndex, IBoxTree ibt)
		{
			// Replaces the subtree at an existing position; removing then inserting at nIndex
			// keeps every other input and the flag list at their positions.
			if (nIndex >= _inputItems.Count)
				throw new ArgumentOutOfRangeException("nIndex");
			_inputItems.RemoveAt(nIndex);
			_inputItems.Insert(nIndex, ibt);
		}

		#endregion

		Image _image = null;
		public Image Image
		{
			get { return _image; }
			set { _image = value; }
		}

		#region IBoxTreeBox5, IBoxTreeBox6 Members
		[DefaultDuplication(DuplicationMethod.Reference)]
		bool _bOrdinary = false;
		public bool Ordinary
		{
			get { return _bOrdinary; }
			set { _bOrdinary = value; }
		}

		/// <summary>
		/// EN/ENO is always reported as available; assignments are discarded.
		/// </summary>
		public bool EnEno
		{
			get { return true; }
			set { } // ignore set
		}
		#endregion
	}
}
