/*
 * Holds the look of an alarm entry: font settings, colors, an optional bitmap ID and a
 * transparency setting, all stored in serialized fields behind plain get and set properties. The
 * font color is kept as an ARGB integer, while the background and transparent colors are
 * INullableColor references. The bitmap ID is the only field marked for duplication by reference;
 * all other fields are marked None.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    [Core.Components.TypeGuid("{74597755-018F-4257-A457-2C597F62CF72}"), StorageVersion("3.4.3.0")]
    internal sealed class DisplayOptions : GenericObject2, IDisplayOptions
    {
        [DefaultSerialization("FontName")]
        [DefaultDuplication(DuplicationMethod.None), StorageVersion("3.4.3.0")]
        string _stFontName;
        [DefaultDuplication(DuplicationMethod.None), StorageVersion("3.4.3.0")]
        [DefaultSerialization("FontSize")]
        float _fFontSize;
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.None), DefaultSerialization("FontStyleFlags")]
        FontStyleFlags _fontStyleFlags;
        /// <summary>
        /// Stored as an ARGB int. The default of 0 reads back as Color.FromArgb(0), which has alpha
        /// 0, so it is fully transparent black, not opaque black.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.None), StorageVersion("3.4.3.0")]
        [DefaultSerialization("FontColor")]
        int _iFontColor = 0x00000000;
        /// <summary>
        /// Starts as null and is only set through the property, so readers must allow for a null
        /// background color.
        /// </summary>
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.None), DefaultSerialization("BackgroundColor")]
        INullableColor _backgroundColor;
        [DefaultDuplication(DuplicationMethod.Reference), DefaultSerialization("Bitmap")]
        [StorageVersion("3.4.3.0")]
        string _stBitmapID;
        /// <summary>
        /// The flag and TransparentColor are kept separately; setting one does not change the
        /// other.
        /// </summary>
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.None), DefaultSerialization("Transparent")]
        bool _bTransparent = false;
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.None), DefaultSerialization("TransparentColor")]
        INullableColor _transparentColor;

        public string FontName
        {
            get
            {
                return _stFontName;
            }
            set
            {
                _stFontName = value;
            }
        }

        public float FontSize
        {
            get
            {
                return _fFontSize;
            }
            set
            {
                _fFontSize = value;
            }
        }

        public FontStyleFlags Style
        {
            get
            {
                return _fontStyleFlags;
            }
            set
            {
                _fontStyleFlags = value;
            }
        }

        /// <summary>
        /// The value goes through an ARGB round trip. For example, setting Color.Red stores its
        /// ARGB int, and the getter returns an unnamed Color built from that int. That Color has
        /// the same ARGB value but does not compare equal to Color.Red.
        /// </summary>
        public Color FontColor
        {
            get
            {
                return Color.FromArgb(_iFontColor);
            }
            set
            {
                _iFontColor = value.ToArgb();
            }
        }

        public INullableColor BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            set
            {
                _backgroundColor = value;
            }
        }

        public string BitmapID
        {
            get
            {
                return _stBitmapID;
            }
            set
            {
                _stBitmapID = value;
            }
        }

        public bool Transparent
        {
            get
            {
                return _bTransparent;
            }
            set
            {
                _bTransparent = value;
            }
        }

        public INullableColor TransparentColor
        {
            get
            {
                return _transparentColor;
            }
            set
            {
                _transparentColor = value;
            }
        }
    }
}
