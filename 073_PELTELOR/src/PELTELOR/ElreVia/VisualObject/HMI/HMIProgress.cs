namespace PELTELOR.ElreVia.VisualObject.HMI
{
    using System;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Text;
    using PELTELOR.ElreVia.Core;

    /// <summary>
    /// Allows progress reporting
    /// </summary>
    class HMIProgress
    {
        /// <summary>
        /// Represents the different tasks in the project creation.
        /// </summary>
        public enum Tasks
        {
            AnalyzingProject,
            CreatingDevice,
            CreatingVisualizations,
            ConfiguringVisualizationManager,
            CopiingObjects,
            ConfiguringLibraryManager,
            CreatingDataserver,
            Compilation,
            Codegeneration
        }

        /// <summary>
        /// Host progress callback.
        /// </summary>
        private IProgressCallback _callback;

        /// <summary>
        /// Percentage of each task
        /// </summary>
        static Dictionary<Tasks, KeyValuePair<int, int>> s_dictTasks;

        /// <summary>
        /// Percentage range of current task.
        /// </summary>
        private KeyValuePair<int, int> _curTaskRange;

        /// <summary>
        /// Number of subitems in current task
        /// </summary>
        private int _iCurrentTaskNrItems = -1;
        
        /// <summary>
        /// Static Ctor
        /// </summary>
        static HMIProgress()
        {
            // Tasks must be defined in rising order, because each range starts at the highest end
            // defined so far. For example, CreatingVisualizations spans 20..60 and Codegeneration
            // spans 85..100.
            s_dictTasks = new Dictionary<Tasks,KeyValuePair<int,int>>();
            DefineTask(Tasks.AnalyzingProject, 5);
            DefineTask(Tasks.CreatingDevice, 20);
            DefineTask(Tasks.CreatingVisualizations, 60);
            DefineTask(Tasks.ConfiguringVisualizationManager, 65);
            DefineTask(Tasks.CopiingObjects, 68);
            DefineTask(Tasks.ConfiguringLibraryManager, 70);
            DefineTask(Tasks.CreatingDataserver, 75);
            DefineTask(Tasks.Compilation, 85);
            DefineTask(Tasks.Codegeneration, 100);
        }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="callback">A host progress callback interface.</param>
        public HMIProgress(IProgressCallback callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            _callback = callback;
        }

        /// <summary>
        /// Checks if the progress was aborted and throws an HMICancelException if so.
        /// </summary>
        /// <exception cref="HMICancelException">HMI-creation was cancelled by the user</exception>
        private void CheckCancelling()
        {
            if (_callback.Abortable && _callback.Aborting)
            {
                throw new HMICancelException(false);
            }
        }

        /// <summary>
        /// Defines the overall state after each state.
        /// </summary>
        /// <param name="iEndPercentage">after the task, overall status</param>
        private static void DefineTask(Tasks task, int iEndPercentage)
        {
            // Starts at 0, so the first task spans 0..5.
            int iLast = 0;
            foreach (KeyValuePair<int, int> kvpair in s_dictTasks.Values)
            {
                iLast = Math.Max(iLast, kvpair.Value);
            }
            Debug.Assert(iEndPercentage >= 0 && iEndPercentage <= 100, "iEndPercentage >= 0 && iEndPercentage <= 100");
            // Defining the same task twice throws from Dictionary.Add.
            s_dictTasks.Add(task, new KeyValuePair<int, int>(iLast, iEndPercentage));
        }

        /// <summary>
        /// Starts a new task.
        /// </summary>
        /// <param name="task">A task</param>
        /// <exception cref="HMICancelException">HMI-creation was cancelled by the user</exception>
        public void Task(Tasks task)
        {
            CheckCancelling();

            // -1 means the task has no sub-step count.
            Task(task, -1);
        }

        /// <summary>
        /// Starts a new task.
        /// </summary>
        /// <param name="task">A task</param>
        /// <param name="iSubSteps">the number of subitems in the task.  If equal to -1, no subitems: when TaskProgress is used, the current percentage is the highest one.</param>
        /// <exception cref="HMICancelException">HMI-creation was cancelled by the user</exception>
        public void Task(Tasks task, int iSubSteps)
        {
            CheckCancelling();

            // The resource key is built from the enum name, for example "Task_Compilation".
            // Renaming a member requires a matching resource string.
            string stLocalizedTask = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Task_" + Enum.GetName(typeof(Tasks), task));
            Debug.Assert(stLocalizedTask != null, "stLocalizedTask != null");
            Debug.Assert(s_dictTasks.ContainsKey(task), "s_dictTasks.ContainsKey(task)");
            _curTaskRange = s_dictTasks[task];
            _iCurrentTaskNrItems = iSubSteps;
            // The host shows each task on a 0..100 "%" scale. Progress is then set to the start of
            // the task's overall range.
            _callback.NextTask(stLocalizedTask, 100, "%");
            _callback.TaskProgress("", _curTaskRange.Key);
        }

        /// <summary>
        /// Sets a new progress status
        /// </summary>
        /// <param name="iCurrentSubStep">relative position in current task</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="HMICancelException">HMI-creation was cancelled by the user</exception>
        public void TaskProgress(int iCurrentSubStep)
        {
            // Negative steps are rejected before the cancel check.
            if (iCurrentSubStep < 0)
            {
                throw new ArgumentOutOfRangeException("iCurrentSubStep");
            }
            
            CheckCancelling();

            if (_callback is IProgressCallback2)
            {
                // Steps past the sub-step count are capped at the task's end, and the division
                // truncates. For range 20..60 with 10 sub-steps, step 5 gives 20 + 5*40/10 = 40,
                // and step 12 is capped to 10, giving 60.
                int iCapped = Math.Min(iCurrentSubStep, _iCurrentTaskNrItems);
                int iPergentage = _iCurrentTaskNrItems == 0 ? _curTaskRange.Value : _curTaskRange.Key + iCapped * (_curTaskRange.Value - _curTaskRange.Key) / _iCurrentTaskNrItems;
                ((IProgressCallback2)_callback).TaskProgressAbsolute("", iPergentage);
            }
            else
            {
                // Hosts without IProgressCallback2 only get a tick, with no position.
                _callback.TaskProgress("");
            }
        }
    }
}
