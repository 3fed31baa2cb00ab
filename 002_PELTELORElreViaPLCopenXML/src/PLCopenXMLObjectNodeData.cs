/*
 * Immutable bundle of what one cell shows: icon, text, check state and whether a checkbox is
 * drawn. The node's GetValue creates it, and the renderer and editor read it.
 */
using System.Drawing;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class PLCopenXMLObjectNodeData
    {
        private Image _image;

        private string _stText;

        private bool _bChecked;

        private bool _bCheckable;

        internal PLCopenXMLObjectNodeData(Image image, string stText, bool bChecked, bool bCheckable)
        {
            _image = image;
            _stText = stText;
            _bChecked = bChecked;
            _bCheckable = bCheckable;
        }

        internal Image Image
        {
            get { return _image; }
        }

        internal string Text
        {
            get { return _stText; }
        }

        internal bool Checked
        {
            get { return _bChecked; }
        }

        internal bool Checkable
        {
            get { return _bCheckable; }
        }
    }
}
