// Part of the stand-in for the platform: how the project comparison weighs a stored value.
using System;

namespace PELTELOR.ElreVia.ProjectCompare
{
    public enum ComparisonRelevance
    {
        Normal,
        Ignore
    }

    /// <summary>The relevance of the stored value of the name when two versions of an object are compared.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class DefaultComparisonAttribute : Attribute
    {
        public DefaultComparisonAttribute(string stValueName, ComparisonRelevance relevance)
        {
            ValueName = stValueName;
            Relevance = relevance;
        }

        public string ValueName { get; private set; }

        public ComparisonRelevance Relevance { get; private set; }
    }
}
