/*
 * Walks an NWL implementation network by network and tree by tree. For most nodes it visits the
 * inputs first, then calls a protected Process hook, then the abstract Trigger. Derived classes
 * can therefore build statements bottom-up from the CurrentExpression each child leaves behind.
 * The constructor sorts the owning object into action, transition, method, property accessor or
 * function, and sets the warning flags from the recorded project version. Fields carry context
 * down the walk: whether a node is the root of its tree, the root assignment, and the active
 * parallel branch with its statement sequence.
 */
namespace PELTELOR.ElreVia.NWLObject
{
  using System;
  using System.Collections;
  using System.Collections.Generic;

  using PELTELOR.ElreVia.ActionObject;
  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.LanguageModel;
  using PELTELOR.ElreVia.Core.Messages;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.MethodObject;
  using PELTELOR.ElreVia.POUObject;
  using PELTELOR.ElreVia.PropertyObject;
  using PELTELOR.ElreVia.TextDocument;
  using PELTELOR.ElreVia.TransitionObject;
  using PELTELOR.ElreVia.VarDeclObject;
  using PELTELOR.ElreVia.Utilities;

  internal abstract class AbstractNWLStructuredSnippetProvider :
    INWLItemVisitor2, IBoxTreeVisitor4
  {
    #region Fields

    /// <summary>
    /// Wraps the caller's builder. It creates the fresh statement sequences for each network and
    /// each parallel input or tree.
    /// </summary>
    protected INWLLanguageModelBuilder2 _builder;

    protected string _stActionName;

    protected bool _bTransition;

    protected bool _bPouMethod;

    protected bool _bPropertyAccessor;

    protected bool _bFunction;

    /// <summary>
    /// Created from builder3 as the constructor's last step. It receives the statements that
    /// FlushSwitch copies out of the outermost parallel branch.
    /// </summary>
    protected ISequenceStatement _result;

    /// <summary>
    /// Set to true in the constructor and before each network item. The first visit method that
    /// reads it clears it, so only the root node of an item sees true.
    /// </summary>
    private bool _bTopLevelElement;

    protected INetwork _inwCurrent;

    private SnippetParams _snippetParams;

    /// <summary>
    /// Collects the statements for the parallel input or tree now being walked. It is set back to
    /// null once a parallel branch has been processed.
    /// </summary>
    protected ISequenceStatement _switchStatements;

    /// <summary>
    /// The parallel branch now being walked. It is saved and restored around each branch so that a
    /// nested branch can be told apart from the outer one.
    /// </summary>
    protected IBoxTreeParallel _ibtpActive;

    /// <summary>
    /// Set for each tree root of a parallel branch. VisitBox passes it on only to a box's first
    /// input.
    /// </summary>
    protected bool _bMayBeConnectedToParallelBranch;

    /// <summary>
    /// True while the trees of the current parallel branch contain no callable box, as reported by
    /// NWLItemBoxedAnalyzer.
    /// </summary>
    protected bool _bPureWiredBranch;

    /// <summary>
    /// Holds a root assignment so that the box directly beneath it can pick it up. Any non-root
    /// assignment, parallel branch or demux clears it, and so does each new network item.
    /// </summary>
    protected IBoxTreeAssign _ibtaTopLevel;

    protected ISequenceStatement _seqPostProcessNetwork;

    protected bool _bFlagWarnings;

    protected System.Guid _guidObject = System.Guid.Empty;

    /// <summary>
    /// If no owner is given, this stays -1 and _guidObject stays Guid.Empty, and reported warnings
    /// carry those values.
    /// </summary>
    private int _nProjectHandle = -1;
    #endregion Fields

    #region Constructors and Destructors

    /// <summary>
    /// builder3 is required; owner may be null, in which case no owner flags or version flags are
    /// set.
    /// </summary>
    protected AbstractNWLStructuredSnippetProvider(ILanguageModelBuilder3 builder3, IObject owner, SnippetParams snippetParams)
    {
      if (builder3 == null)
      {
        throw new ArgumentNullException("builder3");
      }

      _builder = new NWLLanguageModelBuilder(builder3);

      _bTopLevelElement = true;
      _snippetParams = snippetParams;

      if (owner != null)
      {
        this._guidObject = owner.MetaObject.ObjectGuid;
        this._nProjectHandle = owner.MetaObject.ProjectHandle;
        // Because these are else-if checks, an owner that matches several interfaces gets only the
        // flag of the first match.
        if (typeof(IActionObject).IsAssignableFrom(owner.GetType()))
        {
          _stActionName = owner.MetaObject.Name;
        }
        else if (typeof(ITransitionObject).IsAssignableFrom(owner.GetType()))
        {
          _bTransition = true;
        }
        else if (typeof(IPOUMethodObject).IsAssignableFrom(owner.GetType()))
        {
          _bPouMethod = true;
        }
        else if (typeof(IPropertyAccessorObject).IsAssignableFrom(owner.GetType()))
        {
          _bPropertyAccessor = true;
        }

        // it is important to check for what type the NWL object is used -> function or function block or program has different behavior
        // check also in case of action, transition
        if (typeof(IPOUObject).IsAssignableFrom(owner.GetType()))
        {
          // Reads the owner's meta object again to inspect its embedded objects. Only the first
          // IVarDeclObject found is used.
          IMetaObject metaObj = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _guidObject);

          IEmbeddedObject[] embeddedList = metaObj.Object.EmbeddedObjects;
          IVarDeclObject varDeclObject = null;
          if (embeddedList != null)
          {
            foreach (IEmbeddedObject embedded in embeddedList)
            {
              if (embedded is IVarDeclObject)
              {
                varDeclObject = embedded as IVarDeclObject;
                break;
              }
            }
          }

          if (varDeclObject != null)
          {
            ITextVarDeclObject vardeclNWL = varDeclObject as ITextVarDeclObject;
            if (vardeclNWL != null)
            {
              ITextDocument textVarDoc = vardeclNWL.TextDocument;
              string stText = textVarDoc.Text;
              IScanner sc = SystemInstances.LanguageModelMgr.CreateScanner(stText, false, false, false, false); // Attention: bChangeCase must be false, so that keywords like "returns" are detected as the (differently-cased) keyword "RETURN"
              IToken token;
              // Only the first token of the declaration text is examined. If it is the FUNCTION
              // operator, the owner is treated as a function; any other token leaves _bFunction
              // false.
              sc.GetNext(out token);
              Operator id = sc.GetOperator(token);
              if (id == Operator.FUNCTION)
              {
                // function
                _bFunction = true;
              }
            }
          }
        }

        // remember if project is fixed -> it is not possible to switch from a "wrong" version to another "wrong" version. ==> PAD-1.2-REL-I-00573
        Version prjVersion = null;
        // If no version is recorded for this project handle, both flags stay false. If the project
        // version is in range A, the flags are set only when the compiler to use is in range B.
        // Outside range A, only _bFlagWarnings is set.
        if (NWLImplementationObject.ProjectVersions.TryGetValue(_nProjectHandle, out prjVersion) && prjVersion != null)
        {
          if (Common.InVersionsRangeA(prjVersion))
          {
            if (Common.InVersionsRangeB(Common.CompilerVersionManager.CompilerVersionToUse()))
            {
              NWLImplementationObject.CompilerVersionChangeover = _bFlagWarnings = true;
            }
          }
          else
          {
            _bFlagWarnings = true;
          }
        }
      }

      _result = builder3.CreateSequenceStatement(null);
    }

