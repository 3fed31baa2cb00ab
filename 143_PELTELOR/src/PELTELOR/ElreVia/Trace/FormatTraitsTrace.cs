using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
}
