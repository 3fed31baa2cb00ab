/*
 * Pairs a precompile context with an optional namespace and a qualified-only flag, and keeps all
 * three unchanged. InputAssistantScope receives its list of relevant contexts in this form.
 */
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.InputAssistant
{
    public class IAPreCompileContext
    {
        private IPreCompileContext  _pcc;
        private string              _stNamespace;
        private bool                _bQualifiedOnly;

        public IAPreCompileContext(IPreCompileContext pcc, string stNamespace, bool bQualifiedOnly)
        {
            _pcc = pcc;
            _stNamespace = stNamespace;
            _bQualifiedOnly = bQualifiedOnly;
        }

        /// <summary>
        /// With this constructor, Namespace stays null and QualifiedOnly stays false.
        /// </summary>
        public IAPreCompileContext(IPreCompileContext pcc)
        {
            _pcc = pcc;
        }

        public IPreCompileContext PCC { get { return _pcc; } }
        public string Namespace { get { return _stNamespace; } }
        public bool QualifiedOnly { get { return _bQualifiedOnly; } }
    }
}
