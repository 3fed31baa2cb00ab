/*
 * Acts as the single process-wide store of visualization styles, spread over an ordered collection
 * of RepositorySource folders. The constructor registers the instance and then waits before
 * loading the source list from the options. It first waits for the component manager to report the
 * engine, then for the engine's Initialized event, and Sources stays null until that load has run.
 * Install and uninstall calls cast the given source to RepositorySource and parse the style. They
 * then raise a cancellable -ing event, change the folder, and raise the -ed event followed by
 * InstallationChanged. Changes to the collection are written back to the options and forwarded to
 * this class's own weakly held subscribers.
 */
#region Using Directives

using System;
using System.IO;
using System.Collections.Generic;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

#endregion

namespace PELTELOR.ElreVia.VisualStyles
{
	#region Class Repository
	[SystemInterface("PELTELOR.ElreVia.VisualStyles.IVisualizationStylesRepository")]
	[TypeGuid("{5ABC7198-6AD6-44cf-9798-53ED3172A54A}")]
	public class Repository : IVisualizationStylesRepository
	{
		#region Constructor
		/// <summary>
		/// Only one instance may exist. s_Singleton is set before any engine hookup, so
		/// Repository.Singleton is usable at once. Loading of the sources is deferred: if the
		/// engine system instance already exists we wait for its Initialized event, otherwise we
		/// first wait for the component manager to report it.
		/// </summary>
		public Repository()
		{
			if (s_Singleton != null)
				throw new InvalidOperationException("Only one instance of PELTELOR.ElreVia.VisualStyles.Repository allowed");
			s_Singleton = this;
			// NeededSystemInstancesAvailable checks only for the IEngine system instance.
			// Whichever branch runs, Initialize is reached through OnEngineInitialized.
			if (NeededSystemInstancesAvailable())
				AttachToSystemInstances();
			else
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnSystemInstanceCreated);
		}
		#endregion

		#region Interface Implementations

		#region IVisualizationStylesRepository Members
		public IRepositorySourceCollection Sources
		{
			// Stays null until Initialize has loaded the collection; after a failed load it is an
			// empty collection.
			get { return _repSources; }
        }

        public IVisualizationStyle CreateVisualizationStyle(string stFile)
        {
            if (stFile == null)
                throw new ArgumentNullException("stFile");

            // Parsing alone: nothing is installed and no event is raised.
            return StylesParser.ParseFile(stFile);
        }

        public IVisualizationStyle CreateVisualizationStyle(Stream stream, string stLocation)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (stLocation == null)
                throw new ArgumentNullException("stLocation");

