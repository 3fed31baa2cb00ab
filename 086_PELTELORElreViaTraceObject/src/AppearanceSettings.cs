/*
 * Groups the three parts of a trace diagram's look into one object: the time axis, a y axis shared
 * by the traces, and the diagram background colours. The parameterised constructor insists on all
 * three parts. The parameterless constructor leaves them null, and the property setters accept any
 * value, including null. CreateDefault assembles a complete set from the default factories of
 * AxisSettings and DiagramSettings.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.TraceObject
{
	/// <summary>
	/// This class represents a container for the configuration of the "advanced" trace features.
	/// The class allows to adjust the appearance/configuration in a lot of ways
	/// </summary>
	[TypeGuid("{99DFF181-10AD-4b60-AF8A-66AB1D5EEBE9}")]
	[StorageVersion("3.4.3.0")]
	public class AppearanceSettings : GenericObject2, IAppearanceSettings
	{
        // private members
        [StorageVersion("3.4.3.0")]
        [DefaultSerialization("tAxis")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private IAxisSettings m_tAxis;
        [StorageVersion("3.4.3.0")]
        [DefaultSerialization("yAxisCommon")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private IAxisSettings m_yAxisCommon;
        [StorageVersion("3.4.3.0")]
        [DefaultSerialization("diagSettings")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private IDiagramSettings m_diagSettings;

		#region constructors
		/// <summary>
		/// Leaves all three parts null until the properties are assigned, so readers of TimeAxis,
		/// YAxisCommon or Diagram must not assume a value.
		/// </summary>
		public AppearanceSettings()
		{
		} // constructor

        public AppearanceSettings(IAxisSettings tAxis, IAxisSettings yAxisCommon, IDiagramSettings diagSettings)
		{
            // A null in any one of the three arguments throws ArgumentNullException before any
            // field is assigned.
            if (tAxis == null || yAxisCommon == null || diagSettings == null)
            {
                throw new ArgumentNullException("AppearanceSettings");
            }
            m_tAxis = tAxis;
            m_yAxisCommon = yAxisCommon;
            m_diagSettings = diagSettings;
		} // constructor

        #endregion
        #region properties

        public IAxisSettings TimeAxis
        {
            get { return m_tAxis; }
            set { m_tAxis = value; }
        }

        public IAxisSettings YAxisCommon
        {
            get { return m_yAxisCommon; }
            set { m_yAxisCommon = value; }
        }

        public IDiagramSettings Diagram
        {
            get { return m_diagSettings; }
            set { m_diagSettings = value; }
        }

        #endregion
        #region static methods

        /// <summary>
        /// Gives a time axis spanning 0 to 10000 and a common y axis spanning -12 to 12, with white
        /// and beige diagram backgrounds.
        /// </summary>
        public static IAppearanceSettings CreateDefault()
        {
            return new AppearanceSettings(
                AxisSettings.CreateDefault(true),
                AxisSettings.CreateDefault(false),
                DiagramSettings.CreateDefault());
        }
		
		#endregion
	}

}
