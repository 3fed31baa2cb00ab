namespace PELTELOR.ElreVia.VisuGenerated
{
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.IECCodeConverter;

	/// <summary>
	/// A font (height, flags, colour) in the generated code.
	/// </summary>
	[ReleasedInterface]
	[RegisterIdentifiers(false)]
	public interface IVisuStructFont
	{
	}
}
