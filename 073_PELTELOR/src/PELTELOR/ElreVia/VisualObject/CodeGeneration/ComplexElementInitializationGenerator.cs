/*
 * Emits one assignment statement that initializes a basic type node from the complex initializer
 * supplied for the current visual element. The nested filter picks the type nodes that get this
 * treatment. Generate then builds the target expression from the current instance name and the
 * node, and assigns the initializer text to it.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// This generator handles the initializer-method of elements that implement the inrerface ComplexElementInitializationProvider
	/// </summary>
	class ComplexElementInitializationGenerator : IAdditionalGeneration
	{
		#region IAdditionalGeneration Members

		private static readonly FilterImpl s_Singleton = new FilterImpl();

        private class FilterImpl : ITypeNodeFilter
        {
            #region ITypeNodeFilter Members

            public bool AcceptsTypeNode(ICurrentGenerationInfoProvider infoProv, ITypeNode tn)
            {
                // Accepts only basic type nodes that carry the complex init provider marker,
                // checked under both the common and the local attribute name.
                return tn is IBasicTypeNode && Utilities.NodeHasOldAttribute(tn, CommonAttributes.ComplexElementInitProvider, Attributes.ComplexElementInitProvider);
            }

            #endregion
        }

        public string Generate(ICurrentGenerationInfoProvider infoProv, ITypeNode tn)
        {
            IBasicTypeNode btn = tn as IBasicTypeNode;
            Debug.Assert(btn != null);

            
            // get initialization from element
            string st = infoProv.DynamicInstances.GetComplexInitInstance(infoProv.CurrentVisualElement);
            // When the element supplies no initializer, no statement is produced, and an empty
            // string is returned rather than null.
            if (st == null)
                return string.Empty;


            // create name of variable
            ITypeNodeExpressionGenerator gen = (ITypeNodeExpressionGenerator)ComponentManager.Singleton.CreateInstance(Guids.ExpressionGenerator);
            gen.Prefix = infoProv.CurrentInstanceName;
            gen.Node = tn;
            string stVariable = gen.Expression;

            // For an expression A and initializer text B, the result is "A := B;" followed by a
            // line break.
            return string.Format("{0} := {1};{2}", stVariable, st, Environment.NewLine);
        }

        public ITypeNodeFilter Filter
		{
			get { return s_Singleton; }
		}

		#endregion
	}
}
