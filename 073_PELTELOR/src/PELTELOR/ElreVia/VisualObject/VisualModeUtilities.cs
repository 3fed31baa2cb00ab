/*
 * Decides whether an application's visualization runs in internal mode, starting from a visual
 * object, a visual manager or the application itself. Both public entry points derive the
 * application GUID, taking the parent for visual objects and managers and the object's own GUID
 * for an application, and return false for other types or an empty GUID. The shared private check
 * finds the application's visual manager. On newer compiler versions it reports internal mode when
 * no included, non-ignored client child forces target mode; on older versions it reads the
 * manager's InternalVisualization view setting.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.VisualObject
{
	internal static class VisualModeUtilities
	{
        /// <summary>
        /// Works on an already loaded object and always passes Nothing as the ignore items.
        /// </summary>
        public static bool IsVisualizationUsedInInternalMode(IMetaObject mo)
        {
            if (mo == null)
                throw new ArgumentNullException("mo");
            
            bool bIsVisuObject = (mo.Object is IVisualObject || mo.Object is IVisualManagerObject);
            if (!bIsVisuObject && ! (mo.Object is IApplicationObject))
                return false;

            // Example: a visual manager stored under an application yields its parent's GUID; the
            // application object itself yields its own GUID.
            Guid gdApplication = bIsVisuObject ? mo.ParentObjectGuid : mo.ObjectGuid;
            if (gdApplication == Guid.Empty)
                return false;

            return IsChildVisualizationUsedInInternalMode(mo.ProjectHandle, gdApplication, VisualizationModeIgnoreItems.Nothing);
        }

        public static bool IsVisualizationUsedInInternalMode(IMetaObjectStub mos)
        {
            // Passes null ignore items, which the overload replaces with Nothing.
            return IsVisualizationUsedInInternalMode(mos, null);
        }

        public static bool IsVisualizationUsedInInternalMode (IMetaObjectStub mos, VisualizationModeIgnoreItems ignoreItems)
        {
            if (mos == null)
                throw new ArgumentNullException("mos");
            
            bool bIsVisuObject = (typeof(IVisualObject).IsAssignableFrom(mos.ObjectType) || 
                typeof(IVisualManagerObject).IsAssignableFrom(mos.ObjectType));
            if (!bIsVisuObject && !typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
                return false;

            Guid gdApplication = bIsVisuObject ? mos.ParentObjectGuid : mos.ObjectGuid;
            if (gdApplication == Guid.Empty)
                return false;

            if (ignoreItems == null)
                ignoreItems = VisualizationModeIgnoreItems.Nothing;

            return IsChildVisualizationUsedInInternalMode(mos.ProjectHandle, gdApplication, ignoreItems);
        }

        private static bool IsChildVisualizationUsedInInternalMode(int nProjectHandle, Guid gdApplication, VisualizationModeIgnoreItems ignoreItems)
        {
            Debug.Assert(ignoreItems != null);
            
            // Without a visual manager the answer is false, whatever the compiler version.
            IMetaObjectStub mosFirstVisuManager = Utilities.FindAccordingVisualManagerStub(nProjectHandle, gdApplication);
            if (mosFirstVisuManager == null)
                return false;

            if (CompilerVersions.GE_V33_2_0)
            {
                // Neue Logik: im internen Modus immer cds mit Informationen über das gesamte VisuProject erzeugen,
                // sonst nur im externen Modus
                // Die Logik basier hier also darauf, dass es keine Clients gibt
                bool bVisuModeInternal = true;
                // Internal mode is the default; the loop only looks for a single client that
                // forces target mode. A manager with no clients, or only excluded or ignored ones,
                // stays internal.
                foreach (Guid gdSubObject in mosFirstVisuManager.SubObjectGuids)
                {
                    IMetaObjectStub mosSubObject = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdSubObject);

                    if (typeof(IVisualizationClientObject).IsAssignableFrom(mosSubObject.ObjectType))
                    {
                        // Skips the client that is being added or modified, so callers can ask
                        // what the mode would be without it.
                        if (ignoreItems.MetaObjectStubToIgnore != null && ignoreItems.MetaObjectStubToIgnore.ObjectGuid == mosSubObject.ObjectGuid)
                            continue;
                        if (Utilities.IsExcludedFromBuild(mosSubObject))
                            continue;

                        // When CompilerVersions.GE_V35_3_60 is false, the loaded client's
                        // RequiresDownloadedVisualization flag decides. Otherwise the stub type
                        // alone decides, so web, target and HMI target clients force target mode
                        // without the object being loaded.
                        if (!CompilerVersions.GE_V35_3_60)
                        {
                            IVisualizationClientObject vco = (IVisualizationClientObject)SystemInstances.ObjectMgr.GetObjectToRead(mosSubObject.ProjectHandle, mosSubObject.ObjectGuid).Object;
                            if (vco.RequiresDownloadedVisualization)
                            {
                                //we can stop, we found an target visu
                                bVisuModeInternal = false;
                                break;
                            }
                        }
                        else 
                        {
                            if (typeof(ITargetVisualizationObject).IsAssignableFrom(mosSubObject.ObjectType) ||
                                   typeof(IWebVisualizationObject).IsAssignableFrom(mosSubObject.ObjectType) ||
                                   typeof(HMITargetVisualizationClientObject).IsAssignableFrom(mosSubObject.ObjectType))
                            {
                                //we can stop, we found an target visu
                                bVisuModeInternal = false;
                                break;
                            }
                        }
                    }
                }
                return bVisuModeInternal;
            }
            else // Old Behavior
            { 
                // The old behavior reads the manager's view settings; if they do not implement
                // IVisualManagerViewSettings2, the answer is false.
                IVisualManagerObject vmo = Utilities.FindAccordingVisualManager(nProjectHandle, gdApplication);
                IVisualManagerViewSettings2 viewsettings2 = vmo.ViewSettings as IVisualManagerViewSettings2;
                if (viewsettings2 == null)
                   return false;
                
                return viewsettings2.InternalVisualization;
            }
        }
	}
}
