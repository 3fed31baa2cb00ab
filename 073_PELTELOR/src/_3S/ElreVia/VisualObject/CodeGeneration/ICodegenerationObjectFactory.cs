namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;
    using PELTELOR.ElreVia.VisualElem;

    /// <summary>
    /// Represents a factory that creates objects for the code generation.
    /// </summary>
    internal interface ICodegenerationObjectFactory
    {
        /// <summary>
        /// Creates a new deferred DataViewElemRef assignment initialization code creator for the Blob Element Identifier
        /// Element.
        /// </summary>
        /// <param name="varName">Name of the variable.</param>
        /// <returns>The new deferred DataViewElemRef assignment initializer.</returns>
        VisuBlobElemIdInitialization_Base CreateBlobElemIdInit(String varName);

        /// <summary>
        /// Returns the base type, so each factory implementation picks the concrete class;
        /// namesProv supplies the unique name.
        /// </summary>
        MultipleUsageInstances_Base CreateMultipleUsageInstances(IUniqueNameProvider namesProv);

        /// <summary>
        /// Takes both the generation context and a complex element initialization; the concrete
        /// list type again rests with the factory.
        /// </summary>
        DynamicInstancesList_Base CreateDynamicInstancesList(CodeGenContext cgContext, ComplexElementInitialization_Base complexElementInit);
    }
}
