using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using System.Diagnostics;

namespace PELTELOR.ElreVia.RecipeManObject
{
    ///<summary>This helper class provides access to some of the
    /// components of an RecipeDefinitionObject.</summary>
    /// <seealso cref="IRecipeDefinitionObject"/>
    internal class RecipeDefinitionAccessHelper
    {
        #region Helper methods
        /// <summary>container of all recipes</summary>
        private IRecipeList2 m_recipes;
        /// <summary>container of all variables</summary>
        private IRecipeVariableList2 m_variables;
        /// <summary>Handle to the project that contains this recipe definition</summary>
        private Int32 m_nProjectHandle;
        /// <summary>the guid of the recipe object this was constructed with</summary>
        private Guid m_objectGuid;

        /// <summary>Convenience ctor that calls GetObjectToRead and initializes from the object read</summary>
        /// <param name="nProjectHandle">The handle of the current project</param>
        /// <param name="gdRecipeDefinition">The guid to the recipe object</param>
        public RecipeDefinitionAccessHelper(int nProjectHandle, Guid gdRecipeDefinition)
        {
            // The object is opened only for reading; the cast throws InvalidCastException if it is
            // not a recipe definition.
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, gdRecipeDefinition);
            Initialize((IRecipeDefinitionObject)mo.Object);
        }

        /// <summary>
        /// Constructor that receives the recipedefinitionobject and initializes the object 
        /// </summary>
        /// <param name="rdo">The object to intialize from</param>
        /// <exception cref="ArgumentNullException">rdo may not be null</exception>
        public RecipeDefinitionAccessHelper(IRecipeDefinitionObject rdo)
        {
            if (rdo == null) throw new ArgumentNullException("rdo");

            Initialize(rdo);
        }

        /// <summary>
        /// Initializes this object contents from rdo
        /// </summary>
        /// <param name="rdo">The object to pull the variables from</param>
        void Initialize(IRecipeDefinitionObject rdo)
        {
            Debug.Assert(rdo != null, "rdo != null");
            Debug.Assert(rdo.MetaObject != null, "rdo.MetaObject != null");

            // These casts assume the lists also implement the version-2 interfaces; otherwise
            // construction throws InvalidCastException.
            m_recipes = (IRecipeList2)rdo.Recipes;
            m_variables = (IRecipeVariableList2)rdo.Variables;
            // Handle and guid are kept so AssignRecipeValuesWithoutEditor can open the same object
            // again for modification.
            m_nProjectHandle = rdo.MetaObject.ProjectHandle;
            m_objectGuid = rdo.MetaObject.ObjectGuid;
        }

        #endregion helper methods

        /// <summary>
        /// Returns the recipes
        /// </summary>
        internal IRecipeList2 Recipes
        {
            get { return m_recipes; }
        }

        /// <summary>
        /// Convenience method for finding a recipe by its id
        /// </summary>
        /// <param name="iId">The id to search for</param>
        /// <returns>The recipe that was found, if none was found null</returns>
        internal IRecipe2 FindRecipeId(Int32 iId)
        {
            return m_recipes.GetRecipeById(iId);
        }

        /// <summary>
        /// Convenience method that returns the index of a vars id
        /// </summary>
        /// <param name="iId">The variable id to look for</param>
        /// <returns>The index, -1 if none was found</returns>
        internal Int32 GetVariableIndexById(Int32 iId)
        {
            IRecipeVariable3 foundVar = m_variables.GetVariableById(iId);
            if (foundVar == null) return -1;

            // This index is used directly as the index into each recipe's RecipeValues.
            return m_variables.IndexOf(foundVar);
        }

        /// <summary>
        /// This method locates a recipe by its name
        /// </summary>
        /// <param name="stRecipeName">The name to search for</param>
        /// <returns>the recipe with that name, null if none was found</returns>
        internal IRecipe2 FindRecipeByName(string stRecipeName)
        {
            Debug.Assert(stRecipeName != null, "stRecipeName != null");

            // Linear, case-sensitive scan; with duplicate names the first recipe in list order is
            // returned.
            for (int i = 0; i < m_recipes.Count; i++)
            {
                if (m_recipes[i].Name == stRecipeName)
                    return (IRecipe2)m_recipes[i];
            }
            return null;
        }

        /// <summary>
        /// This method assigns values out of a dictionary to recipevalues in the rdo
        /// </summary>
        /// <param name="recipe">The recipe to assign the values to</param>
        /// <param name="dictVarId2Value">A dictionary containing the variable id of the rdo variable
        /// to assign the value mapped to the variable id</param>
        /// <exception cref="Exception">Gets thrown if the recipe or one variable couldn't be
        /// found</exception>
        /// <exception cref="ArgumentNullException">recipe and dictVarId2Value may not be null</exception>
        internal void AssignRecipeValuesWithoutEditor(IRecipe2 recipe, Dictionary<int, string> dictVarId2Value)
        {
            Debug.Assert(recipe != null, "recipe != null");
            if (recipe == null) throw new ArgumentNullException("reicpe");

            Debug.Assert(dictVarId2Value != null, "dictVarId2Value != null");
            if (dictVarId2Value == null) throw new ArgumentNullException("dictVarId2Value");

            IMetaObject metaObject = null;
            bool bSuccess = false;

            try
            {
                // Changes go to the object opened for modification, not to m_recipes; the passed
                // recipe only supplies its Id.
                metaObject = SystemInstances.ObjectMgr.GetObjectToModify(m_nProjectHandle, m_objectGuid);

                IRecipeDefinitionObject rdo = (IRecipeDefinitionObject)metaObject.Object;
                // A new helper over the modifiable object makes the recipe and variable indexes
                // refer to that object.
                RecipeDefinitionAccessHelper rdoAccessHelper = new RecipeDefinitionAccessHelper(rdo);

                IRecipe sameRec = rdoAccessHelper.FindRecipeId(recipe.Id);

                if (sameRec == null) throw new Exception(string.Format(Strings.RecipeNotFound_Error, recipe.Name));

                foreach (KeyValuePair<int, string> pair in dictVarId2Value)
                {
                    int iIdx = rdoAccessHelper.GetVariableIndexById(pair.Key);
                    // Values assigned before this throw stay in the object, which the finally
                    // block hands back with bSuccess false.
                    if (iIdx < 0) throw new Exception(Strings.VariableNotFound_Error);

                    // An empty dictionary assigns nothing, but the object is still handed back
                    // with bSuccess true.
                    sameRec.RecipeValues[iIdx].Value = pair.Value;
                }
                bSuccess = true;
            }
            finally
            {
                // metaObject is null only if GetObjectToModify threw; otherwise it is always
                // handed back, even after an exception.
                if (metaObject != null)
                    SystemInstances.ObjectMgr.SetObject(metaObject, bSuccess, null);
            }
        }
    }
}
