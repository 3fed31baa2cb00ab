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
        LegacySerialization = NonGenericComplex, GenericReflectionList = NonGenericSimple,
        /// <summary>The styles repository's (part 121) name of a collection value written as an object that archives itself.</summary>
        Object = IArchivable,
        /// <summary>Part 073's names: the legacy (older) form, and the compatible one.</summary>
        Legacy = NonGenericComplex, ForceCompatibility = Compatibility,
        /// <summary>A multi-keyed collection written as an array (part 073's constraint checker cache).</summary>
        MultiKeyedArray = 4
    }
}
