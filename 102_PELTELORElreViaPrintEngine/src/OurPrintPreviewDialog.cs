using System;
using System.Drawing.Printing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.PrintEngine
{
	/// <summary>
	/// The print preview window: a tool strip (print, first/previous/next/last page, fit, close) over
	/// the preview control, which renders the document's pages when it is first painted. Progress of
	/// a lengthy document build comes in through StartLengthyOperation and is shown by the control.
	/// </summary>
	internal class OurPrintPreviewDialog : Form
	{
		private readonly OurPrintPreviewControl _preview;
		private readonly ToolStrip _toolStrip;
		private readonly ToolStripLabel _pageLabel;
		private bool _bCanceled;

		public OurPrintPreviewDialog()
		{
			Text = Strings.PrintPreviewCaption;
			// Centred on the screen and no higher than it, so that the tool strip is on the screen.
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			Width = 800;
			Height = Math.Min(900, Screen.PrimaryScreen.WorkingArea.Height);

			_preview = new OurPrintPreviewControl();
			_preview.Dock = DockStyle.Fill;
			_preview.StartPageChanged += delegate { UpdatePageLabel(); };
			_preview.NumPagesChanged += delegate { UpdatePageLabel(); };

			_toolStrip = new ToolStrip();
			_toolStrip.Items.Add(new ToolStripButton(Strings.PreviewPrint, null, delegate { PrintDocument(); }));
			_toolStrip.Items.Add(new ToolStripSeparator());
			_toolStrip.Items.Add(new ToolStripButton("|<", null, delegate { _preview.StartPage = 0; }));
			_toolStrip.Items.Add(new ToolStripButton("<", null, delegate { _preview.StartPage = _preview.StartPage - 1; }));
			_pageLabel = new ToolStripLabel();
			_toolStrip.Items.Add(_pageLabel);
			_toolStrip.Items.Add(new ToolStripButton(">", null, delegate { _preview.StartPage = _preview.StartPage + 1; }));
			_toolStrip.Items.Add(new ToolStripButton(">|", null, delegate { _preview.StartPage = _preview.NumPages - 1; }));
			_toolStrip.Items.Add(new ToolStripSeparator());
			_toolStrip.Items.Add(new ToolStripButton(Strings.PreviewFit, null, delegate { _preview.AutoZoom = true; }));
			_toolStrip.Items.Add(new ToolStripButton(Strings.PreviewClose, null, delegate { Close(); }));

			Controls.Add(_preview);
			Controls.Add(_toolStrip);
			UpdatePageLabel();
		}

		public PrintDocument Document
		{
			get { return _preview.Document; }
			set { _preview.Document = value; }
		}

		/// <summary>
		/// True once the user has closed the window or cancelled while pages were being made.
		/// </summary>
		public bool Canceled
		{
			get { return _bCanceled; }
		}

		public IProgressCallback StartLengthyOperation()
		{
			return new PreviewProgressCallback(this);
		}

		public void NextTask(string stTask, int nItemsTotal, string stItemsUnit)
		{
			_preview.NextTask(stTask, nItemsTotal, stItemsUnit);
		}

		public void TaskProgress(string stItem, int nItemsCompletedIncrement)
		{
			_preview.TaskProgress(stItem);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			_bCanceled = true;
			_preview.CancelPreview();
			base.OnFormClosing(e);
		}

		private void UpdatePageLabel()
		{
			_pageLabel.Text = string.Format(Strings.PreviewPageOf, _preview.NumPages == 0 ? 0 : _preview.StartPage + 1, _preview.NumPages);
		}

		/// <summary>
		/// Prints the previewed document on its printer; failures are shown as a message.
		/// </summary>
		private void PrintDocument()
		{
			if (_preview.Document == null)
				return;
			try
			{
				_preview.Document.Print();
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}
	}
}
