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
    }
}
