using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisuGenerated;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement
{
	/// <summary>
	/// Helper class to handle the nesting of visualization elements.
	/// </summary>
	internal sealed class HierarchicalVisualElement : VisualElement
	{
		#region Constructor

		internal HierarchicalVisualElement(IVisualElem visualElem)
			: base(visualElem)
		{
		}

		#endregion

		#region Properties
		/// <summary>
		/// The count of "sub-elements" of this <i>HierarchicalVisualElement</i>.
		/// </summary>
		internal short SubElementCount
		{
			get { return this._iSubElementCount; }
			set { this._iSubElementCount = value; }
		}

		internal HierarchicalVisualElement[] NestedElements
		{
			get { return this._nestedElements; }
			set { this._nestedElements = value; }
		}
		#endregion

		#region Attributes
		private HierarchicalVisualElement[] _nestedElements;
		/// <summary>
		/// The count defaults to 1 until it is set.
		/// </summary>
		private short _iSubElementCount = 1;
		#endregion
	}
}
