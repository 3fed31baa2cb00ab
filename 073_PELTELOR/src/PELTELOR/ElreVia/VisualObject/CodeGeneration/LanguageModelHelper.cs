/*
 * Builds expression and statement trees for the language model through an ILanguageModelBuilder3
 * held for the helper's lifetime. The constructor resolves the project by its handle and creates
 * the language model for the given application and object. All factory methods delegate to the
 * builder, and most pass null as the source position; only the message statements carry one.
 * CreateVarExpr is the leaf that most helpers build on. CreateObjectExpression chooses between a
 * plain variable, a single component access and full parsing. The call, assignment, dereference
 * and cast helpers then combine these pieces into larger nodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;


namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>
    /// This class is designed to simplify the creation of expressions and statements
    /// in the language model.
    /// It takes care of the tedious stuff that is common for the visualization, but
    /// differs between all other clients using the language model.
    /// </summary>
    public class LanguageModelHelper
    {
        /// <summary>
        /// Created once in the constructor and only handed out through the LanguageModel property;
        /// no helper method here reads it.
        /// </summary>
        private PELTELOR.ElreVia.Core.LanguageModel.ILanguageModel _languageModel;
        /// <summary>
        /// Every node this helper produces is created through this builder, so all results belong
        /// to the same builder instance.
        /// </summary>
        private PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelBuilder3 _builder;

        /// <summary>
        /// Constructor for client-Code package.
        /// Get the instance, vis. class from the engines languageModelBuilder over the EngineAcccess.
        /// </summary>
        /// <param name="lmBuilder"></param>
        /// <param name="application"></param>
        /// <param name="objectGuid"></param>
        public LanguageModelHelper(PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelBuilder3 lmBuilder, Guid application, Guid objectGuid, int projectHandle)
        {
            // Rejects a missing builder before the project lookup or model creation run.
            if (lmBuilder == null)
                throw new ArgumentNullException("lmBuilder");
            // The project is looked up through the global engine instance by the handle the caller
            // supplies.
            IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(projectHandle);
            Debug.Assert(project != null, "project != null");
            // Only library projects pass their Id on to the language model; any other project
            // passes an empty string.
            string project_id = project.Library ? project.Id : string.Empty;

            this._builder = lmBuilder;
            // The second identifier is always Guid.Empty here; only the application and object
            // GUIDs and the project id vary.
            this._languageModel = _builder.CreateLanguageModel(application, Guid.Empty, objectGuid, project_id);
        }
        
        #region Expressions and Statements

        internal PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelBuilder3 Builder
        {
            get
            {
                return _builder;
            }
        }
        internal PELTELOR.ElreVia.Core.LanguageModel.ILanguageModel LanguageModel
        {
            get
            {
                return _languageModel;
            }
        }

        /// <summary>
        /// Wraps a bare name as a variable expression with no position; most other helpers build on
        /// this.
        /// </summary>
        internal IVariableExpression2 CreateVarExpr(string var)
        {
            Debug.Assert(var != null, "var != null");
            return _builder.CreateVariableExpression(null, var);
        }

        internal IExpression CreateMethodCallExpression(IExpression objectExpr,
            string methodName,
            params IExpression[] arguments)
        {
            Debug.Assert(objectExpr != null, "objectExpr != null");
            Debug.Assert(methodName != null, "methodName != null");
            // The method name becomes a variable that is accessed as a component of objectExpr, as
            // in obj.Method. That access is then called with the positional arguments and an empty
            // list of named assignments.
            IExpression methodExpr = _builder.CreateCompoAccessExpression(null, objectExpr, CreateVarExpr(methodName));
            return _builder.CreateNonFormalCallExpression(null,
                methodExpr,
                null,
                null,
                arguments,
                new List<PELTELOR.ElreVia.Core.LanguageModel.IAssignmentExpression>());
        }

        /// <summary>
        /// Delegates to the IEnumerable overload with an empty array, giving a call with no
        /// arguments.
        /// </summary>
        internal IStatement CreateMethodCallStatement(IExpression objectExpr, string methodName)
        {
            Debug.Assert(objectExpr != null, "objectExpr != null");
            Debug.Assert(methodName != null, "methodName != null");
            return CreateMethodCallStatement(objectExpr, methodName, new IExpression[] { });
        }

        internal IStatement CreateMethodCallStatement(IExpression objectExpr, string methodName, IExpression optArgument)
        {
            Debug.Assert(objectExpr != null, "objectExpr != null");
            Debug.Assert(methodName != null, "methodName != null");
            List<IExpression> arguments = new List<IExpression>();
            // A null optArgument means no argument at all, so null is never passed on as a call
            // argument.
            if (optArgument != null)
                arguments.Add(optArgument);
            return CreateMethodCallStatement(objectExpr, methodName, arguments);
        }


        /// <summary>
        /// Statement counterpart of CreateMethodCallExpression: it builds the same obj.Method
        /// access but produces a call statement instead of an expression.
        /// </summary>
        internal IStatement CreateMethodCallStatement(IExpression objectExpr,
            string methodName,
            IEnumerable<PELTELOR.ElreVia.Core.LanguageModel.IExpression> arguments)
        {
            Debug.Assert(objectExpr != null, "objectExpr != null");
            Debug.Assert(methodName != null, "methodName != null");
            Debug.Assert(arguments != null, "arguments != null");
            IExpression methodExpr = _builder.CreateCompoAccessExpression(null, objectExpr, CreateVarExpr(methodName));
            return _builder.CreateNonFormalCallStatement(null,
                methodExpr,
                null,
                null,
                arguments,
                new List<IAssignmentExpression>());
        }

        /// <summary>
        /// The function name goes through CreateObjectExpression, so "f" becomes a variable and
        /// "ns.f" becomes a component access before it is used as the callee.
        /// </summary>
        internal IExpression CreateFunctionCallExpression(string functionName,
            params IExpression[] arguments)
        {
            Debug.Assert(functionName != null, "functionName != null");
            return _builder.CreateNonFormalCallExpression(null,
                CreateObjectExpression(functionName),
                null,
                null,
                arguments, new List<IAssignmentExpression>());
        }

        /// <summary>
        /// Same callee handling as CreateFunctionCallExpression, but the builder returns a call
        /// statement.
        /// </summary>
        internal IStatement CreateFunctionCallStatement(string functionName,
            params IExpression[] arguments)
        {
            Debug.Assert(functionName != null, "functionName != null");
            return _builder.CreateNonFormalCallStatement(null,
                CreateObjectExpression(functionName),
                null,
                null,
                arguments, new List<PELTELOR.ElreVia.Core.LanguageModel.IAssignmentExpression>());
        }

        /// <summary>
        /// Builds a has-attribute test on a POU reference whose name is resolved through
        /// CreateObjectExpression, so dotted names are accepted.
        /// </summary>
        internal IExpression CreatePouHasAttribute(string pouname, string attribute)
        {
            Debug.Assert(pouname != null, "pouname != null");
            Debug.Assert(attribute != null, "attribute != null");
            return _builder.CreateHasAttributeExpression(null,
                _builder.CreatePouReference(null, CreateObjectExpression(pouname)),
                attribute);
        }

        /// <summary>
        /// Builds a defined test over a reference to the compiler define with the given name.
        /// </summary>
        internal IExpression CreateCompilerDefineDefined(string define)
        {
            Debug.Assert(define != null, "define != null");
            return _builder.CreateDefinedExpression(null, _builder.CreateDefineReference(null, define));
        }

        /// <summary>
        /// Each read creates a new literal node; the value is passed as a long, like all integer
        /// literals in this helper.
        /// </summary>
        internal IExpression Value_0_Literal
        {
            get
            {
                return _builder.CreateLiteralExpression(null, 0L);
            }
        }

        internal IExpression Value_1_Literal
        {
            get
            {
                return _builder.CreateLiteralExpression(null, 1L);
            }
        }

        /// <summary>
        /// Formats: 
        ///  aHsShapes.shapeList["Element1"].aHsShapeBase[0].ShapeMatrixUpdateRequired
        ///  instance.field
        ///  LayoutParameters (with null as Elementname)
        ///  aHsShapes
        /// 
        ///    first name-dynamic, second name-dynamic
        /// </summary>
        /// <param name="instPath"></param>
        /// <returns></returns>
        internal IExpression CreateObjectExpression(string instPath)
        {
            // The number of dots selects the form. "aHsShapes" has 0 and becomes a variable, and
            // "instance.field" has 1 and becomes a component access. Anything with two or more
            // dots goes to the parser. A dot-free string containing brackets, such as "arr[0]",
            // still becomes a single variable expression.
            Debug.Assert(instPath != null, "instPath != null");
            switch (CountCharsInString(instPath, '.'))
            {
                case 0:     //shape
                    return CreateVarExpr(instPath);
                case 1:     //instance.field
                    string[] tokens = instPath.Split('.');
                    // Exactly one dot always splits into two tokens, even when a side is empty, as
                    // with "a." giving "a" and "".
                    Debug.Assert(tokens.Length == 2, "tokens.Length == 2");
                    return _builder.CreateCompoAccessExpression(null, CreateVarExpr(tokens[0]), CreateVarExpr(tokens[1]));
                default:    //anything else
                    return _builder.ParseExpression(instPath, true);
            }
        }

        /// <summary>
        /// Counts occurrences by repeatedly searching just past the last hit. For "a.b.c", IndexOf
        /// gives 1, so pos becomes 2; then 3, so pos becomes 4; then -1, so pos becomes 0 and the
        /// loop stops with 2. A string with no match returns 0.
        /// </summary>
        private int CountCharsInString(string st, char c)
        {
            Debug.Assert(st != null, "st != null");
            int occ = 0, pos = 0;
            // Adding 1 to IndexOf both advances past the found character and turns the -1 "not
            // found" result into 0, which ends the loop.
            while ((pos = st.IndexOf(c, pos) + 1) != 0)
                occ++;
            return occ;
        }


        /// <summary>
        /// creates superobject reference
        /// </summary>
        /// <returns></returns>
        internal IExpression CreateSuperDeref()
        {
            // Builds the super expression and wraps it in a dereference, as SUPER^.
            PELTELOR.ElreVia.Core.LanguageModel.IExpression super = _builder.CreateSuperExpression(null);
            return _builder.CreateDeRefAccessExpression(null, super);
        }

        /// <summary>
        /// creates an array access with literal
        /// </summary>
        /// <param name="array"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        internal IExpression CreateLiteralArrayAccess(string array, int index)
        {
            Debug.Assert(array != null, "array != null");
            // The int index is widened to long to match the other integer literals, as in arr[3].
            IExpression lit = _builder.CreateLiteralExpression(null, (long)index);
            IExpression var = CreateVarExpr(array);
            return _builder.CreateIndexAccessExpression(null, var, lit);
        }

        /// <summary>
        /// creates an array access with a variable
        /// </summary>
        /// <param name="array"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        internal IExpression CreateVariableArrayAccess(string array, string index)
        {
            Debug.Assert(array != null, "array != null");
            // The index is a named variable, giving a form like arr[i].
            IExpression idx = CreateVarExpr(index);
            IExpression var = CreateVarExpr(array);
            return _builder.CreateIndexAccessExpression(null, var, idx);
        }

        internal IStatement CreateMessageStatement(string msg, Severity sev, VisualSourcePosition pos, bool showCompileOnly)
        {
            Debug.Assert(msg != null, "msg != null");
            #region get ExprementPos (with Position) from the exprement
            // A null VisualSourcePosition yields a null exprement position, so the statement and
            // message are created without a position.
            IExprementPosition expPos = pos == null ? null : _builder.CreateExprementPosition(pos.Position);
            #endregion
            // An empty statement is created to carry the message. It is passed to
            // CreateCompilerMessage with the same position and then returned so callers can insert
            // it like any other statement.
            PELTELOR.ElreVia.Core.LanguageModel.IStatement exprement = _builder.CreateEmptyStatement(expPos);
            // showCompileOnly selects CompileOnly; otherwise the message uses CompileAndOnline.
            // The value CreateCompilerMessage returns is not used.
            _builder.CreateCompilerMessage(expPos, exprement, msg, sev,
                                           showCompileOnly ? ShowAttribute.CompileOnly : ShowAttribute.CompileAndOnline);
            return exprement;
        }

        internal IStatement CreateMessageStatement(string msg, Severity sev, bool showCompileOnly)
        {
            Debug.Assert(msg != null, "msg != null");
            // Delegates to the VisualSourcePosition overload with null, so the message carries no
            // position.
            return CreateMessageStatement(msg, sev, (VisualSourcePosition)null, showCompileOnly);
        }
        internal IStatement CreateMessageStatement(string msg, Severity sev, long position, bool showCompileOnly)
        {
            Debug.Assert(msg != null, "msg != null");
            #region get ExprementPos (with Position) from the exprement
            // Unlike the VisualSourcePosition overload, this one always creates a position, built
            // from the raw long value.
            IExprementPosition expPos = _builder.CreateExprementPosition(position);
            #endregion
            PELTELOR.ElreVia.Core.LanguageModel.IStatement exprement = _builder.CreateEmptyStatement(expPos);
            _builder.CreateCompilerMessage(expPos, exprement, msg, sev,
                                           showCompileOnly ? ShowAttribute.CompileOnly : ShowAttribute.CompileAndOnline);
            return exprement;
        }

        /// <summary>
        /// creates a sequence statement containing the given statements.
        /// </summary>
        /// <param name="statements"></param>
        /// <returns></returns>
        internal ISequenceStatement2 CreateSequenceStatement(params IStatement[] statements)
        {
            // The params array is copied into a list, the form the builder takes; an empty call
            // yields an empty sequence.
            List<PELTELOR.ElreVia.Core.LanguageModel.IStatement>
                 sta = new List<PELTELOR.ElreVia.Core.LanguageModel.IStatement>(statements);
            return _builder.CreateSequenceStatement(null, sta);
        }

        /// <summary>
        /// Duplicates an IExprement.
        /// </summary>
        /// <param name="exprement"></param>
        /// <returns></returns>
        internal T Duplicate<T>(T exprement) where T : IExprement
        {
            Debug.Assert(exprement != null, "exprement != null");
            // The copy is cast back to T. If the builder returned a different exprement type, this
            // cast throws InvalidCastException.
            return (T)_builder.DuplicateExprement(exprement);
        }

        #region switch/case statements

        /// <summary>
        /// Builds a case with one label holding a single integer literal, e.g. caseNr 2 gives the
        /// label 2 controlling the given sequence.
        /// </summary>
        internal ICase CreateSingleIntegralCase(int caseNr, ISequenceStatement2 controlledStatements)
        {
            Debug.Assert(controlledStatements != null, "controlledStatements != null");
            List<IExpression> caseExprs = new List<IExpression>();
            caseExprs.Add(_builder.CreateLiteralExpression(null, (long)caseNr));
            ICaseLabelStatement caseLabel = _builder.CreateCaseLabelStatement(null, caseExprs);
            return _builder.CreateCase(caseLabel, controlledStatements);
        }
        #endregion
        #region String casting

        /// <summary>
        /// Creates a conversion expression to a string.
        /// If the given <paramref name="baseExpr"/> is an integer or bit literal
        /// with the value 0 or 1, it is converted to BOOL first.
        /// </summary>
        /// <param name="baseExpr"></param>
        /// <returns></returns>
        internal PELTELOR.ElreVia.Core.LanguageModel.IExpression CreateAnyToStringCast(PELTELOR.ElreVia.Core.LanguageModel.IExpression baseExpr)
        {
            // For example, an integer literal 1 is first wrapped in the Bool/Int conversion and
            // then in the Any-to-String conversion. An integer literal 5, or any non-literal
            // expression, gets only the outer string conversion.
            Debug.Assert(baseExpr != null, "baseExpr != null");
            PELTELOR.ElreVia.Core.LanguageModel.ILiteralExpression lit = baseExpr as PELTELOR.ElreVia.Core.LanguageModel.ILiteralExpression;
            // Non-literal expressions give null here and skip the special case entirely.
            PELTELOR.ElreVia.Core.LanguageModel.ILiteralValue tmpLit = lit == null ? null : lit.LiteralValue;
            if (tmpLit != null)
            {
                if (tmpLit.KindOf == PELTELOR.ElreVia.Core.LanguageModel.KindOfLiteral.RKT_INTEGER ||
                    tmpLit.KindOf == PELTELOR.ElreVia.Core.LanguageModel.KindOfLiteral.RKT_BIT)
                {
                    // Only the values 0 and 1 qualify; any other integer or bit value is converted
                    // to string directly.
                    if (lit.LongValue == 0 || lit.LongValue == 1)
                    {
                        // Wraps the literal in a conversion built with the Bool and Int type
                        // classes before the outer string conversion is applied.
                        baseExpr = _builder.CreateConversionExpression(null, TypeClass.Bool, TypeClass.Int, baseExpr);
                    }
                }
            }
            return _builder.CreateConversionExpression(null, TypeClass.Any, TypeClass.String, baseExpr);
        }
        #endregion

        internal IStatement CreateAddressAssignStatment(IExpression lvalue, IExpression rvalue, bool duplicate)
        {
            Debug.Assert(lvalue != null, "lvalue != null");
            Debug.Assert(rvalue != null, "rvalue != null");
            // When duplicate is true, copies of both operands are used, so the caller's original
            // nodes are not placed into this statement.
            if (duplicate)
            {
                lvalue = Duplicate(lvalue);
                rvalue = Duplicate(rvalue);
            }
            // Applies the ADR operator to the right side, giving lvalue := ADR(rvalue).
            IExpression opExpr = _builder.CreateOperatorExpression(null, PELTELOR.ElreVia.Core.LanguageModel.Operator.ADR, rvalue);
            // Produces an assignment statement, whereas the component-assignment helpers wrap an
            // assignment expression in an expression statement.
            return _builder.CreateAssignmentStatement(null, lvalue, opExpr);
        }

        /// <summary>
        /// Shorthand for left.right op var, where the right side is a named variable.
        /// </summary>
        internal IStatement CreateAssignStatementVar2Compo(string lvalueLeftCompo, string lvalueRightCompo, string rvalueVar, PELTELOR.ElreVia.Core.LanguageModel.Operator assignOp)
        {
            Debug.Assert(lvalueLeftCompo != null, "lvalueLeftCompo != null");
            Debug.Assert(lvalueRightCompo != null, "lvalueRightCompo != null");
            Debug.Assert(rvalueVar != null, "rvalueVar != null");
            return CreateAssignStatementExpr2Compo(lvalueLeftCompo, lvalueRightCompo, CreateVarExpr(rvalueVar), assignOp);
        }

        /// <summary>
        /// Same as the variable form, but the right side is a ready-made literal.
        /// </summary>
        internal IStatement CreateAssignStatementLiteral2Compo(string lvalueLeftCompo, string lvalueRightCompo, PELTELOR.ElreVia.Core.LanguageModel.ILiteralExpression rvalueliteral, PELTELOR.ElreVia.Core.LanguageModel.Operator assignOp)
        {
            Debug.Assert(lvalueLeftCompo != null, "lvalueLeftCompo != null");
            Debug.Assert(lvalueRightCompo != null, "lvalueRightCompo != null");
            Debug.Assert(rvalueliteral != null, "rvalueliteral != null");
            return CreateAssignStatementExpr2Compo(lvalueLeftCompo, lvalueRightCompo, rvalueliteral, assignOp);
        }

        /// <summary>
        /// The left side is always exactly one component access, left.right. assignOp is passed to
        /// the builder to choose the assignment operator. The assignment is built as an expression
        /// and then wrapped in an expression statement.
        /// </summary>
        internal IStatement CreateAssignStatementExpr2Compo(string lvalueLeftCompo, string lvalueRightCompo, PELTELOR.ElreVia.Core.LanguageModel.IExpression rvalue, PELTELOR.ElreVia.Core.LanguageModel.Operator assignOp)
        {
            Debug.Assert(lvalueLeftCompo != null, "lvalueLeftCompo != null");
            Debug.Assert(lvalueRightCompo != null, "lvalueRightCompo != null");
            Debug.Assert(rvalue != null, "rvalue != null");
            IExpression lvalueComponentAccess = _builder.CreateCompoAccessExpression(null, CreateVarExpr(lvalueLeftCompo), CreateVarExpr(lvalueRightCompo));
            IExpression assignExpression = _builder.CreateAssignmentExpression(null, lvalueComponentAccess, rvalue, assignOp);
            return _builder.CreateExpressionStatement(assignExpression);
        }

        /// <summary>
        /// Converts the component name to a variable and delegates, giving lvalue^.rightCompo.
        /// </summary>
        internal PELTELOR.ElreVia.Core.LanguageModel.IExpression CreateDerefCompo(PELTELOR.ElreVia.Core.LanguageModel.IExpression lvalue, string rightCompo)
        {
            Debug.Assert(lvalue != null, "lvalue != null");
            Debug.Assert(rightCompo != null, "rightCompo != null");
            return CreateDerefCompo(lvalue, CreateVarExpr(rightCompo));
        }
        internal PELTELOR.ElreVia.Core.LanguageModel.IExpression CreateDerefCompo(PELTELOR.ElreVia.Core.LanguageModel.IExpression lvalue, IVariableExpression2 rightCompo)
        {
            Debug.Assert(lvalue != null, "lvalue != null");
            Debug.Assert(rightCompo != null, "rightCompo != null");
            // Dereferences lvalue first and then accesses the component, so a pointer p and
            // component x give p^.x.
            return _builder.CreateCompoAccessExpression(null, _builder.CreateDeRefAccessExpression(null, lvalue), rightCompo);
        }

        /// <summary>
        /// Builds THIS^ as a fresh node on every read, so each use gets its own instance.
        /// </summary>
        internal IExpression ThisDeref
        {
            get
            {
                return _builder.CreateDeRefAccessExpression(null, _builder.CreateThisExpression(null));
            }
        }

        #region bool Literals

        /// <summary>
        /// returns an IEC Boolean true literal
        /// </summary>
        public PELTELOR.ElreVia.Core.LanguageModel.IExpression Value_TRUE_Literal
        {
            get
            {
                // Builds a Boolean literal from the .NET bool value; each read creates a new node.
                return _builder.CreateLiteralExpression(null, true);
            }
        }

        /// <summary>
        /// returns an IEC Boolean false literal
        /// </summary>
        public PELTELOR.ElreVia.Core.LanguageModel.IExpression Value_FALSE_Literal
        {
            get
            {
                // Same as Value_TRUE_Literal, with false.
                return _builder.CreateLiteralExpression(null, false);
            }
        }
        #endregion
        #endregion
    }
}
