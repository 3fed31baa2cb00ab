// Part of the stand-in for the platform: keeps the place and size of dialogs by a guid, for the
// time the program runs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Common
{
    public static class DialogHelper
    {
        private static readonly Dictionary<Guid, Rectangle> s_bounds = new Dictionary<Guid, Rectangle>();

        /// <summary>Gives the form the place and size that StoreState kept for the guid, if any.</summary>
        public static void RestoreStateWithPosition(Form form, Guid restorationGuid)
        {
            Rectangle bounds;
            if (form != null && s_bounds.TryGetValue(restorationGuid, out bounds))
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = bounds;
            }
        }

        /// <summary>Gives the form the size that StoreState kept for the guid, if any; its place stays.</summary>
        public static void RestoreState(Form form, Guid restorationGuid)
        {
            Rectangle bounds;
            if (form != null && s_bounds.TryGetValue(restorationGuid, out bounds))
                form.Size = bounds.Size;
        }

        public static void StoreState(Form form, Guid restorationGuid)
        {
            if (form != null)
                s_bounds[restorationGuid] = form.Bounds;
        }

        /// <summary>Writes the kept places and sizes to the stream (a program keeps them in its options).</summary>
        public static void SaveStatesToStream(System.IO.Stream stream)
        {
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
            writer.Write(s_bounds.Count);
            foreach (KeyValuePair<Guid, Rectangle> state in s_bounds)
            {
                writer.Write(state.Key.ToByteArray());
                writer.Write(state.Value.X);
                writer.Write(state.Value.Y);
                writer.Write(state.Value.Width);
                writer.Write(state.Value.Height);
            }
            writer.Flush();
        }

        /// <summary>Keeps the places and sizes that SaveStatesToStream wrote.</summary>
        public static void LoadStatesFromStream(System.IO.Stream stream)
        {
            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
            for (int n = reader.ReadInt32(); n > 0; n--)
            {
                Guid guid = new Guid(reader.ReadBytes(16));
                s_bounds[guid] = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            }
        }
    }
}
