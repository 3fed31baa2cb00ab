/*
 * Builds one nested structure initialiser for a visualization element from a flat list of
 * assignments, with the type id read from the node's VisuBlobInit attribute. Callers open the
 * outermost structure with OpenStruct, append member assignments, and open and close inner
 * structures around their members. Each CloseStruct folds the assignments made since its
 * OpenStruct into one structure initialiser. Closing the outermost structure stores the finished
 * initialiser in ElementInitResult, which stays null until then.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Diagnostics;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
  /// <summary>
  /// Build the bytes necessary to initialize a visualization element.
  /// </summary>
  internal class VisuBlobInitCodeBuilder
  {
    /// <summary>
    /// Records where in _initExprs a structure was opened and the member expression it will be
    /// assigned to; the member is null only for the outermost structure.
    /// </summary>
    class StructTuple
    {
      public readonly int ExpressionIndexOpen;
      public readonly IExpression StructVar;

      public StructTuple(int index, IExpression var)
      {
        ExpressionIndexOpen = index;
        StructVar = var;
      }
    }

    private readonly IStructuredTypeNode _node;
    private readonly int _typeId;
    private readonly ILocalCodegenTypesMap _optTypesMap;
    private readonly LanguageModelHelper _lmHelp;

    private IStructureInitialisationExpression _result;

    private readonly Stack<StructTuple> _structStack = new Stack<StructTuple>();
    private readonly List<IAssignmentExpression> _initExprs = new List<IAssignmentExpression>();

    internal VisuBlobInitCodeBuilder(IStructuredTypeNode node, ILocalCodegenTypesMap optTypesMap, LanguageModelHelper lmHelp)
    {
      Debug.Assert(node != null, "node != null");
      Debug.Assert(lmHelp != null, "lmHelp != null");

      _node = node;
      // Int32.Parse throws if the attribute is missing or not a number.
      _typeId = Int32.Parse(_node.Attributes.GetAttributeValue("VisuBlobInit"));
      _optTypesMap = optTypesMap;
      _lmHelp = lmHelp;
    }

    public void AppendAssignment(IExpression lvalue, IExpression rvalue)
    {
      Debug.Assert(lvalue != null, "lvalue != null");
      Debug.Assert(rvalue != null, "rvalue != null");

      _initExprs.Add(_lmHelp.Builder.CreateAssignmentExpression(null, _lmHelp.Duplicate(lvalue), _lmHelp.Duplicate(rvalue)));
    }

    public void CloseStruct()
    {
      Debug.Assert(_structStack.Count > 0, "_structStack.Count > 0");

      var top = _structStack.Pop();
      // Counts the assignments appended since the matching OpenStruct; opened at 2 with 5 entries
      // now, entries 2 to 4 are folded into this structure.
      int iCount = _initExprs.Count - top.ExpressionIndexOpen;
      if (iCount >= 0)
      {
        var assignments = _initExprs.GetRange(top.ExpressionIndexOpen, iCount);

        // remove the older
        _initExprs.RemoveRange(top.ExpressionIndexOpen, iCount);

        var initStruct = _lmHelp.Builder.CreateStructureInitialisation(null, assignments);

        // An inner structure goes back into the parent's list as one "member := (...)" assignment,
        // while the outermost becomes the result.
        if (top.StructVar != null)
          _initExprs.Add(_lmHelp.Builder.CreateAssignmentExpression(null, top.StructVar, (IExpression)initStruct));
        else
        {
          Debug.Assert(_structStack.Count == 0, "_structStack.Count == 0");
          _result = initStruct;
        }
      }
    }

    public void OpenStruct(string memberVar)
    {
      IExpression refVar = null;
      // Only the first, outermost structure may omit a member variable.
      if (_structStack.Count > 0)
      {
        if (memberVar != null)
          refVar = _lmHelp.CreateVarExpr(memberVar);
        else
        {
          Debug.Fail("For inner structures, a member var is mandatory");
          throw new ArgumentNullException("structMemberVar", "For inner structures, a member var is mandatory");
        }
      }

      _structStack.Push(new StructTuple(_initExprs.Count, refVar));
    }

    public IExpression ElementInitResult
    {
      get { return _result; }
    }

    public IStructuredTypeNode Node
    {
      get { return _node; }
    }

    public int TypeId
    {
      get { return _typeId; }
    }

    public string StructureType
    {
      get
      {
        return Utilities.GetTypeWithOptionalNamespacePrefix(Node, _optTypesMap);
      }
    }
  }
}
