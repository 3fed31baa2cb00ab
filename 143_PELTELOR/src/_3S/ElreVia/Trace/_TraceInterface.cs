using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Handler for fcursor events
	/// </summary>
	public delegate void EventHandlerFCursor(object sender, EventArgsFCursor eventArgs);

	/// <summary> 
	/// Edit actions that can be initialized through menu item click 
	/// </summary>
	public enum EditAction
	{
		/// <summary>
		/// None is the zero value, so a default or uninitialized EditAction means no action is run.
		/// </summary>
		None,
		/// <summary>
		/// Passed to OpenConfiguration to open the editor and then run the add-variable step.
		/// </summary>
		AddVariable, // add a variable to tracen
	}

	/// <summary>
	/// Takes one signal and returns its value as display text. Its result is shown as is, so it
	/// should not return null.
	/// </summary>
	internal delegate string GetCursorValueStringT(TraceSignal ts);

	/// <summary>
	/// Result of checking a trace variable
	/// </summary>
	internal enum ETraceVarResult
	{
		/// <summary>
		/// Values are numbered explicitly, so reordering members does not change them. Zero is OK,
		/// and every other value names a reason the variable was rejected.
		/// </summary>
		OK = 0,
		MonitoringNotSupportedByDevice = 1,
		InvalidExpression = 2,
		MonitoringAttributeMissing = 3,
		ParameterNotFound = 4,
		InvalidParameter = 5,
		InvalidParameterType = 6,
		ComplexBitAccessNotSupported = 7,
	}

	/// <summary>
	/// Trace <see cref="PELTELOR.ElreVia.Core.Objects.IEditor"/>
	/// </summary>
	public interface ITraceEditor : PELTELOR.ElreVia.Core.Objects.IEditor, PELTELOR.ElreVia.Core.Views.IEditorView, PELTELOR.ElreVia.Core.Views.IView, PELTELOR.ElreVia.Core.Printing.IPrintableEx
	{
		/// <summary>
		/// Exposes the meta object of the edited trace object alongside the editor and view
		/// contracts inherited above.
		/// </summary>
		PELTELOR.ElreVia.Core.Objects.IMetaObject MetaObject { get; }

		/// <summary>
		/// Is this a device trace, i.e. the recording is stored in one device object
		/// </summary>
		/// <returns>true is device trace, i.e. only one recording</returns>
		bool IsDeviceTrace();

		/// <summary>
		/// Is connected to device and device online?
		/// </summary>
		/// <returns>
		/// Is online?
		/// </returns>
		bool IsOnline();

		/// <summary>
		/// Is trace running?
		/// </summary>
		/// <returns>
		/// Is running?
		/// </returns>
		bool IsRunning();

		bool IsLoggedIn();

		/// <summary>
		/// Is the configuration equal to the driver configuration?
		/// </summary>
		/// <returns>
		/// equal to DriverConfiguration?
		/// </returns>
		bool ViewSettingsEqualToConfig();

		/// <summary>
		/// Has the traced data?
		/// </summary>
		bool HasData();

		/// <summary>
		/// Can we stretch the trace (adapt view window such that all traced values are visible)
		/// </summary>
		/// <returns>can stretch</returns>
		bool CanStretch();

		/// <summary>
		/// Can we compress all values of the trace into the view window?
		/// </summary>
		/// <returns>can compress</returns>
		bool CanCompress();

		/// <summary>
		/// Device Guid
		/// </summary>
		Guid DeviceGuid { get; }

		/// <summary>
		/// Stretch the trace recording over the complete duration of the trace buffer.
		/// </summary>
		void Stretch();

		/// <summary>
		/// Compress all recorded values into the view window
		/// </summary>
		void Compress();

		/// <summary>
		/// Get number of fcursors
		/// </summary>
		/// <returns> number of fcurson</returns>
		int GetNumFCursors();

		/// <summary>
		/// Get all static cursors of the trace. List is read-only.
		/// </summary>
		IList<PELTELOR.ElreVia.FPlot.FCursor> FCursors { get; }

		/// <summary>
		/// Add a new static cursor (at begin of X-axis).
		/// </summary>
		void AddFCursor();

		/// <summary>
		/// Remove all fcursor
		/// </summary>
		void RemoveFCursors();

		TraceManager Manager { get; }

		/// <summary>
		/// Save the old format trace config and recorded data</summary>
		/// <param name="stFileName">file name</param>
		void SaveTrace(string stFileName);

		/// <summary>
		/// Load the old format trace configuration and recorded data
		/// </summary>
		/// <param name="stFileName">file to load trace from</param>
		/// <param name="stErrMsg">error message (set by return value false only)</param>
		/// <returns>success</returns>
		bool LoadTrace(string stFileName, out string stErrMsg);

		/// <summary>Save the symbolic trace configuration (for example ElreVia v3.3 format)</summary>
		/// <param name="stFileName">file name</param>
		void ExportSymbolicTraceConfig(string stFileName);

		/// <summary>
		/// Interaction mode of trace (using the mouse)
		/// </summary>
		Plotter.EMode InteractionMode { get; set; }

		/// <summary>
		/// Runtime trace record
		/// </summary>
		TraceRec Record { get; }

		/// <summary>
		/// Trace configuration
		/// </summary>
		PELTELOR.ElreVia.TraceObject.ITraceSettings TraceSettings { get; }

		/// <summary>
		/// Channel layout of trace.
		/// </summary>
		bool MultiChannel { get; set; }

		/// <summary>
		/// start the trace on plc
		/// </summary>
		void Start();

		/// <summary>
		///  stop the trace on plc
		/// </summary>
		void Stop();

		/// <summary>
		/// Reset the trace => internal trace recording is cleared
		/// </summary>
		void ResetTrace();

		/// <summary>
		/// Reset the view settings to the original configuration
		/// </summary>
		void ResetViewSettings();

		/// <summary>
		/// Download current configuration to device/driver
		/// </summary>
		void DownloadTrace();

		/// <summary>
		/// Start trace via driver plug-in command "UploadConfigDeviceTrace2"
		/// Asynchronously read digital configuration; should not block, otherwise the device driver cannot call TraceMgrAppendData
		/// </summary>
		void UploadTrace();

		/// <summary>
		/// upload trace config to trace recording
		/// </summary>
		void UploadToDeviceTrace(TraceRec tr);

		/// <summary>
		/// get trace application prefix
		/// </summary>
		string ApplicationPrefix { get; }

		/// <summary>
		/// Get the x-coordinate text where the first cursor is located
		/// </summary>
		string GetCursorTimeString();

		/// <summary>
		/// Get the formatted string of the current mouse position
		/// </summary>
		string MousePositionString { get; }

		/// <summary>
		/// Get the signal related to the selected item in the grid
		/// (Only for Grid View mode and if an item in the column
		/// Variable is selected otherwise it returns null.)
		/// </summary>
		TraceSignal GetSelectedSignal();

		/// <summary>
		/// Get the trigger variable name preceeded with the trigger edge character
		/// (or empty if no trigger defined).
		/// </summary>
		/// <param name="bFormat">format text</param>
		string GetTriggerText(bool bFormat);

		/// <summary>
		/// Get the cursor 1 value as a string.
		/// </summary>
		/// <param name="tv">trace variable</param>
		string GetFCursorValue(PELTELOR.ElreVia.TraceObject.ITraceVariable tv);

		/// <summary>
		/// Determines whether this instance can auto fit.
		/// </summary>
		bool CanAutoFit { get; }

		/// <summary>
		/// Automatically fits vertical zoom and offset of selected signal 
		/// so that it fits perfectly into the view area. if signal selected
		/// (Only in Grid View available.)
		/// </summary>
		void AutoFit();

		/// <summary>
		/// Opens the dialog to add new variable.
		/// </summary>
		void AddVariable();

		/// <summary>
		/// Opens Trace editor and executes the specified action.
		/// </summary>
		/// <param name="ea">Edit action that should test if properly initialized</param>
		void OpenConfiguration(EditAction ea);

		/// <summary>
		/// Sets the ConnectionMode in TraceMgrPacket2.
		/// </summary>
		void SharedConnectDeviceTrace();
	}

	/// <summary>Trace <see cref="ITreeTableNode"/></summary>
	public interface ITraceNode : ITreeTableNode
	{
		/// <summary>
		/// Each node is either a trace record node or a settings node, as told apart by IsRecord.
		/// The dialog given here is a Windows Forms UserControl.
		/// </summary>
		void FillData(System.Windows.Forms.UserControl dlg);

		/// <summary>Is node trace record node (not settings node)?</summary>
		bool IsRecord();

		void SaveData();
	}

	/// <summary>
	/// This is internal, so signal-backed tree nodes are only visible inside this assembly.
	/// </summary>
	internal interface ISignalNode : ITreeTableNode
	{
		/// <summary>
		/// Gives tree code direct access to the TraceSignal behind a node without searching the
		/// record.
		/// </summary>
		TraceSignal Signal { get; }
	}

	/// <summary>
	/// This is the result of IDataSource.PrepareReadData. The out message that comes with it is
	/// never null and is empty when there is nothing to report.
	/// </summary>
	public enum ReadResult
	{
		/// <summary>
		/// This is the only result after which ReadVariableData may be called, which keeps the
		/// sample counts of values and timestamps equal.
		/// </summary>
		OK,
		/// <summary>
		/// This is neither success nor a failure, so callers must handle it on its own and not as
		/// an error.
		/// </summary>
		TraceStopped,
		/// <summary>
		/// TemporaryError and Error are separate values, so a caller can retry one and give up on
		/// the other without parsing the message text.
		/// </summary>
		TemporaryError,
		Error
	}

	/// <summary>
	/// A null first means failure, and second then holds the message that goes into the export's
	/// error text. On success second is not read.
	/// </summary>
	internal delegate PELTELOR.ElreVia.Utilities.Pair<IType, string> DetermineTypeT(string stVarName);

	/// <summary>
	/// Data recording source
	/// </summary>
	internal interface IDataSource : IDisposable
	{
		/// <summary> Register/Activate polling or event watches. </summary>
		void RegisterWatches(PELTELOR.ElreVia.TraceObject.ITraceRecord tr);

		/// <summary>
		/// Unactivate and unregister event watches. After next call to
		/// <see cref="ResetTrigger"/>, we have to connect again.
		/// </summary>
		void UnRegisterWatches();

		/// <summary>Reset the trigger after each cycle in Trigger-and-Hold trace (no-op for polling and free-running).</summary>
		void ResetTrigger(PELTELOR.ElreVia.TraceObject.ITraceRecord tr);

		/// <summary>
		/// Prepare reading the data (transparent; simply store last error message of as a string).
		/// </summary>
		/// <param name="stErrorMsg">
		/// empty string, or error message. Not null! Use it only, if device trace has returned TrcInvalidValue or TrcTemporaryError.
		/// </param>
		/// <returns>success</returns>
		ReadResult PrepareReadData(PELTELOR.ElreVia.TraceObject.ITraceRecord tr, out string stErrorMsg);

		/// <summary>
		/// Read data from trace buffer. Guarantee identity of number of samples between variables content and timestamps;
		/// To do so, the trace record has to call <see cref="PrepareReadData"/> and only if it returns success, call this method.
		/// </summary>
		/// <param name="tv">Trace variable to read data for; finally check for error stored in Record</param>
		/// <param name="ts">result</param>
		/// <param name="ys">result</param>
		/// <returns>success; if yes, <see cref="ReadResult.OK" /></returns>
		bool ReadVariableData(PELTELOR.ElreVia.TraceObject.ITraceRecord tr, PELTELOR.ElreVia.TraceObject.ITraceVariable tv, out IList<UInt64> ts, out IList<object> ys);

		/// <summary>In case of events, unregistered DataSinkObject</summary>
		bool WatchesRegistered { get; }

		/// <summary>
		/// Download the configuration (create trace packet...)
		/// </summary>
		bool Download();

		/// <summary>
		/// connect to plc
		/// </summary>
		/// <param name="trCur"> current trace record</param>
		bool Login(PELTELOR.ElreVia.TraceObject.ITraceRecord trCur);

		/// <summary>
		/// disconnect to plc
		/// </summary>
		void Logout();

		/// <summary>
		/// Is logged in
		/// </summary>
		/// <returns>
		/// logged or not
		/// </returns>
		bool IsLoggedIn();

		/// <summary>
		/// Compares the packet of the device and the TraceRecord
		/// </summary>
		bool IsUpToDate(PELTELOR.ElreVia.TraceObject.ITraceRecord tr);

		/// <summary>
		/// start the trace on plc
		/// </summary>
		bool Start();

		/// <summary>
		/// stop the trace on plc 
		/// </summary>
		bool Stop();

		/// <summary>
		/// Is the trace running?
		/// </summary>
		/// <returns>
		/// the status of the trace
		/// </returns>
		bool IsRunning();
	}
}
