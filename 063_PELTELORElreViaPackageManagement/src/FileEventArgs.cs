using System;

namespace PELTELOR.ElreVia.PackageManagement {
	/// <summary>
	/// Event arguments carrying a file name.
	/// </summary>
	public class FileEventArgs : EventArgs {
		/// <summary>
		/// Holds the name exactly as passed; null is not rejected and Filename returns it
		/// unchanged.
		/// </summary>
		private string _stFilename;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="stFilename">full file name</param>
		public FileEventArgs(string stFilename) {
			_stFilename = stFilename;
		}
		/// <summary>
		/// File name accessor
		/// </summary>
		/// <returns>full file name</returns>
		public string Filename {
			get {
				return _stFilename;
			}
		}
	}
}
