/*
 * Builds a runtime trace element of type VisuFbElemRuntimeTrace without helpers: every value is
 * held in its own field, and SetVisualElementMembers writes each one straight to the element. Only
 * the position is conditional. The application, the trace packet, the cursor and overwrite flags
 * and the seven control-variable names are written on every call, as null or false when never
 * assigned. The control variables form a start/stop/reset group plus a save group and a load
 * group, each with a trigger variable and a filename variable.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.UnitConversionObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.VisualElem.ElementCreation.Elements
{
	internal sealed class RuntimeTraceCreator : Common.AbstractVisualElemCreator, IRuntimeTraceCreator
	{
		private System.Drawing.Rectangle _position;
		private bool _bShowCursor;
		private bool _bOverwriteExistingTrace;

		/// <summary>
		/// Both are only passed through as objects; this class does nothing with them except write
		/// them to m_sApplication and Trace.
		/// </summary>
		private INameGuidObject _application;
		private ITraceMgrPacketContainer _packet;

		private string _stResetTriggerVariable;
		private string _stStartTraceVariable;
		private string _stStopTraceVariable;
		private string _stStoreTraceVariable;
		private string _stStoreTraceFilenameVariable;
		private string _stRestoreTraceVariable;
		private string _stRestoreTraceFilenameVariable;

		/// <summary>
		/// Tracks whether Position was assigned, because an unset Rectangle is all zeros and could
		/// not be told apart from a real one.
		/// </summary>
		private bool _bPositionSet;


		protected override string TypeName
		{
			get { return "VisuFbElemRuntimeTrace"; }
		}


		protected override void SetVisualElementMembers(GenericVisualElem genericVisualElem)
		{
			// The rectangle is split into four integer members, so a Position of X 10, Y 20, width
			// 300 and height 200 writes iX 10, iY 20, iWidth 300 and iHeight 200.
			if (_bPositionSet)
			{
				SetVisualElementMember(genericVisualElem, "m_StaticPosition.iX", _position.X);
				SetVisualElementMember(genericVisualElem, "m_StaticPosition.iY", _position.Y);
				SetVisualElementMember(genericVisualElem, "m_StaticPosition.iWidth", _position.Width);
				SetVisualElementMember(genericVisualElem, "m_StaticPosition.iHeight", _position.Height);
			}
			// Written unconditionally, so a null application or packet is passed to
			// SetVisualElementMember as null rather than skipped.
			SetVisualElementMember(genericVisualElem, "m_sApplication", _application);
			SetVisualElementMember(genericVisualElem, "Trace", _packet);
			SetVisualElementMember(genericVisualElem, "ShowCursor", _bShowCursor);

			SetVisualElementMember(genericVisualElem, "m_xOverwriteExistingTrace", _bOverwriteExistingTrace);

			// Each control variable is a string handed over unchanged, and each filename variable
			// sits beside its trigger in the save or load configuration.
			SetVisualElementMember(genericVisualElem, "ControlVariables.pVarResetTrigger", _stResetTriggerVariable);
			SetVisualElementMember(genericVisualElem, "ControlVariables.pVarStartTrace", _stStartTraceVariable);
			SetVisualElementMember(genericVisualElem, "ControlVariables.pVarStopTrace", _stStopTraceVariable);
			SetVisualElementMember(genericVisualElem, "ControlVariables.saveConfiguration.pVarSaveTrace", _stStoreTraceVariable);
			SetVisualElementMember(genericVisualElem, "ControlVariables.saveConfiguration.pVarSaveTraceFilename", _stStoreTraceFilenameVariable);
			SetVisualElementMember(genericVisualElem, "ControlVariables.loadConfiguration.pVarLoadTrace", _stRestoreTraceVariable);
			SetVisualElementMember(genericVisualElem, "ControlVariables.loadConfiguration.pVarLoadTraceFilename", _stRestoreTraceFilenameVariable);
		}


		protected override IEnumerable<object> GetUnderlyingCreators()
		{
			// No helpers are composed, so the list is empty.
			return new object[0];
		}


		public System.Drawing.Rectangle Position
		{
			get
			{
				// Reading Position before it was set throws InvalidOperationException instead of
				// returning an empty rectangle.
				if (_bPositionSet) return _position;
				throw new System.InvalidOperationException();
			}
			set
			{
				_position = value;
				_bPositionSet = true;
			}
		}


		public ITraceMgrPacketContainer Packet
		{
			get { return _packet; }
			set { _packet = value; }
		}


		public INameGuidObject Application
		{
			get { return _application; }
			set { _application = value; }
		}


		public bool ShowCursor
		{
			get { return _bShowCursor; }
			set { _bShowCursor = value; }
		}


		public bool OverwriteExistingTrace
		{
			get { return _bOverwriteExistingTrace; }
			set { _bOverwriteExistingTrace = value; }
		}


		public string ResetTriggerVariable
		{
			get { return _stResetTriggerVariable; }
			set { _stResetTriggerVariable = value; }
		}


		public string StartTraceVariable
		{
			get { return _stStartTraceVariable; }
			set { _stStartTraceVariable = value; }
		}


		public string StopTraceVariable
		{
			get { return _stStopTraceVariable; }
			set { _stStopTraceVariable = value; }
		}


		public string StoreTraceVariable
		{
			get { return _stStoreTraceVariable; }
			set { _stStoreTraceVariable = value; }
		}


		public string StoreTraceFilenameVariable
		{
			get { return _stStoreTraceFilenameVariable; }
			set { _stStoreTraceFilenameVariable = value; }
		}


		public string RestoreTraceVariable
		{
			get { return _stRestoreTraceVariable; }
			set { _stRestoreTraceVariable = value; }
		}


		public string RestoreTraceFilenameVariable
		{
			get { return _stRestoreTraceFilenameVariable; }
			set { _stRestoreTraceFilenameVariable = value; }
		}
	}
}
