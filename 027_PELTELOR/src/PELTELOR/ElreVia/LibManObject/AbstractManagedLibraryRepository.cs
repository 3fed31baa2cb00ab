using System;

using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.LibManObject
{
    //////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Abstracts the support of an <see cref="IManagedLibraryRepository"/>.
    /// </summary>
    /// <remarks>
    /// Descendants only have to implement the individual methods. Legacy
    /// repository features (which may be needed by outdated dynamically
    /// linked addon components) are simulated in this class.
    /// </remarks>
    public abstract class AbstractManagedLibraryRepository : GenericObject2, IManagedLibraryRepository5, IManagedLibraryRepository4
    {
		#region event notifier variables
		private PELTELOR.ElreVia.Utilities.WeakMulticastDelegate _ehInstalled;
		private PELTELOR.ElreVia.Utilities.WeakMulticastDelegate _ehUninstalled;
		#endregion event notifier variables

		#region IManagedLibraryRepository members
		public abstract string RootFolder { get; set; }
		public abstract string Name { get; set; }

		public abstract bool Editable { get; }

		public abstract bool CheckConsistency(out string[] messages);
		public abstract int GetLibraryCount();
		public abstract IManagedLibrary GetLibrary(string stDisplayName);
		public abstract IManagedLibrary[] GetAllLibraries();
		public abstract IManagedLibrary InstallLibrary(string stPath, bool bOverwrite);
		public abstract void UninstallLibrary(IManagedLibrary library);
		//////////////////////////////////////////////////////////////////////////
		public override string ToString()
		{
			// Returns null when Name is unset.
			return Name;
		}
		#endregion

		#region event notifyers
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Raises the <see cref="AbstractManagedLibraryRepository.Installed"/> event.
		/// </summary>
		/// <param name="e">The <see cref="ManagedLibraryEventArgs"/> instance containing the event data.</param>
		protected virtual void OnInstalled(ManagedLibraryEventArgs e)
		{
			// In-process subscribers are notified first, then other processes. Overrides must call
			// the base method or the interprocess notification is lost.
			if (_ehInstalled != null)
			{
				_ehInstalled.Invoke(this, e);
			}

			// A library without a known file path is announced with an empty path rather than
			// null.
			string path = Common.ManagedLibraryMgr.GetFilePath(e.Library) ?? String.Empty;
			Common.InterprocessReliableRepositoryEvents.RaiseInstalled(path, e.Library.DisplayName);
		}
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Raises the <see cref="AbstractManagedLibraryRepository.Uninstalled"/> event.
		/// </summary>
		/// <param name="e">The <see cref="ManagedLibraryEventArgs"/> instance containing the event data.</param>
		protected virtual void OnUninstalled(ManagedLibraryEventArgs e)
		{
			if (_ehUninstalled != null)
			{
				_ehUninstalled.Invoke(this, e);
			}

			// Same order and empty-path rule as OnInstalled.
			string path = Common.ManagedLibraryMgr.GetFilePath(e.Library) ?? String.Empty;
			Common.InterprocessReliableRepositoryEvents.RaiseUninstalled(path, e.Library.DisplayName);
		}
		#endregion event notifyers

		public abstract void Destroy();

		public abstract string GetFilePath(IManagedLibrary library);

		#region event handlers
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Occurs when a new library is installed in the repository.
		/// </summary>
		public event ManagedLibraryEventHandler Installed
		{
			// Both add and remove reassign the field with the returned combined value rather than
			// changing it in place.
			add { _ehInstalled = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.CombineUnique(_ehInstalled, value); }
			remove { _ehInstalled = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.Remove(_ehInstalled, value); }
		}
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Occurs when an already installed library is removed from the repository.
		/// </summary>
		public event ManagedLibraryEventHandler Uninstalled
		{
			add { _ehUninstalled = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.CombineUnique(_ehUninstalled, value); }
			remove { _ehUninstalled = PELTELOR.ElreVia.Utilities.WeakMulticastDelegate.Remove(_ehUninstalled, value); }
		}
		#endregion event handlers

        /// <summary>
        /// Checks if the repository is available
        /// </summary>
        /// <param name="bThrowOnFailure">Indicates whether an exception should be thrown if the repository is not accessible.</param>
        /// <returns>Returns true if the repository is accessible or false otherwise.</returns>
        abstract public bool CheckAvailability(bool bThrowOnFailure);


        /// <summary>
        /// LibraryProfileManager writes the complete profile to the stream returned here and
        /// disposes it; exceptions and a null return are absorbed there, so a read-only repository
        /// may throw.
        /// </summary>
        abstract public System.IO.Stream CreateLibraryProfileStream();
        /// <summary>
        /// Read by LibraryProfileManager when it builds its tables; exceptions are absorbed there
        /// and a null or empty stream counts as an empty profile. A non-seekable stream fails at
        /// the Length check and the repository is skipped.
        /// </summary>
        abstract public System.IO.Stream OpenLibraryProfileStream();


        #region IManagedLibraryRepository4 Members
		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Moves the library file and the supplementary file into quarantine, if possible.
		/// </summary>
		/// <param name="library">The library to move into quarantine.</param>
		public abstract void MoveLibraryIntoQuarantine(IManagedLibrary library);
        #endregion

        #region IManagedLibraryRepository5 Members
        public abstract bool IsInCompoundOperation { get; }
        public abstract bool OmitUpdateLibraryBrowserCache { get; set; }
        #endregion

        #region IReliableFileRepository members
        //////////////////////////////////////////////////////////////////////////
        public abstract void HandleInstalled(ReliableRepositoryEventArgs e);
        //////////////////////////////////////////////////////////////////////////
        public abstract void HandleUninstalled(ReliableRepositoryEventArgs e);
        #endregion

        #region IManagedLibraryRepository2 Members
        //////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Begins a compound operation. In a compound operation several calls 
		/// to methods or properties which modify the repository may be bundled 
		/// into a small amount of time-consuming updates, this way hurting
		/// performance and stability a lot less.
		/// This method is synchronized with the installation and deinstallation,
		/// and updates of the library profile manager.
		/// Each call to <see cref="BeginCompoundOperation"/> increments
		/// a local reference counter by 1. So a compound operation is started on the first
		/// call and "retriggered" on subsequent calls. Once the balance of calls to
		/// BeginCompoundOperation and <see cref="EndCompoundOperation"/> is not negative
		/// any more (i.e. there are no more calls to #BeginCompoundOperation than
		/// there are balancing calls to #EndCompoundOperation), this signals the
		/// end of the compound operation. With that a compound operation is designed
		/// to be mutually exclusive to normal operations.
		/// </summary>
		/// <remarks>
		/// Note that the first call is not started on actual calls to
		/// BeginCompoundOperation, but after the corresponding \ref ILockable2.Lock "Lock" call.
		/// This guarantees exclusive compound operation which is mutually exclusive
		/// to all non-compound operations.
		/// </remarks>
		public abstract void BeginCompoundOperation();

		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Ends a compound operation. In a compound operation several calls 
		/// to methods or properties which modify the repository may be bundled 
		/// into a small amount of time-consuming updates, this way hurting
		/// performance and stability a lot less.
		/// This method is synchronized with the installation and deinstallation,
		/// and updates of the library profile manager.
		/// Each call to <see cref="EndCompoundOperation"/> decrements
		/// a local reference counter by 1. So a compound operation is started on the first
		/// call when the counter was at 0 before that call, and "retriggered"
		/// on every call when the counter was already above 1.
		/// Once the balance of calls to <see cref="BeginCompoundOperation"/>
		/// and BeginCompoundOperation is not negative any more (i.e. there are no more
		/// calls to BeginCompoundOperation than there are balancing calls to
		/// BeginCompoundOperation), this signals the end of the compound operation.
		/// With that a compound operation is designed
		/// to be mutually exclusive to normal operations.
		/// </summary>
		/// <remarks>
		/// Note that the last call started does not end the lock, just
		/// the Compound Operation. The Lock is released a subsequent call to
		/// ILockable2.Lock. This guarantees exclusive compound operation which is mutually exclusive
		/// to all non-compound operations.
		/// </remarks>
		public abstract void EndCompoundOperation();
        #endregion
    }
}
