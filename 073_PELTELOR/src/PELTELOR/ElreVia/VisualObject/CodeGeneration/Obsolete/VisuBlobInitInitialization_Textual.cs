using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
  /// <summary>
  /// Collects per-element init values grouped by type id and structure type, and emits one array
  /// per group indexed by element number.
  /// </summary>
  public class VisuBlobInitInitialization_Textual
  {
    public VisuBlobInitInitialization_Textual(CodeGenContext cgContext)
    {
      System.Diagnostics.Debug.Assert(cgContext != null);
      _cgContext = cgContext;
    }

    private CodeGenContext _cgContext;

    /// <summary>
    /// Must be set before each AddBlobInitForCurrentElement. Within one group, element numbers must
    /// rise from call to call, because BlobCode fills gaps only forward.
    /// </summary>
    public int CurrentElementNumber
    {
      get
      {
        return _iCurElemNr;
      }
      set
      {
        _iCurElemNr = value;
      }
    }

    public bool Empty
    {
      get
      {
        return _dictBlobInit2Code.Count == 0;
      }
    }

    public void AddBlobInitForCurrentElement(VisuBlobInitCodeBuilder_Textual builder)
    {
      BlobInitInfo info = new BlobInitInfo((int)builder.TypeId, builder.StructureType);
      BlobCode code;
      if (!_dictBlobInit2Code.TryGetValue(info, out code))
      {
        // Element count serves only as a capacity hint.
        code = new BlobCode(_cgContext.AllElementsFlat.Count);
        _dictBlobInit2Code.Add(info, code);
      }
      System.Diagnostics.Debug.Assert(code != null);
      code.Append(builder.ElementInitResult, _iCurElemNr);
    }

    public string GetVariableDeclaration()
    {
      StringBuilder sb = new StringBuilder(2000);
      int curElemCount = _cgContext.AllElementsFlat.Count;
      foreach (KeyValuePair<BlobInitInfo, BlobCode> kvp in _dictBlobInit2Code)
      {
        BlobCode code = kvp.Value;
        // Finish appends padding in place each time it runs, so this should run once per
        // collection.
        code.Finish(curElemCount);
        sb.AppendLine(string.Format("{{attribute '{0}'}}", CompileAttributes.ATTRIBUTE_BLOBINITCONST));
        if (CompilerVersions.GE_V32_0_4)
        {
          sb.AppendLine("{attribute 'init_on_onlchange'}");
        }
        // One slot per element number, so 4 elements give ARRAY[0..3] with padding for the
        // elements that have no value.
        sb.AppendLine(string.Format("{0} : ARRAY[0..{1}] OF {2} := [{3}];", DeriveArrayName(kvp.Key.TypeId, kvp.Key.Type), curElemCount - 1, kvp.Key.Type, code.InitializationValue));
      }
      return sb.ToString();
    }

    /// <summary>
    /// Derive part of program body that writes back init values.
    /// </summary>
    /// <param name="stItfArray">Old style: Array of interface variables (itf[..]) // new style: "arrayParameter"</param>
    /// <param name="stLoopVar">Loop variable</param>
    /// <param name="stElemInfoVar">Name of variable to copy arguments into</param>
    /// <param name="iLoopOffset">Loop offset</param>
    /// <param name="stLoopInvariant">Part of loop invariant</param>
    /// <returns>Program body lines</returns>
    public string GenerateAssignment(string stItfArray, string stLoopVar, string stElemInfoVar, int iLoopOffset, out string stLoopInvariant)
    {
      StringBuilder sb = new StringBuilder();
      // This request is the same for every type, so it is handed back for the caller to place once
      // rather than repeated per type.
      stLoopInvariant = string.Format("{0}.iRequestedInfo := {1};", stElemInfoVar, _cgContext.Identifiers.ElementInfoIdentifiers.AssignInitValues);
      sb.AppendLine("{implicit on}");
      foreach (KeyValuePair<BlobInitInfo, BlobCode> kvp in _dictBlobInit2Code)
      {
        BlobInitInfo info = kvp.Key;
        // Per type, dwParam1 carries the type id and dwParam2 the address of this element's slot;
        // the element's ElementInfo then reads both.
        sb.AppendLine(string.Format("{0}.dwParam1 := {1};", stElemInfoVar, info.TypeId));
        sb.AppendLine(string.Format("{0}.dwParam2 := ADR({1}[{2}]);", stElemInfoVar, DeriveArrayName(info.TypeId, info.Type), stLoopVar));
        // The init array uses the loop variable itself and the interface array the loop variable
        // minus the offset. With offset 2 and loop variable i, itf[i - 2] gets the slot at [i].
        string stArrayIndex = iLoopOffset == 0 ? stLoopVar : string.Format("{0} - {1}", stLoopVar, iLoopOffset);
        sb.AppendLine(string.Format("{0}[{1}].ElementInfo(ADR({2}));", stItfArray, stArrayIndex, stElemInfoVar));
      }
      sb.AppendLine("{implicit off}");
      return sb.ToString();
    }

    #region types that should not be handled 

    /// <summary>
    /// Ignore type
    /// </summary>
    /// <param name="stType">Type to ignore</param>
    public void AddIgnoreType(string stType)
    {
      if (stType == null)
        throw new ArgumentNullException("stType");
      _dictTypesToIgnore[stType] = null;
    }

    public bool IsToIgnore(string stType)
    {
      if (stType == null)
        throw new ArgumentNullException("stType");
      return _dictTypesToIgnore.ContainsKey(stType);
    }
    /// <summary>
    /// Remove type from ignore list
    /// </summary>
    /// <param name="stType">Type to remove</param>
    public void RemoveIgnoreType(string stType)
    {
      if (stType == null)
        throw new ArgumentNullException("stType");
      _dictTypesToIgnore.Remove(stType);
    }
    #endregion

    private string DeriveArrayName(int typeId, string stType)
    {
      // Dots are replaced to form an identifier: type id 3 and "Lib.T" give "__blobinit_3_Lib_T".
      return string.Format("__blobinit_{0}_{1}", typeId, stType.Replace('.', '_'));
    }

    // mapping to initialization code 
    private Dictionary<BlobInitInfo, BlobCode> _dictBlobInit2Code = new Dictionary<BlobInitInfo, BlobCode>();

    private int _iCurElemNr = 0;
    
    /// <summary>
    /// Case-insensitive; only the keys matter, the values are unused.
    /// </summary>
    private Dictionary<string, object> _dictTypesToIgnore = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Defines key (type) part to blob code
    /// </summary>
    private class BlobInitInfo
    {
      private int _typeid;
      private string _stType;

      public BlobInitInfo(int type, string stType)
      {
        _typeid = type;
        _stType = stType; // fully qualified type name
      }

      public int TypeId
      {
        get
        {
          return _typeid;
        }
      }

      public string Type
      {
        get
        {
          return _stType;
        }
      }

      public override int GetHashCode()
      {
        return _typeid ^ _stType.GetHashCode();
      }

      public override bool Equals(object obj)
      {
        if (!(obj is BlobInitInfo))
        {
          return false;
        }
        BlobInitInfo x = (BlobInitInfo)obj;
        // Both the id and the exact type name must match; the same id with another name makes a
        // separate array.
        return _typeid == x._typeid && _stType == x._stType;
      }
    }

    /// <summary>
    /// Code for type
    /// </summary>
    private class BlobCode
    {
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="iElementCount">Capacity</param>
      public BlobCode(int iElementCount)
      {
        _sb = new StringBuilder(iElementCount * 90 / 100 * 30);
      }

      private StringBuilder _sb;

      private int _iCurElemNr = -1;

      /// <summary>
      /// Append blob initialization value for current element
      /// </summary>
      /// <param name="st">Value to append</param>
      /// <param name="iElemNr">Current element number</param>
      public void Append(string st, int iElemNr)
      {
        // No separator before the first value written.
        if (iElemNr > 0 && _iCurElemNr != -1)
        {
          _sb.Append(',');
        }

        // With the last value at 1 and a new one at 4, the 2 skipped slots give "v1,(),(),v4". A
        // first value at 2 gives "(),(),v2".
        int iMissingElemsInBetween = iElemNr - _iCurElemNr - 1;
        if (iMissingElemsInBetween > 0)
        {
          AppendEmptyInitializations(iMissingElemsInBetween);
          _sb.Append(',');
        }
        _sb.Append(st);
        _iCurElemNr = iElemNr;
      }

      /// <summary>
      /// Finish blob initialization value
      /// </summary>
      /// <param name="iElemCount">Array capacity</param>
      public void Finish(int iElemCount)
      {
        // With 5 elements and the last value at 2, this appends ",(),()" for slots 3 and 4.
        int iMissingElemsAtEnd = iElemCount - _iCurElemNr - 1;
        if (iMissingElemsAtEnd > 0)
        {
          _sb.Append(',');
          AppendEmptyInitializations(iMissingElemsAtEnd);
        }
      }

      public string InitializationValue
      {
        get
        {
          return _sb.ToString();
        }
      }

      private void AppendEmptyInitializations(int iCount)
      {
        for (int i = 0; i < iCount; i++)
        {
          _sb.Append("()");  // empty structure for elements that do not exist; allocation only is sufficient
          if (i < iCount - 1)
          {
            _sb.Append(',');
          }
        }
      }
    }
  }

  public class VisuBlobInitCodeBuilder_Textual
  {
    private IStructuredTypeNode _node;
    private int _typeId;
    private ILocalCodegenTypesMap _optTypesMap;
    
    public VisuBlobInitCodeBuilder_Textual(IStructuredTypeNode node, ILocalCodegenTypesMap optTypesMap)
    {
      System.Diagnostics.Debug.Assert(node != null);
      _node = node;
      // The node must carry a VisuBlobInit attribute holding an integer; int.Parse throws
      // otherwise.
      _typeId = int.Parse(_node.Attributes.GetAttributeValue("VisuBlobInit"));
      _optTypesMap = optTypesMap;
    }

    private StringBuilder _sb = new StringBuilder(50);

    /// <summary>
    /// Appends name := value to blob code.
    /// </summary>
    /// <param name="stVar">Name of subvariable</param>
    /// <param name="stValue">Value</param>
    public void AppendAssignment(string stVar, string stValue)
    {
      // One counter per open struct level, so commas separate assignments only within a level.
      // Needs an open struct; with none the index is -1 and throws. Open, a := 1, b := 2, Close
      // gives "(a := 1,b := 2)".
      if (_assignments[_assignments.Count - 1] > 0) // assignment counter
            {
        _sb.Append(",");
            }
      _sb.Append(string.Format("{0} := {1}", stVar, stValue));
      _assignments[_assignments.Count - 1]++;
          }

    /// <summary>
    /// Close structure code
    /// </summary>
    public void CloseStruct()
    {
      _sb.Append(")");
      _assignments.RemoveAt(_assignments.Count - 1);
    }

    /// <summary>
    /// open a structure in code
    /// </summary>
    public void OpenStruct()
    {
      _sb.Append("(");
      _assignments.Add(0);
    }

    /// <summary>
    /// Entire element initialization value
    /// </summary>
    public string ElementInitResult
    {
      get
      {
        return _sb.ToString();
      }
    }

    /// <summary>
    /// IStructuredTypeNode repr. type
    /// </summary>
    public IStructuredTypeNode Node
    {
      get
      {
        return _node;
      }
    }

    /// <summary>
    /// Retrieve the type's id for initialized loop invariant init values
    /// </summary>
    public int TypeId
    {
      get
      {
        return _typeId;
      }
    }

    /// <summary>
    /// Get the type's fully qualified name using the codegencontext instance
    /// </summary>
    public string StructureType
    {
      get
      {
        return Utilities.GetTypeWithOptionalNamespacePrefix(Node, _optTypesMap);
      }
    }
    private List<int> _assignments = new List<int>();
  }
}
