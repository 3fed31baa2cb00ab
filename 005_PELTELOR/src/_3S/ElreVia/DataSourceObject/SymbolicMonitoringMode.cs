/*
 * Internal enum with two monitoring modes: Simple and RegisterVarList.
 */
namespace PELTELOR.ElreVia.DataSourceObject
{
    internal enum SymbolicMonitoringMode
    {
        Simple,
        RegisterVarList,
    }
}
