/*
 * Walks the description tree of a complex input element and reports each variable expression found
 * in its leaf nodes to an input-variable checker. Initialize picks the checker once. Each
 * ProcessComplexInput call then stores the element and preprocessor in fields and starts the
 * visitor at the tree root. Structure, array, pointer, dynamic-array and visualization nodes only
 * recurse into their children. The real work happens in the basic-node visit, which filters on
 * node attributes, works out the expected type and passes the name on through ProcessVariable.
 */
using System;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisuGenerated.PluginAccess;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.VisuGenerated.Input
{
    /// <summary>
    /// Component to collect the input variables from ComplexInput elements.
    /// </summary>
    [TypeGuid("{B51654B2-DC08-4012-B5C8-411A6279ED9A}")]
    sealed internal class ComplexInputVariableCollector : IComplexInputVariableCollector, ITypeNodeVisitor
    {
        #region IComplexInputVariableCollector Members

        /// <summary>
        /// Initializes the component.
        /// </summary>
        /// <param name="inputVariablesChecker">
        /// Is used to add found variables.
        /// Can be <see langword="null"/>.
        /// </param>
        public void Initialize(IInputVariablesChecker inputVariablesChecker)
        {
            // The 'as' cast keeps the checker only if it implements IInputVariablesChecker2. A
            // null argument or an older checker leaves the field null, and ProcessVariable then
            // reports nothing.
            _inputVariablesChecker2 = inputVariablesChecker as IInputVariablesChecker2;
        }

        /// <summary>
        /// Collects variables from the complex input element.
        /// </summary>
        /// <param name="complexInput">
        /// Complex input element to check.
        /// </param>
        /// <param name="visualElement">
        /// Visual element corresponding to <paramref name="complexInput"/>.
        /// </param>
        /// <param name="variablePreprocessor">
        /// is used to preprocess the strings.
        /// </param>
        public void ProcessComplexInput(IComplexInput complexInput, IVisualisationElement visualElement, IVariablePreprocessor variablePreprocessor)
        {
            // These fields carry per-call context down to ProcessVariable deep inside the
            // traversal, so they must be set before Accept starts. Each call overwrites the values
            // left by the previous one.
            _visualElement = visualElement;
            _variablePreprocessor = variablePreprocessor;
            complexInput.DescriptionTree.Accept(this);
        }

        #endregion

        #region ITypeNodeVisitor Members

        /// <summary>
        /// Traverses the childs of a type node.
        /// </summary>
        /// <param name="typeNode"></param>
        void TraverseChilds(ITypeNode typeNode)
        {
            // The child count is read once before the loop, and each child is visited depth-first
            // by this same visitor.
            for (int i = 0, n = typeNode.ChildCount; i < n; ++i)
            {
                typeNode.GetChild(i).Accept(this);
            }
        }

        public void visit(IStructuredTypeNode node)
        {
            TraverseChilds(node);
        }

        public void visit(IArrayTypeNode node)
        {
            TraverseChilds(node);
        }

        public void visit(IPointerTypeNode node)
        {
            TraverseChilds(node);
        }

        public void visit(IBasicTypeNode node)
        {
            ITypeNode tnode = node;

            // Only leaves marked ExpressionAllowed are considered. A missing value, or one whose
            // text is empty, is skipped without reporting anything.
            if (tnode.Attributes.HasAttribute("ExpressionAllowed"))
            {
                if (node.Value != null)
                {
                    string varName = node.Value.ToString();
                    if (!String.IsNullOrEmpty(varName))
                    {
                        // Without an ExactType attribute the variable may have any type. With it,
                        // the attribute text is parsed as a type declaration and wrapped, and a
                        // failed parse passes a null type on.
                        IInputVariableType inputVariableType = InputVariableType.AnyType;
                        if (tnode.Attributes.HasAttribute("ExactType"))
                        {
                            string typeName = tnode.Attributes.GetAttributeValue("ExactType");
                            IParser2 parser = LanguageModelManagerAccess.CreateParser2(typeName);
                            ICompiledType ctype = parser.ParseTypeDeclaration();
                            if (ctype == null)
                            {
                                inputVariableType = null;	// type can not be lookedup --> the error is already displayed during parsing
                            }
                            else
                            {
                                inputVariableType = new InputVariableType(ctype);
                            }
                        }

                        ProcessVariable(varName, InputVariableFlags.InVisualizationAllowed, inputVariableType);
                    }
                }
            }
        }

        void ProcessVariable(string variable, InputVariableFlags flags, IInputVariableType type)
        {
            // The newer IInputVariablesChecker3 is preferred because its overload also receives
            // the flags. A checker that only implements version 2 gets the same call without them.
            if (_inputVariablesChecker2 != null)
            {
                IInputVariablesChecker3 checker = _inputVariablesChecker2 as IInputVariablesChecker3;
                if (checker != null)
                    checker.ProcessVariable(null, variable, flags, type, _visualElement, 0, 0, _variablePreprocessor);
                else
                    _inputVariablesChecker2.ProcessVariable(null, variable, type, _visualElement, 0, 0, _variablePreprocessor);
            };
        }

        public void visit(IDynamicArrayNode node)
        {
            TraverseChilds(node);
        }

        public void visit(IVisualizationNode node)
        {
            TraverseChilds(node);
        }

        #endregion

        #region Member
        IVisualisationElement _visualElement;
        IVariablePreprocessor _variablePreprocessor;
        IInputVariablesChecker2 _inputVariablesChecker2;
        #endregion
    }
}
