// Part of the stand-in for the platform: the AddLateLanguageModel event's arguments for compilers that take
// structured language models (the data server, part 005, adds its late model through them).
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public class AddLanguageModelEventArgs2 : AddLanguageModelEventArgs
    {
        public AddLanguageModelEventArgs2(Guid applicationGuid, ILanguageModelBuilder languageModelBuilder)
            : base(applicationGuid)
        {
            LanguageModelBuilder = languageModelBuilder;
            StructuredLanguageModelList = new List<ILanguageModel>();
        }

        /// <summary>The builder with which the handlers make their structured models.</summary>
        public ILanguageModelBuilder LanguageModelBuilder { get; private set; }

        /// <summary>The structured language models that the handlers add.</summary>
        public IList<ILanguageModel> StructuredLanguageModelList { get; private set; }
    }
}
