/*
 * Converts between numeric source positions and position infos for one recipe definition object,
 * using SourcePositionTool in both directions. CreateNewPositionInfo supplies the SourcePosition
 * objects that callers fill before asking for a position.
 */
using System;

namespace PELTELOR.ElreVia.RecipeManObject
{
    public class SourcePositionHelperImpl : ISourcePositionHelper
    {
        #region Fields
        private IRecipeDefinitionObject _rdo;
        #endregion // Fields

        #region c´tors
        public SourcePositionHelperImpl(IRecipeDefinitionObject rdo)
        {
            if (rdo == null)
            {
                throw new ArgumentNullException("rdo");
            }
            _rdo = rdo;
        }
        #endregion // c´tors

        #region Methods
        /// <inheritdoc />
        public ISourcePositionInfo GetPositionInfo(long lPosition)
        {
            // A new tool is built per call from the given number and resolves it against the
            // stored definition object.
            SourcePositionTool spt = new SourcePositionTool(lPosition);
            return spt.GetPositionInfo(_rdo);
        }

        /// <inheritdoc />
        public long GetSourcePosition(ISourcePositionInfo info)
        {
            // Starts with the invalid position, which is returned when neither Recipe nor Variable
            // is set; Recipe is checked first, and RecipeName then chooses between the name
            // position and a value position.
            long lPos = SourcePositionTool.InvalidPosition.Position;
            if (info.Recipe != null)
            {
                if (info.RecipeName)
                {
                    lPos = SourcePositionTool.CreateForRecipeName(info.Recipe).Position;
                }
                else
                {
                    lPos = SourcePositionTool.CreateForRecipe(info.Recipe, info.RecipeValueNumber).Position;
                }
            }
            else if (info.Variable != null)
            {
                lPos = SourcePositionTool.CreateForVariable(info.Variable, info.VariableDetails).Position;
            }
            return lPos;
        }

        /// <inheritdoc />
        public ISourcePositionInfo CreateNewPositionInfo()
        {
            return new SourcePosition();
        }
        #endregion // Methods
    }
}
