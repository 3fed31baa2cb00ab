/*
 * Turns the variable expressions of visual elements into online variables and keeps two maps of
 * them: one of every registered variable, and one listing the variables per owning element.
 * Initialize must run before RegisterVariable, because registration reads the VisualizationData
 * and application Guid stored there. RegisterVariable resolves visualization parameters, applies
 * an optional preprocessor and then picks a constant, a local parameter variable or an
 * OnlineVariable. Writes either wait in a queue from AddVariableToWrite until WriteVariables()
 * sends them, or are sent at once by WriteVariables(array), which drops local visualization
 * references. Visibility changes suspend or resume the OnlineVariables of one visualization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisuGenerated.Visualisation;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisuGenerated.Messages;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;

namespace PELTELOR.ElreVia.VisuGenerated.Online
{
  [TypeGuid("{273BA86B-9D3D-4b17-AD3B-7B5EDB45B102}")]
  public sealed class OnlineManager : IVisuOnlineManager, IVisuOnlineManagerInitialized, IIntegratedVisuOnlineManager
  {
    private Guid _gdOnlineApplication = Guid.Empty;
  	private VisualizationData _visualizationData;

    /// <summary>
    /// Used as a set: only key presence matters and every value stored is null.
    /// </summary>
    private Dictionary<IVisuOnlineVariable, object> _htVariables                       = new Dictionary<IVisuOnlineVariable,object>();
  	/// <summary>
  	/// Per-element lists can hold the same variable more than once, because RegisterVariable
  	/// appends without checking.
  	/// </summary>
  	private Dictionary<IVisualElementIEC, List<IVisuOnlineVariable>> _htElementVariables = new Dictionary<IVisualElementIEC,List<IVisuOnlineVariable>>();
  	/// <summary>
  	/// Pending writes, appended by AddVariableToWrite and emptied only by a successful
  	/// WriteVariables().
  	/// </summary>
  	private List<IOnlineVarRef> _variablesToWrite                                      = new List<IOnlineVarRef>();

    private IVisuMessageManager _messageManager;
    private IVariablePreprocessor2 _variablePreprocessor2;

    #region IVisuOnlineManager Members

    public IVisuOnlineVariable RegisterVariable(IVisualElementIEC owningElement, string stInstancePath, IGlobalContext globalContext)
    {
      // Needs Initialize to have stored the visualization data and the data to hold a factory set
      // through SetOnlineVarRefCreateArgumentsFactory.
      IOnlineVarRefCreateArguments args = _visualizationData.GetOnlineVarRefCreateArgumentsFactory().CreateInstance(stInstancePath);

      object value = null;
      IVisualisationIEC vis = null;
      VisualisationParameterType parameterType = VisualisationParameterType.None;
      if (owningElement != null)
      {
        vis = _visualizationData.GetVisualization(owningElement);
        IVisualisationIECParameterAccess3 parameterAccess = vis as IVisualisationIECParameterAccess3;
        if (parameterAccess != null)
        {
          // ResolveParameters may rewrite args and reports the parameter kind. Without this
          // interface or an owning element, the kind stays None and the default branch runs.
          args = parameterAccess.ResolveParameters(args, out parameterType);
        }
      }

      if (_variablePreprocessor2 != null)
      {
        // Preprocessing runs after parameter resolution, so it sees the resolved expression.
        args = _variablePreprocessor2.PreprocessVariableExpression(args);
      }

      IVisuOnlineVariable result = null;

      // The constant test uses the raw stInstancePath rather than the resolved args. A literal
      // therefore becomes an OnlineConstant whatever parameters exist.
      bool bIsConstant = ConstantChecker.IsConstant(stInstancePath, out value);
      if (bIsConstant)
      {
        OnlineConstant onlConst = new OnlineConstant(value);
        result = onlConst;
      }
      else
      {
        if (PrereleaseChecks.IsPrerelease)
        {
          // In prerelease builds, a non-empty path without an owning element raises an assertion.
          Utilities.Assert(owningElement != null || String.IsNullOrEmpty(stInstancePath), string.Format("No owning element for registering variable <{0}> passed", stInstancePath));
        }

        long lToplevelPosition = 0;
        // This is -1 for a null or unmapped element. An element mapped to ID 7 gives element
        // number 7, and Position is read straight after setting it.
        int iTopLevelPosition = _visualizationData.GetTopLevelPosition(owningElement);
        PELTELOR.ElreVia.VisualObject.IVisualSourcePosition2 visualPositionInfo = PELTELOR.ElreVia.VisuGenerated.PluginAccess.ComponentManagerAccess.VisualSourcePosition2;
        visualPositionInfo.SetElementNumber((short)iTopLevelPosition);
        lToplevelPosition = visualPositionInfo.Position;
        IVisualisationIECParameterAccess3 visualisationIECParameterAccess = null;
        if (vis != null)
        {
          visualisationIECParameterAccess = vis as IVisualisationIECParameterAccess3;
        }
        // Visualisation parameters get an OnlineVariable with the final flag true, local
        // parameters reuse the variable owned by the visualization's parameter set, and everything
        // else gets an OnlineVariable with the flag false.
        switch (parameterType)
        {
          case VisualisationParameterType.Visualisation:
            result = new OnlineVariable(_gdOnlineApplication, args, owningElement, vis, lToplevelPosition, _visualizationData, this, _messageManager, true);
            break;
          case VisualisationParameterType.Local:
            Debug.Assert(visualisationIECParameterAccess != null); // should therefore be not null
            // Relies on ResolveParameters having reported Local only for a visualization that
            // implements IVisualisationIECParameterAccess3.
            result = visualisationIECParameterAccess.VisualisationParameters.GetVariable(args);
            break;
          default:
            result = new OnlineVariable(_gdOnlineApplication, args, owningElement, vis, lToplevelPosition, _visualizationData, this, _messageManager, false);
            break;
        }

      }

      // The guard keeps Add from throwing when the same instance comes back again, such as a
      // shared local parameter variable.
      if (!_htVariables.ContainsKey(result))
      {
        _htVariables.Add(result, null);
      }
      //#3550 only for single variables no element exists
      if (owningElement != null)
      {
        List<IVisuOnlineVariable> varInList;
        // An element gets its list on its first registration that has an owner; ownerless
        // registrations appear only in _htVariables.
        if (!_htElementVariables.TryGetValue(owningElement, out varInList))
        {
          varInList = new List<IVisuOnlineVariable>();
          _htElementVariables.Add(owningElement, varInList);
        }
        varInList.Add(result);	
      }

      return result;
    }


    /// <summary>
    /// Stores the application Guid and message manager used by later registrations and writes.
    /// </summary>
    public void Initialize(Guid gdOnlineApplication, IGeneratedVisualizationInstance instance, IVisuMessageManager messageManager)
    {
      _gdOnlineApplication = gdOnlineApplication;
      _messageManager = messageManager;
      IVisualizationData data = instance.VisualizationData;

      if (data != null && data is VisualizationData)
      {
        _visualizationData = (VisualizationData)data;
      }
      else
      {
        // When the data is not a VisualizationData, the field keeps its previous value, which is
        // null on a first call.
        Utilities.Assert(false, "IGeneratedVisualizationInstance.VisualizationData is no VisualizationData instance");
      }
    }

    public void WriteVariables()
    {
      if (0 < _variablesToWrite.Count)
      {
        // The queue is copied before sending and cleared afterwards, so if the send throws, the
        // queued entries stay for the next call.
        IOnlineVarRef[] variablesToWrite = _variablesToWrite.ToArray();
        OnlineManagerAccess.WriteVariables(_gdOnlineApplication, variablesToWrite);
        _variablesToWrite.Clear();
      }
    }

    /// <summary>
    /// Clears both variable maps; queued writes are left in place.
    /// </summary>
    public void Dispose()
    {
      _htVariables.Clear();
      _htElementVariables.Clear();
    }

    public IVariablePreprocessor VariablePreprocessor
    {
      // A preprocessor that does not implement IVariablePreprocessor2 stores null, which turns
      // preprocessing off.
      set { _variablePreprocessor2 = value as IVariablePreprocessor2; }
    }

    #endregion

    #region IVisuOnlineManager2 Members

    public void RemoveVariable(IVisuOnlineVariable variable)
    {
      Debug.Assert(variable != null);

      // Empty keys are collected first because removing dictionary entries during the foreach
      // would throw.
      List<IVisualElementIEC> removeElements = new List<IVisualElementIEC>();
      foreach (KeyValuePair<IVisualElementIEC, List<IVisuOnlineVariable>> kvp in _htElementVariables)
      {
        List<IVisuOnlineVariable> varInList = kvp.Value;
        // Interface == compares references, so every occurrence of this exact instance is removed
        // from every element's list.
        varInList.RemoveAll(varInList2 => varInList2 == variable);

        // In this case the list is empty and contains no element anymore => remove this element from mapping.
        if (varInList.Count == 0)
        {
          removeElements.Add(kvp.Key);
        }

      }

      foreach (IVisualElementIEC visualElementIEC in removeElements)
      {
        _htElementVariables.Remove(visualElementIEC);
      }

      // Removing an unknown variable just returns false.
      _htVariables.Remove(variable);
    }

    #endregion

    /// <summary>
    /// Adds the specified variable to a variable list.
    /// All variables in this list will be written to the CE device all at once.
    /// Adding a variable to the list does not immediately write the variable to the CE device.
    /// Call WriteVariables(), to write all variables in the list at once.
    /// </summary>
    /// <param name="onlineVarRef">The variable that should be written to the CE device during the next call to WriteVariables.</param>
    internal void AddVariableToWrite(IOnlineVarRef onlineVarRef)
    {
      // There is no duplicate check, so a reference added twice is sent twice.
      _variablesToWrite.Add(onlineVarRef);
    }

    internal IEnumerable<IVisuOnlineVariable> GetVariables(IVisualElementIEC owningElement)
    {
      List<IVisuOnlineVariable> lst;
      // Returns null, not an empty sequence, for an element that has no registered variables.
      _htElementVariables.TryGetValue(owningElement, out lst);
      return lst;
    }

    internal void OnVisuVisibilityChanged(IVisualisationIEC visualization, bool bVisible, IGlobalContext globalContext)
    {
      OnlineVariable onlineVar = null;
      IVisualisationIEC visu = null;
      // Constants and local parameter variables are not OnlineVariables and are skipped; only
      // variables whose visualization equals the given one are switched.
      foreach (var variable in _htVariables.Keys)
      {
        onlineVar = variable as OnlineVariable;
      
        if(onlineVar!=null)
        {
          visu = onlineVar.Visualization as IVisualisationIEC;
          
          if(visu!=null && visu.Equals(visualization))
          {
            if (bVisible)
              onlineVar.Resume(globalContext);
            else
              onlineVar.Suspend(globalContext);
          }
        }
      }
    }

    #region IIntegratedVisuOnlineManager Members

    public void WriteVariable(IOnlineVarRef variable)
    {
      // The single reference passes through the same filter as the array overload.
      WriteVariables(new IOnlineVarRef[] { variable });
    }

    /// <summary>
    /// Sends straight to the device and bypasses the _variablesToWrite queue.
    /// </summary>
    public void WriteVariables(IOnlineVarRef[] variables)
    {
      //#3700 do not write write-variables to the device
      if(variables!=null && 0 < variables.Length)
      {
        List<IOnlineVarRef> toWrite = new List<IOnlineVarRef>();
        for (int i = 0; i < variables.Length; i++)
        {
          // Local visualization references are skipped. For [a, local, b] only [a, b] is sent, and
          // for [local] nothing is sent.
          if (!(variables[i] is LocalVar.LocalVisualizationVarRef))
          {
            toWrite.Add(variables[i]);
          }

        }
        if (0 < toWrite.Count)
        {
          variables = toWrite.ToArray();
          OnlineManagerAccess.WriteVariables(_gdOnlineApplication, variables);
        }
      }
    }

    #endregion

  }
}
