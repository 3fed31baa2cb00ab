// Part of the stand-in for the platform: the service that lets the user add an object (the "Add
// object" dialog, implemented by ObjectCommands).
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Objects
{
    /// <summary>Whether objects of the type may be offered.</summary>
    public delegate bool ValidObjectTypeDelegate(Type objectType);

    public interface IAddObjectService
    {
        /// <summary>The object added by the last Invoke, or Guid.Empty.</summary>
        Guid ObjectGuid { get; }
        DialogResult Invoke(string stDialogTitle, Guid parentObjectGuid, string stDefaultName, ValidObjectTypeDelegate filter, bool bOpenEditor);
    }

    public interface IAddObjectService2 : IAddObjectService
    {
        DialogResult Invoke(string stDialogTitle, ISVNode parentSVNode, string stDefaultName, ValidObjectTypeDelegate filter, bool bOpenEditor);
    }
}
