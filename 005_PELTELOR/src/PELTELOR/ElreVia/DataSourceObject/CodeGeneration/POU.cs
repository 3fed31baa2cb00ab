/*
 * Base for POUs that are added to the language model directly, such as programs, functions and
 * function blocks: AddToLanguageModel builds the POU through CreatePou and registers it with
 * AddPou.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
    abstract class POU : GeneralPOU
    {
        internal POU(string name, Guid lmGuid)
            : base(name, lmGuid)
        {
        }

        internal override void AddToLanguageModel(ILanguageModelBuilder3 lmBuilder, ILanguageModel languageModel)
        {
            Debug.Assert(lmBuilder != null, "lmBuilder != null");
            Debug.Assert(languageModel != null, "languageModel != null");
            ILMPOU fb = CreatePou(lmBuilder);
            Debug.Assert(fb != null, "fb != null");
            languageModel.AddPou(fb);
        }
    }
}
