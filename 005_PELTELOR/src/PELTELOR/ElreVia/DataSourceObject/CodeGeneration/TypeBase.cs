/*
 * Base for data types such as structures and enumerations: AddToLanguageModel creates the data
 * type object, copies the online-change flag, asks the subclass for the interface through
 * GenerateInterface, and registers the result with AddDataType.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
    abstract class TypeBase : BasePOU
    {
        internal TypeBase(string name, Guid lmGuid)
            : base(name, lmGuid)
        {
        }

        protected abstract ISequenceStatement GenerateInterface(ILanguageModelBuilder3 lmBuilder);
        
        private ILMDataType CreateType(ILanguageModelBuilder3 lmBuilder)
        {
            Debug.Assert(lmBuilder != null, "lmBuilder != null");
            ILMDataType t = lmBuilder.CreateDataType(Name, LanguageModelGuid);
            t.InhibitOnlineChange = InhibitOnlineChange;
            // The interface is generated only here, so a subclass's members and base settings must
            // be complete before the type is added.
            t.Interface = GenerateInterface(lmBuilder);
            return t;
        }

        internal override void AddToLanguageModel(ILanguageModelBuilder3 lmBuilder, ILanguageModel languageModel)
        {
            Debug.Assert(lmBuilder != null, "lmBuilder != null");
            Debug.Assert(languageModel != null, "languageModel != null");

            ILMDataType t = CreateType(lmBuilder);
            Debug.Assert(t != null, "type != null");
            languageModel.AddDataType(t);
        }
    }
}
