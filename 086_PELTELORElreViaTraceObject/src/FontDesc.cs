/*
 * Describes a font by name and point size. The values are stored exactly as given, without
 * validation; the parameterless constructor leaves the name null and the size 0.
 * AxisSettings.CreateDefault creates one with "Arial" at 8.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.TraceObject
{
	/// <summary>
	/// This class describes a font by its name and size
	/// </summary>
	[StorageVersion("3.4.3.0")]
	[TypeGuid("{3371A5FA-E13C-4960-9E27-0A2C6BA51CD5}")]
	public class FontDesc : GenericObject2, IFontDesc
	{
        // private members
        [DefaultSerialization("Name")]
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private string m_stName;
        /// <summary>
        /// Unlike m_stName, which uses Reference, this field's duplication attribute is Clone.
        /// </summary>
        [StorageVersion("3.4.3.0")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [DefaultSerialization("Size")]
        private float m_fSize;

		#region constructors
		public FontDesc()
		{
		} // constructor

        /// <summary>
        /// A null name or a non-positive size is stored unchanged.
        /// </summary>
        public FontDesc(string stName, float fSize)
        {
            m_stName = stName;
            m_fSize = fSize;
        } // constructor

        #endregion
        #region properties

        public string Name
        {
            get { return m_stName; }
            set { m_stName = value; }
        }

        public float Size
        {
            get { return m_fSize; }
            set { m_fSize = value; }
        }

		#endregion
	}
}
