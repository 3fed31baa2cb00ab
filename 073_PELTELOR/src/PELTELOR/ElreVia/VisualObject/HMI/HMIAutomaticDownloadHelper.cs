/*
 * Rebuilds the HMI visualizations under a just-downloaded application when their build-time
 * setting matches the kind of download. The constructor reads the event arguments once and records
 * the application guid and whether the command was a simple download or online change, or a boot
 * download. HandleDownload then finds that application in the primary project and collects the HMI
 * children of its visual manager. Each HMI whose BuildTime fits the recorded kind is passed to the
 * HMI controller for creation or merging.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    internal class HMIAutomaticDownloadHelper
    {
        bool _bBootProject;
        Guid _gdLoadedApplication;
        /// <summary>
        /// Starts as true, so event arguments that are not OnlineDownloadEventArgs are handled like
        /// a simple download, while _bBootProject stays false for them.
        /// </summary>
        bool _bDownloadOrOnlineChange = true;

        public HMIAutomaticDownloadHelper(OnlineEventArgs args)
        {
            Debug.Assert(args != null, "args != null");

            OnlineDownloadEventArgs downloadArgs = args as OnlineDownloadEventArgs;

            if (downloadArgs != null)
            {
                // KindOf holds one value, so at most one flag ends up true: Download_Simple or
                // Online_Change set this one, Download_Boot sets only the boot flag, and any other
                // kind clears both so no HMI is built.
                this._bDownloadOrOnlineChange = downloadArgs.KindOf == KindOfDownloadCommand.Download_Simple || downloadArgs.KindOf == KindOfDownloadCommand.Online_Change;
                this._bBootProject = downloadArgs.KindOf == KindOfDownloadCommand.Download_Boot;
            }

            this._gdLoadedApplication = args.GuidObject;
        }

        internal void HandleDownload()
        {
            Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null, "SystemInstances.Engine.Projects.PrimaryProject != null");
            int iPrimProjHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            // The application guid taken from the event is looked up only in the primary project.
            Debug.Assert(SystemInstances.ObjectMgr.ExistsObject(iPrimProjHandle, this._gdLoadedApplication), "Download from non primary project???");

            IMetaObjectStub mosApp = SystemInstances.ObjectMgr.GetMetaObjectStub(iPrimProjHandle, this._gdLoadedApplication);
            Debug.Assert(mosApp != null, "mosApp != null");

            foreach (IMetaObjectStub mosHMI in this.GetHMIs(mosApp))
            {
                this.HandleDownloadForHMI(mosHMI);
            }
        }

        private void HandleDownloadForHMI(IMetaObjectStub mosHMI)
        {
            Debug.Assert(mosHMI != null, "mosHMI != null");
            IHMIVisualizationObject hmi = (IHMIVisualizationObject)SystemInstances.ObjectMgr.GetObjectToRead(mosHMI.ProjectHandle, mosHMI.ObjectGuid).Object;
            Debug.Assert(hmi != null, "hmi != null");

            if (this._bDownloadOrOnlineChange)
            {
                // BuildBootDownload matches both a normal and a boot download; BuildDownload
                // matches only the normal one.
                if (hmi.BuildTime == HMIBuildTime.BuildBootDownload || hmi.BuildTime == HMIBuildTime.BuildDownload)
                {
                    this.CreateHMI(hmi);
                }
            }

            // Checked separately from the branch above, but the constructor never sets both flags,
            // so each HMI is created at most once per event.
            if (this._bBootProject)
            {
                if (hmi.BuildTime == HMIBuildTime.BuildBootDownload || hmi.BuildTime == HMIBuildTime.BuildBoot)
                {
                    this.CreateHMI(hmi);
                }
            }
        }

        private void CreateHMI(IHMIVisualizationObject hmi)
        {
            Debug.Assert(hmi != null, "hmi != null");
            bool bCanceled;
            // The cancel result is read into a local and then ignored, so a cancelled build does
            // not stop the remaining HMIs.
            HMIController.Singleton.CreateOrMergeHMIDeviceHelp(hmi, hmi.HMIDeviceGuid, out bCanceled, null, true);
        }

        private IEnumerable<IMetaObjectStub> GetHMIs(IMetaObjectStub mosApp)
        {
            Debug.Assert(mosApp != null, "mosApp != null");

            List<IMetaObjectStub> lstHMIs = new List<IMetaObjectStub>();
            // Only direct children of the first visual manager under the application are examined;
            // with no visual manager the list is empty and HandleDownload does nothing.
            IMetaObjectStub mosVisuMan = Utilities.FindFirstChildObjectStub<IVisualManagerObject>(mosApp.ProjectHandle, mosApp.ObjectGuid);
            if (mosVisuMan != null)
            {
                foreach (Guid gdChild in mosVisuMan.SubObjectGuids)
                {
                    IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(mosVisuMan.ProjectHandle, gdChild);
                    if (typeof(IHMIVisualizationObject).IsAssignableFrom(mosChild.ObjectType))
                    {
                        lstHMIs.Add(mosChild);
                    }
                }
            }
            return lstHMIs;
        }
    }
}
