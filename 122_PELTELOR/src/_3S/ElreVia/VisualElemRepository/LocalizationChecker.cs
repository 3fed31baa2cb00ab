/*
 * Checks that the root signature of an element, its visible variables and its enum values carry
 * text ids that resolve in their library's text lists, and collects a warning or error for each
 * failure. Check first tests the root signature's attributes, then walks the type node tree as a
 * visitor. Each visit method checks its own node; container nodes then push a stack entry, visit
 * their children and pop it again. The stack holds the precompile context and object guid used to
 * find a variable's declaration, so messages can point at source positions, and a counter tracks
 * ancestors whose VisibleChildren is false. Lookups use one cached localizer per library id and,
 * while CheckForNecessaryTexts runs, record each text list that was found; LocalizationCheckResult
 * gathers the messages of one run.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;

namespace PELTELOR.ElreVia.VisualElemRepository
{
    /// <summary>
    /// This component checks, whether all (translatable) variables in the signature of an element
    /// have the corresponding localization attributes.
    /// </summary>
    class LocalizationChecker : ITypeNodeVisitor
    {
        #region ctors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tnt">The node tree to start at</param>
        /// <param name="stLibraryId">The library id of the signature <paramref name="sign"/></param>
        /// <param name="sign">the signature which is used to build the node tree <paramref name="tnt"/>
        ///                    Must reflect exactly that node tree, as it is used to find 
        ///                    messages' source positions and to build type information.</param>
        /// <param name="comcon">The library's pre compilation context</param>
        internal LocalizationChecker(
                    ITypeNodeTree tnt, string stLibraryId, ISignature sign, IPreCompileContext comcon)
        {
            Debug.Assert(tnt != null);
            Debug.Assert(stLibraryId != null);
            Debug.Assert(sign != null);
            this._signRoot = sign;
            this._tnt = tnt;
            // Seeds the stack with the root entry before any visit. TopOfStack is read by every
            // visit and message method, so the stack must never be empty; the null node means this
            // entry never counts toward the invisibility counter.
            this.Push(comcon,sign.ObjectGuid, null);
        }

        #endregion
        #region internal methods
        

        /// <summary>
        /// Runs the same check as Check but with the texts table set, so every resolved lookup adds
        /// a reference to the text list it came from. The messages of this run are discarded, and
        /// the table is unset again afterwards.
        /// </summary>
        internal void CheckForNecessaryTexts(PersistantTextsTable textTableToFill)
        {
            if (textTableToFill == null)
            {
                throw new ArgumentNullException("textTableToFill");
            }
            this._textsTable = textTableToFill;
            this.Check();
            this._textsTable = null;
        }

        #endregion
        
        /// <summary>
        /// Creates a fresh result, checks the root signature, visits the whole tree and hands the
        /// result back. _curResult is non-null only during a run, and every method that adds
        /// messages relies on it being set.
        /// </summary>
        internal LocalizationCheckResult Check()
        {
            this._curResult = new LocalizationCheckResult();
            this.CheckRootSignature();
            // Visiting starts at the tree root; each visit method recurses into the children
            // itself through AcceptChildren.
            this._tnt.Accept(this);
            LocalizationCheckResult result = this._curResult;
            this._curResult = null;
            return result;
        }

        private void CheckRootSignature()
        {
            // The root is checked when it has no Visible attribute or when Visible is "true" in
            // any letter case. Unlike IsVisible for nodes, a missing attribute counts as visible
            // here.
            if(!this._signRoot.HasAttribute("Visible")
                || this._signRoot.GetAttributeValue("Visible").Equals(
                    "true", StringComparison.OrdinalIgnoreCase))
            {
                this.CheckRootSignatureForLocalizableAttributes(
                            "Name", 
                            "NameTextId");
                this.CheckRootSignatureForLocalizableAttributes(
                            "Description", 
                            "DescriptionTextId");
                // The category value is itself looked up as a text id, e.g. Category="Motion" must
                // resolve to a text in the root's library, unless the root has NoLocalization.
                if (!this._signRoot.HasAttribute("NoLocalization"))
                {
                    if (this._signRoot.HasAttribute("Category"))
                    {
                        string stError = GetLocalizationErrorMsg(
                                        this._signRoot.GetAttributeValue(
                                                        "Category"),
                                                        this._signRoot.LibraryPath);
                        if (stError != null)
                        {
                            // Root-level warnings carry no source position, so position, offset
                            // and length are all zero.
                            this._curResult.AddWarning(
                                    stError, this._signRoot.MessageGuid, 
                                    Utilities.GetProjectById(
                                                                _signRoot.LibraryPath), 
                                                                0, 0, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the attribute pair check to the signature passed to the constructor.
        /// </summary>
        private void CheckRootSignatureForLocalizableAttributes(
            string stAttrCanonical, 
            string stAttributeLocalized)
        {
            this.CheckSignatureForLocalizableAttributes(
                stAttrCanonical, stAttributeLocalized, this._signRoot);
        }

        /// <summary>
        /// Only a non-empty canonical attribute requires a localized one. With Name="Lamp" and no
        /// NameTextId, a NoLocalizationAttribute warning is added; with NameTextId present, its
        /// value must resolve. NoLocalization on the signature suppresses both checks.
        /// </summary>
        private void CheckSignatureForLocalizableAttributes(
                                    string stAttrCanonical, string stAttributeLocalized,
                                    ISignature sign)
        {
            int nProjectHandle = Utilities.GetProjectById(sign.LibraryPath);
            if (sign.HasAttribute(stAttrCanonical)
                && !String.IsNullOrEmpty(sign.GetAttributeValue(stAttrCanonical))
                && !sign.HasAttribute("NoLocalization"))
            {
                if (!sign.HasAttribute(stAttributeLocalized))
                {
                    this._curResult.AddWarning(String.Format(Strings.NoLocalizationAttribute,
                                    stAttributeLocalized, stAttrCanonical), sign.MessageGuid, 
                                    nProjectHandle, 0, 0, 0);
                }
                else
                {
                    string stError = this.GetLocalizationErrorMsg(
                                                sign.GetAttributeValue(stAttributeLocalized),
                                                sign.LibraryPath);
                    if (stError != null)
                    {
                        this._curResult.AddWarning(
                            stError, sign.MessageGuid, nProjectHandle, 0, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Enumerating a node yields its direct children; each child dispatches to the visit
        /// overload for its kind, which recurses in turn.
        /// </summary>
        private void AcceptChildren(ITypeNode node)
        {
            // inspect children
            foreach (ITypeNode tn in node)
            {
                tn.Accept(this);
            }
        }

        /// <summary>
        /// A node counts as visible only when no ancestor on the stack hides its children (counter
        /// at zero) and its own Visible attribute exists and equals "true"; an absent attribute
        /// means invisible.
        /// </summary>
        private bool IsVisible(ITypeNode node)
        {
            return (0 >= this._iInvisible)
                && node.Attributes.HasAttribute("Visible")
                && node.Attributes.GetAttributeValue(
                                        "Visible").Equals(
                                            "true", 
                                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null or empty text id is an error formatted with the node name, unless
        /// IsMissingDisplayTextIdAllowed exempts the node; a present text id must resolve in the
        /// node's library.
        /// </summary>
        private void CheckNodeForMissingLocalization(ITypeNode node, 
            string textId, string libraryId, 
            string missingErrorPattern, List<string> errors)
        {
            if (string.IsNullOrEmpty(textId))
            {
                if (!this.IsMissingDisplayTextIdAllowed(node))
                {
                    errors.Add(String.Format(missingErrorPattern, node.Name));
                }
            }
            else
            {
                string err = GetLocalizationErrorMsg(textId, libraryId);
                if (err != null)
                {
                    errors.Add(err);
                }
            }
        }

        /// <summary>
        /// Collects every localization problem of one node and returns null instead of an empty
        /// list, so callers can skip reporting. Nodes without a name, or not implementing
        /// ITypeNode3, are not checked.
        /// </summary>
        private IEnumerable<string> GetLocalizationErrorMsg(ITypeNode node)
        {
            ITypeNode3 tn = node as ITypeNode3;
            if (String.IsNullOrEmpty(node.Name) || tn == null)
            {
                return null;
            }
            List<string> lstErr = new List<string>();
            // Without a library id no lookup is possible, so this single error replaces all other
            // checks.
            if (tn.LibraryId == null)
            {
                lstErr.Add("Unexpected missing library id on node '" + node.Name + "'");
                return lstErr;
            }

            // Display and description text ids are required only on visible nodes. The description
            // is skipped when the node uses its parent's description.
            bool fVisible = this.IsVisible(node);
            if (fVisible)
            {
                this.CheckNodeForMissingLocalization(node, tn.DisplayTextId, tn.LibraryId,
                    Strings.NoDisplayTextIdAttribute, lstErr);

                INodeWithDescription node1 = node as INodeWithDescription;
                if (node1 != null && !node1.UseParentDescription)
                {
                    this.CheckNodeForMissingLocalization(node, node1.DescriptionTextId, tn.LibraryId,
                    Strings.NoDescriptionTextIdAttribute, lstErr);
                }
            }
            else
            {
                // Invisible basic nodes return here and skip the category and DisplayName checks;
                // invisible nodes of other kinds still get them.
                if(node is IBasicTypeNode)
                {
                    return null;
                }
            }
            string stCategory = null;
            if (node.Attributes.HasAttribute("Category"))
            {
                stCategory = node.Attributes.GetAttributeValue("Category");
            }
            // Category may name several keys separated by '|'. For example, "Motion|Drive" gives
            // two lookups, each on the trimmed key, and empty segments are dropped.
            if(stCategory != null && !node.Attributes.HasAttribute("NoLocalization"))
            {
                string[] astSplitCategories = stCategory.Split(new char[] {'|'},
                                                StringSplitOptions.RemoveEmptyEntries);
                foreach (string stCat in astSplitCategories)
                {
                    string stErr = GetLocalizationErrorMsg(stCat.Trim(), tn.LibraryId);
                    // A key that fails in the node's own library is still accepted when an
                    // ancestor's library resolves it; the error is kept only when no ancestor
                    // does.
                    if (stErr != null)
                    {
                        string stRecursiveChildCategory = TrytoDeriveRecursiveCategory(tn, stCat.Trim());
                        if (stRecursiveChildCategory == null)
                        {
                            lstErr.Add(stErr);
                        }
                    }
                }
            }
            // Every node reaching this point, visible or not, needs a DisplayNameId whenever it
            // has a non-empty DisplayName.
            this.SimpleAttributeCheck(node, tn, "DisplayName",
                            "DisplayNameId", lstErr);
            if (lstErr.Count > 0)
            {
                return lstErr;
            }
            return null;
        }

        /// <summary>
        /// Walks up the parent chain, starting at the parent, and returns the first non-null text
        /// found in an ancestor's library. Ancestors without a library id are passed over, and the
        /// walk ends at the first parent that is null or not an ITypeNode3.
        /// </summary>
        private string TrytoDeriveRecursiveCategory(ITypeNode3 tn, string stSingleCategoryKey)
        {
            Debug.Assert(tn != null, "tn != null");
            Debug.Assert(stSingleCategoryKey != null, "stSingleCategoryKey != null");

            ITypeNode3 parentNode = tn.Parent as ITypeNode3;
            if (parentNode != null)
            {
                if (parentNode.LibraryId != null)
                {
                    // Uses GetLocalization rather than GetLocalizationErrorMsg, so this lookup
                    // never adds a texts-table reference and counts any non-null text as found.
                    string result = GetLocalization(stSingleCategoryKey, parentNode.LibraryId);
                    if (result != null)
                    {
                        return result;
                    }
                }

                return this.TrytoDeriveRecursiveCategory(parentNode, stSingleCategoryKey);
            }
            return null;
        }

        /// <summary>
        /// Lists the cases in which a visible node may lack a text id; every other case returns
        /// false and yields an error.
        /// </summary>
        private bool IsMissingDisplayTextIdAllowed(ITypeNode node)
        {
            Debug.Assert(node != null);
            if (node.Attributes.HasAttribute("NoLocalization"))
            {
                return true;
            }
            if(node.Parent != null)
            {
                if(node.Parent is IDynamicArrayNode)
                {
                    // Children of dynamic array nodes are nothing more than tricky dupes.
                    return true;
                }
                // Children of array and pointer nodes are exempt as well.
                if ((node.Parent is IArrayTypeNode) || (node.Parent is IPointerTypeNode))
                {
                    return true;
                }
                // A child of a node marked VisuFbAnalyzeNumVar is exempt when its grandparent
                // carries DisplayName or DisplayNameId.
                if(node.Parent.Attributes.HasAttribute("VisuFbAnalyzeNumVar")
                    && node.Parent.Parent != null)
                {
                    if(node.Parent.Parent.Attributes.HasAttribute("DisplayName")
                        || node.Parent.Parent.Attributes.HasAttribute(
                                            "DisplayNameId"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        

        /// <summary>
        /// Same rule as CheckSignatureForLocalizableAttributes, but read from the node's
        /// attributes, collected into the list and looked up in the node's library.
        /// </summary>
        private void SimpleAttributeCheck(ITypeNode node, ITypeNode3 tn3, 
                    string stAttrCanonical, string stAttrLocalizable,
                    List<string> lstErrors)
        {
            if (node.Attributes.HasAttribute(stAttrCanonical)
                && !String.IsNullOrEmpty(node.Attributes.GetAttributeValue(stAttrCanonical))
                && !node.Attributes.HasAttribute("NoLocalization"))
            {
                if (!node.Attributes.HasAttribute(stAttrLocalizable))
                {
                    lstErrors.Add(String.Format(Strings.NoLocalizationAttribute,
                                        stAttrLocalizable, stAttrCanonical));
                }
                else
                {
                    string stCaption = node.Attributes.GetAttributeValue(stAttrLocalizable);
                    string tmpErr = this.GetLocalizationErrorMsg(stCaption, tn3.LibraryId);
                    if (tmpErr != null)
                    {
                        lstErrors.Add(tmpErr);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a text id in the default language. Returns null when it resolves, otherwise a
        /// TextSearchFailed message naming the id and the result value.
        /// </summary>
        private string GetLocalizationErrorMsg(string textId, string stLibraryId)
        {
            LocalizationResult resutl;
            TextLocalizationHelper loc = GetLocalizer(stLibraryId);
            PELTELOR.ElreVia.TextList.ITextListObject textList;
            // The text list that comes out is used only to record a reference.
            loc.GetLocalizedText(textId, DEFAULT_LANGUAGE, out textList, out resutl);
            switch (resutl)
            {
                case LocalizationResult.Success:
                // An empty translation is accepted just like success.
                case LocalizationResult.EmptyTranslation:
                    // During CheckForNecessaryTexts, each resolved id records the library id and
                    // the text list's project handle and object guid.
                    if (this._textsTable != null)
                    {
                        Debug.Assert(textList != null, "textList != null");
                        this._textsTable.AddReference(stLibraryId, 
                                    textList.MetaObject.ProjectHandle, textList.MetaObject.ObjectGuid);
                    }
                    return null;
                default:
                    return String.Format(Strings.TextSearchFailed, textId, resutl.ToString());
            }
        }

        /// <summary>
        /// Returns the looked-up text itself, or null, and ignores the result code.
        /// </summary>
        private string GetLocalization(string stTextId, string stLibraryId)
        {
            LocalizationResult loc;
            return GetLocalizer(stLibraryId).GetLocalizedText(stTextId, DEFAULT_LANGUAGE, out loc);
        }

        /// <summary>
        /// Keeps one localizer per library id, created on first use and reused afterwards. The
        /// dictionary ignores case, so "Lib" and "LIB" share a helper.
        /// </summary>
        private TextLocalizationHelper GetLocalizer(string stLibId)
        {
            TextLocalizationHelper locHelp;
            if (!_dictLibId2Localizer.TryGetValue(stLibId, out locHelp))
            {
                locHelp = new TextLocalizationHelper(stLibId);
                _dictLibId2Localizer.Add(stLibId, locHelp);
            }
            return locHelp;
        }

        #region ITypeNodeVisitor Members

        /// <summary>
        /// The node's own messages are reported before the push, so its variable is looked up in
        /// the enclosing object. The push then switches to the structure type's signature, so the
        /// children resolve there.
        /// </summary>
        public void visit(IStructuredTypeNode node)
        {
            IEnumerable<string> stErrors = this.GetLocalizationErrorMsg(node);
            if(stErrors!=null)
            {
                this.AddVariableLocalizationMessage(node, stErrors);
            }
            // inspect children
            IIdentifierInfo[] identInfos = this.TopOfStack.CurrentContext.GetIdentifierInfo(
                                this.TopOfStack.CurrentObject, node.Type.Name);
            // Only a single match with a signature is used. No match or several matches give an
            // error with an empty guid and no position, and the children are then resolved in the
            // current context.
            if (identInfos != null && identInfos.Length == 1 && identInfos[0].Signature != null)
            {
                this.Push(identInfos[0].Signature, node);
                // The structure type's signature also needs a resolving DisplayValueId whenever it
                // has a non-empty DisplayValue.
                CheckSignatureForLocalizableAttributes("DisplayValue",
                    "DisplayValueId", identInfos[0].Signature);
            }
            else
            {
                this._curResult.AddError("Typeinformation for " + node.Type.Name +
                    " not found or ambigous", Guid.Empty, -1, -1, 0, 0);
                this.Push(node);
            }
            // Push and Pop take the same node, so the invisibility counter returns to its earlier
            // value.
            this.AcceptChildren(node);
            this.Pop(node);
        }

        private void AddVariableLocalizationMessage(
                                ITypeNode node, IEnumerable<string> stLocalizationMsgs)
        {
            foreach (string stErr in stLocalizationMsgs)
            {
                this.AddVariableLocalizationMessage(node.Name, stErr);
            }
        }

        /// <summary>
        /// Attaches a message to the variable's declaration. The name is resolved in the context
        /// and object on top of the stack, and a single match with a source position gives a
        /// warning at that position.
        /// </summary>
        private void AddVariableLocalizationMessage(string stVariableName, string stLocalizationMsg)
        {
            Debug.Assert(stVariableName != null);
            IIdentifierInfo[] info = this.TopOfStack.CurrentContext.GetIdentifierInfo(
                                this.TopOfStack.CurrentObject, stVariableName);
            if(info != null && info.Length == 1 
                && info[0].Variable != null && info[0].Variable.SourcePosition != null
                && info[0].Signature != null)
            {
                ISourcePosition pos = info[0].Variable.SourcePosition;
                int nProjHandle = pos.ProjectHandle;
                // A negative project handle in the source position falls back to the handle of the
                // signature's library, and an empty object guid falls back to the signature's
                // message guid.
                if (nProjHandle < 0)
                {
                    nProjHandle = Utilities.GetProjectById(info[0].Signature.LibraryPath);
                }
                Guid gdObj = info[0].Variable.SourcePosition.ObjectGuid;
                if(gdObj == Guid.Empty)
                {
                    gdObj = info[0].Signature.MessageGuid;
                }
                this._curResult.AddWarning(stLocalizationMsg,
                    gdObj, nProjHandle,
                    info[0].Variable.SourcePosition.Position, 
                    info[0].Variable.SourcePosition.PositionOffset, 
                    info[0].Variable.SourcePosition.Length);
            }
            else
            {
                // Without a unique declaration, the message becomes an error on the current object
                // with no position, and its text keeps the original message.
                this._curResult.AddError("Variable information for " + stVariableName +
                    " not found or ambigous; message: "+stLocalizationMsg, 
                    this.TopOfStack.CurrentObject, this.TopOfStack.ProjectHandle,
                    0, 0, 0);
            }
        }

        public void visit(IArrayTypeNode node)
        {
            IEnumerable<string> stErrors = this.GetLocalizationErrorMsg(node);
            if (stErrors != null)
            {
                this.AddVariableLocalizationMessage(node, stErrors);
            }

            // Array and pointer nodes keep the current context. The push still matters, because
            // VisibleChildren="false" on them hides all their descendants.
            this.Push(node);
            this.AcceptChildren(node);
            this.Pop(node);
        }

        public void visit(IPointerTypeNode node)
        {
            IEnumerable<string> stErrors = this.GetLocalizationErrorMsg(node);
            if (stErrors != null)
            {
                this.AddVariableLocalizationMessage(node, stErrors);
            }

            this.Push(node);
            this.AcceptChildren(node);
            this.Pop(node);
        }

        /// <summary>
        /// Basic nodes have no children to visit. For a visible variable with enum info, each value
        /// of the enum's signature is checked in addition to the node itself.
        /// </summary>
        public void visit(IBasicTypeNode node)
        {
            IEnumerable<string> stErrors = this.GetLocalizationErrorMsg(node);
            if (stErrors != null)
            {
                this.AddVariableLocalizationMessage(node, stErrors);
            }
            IBasicTypeNode3 node3 = node as IBasicTypeNode3;
            if(node3 != null && node3.EnumInfo != null && IsVisible(node))
            {
                IIdentifierInfo[] info = this.TopOfStack.CurrentContext.GetIdentifierInfo(
                                            this.TopOfStack.CurrentObject, node3.Type.Name);
                if(info != null && info.Length == 1 && info[0].Signature != null
                    && info[0].Signature.GetFlag(SignatureFlag.Enum))
                {
                    IIdentifierInfo ii = info[0];
                    // Pushing the enum signature makes AddVariableLocalizationMessage resolve
                    // value names inside the enum declaration, so the warnings point at the
                    // values.
                    this.Push(ii.Signature, node);
                    foreach (IVariable var in ii.Signature.All)
                    {
                        string stEnumErr = null;
                        // Each value needs a DisplayTextId unless it has NoLocalization; the id is
                        // looked up in the enum's library.
                        if(!var.HasAttribute("DisplayTextId"))
                        {
                            if (!var.HasAttribute("NoLocalization"))
                            {
                                stEnumErr = String.Format(Strings.NoDisplayTextIdAttribute,
                                                var.OrgName);
                            }
                        }
                        else
                        {
                            stEnumErr = this.GetLocalizationErrorMsg(
                                                    var.GetAttributeValue(
                                                            "DisplayTextId"),
                                                            ii.Signature.LibraryPath);
                        }
                        if (stEnumErr != null)
                        {
                            this.AddVariableLocalizationMessage(var.Name, stEnumErr);
                        }
                    }
                    this.Pop(node);
                }
                else
                {
                    // Enum info without a unique enum signature gives an error on the current
                    // object.
                    this._curResult.AddError(
                        "Signature information for " + node3.Type.Name + " not found or ambigous",
                        this.TopOfStack.CurrentObject, this.TopOfStack.ProjectHandle, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Besides the existing elements, a flat copy of the node gets one extra child through
        /// AddChild, and the copy's children are visited too, still inside the same push.
        /// </summary>
        public void visit(IDynamicArrayNode node)
        {
            IEnumerable<string> stErrors = this.GetLocalizationErrorMsg(node);
            if (stErrors != null)
            {
                this.AddVariableLocalizationMessage(node, stErrors);
            }
            this.Push(node);
            this.AcceptChildren(node);
            IDynamicArrayNode flatNode = (IDynamicArrayNode)node.FlatCopy;
            flatNode.AddChild();
            this.AcceptChildren(flatNode);
            this.Pop(node);
        }

        /// <summary>
        /// Visualization nodes and everything below them are not checked.
        /// </summary>
        public void visit(IVisualizationNode node)
        {
        }
        #endregion

        #region push/pop pre compile context

        /// <summary>
        /// An empty library id maps to the context for Guid.Empty. Otherwise the library contexts
        /// are searched for a LibraryPath that matches regardless of case, and null is returned
        /// when none does.
        /// </summary>
        private IPreCompileContext FindPrecompileInfoByLibraryId(string stLibraryId)
        {
            if (stLibraryId == string.Empty)
            {
                return SystemInstances.LanguageModelMgr.GetPrecompileContext(Guid.Empty);
            }
            foreach (IPreCompileContext context in SystemInstances.LanguageModelMgr.LibraryContexts)
            {
                if (context.LibraryPath.Equals(stLibraryId, StringComparison.OrdinalIgnoreCase))
                {
                    return context;
                }
            }
            return null;
        }

        /// <summary>
        /// When the signature's library has no context, a LibraryNotFound warning is added on the
        /// current object, and the current context and object are reused for the nodes below.
        /// </summary>
        private void Push(ISignature sign, ITypeNode tn)
        {
            Debug.Assert(sign != null);
            
            IPreCompileContext ipcc = this.FindPrecompileInfoByLibraryId(sign.LibraryPath);          

            if (ipcc != null)
                this.Push(ipcc, sign.ObjectGuid, tn);
            else
            {
                this._curResult.AddWarning(String.Format(Strings.LibraryNotFound_MisplacedMessages, sign.LibraryPath), this.TopOfStack.CurrentObject, this.TopOfStack.ProjectHandle, 0, 0, 0);
                Push(tn);
            }
            
        }

        private void Push(ITypeNode tn)
        {
            this.Push(this.TopOfStack.CurrentContext, this.TopOfStack.CurrentObject, tn);
        }

        /// <summary>
        /// Every push must be matched by a Pop with the same node. A node whose VisibleChildren is
        /// "false" raises _iInvisible, so IsVisible reports all its descendants as invisible until
        /// the Pop.
        /// </summary>
        private void Push(IPreCompileContext comcon, Guid gd, ITypeNode tn)
        {
            Debug.Assert(comcon != null);
            if(this.HidesChildren(tn))
            {
                this._iInvisible++;
            }
            this._stack.Push(new StackElem(comcon, gd));
        }

        private bool HidesChildren(ITypeNode tn)
        {
            return (tn != null
                    && tn.Attributes.HasAttribute("VisibleChildren")
                    && tn.Attributes.GetAttributeValue(
                        "VisibleChildren").Equals(
                            "false", 
                            StringComparison.OrdinalIgnoreCase));
        }

        private void Pop(ITypeNode tn)
        {
            if(this.HidesChildren(tn))
            {
                this._iInvisible--;
            }
            this._stack.Pop();
        }

        /// <summary>
        /// Peek throws on an empty stack; the root entry pushed by the constructor keeps the stack
        /// non-empty as long as pushes and pops pair up.
        /// </summary>
        private StackElem TopOfStack
        {
            get { return this._stack.Peek(); }
        }

        #endregion

        /// <summary>
        /// Language identifier passed to every lookup.
        /// </summary>
        private const string DEFAULT_LANGUAGE = "Default";
        readonly Dictionary<string, TextLocalizationHelper> _dictLibId2Localizer = new Dictionary<string, TextLocalizationHelper>(StringComparer.OrdinalIgnoreCase);

        private ITypeNodeTree _tnt;
        private Stack<StackElem> _stack = new Stack<StackElem>();
        private ISignature _signRoot;
        /// <summary>
        /// Number of stack entries pushed for nodes that hide their children; zero means no
        /// ancestor hides them.
        /// </summary>
        private int _iInvisible=0;
        /// <summary>
        /// Set only while CheckForNecessaryTexts runs; while it is null, lookups record nothing.
        /// </summary>
        private PersistantTextsTable _textsTable;

        private LocalizationCheckResult _curResult;

        /// <summary>
        /// One stack entry: the precompile context and object guid used to resolve identifiers for
        /// the nodes below it.
        /// </summary>
        private class StackElem
        {
            public StackElem(IPreCompileContext pcc, Guid gd)
            {
                this._pcc = pcc;
                this._gd = gd;
            }
            public IPreCompileContext CurrentContext
            {
                get { return this._pcc; }
            }

            public int ProjectHandle
            {
                get
                {
                    // -2 marks a handle that is not yet computed; the first read derives it from
                    // the context's library path and caches it.
                    if (this._nProjectHandle == -2)
                    {
                        this._nProjectHandle = Utilities.GetProjectById(this._pcc.LibraryPath);
                    }
                    return this._nProjectHandle;                    
                }
            }

            public Guid CurrentObject
            {
                get { return this._gd; }
            }

            private IPreCompileContext _pcc;
            private Guid _gd;
            private int _nProjectHandle = -2;
        }
    }

    /// <summary>
    /// class to gather messages resulting from an invocation of the <see cref="LocalizationChecker"/>.check()
    /// </summary>
    class LocalizationCheckResult
    {
        /// <summary>
        /// Adds a message to the list of messages which will be returned by <see cref="GetResultingMessages"/>
        /// </summary>
        public void AddMessage(Severity severity, string stText, Guid gdObject, int nProjectHandle, long lPosition, short sOffset, short sLength)
        {
            // Messages are kept in call order, and nothing is deduplicated.
            this._lstMessages.Add(new VisualElementRepositoryMessage(
                stText, 
                severity, 
                nProjectHandle, 
                gdObject,
                lPosition, 
                sOffset, 
                sLength));
        }

        public void AddError(string stText, Guid gdObject, int nProjectHandle, long lPosition, short sOffset, short sLength)
        {
            AddMessage(Severity.Error, stText, gdObject, nProjectHandle, lPosition, sOffset, sLength);
        }

        public void AddWarning(string stText, Guid gdObject, int nProjectHandle, long lPosition, short sOffset, short sLength)
        {
            AddMessage(Severity.Warning, stText, gdObject, nProjectHandle, lPosition, sOffset, sLength);
        }

        /// <summary>
        /// Returns the live list, not a copy, so messages added later also appear in it.
        /// </summary>
        public IEnumerable<IMessage> GetResultingMessages()
        {
            return this._lstMessages;
        }

        public Severity MostFatalSeverity
        {
            get
            {
                // Computed again over all collected messages on each read.
                return Utilities.GetMostFatalSeverity(this._lstMessages);
            }
        }

        List<IMessage> _lstMessages = new List<IMessage>();
    }
}
