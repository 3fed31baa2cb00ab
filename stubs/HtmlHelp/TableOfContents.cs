// Part of the stand-in for the platform: the table of contents of a help file, its entries (TOCItem,
// Children nested) and the event that a contents tree raises for the chosen entry.
using System;
using System.Collections;

namespace PELTELOR.ElreVia.HtmlHelp
{
    public class TableOfContents
    {
        private readonly ArrayList _toc = new ArrayList();

        /// <summary>The top entries (TOCItem).</summary>
        public ArrayList TOC
        {
            get { return _toc; }
        }
    }

    public class TOCItem
    {
        public TOCItem(string stName, string stLocal, string stUrl)
        {
            Name = stName;
            Local = stLocal;
            Url = stUrl;
            Children = new ArrayList();
        }

        public string Name { get; private set; }

        /// <summary>The topic's path in the help file, or empty for an entry that only groups others.</summary>
        public string Local { get; private set; }

        /// <summary>The topic's URL, "ms-its:&lt;help file&gt;::/&lt;Local&gt;".</summary>
        public string Url { get; private set; }

        public ArrayList Children { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class TocEventArgs : EventArgs
    {
        public TocEventArgs(TOCItem item)
        {
            Item = item;
        }

        public TOCItem Item { get; private set; }
    }
}
