/*
 * Asks the user a yes/no question through the engine's message service when a loaded recipe lacks
 * values for some variables or contains unknown entries; the result decides whether loading
 * continues. Both callbacks build the same kind of message through Prompt, and only a Yes answer
 * continues.
 */
using System.Collections.Generic;
using System.Text;

using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.RecipeManObject
{
    class MessageServiceLoadCallback : IRecipeLoadingCallback
    {
        #region IRecipeLoadingCallback Members

        public bool ContinueWhenVariablesMissing(IRecipeDefinitionObject recipeDefinition, IRecipe2 recipe, IEnumerable<IRecipeVariable3> missingVars)
        {
            List<string> names = new List<string>();
            foreach (IRecipeVariable var in missingVars)
                names.Add(var.VariableName);

            return Prompt(Strings.ValuesForVariablesMissing_Prompt, names);
        }

        public bool ContinueWhenUnknownEntries(IRecipeDefinitionObject recipeDefinition, IRecipe2 recipe, IEnumerable<string> unknownEntries)
        {
            return Prompt(Strings.UnknownEntriesInFile_Prompt, unknownEntries);
        }

        /// <summary>
        /// Builds the prefix, a blank line, one bullet per value, a blank line and the continue
        /// question. Because i++ &gt; 10 is checked before a value is added, at most 11 values are
        /// listed. With 12 or more values, the 12th is replaced by "&lt;...&gt;" and the rest are
        /// skipped.
        /// </summary>
        private bool Prompt(string stPrefix, IEnumerable<string> values)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(stPrefix);
            sb.AppendLine();
            sb.AppendLine();
            int i = 0;
            foreach (string st in values)
            {
                if (i++ > 10)
                {
                    sb.AppendLine(" • <...>"); // limit
                    break;
                }
                sb.AppendLine(string.Format(" • {0}", st));

            }
            sb.AppendLine();
            sb.AppendLine(Strings.Continue_Prompt);

            // The default answer is No, so anything but an explicit Yes stops loading.
            return Core.SystemInstances.Engine.MessageService.Prompt(sb.ToString(), PromptChoice.YesNo, PromptResult.No) == PromptResult.Yes;

        }

        #endregion
    }
}
