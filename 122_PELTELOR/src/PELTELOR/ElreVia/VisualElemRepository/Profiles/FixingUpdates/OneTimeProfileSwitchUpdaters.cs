using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElemRepository.Profiles.FixingUpdates;

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles
{
	/// <summary>
	/// The one-time updaters of a profile switch that the profile changing tasks list besides the histogram
	/// updater (text ids, inconsistent element guids, trace to runtime trace and back). Their fixes are not in the
	/// source: each finds no visualization to update, so a profile switch runs without them.
	/// </summary>
	internal abstract class NoOpOneTimeProfileSwitchUpdater : IOneTimeProfileSwitchUpdater
	{
		protected NoOpOneTimeProfileSwitchUpdater(int nOrdinal)
		{
			_nOrdinal = nOrdinal;
		}

		public void StartCheckForUpdate(int projectHandle)
		{
		}

		public void EndCheckForUpdate()
		{
		}

		public void Update(IVisualObject vo)
		{
		}

		public bool IsToUpdate(IVisualObject vo)
		{
			return false;
		}

		public int Ordinal
		{
			get { return _nOrdinal; }
		}

		public void SetProfiles(VisualizationProfile oldProfile, VisualizationProfile newProfile)
		{
		}

		private int _nOrdinal;
	}

	internal class TextIdProfileSwitchUpdater : NoOpOneTimeProfileSwitchUpdater
	{
		public TextIdProfileSwitchUpdater() : base(1) { }
	}

	internal class InconsistentGuidsProfileSwitchUpdater : NoOpOneTimeProfileSwitchUpdater
	{
		public InconsistentGuidsProfileSwitchUpdater() : base(2) { }
	}

	internal class ProfileSwitchVisuUpdaterTraceToRuntimeTrace : NoOpOneTimeProfileSwitchUpdater
	{
		public ProfileSwitchVisuUpdaterTraceToRuntimeTrace() : base(3) { }
	}

	internal class ProfileSwitchVisuUpdaterRuntimeTraceToTrace : NoOpOneTimeProfileSwitchUpdater
	{
		public ProfileSwitchVisuUpdaterRuntimeTraceToTrace() : base(4) { }
	}
}
