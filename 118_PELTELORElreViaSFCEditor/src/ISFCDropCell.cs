/*
 * Declares how a drop target maps a point to a Pos slot, accepts an object there, tests hits and
 * paints candidate drop positions.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.SFCEditor
{
	#region ISFCDropCell
    public interface ISFCDropCell
	{
        #region Methods
		Pos GetDropPosition(object o, Point p);
		bool AcceptDropAt(object o, Pos pos);
		void PaintDropPositions(PaintEventArgs e, object dropObj, Point dropPoint);
		bool Contains(Pos position, Point p, out Rectangle r);
		#endregion
	}
	#endregion
}
