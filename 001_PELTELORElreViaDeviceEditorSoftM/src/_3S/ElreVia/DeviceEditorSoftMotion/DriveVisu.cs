namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    using System.Windows.Forms;

	/// <summary>
	/// Base of the drive pictures of the online control: holds the drive's actual position and
	/// repaints when it changes.
	/// </summary>
	public class DriveVisu : PictureBox
	{
        double _Position;

        public double Position { get { return _Position; } set { _Position = value; Invalidate(); } }
	}
}
