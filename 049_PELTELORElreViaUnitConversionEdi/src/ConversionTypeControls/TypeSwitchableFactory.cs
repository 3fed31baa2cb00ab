/*
 * Registers the switchable conversion type with the editor. It reports an Index of 60, the
 * localized Switchable name and an embedded icon resource. Each CreateConversionType call returns
 * a new TypeSwitchableObject whose entry list is still null.
 */
using System;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components; 

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls
{
    [TypeGuid("{624590B0-9D7A-440A-A240-D7FA3012D59A}")]
    public class TypeSwitchableFactory : IConversionTypeFactory
    {
        public int Index { get { return 60; } }
        public string Name { get { return Strings.Switchable; } }
        public System.Drawing.Icon SmallIcon
        {
            get
            {
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.UnitConversionEditor.Resources.Switchable.ico");
            }
        }
        public IConversionType CreateConversionType()
        {
            return new TypeSwitchableObject();
        }
    }
}
