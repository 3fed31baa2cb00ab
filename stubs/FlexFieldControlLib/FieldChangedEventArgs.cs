// Part of the stand-in for the third-party FlexFieldControlLib (not served): the event data of a changed field.
using System;

namespace FlexFieldControlLib
{
    public class FieldChangedEventArgs : EventArgs
    {
        public FieldChangedEventArgs(int fieldIndex, string text)
        {
            FieldIndex = fieldIndex;
            Text = text;
        }

        public int FieldIndex { get; private set; }

        public string Text { get; private set; }
    }
}
