// Part of the stand-in for the platform: the keyword index of the help viewer (part 076): a text box
// that selects the first keyword starting with its text, and the list of keywords. Displaying a keyword
// with one topic raises IndexSelected, with several TopicsFound.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.HtmlHelp.UIComponents
{
    public delegate void IndexSelectedEventHandler(object sender, IndexEventArgs e);

    public delegate void TopicsFoundEventHandler(object sender, TopicsFoundEventArgs e);

    public class IndexEventArgs : EventArgs
    {
        public IndexEventArgs(string stTitle, string stUrl, string stKeyword)
        {
            Title = stTitle;
            URL = stUrl;
            Keyword = stKeyword;
        }

        public string Title { get; private set; }
        public string URL { get; private set; }
        public string Keyword { get; private set; }
    }

    public class TopicsFoundEventArgs : EventArgs
    {
        public TopicsFoundEventArgs(IndexItem item)
        {
            Item = item;
        }

        public IndexItem Item { get; private set; }
    }

    public class helpIndex : UserControl
    {
        private readonly TextBox _text = new TextBox();
        private readonly ListBox _list = new ListBox();

        public event IndexSelectedEventHandler IndexSelected;

        public event TopicsFoundEventHandler TopicsFound;

        public helpIndex()
        {
            _text.Dock = DockStyle.Top;
            _list.Dock = DockStyle.Fill;
            _text.TextChanged += (s, e) => SelectFirstStartingWith(_text.Text);
            _text.KeyDown += (s, e) => { if (e.KeyCode == Keys.Return) DisplayTopic(false); };
            _list.DoubleClick += (s, e) => DisplayTopic(false);
            Controls.Add(_list);
            Controls.Add(_text);
        }

        /// <summary>The listed keywords (IndexItem, KeyWordPath shown).</summary>
        public ListBox.ObjectCollection Items
        {
            get { return _list.Items; }
        }

        public void ClearContents()
        {
            _list.Items.Clear();
        }

        /// <summary>Lists the index's keywords of that type (their sub-keywords after them), without the banned URLs' topics.</summary>
        public void BuildIndex(Index index, IndexType type, List<string> bannedUrls)
        {
            _list.BeginUpdate();
            try
            {
                Add(index.GetItems(type), bannedUrls ?? new List<string>());
            }
            finally
            {
                _list.EndUpdate();
            }
        }

        private void Add(List<IndexItem> items, List<string> bannedUrls)
        {
            foreach (IndexItem item in items)
            {
                item.Topics.RemoveAll(t => bannedUrls.Contains(t.URL));
                _list.Items.Add(item);
                Add(item.Children, bannedUrls);
            }
        }

        public void SelectText(string stText)
        {
            _text.Text = stText;
            SelectFirstStartingWith(stText);
        }

        private void SelectFirstStartingWith(string stText)
        {
            IndexItem item = _list.Items.Cast<IndexItem>().FirstOrDefault(i => i.KeyWordPath.StartsWith(stText, StringComparison.CurrentCultureIgnoreCase));
            if (item != null)
                _list.SelectedItem = item;
        }

        /// <summary>Shows the selected keyword's topic (or its topics); bNewWindow is the viewer's to use.</summary>
        public void DisplayTopic(bool bNewWindow)
        {
            IndexItem item = _list.SelectedItem as IndexItem;
            if (item == null || item.Topics.Count == 0)
                return;
            if (item.Topics.Count == 1)
            {
                if (IndexSelected != null)
                    IndexSelected(this, new IndexEventArgs(item.Topics[0].Title, item.Topics[0].URL, item.KeyWordPath));
            }
            else if (TopicsFound != null)
            {
                TopicsFound(this, new TopicsFoundEventArgs(item));
            }
        }
    }
}
