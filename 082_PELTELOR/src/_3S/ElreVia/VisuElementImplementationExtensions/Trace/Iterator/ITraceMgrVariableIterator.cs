using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace.Iterator
{
	/// <summary>
	/// Helper interface to any structure, which uses an array of <see cref="ITraceMgrVariable"/> instances
	/// (VisuTrace, VisuTable using copy array).
	/// </summary>
	internal interface ITraceMgrVariableIterator
	{
		/// <summary>
		/// Lets trace and table code walk their variables by index without knowing the backing
		/// array.
		/// </summary>
		bool HasVariables();
		int GetCount();
		ITraceMgrVariable GetVariable(int iIndex); 
	}
}
