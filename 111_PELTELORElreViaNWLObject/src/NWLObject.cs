/*
 * Defines persisted data objects: a bit-packed flag set, operands, IL statements, output-item and
 * parameter lists, and three box-tree node kinds. A box tree is built from BoxTreeOperand leaves,
 * each wrapping one Operand. BoxTreeAssign nodes hold one right-hand tree and a list of output
 * operands, and BoxTreeTerminator nodes hold a single input. Each node exposes a Flags object and
 * hands itself to a visitor through Visit, and attaching a child goes through SetInputTree. Flags
 * keeps all its booleans in one integer so that the modifier properties can read two bits
 * together. Each field carries attributes giving its serialized name, the storage versions it
 * belongs to and its duplication method.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLObject
{
    // A boolean flag set type
    [TypeGuid("{668066F2-6069-46b3-8962-8DB8D13D7DB2}")]
    [StorageVersion("3.3.0.0")]
    public class Flags 
        : GenericObject2
        , IFlags2
        , IEquatable<Flags>
    {
        /// <summary>
        /// Bit masks packed into _iFlags. Negation (1) and Set (2) also combine into the modifier
        /// states read by Negation2, Set2 and Reset. Jump, Return, Rtrig and Ftrig each own one
        /// further bit.
        /// </summary>
        private const int _ciNegation = 1;
        private const int _ciSet = 2;
        private const int _ciReset = 3;
        private const int _ciJump = 4;
        private const int _ciReturn = 8;
        private const int _ciRtrig = 16;
        private const int _ciFtrig = 32;
        /// <summary>
        /// All six flags live in this one integer. It is also what GetHashCode hashes and what
        /// CopyFrom copies in one step between two Flags objects.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Flags")]
        [DefaultDuplication(DuplicationMethod.Generic)]
        private int _iFlags = 0;
        /// <summary>
        /// Raised by most flag setters when Common.NewSemantics is true, but the Jump and Return
        /// setters never touch it. It can also be written directly through Fixed, and equality
        /// ignores it.
        /// </summary>
        [StorageVersion("3.4.5.40-3.4.99.999;3.5.2.30-3.5.2.999;3.5.3.10")]
        [StorageDefaultValue(false)]
        [DefaultSerialization("Fixed")]
        [DefaultDuplication(DuplicationMethod.Generic)]
        private bool _bFixed = false;

        #region IFlags2 Members

        /// <summary>
        /// Reads and writes bit 1 alone, independent of Set, so setting both Negation and Set to
        /// true yields the same bits as Reset = true.
        /// </summary>
        public bool Negation
        {
            get { return ((_iFlags & _ciNegation) != 0); }
            set
            {
                if (value)
                    _iFlags |= _ciNegation;
                else
                    _iFlags &= ~_ciNegation;
                // Under new semantics any explicit write, even of the current value, marks the
                // flags as fixed.
                if (Common.NewSemantics)
                    this._bFixed = true;
            }
        }

        /// <summary>
        /// Plain access to bit 2; unlike Set2, it leaves the Negation bit untouched.
        /// </summary>
        public bool Set
        {
            get { return ((_iFlags & _ciSet) != 0); }
            set
            {
                if (value)
                    _iFlags |= _ciSet;
                else
                    _iFlags &= ~_ciSet;
                if (Common.NewSemantics)
                    this._bFixed = true;
            }
        }

        /// <summary>
        /// Unlike the other setters, the Jump and Return setters never mark the flags as fixed.
        /// </summary>
        public bool Jump
        {
            get { return ((_iFlags & _ciJump) != 0); }
            set
            {
                if (value)
                    _iFlags |= _ciJump;
                else
                    _iFlags &= ~_ciJump;
            }
        }

        public bool Return
        {
            get { return ((_iFlags & _ciReturn) != 0); }
            set
            {
                if (value)
                    _iFlags |= _ciReturn;
                else
                    _iFlags &= ~_ciReturn;
            }
        }
        /// <summary>
        /// Rtrig (16) and Ftrig (32) are separate bits, and nothing in these setters stops both
        /// from being set at once.
        /// </summary>
        public bool Rtrig
        {
            get { return ((_iFlags & _ciRtrig) != 0); }
            set
            {
                if (value)
                    _iFlags |= _ciRtrig;
                else
                    _iFlags &= ~_ciRtrig;
                if (Common.NewSemantics)
                    this._bFixed = true;
            }
        }

        public bool Ftrig
        {
            get { return ((_iFlags & _ciFtrig) != 0); }
            set
            {
                if (value)
                    _iFlags |= _ciFtrig;
                else
                    _iFlags &= ~_ciFtrig;
                if (Common.NewSemantics)
                    this._bFixed = true;
            }
        }

        /// <summary>
        /// A null argument goes to base.Equals, and another Flags is compared through
        /// Equals(Flags). Any other type raises InvalidCastException.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return base.Equals(obj);
            else if (obj is Flags)
                return Equals(obj as Flags);
            else
                throw new InvalidCastException("obj is not a flag");
        }

        /// <summary>
        /// Hashes the raw bit integer; _bFixed takes no part in either hashing or equality.
        /// </summary>
        public override int GetHashCode()
        {
            return this._iFlags.GetHashCode();
        }

        /// <summary>
        /// Compares the six public flags one by one, so two Flags that differ only in Fixed count
        /// as equal.
        /// </summary>
        public bool Equals(Flags other)
        {
            return (other.Ftrig == this.Ftrig
                && other.Rtrig == this.Rtrig
                && other.Jump == this.Jump
                && other.Negation == this.Negation
                && other.Return == this.Return
                && other.Set == this.Set)
                ? true : false;
        }

        /// <summary>
        /// Exclusive view of the modifier bits: true only when Negation is set and Set is clear
        /// (bits &amp; 3 == 1). The setter always clears Set first, so Negation2 = true gives 1.
        /// Negation2 = false leaves both bits clear, taking Reset (3) to None (0).
        /// </summary>
        public bool Negation2
        {
            get { return ((_iFlags & (_ciNegation | _ciSet)) == _ciNegation); }
            set
            {
                _iFlags &= ~(_ciSet);
                if (value)
                    _iFlags |= _ciNegation;
                else
                    _iFlags &= ~_ciNegation;
                if (Common.NewSemantics)
                    this._bFixed = true;
            }
        }

        /// <summary>
        /// Mirror of Negation2: true only when bits &amp; 3 == 2. The setter clears Negation before
        /// writing Set, so Set2 = true turns a Negation state (1) into 2.
        /// </summary>
        public bool Set2
        {
            get { return ((_iFlags & (_ciNegation | _ciSet)) == _ciSet); }
            set
            {
                _iFlags &= ~_ciNegation;
                if (value)
                    _iFlags |= _ciSet;
                else
                    _iFlags &= ~_ciSet;
                if (Common.NewSemantics)
                    this._bFixed = true;
            }
        }

        /// <summary>
        /// Reset is the combination of both modifier bits (3). Writing true sets both bits, and
        /// writing false clears both, which is how Modifier = None is applied.
        /// </summary>
        public bool Reset
        {
            get { return ((_iFlags & (_ciNegation | _ciSet)) == (_ciNegation | _ciSet)); }
            set
            {
                if (value)
                    _iFlags |= (_ciNegation | _ciSet);
                else
                    _iFlags &= ~(_ciNegation | _ciSet);
                if (Common.NewSemantics)
                    this._bFixed = true;
            }
        }

        /// <summary>
        /// A Flags source is copied by its raw integer, bringing over every bit in one assignment.
        /// Any other IFlags goes through the six property setters, whose separate Negation and Set
        /// writes rebuild a Reset state as 3. A null source raises ArgumentNullException.
        /// </summary>
        public void CopyFrom(IFlags flagsSource)
        {
            if (flagsSource == null)
                throw new ArgumentNullException("flagsSource");
            if (flagsSource is Flags)
            {
                Flags f = flagsSource as Flags;
                this._iFlags = f._iFlags;
            }
            else
            {
                this.Negation = flagsSource.Negation;
                this.Rtrig = flagsSource.Rtrig;
                this.Ftrig = flagsSource.Ftrig;
                this.Set = flagsSource.Set;
                this.Jump = flagsSource.Jump;
                this.Return = flagsSource.Return;
            }
            // Under new semantics the target is marked fixed after either path, although the
            // setter path has already done so through Negation.
            if (Common.NewSemantics)
                this.Fixed = true;
        }

        /// <summary>
        /// Gets or sets the modifier. (Selects one of Negation, Set, or Reset.)
        /// </summary>
        /// <value>The modifier.</value>
        public FlagsModifier Modifier
        {
            // The checks test mutually exclusive values of the two low bits: 1 gives Negation, 2
            // gives Set, 3 gives Reset and 0 gives None. Jump, Return and the trigger bits do not
            // affect the result.
            get
            {
                if (Negation2)
                    return FlagsModifier.Negation;
                if (Set2)
                    return FlagsModifier.Set;
                if (Reset)
                    return FlagsModifier.Reset;
                return FlagsModifier.None;
            }
            set
            {
                // Each case writes both modifier bits at once through Negation2, Set2 or Reset, so
                // the previous modifier is replaced rather than combined. For example, Set (2)
                // followed by Negation leaves 1.
                switch (value)
                {
                    case FlagsModifier.None:
                        Reset = false;
                        break;
                    case FlagsModifier.Negation:
                        Negation2 = true;
                        break;
                    case FlagsModifier.Set:
                        Set2 = true;
                        break;
                    case FlagsModifier.Reset:
                        Reset = true;
                        break;
                    // An unknown value leaves the bits unchanged but still marks the flags fixed
                    // under new semantics.
                    default:
                        break;
                }
                if (Common.NewSemantics)
                    this.Fixed = true;
            }
        }

        /// <summary>
        /// Plain access with no side effects; it is the only member here that can clear the marker
        /// once a setter has raised it.
        /// </summary>
        public bool Fixed
        {
            get { return _bFixed; }
            set { _bFixed = value; }
        }

        #endregion
    }

    // A specific operand as opposed to a box tree
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{C9B2F165-48A2-4a45-8326-3952D8A3D708}")]
    class Operand : AbstractNWLItem, IOperand3
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Operand")]
        [DefaultDuplication(DuplicationMethod.Generic)]
        private string _stOperand = "???";
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Type")]
        [DefaultDuplication(DuplicationMethod.Generic)]
        private string _stType = "";
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Comment")]
        [DefaultDuplication(DuplicationMethod.Generic)]
        private string _stComment = "";
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("SymbolComment")]
        [DefaultDuplication(DuplicationMethod.Generic)]
        private string _stSymbolComment = "";
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Address")]
        [DefaultDuplication(DuplicationMethod.Generic)]
        private string _stAddress = "";
        /// <summary>
        /// The reference is created once and exposed only through a getter, so callers change an
        /// operand's flags in place through the returned object.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Flags")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        private Flags _flags = new Flags();
        [StorageVersion("3.3.2.0")]
        [DefaultSerialization("LValue")]
        [DefaultDuplication(DuplicationMethod.Generic)]
        private bool _bIsLValue = false;
        [StorageVersion("3.3.2.0")]
        [DefaultSerialization("Boolean")]
        [DefaultDuplication(DuplicationMethod.Generic)]
        private bool _bBoolean = false;

        #region IOperand Members

        public string OperandExpr
        {
            get { return this._stOperand; }
            set { this._stOperand = value; }
        }

        public string Type
        {
            get { return this._stType; }
            set { this._stType = value; }
        }

        public string Comment
        {
            get { return this._stComment; }
            set { this._stComment = value; }
        }

        public string SymbolComment
        {
            get { return this._stSymbolComment; }
            set { this._stSymbolComment = value; }
        }

        public string Address
        {
            get { return this._stAddress; }
            set { this._stAddress = value; }
        }

        public IFlags Flags
        {
            get { return this._flags; }
        }

        public bool IsLValue
        {
            get { return _bIsLValue; }
            set { _bIsLValue = value; }
        }

        public bool Boolean
        {
            get { return _bBoolean; }
            set { _bBoolean = value; }
        }
        #endregion

        #region INWLItem Members

        /// <summary>
        /// Hands itself to the visitor, so all behaviour lies in the visitor's Visit.
        /// </summary>
        public void Accept(INWLItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        #endregion
    }

    /// <summary>
    /// One statement made of a prefix, an operator, an operand and a postfix. None of these fields
    /// has an initializer, so each starts as null until assigned.
    /// </summary>
    [TypeGuid("{6A53A656-0ED2-439d-9798-F11DA86E9F5E}")]
    [StorageVersion("3.3.0.0")]
    class ILStatement : AbstractNWLItem, IILStatement
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Operator")]
        [DefaultDuplication(DuplicationMethod.Generic)]
        private string _stOperator;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Prefix")]
        [DefaultDuplication(DuplicationMethod.Generic)]
        private string _stPreFix;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Operand")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        private IOperand _operand;

        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Postfix")]
        [DefaultDuplication(DuplicationMethod.Generic)]
        private string _stPostFix;

        #region IILStatement Members

        public string Operator
        {
            get { return this._stOperator; }
            set { this._stOperator = value; }
        }

        public string PreFix
        {
            get { return this._stPreFix; }
            set { this._stPreFix = value; }
        }

        public IOperand Operand
        {
            get { return this._operand; }
            set { this._operand = value; }
        }


        public string PostFix
        {
            get { return this._stPostFix; }
            set { this._stPostFix = value; }
        }

        #endregion
    }

    /// <summary>
    /// Ordered list of output operands. List returns the result of ToArray, and items are added,
    /// inserted and removed by index on the underlying list. No check on the index or on null
    /// operands is made here.
    /// </summary>
    [TypeGuid("{F40D3E09-C02C-4522-A88C-DAC23558CFC4}")]
    [StorageVersion("3.3.0.0")]
    public class OutputItemList 
        : GenericObject2
        , IOutputItemList
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("OutputItems")]
        [StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        private LList<IOperand> _outputItems = new LList<IOperand>();

        #region IOutputItemList Members

        public IOperand[] List
        {
            get { return this._outputItems.ToArray(); }
        }

        public void AppendOutputItem(IOperand iop)
        {
            this._outputItems.Add(iop);
        }

        public void InsertOutputItem(int i, IOperand iop)
        {
            this._outputItems.Insert(i, iop);
        }

        public void RemoveOutputItem(int i)
        {
            this._outputItems.RemoveAt(i);
        }

        #endregion
    }

    /// <summary>
    /// Leaf node of a box tree that wraps exactly one Operand, created with the node and never
    /// replaced.
    /// </summary>
    [TypeGuid("{9DE7F100-1B87-424c-A62E-45B0CFC85ED2}")]
    [StorageVersion("3.3.0.0")]
    class BoxTreeOperand : AbstractNWLItem, IBoxTreeOperand
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Operand")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        private Operand _operand = new Operand();

        #region IBoxTreeOperand Members

        public IOperand Operand
        {
            get { return this._operand; }
        }

        #endregion

        #region IBoxTree Members

        /// <summary>
        /// The node has no flags of its own. It returns the wrapped operand's Flags, so changes
        /// through either view reach the same object.
        /// </summary>
        public IFlags Flags
        {
            get { return this._operand.Flags; }
        }

        public bool IsOperand()
        {
            return true;
        }

        public void Visit(IBoxTreeVisitor ibtv)
        {
            ibtv.VisitOperand(this);
        }

        /// <summary>
        /// Clears the ids directly instead of using a visitor: both the node's own Id and the
        /// wrapped operand's Id become -1.
        /// </summary>
        public void ClearID()
        {
            this.Id = -1;
            this.Operand.Id = -1;
        }

        /// <summary>
        /// Both arguments are ignored, so a leaf keeps its operand when a caller tries to attach an
        /// input.
        /// </summary>
        public void SetInputTree(int iIndex, IBoxTree ibtTree) { }

        #endregion
    }

    /// <summary>
    /// Node that feeds one right-hand box tree into a list of output operands. Its own flags are
    /// separate from those of its outputs and of the right-hand tree.
    /// </summary>
    [TypeGuid("{9873C309-1F09-4ebf-9078-42D8057EF11B}")]
    [StorageVersion("3.3.0.0")]
    class BoxTreeAssign : AbstractNWLItem, IBoxTreeAssign
    {
        /// <summary>
        /// Starts as null until RValue or SetInputTree assigns it.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("RValue")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        private IBoxTree _ibtRValue;
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("OutputItems")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        private OutputItemList _outputItemList = new OutputItemList();
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Flags")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        private Flags _flags = new Flags();

        #region IBoxTreeAssign Members

        public IBoxTree RValue
        {
            get { return _ibtRValue; }
            set { _ibtRValue = value; }
        }

        public IOutputItemList Outputs
        {
            get { return this._outputItemList; }
        }

        #endregion

        #region IBoxTree Members

        public bool IsOperand()
        {
            return false;
        }

        public IFlags Flags
        {
            get { return this._flags; }
        }

        public void Visit(IBoxTreeVisitor ibtv)
        {
            ibtv.VisitAssign(this);
        }

        /// <summary>
        /// Clears ids by passing a visitor built around an NWLItemIdClearer to Visit, which reaches
        /// this node through VisitAssign.
        /// </summary>
        public void ClearID()
        {
            this.Visit(new NWLItemVisitor(new NWLItemIdClearer()));
        }

        /// <summary>
        /// There is a single input slot, so iIndex is ignored and every call replaces RValue.
        /// </summary>
        public void SetInputTree(int iIndex, IBoxTree ibtTree)
        {
            this.RValue = ibtTree;
        }

        #endregion
    }

    /// <summary>
    /// Node with a single input tree and flags of its own. Input has no setter, so only
    /// SetInputTree can assign the input.
    /// </summary>
    [TypeGuid("{5F9848D3-568D-4CC5-9E31-8E28E9607FF1}")]
    [StorageVersion("3.4.5.0-3.4.99.99;3.5.2.0")]
    class BoxTreeTerminator : AbstractNWLItem, IBoxTreeTerminator
    {
        [StorageVersion("3.4.5.0-3.4.99.99;3.5.2.0")]
        [DefaultSerialization("Input")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        private IBoxTree _ibtInput;

        [StorageVersion("3.4.5.0-3.4.99.99;3.5.2.0")]
        [DefaultSerialization("Flags")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        private Flags _flags = new Flags();

        #region IBoxTreeTerminator Members
        public IBoxTree Input
        {
            get { return this._ibtInput; }
        }

        #endregion
        #region IBoxTree Members
        public bool IsOperand()
        {
            return false;
        }

        public IFlags Flags
        {
            get { return this._flags; }
        }

        /// <summary>
        /// Dispatches through IBoxTreeVisitor3's Visit rather than a method of IBoxTreeVisitor, so
        /// the visitor passed in must implement IBoxTreeVisitor3.
        /// </summary>
        public void Visit(IBoxTreeVisitor ibtv)
        {
            (ibtv as IBoxTreeVisitor3).Visit(this);
        }

        public void ClearID()
        {
            this.Visit(new NWLItemVisitor(new NWLItemIdClearer()));
        }

        /// <summary>
        /// iIndex is ignored; each call replaces the one input.
        /// </summary>
        public void SetInputTree(int iIndex, IBoxTree ibtTree)
        {
            this._ibtInput = ibtTree;
        }
        #endregion
    }
    /// <summary>
    /// Parameter names and types kept in two parallel lists matched by index. _types may be shorter
    /// than _names, and missing entries are filled with null when needed. After InsertParam pads, a
    /// name can also be null.
    /// </summary>
    [TypeGuid("{71496971-9E0C-4677-A832-B9583B571130}")]
    [StorageVersion("3.3.0.0")]
    public class ParamList 
        : GenericObject2
        , IParamList
    {
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Names")]
        [StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        private LList<string> _names = new LList<string>();
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("Types")]
        [StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        private LList<string> _types = new LList<string>();

        #region IParamList Members

        public string[] Names
        {
            get { return this._names.ToArray(); }
        }

        public string[] Types
        {
            get { return this._types.ToArray(); }
        }

        /// <summary>
        /// Finds the first parameter named st by ordinal == match and stores its type, padding
        /// _types with nulls up to that index. Example: with names [a, b] and types [],
        /// SetType("b", "int") grows types to [null, null], sets [null, "int"] and returns true. An
        /// unknown name changes nothing and returns false.
        /// </summary>
        public bool SetType(string st, string stType)
        {
            for (int i = 0; i < this._names.Count; i++)
            {
                if (this._names[i] == st)
                {
                    while (this._types.Count <= i)
                        this._types.Add(null);
                    this._types[i] = stType;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the name, pads _types to the new name count, then writes the type into the last
        /// slot. Example: with 2 names and 0 types, appending c gives 3 names and types [null,
        /// null, stType].
        /// </summary>
        public void AppendParam(string st, string stType)
        {
            this._names.Add(st);
            while (this._types.Count < this._names.Count)
                this._types.Add(null);
            this._types[this._names.Count - 1] = stType;
        }

        /// <summary>
        /// Pads each list with nulls up to index i before inserting, so an index past the end still
        /// works. Example: with 2 names and i = 5, it adds 3 null names and inserts at 5, leaving 6
        /// names. _types is padded separately against its own count.
        /// </summary>
        public void InsertParam(int i, string st, string stType)
        {
            while (this._names.Count < i)
                this._names.Add(null);
            this._names.Insert(i, st);
            while (this._types.Count < i)
                this._types.Add(null);
            this._types.Insert(i, stType);
        }

        /// <summary>
        /// _types may be shorter than _names, so the type is removed only when index i exists in
        /// it.
        /// </summary>
        public void RemoveParam(int i)
        {
            this._names.RemoveAt(i);
            if (i < this._types.Count)
                this._types.RemoveAt(i);
        }

        #endregion
    }
}
