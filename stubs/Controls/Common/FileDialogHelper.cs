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

        /// <summary>Writes the kept files to the stream (a program keeps them in its options).</summary>
        public static void SaveStatesToStream(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(s_states.Count);
            foreach (KeyValuePair<Guid, string> state in s_states)
            {
                writer.Write(state.Key.ToByteArray());
                writer.Write(state.Value);
            }
            writer.Flush();
        }

        /// <summary>Keeps the files that SaveStatesToStream wrote.</summary>
        public static void LoadStatesFromStream(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            for (int n = reader.ReadInt32(); n > 0; n--)
            {
                Guid guid = new Guid(reader.ReadBytes(16));
                s_states[guid] = reader.ReadString();
            }
        }
    }
}
