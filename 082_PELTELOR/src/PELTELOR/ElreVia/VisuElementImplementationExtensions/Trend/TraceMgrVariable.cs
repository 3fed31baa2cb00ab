/*
 * Keeps a separate copy of one traced variable's display settings: name, graph colour and type,
 * and the minimum and maximum warning areas with their colours and on/off switches. The
 * constructor copies them from a VisualElem.ITraceMgrVariable. The Get and Is methods read them,
 * and the write-only properties replace them, each touching only its own field. The IGlobalContext
 * arguments are ignored.
 */
using System;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trend
{
  internal sealed class TraceMgrVariable : ITraceMgrVariable2, ITraceMgrVariable
  {
    /// <summary>
    /// Graph type is the only value converted here; it is narrowed to Int16 to match GetGraphType.
    /// </summary>
    internal TraceMgrVariable(VisualElem.ITraceMgrVariable traceMgrVariable)
    {
      _iGraphColor = traceMgrVariable.GraphColor;
      _sGraphType = (Int16)traceMgrVariable.GraphType;
      _fMinWarningArea = traceMgrVariable.MinWarningArea;
      _iMinColor = traceMgrVariable.MinColor;
      _bActivateMinWarning = traceMgrVariable.ActivateMinWarning;
      _fMaxWarningArea = traceMgrVariable.MaxWarningArea;
      _iMaxColor = traceMgrVariable.MaxColor;
      _bActivateMaxWarning = traceMgrVariable.ActivateMaxWarning;
      _stVariableName = traceMgrVariable.VariableName;
    }

    #region ITraceMgrVariable2 Members

    public Int32 GetGraphColor(IGlobalContext globalContext)
    {
      return _iGraphColor;
    }

    public Int16 GetGraphType(IGlobalContext globalContext)
    {
      return _sGraphType;
    }

    public Single GetMinWarningArea(IGlobalContext globalContext)
    {
      return _fMinWarningArea;
    }

    public Int32 GetMinColor(IGlobalContext globalContext)
    {
      return _iMinColor;
    }

    /// <summary>
    /// Returns only the stored flag; GetMinWarningArea and GetMinColor return their values whether
    /// this flag is set or not.
    /// </summary>
    public Boolean IsActivateMinWarning(IGlobalContext globalContext)
    {
      return _bActivateMinWarning;
    }

    public Single GetMaxWarningArea(IGlobalContext globalContext)
    {
      return _fMaxWarningArea;
    }

    public Int32 GetMaxColor(IGlobalContext globalContext)
    {
      return _iMaxColor;
    }

    public Boolean IsActivateMaxWarning(IGlobalContext globalContext)
    {
      return _bActivateMaxWarning;
    }

    public String GetVariableName(IGlobalContext globalContext)
    {
      return _stVariableName;
    }

    #endregion
    #region ITraceMgrVariable2 Properties

    /// <summary>
    /// These properties have setters only, and their values are read back through the matching Get
    /// or Is method, for example GetVariableName for this one.
    /// </summary>
    public String VariableName
    {
      set
      {
        _stVariableName = value;
      }
    }

    public Int32 GraphColor
    {
      set
      {
        _iGraphColor = value;
      }
    }

    /// <summary>
    /// Stores the enum's numeric value as Int16, so GetGraphType returns that number rather than an
    /// EGraphType value.
    /// </summary>
    public VisualElem.EGraphType GraphType
    {
      set
      {
        _sGraphType = (Int16)value;
      }
    }

    public Boolean ActivateMinWarning
    {
      set
      {
        _bActivateMinWarning = value;
      }
    }

    public Boolean ActivateMaxWarning
    {
      set
      {
        _bActivateMaxWarning = value;
      }
    }

    public Single MinWarningArea
    {
      set
      {
        _fMinWarningArea = value;
      }
    }

    public Single MaxWarningArea
    {
      set
      {
        _fMaxWarningArea = value;
      }
    }

    public Int32 MinColor
    {
      set
      {
        _iMinColor = value;
      }
    }

    public Int32 MaxColor
    {
      set
      {
        _iMaxColor = value;
      }
    }

    #endregion

    private Int32 _iGraphColor;
    /// <summary>
    /// Holds the graph type as a number, written both by the constructor and by the GraphType
    /// property.
    /// </summary>
    private Int16 _sGraphType;
    private Single _fMinWarningArea;
    private Int32 _iMinColor;
    private Boolean _bActivateMinWarning;
    private Single _fMaxWarningArea;
    private Int32 _iMaxColor;
    private Boolean _bActivateMaxWarning;
    private String _stVariableName;
  }
}
