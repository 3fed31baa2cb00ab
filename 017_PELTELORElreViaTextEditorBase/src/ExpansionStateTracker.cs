/*
 * Restores folded regions in editor views when they open, using expansion state stored per editor
 * control in the project options. The constructor waits for all system instances, then for the
 * engine UI, and then subscribes to view opening and closing on the frame. As a result nothing is
 * tracked before the UI is ready, or at all when the frame is not an IFrame4. For each opened view
 * it walks the control tree to key every editor control by a path string and reads the saved state
 * for that key. It collapses the saved lines only if the editor text still hashes to the saved
 * value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.TextEditorBase {
    [SystemInterface("PELTELOR.ElreVia.TextEditorBase.IExpansionStateTracker")]
    [TypeGuid("{10E5EEAD-A6DB-428E-9265-EAF3D85613D3}")]
    public partial class ExpansionStateTracker {

        public ExpansionStateTracker() {
            ComponentManager.Singleton.AllSystemInstancesCreated += new EventHandler(OnAllSystemInstancesCreated);
        }
        
        private void OnAllSystemInstancesCreated(object sender, EventArgs e) {
            SystemInstances.Engine.UIReady += new EngineStateHandler(OnEngineUIReady);
        }

        private void OnEngineUIReady() {
            IFrame4 frame = SystemInstances.Engine.Frame as IFrame4;
            if(frame!=null) {
                frame.ViewOpened += new ViewEventHandler(OnViewOpened);
                frame.ViewClosing += new ViewCancelEventHandler(OnViewClosing);
            }
        }

        private void OnViewOpened(object sender, ViewEventArgs e) {
            Dictionary<string, Control> synEditors = FindSynEdControls(e.View);
            foreach(KeyValuePair<string,Control> wrapper in synEditors) {
                try {
                    string expansionState = ProjectOptionsHelper.GetExpansionState(wrapper.Key);
                    if(expansionState != null) {
                        string[] states = expansionState.Split(';');
                        int expectedHashCode = int.Parse(states[0]);
                        int hashCode = Common.SynEdControl_GetText(wrapper.Value).GetHashCode();
                        if(expectedHashCode == hashCode) { // check that the content has not been changed outside of the editor
                            object buffer = Common.SynEdControl_GetBuffer(wrapper.Value);
                            object foldVisibilityManager = Common.Buffer_GetFoldVisibilityManager(buffer);
                            for(int c = states.Length-1; c >= 1; c--) {
                                int line = int.Parse(states[c]);
                                Common.FoldVisibilityManager_CollapseFold(foldVisibilityManager, line);
                            }
                        }
                    }
                } catch {
                    ProjectOptionsHelper.RemoveExpansionState(wrapper.Key);
                }
            }
        }        
        
        private Dictionary<string, Control> FindSynEdControls(IView view) {
            Dictionary<string, Control> result = new Dictionary<string, Control>();
            IEditorView editorView = view as IEditorView;
            if(editorView != null && editorView.Editor!=null) {
                // The persistence string for the SynEdControl consists of the object id of the editor and the child control numbers from the editor form to the SynEd
                List<string> persistenceString = new List<string>();
                persistenceString.Add(editorView.Editor.ObjectGuid.ToString());
                CollectSynEdControls(view.Control, persistenceString, result);
            }
            return result;
        }
        
        /// <summary>
        /// Builds the key depth-first: each child index is pushed before recursing and popped
        /// after, so the list always holds the path from the view control to the current one, for
        /// example guid;0;2. Recursion stops at an editor control, so controls nested inside one
        /// are not searched.
        /// </summary>
        private void CollectSynEdControls(Control control, List<string> persistenceString, Dictionary<string, Control> result) {
            if(control.GetType().FullName == "PELTELOR.ElreVia.Controls.Controls.SynEdControl") {
                string res = String.Join(";", persistenceString.ToArray());
                result[res] = control;
            } else {
                for(int i=0; i<control.Controls.Count; i++) {
                    persistenceString.Add(i.ToString(CultureInfo.InvariantCulture));
                    CollectSynEdControls(control.Controls[i], persistenceString, result);
                    persistenceString.RemoveAt(persistenceString.Count-1);
                }
            }
        }
        
    }
}
