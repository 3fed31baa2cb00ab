using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.ToolBox;

namespace PELTELOR.ElreVia.VisualElemRepository.VisuToolbox
{
	/// <summary>
	/// An installed visual element as the tool box offers it to the visual editor, under the element's
	/// category; dragged into a visualization it is the drag data, and the editor creates an element of
	/// its type there.
	/// </summary>
	public class VisualElementToolBoxItem : IToolBoxItem
	{
		private readonly IVisualElementIdentification _identification;
		private readonly IToolBoxCategory _category;

		public VisualElementToolBoxItem(IVisualElementIdentification identification, IToolBoxCategory category)
		{
			_identification = identification;
			_category = category;
		}

		/// <summary>The items of the elements installed for the active visualization profile, in their order; one
		/// category for each category text (elements without a category are under the default one).</summary>
		public static IToolBoxItem[] GetInstalledElementItems()
		{
			Dictionary<string, IToolBoxCategory> categories = new Dictionary<string, IToolBoxCategory>();
			List<IToolBoxItem> items = new List<IToolBoxItem>();
			foreach (IVisualElementIdentification identification in Common.VisualElementRepository.AllInstalledElements)
			{
				VisualElementIdentification id = identification as VisualElementIdentification;
				string stCategory = id != null && !string.IsNullOrEmpty(id.Category) ? id.Category : Strings.ToolBox_DefaultCategory;
				IToolBoxCategory category;
				if (!categories.TryGetValue(stCategory, out category))
				{
					category = new VisualElementToolBoxCategory(stCategory);
					categories.Add(stCategory, category);
				}
				items.Add(new VisualElementToolBoxItem(identification, category));
			}
			return items.ToArray();
		}

		public IVisualElementIdentification Identification
		{
			get { return _identification; }
		}

		public IToolBoxCategory Category
		{
			get { return _category; }
		}

		public string Name
		{
			get { return string.IsNullOrEmpty(_identification.Name) ? _identification.TypeName : _identification.Name; }
		}

		public string Description
		{
			get
			{
				VisualElementIdentification id = _identification as VisualElementIdentification;
				return id != null && !string.IsNullOrEmpty(id.Description) ? id.Description : Name;
			}
		}

		public Icon SmallIcon
		{
			get { return _identification.SmallIcons != null && _identification.SmallIcons.Length > 0 ? _identification.SmallIcons[0] : null; }
		}

		public Icon LargeIcon
		{
			get { return _identification.LargeIcons != null && _identification.LargeIcons.Length > 0 ? _identification.LargeIcons[0] : null; }
		}

		public bool Enabled
		{
			get { return true; }
		}

		public bool Draggable
		{
			get { return true; }
		}
	}
}
