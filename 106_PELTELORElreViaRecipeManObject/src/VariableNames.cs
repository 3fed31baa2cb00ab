using System;


namespace PELTELOR.ElreVia.RecipeManObject
{
	/// <summary>
	/// Holds only constant names of variables and struct members. Being abstract, the class itself
	/// cannot be instantiated.
	/// </summary>
	public abstract class VariableNames
	{

		// Name of array that stores all recipe/definition instances
		public const String DefinitionArray = "g__RecipeDefinitions";
		public const String DefinitionInterfaceArray = "g__IRecipeDefs";
		public const String RecipeDataArray = "g__RecipeDefs";
		public const String RecipeDefinitionNameVar = "_stName";
		// Name of variable containing recipe description
		public const String RecipeDescription = "_recDesc";
		public const String RecipeDescriptionInternal = "_internalRecDesc";

		// Names of RecipeDescription struct members
		public const String RecipeDescriptionDataPtr = "data.pData";
		/// <summary>
		/// These are dotted member paths inside the recipe description struct, so each names a
		/// member of a member rather than a top-level variable.
		/// </summary>
		public const String RecipeDescriptionDataCount = "data.iDataCount";

		public const String RecipeDescriptionDescDataPtr = "descData.pData";
		public const String RecipeDescriptionDescDataCount = "descData.iCount";

		// Name of global instance for Persistency helper
		public const String PersistencyHelperInstance = "g__RecipePersistencyHelper";
		public const String PersistencyHelperTempInterface = "g__tempPersistencyHelperInterface";
		public const String PersistencyPointerMember = "_ppersistencyHelper";

		// Name of instances for generated POU for implicit indices
		public const String RecipeManagerInst = "g__RecipeManager__inst";
		public const String RecipeFactoryInst = "g__RecipeFactory__inst";

		// names of variables manipulated by Visualisation
		public const String RecipeManager = "g_RecipeManager";
		public const String RecipeFactory = "g_RecipeFactory";
		public const String VisuRecipeCommands = "g_VisuRecipeCommands";

		// Name of variable in info struct
		public const String RecipeVariableValue = "value";
		public const String RecipeVariableDescriptions = "g__RecipeVariableDescriptions";
	}
}
