/*
 * Holds the settings shared by alarm storage objects: a subdirectory name, a file limit and a
 * circular-buffer flag, each persisted under a named key and exposed through plain get/set
 * properties. Derived types supply the namespace GUID, and Copy transfers all three settings from
 * one instance to another.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
  using System;
  using PELTELOR.ElreVia.Core;
  using PELTELOR.ElreVia.Core.Objects;
  using PELTELOR.ElreVia.RuntimeStorage;

  internal abstract class AbstractAlarmStorageObject : AlarmConfigurationChildObject, IDatabaseFileAlarmStorageObject
  {
    [DefaultSerialization("Limit")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    [StorageVersion("3.4.3.0")]
    protected IFileLimit _fileLimit = new NoLimit();

    [DefaultSerialization("SubDirectory")]
    [StorageVersion("3.4.3.0")]
    [DefaultDuplication(DuplicationMethod.Shallow)]
    protected string _stSubDirectory;

    [DefaultSerialization("CircularBuffer")]
    [StorageVersion("3.4.3.0")]
    [DefaultDuplication(DuplicationMethod.Shallow)]
    protected bool _bCircularBuffer;

    public abstract Guid Namespace { get; }

    public string SubDirectory 
    { 
      get 
      { 
        return _stSubDirectory; 
      }
      set 
      { 
        _stSubDirectory = value; 
      } 
    }

    public IFileLimit FileLimit
    {
      get
      {
        return _fileLimit;
      }

      set
      {
        _fileLimit = value;
      }
    }

    public bool CircularBuffer
    {
      get
      {
        return _bCircularBuffer;
      }

      set
      {
        _bCircularBuffer = value;
      }
    }

    /// <summary>
    /// Assigns the fields directly, so target ends up referring to the same IFileLimit instance as
    /// source rather than to a duplicate of it.
    /// </summary>
    protected void Copy(AbstractAlarmStorageObject source, AbstractAlarmStorageObject target)
    {
      target._stSubDirectory = source._stSubDirectory;
      target._fileLimit = source._fileLimit;
      target._bCircularBuffer = source._bCircularBuffer;
    }
  }
}
