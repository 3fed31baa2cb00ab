using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
	/// <summary>
	/// The content of a ProjectStructure conform to the PLCopen XML file.
	/// </summary>
	internal class ProjectStructure
	{
		#region Constructor

		/// <summary>Load Project structur for a given Xml element</summary>
		/// <param name="element">The Xml element</param>
		public ProjectStructure(System.Xml.XmlElement element)
		{			
			// explore child nodes
			foreach (System.Xml.XmlElement cElement in element.ChildNodes.OfType<System.Xml.XmlElement>())
			{
				// Only Folder and Object children become roots; one with a missing or empty Name
				// is dropped with its whole subtree.
				if (cElement.Name == "Folder" || cElement.Name == "Object")
				{
					// Parses the node's whole subtree recursively.
					ProjectStructureNode node = new ProjectStructureNode(cElement);
					if (!string.IsNullOrEmpty(node.Name))
					{
						this._rootNodes.Add(node);
					}
				}
			} // foreach ChildNodes
		}

		#endregion  Constructor

		private LList<ProjectStructureNode> _rootNodes = new LList<ProjectStructureNode>();
		public IEnumerable<ProjectStructureNode> RootNodes
		{
			get { return _rootNodes; }
		}

	}




}
