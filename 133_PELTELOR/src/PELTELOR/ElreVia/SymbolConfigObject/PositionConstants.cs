namespace PELTELOR.ElreVia.SymbolConfigObject
{
    /// <summary>
    /// Positions in the symbol table that represent info without textual representation (for unknown library)
    /// </summary>
    internal static class PositionConstants
    {
        /// <summary>
        /// Position where signature of unknown library is always stored.
        /// </summary>
        public const long NotAvailableSignature = 281474976710400;

        /// <summary>
        /// Position where variables of unknown library are always stored.
        /// </summary>
        public const long NotAvailableVariable = 281474976710401;
    }
}
