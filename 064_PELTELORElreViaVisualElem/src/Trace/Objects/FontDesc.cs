/*
 * Plain font description used by the trace axis settings: a font name, a size and a flags value,
 * each exposed through a property with no checks. The internal constructor sets the name and size
 * and leaves Flags at 0; AxisSettings.CreateDefault builds its Arial 8 font this way.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualElem.Trace.Objects
{
    [TypeGuid(@"{1CE6363D-1BE6-4E8C-BCB6-D71BE28DB94D}")]
    [StorageVersion(@"3.5.1.0")]
    public sealed class FontDesc
        :
        GenericObject2,
        PELTELOR.ElreVia.TraceObject.IFontDesc2
    {
        #region fields

        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("Name")]
        [StorageVersion(@"3.5.1.0")]
        private string _stName;

        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("Size")]
        [StorageVersion(@"3.5.1.0")]
        private float _fSize;

        /// <summary>
        /// Marked StorageIgnorable, unlike Name and Size. Both constructors leave it at 0, and only
        /// the Flags setter changes it.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("Flags")]
        [StorageIgnorable]
        [StorageVersion(@"3.5.2.0")]
        private uint _uiFlags;

        #endregion fields

        #region constructors

        /// <summary>
        /// ctor
        /// </summary>
        public FontDesc()
            : base()
        {
        }

        /// <summary>
        /// ctor
        /// </summary>
        internal FontDesc(string stName, float fSize)
        {
            this._stName = stName;
            this._fSize = fSize;
        }

        #endregion constructors

        #region properties

        public string Name
        {
            get
            {
                return this._stName;
            }
            // Null and empty names are stored as given.
            set
            {
                this._stName = value;
            }
        }

        public float Size
        {
            get
            {
                return this._fSize;
            }
            // Any float is accepted, including zero and negative sizes.
            set
            {
                this._fSize = value;
            }
        }

        public uint Flags
        {
            get
            {
                return this._uiFlags;
            }
            set
            {
                this._uiFlags = value;
            }
        }
        #endregion properties
    }
}
