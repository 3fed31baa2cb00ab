// Part of the stand-in for the platform: the engine's progress of a lengthy operation. It keeps the
// current task and count.
namespace PELTELOR.ElreVia.Core.Engine
{
    internal class ProgressCallback : IProgressCallback
    {
        public bool Abortable { get; set; }

        public string Task { get; private set; }

        public int ItemsTotal { get; private set; }

        public int ItemsCompleted { get; private set; }

        public void NextTask(string stTask, int nItemsTotal, string stItemsUnit)
        {
            Task = stTask;
            ItemsTotal = nItemsTotal;
            ItemsCompleted = 0;
        }

        public void TaskProgress(string stItem)
        {
            TaskProgress(stItem, 1);
        }

        public void TaskProgress(string stItem, int nItemsCompletedIncrement)
        {
            ItemsCompleted += nItemsCompletedIncrement;
        }

        public void Finish()
        {
            Finished = true;
            Task = null;
        }

        /// <summary>Nobody can abort in the stand-in.</summary>
        public bool Aborting
        {
            get { return false; }
        }

        public bool Finished { get; private set; }
    }
}
