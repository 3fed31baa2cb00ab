// Part of the stand-in for the platform: the text of a cell of the graphic editor control was changed (PELTELOR.ElreVia.Controls.Controls).
using System;

namespace PELTELOR.ElreVia.Controls.Controls
{
    public class GfxCellTextChangedEventArgs : EventArgs
    {
        private GfxCell _cell;
        private string _stOldText;

        public GfxCellTextChangedEventArgs(GfxCell cell, string stOldText)
        {
            _cell = cell;
            _stOldText = stOldText;
        }

        public GfxCell Cell
        {
            get { return _cell; }
        }

        public string OldText
        {
            get { return _stOldText; }
        }
    }
}
