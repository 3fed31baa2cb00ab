/*
 * Groups per-element structure initialisers by type id and structure type and turns each group
 * into a constant array indexed by element number. Callers set CurrentElementNumber and then call
 * AddBlobInitForCurrentElement for each element, with element numbers rising within each group.
 * GetVariableDeclaration pads each array to the full element count and declares it.
 * GenerateAssignment emits, for each group, the loop-body code that passes the address of the
 * array entry to the element's ElementInfo method. The ignore-type set is separate bookkeeping
 * that callers query by type name.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
  internal class VisuBlobInitInitialization
  {
    private CodeGenContext _context;

    private int _iCurElemNr;

    /// <summary>
    /// One BlobCode per distinct pair of type id and structure type, matched through
    /// BlobInitInfo.Equals.
    /// </summary>
    private Dictionary<BlobInitInfo, BlobCode> _dictBlobInit2Code = new Dictionary<BlobInitInfo, BlobCode>();

    /// <summary>
    /// Used as a case-insensitive set; the stored values are always null.
    /// </summary>
    private Dictionary<string, object> _dictTypesToIgnore = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

    internal VisuBlobInitInitialization(CodeGenContext context)
    {
      Debug.Assert(context != null, "context != null");
      _context = context;
    }

    internal int CurrentElementNumber
    {
      get { return _iCurElemNr; }
      set { _iCurElemNr = value; }
    }

    internal bool Empty
    {
      get { return _dictBlobInit2Code.Count == 0; }
    }

    internal void AddBlobInitForCurrentElement(VisuBlobInitCodeBuilder builder)
    {
      Debug.Assert(builder != null, "builder != null");

      BlobInitInfo bii = new BlobInitInfo(builder.TypeId, builder.StructureType);

      BlobCode bc;
      if (!_dictBlobInit2Code.TryGetValue(bii, out bc))
      {
        bc = new BlobCode(_context.LMHelp);
        _dictBlobInit2Code.Add(bii, bc);
      }

      Debug.Assert(bc != null, "bc != null");

      // Element numbers must rise for a given group, because BlobCode fills any gap since its last
      // element with empty structures.
      bc.Append(builder.ElementInitResult, _iCurElemNr);
    }

    internal IEnumerable<VarInfo> GetVariableDeclaration()
    {
      // Every array is sized to the total element count, so an element's number is its index.
      int elemCount = _context.AllElementsFlat.Count;

      foreach (var kvp in SortedBlobInit2Code)
      {
        // add the blob init result to the result
        var bc = kvp.Value;
        // Because this is an iterator, Finish runs only as the sequence is enumerated, and
        // InitializationValue stays null until then.
        bc.Finish(elemCount);

        // Example: type id 3, type "A.B" and 10 elements give "__blobinit_3_A_B" declared as
        // ARRAY[0..9] OF A.B.
        var vi = VarInfo.Create(DeriveArrayName(kvp.Key.TypeId, kvp.Key.Type), string.Format("ARRAY[0..{0}] OF {1}", elemCount - 1, kvp.Key.Type));
        vi.AddAttribute(CompileAttributes.ATTRIBUTE_BLOBINITCONST);
        if (CompilerVersions.GE_V35_3_40) // this attribute is only supported 3.5.3.40 or higher
          vi.AddAttribute(CompileAttributes.ATTRIBUTE_BLOBINITCONST_ONLINECHANGESUPPORT);
        vi.AddAttribute(CompileAttributes.ATTRIBUTE_INIT_ON_ONLCHANGE);
        vi.vartype = Operator.VAR_INIT_CONST;
        vi.InitValueExpr = bc.InitializationValue;

        yield return vi;
      }
    }

    /// <summary>
    /// Sorting gives declarations and assignments a fixed order that does not depend on dictionary
    /// enumeration order.
    /// </summary>
    private IEnumerable<KeyValuePair<BlobInitInfo, BlobCode>> SortedBlobInit2Code
    {
      get
      {
        List<KeyValuePair<BlobInitInfo, BlobCode>> l = new List<KeyValuePair<BlobInitInfo, BlobCode>>(_dictBlobInit2Code);
        l.Sort(delegate(KeyValuePair<BlobInitInfo, BlobCode> left, KeyValuePair<BlobInitInfo, BlobCode> right)
          {
            return left.Key.CompareTo(right.Key);
          });
        return l;
      }
    }

    private LanguageModelHelper LMHelp
    {
      get { return _context.LMHelp; }
    }

    private ILanguageModelBuilder3 LMBuilder
    {
      get { return LMHelp.Builder; }
    }

    internal IStatement GenerateAssignment(IExpression itfArray, IExpression loopVar, IExpression elemInfoVar, int iLoopOffset, out IStatement invariantStmt)
    {
      ISequenceStatement2 ss = _context.LMHelp.CreateSequenceStatement();

      // The iRequestedInfo assignment does not depend on the loop variable, so it is handed back
      // through the out parameter instead of being added to the sequence.
      IExpression invariant = LMBuilder.CreateCompoAccessExpression(null, LMHelp.Duplicate(elemInfoVar), LMHelp.CreateVarExpr("iRequestedInfo"));
      invariantStmt = LMBuilder.CreateAssignmentStatement(null, invariant, LMHelp.CreateObjectExpression(_context.Identifiers.ElementInfoIdentifiers.AssignInitValues));

      // Each group adds three statements: it sets the type id, sets the address of this element's
      // array entry, and calls ElementInfo.
      foreach (KeyValuePair<BlobInitInfo, BlobCode> kvp in SortedBlobInit2Code)
      {
        var bc = kvp.Value;
        var bii = kvp.Key;

        // elemInfo.dwParam1 := typeId;
        IExpression pElemInfoTypeId = LMBuilder.CreateCompoAccessExpression(null, LMHelp.Duplicate(elemInfoVar), LMHelp.CreateVarExpr("dwParam1"));
        IStatement aTypeId = LMBuilder.CreateAssignmentStatement(null, pElemInfoTypeId, LMBuilder.CreateLiteralExpression(null, bii.TypeId));
        ss.AddStatement(aTypeId);


        // elemInfo.dwParam2 := ADR(__blobinit_<typeId>_<type>[loopVar]);
        IExpression pElemInfoParam = LMBuilder.CreateCompoAccessExpression(null, LMHelp.Duplicate(elemInfoVar), LMHelp.CreateVarExpr("dwParam2"));
        IExpression blobInitArrayAccess = LMBuilder.CreateIndexAccessExpression(null,
                        (IExpression)LMHelp.CreateVarExpr(DeriveArrayName(bii.TypeId, bii.Type)),
                        LMHelp.Duplicate(loopVar));
        IStatement aElemInfoParam = LMHelp.CreateAddressAssignStatment(pElemInfoParam, blobInitArrayAccess, false);
        ss.AddStatement(aElemInfoParam);

        // itfArray[loopVar + iLoopOffset].ElementInfo(ADR(elemInfo));
        IExpression itfArrayIndex;
        // With offset zero the index is the loop variable alone, without an addition.
        if (iLoopOffset == 0)
          itfArrayIndex = LMHelp.Duplicate(loopVar);
        else
          itfArrayIndex = LMBuilder.CreateOperatorExpression(null,
              Operator.ADD, LMHelp.Duplicate(loopVar), LMBuilder.CreateLiteralExpression(null, iLoopOffset));

        IExpression itfAccess = LMBuilder.CreateIndexAccessExpression(null, LMHelp.Duplicate(itfArray), itfArrayIndex);
        IExpression refArgElemInfo = LMBuilder.CreateOperatorExpression(null, Operator.ADDRESS, LMHelp.Duplicate(elemInfoVar));
        IStatement callStmt = LMHelp.CreateMethodCallStatement(itfAccess, "ElementInfo", refArgElemInfo);
        ss.AddStatement(callStmt);
      }

      return ss;
    }

    internal void AddIgnoreType(string stType)
    {
      if (stType == null)
        throw new ArgumentNullException("stType");

      _dictTypesToIgnore[stType] = null;
    }

    internal bool IsToIgnore(string stType)
    {
      if (stType == null)
        throw new ArgumentNullException("stType");

      return _dictTypesToIgnore.ContainsKey(stType);
    }

    internal void RemoveIgnoreType(string stType)
    {
      if (stType == null)
        throw new ArgumentNullException("stType");

      _dictTypesToIgnore.Remove(stType);
    }

    private string DeriveArrayName(int typeId, string stType)
    {
      // Dots in a qualified type name are replaced so that the result forms a single identifier.
      return string.Format("__blobinit_{0}_{1}", typeId, stType.Replace('.', '_'));
    }

    class BlobCode
    {
      private IArrayInitialisationExpression _result;
      private List<IExpression> _inits = new List<IExpression>();
      private LanguageModelHelper _lmHelp;

      /// <summary>
      /// Starts at -1 so that a first Append for element 0 computes a gap of 0.
      /// </summary>
      private int _iCurElemNr = -1;

      public BlobCode(LanguageModelHelper lmHelp)
      {
        Debug.Assert(lmHelp != null, "lmHelp != null");
        _lmHelp = lmHelp;
      }

      public void Append(IExpression initExpr, int iElemNr)
      {
        Debug.Assert(initExpr != null, "initExpr != null");

        // Example: last element 2, now 5, gives iDiff 2, so elements 3 and 4 get empty structures.
        int iDiff = iElemNr - _iCurElemNr - 1;
        if (iDiff > 0)
          AppendEmptyInitializations(iDiff);

        _inits.Add(initExpr);

        _iCurElemNr = iElemNr;
      }

      public void Finish(int iElemCount)
      {
        // Pads after the last element: with 10 elements and the last at 5, elements 6 to 9 get
        // four empty structures.
        int iDiff = iElemCount - _iCurElemNr - 1;
        if (iDiff > 0)
          AppendEmptyInitializations(iDiff);

        _result = _lmHelp.Builder.CreateArrayInitialisation(null, _inits);
      }

      public IArrayInitialisationExpression InitializationValue
      {
        get { return _result; }
      }

      void AppendEmptyInitializations(int iCount)
      {
        var emptyStruct = _lmHelp.Builder.CreateStructureInitialisation(null, new List<IAssignmentExpression>());
        // A single list entry covers iCount elements by repeating the empty structure iCount
        // times.
        _inits.Add((IExpression)_lmHelp.Builder.CreateMultipleIndexInitialisation(null, (IExpression)_lmHelp.Builder.CreateLiteralExpression(null, iCount), emptyStruct));
      }
    }

    class BlobInitInfo : IComparable<BlobInitInfo>
    {
      private int _typeid;
      private string _stType;

      public BlobInitInfo(int type, string stType)
      {
        _typeid = type;
        _stType = stType;
      }

      public int TypeId
      {
        get { return _typeid; }
      }

      public string Type
      {
        get { return _stType; }
      }

      public override int GetHashCode()
      {
        // Combines both fields that Equals compares, so equal keys have equal hashes.
        return _typeid ^ _stType.GetHashCode();
      }

      public override bool Equals(object obj)
      {
        // A null argument also returns false here, because "is" is false for null.
        if (!(obj is BlobInitInfo))
          return false;

        BlobInitInfo other = (BlobInitInfo)obj;

        return _typeid == other._typeid && _stType == other._stType;
      }  

      #region IComparable<BlobInitInfo> Members

      public int CompareTo(BlobInitInfo other)
      {
        if (other == null)
          return 1;

        // Orders by the concatenated string, not numerically, so type "T" with id 10 ("T10") sorts
        // before id 2 ("T2").
        return this.CompareString.CompareTo(other.CompareString);
      }

      private string CompareString
      {
        get
        {
          return _stType + _typeid.ToString();
        }
      }

      #endregion
    }
  }
}
