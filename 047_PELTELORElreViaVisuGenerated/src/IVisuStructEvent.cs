namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.IECCodeConverter;

	/// <summary>
	/// An event (tag and parameters) that the visualization handles.
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IVisuStructEvent
	{
	}
}
