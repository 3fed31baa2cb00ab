/*
 * Describes how one traced variable is drawn: its name, graph colour and scaling type, plus upper
 * and lower warning thresholds, each with an on/off switch and its own colour. Plain colours are
 * kept as ARGB integers, while the three INamedStyleColor fields carry a later StorageVersion and
 * a null StorageDefaultValue, so they may be absent. Every property passes its value straight
 * through without checks. Duplicate builds a separate copy field by field.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using System.Drawing;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.VisualElem.Trace.Objects
{
    /// <summary>
    /// Sealed variable object implementing ITraceMgrVariable2; the fixed TypeGuid ties stored data
    /// to this class.
    /// </summary>
    [StorageVersion("3.5.1.0")]
	[TypeGuid("{0EB41098-5220-4127-8787-FE04D49C366B}")]
	public sealed class TraceMgrVariable : GenericObject2, ITraceMgrVariable2
	{
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("VariableName")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        
        private string _stVariableName = string.Empty;

        /// <summary>
        /// Colours are stored as int values from Color.ToArgb(), so a caller converts back with
        /// Color.FromArgb; the defaults are blue for the graph, red for the upper warning and black
        /// for the lower one.
        /// </summary>
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("GraphColor")]
        [DefaultDuplication(DuplicationMethod.Original)]

        private int _nGraphColor = Color.Blue.ToArgb();

        /// <summary>
        /// New variables start with EGraphType.AutoScale.
        /// </summary>
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("GraphType")]
        [DefaultDuplication(DuplicationMethod.Original)]
        
        private EGraphType _eGraphType = EGraphType.AutoScale;

        /// <summary>
        /// Both threshold values start at 0.0 with their Activate flags false, so neither warning
        /// applies until a flag is set.
        /// </summary>
        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("MaxWarningArea")]
        [DefaultDuplication(DuplicationMethod.Original)]

        private float _fMaxWarningArea = 0.0f;

        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("ActivateMaxWarning")]
        [DefaultDuplication(DuplicationMethod.Original)]

        private bool _bActivateMaxWarning = false;

        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("MaxColor")]
        [DefaultDuplication(DuplicationMethod.Original)]

        private int _nMaxColor = Color.Red.ToArgb();

        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("MinWarningArea")]
        [DefaultDuplication(DuplicationMethod.Original)]

        private float _fMinWarningArea = 0.0f;

        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("ActivateMinWarning")]
        [DefaultDuplication(DuplicationMethod.Original)]

        private bool _bActivateMinWarning = false;

        [StorageVersion("3.5.1.0")]
        [DefaultSerialization("MinColor")]
        [DefaultDuplication(DuplicationMethod.Original)]

        private int _nMinColor = Color.Black.ToArgb();


        /// <summary>
        /// Optional named style colour; null means none was set, and Duplicate leaves null ones
        /// null in the copy.
        /// </summary>
        [StorageVersion("3.5.3.0")]
        [DefaultSerialization("GraphStyleColor")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageDefaultValue(null)]
        private INamedStyleColor _graphStyleColor = null;

        [StorageVersion("3.5.3.0")]
        [DefaultSerialization("MaxStyleColor")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageDefaultValue(null)]
        private INamedStyleColor _maxStyleColor = null;

        [StorageVersion("3.5.3.0")]
        [DefaultSerialization("MinStyleColor")]
        [DefaultDuplication(DuplicationMethod.Copy)]
        [StorageDefaultValue(null)]
        private INamedStyleColor _minStyleColor = null;
        #region ITraceMgrVariable Members

        public string VariableName
		{
			get { return _stVariableName; }
			set { _stVariableName = value; }
		}

		public int GraphColor
		{
			get { return _nGraphColor; }
			set { _nGraphColor = value; }
		}

		public EGraphType GraphType
		{
			get { return _eGraphType; }
			set { _eGraphType = value; }
		}

		public float MaxWarningArea
		{
			get { return _fMaxWarningArea; }
			set { _fMaxWarningArea = value; }
		}

		public bool ActivateMaxWarning
		{
			get { return _bActivateMaxWarning; }
			set { _bActivateMaxWarning = value; }
		}

		public int MaxColor
		{
            get { return _nMaxColor; }
            set { _nMaxColor = value; }
		}

		public float MinWarningArea
		{
			get { return _fMinWarningArea; }
			set { _fMinWarningArea = value; }
		}

		public bool ActivateMinWarning
		{
			get { return _bActivateMinWarning; }
			set { _bActivateMinWarning = value; }
		}

		public int MinColor
		{
			get { return _nMinColor; }
			set { _nMinColor = value; }
		}

        public INamedStyleColor GraphStyleColor
        {
            get { return _graphStyleColor; }
            set { _graphStyleColor = value; }
        }

        public INamedStyleColor MaxStyleColor
        {
            get { return _maxStyleColor; }
            set { _maxStyleColor = value; }
        }

        public INamedStyleColor MinStyleColor
        {
            get { return _minStyleColor; }
            set { _minStyleColor = value; }
        }
        #endregion

        /// <summary>
        /// Copies every field declared in this class into a new instance. Value fields are assigned
        /// directly, while each non-null INamedStyleColor is rebuilt as a new NamedStyleColor from
        /// its OriginalColor and CanonicalName. The copy therefore shares no style-colour objects
        /// with the source, and changing one does not affect the other.
        /// </summary>
        internal TraceMgrVariable Duplicate()
		{
			TraceMgrVariable variable = new TraceMgrVariable();

			variable._stVariableName = _stVariableName;
			variable._nGraphColor = _nGraphColor;
			variable._eGraphType = _eGraphType;
			variable._fMaxWarningArea = _fMaxWarningArea;
			variable._bActivateMaxWarning = _bActivateMaxWarning;
			variable._nMaxColor = _nMaxColor;
			variable._fMinWarningArea = _fMinWarningArea;
			variable._bActivateMinWarning = _bActivateMinWarning;
            variable._nMinColor = _nMinColor;
            // Each style colour is checked for null on its own, so a variable with, say, only
            // MaxStyleColor set yields a copy with only that one rebuilt and the other two left
            // null.
            if (_graphStyleColor != null)
            {
                variable._graphStyleColor = new NamedStyleColor(_graphStyleColor.OriginalColor, _graphStyleColor.CanonicalName);
            }
            if (_maxStyleColor!=null)
            {
                variable._maxStyleColor = new NamedStyleColor(_maxStyleColor.OriginalColor, _maxStyleColor.CanonicalName);
            }
            if (_minStyleColor!=null)
            {
                variable._minStyleColor = new NamedStyleColor(_minStyleColor.OriginalColor, _minStyleColor.CanonicalName);
            }

			return variable;
		}
	}
}
