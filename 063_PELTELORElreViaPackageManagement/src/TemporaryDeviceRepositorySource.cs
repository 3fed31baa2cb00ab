using System;
using System.IO;

using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// Each instance owns a new GUID-named folder under the system temp path.
	/// </summary>
	internal class TemporaryDeviceRepositorySource : IRepositorySource, IDisposable
	{
		private string _stRootFolder;

		internal TemporaryDeviceRepositorySource()
		{
			// Create a temporary repository for the package.
			_stRootFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(_stRootFolder);
		}
		#region IRepositorySource Members
		/// <summary>
		/// The setters ignore their values, so the name and location stay fixed.
		/// </summary>
		public string RepositoryName
		{
			get { return "Temporary Package Repository"; }
			set { /* invariant */ }
		}

		public string LocationUrl
		{
			get { return _stRootFolder; }
			set { /* invariant */ }
		}

		public bool Internal
		{
			get { return true; }
		}

		#endregion
		#region IDisposable Members

		/// <summary>
		/// Deletes the folder recursively, so anything stored in this repository is lost.
		/// </summary>
		public void Dispose()
		{
			// Delete the temporary package folder, as well as all its contents.
			Directory.Delete(_stRootFolder, true);
		}

		#endregion
	}
}
