namespace PELTELOR.ElreVia.NavigatorControl
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using PELTELOR.ElreVia.Controls.Controls;

	/// <summary>
	/// NodeComparer for object nodes: Only needed for sorting object nodes of a tree table model
	/// by their project model nodes.
	/// </summary>
	internal class ObjectNodeComparer : IComparer
	{
		#region Fields
		private TreeTableModel _model;
		#endregion Fields

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectNodeComparer"/> class.
		/// </summary>
		/// <param name="model">Model to which this node comparer is asociated.</param>
		public ObjectNodeComparer(TreeTableModel model)
		{
			if(model == null)
			{
				throw new ArgumentNullException("model");
			}
			_model = model;
		}
		#endregion Constructor

		#region IComparer implementation
		/// <summary>
		/// Adapts the model's project model node comparer to the non-generic IComparer used for
		/// tree sorting. Both arguments must be ObjectNodes or the casts throw.
		/// </summary>
		public int Compare(object x, object y)
		{
			ObjectNode objectNodeX = (ObjectNode)x;
			ObjectNode objectNodeY = (ObjectNode)y;
			
			IProjectModelNode projectModelNodeX = _model.ProjectModel.GetNode(objectNodeX.ObjectGuid);
			IProjectModelNode projectModelNodeY = _model.ProjectModel.GetNode(objectNodeY.ObjectGuid);
			// NodeComparer must also implement IComparer<IProjectModelNode>, or this cast throws.
			return ((IComparer<IProjectModelNode>)_model.NodeComparer).Compare(projectModelNodeX, projectModelNodeY);
		}
		#endregion IComparer implementation
	}
}
