/*
 * Holds one alarm-management message as a mutable record behind the IMessage interface. It carries
 * the text and severity to show, plus the project handle, object GUID, position, offset within
 * that position and length that locate it. The constructor fills in the text, handle, GUID,
 * position and severity. Every field can later be read or overwritten through its property, with
 * no validation.
 */
using System;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
  sealed class AlarmManagementMessage : IMessage
  {
    int _iProjectHandle;
    long _lPosition;
    short _sPositionOffset;
    short _sLength;
    string _stText;
    Severity _severity;
    Guid _objectGuid = Guid.Empty;

    /// <summary>
    /// PositionOffset and Length are not parameters here, so they stay 0 until a caller assigns
    /// them.
    /// </summary>
    internal AlarmManagementMessage(string stText, int iProjectHandle, Guid gdObject, long lPosition, Severity severity)
    {
      _stText = stText;
      _iProjectHandle = iProjectHandle;
      _objectGuid = gdObject;
      _lPosition = lPosition;
      _severity = severity;
    }

    #region IMessage Members

    public int ProjectHandle
    {
      get
      {
        return _iProjectHandle;
      }
      set
      {
        _iProjectHandle = value;
      }
    }

    public Guid ObjectGuid
    {
      get
      {
        return _objectGuid;
      }
      set
      {
        _objectGuid = value;
      }
    }

    public long Position
    {
      get
      {
        return _lPosition;
      }
      set
      {
        _lPosition = value;
      }
    }

    public short PositionOffset
    {
      get
      {
        return _sPositionOffset;
      }
      set
      {
        _sPositionOffset = value;
      }
    }
    
    public short Length
    {
      get
      {
        return _sLength;
      }
      set
      {
        _sLength = value;
      }
    }

    public string Text
    {
      get
      {
        return _stText;
      }
      set
      {
        _stText = value;
      }
    }

    public Severity Severity
    {
      get
      {
        return _severity;
      }
      set
      {
        _severity = value;
      }
    }

    #endregion
  }
}
