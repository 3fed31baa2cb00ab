// Part of the stand-in for the platform: the Project Settings dialog over the workspace object
// (WorkspaceEditor of part 093), as the commands that open it at one page see it.
using System;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.WorkspaceEditor
{
    public interface IWorkspaceEditor : IModalEditorView, PELTELOR.ElreVia.Core.Objects.IEditor
    {
        /// <summary>The option page (TypeGuid of its option editor) shown first.</summary>
        void InitializeSelection(Guid optionEditorGuid);
    }
}
