/*
 * Shows how far the primary project has loaded in the status bar. While objects are still loading
 * it shows a percentage; once they are loaded, it shows how many libraries are still queued, if
 * the language model manager is an ILanguageModelManager9. The object total is captured when the
 * primary project switches and read by Text on each query.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.NavigatorControl
{
	/// <summary>
	/// Status field showing the within-project loading progress.
	/// </summary>
	[TypeGuid("{1C276AB8-1268-4a97-BFE3-6A3838E26C4B}")]
	public class LazyLoadProgressStatusField : ITextStatusField
	{
		public LazyLoadProgressStatusField()
		{
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
		}

		public string Text
		{
			get {
				if (_nObjectsTotal > 0) {
					int nObjectsToLoad;
					if (!SystemInstances.ObjectMgr.IsLoadProjectFinished(SystemInstances.Engine.Projects.PrimaryProject.Handle, out nObjectsToLoad)) {
						string fmt = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LazyLoadProgress");
						// Percentage loaded in integer arithmetic: with 400 objects in total and
						// 100 still to load, 100 * 300 / 400 gives 75.
						return string.Format(fmt, 100 * (_nObjectsTotal - nObjectsToLoad) / _nObjectsTotal);
					}
					if (SystemInstances.LanguageModelMgr is ILanguageModelManager9 lmm9 && lmm9.PendingLibrariesInLoadQueue > 0) {
						string fmt = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DelayedLibraries");
						return string.Format(fmt, lmm9.PendingLibrariesInLoadQueue);
					}
					return string.Empty;
				}
				return string.Empty;
			}
		}

		public int Width { get { return 240; } }

		public ICommand DoubleClickCommand { get { return null; } }

		public Color BackColor { get { return Color.Transparent; } }

		public Color ForeColor { get { return SystemColors.ControlText; } }

		/// <summary>
		/// The field is visible while it has a progress text to show.
		/// </summary>
		public bool Visible { get { return Text.Length > 0; } }

		private int _nObjectsTotal;
		private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			_nObjectsTotal = 0;
			// A zero total, including when no project is active, makes Text empty and so hides the
			// field.
			if (newProject != null) _nObjectsTotal = SystemInstances.ObjectMgr.GetObjectCount(newProject.Handle);
		}
	}
}
