using System;

using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition
{
   /// <summary>Wrapper for one table visual element input action.</summary>
   /// <remarks><para>Instantiate this class only to create a new input action visual element. Otherwise
   /// use just methods of this class to get information about existing visual elements of this type.</para>
   /// <para>To create a new input action use:
   /// - 'GetActionType' to find out which action is related to the input visual element.
   /// - 'GetColIndex' to find out the number of the column.
   /// If the visual element is part of column with header and footer, the delgates for key, tooltip and name are
   /// also required. Hence this is a rare case the delegates won't be build up here.</para></remarks>
   /// <seealso cref="ColumnComplexInputs"/>
   /// <seealso cref="ColumnInputActions"/>
   internal sealed class ColumnInputAction
   {
      /// <summary>
      /// Different switches.
      /// </summary>
      internal static readonly int EXECUTE_UNDEFINED = 0;
      /// <summary>
      /// GetActionType returns these values for the matching action type string; 0 is returned for
      /// any string it does not know.
      /// </summary>
      internal static readonly int EXECUTEDIALOGCLOSED = 1;
      internal static readonly int EXECUTEMOUSECLICK = 2;
      internal static readonly int EXECUTEMOUSEDOWN = 3;
      internal static readonly int EXECUTEMOUSEENTER = 4;
      internal static readonly int EXECUTEMOUSELEAVE = 5;
      internal static readonly int EXECUTEMOUSEMOVE = 6;
      internal static readonly int EXECUTEMOUSEUP = 7;

      /// <summary>
      /// Create a new input action.
      /// </summary>
      /// <param name="sActionType">Action type
      ///  This can be
      /// "EXECUTEDIALOGCLOSED",
      /// "EXECUTEMOUSECLICK",
      /// "EXECUTEMOUSEDOWN",
      /// "EXECUTEMOUSEENTER",
      /// "EXECUTEMOUSELEAVE",
      /// "EXECUTEMOUSEMOVE" or
      /// "EXECUTEMOUSEUP"</param>
      /// <param name="sStatements">Validation expression</param>
      /// <param name="visualElem">The input action visual element</param>
      /// <param name="stCollectedExpressions">If it is an event input, this is the list of expressions that have been directly used in the
      /// validation statement. It is used to determine the indices of the expressions
      /// that are stored in _pExpressions during local initialization or as parameters within EventProperties</param>
      internal ColumnInputAction(string sActionType, string sStatements, IVisualElem visualElem, string[] stCollectedExpressions)
      {
         // Kept as the raw string and mapped to the constants only when GetActionType is called.
         m_sActionType = sActionType;
         m_sStatements = sStatements;
         m_iColIndex = DetermineColumnIndex(visualElem);
         m_stCollectedExpressions = stCollectedExpressions;
      }

      /// <summary>Find out the column index associated with the specified visual element.</summary>
      /// <remarks>The column index is read from the part "Columns.Column.[index]" of the visual element's instance name.</remarks>
      /// <param name="visualElem">The visual element.</param>
      /// <returns>column index; if 'column index' is 'int.MinValue', the visual element isn't part of a column.</returns>
      internal static int DetermineColumnIndex(IVisualElem visualElem)
      {
         // Returned unchanged when the prefix, the closing bracket or a parsable number is
         // missing.
         int iColIndex = int.MinValue;
         string stInstanceName = visualElem.InstanceName;
         string stColumnsColumnValue = "Columns.Column.[";
         // Only the first occurrence counts, e.g. "Table.Columns.Column.[3].Template.Text" gives
         // 3.
         int iBegin = stInstanceName.IndexOf(stColumnsColumnValue);
         int iEnd = int.MinValue;
         string stColIndex = null;

         if (0 <= iBegin)
         {
            // Skip the prefix so that iBegin points at the first character after "[" and the
            // closing bracket is searched from there.
            iBegin += stColumnsColumnValue.Length;
            iEnd = stInstanceName.IndexOf("]", iBegin);
         }
         // Fails when no "]" follows (iEnd is -1), for empty brackets "[]" (iBegin == iEnd) and
         // when the prefix is missing (iEnd stays int.MinValue).
         if ((0 <= iBegin) && (iBegin < iEnd))
         {
            stColIndex = stInstanceName.Substring(iBegin, (iEnd - iBegin));
         }
         if (!string.IsNullOrEmpty(stColIndex))
         {
            // Int32.Parse allows surrounding blanks and a sign, so "[ -2 ]" gives -2. Non-numeric
            // text such as "[x]" keeps int.MinValue. Only FormatException is caught, so a number
            // outside the int range throws OverflowException to the caller.
            try
            {
               iColIndex = Int32.Parse(stColIndex);
            }
            catch (FormatException)
            {
            }
         }
         return iColIndex;
      }

      /// <summary>
      /// Get the action type.
      /// </summary>
      /// <returns>Action type</returns>
      internal int GetActionType()
      {
         int iActionType = EXECUTE_UNDEFINED;

         // The match is exact and case-sensitive. Any other string, including null, gives
         // EXECUTE_UNDEFINED.
         switch (m_sActionType)
         {
            case "EXECUTEDIALOGCLOSED":
               iActionType = EXECUTEDIALOGCLOSED;
               break;
            case "EXECUTEMOUSECLICK":
               iActionType = EXECUTEMOUSECLICK;
               break;
            case "EXECUTEMOUSEDOWN":
               iActionType = EXECUTEMOUSEDOWN;
               break;
            case "EXECUTEMOUSEENTER":
               iActionType = EXECUTEMOUSEENTER;
               break;
            case "EXECUTEMOUSELEAVE":
               iActionType = EXECUTEMOUSELEAVE;
               break;
            case "EXECUTEMOUSEMOVE":
               iActionType = EXECUTEMOUSEMOVE;
               break;
            case "EXECUTEMOUSEUP":
               iActionType = EXECUTEMOUSEUP;
               break;
         }
         return iActionType;
      }

      /// <summary>
      /// Get the column number
      /// </summary>
      /// <returns>column number</returns>
      internal int GetColIndex()
      {
         return m_iColIndex;
      }

      /// <summary>
      /// Get the validation expression.
      /// </summary>
      /// <returns>Validation expression.</returns>
      internal string GetStatements()
      {
         return m_sStatements;
      }

      /// <summary>
      /// Get the collected expression array. This is an array of expressions that
      /// have been directly used in the validation expression.
      /// </summary>
      /// <returns>Collected expression array</returns>
      internal string[] GetCollectedExpressions()
      {
         // Returned as stored, so it is null if null was passed to the constructor.
         return m_stCollectedExpressions;
      }

      /// <summary>
      /// Action type of the input.
      /// </summary>
      string m_sActionType;

      /// <summary>
      /// Original expression name that needs to be validated
      /// </summary>
      string m_sStatements;

      /// <summary>
      /// The number of the column, which contains the event input.
      /// </summary>
      int m_iColIndex = int.MinValue;

      /// <summary>
      /// Names of the expressions that have been used in the validation expression. This info is needed for the placeholders that are stored in _pExpressions array.
      /// </summary>
      string[] m_stCollectedExpressions;
   };
}
