using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ProjectInfoObject;



namespace PELTELOR.ElreVia.VisualElem
{
    public abstract class Common
    {
        /// <summary>
        /// Each read creates a new instance.
        /// </summary>
        public static IStyleUtilities StyleUtilities
        {
            get
            {
                IStyleUtilities styleUtilties
                = (IStyleUtilities)ComponentManager.Singleton.CreateInstance(Guids.StyleUtilities);
                return styleUtilties;
            }
        }

        public static Core.LanguageModel.ICompilerVersionManager CompilerVersionManager
        {
            get
            {
                return (Core.LanguageModel.ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(Core.LanguageModel.ICompilerVersionManager).FullName);
            }
        }

        public static IVisualizationProfileManager VisualProfileManager
        {
            get
            {
                return (IVisualizationProfileManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualizationProfileManager).FullName);
            }
        }

        /// <summary>
        /// Packs major into the high 16 bits and minor into the low 16, each truncated to 16 bits.
        /// For example, (3, 5) gives 0x00030005 = 196613, and a minor of 65537 becomes 1.
        /// </summary>
        public static uint LanguageModelVersion(int major, int minor)
        {
            uint allchildfittofalsecounter = (ushort)major;
            allchildfittofalsecounter <<= 16;
            allchildfittofalsecounter |= (ushort)minor;
            return allchildfittofalsecounter;
        }

        public static uint CurrentLanguageModelVersionOr0
        {
            get
            {
                if (SystemInstances.Engine.Projects.PrimaryProject != null)
                {
                    IVisualizationProfile3 prof = VisualProfileManager.ActiveProfile as IVisualizationProfile3;
                    IVersionInfo vi = prof != null ? prof.ProfileInfo2.LanguageModelVersionInfo : null;
                    if (vi != null)
                    {
                        return LanguageModelVersion(vi.MajorVersion, vi.MinorVersion);
                    }
                }
                return 0;
            }
        }


        /// <summary>
        /// True if every opened project that may provide visu content has finished loading
        /// </summary>
        public static bool ProjectLoadFinishedForVisu
        {
            get
            {

                // WORK AROUND !! Object retrieval is more extensive than needed for Visu. And therefore
                // event if all objects currently needed are fetched we may have to wait for other objects even if not needed
                // so just wait for those objects currently needed !
                foreach (IProject proj in SystemInstances.Engine.Projects.Projects)
                {
                    int nWaitingObjects;
                    // A project blocks only when its loading is unfinished and it is found to
                    // carry visu content.
                    if (SystemInstances.ObjectMgr.IsLoadProjectFinished(proj.Handle, out nWaitingObjects) == false && HaveToLoadProject(proj.Handle))
                    {
                        return false;
                    }
                }
                // With no projects open, loading counts as finished.
                return true;
            }
        }

        /// <summary>
        /// Check if we really have to load wait until the current project is being loaded.
        /// 
        /// For performance reasons no project will be loaded that won't have any visu content.
        /// 
        /// </summary>
        /// <returns>true if we are actually waiting for the project</returns>
        private static bool HaveToLoadProject(int iProjHandle)
        {
            // assumption here project is maintaining visu content
            // once we are using new projects with lazy loading all the visu contents must be maintained by visu

            // 27.08.2007, version 3.2:
            // If the visu library are opened before the project to edit, the hint, that the lib maintains visualization content is available.
            // If the visu libs are opened after the project, this does not correspond with the available project objects. Therefore another
            // hint is available in the project info object.
            if (PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.ExistsObject(iProjHandle, Guids.ProjectInfoObject))
            {
                IMetaObject obProjectInfo = SystemInstances.ObjectMgr.GetObjectToRead(iProjHandle, Guids.ProjectInfoObject);
                Debug.Assert(obProjectInfo != null);
                IProjectInfoObject objProjInfo = (IProjectInfoObject)obProjectInfo.Object;
                Debug.Assert(objProjInfo != null);
                if (objProjInfo.ContainsValue(VisuLibProperties.ProvidesVisuStructures))
                {
                    Object objValue = objProjInfo.GetValue(VisuLibProperties.ProvidesVisuStructures);
                    // Exact type check: a value that is not a boxed Boolean, such as the string
                    // "True", does not count.
                    if (objValue.GetType() == typeof(Boolean) && (Boolean)objValue == true) return true;
                }
                if (objProjInfo.ContainsValue(VisuLibProperties.ProvidesElements))
                {
                    Object objValue = objProjInfo.GetValue(VisuLibProperties.ProvidesElements);
                    if (objValue.GetType() == typeof(Boolean) && (Boolean)objValue == true) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if the passed object exists in any opened project.
        /// </summary>
        public static bool ExistsObject(Guid objGuid)
        {
            foreach (IProject proj in SystemInstances.Engine.Projects.Projects)
            {
                if (SystemInstances.ObjectMgr.ExistsObject(proj.Handle, objGuid))
                    return true;
            }
            return false;
        }

        public static IVisualElementRepository VisualElementRepository
        {
            get
            {
                return (IVisualElementRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualElementRepository).FullName);
            }
        }

        /// <summary>
        /// Returns the guid of the device object that belongs to the given
        /// guid (by walking up the parent objects via the object manager)
        /// </summary>
        public static Guid GetDeviceGuid(int nProjectHandle, Guid guid)
        {
            // Returns Guid.Empty for a negative handle, an empty guid or an object that does not
            // exist.
            if (nProjectHandle < 0 || guid == Guid.Empty || !SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, guid))
                return Guid.Empty;
            IMetaObject meta = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guid);
            if (meta == null) return Guid.Empty;
            // The object itself may already be the device.
            if (meta.Object is DeviceObject.IDeviceObject)
                return meta.ObjectGuid;
            // Walks up the parents until a device is found. A missing parent, or reaching the top
            // without a device, gives Guid.Empty.
            while (meta.ParentObjectGuid != Guid.Empty)
            {
                if (SystemInstances.ObjectMgr.ExistsObject(meta.ProjectHandle, meta.ParentObjectGuid) == false)
                    return Guid.Empty;
                meta = SystemInstances.ObjectMgr.GetObjectToRead(meta.ProjectHandle, meta.ParentObjectGuid);
                if (meta == null) return Guid.Empty;
                if (meta.Object is DeviceObject.IDeviceObject)
                    return meta.ObjectGuid;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Keys of the visu library hints stored in the project info object
        /// </summary>
        public abstract class VisuLibProperties
        {
            /// <summary>
            /// This key indicates that the current visu library maintains a hint that it provides structures
            /// </summary>
            public static readonly String ProvidesVisuStructures = "VisuStructural";
            /// <summary>
            /// This key indicates that the current visu library maintains a hint that it provides elements
            /// </summary>
            public static readonly String ProvidesElements = "VisuElements";
        }
    }

}
