// Part of the stand-in for the platform: the frame's keyboard shortcut configuration.
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IShortcutConfiguration
    {
        void AssignShortcut(Guid commandGuid, Shortcut shortcut);
        void UnassignShortcut(Guid commandGuid, Shortcut shortcut);
        Shortcut[] GetShortcuts(Guid commandGuid);
    }
}
