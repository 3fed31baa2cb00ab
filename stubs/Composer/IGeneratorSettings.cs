// Part of the stand-in for the platform: the settings of a composer generator, which the composer keeps
// per generator and project, and the editor in which the user changes them.
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Composer
{
    public interface IGeneratorSettings
    {
        /// <summary>A hash of all settings; a change of it tells the composer to generate anew.</summary>
        byte[] GetGeneratorSettingsHashCode();
    }

    public interface IGeneratorSettings2 : IGeneratorSettings
    {
    }

    public interface IGeneratorSettingsEditor
    {
        Control Control { get; }
        void Initialize(IGeneratorSettings settings);
        bool CheckIfValid();
        /// <summary>The settings as edited.</summary>
        IGeneratorSettings Save();
        event EventHandler<EventArgsT<bool>> OnValidityChanged;
    }
}
