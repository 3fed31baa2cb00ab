using PELTELOR.ElreVia.ToolBox;

namespace PELTELOR.ElreVia.VisualElemRepository.VisuToolbox
{
	/// <summary>A category of visual elements in the tool box: the elements' category text.</summary>
	public class VisualElementToolBoxCategory : IToolBoxCategory
	{
		private readonly string _stText;

		public VisualElementToolBoxCategory(string stText)
		{
			_stText = stText;
		}

		public string Text
		{
			get { return _stText; }
		}

		public string Description
		{
			get { return _stText; }
		}
	}
}
