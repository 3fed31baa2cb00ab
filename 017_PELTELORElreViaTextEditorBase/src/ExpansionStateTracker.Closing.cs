using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.TextEditorBase {
    public partial class ExpansionStateTracker {

        /// <summary>
        /// Stores the collapsed folds of each editor in the closing view as "hash;line;line...",
        /// the hash of the editor's text first, which OnViewOpened reads back. An editor without
        /// collapsed folds has its entry removed.
        /// </summary>
        private void OnViewClosing(object sender, ViewCancelEventArgs e) {
            Dictionary<string, Control> synEditors = FindSynEdControls(e.View);
            foreach(KeyValuePair<string,Control> wrapper in synEditors) {
                try {
                    object buffer = Common.SynEdControl_GetBuffer(wrapper.Value);
                    object offsetManager = Common.Buffer_GetOffsetManager(buffer);
                    List<string> states = new List<string>();
                    states.Add(Common.SynEdControl_GetText(wrapper.Value).GetHashCode().ToString(CultureInfo.InvariantCulture));
                    int lineCount = Common.Buffer_GetLineCount(buffer);
                    for(int line = 0; line < lineCount; line++) {
                        if(Common.OffsetManager_IsExplicitlyCollapsed(offsetManager, line)) {
                            states.Add(line.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                    if(states.Count > 1) {
                        ProjectOptionsHelper.StoreExpansionState(wrapper.Key, String.Join(";", states.ToArray()));
                    } else {
                        ProjectOptionsHelper.RemoveExpansionState(wrapper.Key);
                    }
                } catch {
                    ProjectOptionsHelper.RemoveExpansionState(wrapper.Key);
                }
            }
        }
    }
}
