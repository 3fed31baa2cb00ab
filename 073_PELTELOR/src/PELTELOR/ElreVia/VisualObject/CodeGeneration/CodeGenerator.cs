/*
 * Builds language-model objects from collected variables and bodies: function blocks with their
 * methods, structured data types and global variable lists. GeneralPOU keeps the body as a
 * sequence statement that is created on demand and turns the declared variables into a POU
 * declaration. Subclasses supply the operator through GetPOUOperator and add header parts through
 * OnInterfaceCreated. FunctionBlock owns its methods and emits them itself, so Method adds nothing
 * on its own. POUFactory parses a declaration snippet into either a FunctionBlock or a Method, and
 * every Duplicate creates a fresh instance and deep-copies builder expressions through
 * DuplicateExprement.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
  /// <summary>
  /// Common base for POUs that have a body and a generated interface; subclasses decide the POU
  /// operator and may extend the declaration header.
  /// </summary>
  abstract class GeneralPOU : BasePOU
  {
    /// <summary>
    /// Stays null until AssureImplementation, CreatePou or the Implementation setter fills it;
    /// FunctionBlock.RemoveUnusedMethods relies on null meaning "no body".
    /// </summary>
    private ISequenceStatement2 _implementation;

    protected abstract Operator GetPOUOperator();

    internal GeneralPOU(string name)
      : base(name)
    {
      // Runtime checks start disabled, which adds the no-check attribute at construction.
      RuntimeChecks = false;
    }

    /// <summary>
    /// Not backed by a field: the getter reports true only while the no-check attribute is absent
    /// from _attributes, and the setter adds or removes that attribute.
    /// </summary>
    internal bool RuntimeChecks
    {
      get
      {
        return !_attributes.ContainsKey(CompileAttributes.ATTRIBUTE_NO_CHECK);
      }
      set
      {
        if (value) RemoveAttribute(CompileAttributes.ATTRIBUTE_NO_CHECK);
        else AddAttribute(CompileAttributes.ATTRIBUTE_NO_CHECK);
      }
    }

    /// <summary>
    /// Creates an empty sequence only on the first call; later calls return the same instance, so
    /// statements that callers add to it accumulate.
    /// </summary>
    internal ISequenceStatement2 AssureImplementation(ILanguageModelBuilder3 lmBuilder)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");

      if (_implementation == null)
      {
        _implementation = lmBuilder.CreateSequenceStatement(null);
      }

      return _implementation;
    }
    
    /// <summary>
    /// Setting null makes the next AssureImplementation or CreatePou start over with an empty
    /// sequence.
    /// </summary>
    internal ISequenceStatement2 Implementation
    {
      get { return _implementation; }
      set { _implementation = value; }
    }

    /// <summary>
    /// Copies the base state first, then deep-copies the body through the builder; with no body the
    /// copy's body is left as it was, which is null for a freshly constructed copy.
    /// </summary>
    protected virtual void DuplicateBase(ILanguageModelBuilder3 lmBuilder, GeneralPOU other)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");
      Debug.Assert(other != null, "other != null");

      base.DuplicateBase(lmBuilder, other);

      if (_implementation != null)
      {
        other._implementation = (ISequenceStatement2) lmBuilder.DuplicateExprement(_implementation);
      }
    }

    /// <summary>
    /// AssureImplementation runs before Body is assigned, so the emitted POU always has a body, at
    /// least an empty one; the interface is rebuilt from the current Variables on every call.
    /// </summary>
    internal ILMPOU CreatePou(ILanguageModelBuilder3 lmBuilder)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");

      ILMPOU pou = lmBuilder.CreatePou(Name, LanguageModelGuid);

      AssureImplementation(lmBuilder);    
      pou.Body = _implementation;
      pou.Interface = GenerateInterface(lmBuilder);
      pou.MessageGuid = MessageGuid;
      pou.InhibitOnlineChange = InhibitOnlineChange;

      return pou;
    }

    /// <summary>
    /// Gives each variable its own declaration list carrying that variable's flags, in Variables
    /// order; for example two variables produce two lists with one declaration each. The lists go
    /// on a POU declaration whose operator comes from the subclass, and CreateDeclaration wraps the
    /// result.
    /// </summary>
    private ISequenceStatement GenerateInterface(ILanguageModelBuilder3 lmBuilder)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");

      List<IVariableDeclarationListStatement> varDeclLists = new List<IVariableDeclarationListStatement>();
      IExprementPosition posVarDecl;
      ISequenceStatement varDecl;
      IVariableDeclarationListStatement varDeclList;
      foreach (VarInfo vi in Variables)
      {
        varDecl = GetVariableDeclaration(lmBuilder, vi, out posVarDecl);
        varDeclList = lmBuilder.CreateVariableDeclarationListStatement(posVarDecl, vi.GetVarFlags(), varDecl);
        varDeclLists.Add(varDeclList);
      }

      IPOUDeclarationStatement pou = lmBuilder.CreatePOUDeclarationStatement(
        null, GetPOUOperator(), Name);
      Debug.Assert(pou != null, "pou != null");
      pou.DeclarationLists = varDeclLists;
      // The hook runs after DeclarationLists is set, so subclasses can add extends, implements or
      // a return type to a declaration that is already complete.
      OnInterfaceCreated(pou);

      return CreateDeclaration(lmBuilder, pou);
    }

    /// <summary>
    /// Default does nothing; FunctionBlock and Method override it.
    /// </summary>
    protected virtual void OnInterfaceCreated(IPOUDeclarationStatement decl)
    {
    }
  }


  /// <summary>
  /// Function block with an optional base expression, a list of implemented interface expressions
  /// and its own methods.
  /// </summary>
  [DebuggerDisplay("FunctionBlock: {Name}")]
  class FunctionBlock : GeneralPOU
  {
    private IExpression _baseExpr;
    private List<IExpression> _interfaces = new List<IExpression>();
    /// <summary>
    /// Keys ignore case, so "Run" and "RUN" are the same method, and AddMethod with an existing
    /// name throws ArgumentException from Dictionary.Add.
    /// </summary>
    private Dictionary<string, Method> _methods = new Dictionary<string, Method>(StringComparer.OrdinalIgnoreCase);

    internal FunctionBlock(string name)
      : base(name)
    { }

    internal IExpression BaseExpression
    {
      get { return _baseExpr; }
      set { _baseExpr = value; }
    }

    internal IEnumerable<IExpression> ImplementedInterfaces
    {
      get { return _interfaces; }
    }

    internal void AddInterface(IExpression expr)
    {
      if (expr == null) throw new ArgumentNullException("expr");
      _interfaces.Add(expr);
    }

    internal void AddMethod(Method method)
    {
      if (method == null) throw new ArgumentNullException("method");
      _methods.Add(method.Name, method);
    }

    /// <summary>
    /// The presence check is only a debug assertion; in release builds an unknown name throws
    /// KeyNotFoundException from the indexer.
    /// </summary>
    internal Method GetMethod(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      Debug.Assert(_methods.ContainsKey(name), "_methods.ContainsKey(name)");
      
      return _methods[name];
    }

    internal IEnumerable<Method> Methods
    {
      get { return _methods.Values; }
    }

    /// <summary>
    /// Expects other to be a FunctionBlock; each method is duplicated through its own Duplicate and
    /// stored under the same key.
    /// </summary>
    protected override void DuplicateBase(ILanguageModelBuilder3 lmBuilder,
      GeneralPOU other)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");

      FunctionBlock fb = other as FunctionBlock;
      Debug.Assert(fb != null, "fbOther != null");

      base.DuplicateBase(lmBuilder, other);

      if (_baseExpr != null)
      {
        fb._baseExpr = (IExpression) lmBuilder.DuplicateExprement(_baseExpr);
      }
      foreach (IExpression expr in _interfaces)
      {
        fb._interfaces.Add((IExpression) lmBuilder.DuplicateExprement(expr));
      }
      foreach (KeyValuePair<string, Method> kv in _methods)
      {
        fb._methods.Add(kv.Key, (Method)kv.Value.Duplicate(lmBuilder));
      }
    }

    internal override BasePOU Duplicate(ILanguageModelBuilder3 lmBuilder)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");

      FunctionBlock fbOther = new FunctionBlock(Name);
      DuplicateBase(lmBuilder, fbOther);
      return fbOther;
    }

    protected override Operator GetPOUOperator()
    {
      return Operator.FunctionBlock;
    }

    /// <summary>
    /// ExtendsList is set only when a base exists, while ImplementsList receives the _interfaces
    /// list instance itself, so it may be empty.
    /// </summary>
    protected override void OnInterfaceCreated(IPOUDeclarationStatement decl)
    {
      Debug.Assert(decl != null, "decl != null");

      if (_baseExpr != null)
      {
        decl.ExtendsList = new List<IExpression> { _baseExpr };
      }
      decl.ImplementsList = _interfaces;
    }

    /// <summary>
    /// Unknown names are ignored without error.
    /// </summary>
    internal void RemoveMethod(string name)
    {
      if (name == null) throw new ArgumentNullException("name");
      if (_methods.ContainsKey(name))
      {
        _methods.Remove(name);
      }
    }

    /// <summary>
    /// Drops every method whose Implementation is still null; otherwise CreatePou would give it an
    /// empty body. Names are collected first because removing entries while enumerating Values
    /// would throw InvalidOperationException.
    /// </summary>
    internal void RemoveUnusedMethods()
    {
      List<string> methodsToRemove = new List<string>();
      foreach(Method m in _methods.Values)
      {
        if(m.Implementation == null)
        {
          methodsToRemove.Add(m.Name);
        }
      }
      foreach(string name in methodsToRemove)
      {
        _methods.Remove(name);
      }
    }

    /// <summary>
    /// The function block POU is created and added first so that its POUGuid can serve as
    /// ParentObjectGuid for every method POU that follows.
    /// </summary>
    protected override void AddToLanguageModel(ILanguageModelBuilder3 lmBuilder, ILanguageModel languageModel)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");
      Debug.Assert(languageModel != null, "languageModel != null");

      ILMPOU fb = CreatePou(lmBuilder);
      Debug.Assert(fb != null, "fb != null");
      languageModel.AddPou(fb);

      ILMPOU methodPou;
      foreach (Method method in _methods.Values)
      {
        // Methods inherit the owner's OmitUptodateCheck before their POU is created.
        method.OmitUptodateCheck = OmitUptodateCheck;
        methodPou = method.CreatePou(lmBuilder);
        methodPou.ParentObjectGuid = fb.POUGuid;
        languageModel.AddPou(methodPou);
      }
    }
  }

  /// <summary>
  /// Builds POU objects from textual declaration snippets by parsing their interface.
  /// </summary>
  static class POUFactory
  {
    #region Declaration snippets

    /// <summary>
    /// Parses only the interface part of decl. A function block or method signature becomes the
    /// matching object; any other POU type throws ArgumentException. Attributes are copied onto the
    /// POU before its variables are declared.
    /// </summary>
    internal static GeneralPOU CreatePOUFromDeclarationSnippet(
      ILanguageModelBuilder3 lmBuilder, string decl, bool bAllowMultipleUnderlines)
    {
      if (lmBuilder == null)
      {
        throw new ArgumentNullException("lmBuilder");
      }
      if (decl == null)
      {
        throw new ArgumentNullException("decl");
      }

      IScanner scan = SystemInstances.LanguageModelMgr.CreateScanner(decl, false, false, true, false);
      // Multiple underscores are allowed only when the caller asks for them; otherwise the scanner
      // keeps its default.
      if(bAllowMultipleUnderlines)
        scan.AllowMultipleUnderlines = true;

      IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scan);
      // Hard cast: a parser without IParser3 throws InvalidCastException.
      IParser3 parser3 = (IParser3)parser;
      ISignature sign = parser3.ParseInterface();
      Debug.Assert(sign != null, "sign != null");
      GeneralPOU pou = null;
      if (sign.POUType == Operator.FunctionBlock)
      {
        pou = CreateFunctionBlockFromSignature(sign);
      }
      else if (sign.POUType == Operator.Method)
      {
        pou = CreateMethodFromSignature(sign);
      }
      else
      {
        throw new ArgumentException("Only Functionblock and Method declarations are supported");
      }
      foreach (string attr in sign.Attributes)
      {
        pou.AddAttribute(attr, sign.GetAttributeValue(attr));
      }
      AddVariablesFromSignature(pou, sign);
      return pou;
    }

    /// <summary>
    /// Base and interface expressions are copied only when the signature also implements
    /// ISignature2; otherwise a plain function block with just the name is returned.
    /// </summary>
    private static FunctionBlock CreateFunctionBlockFromSignature(ISignature sign)
    {
      Debug.Assert(sign != null, "sign != null");
      Debug.Assert(sign.POUType == Operator.FunctionBlock, "sign.POUType == Operator.FunctionBlock");

      FunctionBlock fb = new FunctionBlock(sign.OrgName);

      ISignature2 sign2 = sign as ISignature2;
      if (sign2 != null)
      {
        if (sign2.BaseExpression != null)
        {
          fb.BaseExpression = sign2.BaseExpression;
        }

        foreach (IExpression expr in sign2.InterfaceExpressions)
        {               
          fb.AddInterface(expr);
        }
      }
      return fb;
    }

    /// <summary>
    /// The return type is taken from the first entry of Outputs when there is one; with no outputs
    /// it stays null, and OnInterfaceCreated then leaves ReturnType unset.
    /// </summary>
    private static Method CreateMethodFromSignature(ISignature sign)
    {
      Debug.Assert(sign != null, "sign != null");
      Debug.Assert(sign.POUType == Operator.Method, "sign.POUType == Operator.Method");
                
      ICompiledType optReturnType = null;
      if (sign.Outputs.Length > 0)
      {
        optReturnType = sign.Outputs[0].CompiledType;
      }

      Method m = new Method(sign.OrgName, optReturnType);
      return m;
    }

    /// <summary>
    /// Each variable of the signature becomes a VarInfo: the type as text via ToString, the initial
    /// expression as is, the constant flag, the kind from OperatorFromVar and all attributes. It is
    /// then declared on the POU in signature order.
    /// </summary>
    private static void AddVariablesFromSignature(GeneralPOU pou, ISignature sign)
    {
      Debug.Assert(pou != null, "pou != null");
      Debug.Assert(sign != null, "sign != null");

      VarInfo vi;
      foreach (IVariable v in sign.All)
      {
        vi = VarInfo.Create();
        vi.name = v.OrgName;
        vi.type = v.Type.ToString();
        vi.InitValueExpr = v.Initial == null ? null : v.Initial;
        vi.address = v.Address;
        vi.constant = v.HasFlag(VarFlag.Constant);
        vi.vartype = VarInfo.OperatorFromVar(v);

        foreach (string attr in v.Attributes)
        {
          vi.AddAttribute(attr, v.GetAttributeValue(attr));
        }

        pou.DeclareVariable(vi);
      }
    }

    #endregion
  }

  /// <summary>
  /// Function block that also records names: which method handles each event, which handle hotkey
  /// down and up, the names of special variables and parameters, and a list of locked variables.
  /// </summary>
  class InputHandlingFunctionBlockTemplate : FunctionBlock
  {
    private string _hotkeyDownMethod;
    private string _hotkeyUpMethod;
    /// <summary>
    /// Event names ignore case; adding the same event twice throws ArgumentException.
    /// </summary>
    private Dictionary<string, string> _event2Method = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private string _elemNrVar;
    private string _owningElemVar;
    private string _parentVisuVar;
    private string _clientDataVar;
    private List<string> _lockedVars = new List<string>();
    private string _mousePosVar;
    private string _parentVisuParamVar;
    private string _keyCodeParamVar;
    private string _keyModifiersParamVar;
    private readonly VisualElem.IInputSpecialVariables _specialVars;

    internal InputHandlingFunctionBlockTemplate(string name)
      : base(name)
    {
      // The view reads this template on every access, so later property changes show through
      // SpecialVars.
      _specialVars = new SpecialVariables(this);
    }

    internal VisualElem.IInputSpecialVariables SpecialVars
    {
      get { return _specialVars; }
    }

    /// <summary>
    /// DuplicateBase copies the function block part (body, base, interfaces, methods); the name
    /// mappings are then copied, and the copy's constructor binds a SpecialVariables view to the
    /// copy itself.
    /// </summary>
    internal override BasePOU Duplicate(ILanguageModelBuilder3 lmBuilder)
    {
      InputHandlingFunctionBlockTemplate ft = new InputHandlingFunctionBlockTemplate(Name);
      DuplicateBase(lmBuilder, ft);
      foreach (KeyValuePair<string, string> kv in _event2Method)
      {
        ft._event2Method.Add(kv.Key, kv.Value);
      }
      ft._hotkeyDownMethod = _hotkeyDownMethod;
      ft._hotkeyUpMethod = _hotkeyUpMethod;
      ft._elemNrVar = _elemNrVar;
      ft._owningElemVar = _owningElemVar;
      ft._parentVisuVar = _parentVisuVar;
      ft._clientDataVar = _clientDataVar;
      ft._mousePosVar = _mousePosVar;
      ft._parentVisuParamVar = _parentVisuParamVar;
      ft._keyCodeParamVar = _keyCodeParamVar;
      ft._keyModifiersParamVar = _keyModifiersParamVar;
      ft._lockedVars.AddRange(_lockedVars);

      return ft;
    }

    /// <summary>
    /// The mapping check is only a debug assertion; in release builds an unmapped event throws
    /// KeyNotFoundException.
    /// </summary>
    internal string MethodByEvent(string eventName)
    {
      Debug.Assert(!string.IsNullOrEmpty(eventName), "!string.IsNullOrEmpty(eventName)");

      Debug.Assert(_event2Method.ContainsKey(eventName), "_event2Method.ContainsKey(eventName)");
      return _event2Method[eventName];
    }

    internal string MethodByHotkey(IHotkey hotkey)
    {
      Debug.Assert(hotkey != null, "hotkey != null");

      return MethodByHotkeyDirection(hotkey.ReactToKeyDown);
    }

    /// <summary>
    /// Returns null while the method for that direction has not been set.
    /// </summary>
    internal string MethodByHotkeyDirection(bool down)
    {
      if (down) 
      {
        return _hotkeyDownMethod;
      }
      return _hotkeyUpMethod;
    }

    internal void AddEvent2MethodMapping(string eventName, string methodName)
    {
      _event2Method.Add(eventName, methodName);
    }

    internal void SetHotkeyDownMethod(string method)
    {
      SetHotkeyMethod(method, ref _hotkeyDownMethod);
    }

    internal void SetHotkeyUpMethod(string method)
    {
      SetHotkeyMethod(method, ref _hotkeyUpMethod);
    }

    /// <summary>
    /// Shared by both hotkey setters through ref; the non-empty check exists only in debug builds.
    /// </summary>
    private void SetHotkeyMethod(string method, ref string methodDest)
    {
      Debug.Assert(!string.IsNullOrEmpty(method), "!string.IsNullOrEmpty(method)");
      methodDest = method;  
    }

    internal string ElemNrVar
    {
      get { return _elemNrVar; }
      set { _elemNrVar = value; }
    }

    internal string OwningElemVar
    {
      get { return _owningElemVar; }
      set { _owningElemVar = value; }
    }

    internal string ParentVisuVar
    {
      get { return _parentVisuVar; }
      set { _parentVisuVar = value; }
    }

    internal string ClientDataVar
    {
      get { return _clientDataVar; }
      set { _clientDataVar = value; }
    }

    internal string MousePosVar
    {
      get
      {
        return _mousePosVar;
      }
      set
      {
        _mousePosVar = value;
      }
    }

    internal string ParentVisuParamVar
    {
      get { return _parentVisuParamVar; }
      set { _parentVisuParamVar = value; }
    }

    internal string KeyCodeParamVar
    {
      get { return _keyCodeParamVar; }
      set { _keyCodeParamVar = value; }
    }

    internal string KeyModifiersParamVar
    {
      get { return _keyModifiersParamVar; }
      set { _keyModifiersParamVar = value; }
    }

    /// <summary>
    /// Duplicates are kept and insertion order is preserved.
    /// </summary>
    internal void AddLockedVar(string var)
    {
      Debug.Assert(!string.IsNullOrEmpty(var), "!string.IsNullOrEmpty(var)");
      _lockedVars.Add(var);
    }

    internal IEnumerable<string> LockedVars
    {
      get { return _lockedVars; }
    }

    /// <summary>
    /// Read-only adapter exposing the template's special variable names through
    /// IInputSpecialVariables.
    /// </summary>
    private class SpecialVariables : VisualElem.IInputSpecialVariables
    {
      private readonly InputHandlingFunctionBlockTemplate _template;

      internal SpecialVariables(InputHandlingFunctionBlockTemplate template)
      {
        Debug.Assert(template != null, "template != null");
        _template = template;
      }

      public string ElementNumberVariable
      {
        get { return _template.ElemNrVar; }
      }

      public string OwningElementVariable
      {
        get { return _template.OwningElemVar; }
      }

      public string ParentVisuVariable
      {
        get { return _template.ParentVisuVar; }
      }

      public string ClientDataVariable
      {
        get { return _template.ClientDataVar; }
      }

      public string MousePositionVariable
      {
        get { return _template.MousePosVar; }
      }
    }
  }

  /// <summary>
  /// Method POU, optionally with a return type; it is emitted only through its owning
  /// FunctionBlock.
  /// </summary>
  [DebuggerDisplay("Method: {Name}")]
  class Method : GeneralPOU
  {
    private ICompiledType _optReturnType;

    /// <summary>
    /// optReturnType may be null for a method without a return type.
    /// </summary>
    internal Method(string name, ICompiledType optReturnType)
      : base(name)
    {
      _optReturnType = optReturnType;
    }

    internal override BasePOU Duplicate(ILanguageModelBuilder3 lmBuilder)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");

      Method mOther = new Method(Name, _optReturnType);
      DuplicateBase(lmBuilder, mOther);
      mOther._optReturnType = _optReturnType;

      return mOther;
    }

    /// <summary>
    /// Without a return type the declaration's ReturnType is left untouched.
    /// </summary>
    protected override void OnInterfaceCreated(IPOUDeclarationStatement decl)
    {
      Debug.Assert(decl != null, "decl != null");

      if (_optReturnType != null)
      {
        decl.ReturnType = _optReturnType;
      }
    }

    protected override Operator GetPOUOperator()
    {
      return Operator.Method;
    }

    protected override void AddToLanguageModel(ILanguageModelBuilder3 lmBuilder, ILanguageModel languageModel)
    {
      // do not create pou, is done by FunctionBlocks
    }
  }

  /// <summary>
  /// Structured data type built from the declared variables and added to the language model as a
  /// data type rather than a POU.
  /// </summary>
  class DUT : BasePOU
  {
    internal DUT(string name)
      : base(name)
    { }

    private ILMDataType CreateDUT(ILanguageModelBuilder3 lmBuilder)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");
      ILMDataType type = lmBuilder.CreateDataType(Name, LanguageModelGuid);
      type.InhibitOnlineChange = InhibitOnlineChange;
      type.Interface = GenerateInterface(lmBuilder);
      return type;
    }

    /// <summary>
    /// All variables go into one declaration list flagged Struct, for example three variables give
    /// one list holding three declarations. That list is wrapped in a sequence, which becomes the
    /// body of a struct declaration named after the type.
    /// </summary>
    private ISequenceStatement GenerateInterface(ILanguageModelBuilder3 lmBuilder)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");

      ISequenceStatement2 sequence = lmBuilder.CreateSequenceStatement(null);
      IExprementPosition posVarDecl;
      ISequenceStatement varDecl;
      foreach (VarInfo vi in Variables)
      {
        varDecl = GetVariableDeclaration(lmBuilder, vi, out posVarDecl);
        sequence.AddStatement(varDecl);
      }

      IVariableDeclarationListStatement varDeclList = lmBuilder.CreateVariableDeclarationListStatement(
        null, VarFlag.Struct, sequence);

      ISequenceStatement2 ss = lmBuilder.CreateSequenceStatement(null);
      ss.AddStatement(varDeclList);

      ITypeDeclarationStatement decl = lmBuilder.CreateStructDeclaration(null,
        Name, null, null, ss, SignatureFlag.None);

      return CreateDeclaration(lmBuilder, decl);
    }

    internal override BasePOU Duplicate(ILanguageModelBuilder3 lmBuilder)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");

      DUT dtOther = new DUT(Name);
      DuplicateBase(lmBuilder, dtOther);
      return dtOther;
    }

    protected override void AddToLanguageModel(ILanguageModelBuilder3 lmBuilder, ILanguageModel languageModel)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");
      Debug.Assert(languageModel != null, "languageModel != null");

      ILMDataType type = CreateDUT(lmBuilder);
      Debug.Assert(type != null, "type != null");
      languageModel.AddDataType(type);
    }
  }

  /// <summary>
  /// Global variable list whose language-model GUID is fixed by the constructor instead of being
  /// left to the base class.
  /// </summary>
  [DebuggerDisplay("GVL: {Name}")]
  class GVL : BasePOU
  {
    internal GVL(string name, Guid lmGuid) : base(name)
    {
      LanguageModelGuid = lmGuid;
    }

    /// <summary>
    /// Stores the slot as its decimal text, replacing any earlier slot; for example 5 is stored as
    /// "5".
    /// </summary>
    internal void SetGlobalInitSlot(int slot)
    {
      _attributes[CompileAttributes.ATTRIBUTE_GLOBAL_INIT_SLOT] = slot.ToString();
    }

    internal override BasePOU Duplicate(ILanguageModelBuilder3 lmBuilder)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");

      GVL gvlOther = new GVL(Name, LanguageModelGuid);
      DuplicateBase(lmBuilder, gvlOther);
      return gvlOther;
    }

    private ILMGlobVarlist CreateGVL(ILanguageModelBuilder3 lmBuilder)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");

      ILMGlobVarlist list = lmBuilder.CreateGlobVarlist(Name, LanguageModelGuid);
      list.InhibitOnlineChange = InhibitOnlineChange;
      list.Interface = GenerateInterface(lmBuilder);      
      return list;
    }

    /// <summary>
    /// Like DUT, collects all variables into a single declaration list, here flagged Global, and
    /// wraps that list directly without a surrounding type declaration.
    /// </summary>
    private ISequenceStatement GenerateInterface(ILanguageModelBuilder3 lmBuilder)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");

      ISequenceStatement2 sequence = lmBuilder.CreateSequenceStatement(null);
      IExprementPosition posVarDecl;
      ISequenceStatement varDecl;
      foreach (VarInfo vi in Variables)
      {
        varDecl = GetVariableDeclaration(lmBuilder, vi, out posVarDecl);
        sequence.AddStatement(varDecl);
      }

      IVariableDeclarationListStatement varDeclList = lmBuilder.CreateVariableDeclarationListStatement(
        null, VarFlag.Global, sequence);

      return CreateDeclaration(lmBuilder, varDeclList);
    }

    /// <summary>
    /// Registers the list through AddGlobalVariableList rather than AddPou or AddDataType.
    /// </summary>
    protected override void AddToLanguageModel(ILanguageModelBuilder3 lmBuilder, ILanguageModel languageModel)
    {
      Debug.Assert(lmBuilder != null, "lmBuilder != null");
      Debug.Assert(languageModel != null, "languageModel != null");

      ILMGlobVarlist gvl = CreateGVL(lmBuilder);
      Debug.Assert(gvl != null, "gvl != null");
      languageModel.AddGlobalVariableList(gvl);
    }
  }
}
