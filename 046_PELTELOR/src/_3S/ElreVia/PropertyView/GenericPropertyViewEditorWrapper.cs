/*
 * Adapts an IPropertyViewEditor to the tree-table editor interface. Each edit call wraps the tree
 * node and column in a new PropertyViewNodeDescription snapshot and forwards it to the editor.
 * Position-offset calls reach the editor only when it also implements IPropertyViewEditor2.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.PropertyView
{
	#region GenericPropertyViewEditorWrapper

	public class GenericPropertyViewEditorWrapper: ITreeTableViewEditor2
	{
		// .ctor
		public GenericPropertyViewEditorWrapper(IPropertyViewEditor editor)
		{
			_editor = editor;
		}//Constructor
		#region ITreeTableViewEditor Members

		public System.Windows.Forms.Control BeginEdit(TreeTableViewNode node, 
			int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			IPropertyViewNodeDescription description =
				new PropertyViewNodeDescription(node, nColumnIndex);

			return _editor.BeginEdit(description, nColumnIndex, cImmediate, ref bEditComplete);
		}

		public object AcceptEdit(TreeTableViewNode node, System.Windows.Forms.Control control)
		{
			// AcceptEdit always describes column 1, whatever column was edited. In
			// PropertyViewModel that index is the Value column, the one set up with the generic
			// editor.
			IPropertyViewNodeDescription description =
				new PropertyViewNodeDescription(node, 1);

			return _editor.AcceptEdit(description, control);
		}

		public virtual bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
		{
			IPropertyViewNodeDescription description =
				new PropertyViewNodeDescription(node, nColumnIndex);

			return _editor.OneClickEdit(description, nColumnIndex);
		}

        public void SetPositionOffset(long lPositionOffset, Control control)
        {
            if (this._editor != null && this._editor is IPropertyViewEditor2)
                ((IPropertyViewEditor2)_editor).SetPositionOffset(lPositionOffset, control);
        }


        public long GetPositionOffset(Control control)
        {
            // A null editor, or one without IPropertyViewEditor2, reports an offset of 0.
            // SetPositionOffset ignores such editors.
            if (this._editor != null && this._editor is IPropertyViewEditor2)
                return (((IPropertyViewEditor2)_editor).GetPositionOffset(control));
            else
                return 0;
        }

		#endregion
		private IPropertyViewEditor _editor;
	}//GenericPropertyViewEditorWrapper

	#endregion							// GenericPropertyViewEditorWrapper
}
