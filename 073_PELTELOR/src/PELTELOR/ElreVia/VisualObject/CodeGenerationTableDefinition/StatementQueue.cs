using System;
using System.Collections.Generic;
using System.Text;

using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;

namespace PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition
{
   /// <summary>
   /// Queue of statements of table column elements, which are expanded for the visible rows.
   /// </summary>
   internal sealed class StatementQueue : Queue<string>
   {
      /// <summary>
      /// Placeholder for the name of the table element.
      /// </summary>
      internal static readonly string DUMMY_ELEMENT_NAME = "@@";
      /// <summary>
      /// The pairs are applied in order, and SEARCH_FOR[i] maps to REPLACE_WITH[i], so both arrays
      /// must keep the same length. For example, "@@.Columns.Column^[2].Template.x" becomes
      /// "mTempElemsSimple2[ROWINDEX].x".
      /// </summary>
      private static readonly string[] SEARCH_FOR = { DUMMY_ELEMENT_NAME + ".Columns.Column^[", "].Template" };
      private static readonly string[] REPLACE_WITH = { "mTempElemsSimple", "[ROWINDEX]" };
      internal static readonly string INDEX_SUBSTRING = "INDEX";
      internal static readonly string ROWCONST_SUBSTRING = "$ROWCONST$";
      private static readonly string ROWINDEX_SUBSTRING = "ROWINDEX";
      /// <summary>
      /// Stays 0 until SetCountVisibleRows is called, and then GetNextStatements returns an empty
      /// array for a non-empty queue.
      /// </summary>
      private int _iCountVisibleRows;

      /// <summary>
      /// Dequeue the next statement, replace the element placeholders and terminate it with a semicolon.
      /// </summary>
      /// <returns>The statement or null if the queue is empty.</returns>
      private string GetNextStatement()
      {
         string stStatement = null;

         if (Count > 0)
         {
            stStatement = Dequeue();

            for (int i = 0; i < SEARCH_FOR.Length; i++)
            {
               stStatement = stStatement.Replace(SEARCH_FOR[i], REPLACE_WITH[i]);
            }
            // A statement that already ends with ";" gets no second one.
            if (!stStatement.EndsWith(";"))
            {
               StringBuilder statementBuilder = new StringBuilder();
               statementBuilder.Append(stStatement).Append(";");

               stStatement = statementBuilder.ToString();
            }
         }
         return stStatement;
      }

      /// <summary>
      /// Get the replacement for the row constant.
      /// </summary>
      /// <param name="iCurrRowIndex">Index of the visible row.</param>
      /// <returns>The replacement.</returns>
      private string GetRowconstReplacement(int iCurrRowIndex)
      {
         StringBuilder stRowConstBuild = new StringBuilder();

         // For row 2 this gives "(pTable^.m_iFirstRowIndex + pTable^.m_iFirstVisibleRow + 2)". It
         // is parenthesised because $ROWCONST$ is replaced anywhere, while INDEX is only replaced
         // before "]" in the older path.
         stRowConstBuild.Append("(pTable^.m_iFirstRowIndex + pTable^.m_iFirstVisibleRow + ").Append(iCurrRowIndex).Append(")");

         return stRowConstBuild.ToString();
      }

      /// <summary>
      /// Get the replacement for the index.
      /// </summary>
      /// <param name="iCurrRowIndex">Index of the visible row.</param>
      /// <returns>The replacement.</returns>
      private string GetIndexReplacement(int iCurrRowIndex)
      {
         StringBuilder stIndexBuild = new StringBuilder();

         stIndexBuild.Append("pTable^.m_iFirstRowIndex + pTable^.m_iFirstVisibleRow + ").Append(iCurrRowIndex);

         return stIndexBuild.ToString();
      }

      /// <summary>
      /// Get the replacement for the row index.
      /// </summary>
      /// <param name="iCurrRowIndex">Index of the visible row.</param>
      /// <returns>The replacement.</returns>
      private string GetRowIndexReplacement(int iCurrRowIndex)
      {
         StringBuilder stRowIndexBuild = new StringBuilder();

         stRowIndexBuild.Append(iCurrRowIndex);

         return stRowIndexBuild.ToString();
      }

