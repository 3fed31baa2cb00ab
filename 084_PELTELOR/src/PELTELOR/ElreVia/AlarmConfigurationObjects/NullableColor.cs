/*
 * Holds one color for the display options as an ARGB int. The getter rebuilds it with
 * Color.FromArgb, so a named color comes back as an unnamed color with the same ARGB value.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    [Core.Components.TypeGuid("{84255286-54EC-4629-81D9-97CE65442B29}"), StorageVersion("3.4.3.0")]
    internal sealed class NullableColor : GenericObject2, INullableColor
    {
        [DefaultSerialization("FontName")]
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.None)]
        int _iColor = 0x00000000;

        public Color Color
        {
            get
            {
                return Color.FromArgb(_iColor);
            }
            set
            {
                _iColor = value.ToArgb();
            }
        }
    }
}
