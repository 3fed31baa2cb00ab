/*
 * Describes a source position that refers either to a recipe or to a recipe variable. The setters
 * keep the two exclusive, because assigning one clears the other. The RecipeName flag and
 * RecipeValueNumber clear each other in the same way.
 */
using System;

namespace PELTELOR.ElreVia.RecipeManObject
{
    public class SourcePosition : ISourcePositionInfo
    {
        #region Fields
        private IRecipe _recipe;
        private IRecipeVariable _variable;
        private VariablePositionInfo _varInfo;
        private int _iRecipeValInd;
        /// <summary>
        /// A new instance starts with the flag false, value index 0 and both object references
        /// null.
        /// </summary>
        private bool _bRecipeName;
        #endregion // Fields
        #region Properties
        /// <inheritdoc />
        public VariablePositionInfo VariableDetails
        {
            get
            {
                return _varInfo;
            }
            set
            {
                _varInfo = value;
            }
        }

        /// <inheritdoc />
        public int RecipeValueNumber
        {
            get
            {
                return _iRecipeValInd;
            }
            set
            {
                // Example: after RecipeName = true the index is -1; setting RecipeValueNumber = 2
                // then turns RecipeName off, while setting -1 leaves the flag as it is.
                if (value != -1)
                {
                    _bRecipeName = false;
                }
                _iRecipeValInd = value;
            }
        }

        /// <inheritdoc />
        public IRecipeVariable Variable
        {
            get
            {
                return _variable;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // Clearing the recipe here lets SourcePositionHelperImpl, which checks Recipe
                // first, treat the info as a variable position.
                _recipe = null;
                _variable = value;
            }
        }

        /// <inheritdoc />
        public bool RecipeName
        {
            get
            {
                return _bRecipeName;
            }
            set
            {
                if (value)
                {
                    _iRecipeValInd = -1;
                }
                _bRecipeName = value;
            }
        }

        /// <inheritdoc />
        public IRecipe Recipe
        {
            get
            {
                return _recipe;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _variable = null;
                _recipe = value;
            }
        }
        #endregion // Properties
    }
}
