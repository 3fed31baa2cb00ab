/*
 * Draws repository tree cells as labels and shows internal repositories in italics. The
 * constructor flag selects path ellipses, which RepositoryModel enables only for the location
 * column.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualStyles
{
	class RepositoryTreeTableViewRenderer : LabelTreeTableViewRenderer
	{
		private RepositoryModel _model;

		public RepositoryTreeTableViewRenderer(RepositoryModel model, bool bPathEllipses)
			: base(bPathEllipses)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model");
			}
			_model = model;
		}

		protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
		{
			// The node must belong to a view, because the model node is found through that view.
			if (node.View == null)
			{
				throw new InvalidOperationException("The specified node is not associated with a view.");
			}

			// Show internal respository names always in italic
			RepositoryNode repositoryNode = (node.View.GetModelNode(node) as RepositoryNode);
			if (repositoryNode != null && repositoryNode.Repository.Internal)
			{
				return FontStyle.Italic;
			}

			return base.GetFontStyle(node, nColumnIndex);
		}
	}
}
