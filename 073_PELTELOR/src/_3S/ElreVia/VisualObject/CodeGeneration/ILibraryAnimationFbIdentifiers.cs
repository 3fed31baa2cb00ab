/*
 * Exposes the identifiers of the analyze function blocks, reached through
 * ILibraryIdentifiers.AnimationIdentifiers.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    using System;

    public interface ILibraryAnimationFbIdentifiers
    {
        String VisuFbAnalyzeColorVars       { get; }
        String VisuFbAnalyzeTextPropertyVars    { get; }
        String VisuFbAnalyzeLookVars        { get; }
        String VisuFbAnalyzeStateVars       { get; }
        /// <summary>
        /// ILibraryIdentifiers declares its own, separate VisuFbAnalyzeTextVars.
        /// </summary>
        String VisuFbAnalyzeTextVars        { get; }
    }
}