    #endregion Constructors and Destructors

    #region Public Methods and Operators

    /// <summary>
    /// Visits all networks of the implementation.
    /// </summary>
    /// <param name="impl">
    /// The implementation.
    /// </param>
    public void Visit(INWLImplementationObject impl)
    {
      if (impl == null)
      {
        throw new ArgumentNullException("impl");
      }

      // Process(impl) runs once, before any network. Each network is then handed this visitor
      // through Accept.
      Process(impl);

      for (int i = 0; i < impl.NetworkList.Length; i++)
      {
        INetwork4 inw = impl.GetNetwork(i) as INetwork4;
        inw.Accept(this);
      }
    }

    /// <summary>
    /// Visits all trees and splitpoints of network.
    /// </summary>
    /// <param name="inw">The network to visit.</param>
    public void Visit(INetwork inw)
    {
      _seqPostProcessNetwork = _builder.CreateSequenceStatement();

      if (inw == null)
      {
        throw new ArgumentNullException("inw");
      }
      _inwCurrent = inw;
      // An out-commented network produces nothing: no Process, no tree walk and no PostProcess.
      if (!inw.OutCommented)
      {
        Process(inw);

        INetworkWithIL inwIL = inw as INetworkWithIL;
        // IL-active networks still get Process and PostProcess, but their items are not walked by
        // this visitor.
        if (inwIL == null || !inwIL.ILActive)
        {
          for (int i = 0; i < inw.NetworkItemCount; i++)
          {
            // These are reset per item so that each tree root is seen as top level and nothing
            // from the previous item carries over.
            _bTopLevelElement = true;
            _ibtaTopLevel = null;
            _ibtpActive = null;
            IBoxTree tree = inw.GetTree(i);
            if (tree != null)
            {
              tree.Visit(this);
            }
            else
            {
              // An item without a tree is a split point. It goes directly to ProcessLegacyBranch
              // with bSplitPoint true instead of through Visit(IOperand).
              IOperand splitPoint = inw.GetSplitPoint(i);
              ProcessLegacyBranch(splitPoint,true);
            }
          }
        }

        PostProcess(inw);
      }
    }

