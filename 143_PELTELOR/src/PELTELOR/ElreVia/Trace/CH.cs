/*
 * Static helpers for the trace commands. One checks that a path string can be parsed and is used
 * before seeding a file dialog. The other tests whether the front view, or the active view for
 * context menus, is a trace editor.
 */
using System;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Views;
using System.IO;


namespace PELTELOR.ElreVia.Trace
{
	public static class CH
	{
		public static bool IsSyntacticallyValidPath(string stFilePath)
		{
			if(stFilePath == null || stFilePath.Trim()=="" || stFilePath.IndexOfAny(Path.GetInvalidPathChars()) != -1)
				return false;

			//try and catch: -> some paths in Macintosh(~) can cause an exception.
			try
			{
				// The results are discarded; these calls only probe whether the path can be split
				// without an exception.
				Path.GetExtension(stFilePath);
				Path.GetFileName(stFilePath);
				Path.GetDirectoryName(stFilePath);
				return true;
			}
			catch { return false; }
		}

		public static bool TraceInFrontOrActiveForContextMenu(bool bContextMenu)
		{
			IEngine engine = SystemInstances.Engine;
			if(bContextMenu) return (engine.Frame != null && engine.Frame.ActiveView as ITraceEditor != null);
			return (engine.Frame != null && engine.Frame.EditorViewInFront as ITraceEditor != null);
		}
	}
}
