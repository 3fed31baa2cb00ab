/*
 * Holds the appearance of a trace view in three parts: settings for the time axis, for the common
 * Y axis and for the diagram. The properties pass references straight through with no checks, so
 * null is accepted, and the public constructor leaves all three parts null. CreateDefault returns
 * a filled object, building each part from that part's own CreateDefault. Each field is marked
 * DuplicationMethod.Clone.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.VisualElem.Trace.Objects
{
    [TypeGuid(@"{4A4BF179-E738-4478-991D-E96EED876CF5}")]
    [StorageVersion(@"3.5.1.0")]
    public class AppearanceSettings
        :
            GenericObject2,
            IAppearanceSettings
    {
        #region fields

        [DefaultSerialization("tAxis")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion(@"3.5.1.0")]
        private IAxisSettings _tAxis;

        [DefaultSerialization("yAxisCommon")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion(@"3.5.1.0")]
        private IAxisSettings _yAxisCommon;

        [DefaultSerialization("diagSettings")]
        [DefaultDuplication(DuplicationMethod.Clone)]
        [StorageVersion(@"3.5.1.0")]
        private IDiagramSettings _diagSettings;

        #endregion fields

        #region constructors

        /// <summary>
        /// ctor
        /// </summary>
        public AppearanceSettings()
            : base()
        {
        }

        /// <summary>
        /// ctor
        /// </summary>
        private AppearanceSettings(IAxisSettings tAxis,
                                   IAxisSettings yAxisCommon,
                                   IDiagramSettings diagSettings)
        {
            // Stores the given references as they are; within this class only CreateDefault calls
            // it.
            this._tAxis = tAxis;
            this._yAxisCommon = yAxisCommon;
            this._diagSettings = diagSettings;
        }

        #endregion constructors

        #region properties

        public IAxisSettings TimeAxis
        {
            get
            {
                return this._tAxis;
            }
            set
            {
                this._tAxis = value;
            }
        }

        public IAxisSettings YAxisCommon
        {
            get
            {
                return this._yAxisCommon;
            }
            set
            {
                this._yAxisCommon = value;
            }
        }

        public IDiagramSettings Diagram
        {
            get
            {
                return this._diagSettings;
            }
            set
            {
                this._diagSettings = value;
            }
        }

        #endregion properties

        #region static methods

        /// <summary>
        /// The result has a time axis from 0 to 10000, a common Y axis from -12 to 12 and a white
        /// diagram background. Each call creates new part objects, so two results share no part.
        /// </summary>
        internal static IAppearanceSettings CreateDefault()
        {
            return new AppearanceSettings(
                            AxisSettings.CreateDefault(EAxis.TimeAxis),
                            AxisSettings.CreateDefault(EAxis.YCommon),
                            DiagramSettings.CreateDefault());
        }

        #endregion static methods
    }
}
