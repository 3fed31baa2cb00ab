namespace PELTELOR.ElreVia.VisualElemRepository {
	internal interface IMessageCanAddObjectPrefix {
		void PrefixIfPossible();
	}

	/// <summary>
	/// Represents an undoable action in the visulaization editor, like move/resize etc.
	/// </summary>
	public interface IUndoAction {
		/// <summary>
		/// Called by the visualization editor if an undo should be done
		/// Return a list of (ITypeNode)visualElements or null (failed or nothing to do) 
		/// </summary>
		object Undo();

		/// <summary>
		/// Called by the visualization editor if an redo should be done
		/// Return a list of (ITypeNode)visualElements or null (failed or nothing to do) 
		/// </summary>
		object Redo();

		/// <summary>
		/// Called by the visualization editor if the undo action should be finished. Free ressources.
		/// </summary>
		void Finish();
	}


}

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles.FixingUpdates
{

	using PELTELOR.ElreVia.VisualObject;

	internal interface IOneTimeProfileSwitchUpdater {
		void StartCheckForUpdate(int projectHandle);
		void EndCheckForUpdate();
		void Update(IVisualObject vo);
		bool IsToUpdate(IVisualObject vo);
		int Ordinal { get;}
		void SetProfiles(VisualizationProfile oldProfile,VisualizationProfile newProfile);
	}
}

namespace PELTELOR.ElreVia.VisualElemRepository.Profiles {

	public enum ProfileSwitchUpdaterType {
		/// <summary>
		/// UpdateVisualization has the value 0 and is therefore the default of an unset field of
		/// this type.
		/// </summary>
		UpdateVisualization,
		UpdateLibraries
	}

	public enum VisuLibraryUsage {
			/// <summary>
			/// None comes first, so it has the value 0 and is the default of any field of this
			/// type.
			/// </summary>
			None
			,MainElementLibrary
			,ElementLibrary
			,AdditionalLibrary
			,PlaceholderReplacementLibrary
	}

}
