using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
	/// <summary>
	/// <see cref="IAdditionalGeneration"/> for generating input initialisers for dynamic arrays.
	/// </summary>
	internal class InputTypeNodeInitialisationGenerator : IAdditionalGeneration
	{
		#region IAdditionalGeneration Members

		/// <summary>
		/// Class checks, whether a <see cref="ITypeNode"/> is an input to a dynamic array an constructs an initialiser for it.
		/// </summary>
		internal class InputTypeNodeFilter : ITypeNodeFilter
		{
			/// <summary>
			/// Acceptor for <see cref="ITypeNode"/>s.
			/// </summary>
			/// <param name="tn">The <see cref="ITypeNode"/> to check.</param>
			/// <returns>True, if the <see cref="ITypeNode"/> is an input to a dynamic array; otherwise false.</returns>
			public bool AcceptsTypeNode(ICurrentGenerationInfoProvider infoProv, ITypeNode tn)
			{
				// normal value input of a dynamic array: must be a basictypenode and 
				// either havea configured input or standard input handling
				IBasicTypeNode btn = tn as IBasicTypeNode;
				// Only basic nodes marked as inputs qualify. The element's input configuration
				// must also have a configured input or standard input handling.
				if ((btn != null) && Utilities.NodeHasOldAttribute(btn, CommonAttributes.MarkerInput, "Input"))
				{
					IInputConfiguration inputConfig = Utilities.GetInputConfiguration(infoProv.CurrentVisualElement, infoProv.CodeGenContext.DescriptionTrees);
					if (LanguageModelUtilities.HasConfiguredInputByInputConfiguration(inputConfig) || inputConfig.StandardInputhandling)
						return true;
				}
				return false;
			}
		}

		internal InputTypeNodeInitialisationGenerator()
		{
		}
		public string Generate(ICurrentGenerationInfoProvider infoProv, ITypeNode tn)
		{
			IBasicTypeNode node = tn as IBasicTypeNode;
			Debug.Assert(null != node);

			ITypeNodeExpressionGenerator generator = (ITypeNodeExpressionGenerator)ComponentManager.Singleton.CreateInstance(Guids.ExpressionGenerator);
			// The prefix qualifies the node expression with the element instance name.
			generator.Prefix = infoProv.CurrentInstanceName;
			generator.Node = node;
			string stExpr = generator.Expression;
			// Example: for the expression Elem1.pInput the result is "Elem1.pInput :=
			// ADR(GenInp);" followed by a line break.
			return String.Format("{0} := ADR({1});{2}", stExpr, "GenInp", Environment.NewLine);
		}

		public ITypeNodeFilter Filter
		{
			// Returns a new filter on each read. The filter holds no state.
			get { return new InputTypeNodeFilter(); }
		}

		#endregion
	}
}
