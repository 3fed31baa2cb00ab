/*
 * Rewrites the variable references inside unit conversion settings and condition texts so that
 * each is qualified with a data server prefix, and records which variables were referenced.
 * ProcessUnitConversion walks every conversion of the object; replacer settings and
 * condition-variable texts are broken into variable accesses, and each access goes through
 * CheckAndReplace, which parses and typifies it and then runs the nested qualifier visitor over
 * it. The visitor builds the qualified text and raises an event for each variable that carries a
 * variable id; the processor forwards these to its HMIExpressionsCollector, which callers read
 * through ExpressionsCollectorUnitConversion after processing.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using PELTELOR.ElreVia.VisualObject.VisualizationChecking;
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using System.Diagnostics;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.UnitConversionObject;
using CaseInsensitiveHashtable = PELTELOR.ElreVia.VisualObject.CodeGeneration.CaseInsensitiveHashtable;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    internal class HMIUnitConversionsProcessor
    {
        /// <summary>
        /// Carries the signature id and variable id of one variable reference from the qualifier to
        /// the processor; both values are fixed at construction.
        /// </summary>
        private class VariableReferenceEventArgs : EventArgs
        {
            private int _iSignId;
            private int _iVarId;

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
        /// Visitor that regenerates an expression as text, putting the data server prefix (and, for
        /// a variable with a variable id, its signature name) in front of the leftmost element, and
        /// reporting each variable reference it meets.
        /// </summary>
        private class ExprementQualifier : ExprementSTGeneratorBase
        {
            private ICompileContext _comcon;
            private string _stPrefix;
            /// <summary>
            /// Set whenever a visit rewrites something; CheckAndReplace only takes the generated
            /// text when this is true.
            /// </summary>
            private bool _bExpressionChanged;

            public ExprementQualifier(ICompileContext comcon, string stPrefix)
            {
                Debug.Assert(comcon != null, "comcon != null");
                Debug.Assert(stPrefix != null, "stPrefix != null");

                _comcon = comcon;
                _stPrefix = stPrefix;
                // Guarantees exactly one separating dot, so a prefix given as "DS" or as "DS."
                // both yield "DS." before the next name.
                if (!_stPrefix.EndsWith("."))
                {
                    _stPrefix += ".";
                }
            }

            public event EventHandler<VariableReferenceEventArgs> VariableReferenceFound;
            private void RaiseVariableReferenceFound(int iSignId, int iVarId)
            {
                if (VariableReferenceFound != null)
                {
                    VariableReferenceFound(this, new VariableReferenceEventArgs(iSignId, iVarId));
                }
            }
            /// <summary>
            /// For a leftmost element with a signature, emits the prefix, then the signature name
            /// and a dot if a variable id is present, then the variable's name, giving for example
            /// "DS." + signature name + "." + variable name. A leftmost element with a scope id
            /// emits nothing here and only marks the expression as changed. Elements without a
            /// variable id fall back to the base text generation.
            /// </summary>
            public override void visit(IVariableExpression variable)
            {
                if (LeftMost)
                {
                    if (variable.ScopeId != -1)
                    {
                        _bExpressionChanged = true;
                        return;
                    }
                    Debug.Assert(variable.SignatureId != -1, "variable.SignatureId != -1");
                    ISignature sign = _comcon.GetSignatureById(variable.SignatureId);
                    Debug.Assert(sign != null, "sign != null");
                    _sbResult.Append(_stPrefix);
                    _bExpressionChanged = true;
                    if (variable.VariableId != -1)
                    {
                        Debug.Assert(sign.POUType == PELTELOR.ElreVia.Core.LanguageModel.Operator.VarGlobal, "sign.POUType == Operator.VarGlobal");
                        _sbResult.Append(sign.OrgName + ".");
                    }
                }
                if (variable.VariableId != -1)
                {
                    Debug.Assert(variable.ScopeId == -1, "variable.ScopeId == -1");
                    Debug.Assert(variable.SignatureId != -1, "variable.SignatureId != -1");
                    // Raised before the name is appended, so the collector sees every variable
                    // that carries a variable id, leftmost or not.
                    RaiseVariableReferenceFound(variable.SignatureId, variable.VariableId);

                    ISignature sign = _comcon.GetSignatureById(variable.SignatureId);
                    Debug.Assert(sign != null, "sign != null");
                    // The variable is looked up by its written name in the signature so that the
                    // emitted text uses the variable's OrgName rather than the text as typed.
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
            /// Emits left side, dot, right side. The right side is visited between Push and Pop,
            /// which must stay paired; the pushed flag is true only when the left side is a
            /// variable carrying a scope id.
            /// </summary>
            public override void visit(ICompoAccessExpression compo)
            {
                visitBasicExpression(compo.Left);
                _sbResult.Append(".");
                bool bLeftIsGlobal = false;
                IVariableExpression variable = compo.Left as IVariableExpression;
                if (variable != null && variable.ScopeId != -1)
                {
                   bLeftIsGlobal = true;
                }
                Push(InCall, bLeftIsGlobal);
                compo.Right.AcceptVisitor(this);
                Pop();
            }

            /// <summary>
            /// Marks the expression as changed and emits only the base expression, so the scope
            /// operator itself is not written by this visit.
            /// </summary>
            public override void visit(IGlobalScopeExpression globexp)
            {
                _bExpressionChanged = true;
                visitBasicExpression(globexp.Base);
            }

            public bool ExprementChanged
            {
                get { return _bExpressionChanged; }
            }
        }

        /// <summary>
        /// Accumulates the variable references reported while qualifying; exposed unchanged through
        /// ExpressionsCollectorUnitConversion.
        /// </summary>
        private HMIExpressionsCollector _exprCollector = new HMIExpressionsCollector();

        private ICompileContext _comcon;
        private MessageHelper _msgHelper;
        private string _stDataserverPrefix;

        public HMIUnitConversionsProcessor(ICompileContext comcon, string stDataserverPrefix, MessageHelper msgHelper)
        {
            Debug.Assert(comcon != null, "comcon != null");
            Debug.Assert(stDataserverPrefix != null, "stDataserverPrefix != null");
            Debug.Assert(msgHelper != null, "msgHelper != null");

            _comcon = comcon;
            // The dot is appended here unconditionally; the qualifier then sees a trailing dot and
            // does not add another.
            _stDataserverPrefix = stDataserverPrefix + ".";
            _msgHelper = msgHelper;
        }
        public HMIExpressionsCollector ExpressionsCollectorUnitConversion
        {
            get
            {
                return _exprCollector;
            }
        }

        /// <summary>
        /// A null object is ignored; otherwise the object is expected to be marked for
        /// modification, because its conversions are rewritten in place.
        /// </summary>
        internal void ProcessUnitConversion(IUnitConversionObject convOptDest)
        {
            if (convOptDest != null)
            {
                Debug.Assert(convOptDest.MetaObject != null, "oOptDest.MetaObject != null");
                Debug.Assert(convOptDest.MetaObject.IsToModify, "oOptDest.MetaObject.IsToModify");

                CheckUnitConversions(convOptDest);
            }
        }
        private void CheckUnitConversions(IUnitConversionObject convObj)
        {
            foreach (IUnitConversionBase conv in convObj.ConversionList)
            {
                CheckSingleConversion(conv);
            }
        }
        /// <summary>
        /// Handles two independent parts of one conversion: replacer type settings are qualified
        /// first, then, if the condition is a condition variable, the condition text or texts are
        /// rewritten.
        /// </summary>
        private void CheckSingleConversion(IUnitConversionBase conversion)
        {
            Debug.Assert(conversion != null,"conversion != null");
            if (conversion.ConversionType is IConversionTypeReplacer)
            {
                IConversionTypeReplacer conversionReplacer =  (IConversionTypeReplacer)conversion.ConversionType;
                List<string> appliedType = conversionReplacer.GetTypeSetting();
                List<string> newrepl = new List<string>();
                // Tracks the position of st in the setting list, so newrepl[i] is the copy of the
                // current setting being rewritten.
                int i = 0;
                foreach (string st in appliedType)
                {
                    ExpressionFinder finder = new ExpressionFinder(st, false);
                    newrepl.Add(appliedType[i]);
                    IEnumerable<IExpression> exprs2 = finder.FindVariableAccesses();
                    // Accesses are reduced to distinct texts, so a name used several times is
                    // qualified once and then replaced at every occurrence.
                    string[] exprs = GetArrayWithoutDuplicates(exprs2);
                    int iArrayLength = exprs.Length;
                    foreach (string var in exprs)
                    {
                        // With several distinct accesses, each name is replaced inside the setting
                        // text. Every whole occurrence of that name is changed; parts of other
                        // identifiers or of dotted names are left alone.
                        if (iArrayLength > 1)
                        {
                            // "rValue" is left unqualified in both branches; the comparison is
                            // case sensitive.
                            if (!var.Equals("rValue"))
                            {
                                string repl = newrepl[i];
                                int idx = repl.IndexOf(var);
                                if (idx > -1)
                                {
                                    string chkExpr = CheckAndReplace(var);
                                    // The replacement is returned from a lambda so that any '$' in
                                    // the qualified text is taken literally rather than as a
                                    // substitution group.
                                    repl = Regex.Replace(repl, @"(?<![\w.])" + Regex.Escape(var) + @"(?![\w.])", m => chkExpr);
                                }
                                newrepl[i] = repl; 
                            }
                        }
                        else
                        {
                            // With exactly one distinct access, the whole setting is replaced by
                            // the qualified expression, so any text around the access is not kept.
                            // With no accesses the setting stays as copied.
                            if (!var.Equals("rValue"))
                            {
                                string chkExpr = CheckAndReplace(var);
                                newrepl[i] = chkExpr;
                            }
                        }
                    }
                    i++;
                }
                // ConversionSetting is refreshed only after the update, so it reflects the
                // rewritten settings.
                conversionReplacer.UpdateTypeSetting(newrepl);
                conversion.ConversionSetting = conversion.ConversionType.TypeSettingsInfo();
            }
            if (conversion.ConversionCondition == ConversionCondition.ConditionVariable)
            {
                // Maybe a list
                if (conversion.ConversionType is IConversionTypeUsesConditionSetting)
                {
                    IConversionTypeUsesConditionSetting cUsed = conversion.ConversionType as IConversionTypeUsesConditionSetting;

                    List < string> condValue = cUsed.GetConditionValue();
                    List<string> condValueNew = new List<string>();
                    foreach (string st in condValue)
                    {
                        string tst = UpdateConditionVariableSetting(st);
                        condValueNew.Add(tst);
                    }
                    cUsed.UpdateConditionValue(condValueNew);
                    // The list form replaces the single ConditionValue, which is left untouched in
                    // this case.
                    return;
                }
                string condBase = conversion.ConditionValue;
                conversion.ConditionValue = UpdateConditionVariableSetting(condBase);
            }
        }
        /// <summary>
        /// Expects a text like "Level==3": the first '=' is removed, giving "Level=3", which splits
        /// into "Level" and "3". The left part becomes its qualified access, "==" is appended, then
        /// the qualified accesses of the right part or, if the finder reports none, the right part
        /// unchanged. A text with no '=' makes IndexOf return -1, and Remove then throws.
        /// </summary>
        private string UpdateConditionVariableSetting(string stOldValue)
        {
            string st = string.Empty;
            string stTest = stOldValue;
            int pos = stTest.IndexOf('=');
            stTest = stTest.Remove(pos, 1);
            string[] stValues = stTest.Split('=');
            // Split never returns null and always yields at least one element, so the left part is
            // always processed.
            if (stValues != null)
            {
                if (stValues.Length >= 1)
                {
                    // Single variable
                    ExpressionFinder finderCond1 = new ExpressionFinder(stValues[0], false);
                    st = stValues[0];
                    IEnumerable<IExpression> exprsCond1 = finderCond1.FindVariableAccesses();
                    foreach (IExpression expr in exprsCond1)
                    {
                        // Each access overwrites st, so when the left part holds several accesses
                        // only the last one's qualified text is kept.
                        st = CheckAndReplace(expr.ToString());
                    }
                }
                st += "==";
                if (stValues.Length >= 2)
                {
                    ExpressionFinder finderCond2 = new ExpressionFinder(stValues[1], false);
                    IEnumerable<IExpression> exprsCond2 = finderCond2.FindVariableAccesses();
                    bool found = false;
                    foreach (IExpression expr in exprsCond2)
                    {
                        // Accesses on the right side are concatenated with no separator between
                        // them.
                        st += CheckAndReplace(expr.ToString());
                        found = true;
                    }
                    if (!found)
                    {
                        st += stValues[1];
                    }

                }
            }
            return st;
        }
        /// <summary>
        /// Returns the input unchanged when parsing yields nothing or when the qualifier rewrote
        /// nothing; otherwise returns the qualified text. Throws if the language model manager does
        /// not create an IParser2.
        /// </summary>
        private string CheckAndReplace(string stexpression)
        {
            Debug.Assert(stexpression != null, "stvar != null");
            IExprement newExpression;
            string res = stexpression;

            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stexpression, false, false, false, false);
            IParser2 parser = SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2;
            if (parser == null)
            {
                throw new InvalidOperationException("IParser2 necessary");
            }
            newExpression = parser.ParseExpression();
            if (newExpression != null)
            {
                bool _bCorrectlyCompiled;
                // Typification runs before the qualifier visits the tree; its success flag is only
                // stored in ExprementInfo and does not stop qualification of expressions with
                // errors.
                TypeCheckExprementAndReplacePlaceholders(newExpression, false, out _bCorrectlyCompiled);
                ExprementInfo info = new ExprementInfo(newExpression, _bCorrectlyCompiled,null);
                ExprementQualifier qualifier = new ExprementQualifier(_comcon,
                                                        _stDataserverPrefix);
                // The handler is attached only for this one visit, so references are forwarded to
                // the collector exactly while this expression is processed.
                qualifier.VariableReferenceFound += OnVariableReferenceFound;
                info.Exprement.AcceptVisitor(qualifier);
                qualifier.VariableReferenceFound -= OnVariableReferenceFound;
                if (qualifier.ExprementChanged)
                {
                    res = qualifier.Result;
                }

            }
            return res;
        }
       private string[] GetArrayWithoutDuplicates(IEnumerable<string> sts)
        {
            Debug.Assert(sts != null);
            CaseInsensitiveHashtable ht = new CaseInsensitiveHashtable();
            foreach (string st in sts)
            {
                ht[st] = null;
            }
            string[] sresult = new string[ht.Count];
            ht.Keys.CopyTo(sresult, 0);
            return sresult;
        }
        /// <summary>
        /// Each expression's text is used as a key in the case-insensitive table, so repeated
        /// accesses collapse into one key; the keys are then copied out as the result array.
        /// </summary>
        private string[] GetArrayWithoutDuplicates(IEnumerable<IExpression> expr)
        {
            Debug.Assert(expr != null);
            CaseInsensitiveHashtable ht = new CaseInsensitiveHashtable();
            foreach (IExpression exp in expr)
            {
                ht[ exp.ToString()] = null;
            }
            string[] sresult = new string[ht.Count];
            ht.Keys.CopyTo(sresult, 0);
            return sresult;
        }
        /// <summary>
        /// Returns the same expression it received; the flag is false when any message has Error or
        /// FatalError severity. With a typifier that reports no messages, the flag is always true.
        /// </summary>
        private PELTELOR.ElreVia.Core.LanguageModel.IExprement TypeCheckExprementAndReplacePlaceholders(PELTELOR.ElreVia.Core.LanguageModel.IExprement expr, bool bIsStatement, out bool bCorrectlyCompiled)
        {
            Debug.Assert(expr != null, "expr != null");
           PELTELOR.ElreVia.Core.LanguageModel.IExprement result = expr;
            PELTELOR.ElreVia.Core.LanguageModel.IExpressionTypifier2 typifier = GetTypifier();
            Debug.Assert(typifier != null, "typifier != null");
            IEnumerable<IMessage> msgs;
            Typifiy(typifier, result, bIsStatement, out msgs);

            bCorrectlyCompiled = true;
            foreach (IMessage msg in msgs)
            {
                if (msg.Severity == Severity.Error || msg.Severity == Severity.FatalError)
                {
                    bCorrectlyCompiled = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Creates a typifier for the current application; throws if either the manager or the
        /// created typifier lacks the required interface.
        /// </summary>
        private IExpressionTypifier2 GetTypifier()
        {
            ILanguageModelManager9 lmm = SystemInstances.LanguageModelMgr as ILanguageModelManager9;
            if (lmm == null)
            {
                throw new InvalidOperationException("Implementation of ILanguageModelManager9 necessary");
            }
            IExpressionTypifier2 typifier = lmm.CreateTypifier(_comcon.ApplicationGuid,
                                                              -1, false, false) as IExpressionTypifier2;
            if (typifier == null)
            {
                throw new InvalidOperationException("Implementation of IExpressionTypifier2 necessary");
            }
            return typifier;
        }
        /// <summary>
        /// Prefers IExpressionTypifier3, which reports messages; the older interface reports none,
        /// so an empty message array is returned for it.
        /// </summary>
        private void Typifiy(IExpressionTypifier2 typifier,  PELTELOR.ElreVia.Core.LanguageModel.IExprement expr, bool bIsStatement, out IEnumerable<IMessage> msgs)
        {
            Debug.Assert(typifier != null, "typifier != null");
            Debug.Assert(expr != null, "expr != null");

            IExpressionTypifier3 typifier3 = typifier as IExpressionTypifier3;
            if (typifier3 != null)
            {
                if (bIsStatement)
                {
                    Debug.Assert(expr is IStatement, "expr is IStatement");
                    typifier3.TypifyStatement((IStatement)expr, out msgs);
                }
                else
                {
                    Debug.Assert(expr is IExpression, "expr is IExpression,");
                    typifier3.TypifyExpression((IExpression)expr, out msgs);
                }
            }
            else
            {
                msgs = new IMessage[0];
                if (bIsStatement)
                {
                    Debug.Assert(expr is IStatement, "expr is IStatement");
                    typifier.TypifyStatement((IStatement)expr);
                }
                else
                {
                    Debug.Assert(expr is IExpression, "expr is IExpression,");
                    typifier.TypifyExpression((IExpression)expr);
                }
            }
        }

        /// <summary>
        /// Forwards each reported signature and variable id pair to the collector.
        /// </summary>
        private void OnVariableReferenceFound(object sender, VariableReferenceEventArgs e)
        {
            Debug.Assert(e != null, "e != null");
            _exprCollector.VariableReferenced(e.SignatureId, e.VariableId);
        }

    }
}
