using System;

namespace PELTELOR.ElreVia.DataSourceObject
{
    /// <summary>
    /// Attribute names that occur in language model code.
    /// </summary>
    public abstract class LanguageModelAttributes
    {
        /// <summary>
        /// Attribute name as it appears in language model code.
        /// </summary>
        internal const string LMATT_EXCLUSIVE_WRITESERV_FOR_OBJ = "write_by";
    }
}
