/*
 * Finds, for each element of a visualization, the provider that initializes it and keeps the
 * resulting element-to-provider map for later code generation. Fill walks every flat element and
 * runs a SearchVisitor over the element's type description tree. When the visitor resolves a
 * provider, Fill records a ProviderEntry under the element's identification guid, together with a
 * generated function block name. Problems found during the search are appended to a shared error
 * list with a source position instead of being thrown. GetFbName and the derived class's code
 * generation require Fill to have run first, which CheckFilled enforces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    public abstract class ComplexElementInitialization_Base
    {
        /// <summary>
        /// Set by Fill and checked by CheckFilled.
        /// </summary>
        private bool _bFilled;

        #region public functions to actually fill the collection

        /// <summary>fills the element guid -> complex initializationer map.</summary>
        public void Fill(CodeGenContext cgCon)
        {
            Debug.Assert(cgCon != null, "cgCon != null");

            // The flag is set before the loop, so even a Fill that records no entries lets later
            // calls proceed.
            _bFilled = true;

            foreach (FlatVisualElementEntry flatEntry in cgCon.AllElementsFlat)
            {
                IVisualElem ve = flatEntry.Element;
                ITypeNodeTree tree = cgCon.DescriptionTrees.GetTypeNodeTree(ve.Identification);
                bool shouldSearch = false;
                // A type name already seen with no provider is skipped. A type name seen with a
                // provider, or not seen yet, is searched, because each element instance needs its
                // own entry. Example: the first element of type X finds no provider and caches X
                // as false, so later X elements skip the tree walk. Type name lookups ignore case.
                if (!_checkedTypes.TryGetValue(ve.TypeName, out shouldSearch) || shouldSearch)
                {
                    SearchVisitor sv = new SearchVisitor(this, ve, flatEntry.ElementIndexOrID);
                    tree.Accept(sv);
                    if (sv.Provider != null)
                    {
                        // AddEntry uses Dictionary.Add, so two flat entries with the same element
                        // identification make it throw ArgumentException.
                        AddEntry(cgCon.VisualObject, ve, sv.Provider, sv.ProviderData, flatEntry.ElementIndexOrID);
                    }
                    // Only the result of the first search for a type name is cached.
                    if (!_checkedTypes.ContainsKey(ve.TypeName))
                    {
                        _checkedTypes.Add(ve.TypeName, sv.Provider != null);
                    }
                }
            }
        }


        #endregion

        #region helper functions

        public bool HasErrors
        {
            get
            {
                return _errors.Count > 0;
            }
        }

        /// <summary>
        /// Initializes each provider with the visualization meta object. It then collects variable
        /// names only from providers that also implement IComplexElementVariableListProvider; names
        /// repeated across providers are all kept.
        /// </summary>
        public IEnumerable<string> GetUsedVariables(VisualObject vo)
        {
            Debug.Assert(vo != null, "vo != null");

            List<string> result = new List<string>();
            foreach (KeyValuePair<Guid, ProviderEntry> kvp in _elemGuid2Provider)
            {
                ProviderEntry entry = kvp.Value;
                if (entry != null && entry.Provider != null)
                {
                    IComplexElementInitializationProvider provider = entry.Provider;
                    entry.AssureInitialized(vo.MetaObject, true);
                    if (provider is IComplexElementVariableListProvider)
                        result.AddRange(((IComplexElementVariableListProvider)provider).VariableList);

                }
            }
            return result;
        }

        /// <summary>gets the fb name to use for the given element guid.</summary>
        public string GetFbName(IVisualElem elem)
        {
            CheckFilled();

            ProviderEntry entry;
            bool bResult = _elemGuid2Provider.TryGetValue(elem.Identification, out entry);
            if (bResult)
            {
                return entry.FbName;
            }
            else
            {
                return null;
            }
        }

        private void AddError(string stMessage, long position)
        {
            _errors.Add(new KeyValuePair<string, long>(stMessage, position));
        }

        /// <summary>
        /// Combines both guids in the N format (32 hex digits, no hyphens) after the
        /// __Visu_ComplexInitialization_ prefix, separated by an underscore, so the name differs
        /// per visualization and per element.
        /// </summary>
        private string CreateFbIdentifier(IVisualObject vo, IVisualElem ve)
        {
            string stFormat = "__Visu_ComplexInitialization_{0}_{1}";
            string stVisuGuid = ((IObject)vo).MetaObject.ObjectGuid.ToString("N");
            return string.Format(stFormat, stVisuGuid, ve.Identification.ToString("N"));
        }

        private void AddEntry(IVisualObject vo, IVisualElem ve, IComplexElementInitializationProvider provider, object data, VisualElemIndexOrID elemIndexOrID)
        {
            _elemGuid2Provider.Add(ve.Identification, new ProviderEntry(CreateFbIdentifier(vo, ve), provider, data, ve, elemIndexOrID));
        }

        #endregion helper functions

        #region nested types -- SearchVisitor and ProviderEntry

        /// <summary>
        /// Walks one element's type tree looking for a basic node carrying the
        /// ComplexElementInitProvider attribute. The attribute value is the provider's component
        /// guid, and the node's value becomes the provider data. Children are visited before their
        /// parent is checked, and once a match is found every later visit returns at once.
        /// </summary>
        private class SearchVisitor : ITypeNodeVisitor
        {
            public SearchVisitor(ComplexElementInitialization_Base parent, IVisualElem ve, VisualElemIndexOrID elemIndexOrID)
            {
                Debug.Assert(parent != null);
                Debug.Assert(ve != null);
                _ve = ve;
                _parent = parent;
                _elemIndexOrID = elemIndexOrID;
            }

            public IComplexElementInitializationProvider Provider
            {
                get
                {
                    return this._provider;
                }
            }
            public object ProviderData
            {
                get
                {
                    return this._providerData;
                }
            }

            #region ITypeNodeVisitor Members

            public void visit(IStructuredTypeNode node)
            {
                DoVisit(node);
            }

            public void visit(IArrayTypeNode node)
            {
                DoVisit(node);
            }

            public void visit(IPointerTypeNode node)
            {
                DoVisit(node);
            }

            public void visit(IBasicTypeNode node)
            {
                DoVisit(node);
            }

            public void visit(IDynamicArrayNode node)
            {
                DoVisit(node);
            }

            public void visit(IVisualizationNode node)
            {
                DoVisit(node);
            }

            private void DoVisit(ITypeNode tn)
            {
                if (_bFound)
                    return; // breaks the recursion

                foreach (ITypeNode tnChild in tn)
                {
                    tnChild.Accept(this);
                }

                if (tn is IBasicTypeNode && tn.Attributes.HasAttribute("ComplexElementInitProvider"))
                {
                    _bFound = true;
                    // A provider needs at least two element-specific language-model guids, which
                    // are later used for the function block and its method. Elements without them
                    // are reported and left without a provider.
                    if (!(_ve is IVisualElem3) || ((IVisualElem3)_ve).GetElementSpecificLanguageModelGuids().Length < 2)
                    {
                        AddError(Strings.Error_ComplexElemInit_UnsupportedIVisualElem3_Pattern, _ve.ElementName);
                        return;
                    }

                    Guid gd = Guid.Empty;
                    try
                    {
                        // An attribute value that cannot be parsed as a guid is reported; gd then
                        // stays empty and no provider is assigned.
                        gd = new Guid(tn.Attributes.GetAttributeValue("ComplexElementInitProvider"));
                    }
                    catch
                    {
                        AddError(Strings.Error_ComplexElemInit_InvalidGuid_Pattern, "ComplexElementInitProvider", _ve.ElementName);
                    }

                    object oValue = ((IBasicTypeNode)tn).Value;
                    // A valid guid also needs a node value. For Table and ComboBoxTable elements,
                    // a missing value gets its own error. Other elements report a missing value
                    // unless the node also carries OptionalComplexElementInitProvider.
                    if (gd != Guid.Empty)
                    {
                        if (oValue != null)
                            AssignProvider(gd, oValue);
                        else if ("Table".Equals(_ve.ElementName) || "ComboBoxTable".Equals(_ve.ElementName)) // Table is the only case where no value must exist
                            AddError(Strings.Error_TableElement_NoArray_Pattern, _ve.InstanceName); // got no value
                        else if (!tn.Attributes.HasAttribute("OptionalComplexElementInitProvider"))
                            AddError(Strings.Error_ComplexElemInit_NoValue_Pattern, _ve.InstanceName); // got no value
                    }
                }

            }

            #endregion

            /// <summary>
            /// Creates the provider component by guid. If creation fails, or the component does not
            /// implement the provider interface, the error is reported with the exception text and
            /// Provider stays null, so Fill adds no entry.
            /// </summary>
            private void AssignProvider(Guid gd, object oValue)
            {
                try
                {
                    this._provider = (IComplexElementInitializationProvider)Core.Components.ComponentManager.Singleton.CreateInstance(gd);
                    this._providerData = oValue;
                }
                catch (System.Exception ex)
                {
                    string stError = String.Format(Strings.Error_ComplexElemInit_MissingProvider_Pattern, _ve.ElementName, ex.ToString());
                    _parent.AddError(stError, this.SourcePosition);
                }
            }

            private void AddError(string stErrorFormat, params object[] args)
            {
                string stError = String.Format(stErrorFormat, args);
                _parent.AddError(stError, this.SourcePosition);
            }

            /// <summary>
            /// Computed anew for each error from the element index and flagged as an init-method
            /// position, like the one used when the block is generated.
            /// </summary>
            private long SourcePosition
            {
                get
                {
                    VisualSourcePosition vsp = VisualSourcePosition.GetCompilePositionForElement(_elemIndexOrID);
                    vsp.VisuInitMethod = true;
                    return vsp.Position;
                }
            }

            IComplexElementInitializationProvider _provider;
            object _providerData;
            bool _bFound;

            ComplexElementInitialization_Base _parent;
            IVisualElem _ve;
            VisualElemIndexOrID _elemIndexOrID;
        }


        /// <summary>
        /// Per-element record produced by the search: function block name, provider, provider data,
        /// element and its index. All of these are fixed at construction; only the initialization
        /// flag changes.
        /// </summary>
        protected class ProviderEntry
        {
            public ProviderEntry(string stFbName, IComplexElementInitializationProvider provider, object data, IVisualElem ve,
                                 VisualElemIndexOrID elemIndexOrID)
            {
                Debug.Assert(stFbName != null);
                Debug.Assert(provider != null);
                Debug.Assert(data != null);
                Debug.Assert(ve != null);

                this._stFbName = stFbName;
                this._provider = provider;
                this._data = data;
                this._ve = ve;
                this._elemIndexOrID = elemIndexOrID;
            }

            public string FbName
            {
                get
                {
                    return this._stFbName;
                }
            }
            public IComplexElementInitializationProvider Provider
            {
                get
                {
                    return this._provider;
                }
            }
            public object Data
            {
                get
                {
                    return this._data;
                }
            }
            public IVisualElem VisuElem
            {
                get
                {
                    return this._ve;
                }
            }

            public VisualElemIndexOrID ElementIndexOrID
            {
                get
                {
                    return _elemIndexOrID;
                }
            }

            public void AssureInitialized(IMetaObject moVisu, bool bImplicit)
            {
                // When CompilerVersions.GE_V34_3 is true, the provider is initialized only on the
                // first call. Otherwise it is initialized again on every call, for example once in
                // GetUsedVariables and again during code generation.
                if (!CompilerVersions.GE_V34_3 || !_bInitialized)
                {
                    _bInitialized = true;
                    _provider.Initialize(moVisu, _ve, _data, _stFbName, bImplicit);
                }
            }

            public void GetLMGuids(out Guid fbGuid, out Guid methodGuid)
            {
                // The search assigns a provider only to IVisualElem3 elements with at least two
                // guids, so the cast and the two index reads hold for every entry Fill creates.
                // Index 0 identifies the block and index 1 the method.
                IVisualElem3 ve3 = (IVisualElem3)_ve;

                Guid[] lmGuids = ve3.GetElementSpecificLanguageModelGuids();
                Debug.Assert(lmGuids.Length >= 2, "lmGuids.Length >= 2");
                fbGuid = lmGuids[0];
                methodGuid = lmGuids[1];
            }

            string _stFbName;
            IComplexElementInitializationProvider _provider;
            object _data;
            IVisualElem _ve;
            VisualElemIndexOrID _elemIndexOrID;
            bool _bInitialized;
        }
        #endregion nested types -- SearchVisitor and ProviderEntry

        /// <summary>Maps the element guid to a provider</summary>
        protected readonly Dictionary<Guid, ProviderEntry> _elemGuid2Provider = new Dictionary<Guid, ProviderEntry>();

        /// <summary>maps the element type name to true, if the elem type if an instance of visutype.</summary>
        private readonly Dictionary<string, bool> _checkedTypes = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>contains error messages (descriptions) and a source position</summary>
        protected readonly List<KeyValuePair<string, long>> _errors = new List<KeyValuePair<string, long>>();

        /// <summary>
        /// Guards every operation that reads the map built by Fill.
        /// </summary>
        protected void CheckFilled()
        {
            if (!_bFilled)
            {
                throw new InvalidOperationException("Call ComplexElementInitialization.Fill first");
            }
        }
    }
}
