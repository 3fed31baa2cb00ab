// Part of the stand-in for the platform: the notifier of text list row changes (system interface,
// implemented by part 034's TextListObjectChangeNotifier), its event handler and event data.
using System;

namespace PELTELOR.ElreVia.TextList
{
    public delegate void TextListRowEventHandler(object sender, TextListRowChangedEventArgs e);

    public interface ITextListObjectChangeNotifier
    {
        event TextListRowEventHandler TextListRowChanged;

        void RaiseTextListRowChanged(object sender, TextListRowChangedEventArgs e);
    }

    /// <summary>A cell of a text list row changed (column 0 is the ID, 1 the default text).</summary>
    public class TextListRowChangedEventArgs : EventArgs
    {
        private readonly int _nProjectHandle;
        private readonly Guid _objectGuid;
        private readonly ITextListRow _row;
        private readonly int _nColumnIndex;
        private readonly string _stColumnTitle;
        private readonly string _stOldValue;
        private readonly string _stNewValue;

        public TextListRowChangedEventArgs(int nProjectHandle, Guid objectGuid, ITextListRow row, int nColumnIndex, string stColumnTitle, string stOldValue, string stNewValue)
        {
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            _row = row;
            _nColumnIndex = nColumnIndex;
            _stColumnTitle = stColumnTitle;
            _stOldValue = stOldValue;
            _stNewValue = stNewValue;
        }

        public int ProjectHandle { get { return _nProjectHandle; } }
        public Guid ObjectGuid { get { return _objectGuid; } }
        public ITextListRow Row { get { return _row; } }
        public int ColumnIndex { get { return _nColumnIndex; } }
        public string ColumnTitle { get { return _stColumnTitle; } }
        public string OldValue { get { return _stOldValue; } }
        public string NewValue { get { return _stNewValue; } }
    }
}
