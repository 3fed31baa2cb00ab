using System.Resources;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ToolBox;

namespace PELTELOR.ElreVia.CAMEditor
{
	/// <summary>
	/// Tool box category of the cam editor.
	/// </summary>
	public class CAMToolBoxCategory:IToolBoxCategory
	{

		#region IToolBoxCategory Members

		/// <summary>
		/// Returns the description of a tool box category.
		/// </summary>
		public string Description
		{
			get
			{
				// The text is looked up on every access through the engine's resource manager,
				// keyed by the Strings type.
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CamToolBoxCategory_Description");
			}
		}

		/// <summary>
		/// Returns the name of the tool box category.
		/// </summary>
		public string Text
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "CamToolBoxCategory_Name");
			}
		}
		#endregion
		/// <summary> Singleton for this category. </summary>
		public static readonly CAMToolBoxCategory Singleton = new CAMToolBoxCategory();

	}
}
