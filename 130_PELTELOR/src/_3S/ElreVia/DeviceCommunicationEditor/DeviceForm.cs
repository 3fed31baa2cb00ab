using System.Windows.Forms;

namespace _3S.ElreVia.DeviceCommunicationEditor
{
}
