using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
	/// <summary>
	/// The content of a project structure node corresponds to a project structure item (folder or object).
	/// </summary>
	internal class ProjectStructureNode
	{
		/// <summary>Load Project structur for a given Xml element</summary>
		/// <param name="element">The Xml element</param>
		public ProjectStructureNode(System.Xml.XmlElement element)
		{
			// explore attributes
			if (element.HasAttribute("Name"))
			{
				// Attribute is "Name" with a capital N; without it Name stays null and the parent
				// discards this node.
				this._stName = element.GetAttribute("Name");
			}

			// Any element name other than Folder, including Object, gives IsFolder false.
			if (element.Name == "Folder")
			{
				this._bIsFolder = true;
			}

			// explore child nodes
			foreach (System.Xml.XmlNode cNode in element.ChildNodes)
			{
				System.Xml.XmlElement cElement = cNode as System.Xml.XmlElement;
				if (cElement == null)
				{
					continue;
				}
				switch (cElement.Name)
				{
					case "Documentation":
						// If several element children exist, the last one's text wins; bare text
						// directly under Documentation is ignored.
						foreach (System.Xml.XmlNode cTextNode in cElement.ChildNodes)
						{
							if (cTextNode is System.Xml.XmlElement)
							{
								this._stDocumentation = ((System.Xml.XmlElement)cTextNode).InnerText;
							}
						}
						break;
					case "Folder":
					case "Object":
						// Recursion depth follows the folder nesting depth of the file.
						ProjectStructureNode node = new ProjectStructureNode(cElement);
						if (!string.IsNullOrEmpty(node.Name))
						{
							this._childNodes.Add(node);
						}
						break;
				} // switch Name
			} // foreach ChildNodes
		}

		private string _stName;
		/// <summary>item name</summary>
		public string Name
		{
			get { return _stName; }
		}

		private string _stDocumentation;
		/// <summary>free format</summary>
		public string Documentation
		{
			get { return _stDocumentation; }
		}

		private bool _bIsFolder;
		/// <summary>If true, project structure item is a folder. Default = false</summary>
		public bool IsFolder
		{
			get { return _bIsFolder; }
		}

		private LList<ProjectStructureNode> _childNodes = new LList<ProjectStructureNode>();
		/// <summary>child nodes</summary>
		public IEnumerable<ProjectStructureNode> ChildNodes
		{
			get { return _childNodes; }
		}
	}
}