    /// <summary>
    /// The visit.
    /// </summary>
    /// <param name="iILStatement">
    /// The il statement.
    /// </param>
    public void Visit(IILStatement iILStatement)
    {
      if (iILStatement == null)
      {
        throw new ArgumentNullException("iILStatement");
      }

      Process(iILStatement);
    }

    /// <summary>
    /// The visit.
    /// </summary>
    /// <param name="iop">
    /// The splittingpoint or function off box.
    /// </param>
    public void Visit(IOperand iop)
    {
      if (iop == null)
      {
        throw new ArgumentNullException("iop");
      }
      // The flag is captured and then cleared, so nodes nested below this one see false.
      bool bIsTopLevel = _bTopLevelElement;
      _bTopLevelElement = false;

      // A "_B" operand that matches a split point of the current network goes to
      // ProcessLegacyBranch with false instead of to Process.
      if (IsLegacyBranch(iop))
      {
        ProcessLegacyBranch(iop, false);
      }
      else
      {
        Process(iop, bIsTopLevel);
      }
    }

    public void Visit(IBoxTreeTerminator ibtt)
    {
      if (ibtt == null)
      {
        throw new ArgumentNullException("ibtt");
      }
      // A terminator is always processed with a null expression, and nothing below it is visited.
      IExpression expression = null;

      bool bIsTopLevel = _bTopLevelElement;
      _bTopLevelElement = false;

      Process(ibtt, expression, bIsTopLevel);

      Trigger(ibtt);
    }

    public void VisitDemux(IBoxTreeDemux ibtdm)
    {
      if (ibtdm == null)
      {
        throw new ArgumentNullException("ibtdm");
      }

      // Both the top-level flag and the root assignment are cleared before the input is visited,
      // so the input is never treated as a root.
      _bTopLevelElement = false;

      IExpression expression = null;
      _ibtaTopLevel = null;

      if (ibtdm.Input != null)
      {
        ibtdm.Input.Visit(this);
        // Read immediately after the input visit, so this is the input's expression. It stays null
        // when the demux has no input.
        expression = CurrentExpression;
      }

      Process(ibtdm, expression);

      Trigger(ibtdm);
    }

    public void VisitMux(IBoxTreeMux ibtm)
    {
      if (ibtm == null)
      {
        throw new ArgumentNullException("ibtm");
      }
      IExpression[] inputExpressions = null;

      // Without a merger, the mux is neither processed nor triggered.
      if (ibtm.Merger != null)
      {
        IBoxTreeMerger merger = ibtm.Merger;
        IBoxTree[] inputOperands = merger.InputItemList;
        inputExpressions = new IExpression[inputOperands.Length];
        for (int i = 0; i < inputOperands.Length; i++)
        {
          inputOperands[i].Visit(this);
          inputExpressions[i] = CurrentExpression;
        }

        Process(ibtm);

        Trigger(ibtm);
      }
    }

    public void VisitOperand(IBoxTreeOperand ibto)
    {
      if (ibto == null)
      {
        throw new ArgumentNullException("ibto");
      }

      // The flag is captured without clearing it here. Visit(ibto.Operand) clears it, yet Process
      // still receives the original value.
      bool bIsTopLevel = _bTopLevelElement;

      Visit(ibto.Operand);

      Process(ibto, bIsTopLevel);

      Trigger(ibto);

      // The order is Process, then Trigger, then PostProcess for the same operand node.
      PostProcess(ibto);
    }

