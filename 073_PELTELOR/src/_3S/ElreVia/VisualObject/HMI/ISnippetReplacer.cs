namespace PELTELOR.ElreVia.VisualObject.HMI
{
    using System;

    /// <summary>
    /// Provides the interface that is an option if a snippet should be replaced, e.g. if text is inserted after the
    /// keyword at, but text was already present there.
    /// </summary>
    /// <remarks>Added in V3.5.0.20</remarks>
    internal interface ISnippetReplacer
    {
        /// <summary>
        /// Replaces the snippet by a new one.
        /// </summary>
        /// <param name="stNewSnippet">Text of the new snippet.</param>
        /// <param name="ctx">Contextual information.</param>
        void ReplaceSnippet(String stNewSnippet, IVisualizationExprementContext ctx);
    }
}
