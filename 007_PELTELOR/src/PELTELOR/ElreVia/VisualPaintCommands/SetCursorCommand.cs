using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualEditor;

namespace PELTELOR.ElreVia.VisualPaintCommands
{
	/// <summary>
	/// Sets the mouse cursor over the online visualization: the cursor as a DWord (0 arrow, 1 hand,
	/// 2 wait, 3 text, 4 cross; any other value the arrow).
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{E7D5FEF1-DF82-4737-BE40-5BD594B2B8AD}")]
	public class SetCursorCommand : CommandBase
	{
		uint m_dwCursor;

		public SetCursorCommand()
		{
		}

		public SetCursorCommand(ReadHelper rh)
		{
			m_dwCursor = rh.ReadDWord();
		}

		public override void Execute(Graphics g, IVisualEditorRenderer rend)
		{
			IOnlineEditorRenderer2 rend2 = rend as IOnlineEditorRenderer2;
			if (rend2 == null || rend2.Control == null)
				return;
			Cursor cursor;
			switch (m_dwCursor)
			{
				case 1: cursor = Cursors.Hand; break;
				case 2: cursor = Cursors.WaitCursor; break;
				case 3: cursor = Cursors.IBeam; break;
				case 4: cursor = Cursors.Cross; break;
				default: cursor = Cursors.Default; break;
			}
			rend2.Control.Cursor = cursor;
		}

		public override string ToString()
		{
			return string.Format("SetCursorCommand:\n\tCursor: {0}", m_dwCursor);
		}
	}
}
