using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.VisualObject.CodeGeneration;

namespace PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition
{
   /// <summary>
   /// A collection of some or more complex input visual elements for a dedicated column.
   /// </summary>
   /// <remarks><para>Instantiate this class only to create a new complex input visual element. Otherwise
   /// use just methods of this class to get information about existing visual elements of this type.</para>
   /// <para>First have always a look to this class to check whether a specific complex input visual element still exists.
   /// Ensure therefore just to get a new complex input visual element by using 'HasComplexInput' and in case
   /// it returns 'false' call 'AddColumnComplexInput'.</para></remarks>
   /// <seealso cref="ColumnComplexInput"/>
   internal sealed class ColumnComplexInputs
   {
      /// <summary>
      /// Insert a column complex input.
      /// </summary>
      /// <param name="columnComplexInput">Column complex input.</param>
      internal void AddColumnComplexInput(ColumnComplexInput columnComplexInput)
      {
         // Unlike ColumnInputActions, int.MinValue is not filtered out. Inputs outside a column
         // are stored under that key and, after sorting, come first in GetColumns.
         int iColIndex = columnComplexInput.GetColIndex();
         List<ColumnComplexInput> columnComplexInputs = GetColumnComplexInputList(iColIndex);

         // There is no duplicate check. Calling this without HasComplexInput first can store the
         // same name twice for one column.
         columnComplexInputs.Add(columnComplexInput);
      }

      /// <summary>
      /// Get an int array of all column indices.
      /// </summary>
      /// <returns>An int array of all colulumn indices.</returns>
      internal int[] GetColumns()
      {
         // Stays null, not an empty array, when nothing has been added.
         int[] iColIndices = null;
         int nColumns = m_ColumnComplexInputs.Count;

         if (0 < nColumns)
         {
            iColIndices = new int[nColumns];

            int nArrayIndex = 0;
            foreach (int iCol in m_ColumnComplexInputs.Keys)
            {
               iColIndices[nArrayIndex] = iCol;
               nArrayIndex++;
            }
         }
         // Dictionary key order is not specified, so only the GE_V35_1 path returns ascending
         // indices.
         if ((iColIndices != null) && (CompilerVersions.GE_V35_1))
         {
            Array.Sort(iColIndices);
         }
         return iColIndices;
      }

      /// <summary>
      /// Get array of Complex input options for a specific column.
      /// </summary>
      /// <param name="iColIndex">column index.</param>
      /// <returns>an array of complex input options</returns>
      internal ColumnComplexInput[] GetColumnComplexInput(int iColIndex)
      {
         ColumnComplexInput[] complexInputs = null;
         // Querying an unused column, also through HasComplexInput, stores an empty list for it,
         // and the column then appears in GetColumns.
         List<ColumnComplexInput> columnComplexInputs = GetColumnComplexInputList(iColIndex);
         int nArraySize = columnComplexInputs.Count;

         if (0 < nArraySize)
         {
            complexInputs = new ColumnComplexInput[nArraySize];

            int nArrayIndex = 0;

            foreach (ColumnComplexInput columnComplexInput in columnComplexInputs)
            {
               complexInputs[nArrayIndex] = columnComplexInput;
               nArrayIndex++;
            }
         }
         return complexInputs;
      }

      /// <summary>
      /// Check whether an input with a distinct name is already registered for a distinct column.
      /// </summary>
      /// <param name="sInputName">Name of the input.</param>
      /// <param name="iColIndex">Column index.</param>
      /// <returns>'true' - The input exists for the column.
      /// 'false' - A complex input with the spefific input name doesn't exist for the column.</returns>
      internal bool HasComplexInput(string sInputName, int iColIndex)
      {
         bool bHasComplexInput = false;
         ColumnComplexInput[] complexInputs = GetColumnComplexInput(iColIndex);

         if (complexInputs != null)
         {
            int i = 0;
            while (!bHasComplexInput && (i < complexInputs.Length))
            {
               // sInputName must not be null. The comparison is ordinal and case-sensitive, and
               // the search stops at the first match.
               if (sInputName.Equals(complexInputs[i].GetInputName()))
               {
                  bHasComplexInput = true;
               }
               else
               {
                  i++;
               }
            }
         }
         return bHasComplexInput;
      }

      /// <summary>
      /// Collection of 'key = column index' and 'value = complex input' pairs.
      /// </summary>
      Dictionary<int, List<ColumnComplexInput>> m_ColumnComplexInputs = new Dictionary<int, List<ColumnComplexInput>>();

      private List<ColumnComplexInput> GetColumnComplexInputList(int iColIndex)
      {
         List<ColumnComplexInput> columnComplexInputs = null;

         if (!m_ColumnComplexInputs.TryGetValue(iColIndex, out columnComplexInputs))
         {
            columnComplexInputs = new List<ColumnComplexInput>();
            // Add cannot hit a duplicate key here because TryGetValue has just reported the key as
            // missing.
            m_ColumnComplexInputs.Add(iColIndex, columnComplexInputs);
         }
         return columnComplexInputs;
      }
   }
}
