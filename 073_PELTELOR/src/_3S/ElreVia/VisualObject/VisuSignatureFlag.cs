namespace PELTELOR.ElreVia.VisualObject
{
    using System;

    /// <summary>
    /// Signature flags for a visualization element.
    /// </summary>
    [Flags]
    internal enum VisuSignatureFlag
    {
        /// <summary>
        /// No flags.
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// The visu element is generated i.e. there is not a matching fb instance that corresponds to it.
        /// </summary>
        Generated       = 0x0001,

        /// <summary>
        /// The visu element has to create a link always and not try to find an existing instance by the configured path.
        /// </summary>
        LinkAlways      = 0x0002,

        /// <summary>
        /// The visu element is super global.
        /// </summary>
        SuperGlobal     = 0x0004,

        /// <summary>
        /// Even if the element is super global: check if a corresponding instance exists in the current frame.
        /// </summary>
        CheckEvenIfSuperGlobal      = 0x0008,
    }
}
