// Part of the stand-in for the platform: the language model manager's event of changed task configurations.
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        /// <summary>Never raised: the stand-in keeps no task configuration of its own that could change.</summary>
        public event CompileEventHandler TaskConfigChanged;
    }
}
