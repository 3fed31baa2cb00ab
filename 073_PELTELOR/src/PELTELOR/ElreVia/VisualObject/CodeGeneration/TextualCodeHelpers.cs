// The textual code builders the visualization code generation uses (variables, declarations, function blocks
// and methods as structured text); the classes were missing from the source and are written from their callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>A variable to declare: name, type text, kind (VAR, VAR_INPUT ...), initial value, address, attributes.</summary>
    public class VarInfo
    {
        public string name;
        public string type;
        /// <summary>
        /// Defaults to Operator.Var, a local variable; DeclarationHelper.AddVariable rewrites
        /// VAR_INPUT and VAR_IN_OUT to Input and InOut.
        /// </summary>
        public Operator vartype = Operator.Var;
        public bool constant;
        /// <summary>
        /// Appended after " AT " through StringBuilder.Append, which uses its ToString; null means
        /// the declaration has no AT clause.
        /// </summary>
        public object address;
        /// <summary>
        /// When set, its PositionPragma is written directly before the name in the declaration.
        /// </summary>
        public VisualSourcePosition sourceposition;
        /// <summary>
        /// Together with _initValueExpr this holds the initial value; InitValueString prefers the
        /// expression whenever it is not null.
        /// </summary>
        private string _stInitValue;
        private IExpression _initValueExpr;
        /// <summary>
        /// Name/value pairs in the order first added; a name occurs at most once, since
        /// AddAttribute overwrites an existing entry in place.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _attributes = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Protected, so instances come from the Create factories or from subclasses.
        /// </summary>
        protected VarInfo()
        {
        }

        public static VarInfo Create()
        {
            return new VarInfo();
        }

        public static VarInfo Create(string stName, string stType)
        {
            VarInfo vi = new VarInfo();
            vi.name = stName;
            vi.type = stType;
            return vi;
        }

        public static VarInfo Create(string stName, string stType, string stInitValue)
        {
            VarInfo vi = Create(stName, stType);
            vi.InitValueString = stInitValue;
            return vi;
        }

        /// <summary>
        /// The three-argument overload plus the kind; other fields keep their defaults, so the
        /// variable is not constant and has no address.
        /// </summary>
        public static VarInfo Create(string stName, string stType, string stInitValue, Operator vartype)
        {
            VarInfo vi = Create(stName, stType, stInitValue);
            vi.vartype = vartype;
            return vi;
        }

        /// <summary>The kind of declaration of a variable of a signature (VAR_INPUT, VAR_IN_OUT, VAR_OUTPUT, VAR).</summary>
        public static Operator OperatorFromVar(IVariable v)
        {
            // The flags are tested in this order, so a variable carrying both Input and Output
            // yields Input; a variable with none of the three is Var.
            if (v.HasFlag(VarFlag.Input))
                return Operator.Input;
            if (v.HasFlag(VarFlag.InOut))
                return Operator.InOut;
            if (v.HasFlag(VarFlag.Output))
                return Operator.Output;
            return Operator.Var;
        }

        /// <summary>The initial value as text; setting it drops an initial value expression.</summary>
        public string InitValueString
        {
            // The expression, when present, is rendered with its ToString and hides the text
            // value; setting InitValueExpr back to null shows the earlier text again, because that
            // setter leaves _stInitValue alone.
            get { return _initValueExpr != null ? _initValueExpr.ToString() : _stInitValue; }
            // A null or empty text makes GetDeclaration leave out the := part.
            set { _stInitValue = value; _initValueExpr = null; }
        }

        /// <summary>The initial value as expression, null where it is given as text or not at all.</summary>
        public IExpression InitValueExpr
        {
            get { return _initValueExpr; }
            set { _initValueExpr = value; }
        }

        /// <summary>The flags of the declaration list the variable goes into.</summary>
        public VarFlag GetVarFlags()
        {
            // Var, and any kind other than the three below, maps to no flags; for example an
            // Output marked constant gives VarFlag.Output | VarFlag.Constant.
            VarFlag flags = 0;
            if (vartype == Operator.Input)
                flags = VarFlag.Input;
            else if (vartype == Operator.InOut)
                flags = VarFlag.InOut;
            else if (vartype == Operator.Output)
                flags = VarFlag.Output;
            if (constant)
                flags |= VarFlag.Constant;
            return flags;
        }

        public virtual void AddAttribute(string attr, string attrValue)
        {
            if (attr == null)
                throw new ArgumentNullException("attr");
            int i = _attributes.FindIndex(kv => kv.Key == attr);
            if (i >= 0)
                _attributes[i] = new KeyValuePair<string, string>(attr, attrValue);
            else
                _attributes.Add(new KeyValuePair<string, string>(attr, attrValue));
        }

        /// <summary>An attribute without a value ({attribute 'name'}).</summary>
        public void AddAttribute(string attr)
        {
            AddAttribute(attr, null);
        }

        /// <summary>
        /// Returns null both when the attribute is absent and when it was added without a value, so
        /// callers can't tell those apart through this method.
        /// </summary>
        public virtual string GetAttributeValue(string attr)
        {
            foreach (KeyValuePair<string, string> kv in _attributes)
                if (kv.Key == attr)
                    return kv.Value;
            return null;
        }

        public virtual IEnumerable<KeyValuePair<string, string>> AttributesEnumeration
        {
            get { return _attributes; }
        }

        public VarInfo Duplicate()
        {
            // MemberwiseClone copies field references: name, type, address, sourceposition and the
            // init value expression are shared with the original, and the attribute list would be
            // too without the next step.
            VarInfo vi = (VarInfo)MemberwiseClone();
            // _attributes is readonly and can't be assigned outside a constructor, so
            // ResetAttributes gives the copy its own empty list before the pairs are copied in.
            vi.ResetAttributes();
            foreach (KeyValuePair<string, string> kv in AttributesEnumeration)
                vi.AddAttribute(kv.Key, kv.Value);
            return vi;
        }

        private void ResetAttributes()
        {
            // The private instance field is looked up by name on VarInfo itself, which also finds
            // it for subclass instances because it is declared there.
            typeof(VarInfo).GetField("_attributes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(this, new List<KeyValuePair<string, string>>());
        }

        /// <summary>The declaration line: pragmas of the attributes, then "name AT address : type := init;".</summary>
        public string GetDeclaration()
        {
            return GetDeclaration(false);
        }

        public string GetDeclaration(bool bAsReference)
        {
            // Example: name x, address %IX0.0, type BOOL, init TRUE and an attribute hide without
            // value give "{attribute 'hide'}", a line break, then "x AT %IX0.0 : BOOL := TRUE;".
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in AttributesEnumeration)
            {
                if (string.IsNullOrEmpty(kv.Value))
                    sb.AppendFormat("{{attribute '{0}'}}", kv.Key).AppendLine();
                else
                    sb.AppendFormat("{{attribute '{0}' := '{1}'}}", kv.Key, kv.Value).AppendLine();
            }
            if (sourceposition != null)
                sb.Append(sourceposition.PositionPragma);
            sb.Append(name);
            if (address != null)
                sb.Append(" AT ").Append(address);
            sb.Append(" : ");
            // Only the generated text gets the prefix; the variable's own type field is not
            // changed.
            if (bAsReference)
                sb.Append("REFERENCE TO ");
            sb.Append(type);
            // Read through the property so an init expression, when set, is used instead of the
            // text.
            string stInit = InitValueString;
            if (!string.IsNullOrEmpty(stInit))
                sb.Append(" := ").Append(stInit);
            sb.Append(";");
            return sb.ToString();
        }
    }

    /// <summary>Variables in the order they were added.</summary>
    public class VarInfoList : IEnumerable<VarInfo>
    {
        /// <summary>
        /// Insertion order is kept; nothing stops the same VarInfo from being added twice.
        /// </summary>
        private readonly List<VarInfo> _list = new List<VarInfo>();

        public void AddVarInfo(VarInfo vi)
        {
            _list.Add(vi);
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public VarInfoList Clone()
        {
            VarInfoList other = new VarInfoList();
            // Each entry is copied with Duplicate, so the clone's attribute lists are separate,
            // while fields such as the init expression still refer to the same objects.
            foreach (VarInfo vi in _list)
                other._list.Add(vi.Duplicate());
            return other;
        }

        public IEnumerator<VarInfo> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>Attributes ({attribute 'name' := 'value'}) of a function block or method, in the order they were added.</summary>
    public class AttributeCollection : IEnumerable<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Pairs in insertion order with unique names; the indexer's setter is the only way in, and
        /// it replaces rather than appends for a name already present.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _list = new List<KeyValuePair<string, string>>();

        public void Add(string stName, string stValue)
        {
            // Routed through the indexer, so adding a name twice keeps one entry, with the latest
            // value, at the position of the first.
            this[stName] = stValue;
        }

        public string this[string stName]
        {
            get
            {
                // Linear scan with ordinal, case-sensitive comparison; null both for an unknown
                // name and for a name stored with a null value.
                foreach (KeyValuePair<string, string> kv in _list)
                    if (kv.Key == stName)
                        return kv.Value;
                return null;
            }
            set
            {
                // FindIndex returns -1 when the name is absent, which leads to the append branch.
                int i = _list.FindIndex(kv => kv.Key == stName);
                if (i >= 0)
                    _list[i] = new KeyValuePair<string, string>(stName, value);
                else
                    _list.Add(new KeyValuePair<string, string>(stName, value));
            }
        }

        public bool Contains(string stName)
        {
            return _list.Exists(kv => kv.Key == stName);
        }

        public AttributeCollection Clone()
        {
            AttributeCollection other = new AttributeCollection();
            // KeyValuePair is a struct and strings are immutable, so copying the entries gives a
            // collection independent of the original.
            other._list.AddRange(_list);
            return other;
        }

        /// <summary>The pragmas, one a line.</summary>
        public string GenerateST()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in _list)
            {
                if (string.IsNullOrEmpty(kv.Value))
                    sb.AppendFormat("{{attribute '{0}'}}", kv.Key).AppendLine();
                else
                    sb.AppendFormat("{{attribute '{0}' := '{1}'}}", kv.Key, kv.Value).AppendLine();
            }
            return sb.ToString();
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The declaration part of a POU: variables by kind, plus declarations given as text.</summary>
    public class DeclarationHelper : IStGeneratorElement
    {
        /// <summary>
        /// Every added variable in insertion order, with vartype already normalized by Section;
        /// invalidated ones stay in this list and are only skipped when text is generated.
        /// </summary>
        private readonly List<VarInfo> _variables = new List<VarInfo>();
        /// <summary>
        /// Together with _invalidPrefixes these are filtered out by IsValid during GenerateST,
        /// compared ignoring case.
        /// </summary>
        private readonly List<string> _invalidNames = new List<string>();
        private readonly List<string> _invalidPrefixes = new List<string>();
        /// <summary>
        /// Only changes the keyword of the plain section (VAR_GLOBAL instead of VAR); input, in-out
        /// and output sections are written the same way.
        /// </summary>
        private readonly bool _bGlobal;

        public DeclarationHelper()
        {
        }

        /// <summary>bGlobal: a global variable list (VAR_GLOBAL) instead of a POU's declaration.</summary>
        public DeclarationHelper(bool bGlobal)
        {
            _bGlobal = bGlobal;
        }

        /// <summary>Declarations added as they are, after the variables.</summary>
        public string AdditionalDeclarations { get; set; }

        /// <summary>For a global variable list: {attribute 'qualified_only'}.</summary>
        public bool QualifiedOnly { get; set; }

        public bool IsGlobal
        {
            get { return _bGlobal; }
        }

        public IEnumerable<VarInfo> Variables
        {
            get { return _variables; }
        }

        public void AddVariable(VarInfo vi)
        {
            if (vi == null)
                throw new ArgumentNullException("vi");
            // The passed VarInfo itself is changed, so the caller's object also carries the
            // normalized kind; without this, lookups by Input or InOut would miss variables given
            // as VAR_INPUT or VAR_IN_OUT, and SectionKeyword would write them under VAR.
            vi.vartype = Section(vi.vartype);
            _variables.Add(vi);
        }

        /// <summary>
        /// VAR_INPUT and VAR_IN_OUT (as the method descriptions of the resources give them) are the
        /// sections Input and InOut that the declarations are written and searched by.
        /// </summary>
        private static Operator Section(Operator vartype)
        {
            // Every other kind, Output and Var included, passes through unchanged.
            if (vartype == Operator.VAR_INPUT)
                return Operator.Input;
            if (vartype == Operator.VAR_IN_OUT)
                return Operator.InOut;
            return vartype;
        }

        /// <summary>
        /// Argument order is type, then name, and the variable becomes a local (Var).
        /// </summary>
        public void AddVariable(string stType, string stName)
        {
            AddVariable(Operator.Var, stType, stName);
        }

        public void AddVariable(Operator vartype, string stType, string stName)
        {
            VarInfo vi = VarInfo.Create(stName, stType);
            vi.vartype = vartype;
            AddVariable(vi);
        }

        public void AddVariable(Operator vartype, string stType, string stName, string stInitValue)
        {
            VarInfo vi = VarInfo.Create(stName, stType, stInitValue);
            vi.vartype = vartype;
            AddVariable(vi);
        }

        public void AddVariable(Operator vartype, string stType, string stName, string stInitValue, bool bConstant)
        {
            VarInfo vi = VarInfo.Create(stName, stType, stInitValue);
            vi.vartype = vartype;
            vi.constant = bConstant;
            AddVariable(vi);
        }

        /// <summary>
        /// Unlike the other overloads the name comes before the type here; both are strings, so
        /// swapped arguments still compile.
        /// </summary>
        public void AddVariable(string stName, string stType, Operator vartype)
        {
            AddVariable(vartype, stType, stName);
        }

        public void AddVariable(string stType, string stName, VisualSourcePosition pos)
        {
            VarInfo vi = VarInfo.Create(stName, stType);
            vi.sourceposition = pos;
            AddVariable(vi);
        }

        public void AddVariables(IEnumerable<VarInfo> vars)
        {
            // Each item goes through AddVariable, so a null entry throws and every kind is
            // normalized.
            foreach (VarInfo vi in vars)
                AddVariable(vi);
        }

        /// <summary>The variables of that kind.</summary>
        public IEnumerable<VarInfo> GetLocalVars()
        {
            // FindAll builds a new list on each call; invalidated variables are included, since
            // only GenerateST filters them.
            return _variables.FindAll(vi => vi.vartype == Operator.Var);
        }

        public int GetVarCount(Operator vartype)
        {
            // Counts invalidated variables too, so it agrees with the indices GetVar accepts.
            return _variables.FindAll(vi => vi.vartype == vartype).Count;
        }

        /// <summary>The index-th variable of that kind.</summary>
        public VarInfo GetVar(Operator vartype, int index)
        {
            // The index counts only variables of that kind, in insertion order; out of range, the
            // list indexer throws ArgumentOutOfRangeException.
            return _variables.FindAll(vi => vi.vartype == vartype)[index];
        }

        /// <summary>A name not declared here yet: the base name, else the base name with a number.</summary>
        public string GetUniqueVarName(string stBase)
        {
            // Example: with x and X1 declared, base x tries x (taken), x1 (taken, case ignored)
            // and returns x2; the name is not reserved, so two calls before an AddVariable return
            // the same name.
            string stName = stBase;
            int i = 0;
            while (_variables.Exists(vi => string.Equals(vi.name, stName, StringComparison.OrdinalIgnoreCase)))
            {
                i++;
                stName = stBase + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return stName;
        }

        /// <summary>A variable of this name is left out of the generated declaration.</summary>
        public void InvalidateVarName(string stName)
        {
            // Duplicates do no harm, because the list is only searched.
            _invalidNames.Add(stName);
        }

        /// <summary>The variables of these names (the interface's, which it declares itself) are left out.</summary>
        public void InvalidateVarNames(IEnumerable<VarInfo> vars)
        {
            foreach (VarInfo vi in vars)
                InvalidateVarName(vi.name);
        }

        /// <summary>Variables whose names start with the prefix are left out of the generated declaration.</summary>
        public void InvalidatePrefix(string stPrefix)
        {
            // The prefix is matched with StartsWith ignoring case; an empty prefix matches every
            // variable that has a name.
            _invalidPrefixes.Add(stPrefix);
        }

        private bool IsValid(VarInfo vi)
        {
            // A variable is dropped if its name equals any invalid name or starts with any invalid
            // prefix; a variable with a null name is not dropped by a prefix.
            foreach (string st in _invalidNames)
                if (string.Equals(st, vi.name, StringComparison.OrdinalIgnoreCase))
                    return false;
            foreach (string st in _invalidPrefixes)
                if (vi.name != null && vi.name.StartsWith(st, StringComparison.OrdinalIgnoreCase))
                    return false;
            return true;
        }

        private static string SectionKeyword(Operator vartype, bool bGlobal)
        {
            // Anything that is not Input, InOut or Output, Var included, lands in the plain
            // section: VAR_GLOBAL for a global list, VAR otherwise.
            if (vartype == Operator.Input)
                return "VAR_INPUT";
            if (vartype == Operator.InOut)
                return "VAR_IN_OUT";
            if (vartype == Operator.Output)
                return "VAR_OUTPUT";
            return bGlobal ? "VAR_GLOBAL" : "VAR";
        }

        /// <summary>The declaration as structured text: one section per kind, in the order of first use.</summary>
        public string GenerateST()
        {
            // Example: a (Var), b (Input), c (Var, constant) and d (Var) give VAR with a and d,
            // then VAR_INPUT with b, then VAR CONSTANT with c, each closed by END_VAR.
            StringBuilder sb = new StringBuilder();
            // Written whenever the property is set, whether or not the helper is global.
            if (QualifiedOnly)
                sb.AppendLine("{attribute 'qualified_only'}");
            List<string> sections = new List<string>();
            Dictionary<string, StringBuilder> bodies = new Dictionary<string, StringBuilder>();
            foreach (VarInfo vi in _variables)
            {
                // Skipping before a section is created means a kind whose variables are all
                // invalidated produces no empty VAR ... END_VAR block.
                if (!IsValid(vi))
                    continue;
                // The constant flag is part of the key, so constant and non-constant variables of
                // one kind get separate sections.
                string stSection = SectionKeyword(vi.vartype, _bGlobal) + (vi.constant ? " CONSTANT" : string.Empty);
                if (!bodies.ContainsKey(stSection))
                {
                    sections.Add(stSection);
                    bodies[stSection] = new StringBuilder();
                }
                bodies[stSection].Append('\t').AppendLine(vi.GetDeclaration());
            }
            foreach (string stSection in sections)
            {
                sb.AppendLine(stSection);
                sb.Append(bodies[stSection]);
                sb.AppendLine("END_VAR");
            }
            // Appended as given after the last END_VAR, followed by a line break.
            if (!string.IsNullOrEmpty(AdditionalDeclarations))
                sb.AppendLine(AdditionalDeclarations);
            return sb.ToString();
        }

        public void Generate(IStGeneratorVisitor visitor)
        {
            // Hands this helper to the visitor, which does the generation; the helper writes
            // nothing itself here.
            visitor.visit(this);
        }
    }

    /// <summary>A method of a function block: name, return type, declaration, statements, attributes, guids.</summary>
    public class MethodHelper : IStGeneratorElement
    {
        private readonly string _stName;
        private readonly string _stReturnType;
        private readonly bool _bImplicit;
        /// <summary>
        /// This and _attributes are not readonly because Clone replaces both in the copy.
        /// </summary>
        private DeclarationHelper _declaration = new DeclarationHelper();
        private AttributeCollection _attributes = new AttributeCollection();

        public MethodHelper(string stName, string stReturnType)
            : this(stName, stReturnType, false)
        {
        }

        public MethodHelper(string stName, string stReturnType, bool bImplicit)
        {
            _stName = stName;
            _stReturnType = stReturnType;
            _bImplicit = bImplicit;
            // Each new method gets a fresh Guid; ParentGuid stays Guid.Empty until
            // FbHelper.AddMethod sets it.
            Guid = Guid.NewGuid();
        }

        public string Name
        {
            get { return _stName; }
        }

        public string ReturnType
        {
            get { return _stReturnType; }
        }

        public bool Implicit
        {
            get { return _bImplicit; }
        }

        public Guid Guid { get; set; }

        public Guid ParentGuid { get; set; }

        public DeclarationHelper Declaration
        {
            get { return _declaration; }
        }

        public IStStatement Statements { get; set; }

        public AttributeCollection Attributes
        {
            get { return _attributes; }
        }

        public MethodHelper Clone()
        {
            // The shallow copy shares name, return type, Implicit, Guid, ParentGuid and the
            // Statements object with the original; the next lines give the copy its own attributes
            // and declaration.
            MethodHelper mh = (MethodHelper)MemberwiseClone();
            mh._attributes = _attributes.Clone();
            // The new DeclarationHelper is not global and starts without QualifiedOnly and without
            // invalidated names or prefixes; the VarInfo objects are the same instances in both
            // declarations.
            mh._declaration = new DeclarationHelper();
            mh._declaration.AddVariables(_declaration.Variables);
            mh._declaration.AdditionalDeclarations = _declaration.AdditionalDeclarations;
            return mh;
        }

        public void Generate(IStGeneratorVisitor visitor)
        {
            visitor.visit(this);
        }
    }

    /// <summary>A function block: name, inheritance text, declaration, methods, attributes, guid.</summary>
    public class FbHelper : IStGeneratorElement
    {
        /// <summary>
        /// This and the next two fields are not readonly because Clone replaces each of them in the
        /// copy.
        /// </summary>
        private List<MethodHelper> _methods = new List<MethodHelper>();
        private DeclarationHelper _declaration = new DeclarationHelper();
        private AttributeCollection _attributes = new AttributeCollection();

        public FbHelper(string stName)
            : this(stName, string.Empty, false)
        {
        }

        public FbHelper(string stName, bool bImplicit)
            : this(stName, string.Empty, bImplicit)
        {
        }

        /// <summary>stInheritance: the text after the name, e.g. " EXTENDS Base ".</summary>
        public FbHelper(string stName, string stInheritance, bool bImplicit)
        {
            Name = stName;
            Inheritance = stInheritance;
            Implicit = bImplicit;
            // A fresh Guid per block; AddMethod copies it into the ParentGuid of each method
            // added.
            Guid = Guid.NewGuid();
        }

        public string Name { get; set; }

        public string Inheritance { get; set; }

        public bool Implicit { get; set; }

        public Guid Guid { get; set; }

        public DeclarationHelper Declaration
        {
            get { return _declaration; }
        }

        public AttributeCollection Attributes
        {
            get { return _attributes; }
        }

        public IEnumerable<MethodHelper> Methods
        {
            get { return _methods; }
        }

        /// <summary>Adds the method; it gets this block as parent.</summary>
        public void AddMethod(MethodHelper mh)
        {
            // If the block's Guid is reassigned later, methods added earlier keep the old value.
            mh.ParentGuid = Guid;
            _methods.Add(mh);
        }

        /// <summary>The method of that name (case-insensitive), null where there is none.</summary>
        public MethodHelper GetMethod(string stName)
        {
            // Find returns the first match in insertion order, since AddMethod doesn't stop two
            // methods from sharing a name.
            return _methods.Find(mh => string.Equals(mh.Name, stName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The method of that name, compared ignoring case or exactly; null where there is none.</summary>
        public MethodHelper GetMethod(string stName, bool bIgnoreCase)
        {
            return _methods.Find(mh => string.Equals(mh.Name, stName, bIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        }

        public FbHelper Clone()
        {
            // The copy keeps the original's Guid, so each cloned method's ParentGuid, taken over
            // from its original, still equals the cloned block's Guid.
            FbHelper fb = (FbHelper)MemberwiseClone();
            fb._attributes = _attributes.Clone();
            fb._declaration = new DeclarationHelper();
            fb._declaration.AddVariables(_declaration.Variables);
            fb._declaration.AdditionalDeclarations = _declaration.AdditionalDeclarations;
            // Each method is cloned with MethodHelper.Clone, so attributes and declarations of the
            // copies are independent while statement objects stay shared.
            fb._methods = new List<MethodHelper>();
            foreach (MethodHelper mh in _methods)
                fb._methods.Add(mh.Clone());
            return fb;
        }

        public void Generate(IStGeneratorVisitor visitor)
        {
            visitor.visit(this);
        }
    }

    /// <summary>Gives variable names not used yet in a signature: the base name, else the base name with a number.</summary>
    public class UniqueIdentifierGenerator
    {
        /// <summary>
        /// For each signature name, matched ignoring case, the names already handed out; an entry
        /// is created on first use.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _used = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Names that no signature may use for a variable, compared ignoring case.
        /// </summary>
        private readonly HashSet<string> _globalSignatures = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Names of global signatures (GVLs, POUs) that a variable name must not repeat.</summary>
        public void AddDefinedGlobalSignature(IEnumerable<string> names)
        {
            // Affects only later calls of GetUniqueVariableName; names handed out before are not
            // checked again.
            foreach (string st in names)
                _globalSignatures.Add(st);
        }

        /// <summary>
        /// Example: for signature FB1 and base x the first call returns x, the next x1, then x2;
        /// another signature starts again at x, or at x1 if x is a global signature name.
        /// </summary>
        public string GetUniqueVariableName(string stSignature, string stBase)
        {
            HashSet<string> used;
            if (!_used.TryGetValue(stSignature, out used))
            {
                used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                _used[stSignature] = used;
            }
            string stName = stBase;
            int i = 0;
            while (used.Contains(stName) || _globalSignatures.Contains(stName))
            {
                i++;
                stName = stBase + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            // The result is reserved at once, so repeated calls never return the same name for one
            // signature.
            used.Add(stName);
            return stName;
        }
    }
}

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    /// <summary>A statement (or several) given as structured text.</summary>
    public class Statement : IStStatement
    {
        /// <summary>
        /// Holds the text exactly as given to the constructor; nothing appends to it afterwards.
        /// </summary>
        private readonly StringBuilder _sb = new StringBuilder();

        public Statement()
        {
        }

        public Statement(string st)
        {
            _sb.Append(st);
        }

        /// <summary>
        /// A text statement declares no variables; the method is virtual so subclasses can report
        /// their own.
        /// </summary>
        public virtual IEnumerable<VarInfo> GetLocalVars()
        {
            return new VarInfo[0];
        }

        public virtual string GenerateST()
        {
            // After the parameterless constructor this is an empty string.
            return _sb.ToString();
        }

        public void Generate(IStGeneratorVisitor visitor)
        {
            visitor.visit(this);
        }
    }

    /// <summary>Statements in order; each added text is one statement.</summary>
    public class StatementList : IStStatement
    {
        /// <summary>
        /// Text wrapped in Statement objects or other statements such as ForHelper, in execution
        /// order.
        /// </summary>
        private readonly List<IStStatement> _stmts = new List<IStStatement>();

        public void AddStatement(string st)
        {
            _stmts.Add(new Statement(st));
        }

        public void AddStatement(IStStatement stmt)
        {
            _stmts.Add(stmt);
        }

        /// <summary>Adds the statement with the position pragma ({p n}) of its source in front.</summary>
        public void AddStatement(string st, VisualSourcePosition pos)
        {
            AddStatement(pos == null ? st : pos.PositionPragma + st);
        }

        /// <summary>Adds "stLeft := stRight;".</summary>
        public void AddAssignment(string stLeft, string stRight)
        {
            // Example: AddAssignment("a", "b + 1") adds "a := b + 1;".
            AddStatement(string.Format("{0} := {1};", stLeft, stRight));
        }

        public void InsertStatement(string st, int index)
        {
            // List.Insert accepts indices from 0 through the current count; any other index throws
            // ArgumentOutOfRangeException.
            _stmts.Insert(index, new Statement(st));
        }

        public void InsertStatement(IStStatement stmt, int index)
        {
            _stmts.Insert(index, stmt);
        }

        public IEnumerable<VarInfo> GetLocalVars()
        {
            List<VarInfo> vars = new List<VarInfo>();
            // Collects the locals of all statements in order, so each ForHelper contributes its
            // run variable; the same name can appear more than once.
            foreach (IStStatement stmt in _stmts)
                vars.AddRange(stmt.GetLocalVars());
            return vars;
        }

        public string GenerateST()
        {
            StringBuilder sb = new StringBuilder();
            // Each statement is followed by a line break, so a ForHelper's multi-line text stays
            // intact; an empty list gives an empty string.
            foreach (IStStatement stmt in _stmts)
                sb.AppendLine(stmt.GenerateST());
            return sb.ToString();
        }

        public void Generate(IStGeneratorVisitor visitor)
        {
            visitor.visit(this);
        }
    }

    /// <summary>FOR run variable := start TO stop DO controlled statement END_FOR; the run variable is a local variable.</summary>
    public class ForHelper : IStStatement
    {
        /// <summary>
        /// This field and the next two are the defaults until SetStartExpression: run variable i of
        /// type INT starting at 0.
        /// </summary>
        private string _stRunVar = "i";
        private string _stRunVarType = "INT";
        private string _stStart = "0";
        private IStStatement _controlled;

        public string RunVar
        {
            get { return _stRunVar; }
        }

        /// <summary>
        /// Written as given; a null value is rendered by string.Format as empty text.
        /// </summary>
        public string StopExpression { get; set; }

        public void SetStartExpression(string stRunVar, string stType, string stStart)
        {
            _stRunVar = stRunVar;
            _stRunVarType = stType;
            _stStart = stStart;
        }

        public void SetControlledStatement(IStStatement stmt)
        {
            _controlled = stmt;
        }

        /// <summary>
        /// Shallow: the copy shares the controlled statement with the original.
        /// </summary>
        public ForHelper Duplicate()
        {
            return (ForHelper)MemberwiseClone();
        }

        public IEnumerable<VarInfo> GetLocalVars()
        {
            List<VarInfo> vars = new List<VarInfo>();
            // A new VarInfo for the run variable on each call, with the type from
            // SetStartExpression, followed by the locals of the controlled statement.
            vars.Add(VarInfo.Create(_stRunVar, _stRunVarType));
            if (_controlled != null)
                vars.AddRange(_controlled.GetLocalVars());
            return vars;
        }

        public string GenerateST()
        {
            // Example: run variable k from 1, stop n and body x := x + k; give FOR k := 1 TO n DO,
            // the body and END_FOR on three lines joined by CRLF; without a controlled statement
            // the middle line is empty.
            return string.Format("FOR {0} := {1} TO {2} DO\r\n{3}\r\nEND_FOR", _stRunVar, _stStart, StopExpression,
                _controlled != null ? _controlled.GenerateST() : string.Empty);
        }

        public void Generate(IStGeneratorVisitor visitor)
        {
            visitor.visit(this);
        }
    }
}
