// The object factory of the code generation through the language model builder (the counterpart of
// ObsoleteObjectFactory for the textual generation); the class was missing from the source.
using System;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    internal class ObjectFactory : ICodegenerationObjectFactory
    {
        private CodeGenContext _context;

        internal ObjectFactory(CodeGenContext context)
        {
            System.Diagnostics.Debug.Assert(context != null, "context != null");
            _context = context;
        }

        public VisuBlobElemIdInitialization_Base CreateBlobElemIdInit(string varName)
        {
            return new VisuBlobElemIdInitialization(_context.LMHelp, varName);
        }

        public MultipleUsageInstances_Base CreateMultipleUsageInstances(IUniqueNameProvider dynInsts)
        {
            return new MultipleUsageInstances(dynInsts, _context);
        }

        public DynamicInstancesList_Base CreateDynamicInstancesList(
            CodeGenContext cgContext,
            ComplexElementInitialization_Base complexElementInit)
        {
            return new DynamicInstancesList(cgContext, complexElementInit);
        }
    }
}
