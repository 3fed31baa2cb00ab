// The language model builder and helper of the element info helper: those of its code generation (the nested
// class's pieces read them as the outer class's pieces do); missing from the source.
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    partial class CodeGenerationVisu
    {
        private partial class ElementInfoHelper
        {
            private ILanguageModelBuilder3 LMBuilder
            {
                get { return _codeGen.LMBuilder; }
            }

            private LanguageModelHelper LMHelp
            {
                get { return _codeGen.LMHelp; }
            }
        }
    }
}