      /// <summary>
      /// Set visible rows
      /// </summary>
      /// <param name="iCountVisibleRows"></param>
      internal void SetCountVisibleRows(int iCountVisibleRows)
      {
         _iCountVisibleRows = iCountVisibleRows;
      }

      /// <summary>
      /// Get the next statement expanded for each visible row.
      /// </summary>
      /// <param name="tableComplexElementDelegate">Delegate used to replace the tokens.</param>
      /// <returns>One statement per visible row or null if the queue is empty.</returns>
      internal string[] GetNextStatements(ITableComplexElementDelegate tableComplexElementDelegate)
      {
         string stStatement = GetNextStatement();
         string[] stStatements = null;

         string stRowConst = null;
         string stIndex = null;
         string stRowIndex = null;

         if (stStatement != null)
         {
            // Null, not empty, when the queue is empty. Otherwise entry i is the statement for
            // visible row i.
            stStatements = new string[_iCountVisibleRows];

            for (int i = 0; i < _iCountVisibleRows; i++)
            {
               stRowConst = GetRowconstReplacement(i);
               stIndex = GetIndexReplacement(i);
               stRowIndex = GetRowIndexReplacement(i);

               if (CompilerVersions.GE_V33_1_10)
               {
                  // ROWINDEX must be replaced before INDEX. "INDEX" is part of "ROWINDEX", so the
                  // reverse order would turn "ROWINDEX" into "ROW" followed by the index
                  // expression.
                  string stTempStatement = tableComplexElementDelegate.ReplaceTokenInString(stStatement, ROWINDEX_SUBSTRING, stRowIndex);
                  stTempStatement = tableComplexElementDelegate.ReplaceTokenInString(stTempStatement, INDEX_SUBSTRING, stIndex);
                  stTempStatement = tableComplexElementDelegate.ReplaceTokenInString(stTempStatement, ROWCONST_SUBSTRING, stRowConst);

                  stStatements[i] = stTempStatement;
               }
               else
               {
                  // The older path replaces tokens only where "]" directly follows them. ROWINDEX
                  // still goes first, because "INDEX]" also matches inside "ROWINDEX]".
                  stStatements[i] = stStatement.Replace(ROWINDEX_SUBSTRING + ']', stRowIndex + ']');
                  stStatements[i] = stStatements[i].Replace(INDEX_SUBSTRING + ']', stIndex + ']');
                  stStatements[i] = stStatements[i].Replace(ROWCONST_SUBSTRING, stRowConst);
               }
            }
         }
         return stStatements;
      }

      /// <summary>
      /// Dequeue all statements and return the template statements as format strings.
      /// </summary>
      /// <returns>The template statements or null if there are none.</returns>
      internal string[] GetTemplateStatements()
      {
         List<string> stTemplateStmts = new List<string>();
         string stStatement = null;

         while (Count > 0)
         {
            stStatement = Dequeue();
            // Statements without "Template" are dequeued and discarded, so the queue is always
            // empty afterwards.
            if (stStatement.IndexOf("Template") >= 0)
            {
               for (int i = 0; i < SEARCH_FOR.Length; i++)
               {
                  stStatement = stStatement.Replace(SEARCH_FOR[i], REPLACE_WITH[i]);
               }
               // Every "ROWINDEX", including the "[ROWINDEX]" produced just above, becomes the
               // "{0}" format item.
               stStatement = stStatement.Replace("ROWINDEX", "{0}");

               stTemplateStmts.Add(stStatement);
            }
         }

         string[] stRetStatements = null;

         if (stTemplateStmts.Count > 0)
         {
            stRetStatements = new string[stTemplateStmts.Count];

            for (int i = 0; i < stTemplateStmts.Count; i++)
            {
               stRetStatements[i] = stTemplateStmts[i];
            }
         }
         return stRetStatements;
      }
   }
}
