// Marks a parameter that must not be null (an annotation only; the checker's parameters carry it). The
// class was missing from the source (the framework's System.Diagnostics.CodeAnalysis one is internal in .NET 4.8).
using System;

namespace PELTELOR.ElreVia.VisualObject.VisualizationChecking
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.ReturnValue)]
    internal sealed class NotNullAttribute : Attribute
    {
    }
}
