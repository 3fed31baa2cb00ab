using System;
using System.IO;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceRepository
{
	internal static class Common
	{
		/// <summary>The system instance of the device repository.</summary>
		internal static IDeviceRepository3 Repository
		{
			get { return (IDeviceRepository3)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName); }
		}

		internal static string NormalizePath(string stPath)
		{
			bool bValid;
			return NormalizePath(stPath, out bValid);
		}

		/// <summary>
		/// The full path of a folder given as path or file: URL, without a trailing separator;
		/// bValid tells whether it is a rooted path. An invalid one is given back trimmed.
		/// </summary>
		internal static string NormalizePath(string stPath, out bool bValid)
		{
			bValid = false;
			if (stPath == null)
				return null;
			string stResult = stPath.Trim();
			try
			{
				Uri uri;
				if (Uri.TryCreate(stResult, UriKind.Absolute, out uri) && uri.IsFile)
					stResult = uri.LocalPath;
				if (!Path.IsPathRooted(stResult))
					return stResult;
				stResult = Path.GetFullPath(stResult);
				string stRoot = Path.GetPathRoot(stResult);
				if (stResult.Length > stRoot.Length)
					stResult = stResult.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				bValid = true;
			}
			catch (ArgumentException)
			{
			}
			catch (NotSupportedException)
			{
			}
			return stResult;
		}
	}
}
