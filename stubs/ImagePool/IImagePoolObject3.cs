// Part of the stand-in for the platform: the interface IImagePoolObject3 of the visualization (part 073 names it, and
// the parts built on it; no part defines it), as far as they use it.
namespace PELTELOR.ElreVia.ImagePool
{
    public interface IImagePoolObject3 : IImagePoolObject
    {
        /// <summary>The guids of the language model that the pool generates (the visualization hands in four).</summary>
        void SetLanguageModelGuids(System.Guid[] lmGuids);

        /// <summary>Adds the image file under the id (linked or embedded).</summary>
        void AddNewItem(string stId, string stFilePath, bool bLinkToFile, bool bEmbed, PELTELOR.ElreVia.Core.External.AutoUpdateMode autoUpdateMode);
    }
}
