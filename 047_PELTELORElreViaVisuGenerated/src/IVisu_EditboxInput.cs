/*
 * Edit box input that is configured and then written into. It is given the names of the value,
 * minimum and maximum variables as strings, a calling element, a dialog mode and input flags.
 * WriteInputString passes a string with client data and returns a short code. ResetInput returns a
 * bool.
 */
namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.ConvertedIECCode;
	using PELTELOR.ElreVia.IECCodeConverter;
	
	[ReleasedInterface]
	[RegisterIdentifiers((RegisterIdentifiersOrdinal)1700)]
	public interface IVisu_EditboxInput
	{
		bool SetDialog(bool bDialog, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		/// <summary>
		/// The input flags are a short with a bool-returning setter and a getter.
		/// </summary>
		bool __setInputFlags(short inputflags, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		short __getInputFlags(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		void SetVariables(IVisualElementIEC owningElement, string pstVariable, string pstMinVariable, string pstMaxVariable, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);

		bool SetCallingElement(
			IVisualElementIEC elem, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		
		/// <summary>
		/// Returns a short, the same type as the edit-box success and failure values on the global
		/// context.
		/// </summary>
		short WriteInputString(
			string stToWrite,
			IVisuStructClientData pclient, PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		
		
		bool ResetInput(PELTELOR.ElreVia.ConvertedIECCode.IGlobalContext globalContext);
		
	}
}
