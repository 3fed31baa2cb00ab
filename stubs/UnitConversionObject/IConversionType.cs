// Part of the stand-in for the platform: a kind of unit conversion (factor, offset, ...; part 049): its control, name, icon and settings.
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.UnitConversionObject
{
    public interface IConversionType : IGenericObject
    {
        Control CreateControl(IConversionTypeControlHost Hosteditor);

        string Name { get; }

        Icon SmallIcon { get; }

        /// <summary>A short text of the settings, shown in the conversion table.</summary>
        string TypeSettingsInfo();

        void Load(Control control, int nProjectHandle, Guid gdOwningObject, IUnitConversionBase conversion);

        void Save(Control control);

        void Update(Control control, IConversionType typeValues);
    }
}
