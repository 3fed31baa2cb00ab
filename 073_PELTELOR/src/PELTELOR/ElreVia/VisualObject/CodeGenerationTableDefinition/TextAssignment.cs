using System;

namespace PELTELOR.ElreVia.VisualObject.CodeGenerationTableDefinition
{
   /// <summary>
   /// Assignment of a text to an element.
   /// </summary>
   internal sealed class TextAssignment
   {
      private string m_stElementName;
      private string m_stPath;
      private string m_stValue;

      /// <summary>
      /// Set the text name, the path and the value.
      /// </summary>
      /// <param name="stElementName"></param>
      /// <param name="stPath"></param>
      /// <param name="stValue"></param>
      internal TextAssignment(string stElementName, string stPath, string stValue)
      {
         // Stored unchecked, so null values are kept as they are.
         m_stElementName = stElementName;
         m_stPath = stPath;
         m_stValue = stValue;
      }

      /// <summary>
      /// Get the element name.
      /// </summary>
      /// <returns>Element name</returns>
      internal string GetElementName()
      {
         return m_stElementName;
      }

      /// <summary>
      /// Get the path.
      /// </summary>
      /// <returns>Path</returns>
      internal string GetPath()
      {
         return m_stPath;
      }

      /// <summary>
      /// Get the value.
      /// </summary>
      /// <returns>Value</returns>
      internal string GetValue()
      {
         return m_stValue;
      }

      /// <summary>
      /// These are matched as suffixes, so a variable with any prefix before, e.g., "_pstTextId"
      /// still counts.
      /// </summary>
      private static readonly string[] TEXT_VARIABLES = {"m_StaticTexts.pstText",
                                                         "m_StaticTexts.pstToolTip",
                                                         "_pstTextId",
                                                         "_pstTooltipId" };

      /// <summary>
      /// Check whether the variable is a text variable.
      /// </summary>
      /// <param name="stVariable">Variable name</param>
      /// <returns>'true' if the variable ends with the name of a text variable.</returns>
      internal static bool IsTextVariable(string stVariable)
      {
         bool bRet;
         int i;

         bRet = false;
         i = 0;
         while (!bRet && (i < TEXT_VARIABLES.Length))
         {
            // stVariable must not be null. EndsWith without a StringComparison uses the current
            // culture.
            if (stVariable.EndsWith(TEXT_VARIABLES[i]))
            {
               bRet = true;
            }
            i++;
         }
         return bRet;
      }
   }
}
