/*
 * Collects element ids and turns them into a constant INT array declaration initialized from a
 * blob. Callers add ids with AddElemId, and GetVariableDeclaration then produces the variable,
 * whose initializer lists the ids in the order they were added.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

using Math = System.Math;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    internal abstract class VisuBlobElemIdInitialization_Base
    {
        protected string _stVarName;
        protected List<int> _ElemIds = new List<int>();

        public VisuBlobElemIdInitialization_Base(string varName)
        {
            Debug.Assert(!string.IsNullOrEmpty(varName));
            _stVarName = varName;
        }

        public bool Empty
        {
            get 
            {
                return _ElemIds.Count == 0;
            }
        }

        public void AddElemId(int nId)
        {
            // Ids are appended as given; repeated ids are kept.
            _ElemIds.Add(nId);
        }
    }

    internal class VisuBlobElemIdInitialization : VisuBlobElemIdInitialization_Base
    {
        private LanguageModelHelper _lmHelp;

        internal VisuBlobElemIdInitialization(LanguageModelHelper lmHelp, string varName)
            : base(varName)
        {
            Debug.Assert(lmHelp != null, "lmHelp != null");
            _lmHelp = lmHelp;
        }

        public VarInfo GetVariableDeclaration()
        {
            // The upper bound is clamped at zero: ids 4 and 9 give ARRAY[0..1] OF INT, and no ids
            // give ARRAY[0..0] OF INT, which holds the single dummy entry.
            VarInfo vif = VarInfo.Create(_stVarName, string.Format("ARRAY[0..{0}] OF INT", Math.Max(0, _ElemIds.Count - 1)));
            vif.AddAttribute(CompileAttributes.ATTRIBUTE_BLOBINITCONST);
            // The online-change support attribute is added only when CompilerVersions.GE_V35_3_40
            // is true; the other two attributes are always set.
            if(CompilerVersions.GE_V35_3_40)
                vif.AddAttribute(CompileAttributes.ATTRIBUTE_BLOBINITCONST_ONLINECHANGESUPPORT);
            vif.AddAttribute(CompileAttributes.ATTRIBUTE_INIT_ON_ONLCHANGE);

            vif.vartype = Operator.Constant;
            vif.InitValueExpr = InitializationValue();
            
            return vif;
        }

        private IExpression InitializationValue()
        {
            List<IExpression> expressions = new List<IExpression>();
            if (_ElemIds.Count == 0)
            {
                // dummy entry as the var block does not allow empty array constants
                expressions.Add((IExpression)_lmHelp.Builder.CreateLiteralExpression(null, 0L));
            }
            else
            {
                foreach (int i in _ElemIds)
                {
                    // Each int is widened to long for the literal, so values keep their sign and
                    // their order.
                    expressions.Add((IExpression)_lmHelp.Builder.CreateLiteralExpression(null, (long)i));
                }
            }
            return _lmHelp.Builder.CreateArrayInitialisation(null, expressions);
        }
    }


}
