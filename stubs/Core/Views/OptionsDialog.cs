// Part of the stand-in for the platform: the frame's options dialog (Tools > Options...). It lists the
// option editors of the user and machine roots that the option storage finds (IOptionEditor, part 015),
// shows the control of the one picked, and on OK lets each control that was shown save its values.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.Core.Views
{
    public class OptionsDialog : Form
    {
        private readonly ListBox _editorList = new ListBox();
        private readonly Panel _page = new Panel();
        private readonly Label _description = new Label();
        private readonly List<IOptionEditor> _editors = new List<IOptionEditor>();
        private readonly Dictionary<IOptionEditor, Control> _controls = new Dictionary<IOptionEditor, Control>();

        public OptionsDialog()
        {
            Text = "Options";
            ClientSize = new Size(760, 520);
            StartPosition = FormStartPosition.CenterParent;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.None, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(590, 485) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(675, 485) };
            ok.Click += (s, e) => OnOK();
            AcceptButton = ok;
            CancelButton = cancel;
            _editorList.SetBounds(10, 10, 200, 465);
            _editorList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            _description.SetBounds(220, 10, 530, 20);
            _description.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _page.SetBounds(220, 35, 530, 440);
            _page.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.AddRange(new Control[] { _editorList, _description, _page, ok, cancel });

            IOptionStorage storage = SystemInstances.OptionStorage;
            if (storage != null)
            {
                foreach (OptionRoot root in new[] { OptionRoot.User, OptionRoot.Machine })
                {
                    foreach (IOptionEditor editor in storage.GetEditors(root))
                    {
                        IOptionEditor2 editor2 = editor as IOptionEditor2;
                        if (editor2 == null || editor2.IsVisible())
                            _editors.Add(editor);
                    }
                }
            }
            _editors.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
            foreach (IOptionEditor editor in _editors)
                _editorList.Items.Add(editor.Name ?? editor.GetType().Name);
            _editorList.SelectedIndexChanged += (s, e) => ShowEditor(_editorList.SelectedIndex);
            if (_editors.Count > 0)
                _editorList.SelectedIndex = 0;
        }

        /// <summary>The editors listed, in the order shown.</summary>
        public IList<IOptionEditor> Editors
        {
            get { return _editors.AsReadOnly(); }
        }

        /// <summary>Shows the page of the editor at the index; its control is made once, when first shown.</summary>
        public void ShowEditor(int index)
        {
            if (index < 0 || index >= _editors.Count)
                return;
            IOptionEditor editor = _editors[index];
            Control control;
            if (!_controls.TryGetValue(editor, out control))
            {
                control = editor.CreateControl();
                control.Dock = DockStyle.Fill;
                _controls[editor] = control;
            }
            _page.Controls.Clear();
            _page.Controls.Add(control);
            _description.Text = editor.Description;
            if (_editorList.SelectedIndex != index)
                _editorList.SelectedIndex = index;
        }

        /// <summary>Saves each page that was shown; the first that refuses is shown with its message and the dialog stays open.</summary>
        public bool SavePages()
        {
            foreach (IOptionEditor editor in _editors)
            {
                Control control;
                if (!_controls.TryGetValue(editor, out control))
                    continue;
                string stMessage = null;
                Control failed = null;
                if (!editor.Save(control, ref stMessage, ref failed))
                {
                    ShowEditor(_editors.IndexOf(editor));
                    if (!string.IsNullOrEmpty(stMessage))
                        SystemInstances.Engine.MessageService.Error(stMessage);
                    if (failed != null)
                        failed.Focus();
                    return false;
                }
            }
            return true;
        }

        private void OnOK()
        {
            if (SavePages())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
