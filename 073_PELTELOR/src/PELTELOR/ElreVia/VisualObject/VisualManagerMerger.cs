/*
 * Copies a visual manager's view settings onto a target object checked out for modification, and
 * does nothing when the source is not a VisualManagerObject.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualObject
{
    internal class VisualManagerMerger : IObjectMerger
    {
        #region IObjectMerger Members

        public void Merge(IObject sourceObject, int nTargetProjectHandle, Guid targetObjectGuid)
        {
            VisualManagerObject vmoSource = sourceObject as VisualManagerObject;
            if (vmoSource != null)
            {
                IMetaObject mo = null;
                try
                {
                    mo = SystemInstances.ObjectMgr.GetObjectToModify(nTargetProjectHandle, targetObjectGuid);
                    // Throws InvalidCastException if the target is of another type; the finally
                    // block still returns the object.
                    VisualManagerObject vmoTarget = (VisualManagerObject)mo.Object;

                    vmoTarget._ViewSettings.BestFit = vmoSource._ViewSettings.BestFit;
                    vmoTarget._ViewSettings.ClientSize = vmoSource._ViewSettings.ClientSize;
                    vmoTarget._ViewSettings.ClientSizeMode = vmoSource._ViewSettings.ClientSizeMode;
                    vmoTarget._ViewSettings.ExtendedSettings = vmoSource._ViewSettings.ExtendedSettings;
                    vmoTarget._ViewSettings.MemoryBufferSize = vmoSource._ViewSettings.MemoryBufferSize;
                    // Reads the source's raw flag, so the copy does not depend on the source's
                    // target; the target's own getter applies its check.
                    vmoTarget._ViewSettings.OpenTargetvisu = vmoSource._ViewSettings.OpenTargetVisuWithoutTargetCheck;
                    vmoTarget._ViewSettings.PaintBufferSize = vmoSource._ViewSettings.PaintBufferSize;
                    vmoTarget._ViewSettings.StartVisu = vmoSource._ViewSettings.StartVisu;
                    // Goes through the target's setter, which skips the write when the target
                    // lacks PLC support and may add or remove the visu task.
                    vmoTarget._ViewSettings.InternalVisualization = vmoSource._ViewSettings.InternalVisualizationWithoutTargetCheck;
                    vmoTarget._ViewSettings.UseCurrentVisuGlobally = vmoSource._ViewSettings.UseCurrentVisuGlobally;
                }
                finally
                {
                    // Runs even when copying throws, so the object checked out for modification is
                    // handed back. The failure itself is passed on to the caller.
                    if (mo != null && mo.IsToModify)
                        SystemInstances.ObjectMgr.SetObject(mo, true, null);
                }
            }
        }

        #endregion
    }
}
