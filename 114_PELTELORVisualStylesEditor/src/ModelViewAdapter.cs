using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.VisualStylesEditor
{
}
