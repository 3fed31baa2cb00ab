namespace PELTELOR.ElreVia.VisuGenerated
{
	using System;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.VisualElem;

	/// <summary>
	/// Parameter initialisation object for a frame manager
	/// </summary>
	[PELTELOR.ElreVia.IECCodeConverter.RegisterIdentifiersAttribute(false)]
	[ReleasedInterface]
	public interface IFrameParameterAssignment
	{
		/// <summary>
		/// Access to the parameter assignment's name
		/// </summary>
		string Parameter {get;}

		/// <summary>
		/// Access to the parameter assignment's value
		/// </summary>
		string Value {get;}

		/// <summary>
		/// Access to the parameter assignment's type
		/// </summary>
		BasicTypeNodeFlags Type {get;}
	}
}
