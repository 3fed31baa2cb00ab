// Part of the stand-in for the platform: the engine's editor manager; it keeps the editors that were
// added until they are closed, and reloads an editor whose object another one (or a command) changed.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Engine
{
    public class EditorManager : IEditorManager
    {
        private readonly List<IEditor> _editors = new List<IEditor>();
        private IObjectManager _objectManager;

        public IEditor[] GetEditors()
        {
            return _editors.ToArray();
        }

        public IEditor[] GetEditors(int nProjectHandle, Guid objectGuid)
        {
            return _editors.Where(e => e.ProjectHandle == nProjectHandle && e.ObjectGuid == objectGuid).ToArray();
        }

        public void AddEditor(IEditor editor)
        {
            if (editor == null)
                throw new ArgumentNullException("editor");
            if (!_editors.Contains(editor))
                _editors.Add(editor);
            if (_objectManager == null && SystemInstances.ObjectMgr != null)
            {
                _objectManager = SystemInstances.ObjectMgr;
                _objectManager.ObjectModified += OnObjectModified;
                _objectManager.ObjectModificationRequested += OnObjectModificationRequested;
            }
        }

        /// <summary>An editor holds its object to modify until it is saved: a request of another for that object (118's Add
        /// Object adding an action under the POU that its editor holds) has the editor hand in its changes first.</summary>
        private void OnObjectModificationRequested(object sender, ObjectCancelEventArgs e)
        {
            foreach (IEditor editor in GetEditors(e.ProjectHandle, e.ObjectGuid))
            {
                IMetaObject held = editor.GetObjectToRead();
                if (held != null && _objectManager.IsObjectToModify(held))
                    SaveEditor(editor, true);
            }
        }

        /// <summary>The editors of the object, but the one that changed it, show it anew.</summary>
        private void OnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            foreach (IEditor editor in GetEditors(e.ProjectHandle, e.ObjectGuid))
            {
                if (editor != e.Editor)
                    editor.Reload();
            }
        }

        public void SaveEditor(IEditor editor, bool bCommit)
        {
            editor.Save(bCommit);
        }

        public void SaveAllEditors(bool bCommit)
        {
            foreach (IEditor editor in _editors.ToArray())
                editor.Save(bCommit);
        }

        public void CloseEditor(IEditor editor)
        {
            _editors.Remove(editor);
        }
    }
}
