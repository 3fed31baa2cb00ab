/*
 * Describes a function block POU that can extend one base, implement several interfaces and own
 * methods. When added to the language model, it first emits itself through POU; during that step,
 * GeneralPOU calls OnInterfaceCreated to write the extends and implements lists into its
 * declaration. Each method registered with AddMethod is then built as its own POU, linked to this
 * block through its parent guid, and added to the same model.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.CodeGeneration
{
    [DebuggerDisplay("FunctionBlock: {Name}")]
    class FunctionBlock : POU
    {
        private IExpression _baseExpr;
        private readonly List<IExpression> _interfaces = new List<IExpression>();
        /// <summary>
        /// Method names are compared ignoring case, so adding "Init" after "INIT" makes AddMethod
        /// throw, as Dictionary.Add does on a duplicate key.
        /// </summary>
        private readonly Dictionary<string, Method> _methods = new Dictionary<string, Method>(StringComparer.OrdinalIgnoreCase);

        internal FunctionBlock(string name, Guid lmGuid) : base(name, lmGuid)
        { }
        
        internal IExpression BaseExpression
        {
            get { return _baseExpr; }
            set { _baseExpr = value; }
        }

        internal IEnumerable<IExpression> ImplementedInterfaces
        {
            get { return _interfaces; }
        }

        internal void AddInterface(IExpression expr)
        {
            if (null == expr) throw new ArgumentNullException("expr");
            _interfaces.Add(expr);
        }

        internal Method AddMethod(Method method)
        {
            if (null == method) throw new ArgumentNullException("method");
            _methods.Add(method.Name, method);
            return method;
        }

        protected override Operator GetPOUOperator()
        {
            return Operator.FunctionBlock;
        }

        protected override void OnInterfaceCreated(IPOUDeclarationStatement decl)
        {
            Debug.Assert(decl != null, "decl != null");
            if (_baseExpr != null)
            {
                List<IExpression> lst = new List<IExpression>(1);
                lst.Add(_baseExpr);
                // The extends list holds only the single base expression.
                decl.ExtendsList = lst;
            }
            decl.ImplementsList = _interfaces;
        }

        internal override void AddToLanguageModel(ILanguageModelBuilder3 lmBuilder, ILanguageModel languageModel)
        {
            Debug.Assert(lmBuilder != null, "lmBuilder != null");
            Debug.Assert(languageModel != null, "languageModel != null");

            // create self
            base.AddToLanguageModel(lmBuilder, languageModel);

            // create methods
            foreach (Method m in _methods.Values)
            {
                ILMPOU pou = m.CreatePou(lmBuilder);
                // Setting the method's parent guid to this block's guid ties it to its owner in
                // the model.
                pou.ParentObjectGuid = this.LanguageModelGuid;
                languageModel.AddPou(pou);
            }
        }
    }    
}
