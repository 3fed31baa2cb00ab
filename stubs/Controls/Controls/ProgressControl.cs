// Part of the stand-in for the platform: the progress control of the platform's controls (part 122's dialog shows
// it): the task, the item it is at and a bar of the items done so far; Finished is raised when the task ends.
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class ProgressControl : UserControl
    {
        private readonly Label _label = new Label { Dock = DockStyle.Top, AutoSize = false };
        private readonly ProgressBar _bar = new ProgressBar { Dock = DockStyle.Bottom };
        private string _stTask = string.Empty;

        public ProgressControl()
        {
            Controls.Add(_bar);
            Controls.Add(_label);
        }

        public event EventHandler Finished;

        public bool Abortable { get; set; }

        public bool Aborting { get; set; }

        public bool IsFinished { get; private set; }

        public ProgressBarStyle Style
        {
            get { return _bar.Style; }
            set { _bar.Style = value; }
        }

        /// <summary>A lengthy operation starts: nothing done, not finished, not aborting.</summary>
        public void StartLengthyOperation()
        {
            Reset();
            IsFinished = false;
            Aborting = false;
        }

        public void Reset()
        {
            _stTask = string.Empty;
            _label.Text = string.Empty;
            _bar.Value = _bar.Minimum;
        }

        public void NextTask(string stTask, int nItemsTotal, string stItemsUnit)
        {
            _stTask = stTask ?? string.Empty;
            _bar.Minimum = 0;
            _bar.Maximum = nItemsTotal > 0 ? nItemsTotal : 1;
            _bar.Value = 0;
            _label.Text = _stTask;
            IsFinished = false;
        }

        public void TaskProgress(string stItem)
        {
            TaskProgress(stItem, 1);
        }

        public void TaskProgress(string stItem, int nItemsCompletedIncrement)
        {
            _bar.Value = Math.Min(_bar.Maximum, _bar.Value + Math.Max(0, nItemsCompletedIncrement));
            _label.Text = string.IsNullOrEmpty(stItem) ? _stTask : _stTask + ": " + stItem;
        }

        public void Finish()
        {
            _bar.Value = _bar.Maximum;
            IsFinished = true;
            Finished?.Invoke(this, EventArgs.Empty);
        }
    }
}
