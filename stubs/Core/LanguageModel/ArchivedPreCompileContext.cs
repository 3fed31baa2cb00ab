// Part of the stand-in for the platform: the archive form of a library's precompile context, which a
// compiled library keeps in its entry __languagemodel: the language model elements (each one's
// attributes and interface, no code) that declare the context's signatures.
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    [TypeGuid("{ECE12B3D-691A-4289-9FAF-09B8EF86A694}")]
    [StorageVersion("3.3.0.0")]
    public class ArchivedPreCompileContext : GenericObject2
    {
        [DefaultSerialization("LanguageModel")]
        [StorageVersion("3.3.0.0")]
        internal string LanguageModel = string.Empty;
    }
}
