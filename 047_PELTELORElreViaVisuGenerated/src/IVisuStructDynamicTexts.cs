namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.IECCodeConverter;

	/// <summary>
	/// The dynamic texts of an element (text list and id).
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IVisuStructDynamicTexts
	{
	}
}
