/*
 * Builds a tree of library scopes from a library item and its dependencies, linking each node to
 * the precompile context with the same upper-cased library path. InputAssistantScope builds one
 * tree per library and shares one recursion set within each tree. A signature lookup checks a
 * node's own context, then each child's subtree in order. A namespace lookup checks all direct
 * children before it descends into each child in turn.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using System;

namespace PELTELOR.ElreVia.InputAssistant
{
    public class LibraryScope
    {
        private IPreCompileContext      _pcc;
        private InputAssistantScope     _iaScope;
        private string                  _stNamespace = string.Empty;
        private string                  _stLibraryPath = string.Empty;
        private LList<LibraryScope>     _alLibs = new LList<LibraryScope>();

        public LibraryScope(ILibManItem libManItem, IPreCompileContext[] pccsAll, 
                            InputAssistantScope iaScope, LDictionary<string, object> htRecursionCheck)
        {
            _iaScope = iaScope;

            _stNamespace = libManItem.Namespace.ToUpperInvariant();
            _stLibraryPath = _iaScope.GetLibraryPath(libManItem);

            // Different namespaces for the same library are possible,
            // so an equal library path does not say anything about the namespace.
            if (htRecursionCheck.ContainsKey(_stLibraryPath))
                return;
            // The path is marked before any dependency is visited, so a cycle or a repeated
            // dependency returns early with no context, and the creating scope then drops it.
            htRecursionCheck.Add(_stLibraryPath, null);

            foreach (IPreCompileContext pcc in pccsAll)
            {
                // The first context whose upper-cased path matches wins. If none matches, _pcc
                // stays null and the creator drops this scope.
                if (pcc.LibraryPath.ToUpperInvariant() == _stLibraryPath)
                {
                    _pcc = pcc;
                    break;
                }
            }

            IExtendedLibManItemAttributes2 eliia2;
            LibraryScope ls;

            ILibManItem[] libManItems = libManItem.GetDependencies();
            foreach (ILibManItem libManDependency in libManItems)
            {
                eliia2 = libManDependency as IExtendedLibManItemAttributes2;
                // A dependency becomes a child scope only if it implements the extended attributes
                // interface and has a non-empty namespace.
                if (eliia2 != null && !string.IsNullOrEmpty(libManDependency.Namespace))
                {
                    ls = new LibraryScope(libManDependency, pccsAll, _iaScope, htRecursionCheck);
                    if (ls.PCC != null)
                        _alLibs.Add(ls);
                }
            }
        }

        /// <summary>
        /// Returns null without searching children when this scope has no context. Otherwise it
        /// checks its own context, then each child recursively, and pccFound names the context that
        /// held the hit.
        /// </summary>
        public ISignature FindSignature(string stType, out IPreCompileContext pccFound)
        {
            pccFound = null;
            if (_pcc == null)
                return null;

            ISignature signature = _pcc.GetSignature(stType);
            if (signature != null)
            {
                pccFound = _pcc;
                return signature;
            }

            foreach (LibraryScope ls in _alLibs)
            {
                signature = ls.FindSignature(stType, out pccFound);
                if (signature != null)
                    return signature;
            }

            return null;
        }

        public string Namespace { get { return _stNamespace; } }
        public string LibraryPath { get { return _stLibraryPath; } }

        /// <summary>
        /// Returns a match among the direct children before it searches deeper; this scope's own
        /// namespace is never compared.
        /// </summary>
        public LibraryScope GetLibScopeByNamespace(string stNamespace)
        {
            LibraryScope libScope2;

            foreach (LibraryScope ls in _alLibs)
            {
                if (ls.Namespace == stNamespace)
                    return ls;
            }

            foreach (LibraryScope ls in _alLibs)
            {
                libScope2 = ls.GetLibScopeByNamespace(stNamespace);
                if (libScope2 != null)
                    return libScope2;
            }

            return null;
        }

        public IPreCompileContext PCC { get { return _pcc; } }
    }
}
