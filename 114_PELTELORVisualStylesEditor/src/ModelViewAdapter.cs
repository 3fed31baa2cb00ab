using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.Core.Controls.Views;

namespace PELTELOR.VisualStylesEditor
{
}
