/*
 * Initializes a local visualization variable from an instance path string and a type class.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {

	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface ILocalVisualizationVariable {
		void Initialize(string stInstancePath, TypeClass typeClass);
	}
}
