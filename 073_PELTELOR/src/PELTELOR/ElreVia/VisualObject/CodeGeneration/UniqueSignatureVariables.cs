using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// This class deliveres identifiers which are unique in a signature. They share this signature.<br></br>
	/// Is stores one signature and one instance of IUniqueIdentifierGenerator.
	/// </summary>
	internal class UniqueSignatureVariables
	{
		/// <summary>
		/// Fixed at construction. Every name this instance hands out is requested for this
		/// signature.
		/// </summary>
		private string _stSign;
		private UniqueIdentifierGenerator _uidgen;

		/// <summary>
		/// Initializes a new instance of the <see cref="UniqueSignatureVariables"/> class.
		/// </summary>
		/// <param name="uidgen">The IUniqueIdentifierGenerator.</param>
		/// <param name="stSign">The signature.</param>
		public UniqueSignatureVariables(UniqueIdentifierGenerator uidgen, string stSign)
		{
			// Checked only in debug builds. The signature must be non-empty.
			Debug.Assert(uidgen != null && null != stSign && stSign.Length > 0, "Invalid usage of UniqueSignatureIdInfo");
			_stSign = stSign;
			_uidgen = uidgen;
		}

		/// <summary>
		/// Gets a unique indentifier for a signature.
		/// </summary>
		/// <param name="stBase">The stem of an name(tag).</param>
		/// <returns>The new identifier.</returns>
		public string GetUniqueVarname(string stBase)
		{
			// Callers pass only the stem; the stored signature is added to every request.
			return _uidgen.GetUniqueVariableName(_stSign, stBase);
		}
	}

	/// <summary>
	/// Helper class for handling generated variables for visualization function blocks.
	/// </summary>
	internal class GeneratedVisuFbVariables
	{
		/// <summary>
		/// Name of local variable pointing to runtime data for a visualization instance
		/// </summary>
		public string ClientDataVar;

		/// <summary>
		/// Name of local boolean variable indicating initialization state
		/// </summary>
		public string InitializationVar;

		/// <summary>
		/// Name of local pointer variable pointing to parent visualization
		/// </summary>
		public string ParentVisuVar;
		/// <summary>
		/// Name of local variable for storing namespace ID 
		/// </summary>
		public string NamespaceVar;

		/// <summary>
		/// Name of local variable for storing index of background client
		/// </summary>
		public string BackgroundClientIndexVar;

		/// <summary>
		/// Name of a local variable, which is used to cache the last changed version found, which invalidates paintitems.
		/// Needed for getting a list of elements, which overlaps any paintItems, which should be refreshed, because they are affected by the last found version change.
		/// </summary>
		public string LastFoundVersionVar;

		/// <summary>
		/// internal flags of visualization instance (bitmask with attributes HandleTextContent, MouseOut ...)
		/// </summary>
		public string VisuFlagsInternal;

		/// <summary>
		/// Name of interface pointer to IVisualization interface
		/// </summary>
		public string InterfaceVar_IVisualization;
		/// <summary>
		/// Name of interface pointer to Visuelement interface
		/// </summary>
		public string InterfaceVar_IVisualElement;
		/// <summary>
		/// Name of interface pointer to VisDialog interface
		/// </summary>
		public string InterfaceVar_IVisualizationDialog;

		/// <summary>
		/// name of variable storing frames count
		/// </summary>
		public string FramesCountArrayVar;

		/// <summary>
		/// name of variable storing current frame
		/// </summary>
		public string FrameVisuIndex;
	}
}
