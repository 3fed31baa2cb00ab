using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.UnitConversionEditor.Common
{
	/// <summary>
	/// The input assistant and IntelliSense categories of the editor's expression fields (factor,
	/// offset, condition variables): the variables for the input assistant; the variables, POUs, ST
	/// keywords and conversions for IntelliSense.
	/// </summary>
	internal static class InputAssistantHelper
	{
		private static readonly Guid VARIABLES = new Guid("{F769CD81-01CE-4a23-B68F-9DA743F87FD5}");
		private static readonly Guid POUS = new Guid("{D21A3FC9-711A-4446-BC4F-AFDB13D4D084}");
		private static readonly Guid ST_IMPLEMENTATION_KEYWORD = new Guid("{8CE8AE5C-8702-49e1-B826-77E806A95C31}");
		private static readonly Guid CONVERSIONS = new Guid("{8B56A3E9-657D-4547-831F-FD3F143D9031}");

		internal static IInputAssistantCategory[] NumericLimitExpressionInputAssistant
		{
			get
			{
				List<IInputAssistantCategory> categories = new List<IInputAssistantCategory>();
				AddCategory(categories, VARIABLES);
				return categories.ToArray();
			}
		}

		internal static IInputAssistantCategory[] NumericLimitExpressionIntelliSense
		{
			get
			{
				List<IInputAssistantCategory> categories = new List<IInputAssistantCategory>();
				AddCategory(categories, VARIABLES);
				AddCategory(categories, POUS);
				AddCategory(categories, ST_IMPLEMENTATION_KEYWORD);
				AddCategory(categories, CONVERSIONS);
				return categories.ToArray();
			}
		}

		/// <summary>
		/// A category that is not loaded is left out.
		/// </summary>
		private static void AddCategory(List<IInputAssistantCategory> categories, Guid guid)
		{
			IInputAssistantCategory category = null;
			try
			{
				category = ComponentManager.Singleton.CreateInstance(guid) as IInputAssistantCategory;
			}
			catch (TypeNotFoundException)
			{
			}
			if (category != null)
				categories.Add(category);
		}
	}
}
