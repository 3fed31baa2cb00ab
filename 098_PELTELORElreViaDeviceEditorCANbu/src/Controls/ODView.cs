/*
 * User control that shows an object dictionary in a tree table. Assigning OD builds a new ODModel
 * over the tree and attaches it.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice.Controls
{
    public partial class ODView : UserControl
    {
        public ODView()
        {
            InitializeComponent();
        }
        
        CANObjectDictionary _OD;
        ODModel _model;
        public CANObjectDictionary OD
        {
            get
            {
                return _OD;
            }
            // Assigning null stores null but leaves the previous model on screen.
            set
            {
                _OD = value;
                if (_OD != null)
                {
                    _model = new ODModel(this._parametersTree, _OD);
                    this._parametersTree.Model = _model;
                    this._parametersTree.KeepColumnWidthsAdjusted = true;
                }
            }
        }
    }
}
