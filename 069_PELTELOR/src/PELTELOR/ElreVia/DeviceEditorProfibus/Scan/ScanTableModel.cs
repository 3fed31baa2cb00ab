/*
 * Defines the tree table that lists scanned stations, with columns for station address, ident
 * number, state and configuration text, added in display order. The state column uses an icon
 * renderer while the others use plain labels, and only the station address column passes true as
 * its last argument.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorProfibus.Util;
using PELTELOR.ElreVia.DeviceEditorProfibus.Data;
using PELTELOR.ElreVia.DeviceEditorProfibus.ExternalConverter.Config;
using PELTELOR.ElreVia.DeviceEditorProfibus.Config;
using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Scan
{
    class ScanTableModel : DefaultTreeTableModel
    {

        internal ScanTableModel()
        {
            this.AddColumn("Station Address", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
            this.AddColumn("Ident Nr", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            this.AddColumn("State", HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            this.AddColumn("Config", HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
        }
    }
}
