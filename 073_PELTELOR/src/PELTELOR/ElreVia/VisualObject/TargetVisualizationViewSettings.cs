using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace  PELTELOR.ElreVia.VisualObject
{
  /// <summary>
  /// Persisted display settings of a target visualization client. VisuTaskCycleTime and
  /// VisuTaskPriority carry no serialization attributes and start at -1.
  /// </summary>
  [StorageVersion("3.3.0.0")]
  [TypeGuid("{CB5403EC-4E3B-4965-9BE8-913E6068F7CB}")]
  public class TargetVisualizationViewSettings : GenericObject2, ITargetVisualizationViewSettings3
  {
    /// <summary>
    /// Property name of the default start picture when instantiating a new visualization.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("StartVisu")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    private string _stStartVisu = String.Empty;

    /// <summary>
    /// Property name of the HTM file name with the IEC visualization definitions. Relative path of the HTM-file is only valid until export!!!! 
    /// Not all services return absolute paths!!! 
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("HtmFileName")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    private string _stHtmFileName;

    /// <summary>
    /// Property name of updaterate (ms).
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("UpdateRate")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    private int _nUpdateRate = 200;

    /// <summary>
    /// Property name of the communication buffer size.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("CommBufferSize")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    private int _nCommBufferSize = 50000;

    /// <summary>
    /// Property name of the client BestFit flag.
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("BestFit")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    private bool _bBestFit;

    /// <summary>
    /// Property name of the client sizing mode
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("ClientSizeMode")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    private VisualClientSizeMode _dwClientSizeMode;

    /// <summary>
    /// Property name of the client size X property
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("ClientSizeX")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    private int _iClientSizeX = 2000;

    /// <summary>
    /// Property name of the client size Y property
    /// </summary>
    [StorageVersion("3.3.0.0")]
    [DefaultSerialization("ClientSizeY")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    private int _iClientSizeY = 2000;


    /// <summary>
    /// Data stored without this field loads as Mouse, the same value the initializer gives a new
    /// instance.
    /// </summary>
    [StorageDefaultValue(eDefaultInputSetting.Mouse)]
    [StorageVersion("3.5.4.0")]
    [DefaultSerialization("ClientOperationType")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    private eDefaultInputSetting _ClientOperationType = eDefaultInputSetting.Mouse;

    /// <summary>
    /// Property name of the client antialiasing
    /// </summary>
    [StorageVersion("3.4.1.0")]
    [DefaultSerialization("Antialiasing")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    private bool _bAntialiasing;

    /// <summary>
    /// The visu task for the client.
    /// </summary>
    private int _iVisuTaskCycleTime = -1;
  
    /// <summary>
    /// The visu task priority for the client.
    /// </summary>
    private int _iVisuTaskPriority = -1;

    /// <summary>
    /// Returns the GUID of this property.
    /// </summary>
    public static Guid Guid
    {
      get
      {
        return ((TypeGuidAttribute)typeof(TargetVisualizationViewSettings).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
      }
    }

    /// <summary>
    /// Property access for the start visu
    /// </summary>
    public string StartVisu
    {
      get
      {
        return _stStartVisu;
      }
      set
      {
        _stStartVisu = value;
      }
    }

    /// <summary>
    /// Relative path of the HTM-file is only valid until export!!!! Not all services return absolute paths!!! 
    /// </summary>
    public string HtmFileName
    {
      // Null on a new instance, unlike StartVisu, which starts empty.
      get
      {
        return _stHtmFileName;
      }
      set
      {
        _stHtmFileName = value;
      }
    }

    /// <summary>
    /// Property access for the updaterate
    /// </summary>
    public int UpdateRate
    {
      // In milliseconds. Defaults to 200 until the factory applies the device default. No range
      // check on set.
      get
      {
        return _nUpdateRate;
      }
      set
      {
        _nUpdateRate = value;
      }
    }
    
    /// <summary>
    /// Property access for the channel buffer size
    /// </summary>
    public int CommBufferSize
    {
      // Defaults to 50000. No range check on set.
      get
      {
        return _nCommBufferSize;
      }
      set
      {
        _nCommBufferSize = value;
      }
    }

    /// <summary>
    /// Property access for the client best fit mode
    /// </summary>
    public bool BestFit
    {
      get
      {
        return _bBestFit;
      }
      set
      {
        _bBestFit = value;
      }
    }

    /// <summary>
    /// Property access for the client sizing mode
    /// </summary>
    public VisualClientSizeMode ClientSizeMode
    {
      get
      {
        return _dwClientSizeMode;
      }
      set
      {
        _dwClientSizeMode = value;
      }
    }

    /// <summary>
    /// Property access for the client size
    /// </summary>
    public System.Drawing.Size ClientSize
    {
      // Stored as two ints, default 2000 x 2000. Size is a struct, so changing a returned value
      // does not change these settings.
      get
      {
        return new System.Drawing.Size(_iClientSizeX, _iClientSizeY);
      }
      set
      {
        _iClientSizeX = value.Width;
        _iClientSizeY = value.Height;
      }
    }

    /// <summary>
    /// Property access for the client visu task cycle times
    /// </summary>
    public int VisuTaskCycleTime
    {
      // -1 on a new instance.
      get
      {
        return _iVisuTaskCycleTime;
      }
      set
      {
        _iVisuTaskCycleTime = value;
      }
    }

    /// <summary>
    /// Property access for the client visu task priority
    /// </summary>
    public int VisuTaskPriority
    {
      get
      {
        return _iVisuTaskPriority;
      }
      set
      {
        _iVisuTaskPriority = value;
      }
    }

    /// <summary>
    /// Property access for the client antialiasing
    /// </summary>
    public bool AntiAliasing
    {
      // False on a new instance until the factory applies the device default.
      get
      {
        return _bAntialiasing;
      }
      set
      {
        _bAntialiasing = value;
      }
    }

    public eDefaultInputSetting ClientOperationType { get {return _ClientOperationType;} set {_ClientOperationType = value;} }
  }

}
