// Part of the stand-in for the platform: an editor of one object of a project (IEditor) and the
// engine's editor manager (SystemInstances.Engine.EditorManager) that knows the open editors; the
// stand-in is PELTELOR.ElreVia.Core.Engine.EditorManager. The parts name IEditor Core.Objects.IEditor.
using System;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IEditor
    {
        Guid ObjectGuid { get; }

        int ProjectHandle { get; }

        void SetObject(int nProjectHandle, Guid objectGuid);

        IMetaObject GetObjectToRead();

        IMetaObject GetObjectToModify();

        /// <summary>Writes the editor's changes to the object; with bCommit, as a committed change.</summary>
        void Save(bool bCommit);

        /// <summary>Shows the object again as it is stored now.</summary>
        void Reload();
    }
}

namespace PELTELOR.ElreVia.Core
{
    public interface IEditorManager
    {
        /// <summary>Every open editor.</summary>
        IEditor[] GetEditors();

        /// <summary>The open editors of one object (an empty array where there is none).</summary>
        IEditor[] GetEditors(int nProjectHandle, Guid objectGuid);

        void AddEditor(IEditor editor);

        void SaveEditor(IEditor editor, bool bCommit);

        void SaveAllEditors(bool bCommit);

        void CloseEditor(IEditor editor);
    }
}
