using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualElem.Table.TableModel
{
    /// <summary>
    /// Base data provider for a type. 
    /// </summary>
    abstract class  AbstractTableDataProvider : ITableDataProvider, ITableModel
    {
        /// <summary>
        /// Checked by IsBaseDataType with a linear scan. Any type class not listed counts as not a
        /// base data type.
        /// </summary>
        private static readonly TypeClass[] BASE_DATA_TYPES = new TypeClass[]
        {
            TypeClass.Bool, TypeClass.Bit, TypeClass.Byte, TypeClass.Word, TypeClass.DWord, TypeClass.LWord,
            TypeClass.SInt, TypeClass.Int, TypeClass.DInt, TypeClass.LInt,
            TypeClass.USInt, TypeClass.UInt, TypeClass.UDInt, TypeClass.ULInt,
            TypeClass.Real, TypeClass.LReal, TypeClass.String, TypeClass.WString,
            TypeClass.Time, TypeClass.Date, TypeClass.Enum, TypeClass.LTime,
            TypeClass.DateAndTime, TypeClass.TimeOfDay
        };

        private VisualizationContext _context;
        private string _variableName;

        /// <summary>
        /// Setup the variable references on the description-tree.
        /// </summary>
        /// <param name="type">The variable type</param>
        public abstract void SetType(PELTELOR.ElreVia.Core.LanguageModel.IType type);


        /// <summary>
        /// Setup the visualization context of the visual element.
        /// </summary>
        public void SetVisualizationContext(VisualizationContext context)
        {
            // Rejecting null means the VisualizationContext property only throws before the first
            // assignment.
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }


        protected VisualizationContext VisualizationContext
        {
            get
            {
                if (_context == null)
                {
                    // Derived classes must not use the context before SetVisualizationContext has
                    // been called.
                    throw new InvalidOperationException("VisualizationContext not yet assigned");
                }
                else
                {
                    return (_context);
                }
            }
        }


        public void SetVariableName(string aName)
        {
            // Not validated; null is stored as given and returned by GetVariableName.
            _variableName = aName;
        }


        protected string GetVariableName()
        {
            return (_variableName);
        }


        #region ITableDataProvider Members

        /// <summary>
        /// Returns the index of the first row.
        /// Use ArrayBounds instead.
        /// </summary>
        /// <returns>the index</returns>
        public abstract int GetFirstRowIndex();

        /// <summary>
        /// Returns the index of the first column.
        /// </summary>
        /// <returns>the index of the first column</returns>
        public abstract int GetFirstColumnIndex();

        /// <summary>
        /// Returns the arraybounds, if the model is a array, and null otherwise.
        /// </summary>
        /// <returns>the bounds of the array or null if it is no array</returns>
        public virtual ArrayBound[] GetArrayBounds()
        {
            // Null means the model is not an array; derived array models override this.
            return (null);
        }


        /// <summary>
        /// Returns the number of columns, the first column the offset for the row-header.
        /// Use ArrayBounds instead.
        /// </summary>
        /// <returns>the number of columns</returns>
        public abstract int GetColumnCount();

        /// <summary>
        /// Returns the number of rows, the first row the offset for the column-header.
        /// Use ArrayBounds instead.
        /// </summary>
        /// <returns>the number of rows</returns>
        public abstract int GetRowCount();

        public virtual bool IsArray(out int iCountDimensions, out IType baseType)
        {
            // The default reports no array, with zero dimensions and a null base type.
            iCountDimensions = 0;
            baseType = null;
            return false;
        }

        /// <summary>
        /// Get the name of a specific column.
        /// </summary>
        /// <param name="iColumnIndex">Zero-based column index.</param>
        /// <param name="bFullyQualified">If true, return complete path, otherwise return only the node name.</param>
        public abstract string GetColumnName(int iColumnIndex, bool bFullyQualified);

        /// <summary>
        /// Get the type of a specific column.
        /// </summary>
        /// <param name="iColumnIndex">Zero-based column index.</param>
        public abstract TypeClass GetColumnType(int iColumnIndex);

        /// <summary>
        /// Get the information whether the column node is based on a platform dependent type.
        /// </summary>
        public abstract bool HasBaseType();


        /// <summary>
        /// Return whether a type class is a platform base data type.
        /// </summary>
        /// <returns>True if the data type is a predefined data type in the runtime.</returns>
        public static bool IsBaseDataType(TypeClass aType)
        {
            bool retVal = false;
            // Stops at the first match; a type class absent from BASE_DATA_TYPES returns false.
            foreach (TypeClass baseType in BASE_DATA_TYPES)
            {
                if (aType == baseType)
                {
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }

        #endregion
    }
}
