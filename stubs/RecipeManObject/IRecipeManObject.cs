// Part of the stand-in for the platform: the recipe manager and recipe definition objects (implemented by part 106).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.RecipeManObject
{
    public interface IRecipeManObject : IObject
    {
    }

    public interface IRecipeManObject2 : IRecipeManObject
    {
    }

    public interface IRecipeManObject3 : IRecipeManObject2
    {
        /// <summary>Whether the recipes are kept in the controller.</summary>
        bool RecipesInPlc { get; set; }
    }

    public interface IRecipe
    {
        string Name { get; }
    }

    public interface IRecipeVariable
    {
        string VariableName { get; set; }
    }

    public interface IRecipeDefinitionObject : IObject
    {
        IList<IRecipe> Recipes { get; }
    }

    public interface IRecipeDefinitionObject2 : IRecipeDefinitionObject
    {
        IList<IRecipeVariable> Variables { get; }

        IRecipe CreateRecipe(string stName);

        IRecipeVariable CreateVariable();

        IRecipeDefinitionOnlineAccess CreateOnlineAccess();
    }

    /// <summary>Reads and writes the recipes of a definition on the controller.</summary>
    public interface IRecipeDefinitionOnlineAccess : IDisposable
    {
        void ReadToRecipe(string stRecipe, int nTimeout, object callback);

        void WriteRecipe(string stRecipe, int nTimeout, bool bWait);
    }
}
