using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition
{
   /// <summary>
   /// Contains all information of all complex input visual elements for a dedicated column.
   /// </summary>
   /// <remarks><para>Instantiate this class only to create a new complex input visual element. Otherwise
   /// use just methods of this class to get information about existing visual elements of this type.</para>
   /// <para>To create a new complex input use:
   /// - 'GetColIndex' to find out the number of the column.
   /// - 'GetStatements' to get the statements of the input action.
   /// - 'GetInputName' to get the name of the input visual element.
   /// If the visual element is part of column with header and footer the delgates for key, tooltip and name are
   /// also required. Hence this is a rare case the delegates won't be build up here.</para></remarks>
   /// <seealso cref="ColumnComplexInputs"/>
   internal sealed class ColumnComplexInput
   {
      /// <summary>
      /// Create a new complex input.
      /// </summary>
      /// <param name="sInputName">Name of the input visual element.</param>
      /// <param name="arrStatements">Statements of the input action.</param>
      /// <param name="visualElem">The complex input visual element</param>
      internal ColumnComplexInput(string sInputName, string[] arrStatements, IVisualElem visualElem)
      {
         // The array is kept as passed, not copied, so GetStatements hands out this same instance.
         m_sStatements = arrStatements;
         m_sInputName = sInputName;
         // Stays int.MinValue when the instance name has no "Columns.Column.[n]" part, and
         // ColumnComplexInputs still stores such inputs under that key.
         m_iColIndex = ColumnInputAction.DetermineColumnIndex(visualElem);
      }

      /// <summary>
      /// Supported ExecuteActions.
      /// </summary>
      internal static readonly string TOGGLE = "Toggle";
      internal static readonly string TAP = "Tap";

      /// <summary>
      /// Get the column number
      /// </summary>
      /// <returns>column number</returns>
      internal int GetColIndex()
      {
         // int.MinValue means the visual element is not inside a column.
         return m_iColIndex;
      }

      /// <summary>
      /// Get the statements of the input action.
      /// </summary>
      /// <returns>Statements</returns>
      internal string[] GetStatements()
      {
         return m_sStatements;
      }

      /// <summary>
      /// Get the input's name.
      /// </summary>
      /// <returns>Input's name</returns>
      internal string GetInputName()
      {
         return m_sInputName;
      }

      /// <summary>
      /// Name of the input visual element.
      /// </summary>
      string m_sInputName;

      /// <summary>
      /// Statements of the input action.
      /// </summary>
      string[] m_sStatements;

      /// <summary>
      /// The number of the column, which contains the event input.
      /// </summary>
      int m_iColIndex = int.MinValue;
   }
}
