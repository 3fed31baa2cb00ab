using System;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// This interface offers entries in the Environment.xml
    /// for recipes.
    /// </summary>
    public interface ILibraryIdentifiers
    {
        #region Constants

        /// <summary>
        /// Identifier for IRecipeManager.
        /// </summary>
        string IRecipeManager { get; }

        /// <summary>
        /// Identifier for IRecipeFactory.
        /// </summary>
        string IRecipeFactory { get; }

        /// <summary>
        /// Identifier for IRecipe.
        /// </summary>
        string IRecipe { get; }

        /// <summary>
        /// Identifier for IRecipeDefinition.
        /// </summary>
        string IRecipeDefinition { get; }

        /// <summary>
        /// Identifier for IRecipeSelection.
        /// </summary>
        string IRecipeSelection { get; }

        /// <summary>
        /// Identifier for IPersistentRecipeHelper.
        /// </summary>
        string IPersistentRecipeHelper { get; }

        /// <summary>
        /// Identifier for RecipeManager.
        /// </summary>
        string RecipeManager { get; }

        /// <summary>
        /// Identifier for RecipeCollection.
        /// </summary>
        string RecipeCollection { get; }

        /// <summary>
        /// Identifier for RecipeDescription.
        /// </summary>
        string RecipeDescription { get; }

        /// <summary>
        /// Identifier for RecipeVariableDescription.
        /// </summary>
        string RecipeVariableDescription { get; }

        /// <summary>
        /// Identifier for RecipeDefinition.
        /// </summary>
        string RecipeDefinition { get; }

        /// <summary>
        /// Identifier for RecipeRemoteVariable.
        /// </summary>
        string RecipeRemoteVariable { get; }

        /// <summary>
        /// Identifier for RecipeRemoteVariables.
        /// </summary>
        string RecipeRemoteVariables { get; }

        /// <summary>
        /// Identifier for RecipeDoDataServerExchange.
        /// </summary>
        string RecipeDoDataServerExchange { get; }

        /// <summary>
        /// Identifier for TxtManyFilesPersistantRecipeHelper.
        /// </summary>
        string TxtManyFilesPersistantRecipeHelper { get; }

        /// <summary>
        /// Identifier for BinaryManyFilesPersistantRecipeHelper.
        /// </summary>
        string BinaryManyFilesPersistantRecipeHelper { get; }

        /// <summary>
        /// Identifier for RecipeDataValue.
        /// </summary>
        string RecipeDataValue { get; }

        /// <summary>
        /// Identifier for IEC_DataType.
        /// </summary>
        string IEC_DataType { get; }

        /// <summary>
        /// Identifier for Visu_RecipeCommands.
        /// </summary>
        string Visu_RecipeCommands { get; }

        /// <summary>
        /// Identifier for RecipePStrnCpy.
        /// </summary>
        string RecipePStrnCpy { get; }

        #endregion

        #region Globals

        /// <summary>
        /// Identifier for G_RecipeFactory.
        /// </summary>
        string G_RecipeFactory { get; }

        /// <summary>
        /// Identifier for G_RecipeManager.
        /// </summary>
        string G_RecipeManager { get; }

        /// <summary>
        /// Identifier for G_RecipeManagerHelp.
        /// </summary>
        string G_RecipeManagerHelp { get; }

        /// <summary>
        /// Identifier for G_RecipeManagerDataServerReference.
        /// </summary>
        string G_RecipeManagerDataServerReference { get; }

        /// <summary>
        /// Identifier for G_RecipeStore.
        /// </summary>
        string G_RecipeStore { get; }

        #endregion

        #region Version numbers

        /// <summary>
        /// Identifier for the version of the RecipeManager library at least 3.2.0.0
        /// </summary>
        string RecipeManager_Version_AtLeast_3_2_0_0 { get; }

        /// <summary>
        /// Identifier for the version of the RecipeManager library at least 3.2.0.1
        /// Lead to a change in the Migrators
        /// </summary>
        string RecipeManager_Version_AtLeast_3_2_0_1 { get; }

        /// <summary>
        /// Identifier for the version of the RecipeManager library at least 3.2.0.2
        /// Lead to a change in Recipe.AssignValues
        /// </summary>
        string RecipeManager_Version_AtLeast_3_2_0_2 { get; }

        /// <summary>
        /// Identifier for the version of the RecipeManager library at least 3.3.0.0
        /// Lead to Symbolic data access
        /// </summary>
        string RecipeManager_Version_AtLeast_3_3_0_0 { get; }

        /// <summary>
        /// Identifier for the version of the RecipeManager library at least 3.3.0.10
        /// Added functionality to be able to synchronize the data itself to a file
        /// </summary>
        string RecipeManager_Version_AtLeast_3_3_0_10 { get; }

        /// <summary>
        /// Identifier for the version of the RecipeManager library at least 3.3.0.20
        /// added support to either use the recipes buffered in the plc or not
        /// </summary>
        string RecipeManager_Version_AtLeast_3_3_0_20 { get; }

        #endregion
    }
}
