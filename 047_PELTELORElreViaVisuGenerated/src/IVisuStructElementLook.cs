namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.IECCodeConverter;

	/// <summary>
	/// The look of an element (line width, fill and frame flags).
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IVisuStructElementLook
	{
	}
}
