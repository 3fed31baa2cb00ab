namespace PELTELOR.ElreVia.VisuGenerated.Visualisation
{
	/// <summary/>
	sealed class ReferencedVisualizationNotFoundException : VisuGeneratedException
	{
	}
}
