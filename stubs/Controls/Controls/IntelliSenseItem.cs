// Part of the stand-in for the platform: an entry of the list that completes what is typed in a
// text editor (its icon, name, the text put in and a comment).
using System.Drawing;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class IntelliSenseItem
    {
        public IntelliSenseItem(Icon icon, string stMainText, string stDescription)
            : this(icon, stMainText, null, stMainText, stDescription)
        {
        }

        /// <summary>stInsertText is put in when the entry is picked (e.g. the name with its namespace).</summary>
        public IntelliSenseItem(Icon icon, string stMainText, string stNamespace, string stInsertText, string stDescription)
        {
            Icon = icon;
            MainText = stMainText;
            Namespace = stNamespace;
            InsertText = stInsertText;
            Description = stDescription;
        }

        public Icon Icon { get; private set; }

        public string MainText { get; private set; }

        public string Namespace { get; private set; }

        public string InsertText { get; private set; }

        public string Description { get; private set; }

        /// <summary>Orders the entries of the list by their name.</summary>
        public virtual int CompareTo(object obj)
        {
            IntelliSenseItem other = obj as IntelliSenseItem;
            return string.Compare(MainText, other != null ? other.MainText : null, System.StringComparison.CurrentCulture);
        }
    }
}
