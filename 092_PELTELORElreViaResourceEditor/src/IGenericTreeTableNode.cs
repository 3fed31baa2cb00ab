using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ResourceEditor
{
	/// <summary>
	/// Tree/table node that may supply its own editor and renderer.
	/// </summary>
	public interface IGenericTreeTableNode : ITreeTableNode
	{
		/// <summary>
		/// A null editor or renderer makes the common editor or renderer use its default instead.
		/// </summary>
		ITreeTableViewEditor TreeTableViewEditor
		{
			get;
		}

		ITreeTableViewRenderer TreeTableViewRenderer
		{
			get;
		}
	}
}
