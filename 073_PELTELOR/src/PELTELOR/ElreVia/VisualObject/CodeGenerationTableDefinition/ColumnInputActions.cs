using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.VisualObject.CodeGeneration;

namespace PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition
{
   /// <summary>Collection of all input actions from a column of a table control.</summary>
   /// <remarks>The collection consists of column indices associated with a list of input actions.</remarks>
   /// <seealso cref="ColumnComplexInputs"/>
   /// <seealso cref="ColumnInputAction"/>
   internal sealed class ColumnInputActions
   {
      /// <summary>
      /// Add an input action to the list of its column.
      /// </summary>
      /// <param name="columnInputAction">Column input action; it is ignored if it isn't part of a column.</param>
      internal void AddColumnInputAction(ColumnInputAction columnInputAction)
      {
         int iColIndex = columnInputAction.GetColIndex();

         // Actions outside a column are dropped silently and never show up in GetColumns.
         if (int.MinValue != iColIndex)
         {
            List<ColumnInputAction> columnInputActions = GetColumnInputActionList(iColIndex);

            columnInputActions.Add(columnInputAction);
         }
      }

      /// <summary>
      /// Get an int array of all column indices.
      /// </summary>
      /// <returns>An int array of all column indices.</returns>
      internal int[] GetColumns()
      {
         // Stays null, not an empty array, when no action has been added.
         int[] iColIndices = null;
         int nColumns = m_ColumnInputActions.Count;

         if (0 < nColumns)
         {
            iColIndices = new int[nColumns];

            int nArrayIndex = 0;
            foreach (int iCol in m_ColumnInputActions.Keys)
            {
               iColIndices[nArrayIndex] = iCol;
               nArrayIndex++;
            }
         }
         // Dictionary key order is not specified, so only the GE_V35_1 path returns the columns in
         // ascending order.
         if ((iColIndices != null) && (CompilerVersions.GE_V35_1))
         {
            Array.Sort(iColIndices);
         }
         return iColIndices;
      }

      /// <summary>
      /// Get an array of input options for a specific column.
      /// </summary>
      /// <param name="iColIndex">column index.</param>
      /// <returns>an array of input options</returns>
      internal ColumnInputAction[] GetColumnInputAction(int iColIndex)
      {
         ColumnInputAction[] inputActions = null;
         // Asking for an unknown column creates an empty list for it, so GetColumns lists that
         // column afterwards.
         List<ColumnInputAction> columnInputActions = GetColumnInputActionList(iColIndex);
         int nArraySize = columnInputActions.Count;

         // Returns null rather than an empty array when the column has no actions.
         if (0 < nArraySize)
         {
            inputActions = new ColumnInputAction[nArraySize];

            int nArrayIndex = 0;

            foreach (ColumnInputAction columnInputAction in columnInputActions)
            {
               inputActions[nArrayIndex] = columnInputAction;
               nArrayIndex++;
            }
         }
         return inputActions;
      }

      /// <summary>
      /// Collection of 'key = column index' and 'value = input actions' pairs.
      /// </summary>
      Dictionary<int, List<ColumnInputAction>> m_ColumnInputActions = new Dictionary<int, List<ColumnInputAction>>();

      private List<ColumnInputAction> GetColumnInputActionList(int iColIndex)
      {
         List<ColumnInputAction> columnInputActions = null;

         if (!m_ColumnInputActions.TryGetValue(iColIndex, out columnInputActions))
         {
            columnInputActions = new List<ColumnInputAction>();
            m_ColumnInputActions[iColIndex] = columnInputActions;
         }
         return columnInputActions;
      }
   }
}
