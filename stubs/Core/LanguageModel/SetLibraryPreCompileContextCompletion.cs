// Part of the stand-in for the platform: the completion of a library's precompile context that the
// language model manager loaded in the background (asked for by part 027's library loader).
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public class SetLibraryPreCompileContextCompletionEventArgs : EventArgs
    {
        public SetLibraryPreCompileContextCompletionEventArgs(object callerData, bool bLast)
        {
            CallerData = callerData;
            Last = bLast;
        }

        /// <summary>What the caller handed in with the request.</summary>
        public object CallerData { get; private set; }

        /// <summary>The last request of the queue is done.</summary>
        public bool Last { get; private set; }
    }

    public delegate void SetLibraryPreCompileContextCompletionHandler(object sender, SetLibraryPreCompileContextCompletionEventArgs args);

    /// <summary>The post-processing of a completed request, done in slices until PostProcessDone.</summary>
    public class SetLibraryPreCompileContextCompletionPostProcessEventArgs : EventArgs
    {
        public SetLibraryPreCompileContextCompletionPostProcessEventArgs(object callerData, bool bLast)
        {
            CallerData = callerData;
            Last = bLast;
        }

        public object CallerData { get; private set; }

        /// <summary>The last request of the queue is done.</summary>
        public bool Last { get; private set; }

        public bool Done { get; private set; }

        /// <summary>The handler has taken this slice.</summary>
        public bool IsHandled { get; private set; }

        public void Handled()
        {
            IsHandled = true;
        }

        /// <summary>The handler should stop at once (the program is closing).</summary>
        public bool ExitImmediately()
        {
            return false;
        }

        public void PostProcessDone()
        {
            Done = true;
        }
    }
}
