using System;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualElem.Table.TableModel
{
    /// <summary>
    /// Conceptual interface for data of an array-like-data-type-table.
    /// This type of table provider is used for e.g. BOOL, INT, user types (data types like user structures built with STRUCT-type-commands)...
    /// </summary>
    internal sealed class BaseTableDataProvider : AbstractTableDataProvider
    {
        /// <summary>
        /// Any type is accepted, and the table shows it as a single cell.
        /// </summary>
        private IType _type;

        /// <summary>
        /// Set the internal type, for which to generate table data.
        /// </summary>
        /// <param name="type"></param>
        public override void SetType(IType type)
        {
            _type = type;
        }

        /// <summary>
        /// Determine the row index of the first row.
        /// </summary>
        /// <returns></returns>
        public override int GetFirstRowIndex()
        {
            // The single value occupies one cell at row 0, column 0.
            return 0;
        }

        /// <summary>
        /// Determine the column index of the first column.
        /// </summary>
        /// <returns></returns>
        public override int GetFirstColumnIndex()
        {
            return 0;
        }

        public override int GetColumnCount()
        {
            return 1;
        }

        public override int GetRowCount()
        {
            return 1;
        }

        /// <summary>
        /// Get the name of the column at the given index.
        /// </summary>
        /// <param name="iColumnIndex">The index of the column.</param>
        /// <param name="bFullyQualified">Fully qualified name of the column.</param>
        /// <returns>The name of the column.</returns>
        public override String GetColumnName(int iColumnIndex, Boolean bFullyQualified)
        {
            // Both parameters are ignored; the only column is named after the variable itself.
            String columnName = GetVariableName();

            return columnName;
        }

        /// <summary>
        /// Get the type of the column at the given index.
        /// </summary>
        /// <param name="iColumnIndex">The index of the column.</param>
        /// <returns>The type of the column.</returns>
        public override TypeClass GetColumnType(int iColumnIndex)
        {
            TypeClass iColumnType = _type.Class;

            return iColumnType;
        }

        /// <summary>
        /// Determine if the array type has a base type without dimensions.
        /// </summary>
        /// <returns>True, if the array is composed of array types, user defined data types or structs.
        /// False, if it has an base type, that is no composed type (it is a elementary data type).</returns>
        public override Boolean HasBaseType()
        {
            // Always true, whatever type is stored.
            return true;
        }

        /// <summary>
        /// Determine if the type of the provider is an array type.
        /// </summary>
        /// <param name="iCountDimensions">Count of dimensions on output.</param>
        /// <param name="baseType">The base type on output.</param>
        /// <returns></returns>
        public override Boolean IsArray(out int iCountDimensions, out IType baseType)
        {
            // Not an array: it has zero dimensions, and the base type is the stored type itself.
            iCountDimensions = 0;
            baseType = _type;

            return false;
        }
    }
}
