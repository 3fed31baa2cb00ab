/*
 * Holds the signature-source enum, whose members start at 1, and two 64-bit position constants
 * that differ only in their lowest byte.
 */
using System;

namespace PELTELOR.ElreVia.SymbolConfigEditor
{
  internal enum SignatureType
  {
    FromCompiler = 1,
    FromObject
  }

  #region PositionConstants
  internal static class PositionConstants
  {
    public const Int64 NotAvailableSignature = 0x0000FFFFFFFFFF00L;
    public const Int64 NotAvailableVariable = 0x0000FFFFFFFFFF01L;
  }
  #endregion
}