            // Callers that reuse a stream must position it themselves; InstallVisualizationStyle
            // seeks it to offset 0 before calling this.
            StylesParser prsr = new StylesParser(stream, stLocation);
            return prsr.ParseStyle();
        }

		public IVisualizationStyleIdentification ParseDisplayName(string stDisplayName)
		{
			if (stDisplayName == null)
				throw new ArgumentNullException("stDisplayName");

			IVisualizationStyleIdentification ident;
			// Unlike CheckedParseDisplayName, the success flag is ignored. A malformed name does
			// not throw, and the caller gets whatever the helper left in the out value.
			DisplayNameHelper.TryParseDisplayName(stDisplayName, out ident);
			return ident;
		}
		
        public IVisualizationStyle InstallVisualizationStyle(IRepositorySource repository, string stFile)
        {
            if (repository == null)
                throw new ArgumentNullException("repository");

            // stFile is not checked here, so File.OpenRead throws for a null or missing path. The
            // file's directory becomes stLocation. The stream is closed only after installation
            // has finished, because Install reads it again.
            using (FileStream fileStream = File.OpenRead(stFile))
                return InstallVisualizationStyle(repository, fileStream, Path.GetDirectoryName(stFile));
        }

        public IVisualizationStyle InstallVisualizationStyle(IRepositorySource repository, Stream stream, string stLocation)
        {
            // cast the repository:
            RepositorySource repos = CheckedCastRepository(repository);
            //check the arguments:
            if (stream == null)
                throw new ArgumentNullException("stream");
            // The stream is read twice: once by CreateVisualizationStyle and once by
            // RepositorySource.Install after it seeks back to offset 0. A forward-only stream is
            // therefore rejected.
            if (!stream.CanRead || !stream.CanSeek)
                throw new ArgumentException("A readable stream that can be seeked to the start position is necessary", "stream");
            if (stLocation == null)
                throw new ArgumentNullException("stLocation");

            stream.Seek(0, SeekOrigin.Begin);
            IVisualizationStyle st = CreateVisualizationStyle(stream, stLocation);
            // A StyleInstalling handler can cancel by setting CancelException on the args. The
            // exception is thrown here, before anything on disk changes.
            RaiseStyleInstalling(repository, st);
            // Install replaces an existing folder of the same identification, copies the images
            // and writes the rewritten style file. On failure it removes the partly written folder
            // and throws VisualStylesRepositoryException, so no Installed event is raised.
            repos.Install(st, stream, stLocation);

            // The returned style is read back from the installed file. The lookup covers only the
            // target source.
            st = repos.FindStyleByIdent(st.Identification);
            // If the written file cannot be parsed back, FindStyleByIdent returns null, and both
            // the event and the caller receive null.
            RaiseStyleInstalled(repository, st);
            return st;
        }

        public void UninstallVisualizationStyle(IRepositorySource repository, IVisualizationStyle style)
        {
            CheckedCastRepository(repository);
            if (style == null)
                throw new ArgumentNullException("style");
            if (style.Identification == null)
                throw new ArgumentException("style", "Identification missing");

            UninstallVisualizationStyle(repository, style.Identification);
        }

        public void UninstallVisualizationStyle(IRepositorySource repository, string stDisplayName)
        {
            // Throws VisualStylesRepositoryException for a display name with invalid syntax,
            // rather than treating it as not installed.
            IVisualizationStyleIdentification ident = CheckedParseDisplayName(stDisplayName);
            UninstallVisualizationStyle(repository, ident);
        }

        public void UninstallVisualizationStyle(IRepositorySource repository, IVisualizationStyleIdentification ident)
        {
            RepositorySource repos = CheckedCastRepository(repository);
            if (ident == null)
                throw new ArgumentNullException("ident");

            IVisualizationStyle style;
            style = repos.FindStyleByIdent(ident);
            // A style not found in this source is a silent no-op: no events are raised and nothing
            // is deleted.
            if (style == null)
                return;

            // A handler may cancel through CancelException. The thrown exception leaves the style
            // folder untouched and suppresses StyleUninstalled.
            RaiseStyleUninstalling(repository, style);
            repos.Uninstall(style.Identification);
            RaiseStyleUninstalled(repository, style);
        }
		
		public bool CheckConsistency(string stRootfolder, string stReposName, out IEnumerable<string> messages)
        {
            // Works on the given folder and name, independent of the configured sources. messages
            // collects the findings and the bool is the checker's verdict.
            RepositoryConsistencyChecker checker = new RepositoryConsistencyChecker(stRootfolder, stReposName);
            return checker.Check(out messages);
        }

        public IEnumerable<IVisualizationStyleIdentification> GetAllStyles(IRepositorySource repository)
        {
            RepositorySource repos = CheckedCastRepository(repository);
            return repos.GetAllStyles();
        }

        public IEnumerable<IVisualizationStyleIdentification> GetAllStyles()
        {
            // merge all and overide styles with same display name
            Dictionary<string, IVisualizationStyleIdentification> idents = new Dictionary<string, IVisualizationStyleIdentification>();
            // Earlier sources win: the first identification seen for a display name is kept, and
            // later ones with the same name are skipped. For example, sources A then B both
            // holding display name X yield only A's X.
            foreach (IRepositorySource rep in _repSources)
                foreach (IVisualizationStyleIdentification ident in GetAllStyles(rep))
                    if (!idents.ContainsKey(ident.DisplayName))
                        idents.Add(ident.DisplayName, ident);
            return idents.Values;
        }

        public IEnumerable<IVisualizationStyleIdentification> GetAllStyles(string stVendor, string stName, Version version)
        {
			List<IVisualizationStyleIdentification> results = new List<IVisualizationStyleIdentification>();
			// Filters the merged list, so only the winning entry per display name is considered. A
			// null argument matches anything; strings are compared exactly and case-sensitively,
			// and Version by value. For example, (v, null, null) returns every merged style whose
			// Company is v.
			foreach (IVisualizationStyleIdentification ident in GetAllStyles())
				if ((stVendor==null || ident.Company==stVendor) && (stName==null || ident.Name==stName) && (version==null || (Version)ident.Version==version))
					results.Add(ident);
			return results;
        }

		public IVisualizationStyle FindStyle(string stDisplayName, out IRepositorySource repository)
        {
            IVisualizationStyleIdentification ident = CheckedParseDisplayName(stDisplayName);
            return FindStyle(ident, out repository);
		}

        public IVisualizationStyle FindStyle(IVisualizationStyleIdentification ident, out IRepositorySource repository)
        {
            if (ident == null)
                throw new ArgumentNullException("ident");

            // Walks the sources' internal list and stops at the first source holding a parsable
            // style file for ident; that source is passed out with the style.
            foreach (RepositorySource rep in _repSources._Sources)
            {
                IVisualizationStyle st = rep.FindStyleByIdent(ident);
                if (st != null)
                {
                    repository = rep;
                    return st;
                }
            }
            // Not found in any source: both the result and the out source are null.
            repository = null;
            return null;
		}

		public IVisualizationStyle FindStyle(string stDisplayName, IRepositorySource repository)
		{
            IVisualizationStyleIdentification ident = CheckedParseDisplayName(stDisplayName);
            return FindStyle(ident, repository);
		}

		public IVisualizationStyle FindStyle(IVisualizationStyleIdentification ident, IRepositorySource repository)
		{
            if (ident == null)
                throw new ArgumentNullException("ident");

            RepositorySource repos = CheckedCastRepository(repository);
            return repos.FindStyleByIdent(ident);
		}

        public IVisualizationStyle FindStyle(string stDisplayName)
        {
            IVisualizationStyleIdentification ident = CheckedParseDisplayName(stDisplayName);
            return FindStyle(ident);
        }

        public IVisualizationStyle FindStyle(IVisualizationStyleIdentification ident)
        {
            // Same search across all sources with the found source discarded; a null ident still
            // throws ArgumentNullException there.
            IRepositorySource repos;
            return FindStyle(ident, out repos);
        }
		
        #endregion

        #region IVisualizationStylesRepository Events
        /// <summary>
        /// Each event keeps its handlers in its own WeakMulticastDelegate field instead of a plain
        /// delegate. CombineUnique adds and Remove detaches, and the private raisers call Invoke
        /// with a sender/args array.
        /// </summary>
        public event EventHandler<RepositorySourceAddingEventArgs> RepositorySourceAdding
        {
            add { _ehRepSourceAdding = WeakMulticastDelegate.CombineUnique(_ehRepSourceAdding, value); }
            remove { _ehRepSourceAdding = WeakMulticastDelegate.Remove(_ehRepSourceAdding, value); }
        }

        public event EventHandler<RepositorySourceEventArgs> RepositorySourceAdded
        {
            add { _ehRepSourceAdded = WeakMulticastDelegate.CombineUnique(_ehRepSourceAdded, value); }
            remove { _ehRepSourceAdded = WeakMulticastDelegate.Remove(_ehRepSourceAdded, value); }
        }

        public event EventHandler<RepositorySourceRemovingEventArgs> RepositorySourceRemoving
        {
            add { _ehRepSourceRemoving = WeakMulticastDelegate.CombineUnique(_ehRepSourceRemoving, value); }
            remove { _ehRepSourceRemoving = WeakMulticastDelegate.Remove(_ehRepSourceRemoving, value); }
        }

        public event EventHandler<RepositorySourceEventArgs> RepositorySourceRemoved
        {
            add { _ehRepSourceRemoved = WeakMulticastDelegate.CombineUnique(_ehRepSourceRemoved, value); }
            remove { _ehRepSourceRemoved = WeakMulticastDelegate.Remove(_ehRepSourceRemoved, value); }
        }

        public event EventHandler<RepositorySourceMovingEventArgs> RepositorySourceMoving
        {
            add { _ehRepSourceMoving = WeakMulticastDelegate.CombineUnique(_ehRepSourceMoving, value); }
            remove { _ehRepSourceMoving = WeakMulticastDelegate.Remove(_ehRepSourceMoving, value); }
        }

        public event EventHandler<RepositorySourceMovedEventArgs> RepositorySourceMoved
        {
            add { _ehRepSourceMoved = WeakMulticastDelegate.CombineUnique(_ehRepSourceMoved, value); }
            remove { _ehRepSourceMoved = WeakMulticastDelegate.Remove(_ehRepSourceMoved, value); }
        }

        public event EventHandler<RepositorySourceStyleInstallationChangingEventArgs> StyleInstalling
        {
            add { _ehStyleInstalling = WeakMulticastDelegate.CombineUnique(_ehStyleInstalling, value); }
            remove { _ehStyleInstalling = WeakMulticastDelegate.Remove(_ehStyleInstalling, value); }
        }

        public event EventHandler<RepositorySourceStyleEventArgs> StyleInstalled
        {
            add { _ehStyleInstalled = WeakMulticastDelegate.CombineUnique(_ehStyleInstalled, value); }
            remove { _ehStyleInstalled = WeakMulticastDelegate.Remove(_ehStyleInstalled, value); }
        }

        public event EventHandler<RepositorySourceStyleInstallationChangingEventArgs> StyleUninstalling
        {
            add { _ehStyleUninstalling = WeakMulticastDelegate.CombineUnique(_ehStyleUninstalling, value); }
            remove { _ehStyleUninstalling = WeakMulticastDelegate.Remove(_ehStyleUninstalling, value); }
        }

        public event EventHandler<RepositorySourceStyleEventArgs> StyleUninstalled
        {
            add { _ehStyleUninstalled = WeakMulticastDelegate.CombineUnique(_ehStyleUninstalled, value); }
            remove { _ehStyleUninstalled = WeakMulticastDelegate.Remove(_ehStyleUninstalled, value); }
        }

        public event EventHandler InstallationChanged
        {
            add { _ehInstallationChanged = WeakMulticastDelegate.CombineUnique(_ehInstallationChanged, value); }
            remove { _ehInstallationChanged = WeakMulticastDelegate.Remove(_ehInstallationChanged, value); }
        }
        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// Null until the constructor has run; there is no lazy creation here.
        /// </summary>
        internal static Repository Singleton
		{
			get
			{
				return s_Singleton;
			}
        }
        #endregion

        #region Methods

        #region Interface chekers and casters
        private IVisualizationStyleIdentification CheckedParseDisplayName(string stDisplayName)
        {
            if (stDisplayName == null)
                throw new ArgumentNullException("stDisplayName");

            IVisualizationStyleIdentification ident;
            // Used by every overload taking a display name except ParseDisplayName, so there
            // invalid syntax surfaces as VisualStylesRepositoryException.
            if (!DisplayNameHelper.TryParseDisplayName(stDisplayName, out ident))
                throw new VisualStylesRepositoryException("Invalid syntax for a displayname: " + stDisplayName);
            return ident;
        }

        private RepositorySource CheckedCastRepository(IRepositorySource repository)
        {
            if (repository == null)
                throw new ArgumentNullException("repository");
            // Only RepositorySource is accepted, since the work is done by its internal Install,
            // Uninstall, FindStyleByIdent and GetAllStyles. Any other IRepositorySource
            // implementation throws ArgumentException.
            RepositorySource repos = repository as RepositorySource;
            if (repos == null)
                throw new ArgumentException("repository", "Unexpected type");
            return repos;
        }
        #endregion
		
		#region Initialization / SystemInstances
		private void OnSystemInstanceCreated(object sender, EventArgs e)
		{
			// Runs for every new system instance until the engine is available, then removes
			// itself so attaching happens once. Removal with a new delegate works because
			// delegates compare by target and method.
			if (NeededSystemInstancesAvailable())
			{
				AttachToSystemInstances();
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(OnSystemInstanceCreated);
			}
		}

		private void AttachToSystemInstances()
		{
            // The sources are not read yet: Initialize runs only after the engine signals
            // Initialized.
            SystemInstances.Engine.Initialized += new EngineStateHandler(OnEngineInitialized);
		}

		private bool NeededSystemInstancesAvailable()
		{
			return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName);
        }

        private void OnEngineInitialized()
        {
            // Detaches first, so a later Initialized signal does not reload the sources.
            SystemInstances.Engine.Initialized -=new EngineStateHandler(OnEngineInitialized);
            Initialize(); 
        }

        private void Initialize()
        {
            try
            {
                InitReadFromOptions();
            }
            catch (Exception ex)
            {
                // A failed load does not escape into the engine's Initialized handler. The message
                // is formatted now and shown once the engine reports UI or console ready.
                string stMsg = string.Format(Resources.Strings.ExceptionDuringRepositoryInit, ex.Message);
                new UIReadyDelayedErrorMessage(stMsg);
            }
        }

        /// <summary>
        /// Helper class: display an Error than register to Engine.UIReady and deregister from it after it's shown
        /// </summary>
        private class UIReadyDelayedErrorMessage
        {
            /// <summary>
            /// Subscribes to UIReady and, when the engine also implements IEngine7, to
            /// ConsoleReady. Whichever fires first shows the error and detaches both handlers, so
            /// it is shown once.
            /// </summary>
            public UIReadyDelayedErrorMessage(string st)
            {
                _stMsg = st;
                SystemInstances.Engine.UIReady += new EngineStateHandler(ShowMessage);
                IEngine7 engine7 = SystemInstances.Engine as IEngine7;
                if (engine7 != null)
                    engine7.ConsoleReady += ShowMessage;
                // The static reference keeps the pending instance reachable from this class until
                // ShowMessage clears it. A second instance replaces the reference while its own
                // engine subscriptions remain.
                s_msg = this;
            }
            private void ShowMessage()
            {
                SystemInstances.Engine.MessageService.Error(_stMsg);
                SystemInstances.Engine.UIReady -= new EngineStateHandler(ShowMessage);
                IEngine7 engine7 = SystemInstances.Engine as IEngine7;
                if (engine7 != null)
                    engine7.ConsoleReady -= ShowMessage;

                s_msg = null;
            }
            string _stMsg;
            static UIReadyDelayedErrorMessage s_msg;            
        }

        private void InitReadFromOptions()
        {
            try
            {
                // Handlers are removed from any previously loaded collection before it is
                // replaced, so it no longer writes options or forwards events.
                DetachFromSourcesCollection();
                _repSources = OptionsHelper.LoadRepositorySources();
                // No stored sources, or an empty list, falls back to the predefined collection
                // with the system repository.
                if (_repSources == null || _repSources.Count == 0)
                    _repSources = RepositorySourceCollection.SourcesWithSystemRepository;
                // Applied to loaded and fallback lists alike.
                _repSources.AssureSystemRepository();
            }
            catch
            {
                // On any failure Sources becomes an empty collection and the exception is rethrown
                // to Initialize. AttachToSourcesCollection is then skipped, so edits to that
                // collection are neither stored nor forwarded.
                _repSources = new RepositorySourceCollection();
                throw;
            }
            AttachToSourcesCollection();
        }

        private void StoreOptions()
        {
            // Writes the whole collection, not just the changed source; called after each
            // completed add, remove or move.
            OptionsHelper.StoreRepositorySources(_repSources);
        }
        #endregion

        #region Repository events (attach, detach, on, raise)

        private void AttachToSourcesCollection()
        {
            // These six handlers persist the collection and forward its events;
            // DetachFromSourcesCollection removes exactly the same set.
            _repSources.RepositorySourceAdding +=new EventHandler<RepositorySourceAddingEventArgs>(OnRepositorySourceAdding);
            _repSources.RepositorySourceAdded +=new EventHandler<RepositorySourceEventArgs>(OnRepositorySourceAdded);
            _repSources.RepositorySourceRemoving += new EventHandler<RepositorySourceRemovingEventArgs>(OnRepositorySourceRemoving);
            _repSources.RepositorySourceRemoved +=new EventHandler<RepositorySourceEventArgs>(OnRepositorySourceRemoved);
            _repSources.RepositorySourceMoving +=new EventHandler<RepositorySourceMovingEventArgs>(OnRepositorySourceMoving);
            _repSources.RepositorySourceMoved +=new EventHandler<RepositorySourceMovedEventArgs>(OnRepositorySourceMoved);
        }

        private void DetachFromSourcesCollection()
        {
            if (_repSources != null)
            {
                _repSources.RepositorySourceAdding -=new EventHandler<RepositorySourceAddingEventArgs>(OnRepositorySourceAdding);
                _repSources.RepositorySourceAdded -=new EventHandler<RepositorySourceEventArgs>(OnRepositorySourceAdded);
                _repSources.RepositorySourceRemoving -=new EventHandler<RepositorySourceRemovingEventArgs>(OnRepositorySourceRemoving);
                _repSources.RepositorySourceRemoved -=new EventHandler<RepositorySourceEventArgs>(OnRepositorySourceRemoved);
                _repSources.RepositorySourceMoving -=new EventHandler<RepositorySourceMovingEventArgs>(OnRepositorySourceMoving);
                _repSources.RepositorySourceMoved -=new EventHandler<RepositorySourceMovedEventArgs>(OnRepositorySourceMoved);
            }
        }

        private void OnRepositorySourceAdded(object sender, RepositorySourceEventArgs e)
        {
            // Order matters here. The options are stored before subscribers hear of the change,
            // and InstallationChanged follows. The collection's own sender is forwarded, not this
            // repository.
            StoreOptions();
            if (_ehRepSourceAdded != null)
                _ehRepSourceAdded.Invoke(new object[] { sender, e });
            RaiseInstallationChanged();
        }

        private void OnRepositorySourceRemoved(object sender, RepositorySourceEventArgs e)
        {
            StoreOptions();
            if (_ehRepSourceRemoved != null)
                _ehRepSourceRemoved.Invoke(new object[] { sender, e });
            RaiseInstallationChanged();
        }

        private void OnRepositorySourceMoved(object sender, RepositorySourceMovedEventArgs e)
        {
            StoreOptions();
            if (_ehRepSourceMoved != null)
                _ehRepSourceMoved.Invoke(new object[] { sender, e });
            RaiseInstallationChanged();
        }

        private void OnRepositorySourceAdding(object sender, RepositorySourceAddingEventArgs e)
        {
            // The -ing events are only forwarded: nothing is stored and no InstallationChanged is
            // raised.
            if (_ehRepSourceAdding != null)
                _ehRepSourceAdding.Invoke(new object[] { sender, e });
        }

        private void OnRepositorySourceRemoving(object sender, RepositorySourceRemovingEventArgs e)
        {
            if (_ehRepSourceRemoving != null)
                _ehRepSourceRemoving.Invoke(new object[] { sender, e });
        }

        private void OnRepositorySourceMoving(object sender, RepositorySourceMovingEventArgs e)
        {
            if (_ehRepSourceMoving != null)
                _ehRepSourceMoving.Invoke(new object[] { sender, e });
        }

        private void RaiseStyleInstalling(IRepositorySource repository, IVisualizationStyle style)
        {
            if (_ehStyleInstalling != null)
            {
                // Args are created only when someone is subscribed, so with no handlers the
                // installation cannot be cancelled. A handler setting CancelException aborts the
                // install by having that exception thrown to the caller.
                RepositorySourceStyleInstallationChangingEventArgs args = new RepositorySourceStyleInstallationChangingEventArgs(repository, style);
                _ehStyleInstalling.Invoke(new object[] { this, args });
                if (args.CancelException != null)
                    throw args.CancelException;
            }
        }

        private void RaiseStyleInstalled(IRepositorySource repository, IVisualizationStyle style)
        {
            if (_ehStyleInstalled != null)
                _ehStyleInstalled.Invoke(new object[] { this, new RepositorySourceStyleEventArgs(repository, style) });
            // InstallationChanged is raised even when StyleInstalled has no subscribers.
            RaiseInstallationChanged();
        }

        private void RaiseStyleUninstalling(IRepositorySource repository, IVisualizationStyle style)
        {
            if(_ehStyleUninstalling != null)
            {
                // Same cancellation scheme as RaiseStyleInstalling; the exception is thrown before
                // RepositorySource.Uninstall runs.
                RepositorySourceStyleInstallationChangingEventArgs args = new RepositorySourceStyleInstallationChangingEventArgs(repository, style);
                _ehStyleUninstalling.Invoke(new object[] { this, args });
                if (args.CancelException != null)
                    throw args.CancelException;
            }
        }

        private void RaiseStyleUninstalled(IRepositorySource repository, IVisualizationStyle style)
        {
            if (_ehStyleUninstalled != null)
                _ehStyleUninstalled.Invoke(new object[] { this, new RepositorySourceStyleEventArgs(repository, style) });
            RaiseInstallationChanged();
        }

        private void RaiseInstallationChanged()
        {
            // The sender is this repository and the args are EventArgs.Empty; raised only after
            // style and source changes have completed.
            if (_ehInstallationChanged != null)
                _ehInstallationChanged.Invoke(new object[] { this, EventArgs.Empty });
        }
        #endregion

        #endregion

        #region Fields
        /// <summary>
        /// Set once by the constructor and never cleared.
        /// </summary>
        private static Repository s_Singleton;

        /// <summary>
        /// Replaced as a whole by InitReadFromOptions; the forwarding handlers are attached to
        /// whichever instance is current.
        /// </summary>
        RepositorySourceCollection _repSources;

        // we use WeakMulticastDelegate for the events to make it work in really any client version. 
        // see weakmulticast docu for more
        WeakMulticastDelegate _ehRepSourceAdding;
        WeakMulticastDelegate _ehRepSourceAdded;
        WeakMulticastDelegate _ehRepSourceRemoving;
        WeakMulticastDelegate _ehRepSourceRemoved;
        WeakMulticastDelegate _ehRepSourceMoving;
        WeakMulticastDelegate _ehRepSourceMoved;
        WeakMulticastDelegate _ehStyleInstalling;
        WeakMulticastDelegate _ehStyleInstalled;
        WeakMulticastDelegate _ehStyleUninstalling;
        WeakMulticastDelegate _ehStyleUninstalled;
        WeakMulticastDelegate _ehInstallationChanged;
		#endregion
	}
	#endregion
}
