/*
 * A message-storage entry for recipe management. Its constructors fill in defaults: Error
 * severity, an empty object Guid, the primary project's handle, and zero for the numeric fields
 * except an optional position. Severity is exposed as the enum by casting the base integer. The
 * explicit interface members map IMessage and IMessage2 onto the base class's properties.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.RecipeManObject
{
  internal class RecipeMessage : MessageStorageMessage, IMessage2
  {
    /// <summary>
    /// Text-only form: severity Error, no object Guid, and the handle from ProjectHandleIntern.
    /// </summary>
    public RecipeMessage(string stText) :
      base(ProjectHandleIntern, Guid.Empty, stText, (int)Severity.Error, 0, 0, 0)
    {
    }

    public RecipeMessage(Severity sev, string stText) :
      base(ProjectHandleIntern, Guid.Empty, stText, (int)sev, 0, 0, 0)
    {
    }

    public RecipeMessage(Severity sev, string stText, Guid objGuid) :
      base(ProjectHandleIntern, objGuid, stText, (int)sev, 0, 0, 0)
    {
    }

    public RecipeMessage(Severity sev, string stText, Guid objGuid, int nProjectHandle) :
      base(nProjectHandle, objGuid, stText, (int)sev, 0, 0, 0)
    {
    }

    /// <summary>
    /// Only this overload passes a position; every other overload passes 0 in that slot.
    /// </summary>
    public RecipeMessage(Severity sev, string stText, Guid objGuid, int nProjectHandle, long lPosition) :
      base(nProjectHandle, objGuid, stText, (int)sev, 0, lPosition, 0)
    {
    }


    #region new members

    /// <summary>
    /// Hides the base member with the typed enum, cast from SeverityInt; an integer outside the
    /// enum is cast through unchanged.
    /// </summary>
    public new Severity Severity
    {
      get
      {
        return (Severity)base.SeverityInt;
      }
    }

    #endregion


    #region Helpers

    /// <summary>
    /// Walks from the engine to its projects and then to the primary project, returning -1 if any
    /// link is null, for example when no project is open.
    /// </summary>
    private static int ProjectHandleIntern
    {
      get
      {
        if (SystemInstances.Engine != null && SystemInstances.Engine.Projects != null && SystemInstances.Engine.Projects.PrimaryProject != null)
        {
          return SystemInstances.Engine.Projects.PrimaryProject.Handle;
        }

        return -1;
      }
    }

    #endregion


    #region hide new explicit members
    /// <summary>
    /// These explicit implementations return the inherited values, so callers going through the
    /// interfaces see the same data as callers going through the class.
    /// </summary>
    int IMessage.ProjectHandle
    {
      get
      {
        return ProjectHandle;
      }
    }

    Guid IMessage.ObjectGuid
    {
      get
      {
        return ObjectGuid;
      }
    }

    long IMessage.Position
    {
      get
      {
        return Position;
      }
    }

    short IMessage2.PositionOffset
    {
      get
      {
        return PositionOffset;
      }
    }

    short IMessage.Length
    {
      get
      {
        return Length;
      }
    }

    String IMessage.Text
    {
      get
      {
        return Text;
      }
    }

    #endregion
  }
}
