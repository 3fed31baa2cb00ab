using System.Windows.Forms;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.PanelView;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Attributes;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Objects.UI;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ObjectCommands.Properties;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.NavigatorControl;
namespace PELTELOR.ElreVia.ObjectCommands
{
}
