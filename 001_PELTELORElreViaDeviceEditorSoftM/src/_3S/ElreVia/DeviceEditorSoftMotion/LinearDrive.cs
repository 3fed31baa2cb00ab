/*
 * Draws a drive's position as a square marker sliding along a gray track between StartPosition and
 * EndPosition, with a red outline when the range is empty or inverted.
 */
namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;



	public class LinearDrive : DriveVisu
	{
        double _StartPosition;
        double _EndPosition;

        /// <summary>
        /// Setting either bound calls Invalidate, so the control repaints.
        /// </summary>
        public double StartPosition { get { return _StartPosition; } set { _StartPosition = value; Invalidate(); } }
        public double EndPosition { get { return _EndPosition; } set { _EndPosition = value; Invalidate(); } }

        override protected void OnPaint(PaintEventArgs pe)
        {
            Rectangle rc = ClientRectangle;

            rc.Inflate(-2, -2);

            if(EndPosition > StartPosition)
            {
                pe.Graphics.FillRectangle(Brushes.LightGray, rc);
                pe.Graphics.DrawRectangle(Pens.Gray, rc);

                // Maps Position's fraction of the range onto the track width minus the marker
                // width. For example, width 100, height 10, range 0 to 200 and position 100 give
                // rc.Left + 45. Positions outside the range are not clamped.
                float left = rc.Left + ((rc.Width - rc.Height) * (float)((Position - StartPosition) / (EndPosition - StartPosition)));

                pe.Graphics.FillRectangle(Brushes.DarkBlue, left, rc.Top + 1, rc.Height, rc.Height - 1);
            }
            else
            {
                    pe.Graphics.DrawRectangle(Pens.Red, rc);
            }
        }





        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support 
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            this.SuspendLayout();
            // 
            // LinearDrive
            // 
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

	}
}
