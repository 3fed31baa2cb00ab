// Part of the stand-in for the platform: the interface ILocalizablePropertyViewObjectWrapper of the visualization parts (064 and the parts
// built on it name it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.PropertyView
{
    public interface ILocalizablePropertyViewObjectWrapper
    {
        /// <summary>The choices in the user's language (null where the wrapper has none).</summary>
        System.Collections.ArrayList LocalizedArrayListObject { get; }
    }
}
