/*
 * Keeps the lookup tables of a generated visualization. For each IEC element it maps an ID or
 * top-level position, a visual element and its owning visualization. It also holds shared error
 * handling, the online references and expressions to release on Dispose, and a current client ID
 * that replaces a placeholder in expressions. Lookups return -1 or null for null or unknown
 * elements, and GetTopLevelPosition prefers a registered ID over a top-level position. Most
 * mappings keep the first value added; only the visual-element mapping overwrites.
 */
using System;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisuGenerated.Visualisation
{
  [TypeGuid("{E5935BCE-6235-4547-B20C-888FB52A8F24}")]
  public sealed class VisualizationData : IVisualizationData5, IVisualizationData4, IVisualizationData3, IVisualizationData2, IVisualizationData, IDisposable
  {
    // private fields
    private Dictionary<IVisualElementIEC, int>   _htTopLevelPositions     = new Dictionary<IVisualElementIEC, int>();
    /// <summary>
    /// An entry here outranks the same element's entry in _htTopLevelPositions in
    /// GetTopLevelPosition.
    /// </summary>
    private Dictionary<IVisualElementIEC, int>   _htIds                   = new Dictionary<IVisualElementIEC, int>();
    private Dictionary<IVisualElementIEC, IVisualElem> _htVisualElems     = new Dictionary<IVisualElementIEC, IVisualElem>();
    private Dictionary<IVisualElementIEC, IVisualisationIEC> _htVisualisations = new Dictionary<IVisualElementIEC, IVisualisationIEC>();
		private ElementErrorHandling _errorHandling = new ElementErrorHandling();
    private VisualizationErrorCheckManager _interfaceErrorChecks = new VisualizationErrorCheckManager();
    
    private List<IOnlineVarRef> _allOnlineVarRefs = new List<IOnlineVarRef>();
    private List<IOnlineExpression> _allOnlineExpressions = new List<IOnlineExpression>();

    private IInputVariablesChecker _inputVariablesChecker;
    private IVisuStructClientData _currentClientData;
    /// <summary>
    /// -1 means no client is set and turns placeholder replacement off.
    /// </summary>
    private int _iCurrentClientID = -1;
    private const string CURRENTCLIENTID_PLACEHOLDER = "CURRENTCLIENTID";


    private PELTELOR.ElreVia.VisualObject.IVisualObjectSearchAlgorithms2 _visualObjectSearchAlgorithms2;
    private IOnlineVarRefCreateArgumentsFactory _onlineVarRefCreateArgumentsFactory;

    private IVisualizationStyle _visualizationStyle;

    public VisualizationData()
    {
      // The search algorithms are fetched once per instance.
      _visualObjectSearchAlgorithms2 = PluginAccess.ComponentManagerAccess.CachingVisualObjectSearchAlgorithms3;
    }

    internal void AddMapping(IVisualElementIEC visualElementIEC, int iTopLevelPosition)
    {
      // A later position for an already-mapped element is ignored; a null element makes
      // ContainsKey throw ArgumentNullException.
      if (!_htTopLevelPositions.ContainsKey(visualElementIEC))
      {
        _htTopLevelPositions.Add(visualElementIEC, iTopLevelPosition);
      }

    }

    internal void AddMappingId(IVisualElementIEC visualElementIEC, int iId)
    {
      if (!_htIds.ContainsKey(visualElementIEC))
      {
        _htIds.Add(visualElementIEC, iId);
      }

    }

    /// <summary>
    /// Unlike the other mappings, this one checks for null explicitly, replaces an existing entry
    /// and accepts a null visual element.
    /// </summary>
    public void AddMapping(IVisualElementIEC visualElementIEC, IVisualElem visualElem)
    {
      if (visualElementIEC == null)
        throw new ArgumentNullException("visualElementIEC");

      _htVisualElems[visualElementIEC] = visualElem;            
    }
    
    public void AddMapping(IVisualElementIEC visualElementIEC, IVisualisationIEC visualisationIEC)
    {
      if (!_htVisualisations.ContainsKey(visualElementIEC))
      {
        _htVisualisations.Add(visualElementIEC, visualisationIEC);
      }
    }

    /// <summary>
    /// An element with ID 5 and position 2 yields 5. With only position 2 it yields 2, and with
    /// neither, or a null element, it yields -1.
    /// </summary>
    public int GetTopLevelPosition(IVisualElementIEC visualElementIEC)
    {
      int result = -1;
      if (visualElementIEC != null && _htIds.ContainsKey(visualElementIEC))
      {
        result = _htIds[visualElementIEC];
      }
      else if (visualElementIEC != null && _htTopLevelPositions.ContainsKey(visualElementIEC))
      {
        result = _htTopLevelPositions[visualElementIEC];
      }

      return result;
    }

    public IVisualElem GetVisualElem(IVisualElementIEC visualElementIEC)
    {
      IVisualElem result = null;
      if (visualElementIEC != null && _htVisualElems.ContainsKey(visualElementIEC))
      {
        result = _htVisualElems[visualElementIEC];
      }

      return result;
    }

    public IVisualisationIEC GetVisualization(IVisualElementIEC visualElementIEC)
    {
      IVisualisationIEC result = null;
      if (visualElementIEC != null && _htVisualisations.ContainsKey(visualElementIEC))
      {
        result = _htVisualisations[visualElementIEC];
      }

      return result;
    }

    public IInputVariablesChecker InputVariablesChecker
    {
      get { return _inputVariablesChecker; }
      set { _inputVariablesChecker = value; }
    }

    public IVisuStructClientData ClientData
    {
      get { return _currentClientData; }
      set { _currentClientData = value; }
    }

    public string GetErrorMessage(long lErrorCode)
    {
      return _errorHandling.GetErrorMessage(lErrorCode);
    }

    /// <summary>
    /// Despite the getter-style name, this registers the message through ElementErrorHandling and
    /// returns the code it is given.
    /// </summary>
    public long GetErrorCode(string stErrorMessage)
    {
      return _errorHandling.RegisterErrorMessage(stErrorMessage);
    }

    #region IVisualizationData2 Members

    internal IVisualObjectSearchAlgorithms2 SearchPathAlgorithms
    {
      get { return _visualObjectSearchAlgorithms2; }
    }

    public IElementErrorHandling ErrorHandling
    {
      get
      {
        return _errorHandling;
      }
    }

    public IAssignmentTools AssignmentTools
    {
      get
      {
        // Every instance returns the same shared AssignmentTools object.
        return Assignments.AssignmentTools.Instance;
      }
    }

    #endregion

    #region IVisualizationData3 Members

    public VisualizationErrorCheckManager InterfaceErrorChecks
    {
      get { return _interfaceErrorChecks; }
    }

    #endregion

    #region IVisualizationData4

    internal void AddOnlineVarRef(IOnlineVarRef onlineVarRef)
    {
      _allOnlineVarRefs.Add(onlineVarRef);
    }

    internal void AddOnlineExpression(IOnlineExpression onlineExpression)
    {
      _allOnlineExpressions.Add(onlineExpression);
    }

    /// <summary>
    /// Disposes the VisualizationData instance.
    /// </summary>
    public void Dispose()
    {
      // Each Release is wrapped separately so one failing reference does not stop the rest; the
      // list is cleared either way.
      for (int i = 0; i < _allOnlineVarRefs.Count; i++)
      {
        try
        {
          _allOnlineVarRefs[i].Release();
        }
        catch { }
      }
      _allOnlineVarRefs.Clear();

      for (int i = 0; i < _allOnlineExpressions.Count; i++)
      {
        try
        {
          _allOnlineExpressions[i].Release();
        }
        catch { }
      }
      _allOnlineExpressions.Clear();
    }

    #endregion


    public void SetOnlineVarRefCreateArgumentsFactory(IOnlineVarRefCreateArgumentsFactory factory)
    {
      _onlineVarRefCreateArgumentsFactory = factory;
    }

    public IOnlineVarRefCreateArgumentsFactory GetOnlineVarRefCreateArgumentsFactory()
    {
      return _onlineVarRefCreateArgumentsFactory;
    }


    public IVisualizationStyle VisualizationStyle
    {
      get { return _visualizationStyle; }
      set { _visualizationStyle = value; }
    }

    public int CurrentClientID
    {
      get
      {
        return _iCurrentClientID;
      }
      set
      {
        _iCurrentClientID = value;
      }
    }

    /// <summary>
    /// stExpression must not be null. With client ID 3, "arr[CURRENTCLIENTID]" becomes
    /// "arr[INT#3]", and every occurrence is replaced.
    /// </summary>
    public string ReplaceCurrentClientID(string stExpression)
    {
      if (CurrentClientID != -1 && stExpression.Contains(CURRENTCLIENTID_PLACEHOLDER))
      {
        stExpression = stExpression.Replace(CURRENTCLIENTID_PLACEHOLDER, string.Format("INT#{0}", CurrentClientID.ToString() /*int.ToString() so no culture specific format symbols are used*/));
      }

      return stExpression;
    }

    public IOnlineVarRefCreateArguments ReplaceCurrentClientIDInOnlineVarRefCreateArguments(IOnlineVarRefCreateArguments onlineVarRef, Guid gdOnlineApplication)
    {
      IOnlineVarRefCreateArguments result = onlineVarRef;

      // Only the rewritten name and the given application Guid go into the new arguments, with
      // null as the third argument. When nothing changes, the caller gets back the same instance.
      if (CurrentClientID != -1 && onlineVarRef.GetVariableName().Contains(CURRENTCLIENTID_PLACEHOLDER))
      {
        result = new OnlineVarRefCreateArguments(
          onlineVarRef.GetVariableName().Replace(CURRENTCLIENTID_PLACEHOLDER, string.Format("INT#{0}", CurrentClientID.ToString() /*int.ToString() so no culture specific format symbols are used*/)),
          gdOnlineApplication,
          null);
      }
      return result;
    }
  }
}
