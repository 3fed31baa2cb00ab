/*
 * Describes one traced variable. It holds the variable's name, how its graph is drawn (colour,
 * type, visibility, min and max warning levels with their colours, the y axis index and its own
 * axis settings), its identity (guid and handle), and buffers of the recorded samples. Time stamps
 * and values sit in two separate lists, and nothing here keeps their lengths equal. The plot
 * hashtable and the trace-manager info are created on first read whenever they are null. Colours
 * are plain ARGB integers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.TraceObject
{
	/// <summary>
	/// This class represents a trace variable
	/// </summary>
	[TypeGuid("{B6A18D24-A045-4a81-A2AC-7044C6F553C0}")]
	[StorageVersion("3.3.0.0")]
	public class TraceVariable: GenericObject2, ITraceVariable3, ITraceMgrVariable3
	{
		#region member variables for attributes
		/// <summary>
		/// Starts as "" rather than null. The stVariableName setter would throw on null, because
		/// ToASCII passes the value to Encoding.GetBytes.
		/// </summary>
		private string _stVariableName = "";
		private ITraceMgrInfo _tmiVariable;
		private Hashtable _htPlotLib = new Hashtable();
		/// <summary>
		/// Default colours are blue for the graph, red for the max warning and black for the min
		/// warning.
		/// </summary>
		private int _nGraphColor = Color.Blue.ToArgb();
		private string _stGraphName = "";
		private int _nGraphType = 1;
		private float _fMaxWarningArea = 0.0f;
		bool _bVisible = true;
		private bool _bActivateMaxWarning = false;
		private int _nMaxColor = Color.Red.ToArgb();
		private float _fMinWarningArea = 0.0f;       
        private bool _bActivateMinWarning = false;
		private int _nMinColor = Color.Black.ToArgb();      
		private int _nYAxis = 0;
		/// <summary>
		/// Each instance gets a fresh guid. The Guid constructor overwrites it after this() has
		/// run.
		/// </summary>
		private Guid _guid = System.Guid.NewGuid();
		private int _nHandle = -1;
		/// <summary>
		/// The two buffers are created in the parameterless constructor, so every constructor path
		/// has them.
		/// </summary>
		private List<ulong>				_timeStampBuffer;		// buffer for time stamps of the samples
		private List<object>			_valueBuffer;			// buffer for the values of the samples sample
        private IAxisSettings m_yAxisSettings;

		#endregion
		#region constructors

		public TraceVariable()
		{
			_timeStampBuffer = new List<ulong>();
			_valueBuffer = new List<object>();

			// Each variable gets its own value-axis preset spanning -12 to 12, separate from any
			// shared axis object.
			m_yAxisSettings = AxisSettings.CreateDefault(false);
		}

		/// <summary>
		/// this() runs first, so the buffers and axis settings exist before the given guid replaces
		/// the generated one.
		/// </summary>
		public TraceVariable(Guid gd) : this()
		{
			_guid = gd;
		}

		#endregion
		#region properties

		// attributes of the variable

		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerializationAttribute("VariableName")]
		public string stVariableName
		{
			get { return _stVariableName; }
			// Non-ASCII characters are lost on assignment; for example "Müller" is stored as
			// "M?ller".
			set { _stVariableName = ToASCII(value); }
		}

		/// <summary>
		/// returns an ascii-string.
		/// All characters of "st" which are not available in the ascii-codepage 
		/// are replaced with a specific character defined by .NET
		/// </summary>
		/// <param name="st"></param>
		/// <returns></returns>
		static string ToASCII(string st)
		{
			// Encodes to ASCII bytes and decodes them back. Characters outside 0–127 become the
			// encoder's replacement byte.
			return System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(st));
		}

		[StorageVersion("3.3.2.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerializationAttribute("PlotLib")]
		public Hashtable htPlotLib
		{
			get 
			{ 
				// A null assigned through the setter is replaced here, so this getter never
				// returns null.
				if (_htPlotLib == null)
				{ 
					_htPlotLib = new Hashtable();
				}
				return _htPlotLib; 
			}
			set { _htPlotLib = value; }
		}

		/// <summary>
		/// This property carries only a duplication attribute and no serialization or
		/// storage-version attribute.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Reference)]
		public ITraceMgrInfo tmiVariableInfo
		{
			get 
			{
				// Created on first read, like htPlotLib.
				if (_tmiVariable == null)
				{ 
					_tmiVariable = new TraceMgrInfo();
				}
				return _tmiVariable; 
			}
			set 
			{ 
				_tmiVariable = value; 
			}
		}		

		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[DefaultSerializationAttribute("GraphColor")]
		public int nGraphColor
		{
			get { return _nGraphColor; }
			set { _nGraphColor = value; }
		}

		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerializationAttribute("GraphName")]
		public string stGraphName
		{
			get { return _stGraphName; }
			set { _stGraphName = value; }
		}

		[DefaultSerializationAttribute("GraphType")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		public int nGraphType
		{
			get { return _nGraphType; }
			set { _nGraphType = value; }
		}

		[DefaultSerializationAttribute("Visible")]
		[StorageVersion("3.3.2.0")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		public bool bVisible
		{
			get { return _bVisible; }
			set { _bVisible = value; }
		}

		[StorageVersion("3.3.0.0")]
		[DefaultSerializationAttribute("MaxWarningArea")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		public float fMaxWarningArea
		{
			get { return _fMaxWarningArea; }
			set { _fMaxWarningArea = value; }
		}

		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerializationAttribute("ActivateMaxWarning")]
		public bool bActivateMaxWarning
		{
			get { return _bActivateMaxWarning; }
			set { _bActivateMaxWarning = value; }
		}

		[DefaultSerializationAttribute("MaxColor")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		public int nMaxColor
		{
			get { return _nMaxColor; }
			set { _nMaxColor = value; }
		}

		[DefaultSerializationAttribute("MinWarningArea")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		public float fMinWarningArea
		{
			get { return _fMinWarningArea; }
			set { _fMinWarningArea = value; }
		}

		[DefaultSerializationAttribute("ActivateMinWarning")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		public bool bActivateMinWarning
		{
			get { return _bActivateMinWarning; }
			set { _bActivateMinWarning = value; }
		}

		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		[DefaultSerializationAttribute("MinColor")]
		public int nMinColor
		{
			get { return _nMinColor; }
			set { _nMinColor = value; }
		}

		[DefaultSerializationAttribute("YAxis")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		public int nYAxis
		{
			get { return _nYAxis; }
			set { _nYAxis = value; }
		}

		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerializationAttribute("guid")]
		public Guid guid
		{
			get { return _guid; }
			set { _guid = value; }
		}

        /// <summary>
        /// Like tmiVariableInfo, this property has no serialization attribute. It starts at -1
        /// until assigned.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Clone)]
        public int nHandle
        {
			get { return _nHandle; }
			set { _nHandle = value; }
		}

		//attributes of the time stamp and value buffer

		/// <summary>
		/// Is used to get the buffer of the time stamps or to set the buffer of the time stamps.
		/// </summary>
        public object[] Times
        {
            get
            {
                // Returns a new array of boxed ulongs, so changes to the array do not reach the
                // buffer.
                object[] result = new object[_timeStampBuffer.Count];
                for (int i = 0; i != result.Length; i++)
                {
                    result[i] = _timeStampBuffer[i];
                }
                return result;
            }
            set
            {
                // The buffer is cleared before the input is read. A null array or an element that
                // is not exactly a boxed ulong (a boxed int, for example) throws part-way and
                // leaves the buffer empty or only partly filled.
                _timeStampBuffer.Clear();
                foreach (object time in value) 
                {
                    _timeStampBuffer.Add((ulong)time);       
                }
            }
        }

        /// <summary>
        /// Is used to get the buffer of the values or to set the buffer of the values.
        /// </summary>
		public object[] Values
		{
			get 
            { 
                // Returns a copy of the list; the sample objects themselves are shared.
                return _valueBuffer.ToArray(); 
            }
			set 
            {
                _valueBuffer.Clear();
                // A null array makes AddRange throw after the Clear, leaving the buffer empty.
                _valueBuffer.AddRange(value);
            }
		}

		/// <summary>
		/// Exposes the live list, unlike Times, so callers can add to or remove from the buffer
		/// directly.
		/// </summary>
		public List<ulong> TimeStampBuffer
		{
			get { return _timeStampBuffer; }
		}

		public List<object> ValueBuffer
		{
			get { return _valueBuffer; }
		}

        [StorageVersion("3.4.3.0")]
        [DefaultSerialization("YAxisSettings")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        public IAxisSettings YAxisSettings
        {
            // The setter accepts null and does not fall back to a default.
            get { return m_yAxisSettings; }
            set { m_yAxisSettings = value; }
        }
        #endregion
    }	
}
