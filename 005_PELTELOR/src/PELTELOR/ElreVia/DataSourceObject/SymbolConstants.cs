/*
 * Shared string constants: a name prefix and separator, and the type-name strings used for symbol
 * tree nodes. LEAFTYPE_COMPONENTS_BEFORE341 has the same value as LEAFTYPE.
 */
namespace PELTELOR.ElreVia.DataSourceObject
{
    class SymbolConstants
    {
        public const string NAMEPREFIX = "__";
        public const string NAMESEPARATOR = "__";
        public const string IBASETREENODE = "Data_Server.SymbolicVarsBase.Collections.IBaseTreeNode";
        public const string BRANCHTYPE = "Data_Server.SymbolicVarsBase.BranchTreeNode";
        public const string LEAFTYPE = "DataItemLeafTreeNode";
        public const string LEAFTYPE_COMPONENTS = "DataItemLeafTreeNodeComponent";
        public const string LEAFTYPE_COMPONENTS_BEFORE341 = "DataItemLeafTreeNode";
        public const string LEAFTYPEBASE = "Data_Server.SymbolicVarsBase.LeafTreeNode";
    }
}
