using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
}
