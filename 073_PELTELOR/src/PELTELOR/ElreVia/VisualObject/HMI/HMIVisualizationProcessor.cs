/*
 * Runs a source visualization through a VisualizationChecker and handles what the checker reports
 * through the reporter callbacks below. Each reported expression is rewritten by
 * ExprementQualifier, which puts the dataserver prefix in front of variable references, and every
 * referenced variable is recorded in the HMIExpressionsCollector. When a destination visualization
 * is given, a rewritten expression is written back into the matching destination element by a
 * snippet replacer chosen from the context type. Alarm and trace elements get application name and
 * guid data. Members tied to complex init providers are removed. ProcessVisualization must run
 * first, because it sets the source, the optional destination and the element dictionary that
 * every callback reads.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;

using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.VisualObject.VisualizationChecking;
#endregion

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    /// <summary>
    /// Implements three reporter interfaces, so one instance both drives the check and receives its
    /// results; its state belongs to the visualization most recently passed to
    /// ProcessVisualization.
    /// </summary>
    internal class HMIVisualizationProcessor : IVisualizationCheckerResultReporter2, IVisualizationCheckerResultReporter, IVisualizationCheckerResultReporterForTypeNodes
    {
        private IVisualObject _currentVisualizationSrc;
        /// <summary>
        /// Null means collect-only mode: expressions are still qualified and their variables
        /// collected, but nothing is written back and ElementFound and TypeNodeFound return early.
        /// </summary>
        private IVisualObject _currentVisualizationDestOptional;
        private ICompileContext _comcon;
        private MessageHelper _msgHelper;
        private string _stDataserverPrefix;
        /// <summary>
        /// Maps each destination element's Identification to the element, including nested elements
        /// flattened by FlatVisualElementList; it is null when there is no destination.
        /// </summary>
        private Dictionary<Guid, IVisualElem> _dictDestinationElements;
        /// <summary>
        /// Created once per processor and never reset, so references accumulate across every
        /// ProcessVisualization call made on this instance.
        /// </summary>
        private HMIExpressionsCollector _exprCollector = new HMIExpressionsCollector();

        private static readonly Guid GUID_OBJECT_MANAGER_UTILITIES = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");

        /// <summary>
        /// Compared with the parsed ComplexElementInitProvider attribute in TypeNodeFound to pick
        /// which element member is removed.
        /// </summary>
        private static readonly Guid ARRAY_COMPLEXINIT_PROVIDER = new Guid("{96DB6EF0-7924-4c65-912F-5CFFCECFA56E}");
        private static readonly Guid TABLE_COMPLEXINIT_PROVIDER = new Guid("{DEA974F4-CEED-4772-96F3-926574740788}");


        /// <summary>
        /// Carries the signature and variable ids of one resolved global variable reference from
        /// the qualifier to OnVariableReferenceFound.
        /// </summary>
        private class VariableReferenceEventArgs : EventArgs
        {
            int _iSignId;
            int _iVarId;

            public VariableReferenceEventArgs(int iSignId, int iVarId)
            {
                _iSignId = iSignId;
                _iVarId = iVarId;
            }

            public int VariableId
            {
                get { return _iVarId; }
            }

            public int SignatureId
            {
                get { return _iSignId; }
            }
        }

        /// <summary>
        /// Visitor that regenerates an expression as ST text in _sbResult, putting the prefix in
        /// front of leftmost variable references and tracking whether the text differs from the
        /// input.
        /// </summary>
        private class ExprementQualifier : ExprementSTGeneratorBase
        {
            private ICompileContext _comcon;
            private string _stPrefix;
            private bool _bPartiallyTypified;
            private bool _bExpressionChanged;
            /// <summary>
            /// Used as a set of positions left untouched; a duplicate position in
            /// optReplacePositions makes Dictionary.Add throw.
            /// </summary>
            private Dictionary<long, object> _dictReplacePositions = new Dictionary<long, object>();

            public ExprementQualifier(ICompileContext comcon, string stPrefix, bool bPartiallyTypifiedOnly, IEnumerable<long> optReplacePositions)
            {
                Debug.Assert(comcon != null, "comcon != null");
                Debug.Assert(stPrefix != null, "stPrefix != null");
                _comcon = comcon;
                _stPrefix = stPrefix;
                // The prefix always ends with a dot, so "Srv" becomes "Srv." and the variable name
                // can be appended directly after it.
                if (!_stPrefix.EndsWith("."))
                {
                    _stPrefix += ".";
                }
                _bPartiallyTypified = bPartiallyTypifiedOnly;
                if (optReplacePositions != null)
                {
                    foreach (long position in optReplacePositions)
                    {
                        _dictReplacePositions.Add(position, null);
                    }
                }
            }

            /// <summary>
            /// Raised once for each variable reference that has a VariableId, including references
            /// inside replaced expressions.
            /// </summary>
            public event EventHandler<VariableReferenceEventArgs> VariableReferenceFound;

            void RaiseVariableReferenceFound(int iSignId, int iVarId)
            {
                if (VariableReferenceFound != null)
                {
                    VariableReferenceFound(this, new HMIVisualizationProcessor.VariableReferenceEventArgs(iSignId, iVarId));
                }
            }

            public override void visit(IVariableExpression variable)
            {
                // In a partially typified expression, placeholder positions are emitted unchanged
                // by the base generator and get no prefix.
                if (_bPartiallyTypified && _dictReplacePositions.ContainsKey(variable.Position.PositionCombination))
                {
                    base.visit(variable);
                    return;
                }

                if (LeftMost)
                {
                    // A scoped reference emits no text at all but still counts as a change, so the
                    // rewrite is applied even though nothing was prefixed.
                    if (variable.ScopeId != -1)
                    {
                        _bExpressionChanged = true;
                        return;
                    }
                    Debug.Assert(variable.SignatureId != -1, "variable.SignatureId != -1");
                    ISignature sign = _comcon.GetSignatureById(variable.SignatureId);
                    Debug.Assert(sign != null, "sign != null");
                    // Example: with prefix "DS." and a variable x in global list GVL, the text
                    // becomes "DS." then "GVL." then "x", giving "DS.GVL.x".
                    _sbResult.Append(_stPrefix);
                    _bExpressionChanged = true;
                    if (variable.VariableId != -1)
                    {
                        Debug.Assert(sign.POUType == Operator.VarGlobal, "sign.POUType == Operator.VarGlobal");
                        _sbResult.Append(sign.OrgName + ".");
                    }
                }
                // Global variables are written from the signature's OrgName spelling and reported
                // to listeners; all other variables fall back to the base generator.
                if (variable.VariableId != -1)
                {
                    Debug.Assert(variable.ScopeId == -1, "variable.ScopeId == -1");
                    Debug.Assert(variable.SignatureId != -1, "variable.SignatureId != -1");
                    RaiseVariableReferenceFound(variable.SignatureId, variable.VariableId);

                    ISignature sign = _comcon.GetSignatureById(variable.SignatureId);
                    Debug.Assert(sign != null, "sign != null");
                    IVariable var = sign[variable.Name];
                    Debug.Assert(var != null, "var != null");
                    _sbResult.Append(var.OrgName);
                }
                else
                {
                    base.visit(variable);
                }
            }

            /// <summary>
            /// Writes the left side, then a dot, then the right side. If the left side is a scoped
            /// variable, which emits nothing, the dot is removed so the member name starts the
            /// text.
            /// </summary>
            public override void visit(ICompoAccessExpression compo)
            {
                visitBasicExpression(compo.Left);

                _sbResult.Append(".");
                bool bInstanceInPlc = false;
                IVariableExpression variableExpr = compo.Left as IVariableExpression;
                if (variableExpr != null && variableExpr.ScopeId != -1)
                {
                    bInstanceInPlc = true;
                    _sbResult.Remove(_sbResult.Length - 1, 1);  //delete '.'
                }
                // The right side is visited inside a Push/Pop pair of the base generator, which is
                // passed whether the left side was a scoped instance.
                Push(InCall, bInstanceInPlc);       // StructComp-member is no VariableExpression
                compo.Right.AcceptVisitor(this);
                Pop();
            }

            /// <summary>
            /// Emits only the base expression, not the global scope wrapper, and always marks the
            /// expression as changed.
            /// </summary>
            public override void visit(IGlobalScopeExpression globexp)
            {
                _bExpressionChanged = true;
                visitBasicExpression(globexp.Base);
            }

            /// <summary>
            /// True after any leftmost prefixing, dropped scoped reference or global scope
            /// expression; ExprementFound writes back only when this is set.
            /// </summary>
            public bool ExprementChanged
            {
                get { return _bExpressionChanged; }
            }
        }
        /// <summary>
        /// Created lazily on first access. If CreateInstance does not yield an
        /// IObjectManagerUtilities3, the cache stays null and creation is tried again on the next
        /// access.
        /// </summary>
        private static ObjectManagerUtilities.IObjectManagerUtilities3 s_ObjectManagerUtilities;
        private static ObjectManagerUtilities.IObjectManagerUtilities3 ObjectManagerUtilities
        {
            get
            {
                if (s_ObjectManagerUtilities == null)
                {
                    s_ObjectManagerUtilities = ComponentManager.Singleton.CreateInstance(GUID_OBJECT_MANAGER_UTILITIES)
                                               as ObjectManagerUtilities.IObjectManagerUtilities3;
                }
                return s_ObjectManagerUtilities;
            }
        }
        public HMIVisualizationProcessor(ICompileContext comcon, string stDataserverPrefix, MessageHelper msgHelper)
        {
            Debug.Assert(comcon != null, "comcon != null");
            Debug.Assert(stDataserverPrefix != null, "stDataserverPrefix != null");
            Debug.Assert(msgHelper != null, "msgHelper != null");
            _comcon = comcon;
            _stDataserverPrefix = stDataserverPrefix;
            _msgHelper = msgHelper;
        }

        public HMIExpressionsCollector ExpressionsCollector
        {
            get { return _exprCollector; }
        }

        /// <summary>
        /// Sets the per-visualization state and then starts the check. A destination must be
        /// modifiable, and its element dictionary is rebuilt each time.
        /// </summary>
        internal void ProcessVisualization(IVisualObject voSrc, IVisualObject voOptDest, bool bPreventLibGlobals)
        {
            Debug.Assert(voSrc != null, "voSrc != null");
            Debug.Assert(voSrc.MetaObject != null, "voSrc.MetaObject != null");
            if (voOptDest != null)
            {
                Debug.Assert(voOptDest.MetaObject != null, "voOptDest.MetaObject != null");
                Debug.Assert(voOptDest.MetaObject.IsToModify, "voOptDest.MetaObject.IsToModify");
                FillElementsDictionary(voOptDest);
            }
            else
            {
                _dictDestinationElements = null;
            }

            _currentVisualizationSrc = voSrc;
            _currentVisualizationDestOptional = voOptDest;

            // The checker gets this instance as its reporter, so the results of Check arrive
            // through ExprementFound, ElementFound, TypeNodeFound and MessageNotification.
            IVisualizationChecker checker = new VisualizationChecker();
            checker.Initialize(_currentVisualizationSrc, _comcon, this);

            // The complement enables every check flag except repository element references, which
            // are added back only when library globals are to be prevented.
            VisualizationChecks checksToApply = ~VisualizationChecks.RepositoryElementReferences;
            if (bPreventLibGlobals)
            {
                checksToApply |= VisualizationChecks.RepositoryElementReferences;
            }

            checker.Check(checksToApply);
        }

        /// <summary>
        /// Indexes every destination element by Identification; two elements with the same
        /// Identification would make Add throw.
        /// </summary>
        private void FillElementsDictionary(IVisualObject voOptDest)
        {
            Debug.Assert(voOptDest != null, "voOptDest != null");
            FlatVisualElementList allDestinationElements = new FlatVisualElementList(voOptDest.VisualElemList);
            _dictDestinationElements = new Dictionary<Guid, IVisualElem>(allDestinationElements.Count);
            foreach (FlatVisualElementEntry entry in allDestinationElements)
            {
                _dictDestinationElements.Add(entry.Element.Identification, entry.Element);
            }
        }

        #region IVisualizationCheckerResultReporter Members

        /// <summary>
        /// Reports any attached message, then qualifies the expression, collects its variables and
        /// writes the new text back when a destination exists and the text changed.
        /// </summary>
        public void ExprementFound(IVisualizationExprementInfo expr, IVisualizationExprementContext ctx)
        {
            if (expr.OptionalMessage != null)
            {
                // Expressions that are allowed despite an error are skipped silently: their
                // message is dropped and they are neither qualified nor collected.
                if (!IsAllowedDespiteError(expr))
                {
                    _msgHelper.AddMessage(expr.OptionalMessage);
                    // Warnings and lower severities are reported and processing continues; errors
                    // and fatal messages stop processing of this expression.
                    if (expr.OptionalMessage.Severity == Severity.Error || expr.OptionalMessage.Severity == Severity.Fatal)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            Debug.Assert(expr.Exprement != null, "expr.Exprement != null");
            ICollection<long> optReplacePositions = null;
            IVisualizationPlaceholderExprementInfo phExpr = expr as IVisualizationPlaceholderExprementInfo;
            optReplacePositions = phExpr != null ? phExpr.ReplacePositions : null;
            IExprement replacedExprement = phExpr != null ? phExpr.ReplacedExprement : null;
            // An expression that is not correctly typified is qualified in partial mode, so its
            // placeholder positions stay unprefixed.
            ExprementQualifier qualifier = new ExprementQualifier(_comcon, _stDataserverPrefix,
                    !expr.CorrectlyTypified, optReplacePositions);
            qualifier.VariableReferenceFound += OnVariableReferenceFound;
            expr.Exprement.AcceptVisitor(qualifier);
            qualifier.VariableReferenceFound -= OnVariableReferenceFound;

            if (replacedExprement != null)
            {
                // The replaced expression is visited only so that its variable references get
                // collected; this qualifier's text result is never used.
                ExprementQualifier replacedQualifier = new ExprementQualifier(_comcon, string.Empty, true, null);
                replacedQualifier.VariableReferenceFound += OnVariableReferenceFound;
                replacedExprement.AcceptVisitor(replacedQualifier);
                replacedQualifier.VariableReferenceFound -= OnVariableReferenceFound;
            }

            if (_currentVisualizationDestOptional == null)
            {
                return;
            }
            if (qualifier.ExprementChanged)
            {
                ReplaceCodeSnippetInVisu(qualifier.Result, ctx);
            }
        }

        /// <summary>
        /// True only when the expression is a statement sequence whose first statement is a call to
        /// one of three VisuDlg_Checked functions, compared case-insensitively; any later
        /// statements are ignored.
        /// </summary>
        bool IsAllowedDespiteError(IVisualizationExprementInfo exprInfo)
        {
            Debug.Assert(exprInfo != null, "exprInfo != null");
            ISequenceStatement stmtSeq = exprInfo.Exprement as ISequenceStatement;
            if (stmtSeq == null)
            {
                return false;
            }
            IExpressionStatement stmtExpr = stmtSeq.Statements.Length > 0 ? stmtSeq.Statements[0] as IExpressionStatement : null;
            if (stmtExpr == null)
            {
                return false;
            }
            ICallExpression exprCall = stmtExpr.Expr as ICallExpression;
            if (exprCall == null)
            {
                return false;
            }
            if (exprCall.Callee.ToString().Equals("VisuDlg_CheckedBack", StringComparison.OrdinalIgnoreCase)
                || exprCall.Callee.ToString().Equals("VisuDlg_CheckedAppend", StringComparison.OrdinalIgnoreCase)
                || exprCall.Callee.ToString().Equals("VisuDlg_CheckedChangeSign", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        private void OnVariableReferenceFound(object sender, VariableReferenceEventArgs e)
        {
            Debug.Assert(e != null, "e != null");
            _exprCollector.VariableReferenced(e.SignatureId, e.VariableId);
        }

        /// <summary>
        /// If no replacer fits the context, the snippet is not written, and an error naming the
        /// snippet is logged against the source object.
        /// </summary>
        private void ReplaceCodeSnippetInVisu(string stNewSnippet, IVisualizationExprementContext ctx)
        {
            ISnippetReplacer replacer = GetReplacer(ctx);
            if (replacer != null)
            {
                replacer.ReplaceSnippet(stNewSnippet, ctx);
                return;
            }
            string stMsg = string.Format("Unexpected location information for source snippet: {0})", stNewSnippet);
            _msgHelper.AddMessage(_currentVisualizationSrc.MetaObject.ProjectHandle,
                    _currentVisualizationSrc.MetaObject.ObjectGuid, stMsg, 0, Severity.Error);
        }

        /// <summary>
        /// Picks a replacer from the context type. Element contexts are checked before hotkey and
        /// conversion contexts, so a context implementing several of these interfaces takes the
        /// element branch. The dictionary indexer throws KeyNotFoundException for an element
        /// missing from the destination.
        /// </summary>
        private ISnippetReplacer GetReplacer(IVisualizationExprementContext ctx)
        {
            IVisualizationElementExprementContext elemCtx = ctx as IVisualizationElementExprementContext;
            IVisualizationHotkeyInputActionExprementContext hotkeyCtx = ctx as IVisualizationHotkeyInputActionExprementContext;
            IVisualizationVariabaleWithConversionExprementContext conversionCtx = ctx as IVisualizationVariabaleWithConversionExprementContext;
            if (elemCtx != null)
            {
                IVisualElem elemDest = _dictDestinationElements[elemCtx.ElementReference.Element.Identification];
                Debug.Assert(elemDest != null, "elemDest != null");
                IVisualizationSubElementReference subElemRef = elemCtx.ElementReference as IVisualizationSubElementReference;
                // A sub-element reference must match exactly one sub-element by instance name;
                // zero or several matches throw HMIBuildFatalException.
                if (subElemRef != null)
                {
                    IVisualElem8 elem8 = elemDest as IVisualElem8;
                    if (elem8 == null)
                    {
                        throw new HMIBuildFatalException("Required interface IVisualElem8 not implemented");
                    }
                    int iFound = 0;
                    // The loop goes on after a match so that duplicates are counted; elemDest ends
                    // as the last match and is used only when exactly one was found.
                    foreach (IVisualElem subElem in (IEnumerable)elem8.GetSubElements())
                    {
                        if (subElem.InstanceName == subElemRef.SubElementInstanceName)
                        {
                            iFound++;
                            elemDest = subElem;
                        }
                    }
                    if (iFound == 0)
                    {
                        throw new HMIBuildFatalException(string.Format("SubElement with name '{0}' not found", subElemRef.SubElementInstanceName));
                    }
                    if (iFound > 1)
                    {
                        throw new HMIBuildFatalException(string.Format("SubElement with name '{0}' was ambgious", subElemRef.SubElementInstanceName));
                    }
                }
                if (ctx is IVisualizationExpressionTypeNodeContext)
                {
                    if (subElemRef == null)
                    {
                        return new ElemMemberSnippetReplacer(elemDest, this);
                    }
                    // A sub-element replacer gets both the matched sub-element and its parent
                    // destination element.
                    return new SubElemMemberSnippetReplacer(elemDest, _dictDestinationElements[elemCtx.ElementReference.Element.Identification], this);
                }
                if (ctx is IVisualizationComplexInputExpressionTypeNodeContext)
                {
                    return new ComplexInputSnippetReplacer(elemDest, this);
                }
                // An element context of none of the three kinds falls through to return null,
                // which makes ReplaceCodeSnippetInVisu log an error.
                if (ctx is IVisualizationInputActionExprementContext)
                {
                    return new InputActionSnippetReplacer(elemDest, this);
                }
            }
            else if (hotkeyCtx != null)
            {
                Debug.Assert(_currentVisualizationDestOptional != null, "_currentVisualizationDestOptional != null");
                Debug.Assert(_currentVisualizationDestOptional is IVisualObject4, "_currentVisualizationDestOptional is IVisualObject4");
                // Hotkey actions are written to the destination visualization's hotkey collection,
                // so the destination must implement IVisualObject4.
                return new HotkeyActionSnippetReplacer(((IVisualObject4)_currentVisualizationDestOptional).Hotkeys, this);
            }
            else if (conversionCtx != null)
            {
                IVisualElem elemDest = _dictDestinationElements[conversionCtx.ElementReference.Element.Identification];
                Debug.Assert(elemDest != null, "elemDest != null");
                return new VariableWithConversionSnippetReplacer(elemDest, conversionCtx.VarWithConversion, this);
            }
            return null;
        }

        public void MessageNotification(IMessage msg)
        {
            Debug.Assert(msg != null, "msg != null");
            _msgHelper.AddMessage(msg);
        }

        /// <summary>
        /// Attaches the message to the current source object, so it needs a prior
        /// ProcessVisualization call that set _currentVisualizationSrc.
        /// </summary>
        internal void AddVisualizationMessage(string stMsg, Severity severity)
        {
            Debug.Assert(stMsg != null, "stMsg != null");
            _msgHelper.AddMessage(_currentVisualizationSrc.MetaObject.ProjectHandle, 
                    _currentVisualizationSrc.MetaObject.ObjectGuid, stMsg, 0, severity);
        }

        /// <summary>
        /// Only for elements named AlarmTable or AlarmBanner, or of type VisuFbElemRuntimeTrace:
        /// finds the node whose EditorType is Application and fills that member with the source's
        /// application guid and full name.
        /// </summary>
        public void ElementFound(IVisualizationElementReference veref)
        {
            if (_dictDestinationElements == null)
            {
                return;
            }

            if ("AlarmTable".Equals(veref.Element.ElementName)
                || "AlarmBanner".Equals(veref.Element.ElementName)
                || "VisuFbElemRuntimeTrace".Equals(veref.Element.TypeName))
            {
                IVisualElem elem = _dictDestinationElements[veref.Element.Identification];
                ITypeNode applicationNode = FindApplicationTypeNode(elem.DescriptionTree);
                if (applicationNode != null)
                {
                    IVisualElemMember member = elem.GetVisualElemMember(applicationNode.CompletePath);
                    INameGuidObject nameGuidObject = null;
                    // A missing or empty member is created through IVisualElem8 with a new
                    // name/guid object as its initial value.
                    if (member == null || member.Value == null)
                    {
                        nameGuidObject = ComponentManager.Singleton.CreateInstance(new Guid("{289D3E01-52C3-479d-B6DD-583809FA4592}"))
                                 as INameGuidObject;
                        IVisualElem8 elem8 = elem as IVisualElem8;
                        if (nameGuidObject != null && elem8 != null)
                        {
                            member = elem8.GetVisualElemMember(applicationNode.CompletePath, true, nameGuidObject);
                        }
                    }
                    nameGuidObject = member.Value as INameGuidObject;
                    if (nameGuidObject != null)
                    {
                        nameGuidObject.Guid = _currentVisualizationSrc.ApplicationGuid;
                        // The name is set only when the application object stub and the utilities
                        // are both available; the guid is set in every case.
                        IMetaObjectStub projApp = SystemInstances.ObjectMgr.GetMetaObjectStub(_currentVisualizationSrc.MetaObject.ProjectHandle, nameGuidObject.Guid);
                        ObjectManagerUtilities.IObjectManagerUtilities3 objManUtils = ObjectManagerUtilities;
                        if (objManUtils != null && projApp != null)
                        {
                            nameGuidObject.Name = objManUtils.GetFullApplicationName(projApp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when there is no destination or the node has a ComplexElementInitProvider
        /// attribute, and true otherwise. An array provider removes m_DataArrayTypeAsString and a
        /// table provider removes m_DataArrayType; an unparsable or other guid removes nothing but
        /// still returns false.
        /// </summary>
        public bool TypeNodeFound(IVisualizationElementReference elemRef, ITypeNode node)
        {
            if(elemRef == null)
            {
                throw new ArgumentNullException("elemRef");
            }

            if(node == null)
            {
                throw new ArgumentNullException("node");
            }

            if(_dictDestinationElements == null)
            {
                return false;
            }

            TypeNodeAttributes2 attrs = node.Attributes as TypeNodeAttributes2;
            bool bHasAttribute;
            if(attrs != null && attrs.HasAttribute(CommonAttributes.ComplexElementInitProvider, 0, out bHasAttribute))
            {
                string stValue = attrs.GetAttributeValue("ComplexElementInitProvider");
                Guid providerGuid;
                if(Guid.TryParse(stValue, out providerGuid))
                {
                    if(providerGuid == ARRAY_COMPLEXINIT_PROVIDER)
                    {
                        ResetMemberInElem(elemRef, "m_DataArrayTypeAsString");
                    }
                    else if(providerGuid == TABLE_COMPLEXINIT_PROVIDER)
                    {
                        ResetMemberInElem(elemRef, "m_DataArrayType");
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the member only when the destination element implements IVisualElem5 and has a
        /// member with that key; otherwise it does nothing.
        /// </summary>
        private void ResetMemberInElem(IVisualizationElementReference elemRef, string memberKey)
        {
            IVisualElem5 elem5 = _dictDestinationElements[elemRef.Element.Identification] as IVisualElem5;
            if(elem5 != null)
            {
                IVisualElemMember member = elem5.GetVisualElemMember(memberKey);
                if(member != null)
                {
                    elem5.MemberList.Remove(member);
                }
            }
        }

        #endregion

        /// <summary>
        /// Searches the root nodes in order and returns the first match found by depth-first
        /// search, or null.
        /// </summary>
        private ITypeNode FindApplicationTypeNode(ITypeNodeTree tnt)
        {
            foreach(ITypeNode node in tnt.TypeNodes)
            {
                ITypeNode appNode = FindApplicationTypeNode(node);
                if(appNode != null)
                {
                    return appNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Pre-order search: a node marked as Application is returned before its children are
        /// looked at, and the loop stops at the first child subtree that contains a match.
        /// </summary>
        private ITypeNode FindApplicationTypeNode(ITypeNode typeNode)
        {
            if (typeNode.Attributes.HasAttribute("EditorType") &&
                "Application".Equals(typeNode.Attributes.GetAttributeValue("EditorType")))
            {
                return typeNode;
            }

            ITypeNode foundNode = null;
            int iCount = typeNode.ChildCount;
            int iIdx = 0;
            while (foundNode == null && iIdx < iCount)
            {
                foundNode = FindApplicationTypeNode(typeNode.GetChild(iIdx));
                if (foundNode == null)
                {
                    iIdx++;
                }
            }
            return foundNode;
        }
    }

}
