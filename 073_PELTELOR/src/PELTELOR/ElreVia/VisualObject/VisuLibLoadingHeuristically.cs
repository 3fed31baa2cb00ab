/*
 * Lazily pushes language models of library visualizations that are referenced by name instead of
 * through meta objects. One VisuLibLoadingHeuristically instance subscribes to manager events once
 * all system instances exist, and keeps a VisuLazyLoader for the primary project, created by
 * LazyLoadActive. Library visus register by name through NotifyOfLibVisu, and name references
 * arrive through EnqueueReferences into a deduplicated queue. Once both the project load and the
 * lazy library load have been reported, the loader raises Start, which hooks Application.Idle.
 * Each idle tick then matches names to objects and pushes their language models within a 50 ms
 * budget, until nothing is queued or a compile, clear-all or project switch stops it.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Windows.Forms;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// An internal class that can lazily load the visu language model that is referred to in so-called
    /// heuristic ways (instead of by proper meta-objects.)
    /// </summary>
    [TypeGuid("{05A13D09-C683-4E32-A14C-22FABB4770BB}")]
    [SystemInterface("PELTELOR.ElreVia.VisualObject.VisuLibLoadingHeuristically")]
    public class VisuLibLoadingHeuristically
    {
        /// <summary>
        /// Loading state for one project handle. Once Stop sets _finished nothing clears it, so a
        /// stopped loader never raises Start again.
        /// </summary>
        private class VisuLazyLoader
        {
            internal VisuLazyLoader(int projectHandle)
            {
                _projectHandle = projectHandle;
            }

            /// <summary>
            /// First converts all pending names to object keys. If that leaves nothing queued, the
            /// loader stops for good. Otherwise it pushes objects until MaxTimeInTick has elapsed
            /// or the queue is empty; the time is checked before each push, so one push can run
            /// past the budget.
            /// </summary>
            internal void LoadTick()
            {
                DateTime begin = DateTime.UtcNow;
                EnqueueObjects();
                if (_loadQueue.Count == 0)
                {
                    this.Stop();
                    return;
                }

                while (DateTime.UtcNow.Ticks - begin.Ticks < MaxTimeInTick && _loadQueue.Count > 0)
                    LazyPushLanguageModel(_loadQueue.Dequeue());
            }

            internal void Stop()
            {
                _finished = true;
            }

            /// <summary>
            /// Each readiness flag is set on its own, and Start needs both, so the library and
            /// project events may arrive in either order.
            /// </summary>
            internal void AfterLazyLibraryLoad()
            {
                _librariesLoaded = true;
                CheckForStart();
            }

            /// <summary>
            /// A load-finished for another handle sets nothing but still re-runs the start check.
            /// </summary>
            internal void ProjectLoadFinished(int handle)
            {
                if (handle == _projectHandle)
                    _projectLoaded = true;
                CheckForStart();
            }

            /// <summary>
            /// References are cut to their last dot segment, e.g. 'Lib.Ns.Main' becomes 'Main', to
            /// match the meta-object names used as keys in _libVisusTable.
            /// </summary>
            internal void EnqueueReferences(IEnumerable<string> references)
            {
                Debug.Assert(references != null, "references != null");
                foreach (var reference in references)
                {
                    _lazyLoadingVisus.EnqueueReference(VisuLibLoadingHeuristically.Unqualify(reference));
                }
            }

            internal void NotifyOfLibVisu(IVisualObject caller)
            {
                Debug.Assert(caller != null, "caller != null");
                _libVisusTable.Add(caller.MetaObject);
            }

            internal event EventHandler Start;

            /// <summary>
            /// True only while LazyPushLanguageModel is pushing; the finally resets it even when
            /// the push throws.
            /// </summary>
            internal bool FullLanguageModel
            {
                get
                {
                    return _pushFullLanguageModel;
                }
            }

            private void LazyPushLanguageModel(ProjectObjectKey obj)
            {
                try
                {
                    _pushFullLanguageModel = true;
                    DoPushLanguageModel(obj);
                }
                finally
                {
                    _pushFullLanguageModel = false;
                }
            }

            /// <summary>
            /// Skips objects that no longer exist. Exceptions inside the try, including a failed
            /// cast to ILanguageModelProvider, become an error message instead of leaving the idle
            /// handler.
            /// </summary>
            private static void DoPushLanguageModel(ProjectObjectKey obj)
            {
                if (!SystemInstances.ObjectMgr.ExistsObject(obj.ProjectHandle, obj.ObjectGuid))
                    return;

                IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(obj.ProjectHandle, obj.ObjectGuid);
                try
                {
                    SystemInstances.LanguageModelMgr.PutLanguageModel((ILanguageModelProvider)mo.Object, /*p_bForce =*/false);
                }
                catch
                {
                    SystemInstances.Engine.MessageService.Error(
                        string.Format("Internal error during lazy generation of languagemodel for {0}", mo.Name));
                }
            }

            /// <summary>
            /// Drains every pending name. Names with no registered visu add nothing, and since
            /// LazyLoadingTable remembers handled names, they are not retried.
            /// </summary>
            private void EnqueueObjects()
            {
                while (!_lazyLoadingVisus.Empty)
                {
                    foreach (var metaObject in _libVisusTable.EntriesForName(_lazyLoadingVisus.Pop()))
                        _loadQueue.Enqueue(metaObject);
                }
            }

            /// <summary>
            /// Raised on every call that finds both flags set and the loader unfinished;
            /// OnLoaderStart ignores the repeats.
            /// </summary>
            private void CheckForStart()
            {
                if (_projectLoaded && _librariesLoaded && this.Start != null && !_finished)
                    this.Start(this, EventArgs.Empty);
            }

            private ObjectName2ObjectsTable _libVisusTable = new ObjectName2ObjectsTable();
            private LazyLoadingTable _lazyLoadingVisus = new LazyLoadingTable();
            /// <summary>
            /// Object keys waiting for a push, filled by EnqueueObjects and drained by LoadTick.
            /// </summary>
            private Queue<ProjectObjectKey> _loadQueue = new Queue<ProjectObjectKey>();

            // having a finished bool, even though I'm calling Stop() each time it's *really* done
            // I'm pretty damn surely being called on Idle, where I don't get my timer interval, but
            // even if that would happen, I can deal with it this way because I know that calling LoadTick()
            // on a stopped loader *all* the time is useless.
            private bool _finished;

            private int _projectHandle;

            bool _projectLoaded;
            bool _librariesLoaded;

            bool _pushFullLanguageModel;

            internal int ProjectHandle
            {
                get
                {
                    return _projectHandle;
                }
            }

            internal bool Finished
            {
                get
                {
                    return _finished;
                }
            }
        }

        /// <summary>
        /// Keys are compared with the dictionary's default comparer, so name lookup is
        /// case-sensitive.
        /// </summary>
        private class ObjectName2ObjectsTable
        {
            internal void Add(IMetaObject mo)
            {
                Debug.Assert(mo != null, "mo != null");
                HashSet<ProjectObjectKey> registrationsForName;
                if (!_name2objects.TryGetValue(mo.Name, out registrationsForName))
                {
                    registrationsForName = new HashSet<ProjectObjectKey>();
                    _name2objects.Add(mo.Name, registrationsForName);
                }
                registrationsForName.Add(new ProjectObjectKey(mo.ProjectHandle, mo.ObjectGuid));
            }

            /// <summary>
            /// An unknown name gives an empty array instead of null, so callers can iterate
            /// directly.
            /// </summary>
            internal IEnumerable<ProjectObjectKey> EntriesForName(string name)
            {
                Debug.Assert(name != null, "name != null");
                HashSet<ProjectObjectKey> objects;
                if (_name2objects.TryGetValue(name, out objects))
                    return objects;
                return new ProjectObjectKey[0];
            }

            // this maps from the *name* of an instantiated fb (or struct, or whatever) to all the visu registrations
            // connected to it. The value can't be IMetaObject, because it goes stale too quick on project close.
            private Dictionary<string, HashSet<ProjectObjectKey>> _name2objects
                = new Dictionary<string, HashSet<ProjectObjectKey>>();
        }

        /// <summary>
        /// Each name is queued at most once for the table's lifetime: _handledVisus keeps names
        /// after Pop, so re-enqueueing a processed name does nothing.
        /// </summary>
        private class LazyLoadingTable
        {
            internal void EnqueueReference(string unqualifiedName)
            {
                Debug.Assert(unqualifiedName != null, "unqualifiedName != null");
                if (_handledVisus.Contains(unqualifiedName))
                    return;
                _handledVisus.Add(unqualifiedName);
                _visuNamesToLoad.Enqueue(unqualifiedName);
            }

            internal bool Empty
            {
                get { return _visuNamesToLoad.Count == 0; }
            }

            internal string Pop()
            {
                Debug.Assert(_visuNamesToLoad.Count > 0, "_visuNamesToLoad.Count > 0");
                return _visuNamesToLoad.Dequeue();
            }

            private Queue<string> _visuNamesToLoad = new Queue<string>();
            private HashSet<string> _handledVisus = new HashSet<string>();
        }

        /// <summary>
        /// Creates a new loader unit. All interaction goes
        /// through event handlers.
        /// </summary>
        public VisuLibLoadingHeuristically()
        {
            // A second construction throws. Subscriptions to other managers wait for
            // AllSystemInstancesCreated, when those managers exist.
            if (s_Singleton != null)
                throw new InvalidOperationException("There must be only one instance of VisuLibLoadingHeuristically");
            s_Singleton = this;

            ComponentManager.Singleton.
                AllSystemInstancesCreated +=
                new EventHandler(OnAllSystemInstancesCreated);
        }

        internal static VisuLibLoadingHeuristically Singleton
        {
            get
            {
                return s_Singleton;
            }
        }

        /// <summary>
        /// Calls before any loader exists are dropped; only LazyLoadActive creates one.
        /// </summary>
        internal void EnqueueReferences(IEnumerable<string> references)
        {
            if (_loader != null)
                _loader.EnqueueReferences(references);
        }

        internal void NotifyOfLibVisu(IVisualObject caller)
        {
            if (_loader != null)
                _loader.NotifyOfLibVisu(caller);
        }

        internal bool FullLanguageModel
        {
            get
            {
                return (_loader != null && _loader.FullLanguageModel);
            }
        }

        /// <summary>
        /// Besides answering, this replaces the loader when none exists or the primary project
        /// changed: the old loader is stopped and unhooked, and a new one for the current handle is
        /// hooked to Start. Returns false without a primary project, when CompilerVersions.GE_V35_4
        /// is false, or once the loader has finished.
        /// </summary>
        internal bool LazyLoadActive
        {
            get
            {
                IProject primProject = SystemInstances.Engine.Projects.PrimaryProject;
                if (primProject == null)
                    return false;

                if (!CompilerVersions.GE_V35_4)
                    return false;

                if (_loader == null || primProject.Handle != _loader.ProjectHandle)
                {
                    StopLoading();
                    if (_loader != null)
                        _loader.Start -= OnLoaderStart;
                    _loader = new VisuLazyLoader(primProject.Handle);
                    _loader.Start += OnLoaderStart;
                }

                // even if _loader != null you must not assume a *running* loader because
                // once loading is finished this property should return false
                return (_loader != null && !_loader.Finished);
            }
        }

        /// <summary>
        /// _ticking stops OnIdle from being subscribed twice when Start is raised repeatedly.
        /// </summary>
        private void OnLoaderStart(object sender, EventArgs e)
        {
            if (_ticking)
                return;
            _ticking = true;
            Application.Idle += OnIdle;
        }

        /// <summary>
        /// Stops the current loader permanently and unhooks the idle handler; calling it again
        /// changes nothing further.
        /// </summary>
        private void StopLoading()
        {
            if (_loader != null)
                _loader.Stop();
            if (_ticking)
                Application.Idle -= OnIdle;
            _ticking = false;
        }

        /// <summary>
        /// One tick per idle notification; the handler unhooks itself once the loader reports
        /// finished.
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            Debug.Assert(_loader != null, "_loader != null");
            _loader.LoadTick();
            if (_loader.Finished)
                StopLoading();
        }

        /// <summary>
        /// 'A.B.C' gives 'C'. A name without a dot is returned whole because LastIndexOf returns
        /// -1, and null or empty gives empty.
        /// </summary>
        private static string Unqualify(string reference)
        {
            if (string.IsNullOrEmpty(reference))
                return string.Empty;

            return reference.Substring(reference.LastIndexOf('.')+1);
        }

        /// <summary>
        /// Optional interfaces are hooked only when implemented. Without ILanguageModelManager10
        /// the libraries-loaded flag is never set, so Start never fires.
        /// </summary>
        private void OnAllSystemInstancesCreated(object sender, EventArgs e)
        {
            ILanguageModelManager10 lmm10 = SystemInstances.LanguageModelMgr as ILanguageModelManager10;
            if (lmm10 != null)
            {
                lmm10.AfterLazyLibraryLoad += OnAfterLazyLibraryLoad;
                lmm10.BeforeClearAll += OnBeforeClearAll;
                lmm10.BeforeCompile += OnBeforeCompile;
            }

            IObjectManager6 om6 = SystemInstances.ObjectMgr as IObjectManager6;
            if (om6 != null)
                om6.ProjectLoadFinished += OnProjectLoadFinished;

            SystemInstances.Engine.Projects.BeforePrimaryProjectSwitched += OnBeforePrimaryProjectSwitched;
        }

        /// <summary>
        /// Stops only when the project being left is the one the loader serves.
        /// </summary>
        private void OnBeforePrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            if (_loader != null && oldProject != null && oldProject.Handle == _loader.ProjectHandle)
                StopLoading();
        }

        private void OnProjectLoadFinished(object sender, ProjectLoadFinishedEventArgs e)
        {
            if (_loader != null)
                _loader.ProjectLoadFinished(e.ProjectHandle);
        }

        private void OnBeforeCompile(object sender, CompileEventArgs e)
        {
            StopLoading();
        }

        private void OnBeforeClearAll(object sender, EventArgs e)
        {
            StopLoading();
        }

        private void OnAfterLazyLibraryLoad(object sender, EventArgs e)
        {
            if (_loader != null)
                _loader.AfterLazyLibraryLoad();
        }

        private static VisuLibLoadingHeuristically s_Singleton;

        /// <summary>
        /// DateTime ticks are 100 ns each, which gives this value.
        /// </summary>
        private const long MaxTimeInTick = 500000; // 50 ms
        private VisuLazyLoader _loader;
        private bool _ticking;
    }
}
