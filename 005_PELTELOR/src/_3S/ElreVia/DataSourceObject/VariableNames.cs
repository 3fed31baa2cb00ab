/*
 * Fixed identifier strings for data server variables and init instances, kept as constants so that
 * every reference spells them the same way. Const values are copied into callers at compile time,
 * so other assemblies see a change only after they are rebuilt.
 */
namespace PELTELOR.ElreVia.DataSourceObject
{
    public static class VariableNames
    {
        public const string DataServerImplizit = "__DataServer";
        public const string DataServer = "g_DataServer";
        public const string DataServerGeneric = "g_DataServerGeneric";
        public const string DataServerInit = "__DataServerInitInst";
        public const string DataServerFrameManager = "g_DataServerFrameManager";
        public const string DataServerFBFrameManagerInitInst = "__DataServerFrameManagerInitInst";
        public const string DataServerCallInitInst = "__DataServerCallInitInst";
    }
}
