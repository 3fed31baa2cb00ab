// Part of the stand-in for the platform: the events of the syntax editor SynEdControl (content
// changes, the line left after an edit, drag and drop, context menus).
using System;
using System.ComponentModel;

namespace PELTELOR.ElreVia.Controls.Controls
{
    /// <summary>Text of the buffer inserted or removed at Offset, Length characters long.</summary>
    public class ContentChangedEventArgs : EventArgs
    {
        public ContentChangedEventArgs(int nOffset, int nLength, string stText)
        {
            Offset = nOffset;
            Length = nLength;
            Text = stText;
        }

        public int Offset { get; private set; }

        public int Length { get; private set; }

        /// <summary>The inserted or the removed text.</summary>
        public string Text { get; private set; }
    }

    public delegate void ContentInsertedEventHandler(object sender, ContentChangedEventArgs e);

    public delegate void ContentRemovedEventHandler(object sender, ContentChangedEventArgs e);

    /// <summary>Raised before the buffer changes; a handler that sets Cancel stops the change.</summary>
    public delegate void ContentModifyingEventHandler(object sender, CancelEventArgs e);

    /// <summary>The caret has left Line after it was edited.</summary>
    public class LineChangeCommittedEventArgs : EventArgs
    {
        public LineChangeCommittedEventArgs(int nLine)
        {
            Line = nLine;
        }

        public int Line { get; private set; }
    }

    public delegate void LineChangeCommittedEventHandler(object sender, LineChangeCommittedEventArgs e);

    /// <summary>The selected text is about to be dragged; a handler may add data to DataObject, or cancel.</summary>
    public class BeginDragDropEventArgs : CancelEventArgs
    {
        public BeginDragDropEventArgs(string stText)
        {
            Text = stText;
            DataObject = new System.Windows.Forms.DataObject(System.Windows.Forms.DataFormats.UnicodeText, stText);
        }

        public string Text { get; private set; }

        /// <summary>The data dragged (the text, and what handlers add).</summary>
        public System.Windows.Forms.DataObject DataObject { get; private set; }
    }

    /// <summary>Text is dropped at Offset; a handler may replace TextToDrop.</summary>
    public class QueryTextToDropEventArgs : EventArgs
    {
        public QueryTextToDropEventArgs(string stTextToDrop, int nOffset)
        {
            TextToDrop = stTextToDrop;
            Offset = nOffset;
        }

        public string TextToDrop { get; set; }

        public int Offset { get; private set; }
    }

    /// <summary>A context menu is asked for, by the mouse or by the keyboard (menu key, Shift+F10).</summary>
    public class ContextMenuEventArgs : EventArgs
    {
        public ContextMenuEventArgs(bool bInvokedByKeyboard)
        {
            InvokedByKeyboard = bInvokedByKeyboard;
        }

        public bool InvokedByKeyboard { get; private set; }
    }
}
