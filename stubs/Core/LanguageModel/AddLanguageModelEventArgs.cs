// Part of the stand-in for the platform: the compiler's AddLateLanguageModel event, by which objects
// put language models of their own into an application's compile (PELTELOR.ElreVia.Core.LanguageModel).
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public delegate void AddLanguageModelEventHandler(object sender, AddLanguageModelEventArgs e);

    public class AddLanguageModelEventArgs : EventArgs
    {
        public AddLanguageModelEventArgs(Guid applicationGuid)
        {
            ApplicationGuid = applicationGuid;
            LanguageModelList = new LanguageModelList();
        }

        public Guid ApplicationGuid { get; private set; }

        /// <summary>The language models that the handlers add.</summary>
        public LanguageModelList LanguageModelList { get; private set; }
    }

    public class LanguageModelList
    {
        private readonly List<string> _languageModels = new List<string>();

        public void AddLanguageModel(string stLanguageModel)
        {
            _languageModels.Add(stLanguageModel);
        }

        public IList<string> LanguageModels
        {
            get { return _languageModels; }
        }
    }
}
