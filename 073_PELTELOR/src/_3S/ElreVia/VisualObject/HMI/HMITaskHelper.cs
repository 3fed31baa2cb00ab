/*
 * Adds the tasks an HMI application needs, following flags from the analyzer. A visualization task
 * is added through VisuTaskUpdater. A dataserver task is added to the application's first task
 * configuration unless a task named "DataServerTask" already exists there. If creating the
 * dataserver task throws, the build is aborted with HMIBuildFatalException.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TaskConfigUtilities;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    class HMITaskHelper
    {
        HMIProjectAnalyzer _analyzer;
        Guid _gdHMIApp;
        int _nProjectHandle;

        public HMITaskHelper(HMIProjectAnalyzer analyzer, int nProjectHandle, Guid gdHMIApplication)
        {
            Debug.Assert(analyzer != null, "analyzer != null");
            _analyzer = analyzer;
            _nProjectHandle = nProjectHandle;
            _gdHMIApp = gdHMIApplication;
        }

        public void AddNecessaryTasks()
        {
            if (_analyzer.HaveToAddVisuTask)
            {
                VisuTaskUpdater visuTaskUpdater = new VisuTaskUpdater(_nProjectHandle, _gdHMIApp, true);
                visuTaskUpdater.AddVisuTaskIfNeeded();
            }

            if (_analyzer.HaveToAddDataserverTask)
            {
                Core.Objects.IMetaObjectStub mosTco = Utilities.FindFirstChildObjectStub<ITaskConfigObject>(_nProjectHandle, _gdHMIApp);
                Debug.Assert(mosTco != null, "mosTco != null");

                // Existing tasks are recognised only by an exact, case-sensitive match on the name
                // "DataServerTask" among the direct children of the task configuration.
                bool bAlreadyAdded = false;
				foreach (Guid gdTask in mosTco.SubObjectGuids)
				{
                    var mosTask = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, gdTask);
                    if (mosTask.Name == "DataServerTask")
                    {
                        bAlreadyAdded = true;
                        break;
					}
                }
                if (!bAlreadyAdded)
                {
                    // Any exception from creating the utilities, from Initialize or from AddTask
                    // is replaced by HMIBuildFatalException, and its details are discarded.
                    try
                    {
                        ITaskConfigUtilities taskUtil = (ITaskConfigUtilities)(Core.Components.ComponentManager.Singleton.CreateInstance(Guids.TaskConfigUtilities));
                        taskUtil.Initialize(_nProjectHandle, mosTco.ObjectGuid);
                        // The new task is named DataServerTask and calls DataServer_PRG; the same
                        // name is what the check above looks for on later runs.
                        taskUtil.AddTask("DataServer_PRG", "DataServerTask", "dataserver",
                            50, false);
                    }
                    catch
                    {
                        throw new HMIBuildFatalException("Creation of Dataserver Task failed");
                    }
                 }
            }
        }
    }
}
