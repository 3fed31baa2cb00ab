/*
 * Draws a read-only picture of a signature: a shaded box titled with its name, with input pins on
 * the left, output pins on the right and an optional 32x32 image in the middle. Initialize stores
 * the signature and the project handle and object GUID that locate its image, and each OnPaint
 * redraws everything from those fields. OnPaint first measures every visible input, output and
 * local line to size the box, then centers the box in the control and draws the shadow, the fill,
 * the title, the pins and finally the image. Variables hidden for the inputs/outputs tab are
 * removed before anything is measured.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.POUImage;

namespace PELTELOR.ElreVia.LibManEditor
{
	public class GraphicalView : UserControl
	{
		#region Constructor & Destructor

		/// <summary>
		/// Double buffering and user painting keep the drawing from flickering;
		/// AllPaintingInWmPaint skips the separate background erase because OnPaint fills the whole
		/// clip area white itself.
		/// </summary>
		public GraphicalView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.UserPaint, true);
		}


		#endregion
		#region Static

		static GraphicalView()
		{
			// The three formats differ only in horizontal alignment (near, center, far) relative
			// to the point passed to DrawString; NoWrap and NoClip keep each label on one line,
			// and HotkeyPrefix.None shows '&' literally.
			SF_LEFT = new StringFormat(StringFormat.GenericDefault);
			SF_LEFT.Alignment = StringAlignment.Near;
			SF_LEFT.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
			SF_LEFT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			SF_LEFT.LineAlignment = StringAlignment.Near;
			SF_LEFT.Trimming = StringTrimming.None;

			SF_CENTER = new StringFormat(StringFormat.GenericDefault);
			SF_CENTER.Alignment = StringAlignment.Center;
			SF_CENTER.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
			SF_CENTER.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			SF_CENTER.LineAlignment = StringAlignment.Near;
			SF_CENTER.Trimming = StringTrimming.None;

			SF_RIGHT = new StringFormat(StringFormat.GenericDefault);
			SF_RIGHT.Alignment = StringAlignment.Far;
			SF_RIGHT.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
			SF_RIGHT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			SF_RIGHT.LineAlignment = StringAlignment.Near;
			SF_RIGHT.Trimming = StringTrimming.None;

			COOL_COLOR = Color.FromArgb(226, 234, 247);
		}

		#endregion
		#region Operations

		/// <summary>
		/// Only stores the values and does not invalidate, so the new signature appears at the next
		/// repaint.
		/// </summary>
		public void Initialize(ISignature signature, int nProjectHandle, Guid objectGuid)
		{
			_signature = signature;
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
		}

		#endregion
		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
		#region Control Overrides

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			e.Graphics.FillRectangle(Brushes.White, e.ClipRectangle);

			// With no signature, or one hidden for this tab, the control stays a blank white area.
			if (_signature == null)
				return;

			// Determine if this signature is hidden.
			if (VisibilityUtil.IsHiddenSignature(_signature, GUIHidingFlags.InputsOutputsTab))
				return;

			int nInputMaxLength = 0;
			int nOutputMaxLength = 0;
			int nNameMaxLength = 0;

			int nWidth = 0;
			int nHeight = 36;

			int nNameHeight = 36;
			int nNameWidth = 0;

			int nSignatureMaxHeight = 0;
			int nRows = 0;

			// The four lists are pruned in place before measuring, so hidden variables affect
			// neither the box size nor the pins.
			IList<VariableInfo> inputs, outputs, locals, all;
			Common.GetAllVariables(
				_signature,
				out inputs, out outputs, out locals, out all
				);

			RemoveHiddenVariables(inputs);
			RemoveHiddenVariables(outputs);
			RemoveHiddenVariables(locals);
			RemoveHiddenVariables(all);

			// calculate all field widths
			Font fontBold = new Font(this.Font, FontStyle.Bold);
			Font fontItalic = new Font(this.Font, FontStyle.Italic);

			foreach (VariableInfo cInput in inputs)
			{
				// Each line is measured as "name: type" in the regular font, and the tallest
				// measured line becomes the row height nSignatureMaxHeight shared by all rows.
				string strInput = String.Format("{0}: {1}", cInput.Variable.OrgName, cInput.Variable.Type.ToString());

				SizeF size = e.Graphics.MeasureString(strInput, this.Font);

				nInputMaxLength = Math.Max(nInputMaxLength, (int)size.Width);
				nSignatureMaxHeight = Math.Max(nSignatureMaxHeight, (int)size.Height);
			}

			foreach (VariableInfo cOutput in outputs)
			{
				string strOutput = String.Format("{0}: {1}", cOutput.Variable.OrgName, cOutput.Variable.Type.ToString());

				SizeF size = e.Graphics.MeasureString(strOutput, this.Font);

				// Output widths get 16 extra pixels, so when the outputs are the widest group they
				// win by that margin.
				nOutputMaxLength = Math.Max(nOutputMaxLength, (int)size.Width + 16);
				nSignatureMaxHeight = Math.Max(nSignatureMaxHeight, (int)size.Height);
			}

			foreach (VariableInfo varLocal in locals)
			{
				string strLocal = String.Format("{0}: {1}", varLocal.Variable.OrgName, varLocal.Variable.Type.ToString());

				SizeF size = e.Graphics.MeasureString(strLocal, this.Font);

				nNameMaxLength = Math.Max(nNameMaxLength, (int)size.Width);
				nSignatureMaxHeight = Math.Max(nSignatureMaxHeight, (int)size.Height);
			}

			// this grows automatically if name is too long
			SizeF sizeName = e.Graphics.MeasureString(_signature.OrgName, fontBold);
			nNameWidth = (int)sizeName.Width;

			nSignatureMaxHeight = Math.Max(nSignatureMaxHeight, (int)sizeName.Height);

			// calculate the POU size
			nWidth = Math.Max(nNameWidth, (2 * Math.Max(Math.Max(nInputMaxLength, nOutputMaxLength), nNameMaxLength)) + nHeight);
			// Inputs and outputs are counted together even though they are drawn in separate
			// columns. Example: 2 inputs, 1 output and a row height of 13 give 3 rows, so the
			// height is max(36, 39) + 13 = 52; the extra row holds the title.
			nRows = Math.Max(inputs.Count + outputs.Count, locals.Count);
			nHeight = Math.Max(nNameHeight, nRows * nSignatureMaxHeight) + nSignatureMaxHeight;

			// determine  the size of the box
			Size controlSize = this.Size;
			// Centers the box in the control; OnSizeChanged invalidates so that it re-centers
			// after a resize.
			Rectangle pouBounds = new Rectangle((controlSize.Width - nWidth) / 2,
				(this.Size.Height - nHeight) / 2,
				nWidth,
				nHeight);

			// implement shadowing effect
			Color darkColor = ControlPaint.Dark(COOL_COLOR);
			// Draws four one-pixel lines below and to the right of the box, each shifted one more
			// pixel outward. The alpha falls as 255 - 255*n/4, which gives 255, 192, 128 and 64
			// for n = 0 to 3.
			for (int n=0; n < 4; n++)
				using (Pen darkPen = new Pen(Color.FromArgb(255 - ((255 * n) / 4), darkColor)))
				{
					e.Graphics.DrawLine(darkPen, pouBounds.Left + n, pouBounds.Bottom + n, pouBounds.Right + n, pouBounds.Bottom + n);
					e.Graphics.DrawLine(darkPen, pouBounds.Right + n, pouBounds.Top + n, pouBounds.Right + n, pouBounds.Bottom + n);
				}

			// draw the POU
			using(Brush fillBrush = new SolidBrush(COOL_COLOR))
			using (Pen borderPen = new Pen(darkColor))
			{
				e.Graphics.FillRectangle(fillBrush, pouBounds);
				e.Graphics.DrawRectangle(borderPen, pouBounds);
			}

			//draw the POU name
			e.Graphics.DrawString(_signature.OrgName, fontBold, Brushes.Black,
				pouBounds.X + (pouBounds.Width / 2),
				pouBounds.Y,
				SF_CENTER);

			// Pin rows start one row below the top of the box, because the first row holds the
			// title.
			int nNameOffsetV = pouBounds.Y + nSignatureMaxHeight;

			// Walks the full list so that input and in-out pins keep their declaration order. Each
			// pin is a horizontal stub one row height long that leaves the left edge at the middle
			// of its row.
			foreach(VariableInfo varInput in all)
			{
				if(varInput.Variable.GetFlag(VarFlag.Input) || varInput.Variable.GetFlag(VarFlag.InOut))
				{
					SizeF size = e.Graphics.MeasureString(varInput.Variable.OrgName, this.Font);
					int n_offsH = (int)size.Width + 4;				// position for variable type

					e.Graphics.DrawString(varInput.Variable.OrgName, this.Font, Brushes.Black,
						pouBounds.X, nNameOffsetV, SF_LEFT);

					e.Graphics.DrawString(varInput.Variable.Type.ToString(), fontItalic, Brushes.DarkGray,
						pouBounds.X+n_offsH, nNameOffsetV, SF_LEFT);

					e.Graphics.DrawLine(Pens.Black, pouBounds.X-nSignatureMaxHeight, nNameOffsetV + (nSignatureMaxHeight / 2),
						pouBounds.X, nNameOffsetV + (nSignatureMaxHeight / 2));

					nNameOffsetV += nSignatureMaxHeight;
				}
			}

			// Output rows restart just below the title, so they line up with the input rows. Their
			// text is right-aligned to the box edge, and their stubs point to the right.
			nNameOffsetV = pouBounds.Y + nSignatureMaxHeight;
			foreach(VariableInfo varOutput in all)
			{
				if(varOutput.Variable.GetFlag(VarFlag.Output))
				{
					int n_offsH = (int)e.Graphics.MeasureString(varOutput.Variable.OrgName, this.Font).Width + 4;				// position for variable type

					e.Graphics.DrawString(varOutput.Variable.OrgName, this.Font, Brushes.Black,
						pouBounds.Right, nNameOffsetV, SF_RIGHT);

					e.Graphics.DrawString(varOutput.Variable.Type.ToString(), fontItalic, Brushes.DarkGray,
						pouBounds.Right-n_offsH, nNameOffsetV, SF_RIGHT);
					e.Graphics.DrawLine(Pens.Black, pouBounds.Right, nNameOffsetV + (nSignatureMaxHeight / 2),
						pouBounds.Right + nSignatureMaxHeight, nNameOffsetV + (nSignatureMaxHeight / 2));

					nNameOffsetV += nSignatureMaxHeight;
				}
			}

			// draw image under pou name
			try
			{
				// Any exception while looking up or drawing the image is swallowed, so a missing
				// object only costs the picture, while the box and pins stay drawn.
				IMetaObject metaobject = SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);
				Debug.Assert(metaobject != null);
				IPOUImageProperty pouImage = metaobject.GetProperty(GUID_POUIMAGEPROPERTY) as IPOUImageProperty;
				// The image is drawn at 32x32, centered horizontally and centered vertically in
				// the area below the title row.
				if (pouImage != null && pouImage.RenderedImage != null)
					e.Graphics.DrawImage(pouImage.RenderedImage,
						pouBounds.X + (pouBounds.Width / 2) - 16,
						pouBounds.Y+nSignatureMaxHeight+ ((pouBounds.Height - nSignatureMaxHeight) / 2) - 16,
						32, 32);
			}
			catch {}

			fontBold.Dispose();
			fontItalic.Dispose();
		}

		/// <summary>
		/// Iterates from the end so that RemoveAt does not shift entries that have not yet been
		/// checked.
		/// </summary>
		private void RemoveHiddenVariables(IList<VariableInfo> list)
		{
			for (int i = list.Count - 1; i >= 0; i--)
			{
				bool bIsHiddenVariable = VisibilityUtil.IsHiddenVariable(list[i].Variable, GUIHidingFlags.InputsOutputsTab);
				if (bIsHiddenVariable)
					list.RemoveAt(i);
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);
			this.Invalidate();
		}

		#endregion
		#region Support

		/// <summary>
		/// Remaps the color of the top-left pixel to fully transparent, so a bitmap whose corner
		/// shows its background color is drawn without that background.
		/// </summary>
		private static void DrawTransparentBitmap(Graphics g, Bitmap bitmap,
			int nDestX, int nDestY, int nDestWidth, int nDestHeight)
		{
			Debug.Assert(g != null);
			Debug.Assert(bitmap != null);

			// build color map (this allows drawing with transparency)
			ColorMap[] aColorMap = new ColorMap[1];
			aColorMap[0] = new ColorMap();
			aColorMap[0].OldColor = bitmap.GetPixel(0, 0);
			aColorMap[0].NewColor = Color.FromArgb(0, 0, 0, 0);

			ImageAttributes imageAttributes = new ImageAttributes();
			imageAttributes.SetRemapTable(aColorMap);

			// draw transparent image
			g.DrawImage(bitmap,
				new Rectangle(nDestX, nDestY, nDestWidth, nDestHeight),
				0, 0, bitmap.Width, bitmap.Height,
				System.Drawing.GraphicsUnit.Pixel,
				imageAttributes);
		}

		#endregion
		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(GraphicalView));
			this.SuspendLayout();
			this.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this, "$this");
			this.Name = "GraphicalView";
			this.ResumeLayout(false);
		}


		#endregion
		
		#region Fields

		private ISignature _signature;
		/// <summary>
		/// The project handle and object GUID are used only to fetch the object that carries the
		/// image property.
		/// </summary>
		private int _nProjectHandle;
		private Guid _objectGuid;
		private static readonly StringFormat SF_LEFT;
		private static readonly StringFormat SF_CENTER;
		private static readonly StringFormat SF_RIGHT;


		/// <summary>
		/// Light fill color of the box; a darker shade of it is used for the border and the shadow.
		/// </summary>
		private static readonly Color COOL_COLOR;
		private static readonly Guid GUID_POUIMAGEPROPERTY = new Guid("{BB741845-1EC5-4be9-BB0D-2CF7058AF574}");
		private System.ComponentModel.Container components = null;
		#endregion
	}
}
