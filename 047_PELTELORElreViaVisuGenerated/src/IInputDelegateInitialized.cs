using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.IECCodeConverter;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated {
	/// <summary>
	/// This interface can be used for delegates after object generation 
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IInputDelegateInitialized {

		#region Properties

		/// <summary>
		/// The first three references are write-only, so an implementer must keep its own copy to
		/// use them later.
		/// </summary>
		IVisualElementIEC EventHandlingElement {
			set;
		}

		IVisualElem ConfigurationContainingElement {
			set;
		}

		IVariablePreprocessor VariablePreprocessor {
			set;
		}

		IInputVariables InputVariables {
			get;
			set;
		}
		#endregion

	}
}