    public void VisitBox(IBoxTreeBox ibtb)
    {
      if (ibtb == null)
      {
        throw new ArgumentNullException("ibtb");
      }

      bool bIsTopLevel = _bTopLevelElement;
      _bTopLevelElement = false;

      // The root assignment is taken for this box and then cleared, so boxes further down its
      // inputs do not pick it up.
      IBoxTreeAssign ibtaTopLevel = _ibtaTopLevel;
      _ibtaTopLevel = null;

      bool bMayBeConnectedToParallelBannch = _bMayBeConnectedToParallelBranch;
      LList<IExpression> inputExpressions = new LList<IExpression>();
      for (int i = 0; i < ibtb.InputItemList.Length; i++)
      {
        // Only input 0 inherits the parallel-connection flag. For example, with the flag true and
        // three inputs, input 0 sees true and inputs 1 and 2 see false.
        _bMayBeConnectedToParallelBranch = bMayBeConnectedToParallelBannch && i == 0;
        ibtb.InputItemList[i].Visit(this);
        inputExpressions.Add(CurrentExpression);
      }

      // One expression is collected per input, so index i in the list matches InputItemList[i].
      Process(ibtb, inputExpressions, ibtaTopLevel, bIsTopLevel);

      Trigger(ibtb);
    }

    public void VisitAssign(IBoxTreeAssign ibta)
    {
      if (ibta == null)
      {
        throw new ArgumentNullException("ibta");
      }

      bool bIsTopLevel = _bTopLevelElement;
      _bTopLevelElement = false;

      // remember if interrupted by RET
      if (bIsTopLevel)
      {
        _ibtaTopLevel = ibta;
      }
      else
      {
        _ibtaTopLevel = null;
      }

      // In the fixed version range, Trigger runs before Process; otherwise it runs after. Process
      // reads CurrentExpression at the moment it is called.
      bool bFixedVersion = Common.InFixedVersionRange;
      // With a null output list, neither the right-hand side nor the assignment itself is visited.
      if (ibta.Outputs.List != null)
      {
        ibta.RValue.Visit(this);
        if (bFixedVersion) Trigger(ibta);
        Process(ibta, CurrentExpression, bIsTopLevel);
        if (!bFixedVersion) Trigger(ibta);
      }
    }

    /// <summary>
    /// <para>Visits the input and all trees of a parallel branch.</para>
    /// </summary>
    /// <param name="ibtp">The tree to visit.</param>
    public void Visit(IBoxTreeParallel ibtp)
    {
      if (ibtp == null)
      {
        throw new ArgumentNullException("ibtp");
      }

      bool bIsTopLevel = _bTopLevelElement;
      _bTopLevelElement = false;
      _ibtaTopLevel = null;

      IExpression exprInput = null;
      ISequenceStatement seqInput = null;
      // The input gets its own fresh sequence. Without an input, seqInput and exprInput take
      // whatever _switchStatements and CurrentExpression held beforehand.
      if (ibtp.Input != null)
      {
        _switchStatements = _builder.CreateSequenceStatement();
        ibtp.Input.Visit(this);
      }
      seqInput = _switchStatements;
      exprInput = CurrentExpression;

      LList<int> indexBoxed = new LList<int>();
      LList<int> indexWired = new LList<int>();
      IBoxTree[] trees = ibtp.Trees;
      for (int i = 0; i < trees.Length; i++)
      {
        IBoxTree child = trees[i];
        // A separate analyzer pass runs over each tree. For example, with three trees where only
        // tree 1 holds a callable box, indexBoxed is [1], indexWired is [0,2] and
        // _bPureWiredBranch becomes false.
        NWLItemBoxedAnalyzer visitor = new NWLItemBoxedAnalyzer();
        child.Visit(new NWLItemVisitor(visitor));

        if (visitor.HasCallableBox)
        {
          indexBoxed.Add(i);
        }
        else
        {
          indexWired.Add(i);
        }
      }

      // The outer branch's state is saved here and restored after the trees, so a nested branch
      // cannot leak its state outward.
      bool bPureWiredBranchOuter = _bPureWiredBranch;
      IBoxTreeParallel ibtpOuter = _ibtpActive;
      _bPureWiredBranch = indexBoxed.Count == 0;

      LList<ISequenceStatement> seqTrees = new LList<ISequenceStatement>();
      LList<IExpression> exprTrees = new LList<IExpression>();

      bool bNestedParallel = false;
      // The branch counts as nested when another parallel branch is already active.
      if (_ibtpActive != null && _ibtpActive != ibtp)
      {
        bNestedParallel = true;
      }

      _ibtpActive = ibtp;
      foreach (IBoxTree child in ibtp.Trees)
      {
        _bMayBeConnectedToParallelBranch = true;
        // Each tree gets its own sequence, so seqTrees[i] and exprTrees[i] both belong to
        // Trees[i].
        _switchStatements = _builder.CreateSequenceStatement();
        child.Visit(this);
        exprTrees.Add(CurrentExpression);
        seqTrees.Add(_switchStatements);
      }
      _bMayBeConnectedToParallelBranch = false;
      _bPureWiredBranch = bPureWiredBranchOuter;
      _ibtpActive = ibtpOuter;
      // This is cleared before Process. FlushSwitch then copies only what the Process override
      // puts back into _switchStatements, and only for a non-nested branch.
      _switchStatements = null;

      Process(ibtp, seqInput, exprInput, seqTrees, exprTrees, indexBoxed, indexWired, bIsTopLevel);

      if (!bNestedParallel)
      {
        FlushSwitch();
      }
    }

