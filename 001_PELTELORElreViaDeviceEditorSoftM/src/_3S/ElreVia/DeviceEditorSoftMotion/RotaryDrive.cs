namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

	/// <summary>
	/// Disk with a pointer at Position within one Period (a full turn).
	/// </summary>
	public class RotaryDrive : DriveVisu
	{
        double _Period;

        public double Period { get { return _Period; } set { _Period = value; Invalidate(); } }

        override protected void OnPaint(PaintEventArgs pe)
        {
            Rectangle rc = ClientRectangle;
            int size = Math.Min(rc.Width, rc.Height) - 4;
            if (size <= 0)
                return;
            Rectangle disk = new Rectangle(rc.Left + (rc.Width - size) / 2, rc.Top + (rc.Height - size) / 2, size, size);

            // Without a positive period no turn is known, so only a red frame is drawn.
            if (Period > 0)
            {
                pe.Graphics.FillEllipse(Brushes.LightGray, disk);
                pe.Graphics.DrawEllipse(Pens.Gray, disk);

                // Position 0 points up, a quarter period points right.
                double angle = 2 * Math.PI * (Position / Period);
                float cx = disk.Left + size / 2f;
                float cy = disk.Top + size / 2f;
                float r = size / 2f;
                using (Pen pen = new Pen(Color.DarkBlue, 3))
                    pe.Graphics.DrawLine(pen, cx, cy, cx + (float)(r * Math.Sin(angle)), cy - (float)(r * Math.Cos(angle)));
            }
            else
            {
                pe.Graphics.DrawRectangle(Pens.Red, disk);
            }
        }
	}
}
