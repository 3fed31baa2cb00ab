/*
 * Exposes a ProgressControl through the IProgressCallback interface with explicit interface
 * members that each forward to the matching base member. Callers that hold only the interface can
 * therefore drive the control's task, progress, abort and finished state.
 */
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    /// <summary>
    /// Progresscontrol to use it in the Invoke to set the progress
    /// </summary>
    class LocalProgressControl : ProgressControl, IProgressCallback
    {
        #region IProgressCallback Members

        /// <summary>
        /// Explicit implementation: these members can be reached only through an IProgressCallback
        /// reference, while the same names called on the control itself resolve to the base class.
        /// </summary>
        void IProgressCallback.NextTask(string firstSubTask, int numberOfSubTasks, string introText)
        {
            base.NextTask(firstSubTask, numberOfSubTasks, introText);
        }

        void IProgressCallback.TaskProgress(string subTaskName)
        {
            base.TaskProgress(subTaskName);
        }

        void IProgressCallback.TaskProgress(string subTaskName, int percent)
        {
            base.TaskProgress(subTaskName, percent);
        }

        void IProgressCallback.Finish()
        {
            base.Finish();
        }

        bool IProgressCallback.Abortable
        {
            get
            {
                return base.Abortable;
            }
            set
            {
                base.Abortable = value;
            }
        }

        bool IProgressCallback.Aborting
        {
            get
            {
                return base.Aborting;
            }
        }

        bool IProgressCallback.Finished
        {
            get
            {
                // The interface's Finished maps onto the base IsFinished, the one member here
                // whose name differs.
                return base.IsFinished;
            }
        }

        #endregion
    }
}
