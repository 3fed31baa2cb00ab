using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// Signature for a library browser filter callback function adhering to
	/// the signature needed by <see cref="LibManManager.RemoteLibraryBrowserLibraryFilterCallback"/>.
	/// </summary>
	internal delegate bool LibraryBrowserFilterCallback(IManagedLibrary managedLibrary, IManagedLibraryManager managedLibraryManager, bool bExpertMode);
}
