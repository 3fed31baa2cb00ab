// Part of the stand-in for the platform: the package engine's path change event of a path-based item (implemented by part 063, used by 128, 012, 113).
using System;

namespace PELTELOR.ElreVia.PackageManagement
{
	public delegate void PathChangedEventHandler(object sender, PathChangedEventArgs e);

	public class PathChangedEventArgs : EventArgs
	{
		public PathChangedEventArgs(object item, IPath oldPath, IPath newPath)
		{
			Item = item;
			OldPath = oldPath;
			NewPath = newPath;
		}
		public object Item { get; private set; }
		public IPath OldPath { get; private set; }
		public IPath NewPath { get; private set; }
	}
}
