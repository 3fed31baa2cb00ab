/*
 * Returns the first focused control that implements IHasBookmarks, in the order UIHelper returns
 * them, or null if none does.
 */
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Bookmarks
{
	internal abstract class Common
	{
		public static IHasBookmarks GetFocusedIHasBookmarks()
		{
			Control[] controls = UIHelper.GetFocusedControls();
			Debug.Assert(controls != null);
			foreach (Control control in controls)
			{
				if (control is IHasBookmarks)
				{
					return (IHasBookmarks) control;
				}
			}
			
			return null; // none found
		}
	}
}
