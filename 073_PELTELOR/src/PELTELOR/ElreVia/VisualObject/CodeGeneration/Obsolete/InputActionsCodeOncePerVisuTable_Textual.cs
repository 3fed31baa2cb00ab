#define DEBUG

using System.Text;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    /// <summary>
    /// Storage for all output from ST singleton code generation per visu execution.
    /// </summary>
    internal class InputActionsCodeOncePerVisuTable_Textual : InputActionsCodeOncePerVisuTableBase
    {
        /// <summary>Add Code to the textual buffer</summary>
        protected override void AddCodeSnippet(string snippet)
        {
            // Each snippet ends with a line break, so consecutive snippets never run together.
            _sbCode.AppendLine(snippet);
        }

        /// <summary>
        /// The buffer is never cleared, so each call returns everything added so far.
        /// </summary>
        public string GetSingletonCode()
        {
            return (_sbCode.ToString());
        }

        private StringBuilder _sbCode = new StringBuilder(5000);
    }
}
