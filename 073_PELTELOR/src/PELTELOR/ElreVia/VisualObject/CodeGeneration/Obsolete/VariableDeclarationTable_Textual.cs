/*
 * Variable table for the textual inputs generator. The constructor passes every locked name from
 * InputsFbUtil to DeclareUnique before any collection, and hotkey-to-method mapping goes through
 * InputsFbUtil. AdditionalDeclarations renders the stored function-block variables as a VAR_INPUT
 * block.
 */
using System.Text;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    internal class VariableDeclarationTable_Textual : InputHandlingVariableDeclarationTable_Base
    {
        public VariableDeclarationTable_Textual(VarInfo[] alreadyDeclaredVars) : base(alreadyDeclaredVars)
        {
            foreach (string varName in InputsFbUtil.GetLockedVariables())
            {
                DeclareUnique(varName);
            }
        }

        protected override string MethodByHotkey(IHotkey hotkey)
        {
            return InputsFbUtil.GetMethodByHotkey(hotkey);
        }

        /// <summary>
        /// Only the first name and the first initial value of each entry are used. Example: "b",
        /// BOOL, "TRUE" gives "b : BOOL := TRUE;", and an empty value gives "b : BOOL;". With no
        /// entries it still returns VAR_INPUT followed by END_VAR.
        /// </summary>
        public string AdditionalDeclarations
        {
            get
            {
                StringBuilder sbDecls = new StringBuilder(400);
                sbDecls.AppendLine("VAR_INPUT");
                foreach (var varsToDecl in _action2FbVariables.Values)
                {
                    foreach (var varToDecl in varsToDecl)
                    {
                        sbDecls.Append(string.Format("{0} : {1}", varToDecl.VariableNames[0], varToDecl.Type));
                        if (varToDecl.InitialValues != null && !string.IsNullOrEmpty(varToDecl.InitialValues[0]))
                        {
                            sbDecls.AppendLine(string.Format(" := {0};", varToDecl.InitialValues[0]));
                        }
                        else
                        {
                            sbDecls.AppendLine(";");
                        }
                    }
                }
                sbDecls.AppendLine("END_VAR");
                return sbDecls.ToString();
            }
        }
    }
}
