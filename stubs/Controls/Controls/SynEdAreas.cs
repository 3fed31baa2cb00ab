// Part of the stand-in for the platform: the text area and the margin of the syntax editor
// SynEdControl. They take the keyboard and the mouse and paint what their editor lays out.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    /// <summary>The extensions of an area, painted in the order of their layers.</summary>
    internal class ExtensionList
    {
        private readonly List<KeyValuePair<int, TextAreaExtension>> _extensions = new List<KeyValuePair<int, TextAreaExtension>>();

        public void Add(int nLayer, TextAreaExtension extension)
        {
            if (extension == null)
                throw new ArgumentNullException("extension");
            int i = 0;
            while (i < _extensions.Count && _extensions[i].Key <= nLayer)
                i++;
            _extensions.Insert(i, new KeyValuePair<int, TextAreaExtension>(nLayer, extension));
        }

        public void Remove(TextAreaExtension extension)
        {
            _extensions.RemoveAll(e => e.Value == extension);
        }

        /// <summary>Paints the line with the extensions whose layer is below 0 (bBelow) or not.</summary>
        public void Paint(bool bBelow, Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
        {
            foreach (KeyValuePair<int, TextAreaExtension> entry in _extensions.ToArray())
            {
                if ((entry.Key < 0) == bBelow)
                    entry.Value.PaintValidLine(g, nScreenLine, nPhysicalLine, nStart, nEnd, y);
            }
        }
    }

    public class TextArea : Control
    {
        private readonly SynEdControl _owner;
        internal readonly ExtensionList Extensions = new ExtensionList();

        internal TextArea(SynEdControl owner)
        {
            _owner = owner;
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
            Cursor = Cursors.IBeam;
            AllowDrop = true;
        }

        /// <summary>The height of a line in pixels.</summary>
        public int LineHeight
        {
            get { return _owner.LineHeight; }
        }

        /// <summary>Adds an extension; those of a layer below 0 paint under the text, the others over it.</summary>
        public void AddExtension(int nLayer, TextAreaExtension extension)
        {
            Extensions.Add(nLayer, extension);
            Invalidate();
        }

        public void RemoveExtension(TextAreaExtension extension)
        {
            Extensions.Remove(extension);
            Invalidate();
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left: case Keys.Right: case Keys.Up: case Keys.Down:
                case Keys.Home: case Keys.End: case Keys.PageUp: case Keys.PageDown:
                    return true;
                case Keys.Tab:
                    return _owner.AcceptsTab && (keyData & Keys.Control) == 0;
                case Keys.Enter:
                    return _owner.AcceptsEnter && !_owner.SingleLine;
                case Keys.Escape:
                    return _owner.AcceptsEscape;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            _owner.PaintTextArea(e.Graphics);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled)
                _owner.OnTextAreaKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!e.Handled)
                _owner.OnTextAreaKeyPress(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);
            _owner.OnTextAreaMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left)
                _owner.OnTextAreaMouseDrag(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Capture = false;
            _owner.OnTextAreaMouseUp(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button == MouseButtons.Left)
                _owner.SelectWordAt(e.Location);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            _owner.FirstLine -= Math.Sign(e.Delta) * 3;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            _owner.Invalidate(true);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            _owner.Invalidate(true);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            e.Effect = e.Data.GetDataPresent(DataFormats.UnicodeText) || e.Data.GetDataPresent(DataFormats.Text) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            string stText = (e.Data.GetData(DataFormats.UnicodeText) ?? e.Data.GetData(DataFormats.Text)) as string;
            if (stText != null)
                _owner.DropText(stText, PointToClient(new Point(e.X, e.Y)));
        }
    }

    public class MarginArea : Control
    {
        private readonly SynEdControl _owner;
        internal readonly ExtensionList Extensions = new ExtensionList();

        /// <summary>The width of the column the extensions paint in, at the left of the margin.</summary>
        internal const int EXTENSION_WIDTH = 18;
        internal const int FOLD_WIDTH = 12;

        internal MarginArea(SynEdControl owner)
        {
            _owner = owner;
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            Cursor = Cursors.Arrow;
        }

        public void AddExtension(TextAreaExtension extension)
        {
            Extensions.Add(0, extension);
            Invalidate();
        }

        public void RemoveExtension(TextAreaExtension extension)
        {
            Extensions.Remove(extension);
            Invalidate();
        }

        /// <summary>Paints the margin again.</summary>
        public void Repaint()
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            _owner.PaintMargin(e.Graphics);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _owner.OnMarginMouseDown(e);
        }
    }
}
