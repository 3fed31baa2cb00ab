using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Breakpoints;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace PELTELOR.ElreVia.ScriptDriverOnline
{
	/// <summary>
	/// Class implements the online functionality based an a opened online connection to a device.
	/// </summary>
	class OnlineApplication : IScriptOnlineApplication2, IDisposable, IEquatable<OnlineApplication>
	{
		#region Structure

		/// <summary>
		/// IScriptObject instance which is the base object of this class instance.
		/// </summary>
		private readonly IScriptObject _scriptObject;

		/// <summary>
		/// Execution event arguments.
		/// </summary>
		private readonly ScriptExecutionEventArgs _executionArgs;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="scriptObject">Script object.</param>
		/// <param name="scriptExecutionEventArgs">Execution event arguments.</param>
		/// <exception cref="ArgumentException">Raised if the given object is no application object.</exception>
		public OnlineApplication(IExtendedObject<IScriptObject> scriptObject, ScriptExecutionEventArgs scriptExecutionEventArgs)
		{
			_scriptObject = scriptObject.BaseObject;
			_executionArgs = scriptExecutionEventArgs;

			IMetaObjectStub objectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(_scriptObject.handle, _scriptObject.guid);
			// Only application objects are accepted; the check uses the object's type, not the
			// script object itself.
			if (!typeof(IApplicationObject).IsAssignableFrom(objectStub.ObjectType))
			{
				throw new ArgumentException(Resources.GivenObjectIsNoApplicationObject);
			}

			// Online access is restricted to applications of the primary project, which
			// GetDevicePrefixedApplicationName also relies on.
			if (!_scriptObject.project.BaseObject.primary)
			{
				throw new ArgumentException(Resources.OnlineApplicationMustBeOfPrimaryProject);
			}

			// Reading Application makes construction fail unless an online application exists for
			// this object.
			if (Application == null)
			{
				throw new InvalidOperationException(Resources.CannotGetIOnlineApplicationInstance);
			}
		}
		#endregion

		#region IScriptOnlineApplication / IScriptOnlineApplication2

		/// <summary>
		/// Login on the online connection.
		/// </summary>
		/// <param name="onlineChangeOption">Detailed online change option.</param>
		/// <param name="bDeleteForeignApps">Option for deleting foreign applications from target.</param>
		/// <exception cref="Exception">Raised if an errors occurred while logging on. An errors occurs if a connection to online devices is not possible or a connection was not established.</exception>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		public void login(OnlineChangeOption onlineChangeOption, bool bDeleteForeignApps)
		{
			List<string> aBatchArgs = new List<string>();
			// The first batch argument is the application name qualified by its parent devices.
			aBatchArgs.Add(GetDevicePrefixedApplicationName(_scriptObject.guid));
			aBatchArgs.Add("omit-result-dialog");

			// Stay logged in on connections to the target
			aBatchArgs.Add("stay-logged-in");

			// set detailed online change option
			switch (onlineChangeOption)
			{
				// Use online change, if possible, otherwise download
				case OnlineChangeOption.Try:
					aBatchArgs.Add("online-change=try");
					break;
				// Use online change, even if online change information is missing or incompatible
				case OnlineChangeOption.Force:
					aBatchArgs.Add("online-change=force");
					break;
				// Always download without online change
				case OnlineChangeOption.Never:
					aBatchArgs.Add("online-change=never");
					break;
			}

			// set delete option
			if (bDeleteForeignApps)
			{
				aBatchArgs.Add("delete-old-apps");
			}

			// This command reports failures through CommandWrapper, but a login that silently does
			// not happen is only detected by the check below.
			CommandWrapper.ExecuteCommand(MULTIPLE_DOWNLOAD_COMMAND_GUID, aBatchArgs.ToArray());

			if (!is_logged_in)
			{
				throw new Exception(Resources.LoginFailed);
			}

			// The UI is told about the login only after the target reports a known state.
			WaitForCondition(ApplicationStateDefined);

			OnlineUIManager.Login(_scriptObject.guid);
		}

		/// <summary>
		/// Logout from online connection.
		/// </summary>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		public void logout()
		{
			IOnlineApplication onlineApplication = Application;

			// Logging out when already logged out does nothing.
			if (onlineApplication.IsLoggedIn)
			{
				onlineApplication.Logout();
			}
		}

		/// <summary>
		/// Access if the application is logged in.
		/// </summary>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		public bool is_logged_in
		{
			get
			{
				return Application.IsLoggedIn;
			}
		}

		/// <summary>
		/// Start to run the application on target.
		/// </summary>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection, if the application state is not defined or if the online application instance can't be got.</exception>
		public void start()
		{
			WaitForCondition(ApplicationStateDefined);

			ApplicationState applicationState = Application.ApplicationState;

			// Starting is allowed only from the stopped states or a breakpoint halt.
			if (applicationState != ApplicationState.Debug_Stopped && applicationState != ApplicationState.Run_Stopped && applicationState != ApplicationState.Breakpoint)
			{
				throw new InvalidOperationException(string.Format(Resources.CannotStartIfApplicationStateIsX0, applicationState));
			}

			Application.Start();
			// Start returns before the target runs, so the call waits for Run_Running within the
			// timeout.
			WaitForCondition(ApplicationStateRunning);
		}

		/// <summary>
		/// Stop to run the application on target.
		/// </summary>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection, if the application state is not defined or if the online application instance can't be got.</exception>
		public void stop()
		{
			WaitForCondition(ApplicationStateDefined);

			ApplicationState applicationState = Application.ApplicationState;

			// Stopping is refused when the state is unknown, already stopped, or halted at a
			// breakpoint.
			if (applicationState == ApplicationState.Unknown || applicationState == ApplicationState.Run_Stopped || applicationState == ApplicationState.Breakpoint)
			{
				throw new InvalidOperationException(string.Format(Resources.CannotStopIfApplicationStateIsX0, applicationState));
			}

			Application.Stop();

			// The call returns only after the target reports Run_Stopped or the timeout expires.
			WaitForCondition(ApplicationStateStopped);
		}

		/// <summary>
		/// Access application state.
		/// </summary>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		public ApplicationState application_state
		{
			get
			{
				return Application.ApplicationState;
			}
		}

		/// <summary>
		/// Access operation state.
		/// </summary>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		public OperatingState operation_state
		{
			get
			{
				return Application.OperatingState;
			}
		}

		/// <summary>
		/// Create a boot application in flash memory.
		/// </summary>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		/// <exception cref="OnlineCommandFailedException">Raised if the creation of the boot application failed for some reason.</exception>
		public void create_boot_application()
		{
			IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_scriptObject.handle);

			Guid activeApplication = project.ActiveApplication;

			bool bUpdateActiveApplication = activeApplication != _scriptObject.guid;

			try
			{
				if (bUpdateActiveApplication)
				{
					project.ActiveApplication = _scriptObject.guid;
				}

				// The command acts on the project's active application, so this application is
				// made active only for the duration of the call.
				CommandWrapper.ExecuteCommand(CREATE_BOOT_APP_GUID, new string[] { });
			}

			finally
			{
				// This runs in finally, so the previous active application is restored even when
				// the command throws.
				if (bUpdateActiveApplication)
				{
					project.ActiveApplication = activeApplication;
				}
			}
		}

		/// <summary>
		/// Download the source code into target which is available on it.
		/// </summary>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		/// <exception cref="OnlineCommandFailedException">Raised if the source download failed for some reason.</exception>
		public void source_download()
		{
			IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(_scriptObject.handle);

			Guid activeApplication = project.ActiveApplication;
			
			bool bUpdateActiveApplication = activeApplication != _scriptObject.guid;

			try
			{
				if (bUpdateActiveApplication)
				{
					project.ActiveApplication = _scriptObject.guid;
				}

				// The same temporary switch of the active application as for the boot application
				// applies here.
				CommandWrapper.ExecuteCommand(SOURCE_DOWNLOAD_GUID, new string[] { });
			}

			finally
			{
				if (bUpdateActiveApplication)
				{
					project.ActiveApplication = activeApplication;
				}
			}
		}

		/// <summary>
		/// Set the value of an expression as prepared value.
		/// </summary>
		/// <param name="stExpression">Expression to set the value.</param>
		/// <param name="stText">Prepared text.</param>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		/// <exception cref="ArgumentException">Raised if <paramref name="stExpression"/> is invalid, e.g. nonexisting variables or types mismatch.</exception>
		public void set_prepared_value(string stExpression, string stText)
		{
			IOnlineVarRef onlineVarRef = GetVarRef(stExpression);

			object valueToPrepare = null;

			// A null or empty text clears the prepared value.
			if (string.IsNullOrEmpty(stText))
			{
				valueToPrepare = null;
			}
			else if ("<Unforce>".Equals(stText))
			{
				valueToPrepare = PreparedValues.Unforce;
			}
			else if ("<Unforce and restore>".Equals(stText))
			{
				valueToPrepare = PreparedValues.UnforceAndRestore;
			}
			else
			{
				TypeClass typeClass = default(TypeClass);
				// Any other text is parsed as an IEC literal; the type class it yields is not
				// used.
				LanguageModelManager.GetConverterFromIEC().GetLiteralValue(stText, ref valueToPrepare, ref typeClass);
			}

			onlineVarRef.PreparedValue = valueToPrepare;
		}

        /// <summary>
        /// Enables or disables unforcing for an expression which has been forced.
        /// </summary>
        /// <param name="stExpression">Expression that identifies the watch position in the code.</param>
        /// <param name="bRestore">Indicates a restore marking.</param>
        public void set_unforce_value(string stExpression, bool bRestore)
        {
            IOnlineVarRef onlineVarRef = GetVarRef(stExpression);

            if (bRestore)
            {
                onlineVarRef.PreparedValue = PreparedValues.UnforceAndRestore;
            }
            else
            {
                onlineVarRef.PreparedValue = PreparedValues.Unforce;
            }
        }

		/// <summary>
		/// Returns the text representation of the prepared value.
		/// </summary>
		/// <param name="stExpression">Expression to get the prepared value from.</param>
		/// <returns>Text of prepared value. <code>null</code> if no prepared value is available or the prepared value is empty.</returns>
		/// <exception cref="ArgumentException">Raised if <paramref name="stExpression"/> is invalid, e.g. nonexisting variables or types mismatch.</exception>
		public string get_prepared_value(string stExpression)
		{
			IOnlineVarRef onlineVarRef = GetVarRef(stExpression);
			object value = onlineVarRef.PreparedValue;
			if (value == null)
				return null;
			// The markers are compared by reference to the shared marker objects.
			if (value == PreparedValues.Unforce)
				return "<Unforce>";
			if (value == PreparedValues.UnforceAndRestore)
				return "<Unforce and restore>";
			// Other values are formatted using the type class of the watched expression.
			IConverterToIEC converter = LanguageModelManager.GetConverterToIEC(false, false, DisplayMode.ExtendedRightJustified);
			TypeClass typeClass = onlineVarRef.Expression.Type.Class;
			string text = converter.GetLiteralText(value, typeClass);

			return text;
		}

		/// <summary>
		/// Read the value of an expression.
		/// </summary>
		/// <param name="stExpression">Expression to read.</param>
		/// <returns>Formatted value. <code>null</code> if no value is available.</returns>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		/// <exception cref="ArgumentException">Raised if <paramref name="stExpression"/> is invalid, e.g. nonexisting variables or types mismatch.</exception>
		/// <exception cref="InvalidOperationException">Raised if reading the value is not possible.</exception>
		public string read_value(string stExpression)
		{
			IOnlineVarRef onlineVarRef = GetVarRef(stExpression);

			// Monitoring is resumed and then awaited until the watch leaves Refreshing and
			// Preparing, so the value read is not stale.
			onlineVarRef.ResumeMonitoring();
			WaitForCondition(delegate
				{
					return onlineVarRef.State != VarRefState.Refreshing && onlineVarRef.State != VarRefState.Preparing;
				});

			// A null value means no value is available and is returned as null rather than text.
			object value = onlineVarRef.Value;

			if (value == null)
			{
				return null;
			}

			IConverterToIEC converter = LanguageModelManager.GetConverterToIEC(false, false, DisplayMode.ExtendedRightJustified);
			TypeClass typeClass = onlineVarRef.Expression.Type.Class;
			string text = converter.GetLiteralText(value, typeClass);

			return text;
		}

		/// <summary>
		/// Read the values of an expression list.
		/// </summary>
		/// <param name="expressions">Expressions to read.</param>
		/// <returns>Formatted values. <code>null</code> entry in the list means that a value is not available.</returns>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		/// <exception cref="ArgumentException">Raised if one expression is invalid, e.g. nonexisting variables or types mismatch.</exception>
		/// <exception cref="InvalidOperationException">Raised if reading the value is not possible.</exception>
		public IList<string> read_values(IEnumerable<string> expressions)
		{
			IList<IOnlineVarRef> varRefs = new List<IOnlineVarRef>();

			// All watches are resumed before the single wait so they refresh together instead of
			// one timeout per expression.
			foreach (string expression in expressions)
			{
				IOnlineVarRef onlineVarRef = GetVarRef(expression);
				onlineVarRef.ResumeMonitoring();
				varRefs.Add(onlineVarRef);
			}

			WaitForCondition(delegate { foreach (IOnlineVarRef varRef in varRefs) { if (varRef.State == VarRefState.Refreshing || varRef.State == VarRefState.Preparing) { return false; } } return true; });

			IList<string> values = new List<string>();
			IConverterToIEC converter = LanguageModelManager.GetConverterToIEC(false, false, DisplayMode.ExtendedRightJustified);
			// The result keeps the input order, with null where a value is unavailable. Duplicate
			// expressions share one cached watch.
			foreach (IOnlineVarRef varRef in varRefs)
			{
				object value = varRef.Value;
				if (value == null)
				{
					values.Add(null);
					continue;
				}
				TypeClass typeClass = varRef.Expression.Type.Class;
				string text = converter.GetLiteralText(value, typeClass);
				values.Add(text);
			}
			return values;
		}

		/// <summary>
		/// Read the values of an expression list.
		/// </summary>
		/// <param name="expressions">Expressions to read.</param>
		/// <returns>Formatted values. <code>null</code> entry in the list means that a value is not available.</returns>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		/// <exception cref="ArgumentException">Raised if one expression is invalid, e.g. nonexisting variables or types mismatch.</exception>
		/// <exception cref="InvalidOperationException">Raised if reading the value is not possible.</exception>
		public IList<string> read_values(params string[] expressions)
		{
			return read_values((IEnumerable<string>)expressions);
		}

		/// <summary>
		/// Returns an array of all expressions which have a raised object flag.
		/// </summary>
		/// <returns>Array with all expressions that have a prepared value.</returns>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		public IList<string> get_prepared_expressions()
		{
			IOnlineVarRef[] onlineVarRefs = Application.PreparedVarRefs;
			IList<string> expressions = new List<string>(onlineVarRefs.Length);

			foreach (IOnlineVarRef onlineVarRef in onlineVarRefs)
			{
				// Entries without a prepared value are skipped, and expression texts are listed
				// only once.
				if (onlineVarRef.PreparedValue != null)
				{
					string expressionText = onlineVarRef.Expression.ToString();
					if (!expressions.Contains(expressionText))
					{
						expressions.Add(expressionText);
					}
				}
			}
			return expressions;
		}

		/// <summary>
		/// Returns an array of all expressions with a forced value.
		/// </summary>
		/// <returns>Array with all expressions with a forced value.</returns>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		public IList<string> get_forced_expressions()
		{
			IOnlineVarRef[] onlineVarRefs = Application.GetForcedVarRefs();
			IList<string> expressions = new List<string>(onlineVarRefs.Length);

			foreach (IOnlineVarRef onlineVarRef in onlineVarRefs)
			{
				string expressionText = onlineVarRef.Expression.ToString();
				if (!expressions.Contains(expressionText))
				{
					expressions.Add(expressionText);
				}
			}
			return expressions;
		}

		/// <summary>
		/// Write prepared values.
		/// </summary>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		/// <exception cref="ValuesFailedException">Raised if writing failed for some prepared values.</exception>
		public void write_prepared_values()
		{
			WriteOrForce(false);
		}

		/// <summary>
		/// Write and force prepared values.
		/// </summary>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		/// <exception cref="ValuesFailedException">Raised if writing failed for some prepared values.</exception>
		public void force_prepared_values()
		{
			WriteOrForce(true);
		}

		/// <summary>
		/// Unforce all expressions, which have a forced value.
		/// </summary>
		/// <exception cref="InvalidOperationException">Raised if the method is called and there is no online connection or if the online application instance can't be got.</exception>
		/// <exception cref="ScriptEngine.BasicFunctionality.ValuesFailedException">Raised if unforcing failed for some expressions.</exception>
		public void unforce_all_values()
		{
			if (!is_logged_in)
			{
				throw new InvalidOperationException(Resources.ApplicationNotLoggedIn);
			}

			IList<string> remainingForceTexts = new List<string>();

			// Prepared references are inspected only when the release reports failure. If it fails
			// with nothing prepared, no exception is raised.
			if (!Application.ReleaseForceValues())
			{
				IOnlineVarRef[] onlineVarRefs = Application.PreparedVarRefs;
				foreach (IOnlineVarRef onlineVarRef in onlineVarRefs)
				{
					if (onlineVarRef.PreparedValue != null)
					{
						remainingForceTexts.Add(onlineVarRef.Expression.ToString());
					}
				}
			}

			if (remainingForceTexts.Count > 0)
			{
				throw new ScriptEngine.BasicFunctionality.ValuesFailedException(remainingForceTexts);
			}
		}

		/// <summary>
		/// Timeout in seconds.
		/// </summary>
		public int timeout
		{
			get
			{
				return _iTimeout;
			}
			set
			{
				_iTimeout = value;
			}
		}
		/// <summary>
		/// The default timeout is 60 seconds; it applies to every wait of this instance.
		/// </summary>
		private int _iTimeout = 60;

		/// <summary>
		/// Returns the current Online UI Service.
		/// </summary>
		private static IOnlineUIServices3 OnlineUIManager
		{
			get
			{
				return (IOnlineUIServices3)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IOnlineUIServices).FullName);
			}
		}

		/// <summary>
		/// Returns the Language Model manager.
		/// </summary>
		/// <value>The Language Model manager.</value>
		private static ILanguageModelManager LanguageModelManager
		{
			get
			{
				return SystemInstances.LanguageModelMgr;
			}
		}

		/// <summary>
		/// The online manager instance of the system.
		/// </summary>
		private static IOnlineManager8 OnlineManager
		{
			get
			{
				return (IOnlineManager8)SystemInstances.OnlineMgr;
			}
		}

		/// <summary>
		/// Returns the online variable reference 
		/// </summary>
		/// <param name="expression">Expression of the variable.</param>
		/// <returns>The online variable reference.</returns>
		private IOnlineVarRef GetVarRef(string expression)
		{
			IOnlineVarRef onlineVarRef;

			// Watches are cached per exact expression text, so repeated reads reuse one watch.
			// Texts that differ only in spacing or case create separate watches.
			if (!_onlineVarRefs.TryGetValue(expression, out onlineVarRef))
			{
				IVarRef varRef = LanguageModelManager.GetVarReference(_scriptObject.guid, expression);
				if (varRef == null)
					throw new ArgumentException("The application has no variable " + expression + ".", "expression");
				onlineVarRef = OnlineManager.CreateWatch(varRef);
				// This instance is registered only when its first watch is created. Dispose
				// therefore unregisters only if at least one watch exists.
				if (_onlineVarRefs.Count == 0)
				{
					OnlineInstanceRegister.Register(_executionArgs, this);
				}
				_onlineVarRefs[expression] = onlineVarRef;
			}

			return onlineVarRef;
		}

		/// <summary>
		/// Returns a bool value if the an application state is defined. 
		/// </summary>
		/// <returns>True if the application state is defined.</returns>
		private bool ApplicationStateDefined()
		{
			return application_state != ApplicationState.Unknown;
		}

		/// <summary>
		/// Returns a bool value if the an application state is stopped. 
		/// </summary>
		/// <returns>True if the application state is stopped.</returns>
		private bool ApplicationStateStopped()
		{
			return application_state == ApplicationState.Run_Stopped;
		}

		/// <summary>
		/// Returns a bool value if the an application state is running. 
		/// </summary>
		/// <returns>True if the application state is running.</returns>
		private bool ApplicationStateRunning()
		{
			return application_state == ApplicationState.Run_Running;
		}

		/// <summary>
		/// Waits for a specified condition or for a timeout.
		/// </summary>
		/// <param name="condition">Method invoked to check a condition.</param>
		/// <exception cref="InvalidOperationException">Raised if there is no online application, because the timeout loop could not get the application state.</exception>
		/// <exception cref="TimeoutException">Raised if the condition could not be reached and the timeout was reached.</exception>
		private void WaitForCondition(BoolFunc condition)
		{
			// Every wait requires a login, so callers that wait throw InvalidOperationException
			// when logged out, even for state checks.
			if (!is_logged_in)
			{
				throw new InvalidOperationException(Resources.ApplicationNotLoggedIn);
			}

			// Pending messages are processed before the first check so the state can already
			// reflect earlier calls, sparing a timer when nothing needs to be awaited.
			System.Windows.Forms.Application.DoEvents();

			if (condition())
			{
				return;
			}

			bool bHaveToWait = true;

			// This is a Windows Forms timer, so Tick runs on this thread, and only while DoEvents
			// pumps messages. The flag is therefore never changed concurrently with the loop.
			using (Timer timer = new Timer())
			{
				// The timeout is in seconds and the Forms timer takes milliseconds, so 60 becomes
				// 60000. Values below 1 are rejected by the timer, and values above 2147483
				// overflow the product.
				timer.Interval = _iTimeout * 1000;
				timer.Tick += delegate(Object sender, EventArgs e)
				{
					timer.Stop();
					bHaveToWait = false;
				};
				timer.Start();

				while (bHaveToWait && !condition())
				{
					// WaitMessage blocks until a message arrives. The timer's tick is itself
					// delivered as a message, so the loop wakes at the latest when the timeout
					// elapses.
					WaitMessage();
					// complete GUI actions which has been waiting in the message q until now
					System.Windows.Forms.Application.DoEvents();
				}
			}

			// The condition is checked once more because it may have become true while the timer
			// tick ended the loop.
			if (!condition())
			{
				throw new TimeoutException();
			}
		}
		delegate bool BoolFunc();

		/// <summary>
		/// Write unwritten prepared values with force or not force.
		/// </summary>
		/// <param name="bForce">True if the values are forced otherwise false.</param>
		/// <exception cref="InvalidOperationException">Raised if the application is not logged in or no online application exists.</exception>
		/// <exception cref="ValuesFailedException">Raised if the forcing or writing is not possible for some values.</exception>
		private void WriteOrForce(bool bForce)
		{
			IOnlineApplication onlineApplication = Application;

			if (!onlineApplication.IsLoggedIn)
			{
				throw new InvalidOperationException(Resources.ApplicationNotLoggedIn);
			}

			IOnlineVarRef[] preparedExpressions = onlineApplication.PreparedVarRefs;

			// With no prepared references nothing is written and no exception is raised.
			if (preparedExpressions != null && preparedExpressions.Length > 0)
			{
				if (bForce)
				{
					onlineApplication.ForceVariables(preparedExpressions);
				}
				else
				{

					onlineApplication.WriteVariables(preparedExpressions);
				}
				// A reference whose prepared value is still set after the write or force is
				// reported as unwritten.
				IList<string> unwrittenExpressions = new List<string>();

				foreach (IOnlineVarRef onlineVarRef in preparedExpressions)
				{
					if (onlineVarRef.PreparedValue != null)
					{
						unwrittenExpressions.Add(onlineVarRef.Expression.ToString());
					}
				}

				if (unwrittenExpressions.Count > 0)
				{
					throw new ScriptEngine.BasicFunctionality.ValuesFailedException(unwrittenExpressions);
				}
			}
		}

		/// <summary>
		/// Returns the application name prefixed with the names of its parent devices.
		/// </summary>
		/// <param name="objectGuid">Guid of the application object.</param>
		/// <returns>The device prefixed application name.</returns>
		private static string GetDevicePrefixedApplicationName(Guid objectGuid)
		{
			StringBuilder stbDevicePrefixedApplicationName = new StringBuilder();

			// This walks up the parent chain to the root. Only application and device objects
			// contribute names, so for device PLC holding application App the result is "PLC.App".
			while (objectGuid != System.Guid.Empty)
			{
				// The primary project is used here, which matches the constructor's requirement
				// that the application belongs to it.
				IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, objectGuid);

				if (typeof(IApplicationObject).IsAssignableFrom(metaObjectStub.ObjectType) || typeof(IDeviceObject).IsAssignableFrom(metaObjectStub.ObjectType))
				{
					if (stbDevicePrefixedApplicationName.Length == 0)
					{
						stbDevicePrefixedApplicationName.Insert(0, metaObjectStub.Name);
					}
					else
					{
						stbDevicePrefixedApplicationName.Insert(0, metaObjectStub.Name + ".");
					}
				}

				objectGuid = metaObjectStub.ParentObjectGuid;
			}

			return stbDevicePrefixedApplicationName.ToString();
		}

		/// <summary>
		/// Returns the current online application.
		/// </summary>
		/// <exception cref="InvalidOperationException">Raised if the the online application is not available.</exception>
		internal IOnlineApplication5 Application
		{
			get
			{
				// The online application is looked up on every access, so it reflects the current
				// connection. Each access throws if none exists.
				IOnlineApplication5 onlineApplication = (IOnlineApplication5)SystemInstances.OnlineMgr.GetApplication(_scriptObject.guid);
				if (onlineApplication == null)
				{
					throw new InvalidOperationException(Resources.CannotGetIOnlineApplicationInstance);
				}

				return onlineApplication;
			}
		}

		#endregion


		#region Constants

		/// <summary>
		/// Guid of the create boot application command.
		/// </summary>
		private static readonly Guid CREATE_BOOT_APP_GUID = new Guid("{cf46872e-7cf6-484e-acee-f8b9da763449}");

		/// <summary>
		/// Guid of the source download command.
		/// </summary>
		private static readonly Guid SOURCE_DOWNLOAD_GUID = new Guid("{A196E6A7-B6D7-4BDC-A64C-D6EDD8166153}");

		/// <summary>
		/// Guid of the multiple download command.
		/// </summary>
		private static readonly Guid MULTIPLE_DOWNLOAD_COMMAND_GUID = new Guid("{FE09B175-5F71-413a-B5ED-253520184B64}");

		#endregion


		#region IDisposable Members

		/// <summary>
		/// Releases all online variable resources.
		/// </summary>
		public void Dispose()
		{
			// A second call finds the cache empty and does nothing.
			if (_onlineVarRefs.Count > 0)
			{
				OnlineInstanceRegister.Unregister(_executionArgs, this);
				foreach (IOnlineVarRef varRef in _onlineVarRefs.Values)
				{
					varRef.Release();
				}
				_onlineVarRefs.Clear();
			}
		}

		private readonly Dictionary<string, IOnlineVarRef> _onlineVarRefs = new Dictionary<string, IOnlineVarRef>();

		#endregion

		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool WaitMessage();

		/// <summary>
		/// Reset application with user defined option (cold, warm or original).
		/// </summary>
		/// <param name="resetOption">Reset option.</param>
		/// <param name="forceKill">If true, kill application also in exception state.</param>
		/// <exception cref="ArgumentException">Invalid argument.</exception>
		/// <exception cref="InvalidOperationException">No online connection or cannot get online application instance or not of expected version.</exception>
		/// <exception cref="PlcOperationFailed">If the operation fails for some PLC reason.</exception>
		public void reset(ResetOption resetOption, bool forceKill)
		{
			if (!Application.IsLoggedIn)
				throw new InvalidOperationException(Resources.ApplicationMustBeLoggedIn);

			// Reset requires the extended device interface, which is used for the soft-kill check.
			var onlineDevice5 = Application.OnlineDevice as IOnlineDevice5;
			if (onlineDevice5 == null)
				throw new InvalidOperationException(Resources.OnlineDevice5NeededForThisOperation);

			// First disable all breakpoints if IBPManager is available
			var breakpointManager = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IBPManager).FullName) as IBPManager;
			if (breakpointManager != null)
			{
				var breakpoints = breakpointManager.GetBreakpoints(_scriptObject.guid);
				foreach (var breakpoint in breakpoints)
				{
					breakpointManager.DisableBreakpoint(breakpoint);
				}
			}

			// A breakpoint halt is first moved on by a single cycle unless a forced kill was
			// requested and the device supports soft kill.
			if (Application.ApplicationState == ApplicationState.Breakpoint)
			{
				if (!forceKill || !onlineDevice5.HasProperty(TargetProperties.SoftKill))
					Application.SingleCycle();
			}

			Application.Reset(resetOption);
		}

		/// <summary>
		/// Return an online device object member of the application object with online function.
		/// </summary>
		/// <returns>Online device object.</returns>
		/// <exception cref="InvalidOperationException">No online connection or cannot get online application instance.</exception>
		public IScriptOnlineDevice get_online_device()
		{
			return new ScriptOnlineDevice(Application.OnlineDevice, _executionArgs);
		}

		/// <summary>
		/// Returns the extender of this object.
		/// </summary>
		public IExtendedObject<IScriptObject> application
		{
			get
			{
				return _scriptObject.Extender;
			}
		}
		#region IEquatable<OnlineApplication> Members

		/// <summary>
		/// Returns if this class instance is equal to another class instance.
		/// </summary>
		/// <param name="obj">Another class instance to test the equality with this class instance.</param>
		/// <returns><code>true</code> if the two class instances are equal, otherwise <code>false</code>.</returns>
		/// <seealso cref="Object.Equals(Object)"/>
		public override bool Equals(object obj)
		{
			return Equals(obj as OnlineApplication);
		}

		/// <summary>
		/// Returns if this class instance is equal to another class instance.
		/// </summary>
		/// <param name="other">Another class instance to test the equality with this class instance.</param>
		/// <returns><code>true</code> if the two class instances are equal, otherwise <code>false</code>.</returns>
		public bool Equals(OnlineApplication other)
		{
			// Equality and the hash code both depend only on the underlying script object, keeping
			// them consistent.
			return other != null && _scriptObject.Equals(other._scriptObject);
		}

		/// <summary>
		/// Returns the hash code of this class instance.
		/// </summary>
		/// <returns>The hash code</returns>
		/// <seealso cref="Object.GetHashCode()"/>
		public override int GetHashCode()
		{
			// just delegate the hash code creation
			return _scriptObject.GetHashCode();
		}

		#endregion
	}
}
