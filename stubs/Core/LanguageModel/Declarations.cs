// Part of the stand-in for the platform: what the parser reads from declarations (IParser): the
// signatures of POUs, methods, interfaces and data types, their variables, the declared data types and
// the names and texts of expressions in them. Each gives its IEC text back as ToString.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    /// <summary>An expression kept as its text (an initial value, an array bound).</summary>
    public class TextExpression : Expression, IExpression2
    {
        private readonly string _stText;

        public TextExpression(string stText)
            : base(null)
        {
            _stText = stText;
        }

        public ILiteralValue Literal(IPrecompileScope scope)
        {
            return null;
        }

        public override string ToString()
        {
            return _stText;
        }
    }

    /// <summary>A (qualified) name: a.b.c, with indices and dereferences as written (a variable access).</summary>
    public class NameExpression : Expression, IExpression2, IVariableExpression
    {
        private readonly string _stText;

        public NameExpression(string stText)
            : base(null)
        {
            _stText = stText;
        }

        public string Name
        {
            get { return _stText; }
        }

        // A name as written is not bound to a declaration.
        public int SignatureId { get { return -1; } }

        public int VariableId { get { return -1; } }

        public int ScopeId { get { return -1; } }

        public ILiteralValue Literal(IPrecompileScope scope)
        {
            return null;
        }

        public override string ToString()
        {
            return _stText;
        }
    }

    /// <summary>A declared data type; its text is its IEC declaration.</summary>
    public class DeclaredType : IType, ICompiledType
    {
        private readonly string _stText;

        public DeclaredType(TypeClass typeClass, string stText)
        {
            Class = typeClass;
            _stText = stText;
        }

        public TypeClass Class { get; private set; }

        /// <summary>Assignable without a cast: to a type of the same class, or to ANY.</summary>
        public bool IsCompatible(ICompiledType ctDest)
        {
            return ctDest != null && (ctDest.Class == Class || ctDest.Class == TypeClass.Any);
        }

        public virtual ICompiledType DeRefType
        {
            get { return this; }
        }

        /// <summary>The type that an array, pointer or reference is made of; an elementary type is its own (098 and 032
        /// read a parsed type's class and element size from it); null for other types.</summary>
        public virtual ICompiledType BaseType
        {
            get { return GetType() == typeof(DeclaredType) ? this : null; }
        }

        public virtual int Size(IScope scope)
        {
            return CodeAdapter.TypeSize(Class);
        }

        public bool IsInteger
        {
            get { return IntegerClasses.Is(Class); }
        }

        public override string ToString()
        {
            return _stText;
        }
    }

    public class DeclaredStringType : DeclaredType, IStringType, IWStringType
    {
        public DeclaredStringType(TypeClass typeClass, string stText, IExpression length)
            : base(typeClass, stText)
        {
            LengthExpression = length;
        }

        public IExpression LengthExpression { get; private set; }

        /// <summary>The declared length (80 where none is given) and the terminator, in bytes (a WSTRING's two
        /// bytes a character).</summary>
        public override int Size(IScope scope)
        {
            int nLength = 80;
            if (LengthExpression != null && !int.TryParse(LengthExpression.ToString(), out nLength))
                return 0;
            return (nLength + 1) * (Class == TypeClass.WString ? 2 : 1);
        }
    }

    public class DeclaredArrayDimension : IArrayDimension
    {
        public DeclaredArrayDimension(IExpression lower, IExpression upper)
        {
            LowerBorder = lower;
            UpperBorder = upper;
        }

        public IExpression LowerBorder { get; private set; }

        public IExpression UpperBorder { get; private set; }

        /// <summary>The lower border as a number; bNoNumber where it is none (then 0).</summary>
        public int LowerBorderInt(ref bool bNoNumber, IScope scope)
        {
            int nLower;
            if (int.TryParse(LowerBorder.ToString(), out nLower))
                return nLower;
            bNoNumber = true;
            return 0;
        }

        /// <summary>The upper border as a number; bNoNumber where it is none (then 0).</summary>
        public int UpperBorderInt(ref bool bNoNumber, IScope scope)
        {
            int nUpper;
            if (int.TryParse(UpperBorder.ToString(), out nUpper))
                return nUpper;
            bNoNumber = true;
            return 0;
        }

        /// <summary>The number of indexes of the dimension; bNoNumber where a border is no number (then 0).</summary>
        public int Range(ref bool bNoNumber, IScope scope)
        {
            int nLower, nUpper;
            if (int.TryParse(LowerBorder.ToString(), out nLower) && int.TryParse(UpperBorder.ToString(), out nUpper))
                return nUpper - nLower + 1;
            bNoNumber = true;
            return 0;
        }
    }

    public class DeclaredArrayType : DeclaredType, IArrayType
    {
        public DeclaredArrayType(IArrayDimension[] dimensions, IType baseType)
            : base(TypeClass.Array, string.Format("ARRAY [{0}] OF {1}",
                string.Join(", ", dimensions.Select(d => d.LowerBorder + ".." + d.UpperBorder)), baseType))
        {
            Dimensions = dimensions;
            Base = baseType;
        }

        public IArrayDimension[] Dimensions { get; private set; }

        public IType Base { get; private set; }

        public override ICompiledType BaseType
        {
            get { return Base as ICompiledType; }
        }

        /// <summary>The elements times the size of one, where the bounds are numbers.</summary>
        public override int Size(IScope scope)
        {
            long nCount = 1;
            foreach (IArrayDimension dimension in Dimensions)
            {
                long nLower, nUpper;
                if (!long.TryParse(dimension.LowerBorder.ToString(), out nLower) || !long.TryParse(dimension.UpperBorder.ToString(), out nUpper))
                    return 0;
                nCount *= nUpper - nLower + 1;
            }
            ICompiledType baseType = Base as ICompiledType;
            return baseType != null ? (int)(nCount * baseType.Size(scope)) : 0;
        }
    }

    /// <summary>POINTER TO, REFERENCE TO and REF_TO.</summary>
    public class DeclaredPointerType : DeclaredType, IPointerType, IReferenceType
    {
        public DeclaredPointerType(TypeClass typeClass, string stKeyword, IType baseType)
            : base(typeClass, stKeyword + " " + baseType)
        {
            Base = baseType;
        }

        public IType Base { get; private set; }

        public override ICompiledType DeRefType
        {
            get { return Class == TypeClass.Reference && Base is ICompiledType ? (ICompiledType)Base : this; }
        }

        public override ICompiledType BaseType
        {
            get { return Base as ICompiledType; }
        }
    }

    public class DeclaredUserdefType : DeclaredType, IUserdefType2
    {
        public DeclaredUserdefType(IExpression name)
            : base(TypeClass.Userdef, name.ToString())
        {
            NameExpression = name;
        }

        /// <summary>An enumeration or alias as the compile context binds it: of its base type's class and size.</summary>
        internal DeclaredUserdefType(IExpression name, int nSignatureId, ICompiledType baseType)
            : base(baseType.Class, name.ToString())
        {
            NameExpression = name;
            SignatureId = nSignatureId;
            _baseType = baseType;
        }

        private readonly ICompiledType _baseType;

        public IExpression NameExpression { get; private set; }

        /// <summary>The id of the signature that the type names, as the compile context binds it; -1 before.</summary>
        public int SignatureId { get; internal set; } = -1;

        /// <summary>The size of a function block's instance, as the compile context lays one out.</summary>
        internal int BlockSize { get; set; }

        /// <summary>The size of a type of the application is known only to a compiler (an enumeration's or alias's: its base type's).</summary>
        public override int Size(IScope scope)
        {
            return _baseType != null ? _baseType.Size(scope) : BlockSize;
        }
    }

    /// <summary>An enumeration: (a, b := 5, c), with its base type where one is given.</summary>
    public class DeclaredEnumType : DeclaredType, IEnumType2
    {
        /// <summary>The initial values' texts are null where a value has none.</summary>
        public DeclaredEnumType(string stText, string[] values, string[] initials, IType baseType)
            : base(TypeClass.Enum, stText)
        {
            Values = values;
            BaseType = baseType;
            Members = values.Select((stValue, i) => new DeclaredVariable(stValue, this, null,
                initials[i] != null ? new TextExpression(initials[i]) : null, null, new VarFlag[0])).ToArray();
        }

        /// <summary>The names of the values.</summary>
        public string[] Values { get; private set; }

        /// <summary>The values as the enumeration's signature declares them (of this type, with their initial values).</summary>
        internal DeclaredVariable[] Members { get; private set; }

        public IType BaseType { get; private set; }

        /// <summary>The stand-in resolves no ids of signatures (it keeps the declarations' text).</summary>
        public int SignatureId
        {
            get { return -1; }
        }

        public override int Size(IScope scope)
        {
            ICompiledType baseType = BaseType as ICompiledType;
            return baseType != null ? baseType.Size(scope) : CodeAdapter.TypeSize(TypeClass.Int);
        }
    }

    /// <summary>A subrange: INT (0..100).</summary>
    public class DeclaredSubrangeType : DeclaredType, ISubrangeType2
    {
        public DeclaredSubrangeType(IType baseType, string stText)
            : base(TypeClass.Subrange, stText)
        {
            BaseType = baseType;
            // the borders are the numbers of "(lower..upper)"
            int nOpen = stText.IndexOf('('), nDots = stText.IndexOf("..", StringComparison.Ordinal), nClose = stText.LastIndexOf(')');
            long n;
            if (nOpen >= 0 && nDots > nOpen && nClose > nDots)
            {
                if (long.TryParse(stText.Substring(nOpen + 1, nDots - nOpen - 1).Trim(), out n))
                    LowerBorder = n;
                if (long.TryParse(stText.Substring(nDots + 2, nClose - nDots - 2).Trim(), out n))
                    UpperBorder = n;
            }
        }

        public IType BaseType { get; private set; }

        public long LowerBorder { get; private set; }

        public long UpperBorder { get; private set; }

        public override int Size(IScope scope)
        {
            return ((ICompiledType)BaseType).Size(scope);
        }
    }

    /// <summary>STRUCT ... END_STRUCT or UNION ... END_UNION: the members are variables.</summary>
    public class DeclaredStructType : DeclaredType
    {
        public DeclaredStructType(bool bUnion, DeclaredVariable[] members)
            : base(TypeClass.Userdef, (bUnion ? "UNION" : "STRUCT") + " " + string.Concat(members.Select(m => m.OrgName + " : " + m.Type + "; ")) + (bUnion ? "END_UNION" : "END_STRUCT"))
        {
            IsUnion = bUnion;
            Members = members;
        }

        public bool IsUnion { get; private set; }

        public DeclaredVariable[] Members { get; private set; }

        /// <summary>The structure that this one EXTENDS, as the compile context binds it; null where none.</summary>
        internal DeclaredStructType Base { get; set; }

        /// <summary>The members of the base (its base's first), then the own ones.</summary>
        internal IEnumerable<DeclaredVariable> AllMembers
        {
            get { return (Base != null ? Base.AllMembers : new DeclaredVariable[0]).Concat(Members); }
        }

        /// <summary>A member of a user-defined type (a function block instance too) is of the size that the compile context gives it; a structure's
        /// members lie one after another, each aligned as the compile context lays them out (an enumeration or alias by its base type).</summary>
        public override int Size(IScope scope)
        {
            IEnumerable<int> sizes = AllMembers.Select(m => m.CompiledType != null ? m.CompiledType.Size(scope) : 0);
            int nAligned = 0;
            foreach (DeclaredVariable member in AllMembers)
            {
                // An array (of arrays, an alias of one) is aligned as its elements (an enumeration's or alias's by its base type).
                IArrayType array = member.Type as IArrayType;
                ICompiledType compiled = array != null ? member.CompiledType.BaseType : member.CompiledType;
                ICompiledType aligned = (array != null ? array.Base : member.Type) is DeclaredUserdefType && compiled.Class != TypeClass.Userdef ? compiled : member.Type as ICompiledType;
                while (aligned is IArrayType)
                    aligned = aligned.BaseType;
                int nAlign = Math.Min(8, Math.Max(1, aligned != null ? aligned.Size(scope) : 0));
                nAligned = (nAligned + nAlign - 1) / nAlign * nAlign + (member.CompiledType != null ? member.CompiledType.Size(scope) : 0);
            }
            return IsUnion ? sizes.DefaultIfEmpty(0).Max() : nAligned;
        }
    }

    /// <summary>The attributes ({attribute 'name' := 'value'}) of a declaration; names ignore case.</summary>
    public class DeclaredAttributes
    {
        private readonly List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();

        public void Add(string stName, string stValue)
        {
            _attributes.Add(new KeyValuePair<string, string>(stName, stValue ?? string.Empty));
        }

        public string[] Names
        {
            get { return _attributes.Select(a => a.Key).ToArray(); }
        }

        public bool Has(string stName)
        {
            return _attributes.Any(a => string.Equals(a.Key, stName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>null where the attribute isn't given.</summary>
        public string Get(string stName)
        {
            foreach (KeyValuePair<string, string> attribute in _attributes)
            {
                if (string.Equals(attribute.Key, stName, StringComparison.OrdinalIgnoreCase))
                    return attribute.Value;
            }
            return null;
        }
    }

    public class DeclaredVariable : IVariable3
    {
        /// <summary>The parser keeps no input assignments of declarations.</summary>
        public IAssignmentExpression[] InputAssignments
        {
            get { return null; }
        }

        private readonly DeclaredAttributes _attributes;
        private readonly HashSet<VarFlag> _flags;

        public DeclaredVariable(string stOrgName, IType type, string stAddress, IExpression initial, DeclaredAttributes attributes, IEnumerable<VarFlag> flags)
        {
            OrgName = stOrgName;
            Type = type;
            Address = stAddress;
            Initial = initial;
            _attributes = attributes ?? new DeclaredAttributes();
            _flags = new HashSet<VarFlag>(flags);
        }

        /// <summary>The name as the compiler compares it (upper case).</summary>
        public string Name
        {
            get { return OrgName.ToUpperInvariant(); }
        }

        public string OrgName { get; private set; }

        public IType Type { get; private set; }

        public ICompiledType OriginalType { get { return Type as ICompiledType; } }

        public object Address { get; private set; }

        public IExpression Initial { get; private set; }

        public string Comment { get; internal set; }

        public bool HasAttribute(string stAttribute)
        {
            return _attributes.Has(stAttribute);
        }

        public string GetAttributeValue(string stAttribute)
        {
            return _attributes.Get(stAttribute);
        }

        public string[] Attributes
        {
            get { return _attributes.Names; }
        }

        public void AddAttribute(string stName, string stValue)
        {
            _attributes.Add(stName, stValue);
        }

        /// <summary>The type as the compile context binds it (an enumeration or alias as its base type), else the declared one.</summary>
        public ICompiledType CompiledType
        {
            get { return Compiled ?? Type as ICompiledType; }
        }

        internal ICompiledType Compiled { get; set; }

        /// <summary>Where the compile context placed the variable of a program or global variable list (absolute, in
        /// its data area); null for other variables.</summary>
        public IDataLocation DataLocation { get; internal set; }

        public bool GetFlag(VarFlag flag)
        {
            return _flags.Contains(flag);
        }

        public bool HasFlag(VarFlag flag)
        {
            return _flags.Contains(flag);
        }

        /// <summary>The stand-in's declarations keep no positions.</summary>
        /// <summary>The line (0 the first) of the declaration's text where the variable's name stands; null
        /// where the variable wasn't parsed from a text.</summary>
        public ISourcePosition2 SourcePosition { get; internal set; }
    }

    /// <summary>A position in a declaration's text, as the stand-in's parser knows it: the line (its
    /// index for the line id), no offset, the name's length.</summary>
    internal class DeclaredSourcePosition : ISourcePosition2
    {
        public DeclaredSourcePosition(IToken token)
        {
            Position = token.SourceLine;
            Length = (short)token.Length;
        }

        public long Position { get; private set; }

        public short PositionOffset { get { return 0; } }

        public short Length { get; private set; }

        public long PositionCombination { get { return Position; } }

        public System.Guid ObjectGuid { get { return System.Guid.Empty; } }

        public int ProjectHandle { get { return -1; } }
    }

    /// <summary>The signature of a declaration: its header, base, interfaces, attributes and variables.</summary>
    public class DeclaredSignature : ISignature2
    {
        private static int s_nNextId;

        /// <summary>The stand-in's declaration parser keeps no messages of the declaration.</summary>
        public PELTELOR.ElreVia.Core.Messages.IMessage[] Messages
        {
            get { return new PELTELOR.ElreVia.Core.Messages.IMessage[0]; }
        }

        internal readonly List<DeclaredVariable> _variables = new List<DeclaredVariable>();
        internal readonly List<IExpression> _interfaces = new List<IExpression>();
        internal readonly DeclaredAttributes _attributes;

        /// <summary>The CRC of the language model element that declared it (its declaration and its code).</summary>
        internal long ModelChecksum;

        /// <summary>The language model element that declared it, with its attributes and interface only (what a
        /// compiled library keeps of it).</summary>
        internal string ModelElement;

        public DeclaredSignature(Operator pouType, string stOrgName, DeclaredAttributes attributes)
        {
            POUType = pouType;
            OrgName = stOrgName;
            _attributes = attributes ?? new DeclaredAttributes();
            Id = NewId();
            LibraryPath = string.Empty;
        }

        /// <summary>A signature id not given yet (the compile context's signatures of program bodies take theirs here too).</summary>
        internal static int NewId()
        {
            return System.Threading.Interlocked.Increment(ref s_nNextId);
        }

        public int Id { get; private set; }

        public Operator POUType { get; internal set; }

        public string Name
        {
            get { return OrgName.ToUpperInvariant(); }
        }

        public string OrgName { get; private set; }

        public string LibraryPath { get; internal set; }

        public Guid ObjectGuid { get; internal set; }

        public Guid ParentObjectGuid { get; internal set; }

        public int ParentSignatureId { get; internal set; }

        public IExpression BaseExpression { get; internal set; }

        public IExpression NameExpression
        {
            get { return new NameExpression(OrgName); }
        }

        public IExpression[] InterfaceExpressions
        {
            get { return _interfaces.ToArray(); }
        }

        /// <summary>The declared type of a TYPE declaration (its structure, enumeration, alias or union).</summary>
        public IType DeclaredType { get; internal set; }

        internal SignatureFlag Flags { get; set; }

        public bool GetFlag(SignatureFlag flag)
        {
            return (Flags & flag) == flag && flag != SignatureFlag.None;
        }

        /// <summary>The attribute signature_crc that a compile gives the signature (CompileContext); the declaration's
        /// attributes (Attributes, as a precompile context gives them) don't list it.</summary>
        internal string SignatureCrc;

        public bool HasAttribute(string stAttribute)
        {
            return GetAttributeValue(stAttribute) != null;
        }

        public string GetAttributeValue(string stAttribute)
        {
            return _attributes.Get(stAttribute) ?? (string.Equals(stAttribute, CompileAttributes.ATTRIBUTE_SIGNATURE_CRC, StringComparison.OrdinalIgnoreCase) ? SignatureCrc : null);
        }

        public string[] Attributes
        {
            get { return _attributes.Names; }
        }

        /// <summary>Only a compiler lays out frames.</summary>
        public int Size
        {
            get { return 0; }
        }

        public int CalleeSize
        {
            get { return 0; }
        }

        /// <summary>A declaration has no body: it calls nothing.</summary>
        public int[] CalleeIds
        {
            get { return new int[0]; }
        }

        public IDataLocation FPDataLocation
        {
            get { return null; }
        }

        public IVariable[] All
        {
            get { return _variables.ToArray(); }
        }

        public IVariable[] Inputs
        {
            get { return _variables.Where(v => v.GetFlag(VarFlag.INPUT) || v.GetFlag(VarFlag.IN_OUT)).ToArray(); }
        }

        /// <summary>The return value (the variable of the POU's name) first, then the VAR_OUTPUTs.</summary>
        public IVariable[] Outputs
        {
            get { return _variables.Where(v => v.GetFlag(VarFlag.OUTPUT)).OrderBy(v => v.Name == Name ? 0 : 1).ToArray(); }
        }

        /// <summary>A method's (an action's) code gets a pointer to its instance (__INSTANCEPOINTER), as a program's body does.</summary>
        public IVariable this[string stName]
        {
            get { return (IVariable)_variables.FirstOrDefault(v => string.Equals(v.OrgName, stName, StringComparison.OrdinalIgnoreCase))
                ?? ((POUType == Operator.METHOD || POUType == Operator.ACTION) && stName == "__INSTANCEPOINTER" ? new Variable(stName, TypeClass.Pointer, 0) : null); }
        }

        /// <summary>The constants (VAR CONSTANT) of the declaration.</summary>
        public IVariable[] Constant
        {
            get { return _variables.Where(v => v.HasFlag(VarFlag.IsConstant)).ToArray(); }
        }

        public IVariable[] InOuts
        {
            get { return _variables.Where(v => v.GetFlag(VarFlag.IN_OUT)).ToArray(); }
        }

        /// <summary>Inputs holds the VAR_IN_OUTs already.</summary>
        public IVariable[] AllInputs
        {
            get { return Inputs; }
        }

        public IVariable[] AllOutputs
        {
            get { return Outputs.Concat(InOuts).ToArray(); }
        }

        public IVariable[] Locals
        {
            get { return _variables.Where(v => v.GetFlag(VarFlag.Local)).ToArray(); }
        }

        public Guid MessageGuid
        {
            get { return ObjectGuid; }
        }

        /// <summary>The signatures of the methods and properties: the stand-in's context keeps them by their object.</summary>
        public ISignature[] SubSignatures
        {
            get { return new ISignature[0]; }
        }

        /// <summary>The id of the structure that this one EXTENDS, as the compile context binds it; -1 where none.</summary>
        public int BaseSignatureId { get; internal set; } = -1;

        /// <summary>None: the stand-in resolves no ids of bases (it has their expressions).</summary>
        public ISignature BaseSignature
        {
            get { return null; }
        }

        public int[] InterfaceIds
        {
            get { return new int[0]; }
        }

        /// <summary>None: the stand-in's context keeps the sub-signatures by their object.</summary>
        public ISignature GetSubSignature(string stName)
        {
            return null;
        }

        public override string ToString()
        {
            return OrgName;
        }
    }
}
