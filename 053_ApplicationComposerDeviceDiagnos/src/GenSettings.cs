/*
 * Holds the generator's settings: seven string values plus three integers for width, height and
 * spacing. Each is serialized under the name in its DefaultSerialization attribute and duplicated
 * by reference. The constructor gives every field a default, and the properties read and write the
 * fields without checks. GetGeneratorSettingsHashCode folds all ten values into a byte array.
 */
using System;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Composer;

namespace ApplicationComposerDeviceDiagnosis
{
	[TypeGuid("{8F7A6CF6-30E3-4FC9-8267-54E7FEEDC02D}")]
	[StorageVersion("3.5.3.0")]
	class GenSettings : GenericObject2, IGenSettings, IGeneratorSettings2
	{
		#region Fields

		[StorageVersion("3.5.3.0")]
		[DefaultSerialization("stBusTemp")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageIgnorable]
		string m_stBusTemp;
		[StorageVersion("3.5.3.0")]
		[DefaultSerialization("stDDGVisuTemp")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageIgnorable]
		string m_stDDGVisuTemp;
		[StorageVersion("3.5.3.0")]
		[DefaultSerialization("stParentDeviceTemp")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageIgnorable]
		string m_stParentDeviceTemp;
		[StorageVersion("3.5.3.0")]
		[DefaultSerialization("stChildDeviceTemp")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageIgnorable]
		string m_stChildDeviceTemp;
		/// <summary>
		/// Backs the PLCTemp property even though the field and its storage key use the SPS
		/// spelling, so look here when tracing PLCTemp.
		/// </summary>
		[StorageVersion("3.5.3.0")]
		[DefaultSerialization("stSPSTemp")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageIgnorable]
		string m_stSPSTemp;
		[StorageVersion("3.5.3.0")]
		[DefaultSerialization("stStackTemp")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageIgnorable]
		string m_stStackTemp;
		[StorageVersion("3.5.4.0")]
		[DefaultSerialization("stDetailsTemp")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageIgnorable]
		string m_stDetailsTemp;
		[StorageVersion("3.5.3.0")]
		[DefaultSerialization("Width")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageIgnorable]
		int m_Width;
		[StorageVersion("3.5.3.0")]
		[DefaultSerialization("Height")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageIgnorable]
		int m_Height;
		[StorageVersion("3.5.3.0")]
		[DefaultSerialization("Spacing")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageIgnorable]
		int m_Spacing;

		#endregion

		/// <summary>
		/// Every new instance starts at an 800 by 600 size with spacing 30, and each template field
		/// gets its own default string.
		/// </summary>
		public GenSettings()
		{
			m_stBusTemp = "AC_DD.BusTemp";
			m_stDDGVisuTemp = "AC_DD.DDGVisuTemp";
			m_stParentDeviceTemp = "AC_DD.ParentDevTemp";
			m_stChildDeviceTemp = "AC_DD.ChildDevTemp";
			m_stSPSTemp = "AC_DD.PLCTemp";
			m_stStackTemp = "AC_DD.StackTemp";
			m_stDetailsTemp = "AC_DD.DetailsTemp";
			m_Width = 800;
			m_Height = 600;
			m_Spacing = 30;
		}

		#region IGeneratorSettings Members

		/// <summary>
		/// Hash codes of all ten settings go to GH.BytesFromInt in a fixed order that differs from
		/// the field order: height comes before width, and the child template is second to last.
		/// Each string field must be non-null here, since GetHashCode is called on it directly.
		/// </summary>
		public Byte[] GetGeneratorSettingsHashCode()
		{
			return GH.BytesFromInt(m_stBusTemp.GetHashCode(), m_stDDGVisuTemp.GetHashCode(), m_stParentDeviceTemp.GetHashCode(), m_stSPSTemp.GetHashCode(), m_stStackTemp.GetHashCode(), m_stDetailsTemp.GetHashCode(), m_Height.GetHashCode(), m_Width.GetHashCode(), m_stChildDeviceTemp.GetHashCode(), m_Spacing.GetHashCode());
		}

		#endregion

		#region IGenSettings Members

		public string BusTemp
		{
			get
			{
				return m_stBusTemp;
			}
			set
			{
				m_stBusTemp = value;
			}
		}

		public string DDGVisuTemp
		{
			get
			{
				return m_stDDGVisuTemp;
			}
			set
			{
				m_stDDGVisuTemp = value;
			}
		}

		/// <summary>
		/// Exposes m_stSPSTemp; there is no field named after PLC.
		/// </summary>
		public string PLCTemp
		{
			get
			{
				return m_stSPSTemp;
			}
			set
			{
				m_stSPSTemp = value;
			}
		}

		public string StackTemp
		{
			get
			{
				return m_stStackTemp;
			}
			set
			{
				m_stStackTemp = value;
			}
		}

		public string DetailsTemp
		{
			get
			{
				return m_stDetailsTemp;
			}
			set
			{
				m_stDetailsTemp = value;
			}
		}

		/// <summary>
		/// No range check is made, so zero or negative sizes are stored as given.
		/// </summary>
		public Int32 WidthVisu
		{
			get
			{
				return m_Width;
			}
			set
			{
				m_Width = value;
			}
		}

		public Int32 HeightVisu
		{
			get
			{
				return m_Height;
			}
			set
			{
				m_Height = value;
			}
		}

		public Int32 Spacing
		{
			get
			{
				return m_Spacing;
			}
			set
			{
				m_Spacing = value;
			}
		}

		/// <summary>
		/// This property is set without validation like the others. It accepts null, but a null
		/// value would make GetGeneratorSettingsHashCode throw.
		/// </summary>
		public string ParentDeviceTemp
		{
			get
			{
				return m_stParentDeviceTemp;
			}
			set
			{
				m_stParentDeviceTemp = value;
			}
		}

		public string ChildDeviceTemp
		{
			get
			{
				return m_stChildDeviceTemp;
			}
			set
			{
				m_stChildDeviceTemp = value;
			}
		}

		#endregion

	}
}
