using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Diagnostics;
using PELTELOR.ElreVia.VisualElem;


namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
  /// <summary>
  /// A frame dynamic elements in a visu may move or resize. In order to do this, the actual maximum
  /// size of the frame is necessary. This picture together with all the dynamic elements therein
  /// may result in a kind of bounding picture (so the least rectangle where the dynamic elements
  /// move around). This bounding rectangle would also be the maximum size of the frame.
  /// This bounding rectangle may be known at compile-time. But actual, we do not know it, we have to
  /// calculate it at runtime.
  /// This runtime cost is effected through the calling of a library function that provides the access to
  /// one of those calculated maximum sizes given a specific pane index.
  /// This class is here to answer these basic questions:
  /// 1. What is the variable to declare? (<see cref="GetDeclaration"/>)
  /// 2. What is the maximum dimensions for this particular elem/frame? (<see cref="GetMaxElementCount"/>)
  /// 3. What is the initializing code for the variable to declare? (<see cref="GetInitializationCode"/>)
  /// </summary>
  internal class FramesMaximalElementCounterHelp
  {
    /// <summary>
    /// Maps each frame to its slot in the generated array. Slots are handed out in insertion order,
    /// so they are always dense from 0 to Count - 1.
    /// </summary>
    private Dictionary<IVisualElem, int> _dictCalculatedFrames = new Dictionary<IVisualElem, int>();
    private string _varName;
    private LanguageModelHelper _lmHelp;

    /// <summary>
    /// Constructs a new instance with the variable name to use.
    /// </summary>
    /// <param name="varName">The variable name to use.</param>
    /// <param name="lmHelp"><see cref="LanguageModelHelper"/> language model helper to create new language model instances with.</param>
    /// <exception cref="ArgumentNullException">Argument <paramref name="varName"/> is null.</exception>
    internal FramesMaximalElementCounterHelp(string varName, LanguageModelHelper lmHelp)
    {
      if (varName == null)
        throw new ArgumentNullException("varName");
      Debug.Assert(lmHelp != null, "lmHelp != null");

      _varName = varName;
      _lmHelp = lmHelp;
    }

    /// <summary>
    /// Adds the specified element to this helper.
    /// The <paramref name="elem"/> must not need a dynamic calculation for its
    /// maximum dimensions.
    /// In those cases the dynamic calculation is only necessary if the element
    /// is a frame.
    /// </summary>
    internal void AddElement(IVisualElem elem)
    {
      Debug.Assert(elem != null, "elem != null");

      // Only frames get a slot, and the slot is the count before adding. Dictionary.Add throws if
      // the same element is added twice.
      if (elem.IsFrame)
        _dictCalculatedFrames.Add(elem, _dictCalculatedFrames.Count);
    }

    /// <summary>
    /// Gets the initialization code for the variable declaration in <see cref="GetDeclaration"/>.
    /// </summary>
    public IStatement GetInitializationCode(ILibraryIdentifiers idents, ElementInstanceNameHelper instanceNames)
    {
      Debug.Assert(idents != null, "idents != null");
      Debug.Assert(instanceNames != null, "instanceNames != null");

      // This reverse lookup lets the loop emit assignments in slot order. It relies on the slots
      // being dense.
      Dictionary<int, IVisualElem> dictCalcIndex2Elem = new Dictionary<int, IVisualElem>();
      foreach (var kvp in _dictCalculatedFrames)
        dictCalcIndex2Elem.Add(kvp.Value, kvp.Key);

      var seq = _lmHelp.CreateSequenceStatement();

      for (int i = 0; i < _dictCalculatedFrames.Count; ++i)
      {
        var instanceName = instanceNames.GetArrayInstanceNameExpr(dictCalcIndex2Elem[i].InstanceName);
        var maxElemCall = _lmHelp.CreateFunctionCallExpression(idents.Visu_FctGetMaximalElements, instanceName);
        // The library function returns a DWORD, which is converted to INT to match the array
        // element type declared in GetDeclaration.
        var convertedValue = _lmHelp.Builder.CreateConversionExpression(null, TypeClass.DWord, TypeClass.Int, maxElemCall);
        var arrayAccess = _lmHelp.CreateLiteralArrayAccess(_varName, i);
        seq.AddStatement(_lmHelp.Builder.CreateAssignmentStatement(null, arrayAccess, convertedValue));
      }

      return seq;
    }

    /// <summary>
    /// Indicates whether the initialization in <see cref="GetInitializationCode"/>
    /// is necessary.
    /// </summary>
    public bool Necessary()
    {
      return _dictCalculatedFrames.Count > 0;
    }

    /// <summary>
    /// Gets the variable declaration for the calculation of the maximum elements    
    /// for the current visualization.
    /// </summary>
    internal VarInfo GetDeclaration()
    {
      VarInfo vi = VarInfo.Create();
      vi.vartype = Operator.VAR;
      // Three frames give "ARRAY[0..2] OF INT". With no frames the upper bound is -1, so only
      // declare this when Necessary() is true.
      vi.type = string.Format("ARRAY[0..{0}] OF INT", _dictCalculatedFrames.Count - 1);
      vi.name = _varName;
      return vi;
    }

    /// <summary>
    /// Gets the expression that answers the question how many thinks an element may need.
    /// This is a little bit generic since the amount may vary according to the index and
    /// the element. Since currently we only have a bounding rectangle, this code is very
    /// dumbed down.
    /// </summary>
    /// <returns>The calculation expression to access necessary elements.</returns>
    public IExpression GetMaxElementCount(IVisualElem elem)
    {
      Debug.Assert(elem != null, "elem != null");

      int iIndex;
      // Elements without a slot (non-frames, or elements never added) get the literal 1 instead of
      // an array access.
      if (_dictCalculatedFrames.TryGetValue(elem, out iIndex))
        return _lmHelp.CreateLiteralArrayAccess(_varName, iIndex);
      else
        return _lmHelp.Value_1_Literal;
    }
  }
}
