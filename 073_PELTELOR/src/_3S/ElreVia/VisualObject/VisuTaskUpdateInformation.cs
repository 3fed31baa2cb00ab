namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Enumeration that provides information about what was done when added a new pou call to
    /// a task.
    /// </summary>
    internal enum VisuTaskUpdateInformation
    {
        /// <summary>
        /// Nothing has been done.
        /// </summary>
        NothingDone,
        /// <summary>
        /// The task already existed.
        /// </summary>
        ExistedAlready,
        /// <summary>
        /// The task has been added newly.
        /// </summary>
        NewTaskAdded,
        /// <summary>
        /// A pou call has been added.
        /// </summary>
        PouCallAdded,
        /// <summary>
        /// A task has been removed.
        /// </summary>
        TaskRemoved,
        /// <summary>
        /// A pou call has been removed.
        /// </summary>
        PouCallRemoved
    }
}
