// Part of the stand-in for the platform: the language model manager's events of changed and deleted signatures
// (the stand-in tells only of inserted ones, SignatureInserted, so these are not raised).
namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        public event SignatureChangedEventHandler SignatureChanged
        {
            add { }
            remove { }
        }

        public event SignatureChangedEventHandler SignatureDeleted
        {
            add { }
            remove { }
        }
    }
}
