// Part of the stand-in for the platform: the progress of a lengthy operation
// (IEngine.StartLengthyOperation), told task by task.
namespace PELTELOR.ElreVia.Core
{
    public interface IProgressCallback
    {
        bool Abortable { get; set; }

        /// <summary>Starts a task of nItemsTotal items (-1: unknown).</summary>
        void NextTask(string stTask, int nItemsTotal, string stItemsUnit);
        void TaskProgress(string stItem);
        void TaskProgress(string stItem, int nItemsCompletedIncrement);
        void Finish();
        bool Aborting { get; }
        bool Finished { get; }
    }

    public interface IProgressCallback2 : IProgressCallback
    {
        /// <summary>The progress of the task as the items done so far.</summary>
        void TaskProgressAbsolute(string stItem, int nItemsCompleted);
    }
}
