// Part of the stand-in for the platform: the option storage system interface (SystemInstances.OptionStorage,
// implemented by OptionStorage of part 015).
using System.IO;

namespace PELTELOR.ElreVia.Core.Options
{
    public interface IOptionStorage
    {
        IOptionKey GetRootKey(OptionRoot root);
        IOptionEditor[] GetEditors(OptionRoot root);
        void Load(OptionRoot root, Stream stream);
        void Save(OptionRoot root, Stream stream);
        void BeginUpdate();
        void EndUpdate();
        event OptionEventHandler OptionCreated;
        event OptionEventHandler OptionChanged;
        event OptionEventHandler OptionDeleted;
    }

    public interface IOptionStorage2 : IOptionStorage
    {
        /// <summary>Loads a tree that belongs to no root.</summary>
        IOptionKey Load(Stream stream);
        void Save(IOptionKey optionKey, Stream stream);
    }
}
