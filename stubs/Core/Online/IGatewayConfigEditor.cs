// Part of the stand-in for the platform: the editor of the parameters of a gateway (its driver's
// settings), shown by the dialogs that add or edit a gateway.
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Online
{
    public interface IGatewayConfigEditor
    {
        Control Control { get; }

        IGatewayParams Params { get; set; }
    }
}
