using System.Drawing;

namespace PELTELOR.ElreVia.ObjectCommands
{
    /// <summary>
    /// Holds data of the cells of a row in the treetable.
    /// </summary>
    internal class ImportObjectNodeData
    {
        private Image _image;
        private string _stText;
        private bool _bChecked;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal ImportObjectNodeData(Image image, string stText, bool bChecked)
        {
            // Values are fixed at construction, so a changed name or check state requires a new
            // instance.
            _image = image;
            _stText = stText;
            _bChecked = bChecked;
        }

        /// <summary>
        /// Gets the Image for this ImportObjectNodeData.
        /// </summary>
        internal Image Image
        {
            get
            {
                return _image;
            }
        }

        internal string Text
        {
            get
            {
                return _stText;
            }
        }

        internal bool Checked
        {
            get
            {
                return _bChecked;
            }
        }
    }
}
