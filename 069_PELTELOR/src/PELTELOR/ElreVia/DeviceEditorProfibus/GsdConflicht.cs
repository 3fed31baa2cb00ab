/*
 * Supplies the "GSD File" message category, shared through one lazily created instance, and
 * GsdFileMessage, the IMessage that ErrorLog stores under it. A message carries only its text, a
 * severity and an optional object GUID. Its project handle is fixed at -1 and its position, offset
 * and length at 0, so it points to no location in a project.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
  [TypeGuid("{D6FD5797-FED4-494b-8146-1DD8CD1ABFFF}")]
  public class GsdFileMessageCategory : IMessageCategory
  {
    static GsdFileMessageCategory s_instance;
    /// <summary>
    /// Created on first access, so every GSD message is added and cleared under this one object.
    /// </summary>
    public static GsdFileMessageCategory Instance
    {
      get
      {
        if (s_instance == null)
          s_instance = new GsdFileMessageCategory();
        return s_instance;
      }
    }

    #region IMessageCategory Members

    public string Text
    {
      get { return "GSD File"; }
    }


    public System.Drawing.Icon Icon
    {
      get { return null; }
    }

    #endregion
  }

  public class GsdFileMessage : IMessage
  {

    string _stMessage;
    Severity _severity;
    /// <summary>
    /// Stays Guid.Empty unless the three-argument constructor is used.
    /// </summary>
    Guid _objectGuid = Guid.Empty;

    public GsdFileMessage(string stMessage, Severity severity)
    {
      _stMessage = stMessage;
      _severity = severity;
    }

    public GsdFileMessage(string stMessage, Severity severity, Guid objectGuid)
    {
      _stMessage = stMessage;
      _severity = severity;
      _objectGuid = objectGuid;
    }

    #region IMessage Members

    public int ProjectHandle
    {
      get { return -1; }
    }

    public Guid ObjectGuid
    {
      get { return _objectGuid; }
    }

    public long Position
    {
      get { return 0; }
    }

    public short PositionOffset
    {
      get { return 0; }
    }

    public short Length
    {
      get { return 0; }
    }

    public string Text
    {
      get { return _stMessage; }
    }


    public Severity Severity
    {
      get { return _severity; }
    }

    #endregion
  }


}
