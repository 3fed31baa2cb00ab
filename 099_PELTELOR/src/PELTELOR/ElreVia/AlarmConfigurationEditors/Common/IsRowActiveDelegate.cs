/*
 * Predicate that decides whether a given tree table node counts as active.
 */
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{
    internal delegate bool IsRowActive( TreeTableViewNode node );
}
