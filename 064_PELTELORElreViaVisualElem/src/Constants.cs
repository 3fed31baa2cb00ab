using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Constants for input actions that call libary methods
	/// </summary>
	#region	class	InputConstants
	public abstract class InputConstants 
	{
		/// <summary>
		/// Name of the client data, defined in the method signature
		/// </summary>
		public const string	ClientDataInInputAction = "pClientData";
		#region Protected
		/// <summary>
		/// Protected constructor
		/// </summary>
		protected InputConstants() 
		{
		}
		#endregion
	}
	#endregion	class	InputConstants

	/// <summary>
	/// Constants for library generation purpose
	/// </summary>
	#region	class	Constants
	public abstract class Constants 
	{
		/// <summary>
		/// Visu libraries have to use this extension on the function block name
		/// </summary>
		public static string VISU_FB_EXTENSION		= "__vis";
		/// <summary>
		/// Unlike the const above, these are static fields. Callers read their values at run time
		/// instead of having them compiled in.
		/// </summary>
		public static string DIALOG_STRUCT_EXTENSION = "_VISU_STRUCT";

		#region Protected
		/// <summary>
		/// Protected constructor
		/// </summary>
		protected Constants() {}
		#endregion
	}
	#endregion	class	Constants
}
