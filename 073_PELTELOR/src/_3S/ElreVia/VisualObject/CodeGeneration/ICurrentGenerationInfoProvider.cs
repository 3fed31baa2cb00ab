namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;
    using PELTELOR.ElreVia.VisualElem;

    /// <summary>
    /// Provides access to informations about the actual generation state.
    /// </summary>
    internal interface ICurrentGenerationInfoProvider
    {
        /// <summary>
        /// Gets the current visualization element.
        /// </summary>
        /// <value>The current visualization element.</value>
        IVisualElem CurrentVisualElement { get; }

        /// <summary>
        /// Gets the current name of the instance.
        /// </summary>
        /// <value>The name of the current instance.</value>
        String CurrentInstanceName { get; }

        /// <summary>
        /// Gets the manager for the dynamic instances.
        /// </summary>
        /// <value>The dynamic instances.</value>
        DynamicInstancesList_Base DynamicInstances { get; }

        /// <summary>
        /// Gets the context for code generation.
        /// </summary>
        /// <value>The code gen context.</value>
        CodeGenContext CodeGenContext { get; }
    }
}
