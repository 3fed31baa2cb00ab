// Part of the stand-in for the platform: how an archive writes a generic collection value.
namespace PELTELOR.ElreVia.Core.Objects
{
    public enum GenericCollectionSerializationMode
    {
        /// <summary>As a generic collection (List2/Dictionary2), created again by its owner.</summary>
        IArchivable,
        /// <summary>As an ArrayList/Hashtable whose nested collections are converted too.</summary>
        NonGenericComplex,
        /// <summary>As an ArrayList/Hashtable of its own type's items.</summary>
        NonGenericSimple,
        /// <summary>A list written as an array of its item type.</summary>
        NonGenericSimpleArray,
        /// <summary>The form that older versions read (as NonGenericComplex).</summary>
        Compatibility = NonGenericComplex,
        /// <summary>The symbol configuration's (part 133) names of the older forms: the legacy collections, and a
        /// generic list written as the non-generic list of its items.</summary>
        LegacySerialization = NonGenericComplex, GenericReflectionList = NonGenericSimple
    }
}