    /// <summary>
    /// Appends the collected statements to _result in their existing order and clears the field.
    /// When the field is null, it does nothing.
    /// </summary>
    private void FlushSwitch()
    {
      if (_switchStatements != null)
      {
        foreach (IStatement stat in _switchStatements.Statements)
        {
          _result.AddStatement(stat);
        }
        _switchStatements = null;
      }
    }
    #endregion Public Methods and Operators

    #region Methods
    /// <summary>
    /// Processes the implementation object.
    /// </summary>
    /// <param name="impl">The implementation object.</param>
    protected virtual void Process(INWLImplementationObject impl)
    {
    }

    /// <summary>
    /// The do action, network
    /// </summary>
    /// <param name="inw">The network object.</param>
    protected virtual void Process(INetwork inw)
    {
    }

    protected virtual void Process(IBoxTreeTerminator ibtt, IExpression expression, bool bIsTopLevel)
    {
    }

    protected virtual void Process(IBoxTreeDemux ibtdm, IExpression expression)
    {
    }

    protected virtual void Process(IBoxTreeMux ibtm)
    {
    }

    protected virtual void Process(IBoxTreeOperand ibto, bool bIsTopLevel)
    {
    }

    protected virtual void Process(IBoxTreeBox ibtb, IList<IExpression> expressions, IBoxTreeAssign ibtaTopLevel, bool bIsTopLevel)
    {
    }

    protected virtual void Process(IBoxTreeAssign ibta, IExpression expression, bool bIsTopLevel)
    {
    }

    protected virtual void Process(IILStatement iILStatement)
    {
    }

    protected virtual void Process(IOperand iop, bool bIsTopLevel)
    {
    }

    protected virtual void Process(IBoxTreeParallel ibtp, ISequenceStatement seqInput, IExpression exprInput, IList<ISequenceStatement> seqTrees, IList<IExpression> exprTrees, IList<int> boxed, IList<int> wired, bool bIsTopLevel)
    {
    }

    // 'bSplitPoint' indicates whether the legacy branch is a plain splitting point or a branch-feeding line...
    protected virtual void ProcessLegacyBranch(IOperand iop, bool bSplitPoint)
    {
    }
    protected virtual void PostProcess(IBoxTreeOperand ibto)
    {
    }

    protected virtual void PostProcess(INetwork inw)
    {
    }
    /// <summary>
    /// source Code can contain names that are not allowed in language model
    /// Delivers true if string starts with "?" or is empty
    /// </summary>
    protected bool IsWrongIdentifier(string stText)
    {
      // For example, "  ?x" and "   " give true, while "x?" gives false.
      return stText.Trim().StartsWith("?") || stText.Trim() == "";
    }
    /// <summary>
    /// Determines if an <see cref="IOperand"/> can be regarded as a legacy branch statement,
    /// i.e. a "_B" operand that also appears as a split point of the current non-IL network.
    /// </summary>
    /// <param name="iop"></param>
    /// <returns></returns>
    protected bool IsLegacyBranch(IOperand iop)
    {
      // The comparison uses trimmed text and ignores case. The text must be longer than two
      // characters, so a bare "_B" never matches. Only entries without a tree, in a network that
      // implements INetworkWithIL with IL inactive, are considered.
      string stOperandText = iop.OperandExpr.Trim();
      if (iop.OperandExpr.Length > 2 && iop.OperandExpr.Substring(0, 2) == "_B" && _inwCurrent != null)
      {
        INetworkWithIL inwIL = _inwCurrent as INetworkWithIL;
        if (inwIL != null && !inwIL.ILActive)
        {
          for (int i = 0; i < _inwCurrent.NetworkItemCount; i++)
          {
            IBoxTree ibt = _inwCurrent.GetTree(i);
            IOperand op8 = _inwCurrent.GetSplitPoint(i); 
            if (ibt == null && op8 != null && op8.OperandExpr.Trim().ToUpperInvariant() == stOperandText.ToUpperInvariant())
            {
              return true;
            }
          }
        }
      }
      return false;
    }

