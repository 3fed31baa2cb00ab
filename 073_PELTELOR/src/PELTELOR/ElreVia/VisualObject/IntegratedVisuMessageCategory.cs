// The message category of the visualizations' messages (code generation, checks), which the visualization parts
// (007, 022, 064, 073, 122) create by its GUID (Guids.VisualMessageCategory). The class was missing from the source;
// its text is the one the strings keep for it (IntegratedVisuMessageCategory_Text).
namespace PELTELOR.ElreVia.VisualObject
{
	[Core.Components.TypeGuid("{8287E7E9-1EBD-4310-B0F8-4E70247E8C0E}")]
	public class IntegratedVisuMessageCategory : Core.Messages.IMessageCategory
	{
		public string Text
		{
			get { return Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "IntegratedVisuMessageCategory_Text"); }
		}

		public System.Drawing.Icon Icon
		{
			get { return null; }
		}
	}
}
