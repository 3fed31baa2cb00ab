/*
 * Holds the persisted settings of a visual: its start flag, size mode, usage type, internal flag
 * and width and height. Fields tagged with DefaultSerialization are stored under the given keys,
 * and the usage type is persisted through the integer VisuUsageType property instead of its field.
 * The Size property and the internal write-only Width and Height setters all write the same two
 * size fields, which default to 1024 by 768.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;
using System.Drawing;

namespace PELTELOR.ElreVia.VisualObject
{
    [StorageVersion("3.3.0.0")]
    [TypeGuid("{477D844B-9B2A-407E-90A4-D36FD6DDE2FC}")]
    public class VisualProperty : GenericObject2, IObjectProperty, IVisualProperty3
    {

        #region Serialization

        [DefaultSerialization("IsStartVisu")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.None)]
        private bool _bStartVisu = false;

        [DefaultSerialization("VisuSizeMode")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.None)]
        private VisualVisuSizeMode _dwVisuSizeMode = VisualVisuSizeMode.Auto;

        /// <summary>
        /// This field has no serialization attributes, so it is saved and restored only through
        /// VisuUsageType.
        /// </summary>
        private VisualUsageType _dwUsageType = VisualUsageType.Visu;

        [DefaultSerialization("Internal")]
        [StorageVersion("3.5.4.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageDefaultValue(false)]
        private bool _bInternal = false;

        [DefaultSerialization("SizeX")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.None)]
        private int _iSizeX = DefaultWidth;

        [DefaultSerialization("SizeY")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.None)]
        private int _iSizeY = DefaultHeight;

        #endregion

        public static Guid Guid
        {
            // Reads the TypeGuid attribute declared on this class by reflection, so the value
            // always matches that attribute's string.
            get { return (typeof(VisualProperty).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0] as TypeGuidAttribute).Guid; }
        }

        #region implementation of IVisualProperty
        internal int Width
        {
            set { _iSizeX = value; }
        }

        internal int Height
        {
            set { _iSizeY = value; }
        }

        public VisualVisuSizeMode VisuSizeMode
        {
            get { return _dwVisuSizeMode; }
            set { _dwVisuSizeMode = value; }
        }

        public VisualUsageType UsageType
        {
            get { return _dwUsageType; }
            set { _dwUsageType = value; }
        }

        /// <summary>
        /// The setter casts the integer to the enum without a range check, so a stored number
        /// outside the defined members is kept as is.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("VisuUsageType")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        public int VisuUsageType
        {
            get { return (int)_dwUsageType; }
            set { _dwUsageType = (VisualUsageType)value; }
        }

        public static int DefaultWidth
        {
            get { return 1024; }
        }

        public static int DefaultHeight
        {
            get { return 768; }
        }

        public Size Size
        {
            get
            {
                // With the defaults this is 1024 by 768, and it shows whatever values Width,
                // Height or the Size setter last wrote.
                Size sCurrent = new Size(_iSizeX, _iSizeY);
                return sCurrent;
            }
            set
            {
                // Both dimensions are replaced together, so a Size with Width 800 and Height 600
                // sets the fields to 800 and 600.
                _iSizeX = value.Width;
                _iSizeY = value.Height;
            }
        }

        public bool IsStartVisu
        {
            get
            {
                return _bStartVisu;
            }
            set { _bStartVisu = value; }
        }

        public bool Internal
        {
            get
            {
                return _bInternal;
            }
            set { _bInternal = value; }
        }
        #endregion

    }
}
