/*
 * Draws, sizes and turns tree/table cells into text using the renderer a row supplies itself,
 * falling back to the plain label renderer. Each of the four methods resolves the model node
 * behind the view node. It uses that node's TreeTableViewRenderer when the node implements
 * IGenericTreeTableNode and the property is non-null. The choice is made on every call and apart
 * from the editor dispatch, so a node may supply a renderer without an editor or the reverse.
 */
using System.Drawing;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ResourceEditor
{
	/// <summary>
	/// Renderer of the list view.
	/// </summary>
	public class CommonTreeTableViewRenderer : ITreeTableViewRenderer
	{
		#region Default Renderer
		/// <summary>
		/// Common property
		/// </summary>
		public static ITreeTableViewRenderer Common	
		{
			get	
			{
				return s_common;
			}
		}

		#endregion

		#region ITreeTableViewRenderer Members

		/// <summary>
		/// All four methods apply the same test, so for one node at one moment they reach the same
		/// renderer.
		/// </summary>
		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)	
		{
			IGenericTreeTableNode n = (node.View.GetModelNode(node) as IGenericTreeTableNode);
			if(n != null  &&  n.TreeTableViewRenderer != null)	
			{
				return n.TreeTableViewRenderer.GetPreferredWidth(node, nColumnIndex, g);
			}
			else	
			{
				return _defaultRenderer.GetPreferredWidth(node, nColumnIndex, g);	
			}
		}

		public Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)	
		{
			IGenericTreeTableNode n = (node.View.GetModelNode(node) as IGenericTreeTableNode);
			if(n != null  &&  n.TreeTableViewRenderer != null)	
			{
				return n.TreeTableViewRenderer.GetEditableArea(node, nColumnIndex, g);
			}
			return _defaultRenderer.GetEditableArea(node, nColumnIndex, g);
		}

		public void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)	
		{
			IGenericTreeTableNode n = (node.View.GetModelNode(node) as IGenericTreeTableNode);
			if(n != null  &&  n.TreeTableViewRenderer != null)	
			{
				n.TreeTableViewRenderer.DrawCell(node, nColumnIndex, g);
			}
			else 
			{
				_defaultRenderer.DrawCell(node, nColumnIndex, g);
			}
		}

		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)	
		{
			IGenericTreeTableNode n = (node.View.GetModelNode(node) as IGenericTreeTableNode);
			if(n != null  &&  n.TreeTableViewRenderer != null)	
			{
				return n.TreeTableViewRenderer.GetStringRepresentation(node, nColumnIndex);
			}
			return _defaultRenderer.GetStringRepresentation(node, nColumnIndex);
		}
		#endregion

		#region Fields
		/// <summary>
		/// Shared instance behind Common; it holds no per-node state, only the fallback renderer.
		/// </summary>
		private static ITreeTableViewRenderer s_common = new CommonTreeTableViewRenderer();
		private ITreeTableViewRenderer _defaultRenderer = LabelTreeTableViewRenderer.NormalString;
		#endregion
	}
}
