// Part of the stand-in for the platform: the interface IStyleContentModel of the visualization styles (part 121 implements it,
// 114 and 122 use it; no part defines it), as far as the parts use it.
namespace PELTELOR.ElreVia.VisualStyles
{
    public interface IStyleContentModel
    {
        /// <summary>Reads the style file.</summary>
        void Load(string stFile);

        /// <summary>A new style for the file path, with the entries of the visualization profile of that name (or none).</summary>
        void CreateNew(string path, string optVisuProfile);

        /// <summary>Writes the style to the file; false where it wasn't written.</summary>
        bool Save(string path);

        /// <summary>The messages of the style's errors, or null where it has none.</summary>
        string Validate();

        bool Modified { get; }

        event System.EventHandler ModifiedChanged;
    }
}