    protected bool FuncOrMethod(IBoxTreeBox ibtb)
    {
      return ibtb.CallType == Operator.METHOD || ibtb.CallType == Operator.FUNCTION;
    }

    // Address of main function return variable (if existing)'
    protected int? MainReturnPinIndex(IBoxTreeBox ibtb)
    {
      // Returns the index of the first output name that is empty or equal to the box type's name
      // part. It returns null when the box is neither a function nor a method, or when no name
      // matches.
      int? nPinIndex = null;
      string[] astrNames = ibtb.OutputParams.Names;
      string stBoxType = ibtb.BoxType.ToUpperInvariant().Trim();

      // Fix in modular v3.5.1.30 : function block types are usually qualified by namespaces - they should not be compared in full, just in their RIGHTMOST name part...
      int iLastDotIndex = stBoxType.LastIndexOf('.');
      string stBoxTypeLocale = stBoxType;
      // Example with box type "Lib.Foo", uppercased to "LIB.FOO": from V3_5_1_10 on, the name part
      // is "FOO". Before that, Max(3,0) is 3 and the name part is ".FOO", which keeps the dot. A
      // type without a dot yields the whole name on both paths.
      if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_10)
      {
        // New rightmost definition...
        if (iLastDotIndex >= 0)
        {
          stBoxTypeLocale = stBoxType.Substring(iLastDotIndex + 1);
        }
      }
      else
      {
        // Old leftmost definition, bug free...
        iLastDotIndex = Math.Max(iLastDotIndex, 0);
        stBoxTypeLocale = stBoxType.Substring(iLastDotIndex);
      }

      if (FuncOrMethod(ibtb))
      {
        for (int i = 0; i < astrNames.Length; i++)
        {
          string stFormalParam = astrNames[i].Trim();
          // Only the newer path uppercases the parameter names, so only that path compares them
          // without regard to case.
          if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_5_1_10)
          {
            stFormalParam = stFormalParam.ToUpperInvariant();
          }
          if (stFormalParam == string.Empty || stFormalParam == stBoxTypeLocale)
          {
            nPinIndex = new int?(i);
            break;
          }
          else
          {
            nPinIndex = null;
          }
        }
      }

      return nPinIndex;
    }

    protected bool InternalOutputMissing(IBoxTreeBox ibtb)
    {
      int? nPinIndex = Common.GetBoxMainOutputIndex(ibtb);
      // Returns true only when the box has no output parameter names and either has no main output
      // index or has a null first output. If any output names exist, it returns false.
      return ibtb.OutputParams.Names.Length == 0 && (nPinIndex == null || ((ibtb.Outputs.List.Length > 0) && (ibtb.Outputs.List[0] == null)));
    }

    protected void ReportFormatCheckWarning(long lPosition, string stMessage, RepairContext repairContext)
    {
      // The warning carries the owner's project handle and guid, which ties it to the owning
      // object.
      NWLFormatCheckMessage message = new NWLFormatCheckMessage(_nProjectHandle, _guidObject, lPosition, stMessage, Severity.Warning, repairContext);
      SystemInstances.MessageStorage.AddMessage(NWLImplementationObject.s_formatCheckMessageCategory, message);
    }
    #endregion Methods

    #region IBoxTreeVisitor Members
    /// <summary>
    /// Read right after each child visit, so derived classes must leave here the expression of the
    /// node they last handled.
    /// </summary>
    public abstract IExpression CurrentExpression { get; }
    #endregion

    /// <summary>
    /// Called after a node has been processed (and before it for assignments in the fixed version
    /// range). It is not called for operands visited through Visit(IOperand) or for legacy
    /// branches.
    /// </summary>
    protected abstract void Trigger(IBoxTree ibt);

    protected abstract void Trigger(IBoxTreeBox6 ibtb, int nInputPinIndex, IExpression expression);
  }
}
