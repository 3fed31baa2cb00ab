using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PackageManagement
{
    // The value editors of the package designer's property grid. The designer view is not opened by
    // the program, so these offer no dialog of their own: the grid edits the value as text.
    internal class PathEditor : UITypeEditor
    {
        public PathEditor()
        {
        }

        /// <summary>The file filter of the files that the path may name.</summary>
        public PathEditor(string stFilter)
        {
            Filter = stFilter;
        }

        internal string Filter { get; private set; }
    }
    internal class FolderEditor : UITypeEditor { }
    internal class PopupEditor : UITypeEditor { }
    internal class InsertionPositionEditor : UITypeEditor { }
    internal class OpenProjectFileItemIdEditor : UITypeEditor { }
    internal class RequiredComponentIdEditor : UITypeEditor { }
    internal class DeviceDescriptionEditor : UITypeEditor { }
}
