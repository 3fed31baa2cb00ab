/*
 * Builds a global variable list for the language model. AddToLanguageModel creates the list
 * object, copies the online-change flag, and fills its interface with one global declaration list
 * that holds every collected variable and is wrapped through CreateDeclaration. SetGlobalInitSlot
 * can be called beforehand to record a slot number as a compile attribute.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
    /// <summary>
    /// Represents a global variable list.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("GVL: {Name}")]
    class GVL : BasePOU
    {
        internal GVL(string name, Guid lmGuid)
            : base(name, lmGuid)
        {
        }

        internal void SetGlobalInitSlot(int slot)
        {
            // The old slot attribute is removed through an instance that carries only the
            // attribute name, and then the new one is added with the slot as text, so slot 5 is
            // stored as "5".
            _attributes.Remove(new Attribute(CompileAttributes.ATTRIBUTE_GLOBAL_INIT_SLOT));
            _attributes.Add(new Attribute(CompileAttributes.ATTRIBUTE_GLOBAL_INIT_SLOT, slot.ToString()));
        }

        private ILMGlobVarlist CreateGVL(ILanguageModelBuilder3 lmBuilder)
        {
            Debug.Assert(lmBuilder != null, "lmBuilder != null");
            ILMGlobVarlist g = lmBuilder.CreateGlobVarlist(Name, LanguageModelGuid);
            g.InhibitOnlineChange = InhibitOnlineChange;
            g.Interface = GenerateInterface(lmBuilder);
            return g;
        }

        private ISequenceStatement GenerateInterface(ILanguageModelBuilder3 lmBuilder)
        {
            Debug.Assert(lmBuilder != null, "lmBuilder != null");

            // initialize all variable declarations from blocks
            // generate first
            ISequenceStatement2 decls = lmBuilder.CreateSequenceStatement(null);
            foreach (Variable var in _variables)
            {
                IStatement stmt = GetVariableDeclaration(lmBuilder, var);
                decls.AddStatement(stmt);
            }

            // create variable declaration
            IVariableDeclarationListStatement varList = lmBuilder.CreateVariableDeclarationListStatement(null, VarFlag.Global, decls);

            return CreateDeclaration(lmBuilder, varList);;
        }

        internal override void AddToLanguageModel(ILanguageModelBuilder3 lmBuilder, ILanguageModel languageModel)
        {
            Debug.Assert(lmBuilder != null, "lmBuilder != null");
            Debug.Assert(languageModel != null, "languageModel != null");
            ILMGlobVarlist gvl = CreateGVL(lmBuilder);
            Debug.Assert(gvl != null, "gvl != null");
            // The list is registered through AddGlobalVariableList, not AddPou or AddDataType.
            languageModel.AddGlobalVariableList(gvl);
        }
    }
}
