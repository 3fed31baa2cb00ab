/*
 * Builds the set of five input assistant categories used for expressions: variables, POUs,
 * instance calls, ST implementation keywords and conversions. Each one is created through the
 * component manager from its category GUID. The variables category is given a callback that
 * rejects library variables and variables that carry the property attribute.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
	internal abstract class CommonInputAssistantCategories
	{
		/// <summary> callback for confirming selections of variables in variables category</summary>		
		private static bool OnVariableInputAssistantCallback(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
		{
			// Acceptance starts as true. Each of the two checks below can only turn it off, so a
			// variable is accepted only when it is neither a library variable nor a property.
			bool bVar = true;

			if (variable.GetFlag(VarFlag.Lib) == true)
				bVar = false;

			//Property
			if(variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
				bVar = false;

			return bVar;;
		}
		/// <summary>
		/// Get all categories that can occur in expressions
		/// </summary>
		public static IInputAssistantCategory[] ExpressionCategories
		{
			// Every read builds a new array and calls CreateInstance again for each of the five
			// slots, and it wires the variable filter again.
			get
			{
				IInputAssistantCategory[] inputAssistantCategoryExpression = new IInputAssistantCategory[5];

				IVariablesInputAssistantCategory vars = (IVariablesInputAssistantCategory)ComponentManager.Singleton.CreateInstance(InputAssistantCategoryGuids.Variables);
				// Without this callback, the variables category would also offer library variables
				// and properties.
				vars.CallbackVariable = new AcceptVariableEventHandler(OnVariableInputAssistantCallback);
				inputAssistantCategoryExpression[0] = vars;
				inputAssistantCategoryExpression[1] = (IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(InputAssistantCategoryGuids.Pous);
				inputAssistantCategoryExpression[2] = (IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(InputAssistantCategoryGuids.InstanceCalls);
				inputAssistantCategoryExpression[3] = (IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(InputAssistantCategoryGuids.STImplementationKeywords);
				inputAssistantCategoryExpression[4] = (IInputAssistantCategory)ComponentManager.Singleton.CreateInstance(InputAssistantCategoryGuids.Conversions);

				return inputAssistantCategoryExpression;
			}
		}
	}
}
