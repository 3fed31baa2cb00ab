/*
 * Factory that hands out the textual implementations of the code-generation helpers: blob
 * element-ID initialization, multiple-usage instances and dynamic instance lists.
 */
using System;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    /// <summary>
    /// Implements the ICodegenerationObjectFactory for textual languages
    /// </summary>
    internal class ObsoleteObjectFactory : ICodegenerationObjectFactory
    {
        /// <summary>
        /// Context fixed at construction and given to every MultipleUsageInstances_Textual;
        /// CreateDynamicInstancesList uses the context passed to it instead.
        /// </summary>
        private CodeGenContext _context;

        #region ctor

        internal ObsoleteObjectFactory(CodeGenContext context)
        {
            System.Diagnostics.Debug.Assert(context != null, "context != null");
            _context = context;
        }

        #endregion
        #region implementation of ICodegenerationObjectFactory

        public VisuBlobElemIdInitialization_Base CreateBlobElemIdInit(string varName)
        {
            return new VisuBlobElemIdInitialization_Textual(varName);
        }

        public MultipleUsageInstances_Base CreateMultipleUsageInstances(IUniqueNameProvider dynInsts)
        {
            return new MultipleUsageInstances_Textual(dynInsts, _context);
        }

        public DynamicInstancesList_Base CreateDynamicInstancesList(
            CodeGenContext cgContext,
            ComplexElementInitialization_Base complexElementInit)
        {
            return new DynamicInstancesList_Textual(cgContext, complexElementInit);
        }

        #endregion
    }
}
