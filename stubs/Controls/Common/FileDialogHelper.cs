// Part of the stand-in for the platform: keeps the folder and file name of a file dialog, keyed by a
// Guid of the caller, from one use of the dialog to the next (in memory, for this run).
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Common
{
    public static class FileDialogHelper
    {
        private static readonly Dictionary<Guid, string> s_states = new Dictionary<Guid, string>();

        public static void RestoreState(FileDialog dialog, Guid stateGuid)
        {
            string stFileName;
            if (dialog == null || !s_states.TryGetValue(stateGuid, out stFileName))
                return;
            dialog.InitialDirectory = Path.GetDirectoryName(stFileName);
            dialog.FileName = Path.GetFileName(stFileName);
        }

        public static void StoreState(FileDialog dialog, Guid stateGuid)
        {
            if (dialog != null && !string.IsNullOrEmpty(dialog.FileName))
                s_states[stateGuid] = dialog.FileName;
        }
    }
}
