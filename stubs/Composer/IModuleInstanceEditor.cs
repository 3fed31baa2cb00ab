// Part of the stand-in for the platform: the application composer's editor of a module instance
// (a view of the object) and the sub-editors (tabs) that extensions put into it through their
// IModuleInstanceSubeditorFactory.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Composer
{
    /// <summary>The instance shown by the editor; bToModify: opened for modification.</summary>
    public delegate IModuleInstance GetModuleInstanceObj(bool bToModify);

    /// <summary>The top-level instances of the editor's project.</summary>
    public delegate IList<IModuleInstance> GetToplevelInstances();

    public interface IModuleInstanceEditor : IEditorView
    {
        /// <summary>The factory of the sub-editor (tab) shown now.</summary>
        IModuleInstanceSubeditorFactory SelectedEditorFactory { get; }

        /// <summary>The sub-editor (tab) shown now.</summary>
        IModuleInstanceSubeditor SelectedEditor { get; }
    }

    /// <summary>A tab of the module instance editor.</summary>
    public interface IModuleInstanceSubeditor
    {
        Control Control { get; }

        /// <summary>Shows the instance as it is stored now.</summary>
        void Reload(GetModuleInstanceObj getObj, GetToplevelInstances getToplevel);

        bool CanExecuteStandardCommand(Guid commandGuid);

        void ExecuteStandardCommand(Guid commandGuid);

        void Select(uint uiPosition, int nLength);

        void GetSelection(out uint uiPosition, out int nLength);
    }

    public interface IModuleInstanceSubeditorFactory2 : IModuleInstanceSubeditorFactory
    {
        IModuleInstanceSubeditor Create(IModuleInstanceEditor mie);
    }
}
