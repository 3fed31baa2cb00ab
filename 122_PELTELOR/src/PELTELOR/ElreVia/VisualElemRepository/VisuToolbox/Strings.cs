// The string resources of the element conversion messages and the tool box (read from Strings.resx beside this file).
namespace PELTELOR.ElreVia.VisualElemRepository.VisuToolbox
{
	using System.Resources;

	internal class Strings
	{
		private static ResourceManager resourceMan;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new ResourceManager("PELTELOR.ElreVia.VisualElemRepository.VisuToolbox.Strings", typeof(Strings).Assembly);
				return resourceMan;
			}
		}

		internal static System.Globalization.CultureInfo Culture { get; set; }

		internal static string Conversion_Error { get { return ResourceManager.GetString("Conversion_Error", Culture); } }
		internal static string Conversion_Warning { get { return ResourceManager.GetString("Conversion_Warning", Culture); } }
		internal static string ToolBox_DefaultCategory { get { return ResourceManager.GetString("ToolBox_DefaultCategory", Culture); } }
	}
}
