namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.IECCodeConverter;

	/// <summary>
	/// The static texts of an element.
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IVisuStructElementTexts
	{
	}
}
