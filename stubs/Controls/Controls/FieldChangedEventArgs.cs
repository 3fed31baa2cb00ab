// Part of the stand-in for the platform: the event data of a changed field of the address controls.
using System;

namespace PELTELOR.ElreVia.Controls.Controls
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
