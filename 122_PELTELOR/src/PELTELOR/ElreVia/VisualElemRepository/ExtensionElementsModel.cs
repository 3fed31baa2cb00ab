using System.Collections.Generic;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElemRepository
{
	/// <summary>
	/// The tree of the available extensions: company, name and version nodes (merged where extensions share them),
	/// the version nodes holding the extension's elements. The second column selects a version for the project's
	/// profile properties.
	/// </summary>
	internal class ExtensionElementsModel : AbstractTreeTableModel
	{
		public ExtensionElementsModel(IVisualizationProfile[] extensions, ProfileProperties properties)
		{
			_properties = properties;

			UnderlyingModel.AddColumn(Strings.Column_Name, HorizontalAlignment.Left, new LabelTreeTableViewRenderer(false), TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Strings.Column_Selected, HorizontalAlignment.Left, CheckBoxTreeTableViewRenderer.CheckBox, null, true);

			// A company node of an extension whose company is already shown merges into that node and is
			// not added again.
			List<ExtensionElementNode> rootNodes = new List<ExtensionElementNode>();
			foreach (IVisualizationProfile extension in extensions)
			{
				IVisualizationProfile2 data = extension as IVisualizationProfile2;
				if (data == null || !(extension is IVisualizationExtension))
					continue;
				ExtensionElementNode node = new ExtensionElementNode(this, null, data, 0, rootNodes);
				if (!node.NodeExists)
				{
					rootNodes.Add(node);
					UnderlyingModel.AddRootNode(node);
				}
			}
		}

		public ProfileProperties Properties
		{
			get { return _properties; }
		}

		private ProfileProperties _properties;
	}
}
