namespace PELTELOR.ElreVia.VisualObject {
	using PELTELOR.ElreVia.Core.Online;
	
	/// <summary>
	/// This class takes the state information when the
	/// directory service is opened.
	/// </summary>
	internal class DirServiceStateInformation {
		
		#region Members
		private IDirectoryFunctionService _dirService;
		#endregion Members
		
		#region Constructor
		/// <summary>
		/// Creates a new instance of <see cref="DirServiceStateInformation"/>.
		/// </summary>
		/// <param name="dirService">The directory service.</param>
		public DirServiceStateInformation(IDirectoryFunctionService dirService) {
			// The service is stored as given, null included, and never replaced afterwards.
			_dirService = dirService;
		}
		#endregion Constructor
		
		public IDirectoryFunctionService DirService {
			get {
				return _dirService;
			}
		}
	}
}
