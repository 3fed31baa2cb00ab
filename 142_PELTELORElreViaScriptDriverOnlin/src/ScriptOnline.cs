/*
 * Gives scripts an "online" object that builds online application and device wrappers, keeps
 * temporary login credentials and answers the online manager's credential queries with them. The
 * executor's Executing and Executed events push and pop a stack of execution arguments, and the
 * innermost entry is handed to each new wrapper. Setting credentials or fallback modes first
 * registers this object with the online manager as the temporary credential context, and that
 * registration is disposed when the outermost script finishes. ScriptDriverOnline installs the
 * object under the name "online" and exposes the related enum and exception types to scripts.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.OnlineUI;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.ScriptDriverOnline
{
	internal class ScriptOnline : IScriptOnline3, ITemporaryLoginCredentialsContext
	{
		private readonly IScriptExecutor _executor;
		/// <summary>
		/// One entry per running, possibly nested, script execution; Peek in the create methods
		/// needs at least one entry, otherwise Stack.Peek throws InvalidOperationException.
		/// </summary>
		private readonly Stack<ScriptExecutionEventArgs> _executionStack = new Stack<ScriptExecutionEventArgs>();
		private IDisposable _onlineManagerSubscription;
		private UserPasswordCredentials _defaultCredentials;
		private Dictionary<Tuple<int, Guid>, UserPasswordCredentials> _specificCredentials;
		/// <summary>
		/// Casting -1 sets every bit of the flags enum, so by default every credential source kind
		/// is permitted as a fallback.
		/// </summary>
		private CredentialSourceKind _authFallbackModes = unchecked((CredentialSourceKind) (-1));

		internal const string UNFORCE_STR = "<Unforce>";
		internal const string UNFORCE_RESTORE_STR = "<Unforce and restore>";

		internal ScriptOnline(IScriptExecutor executor)
		{
			_executor = executor;
			executor.Executing += ExecutorExecuting;
			executor.Executed += ExecutorExecuted;
		}

		private void ExecutorExecuting(object sender, ScriptExecutionEventArgs args)
		{
			lock (_executionStack)
			{
				_executionStack.Push(args);
			}
		}

		private void ExecutorExecuted(object sender, ScriptExecutionEventArgs args)
		{
			lock (_executionStack)
			{
				// Relies on each Executed being paired with an earlier Executing for the same
				// executor.
				_executionStack.Pop();
				// Only when the outermost execution ends is the registration dropped; stored
				// credentials are not cleared here and stay for later runs, but are not consulted
				// until something registers again.
				if (_executionStack.Count == 0)
				{
					if (_onlineManagerSubscription != null)
					{
						_onlineManagerSubscription.Dispose();
						_onlineManagerSubscription = null;
					}
				}
			}
		}

		/// <summary>
		/// Registers this object at most once per registration period, so the online manager will
		/// call QueryForCredentials; it needs an online manager that implements IOnlineManager10.
		/// </summary>
		private void EnsureObjectManagerSubscription()
		{
			if (_onlineManagerSubscription == null)
			{
				var onlineManager = SystemInstances.OnlineMgr as IOnlineManager10;
				if (onlineManager == null)
				{
					throw new InvalidOperationException("OnlineManager 10 needed for authentication!");
				}

				_onlineManagerSubscription = onlineManager.SetTemporaryLoginCredentialsContext(this);
			}
		}

		// Don't use ScriptDriverProjects for the plugin!
		private static IScriptDriverProjects s_Projects;

		/// <summary>
		/// Lazily creates an instance of the first plugin type found for IScriptDriverProjects and
		/// caches it in a static field shared by all instances.
		/// </summary>
		internal static IScriptDriverProjects Projects
		{
			get
			{
				if (s_Projects == null)
				{
					var pluginTypes = ComponentManager.Singleton.PlugInCache.GetTypes(typeof (IScriptDriverProjects).FullName);
					if (pluginTypes.Length == 0)
					{
						throw new InvalidOperationException(Resources.ScriptDriverProjectsPluginIsNotInstalled);
					}
					s_Projects = (IScriptDriverProjects) ComponentManager.Singleton.InstanceFactory.CreateInstance(pluginTypes[0], null);
				}

				return s_Projects;
			}
		}

		/// <summary>
		/// A null application falls back to the active application of the primary project, throwing
		/// if there is no primary project or no active application.
		/// </summary>
		public IScriptOnlineApplication create_online_application(IExtendedObject<IScriptObject> application)
		{
			if (application == null)
			{
				var primoProject = Projects.PrimaryScriptProject;
				if (primoProject == null)
				{
					throw new InvalidOperationException(Resources.NoPrimaryProjectLoaded);
				}
				var activeApplication = primoProject.BaseObject.active_application;
				if (activeApplication == null)
				{
					throw new InvalidOperationException(Resources.NoApplicationIsCurrentlyActive);
				}
				application = activeApplication;
			}
			var currentContext = _executionStack.Peek();

			return new OnlineApplication(application, currentContext);
		}

		public string UNFORCE => UNFORCE_STR;
		public string UNFORCE_RESTORE => UNFORCE_RESTORE_STR;

		public IScriptOnlineDevice create_online_device(IExtendedObject<IScriptObject> device = null)
		{
			if (device == null)
			{
				// With no device given, the device is taken from the online application created
				// for the active application.
				return ((IScriptOnlineApplication2) create_online_application(null)).get_online_device();
			}
			var currentContext = _executionStack.Peek();

			return new ScriptOnlineDevice(device, currentContext);
		}

		public void set_default_credentials(string username, string password = null)
		{
			// A null username clears the default credentials, and is only accepted with a null or
			// empty password; an empty username is rejected, and a null password is stored as an
			// empty string.
			if (username == null)
			{
				if (!string.IsNullOrEmpty(password))
				{
					throw new ArgumentException("Cannot set password without username!");
				}
				_defaultCredentials = null;
				return;
			}
			if (username == "")
			{
				throw new ArgumentException("Cannot set empty user name!");
			}

			EnsureObjectManagerSubscription();
			_defaultCredentials = new UserPasswordCredentials(username, password ?? "");
		}

		public void set_specific_credentials(object target, string username, string password = null)
		{
			// The target is resolved before any argument check, so an unresolvable target throws
			// even when only clearing.
			Tuple<int, Guid> lookUpKey = ResolveAuthTarget(target);

			if (username == null)
			{
				if (!string.IsNullOrEmpty(password))
				{
					throw new ArgumentException("Cannot set password without username!");
				}
				// Clearing before any specific credentials were stored does nothing.
				_specificCredentials?.Remove(lookUpKey);
				return;
			}
			if (username == "")
			{
				throw new ArgumentException("Cannot set empty user name!");
			}

			EnsureObjectManagerSubscription();
			if (_specificCredentials == null)
			{
				_specificCredentials = new Dictionary<Tuple<int, Guid>, UserPasswordCredentials>();
			}
			_specificCredentials[lookUpKey]  = new UserPasswordCredentials(username, password ?? "");
		}

		/// <summary>
		/// Maps a target to the key used for specific credentials: the project handle plus the guid
		/// of the owning device object. Extended objects and OnlineApplication wrappers are
		/// unwrapped first; an application is traced upward through parent stubs until a stub whose
		/// object type implements IDeviceObject. Any other target throws.
		/// </summary>
		private Tuple<int, Guid> ResolveAuthTarget(object target)
		{
			if (target is IExtendedObject<IScriptObject>)
			{
				target = ((IExtendedObject<IScriptObject>) target).BaseObject;
			}
			if (target is OnlineApplication)
			{
				var onlineApplication = target as OnlineApplication;
				target = onlineApplication.application.BaseObject;
			}

			if (target is IScriptObject)
			{			
				var scriptObject = target as IScriptObject;
				
				// The first extension that is a device or an application decides the key; other
				// extensions are skipped.
				foreach (object extension in scriptObject.Extender.Extensions)
				{
					if (extension is IScriptDeviceObject)
					{
						return Tuple.Create(scriptObject.handle, scriptObject.guid);
					}
					else if (extension is IScriptApplication)
					{
						var applicationHandle = scriptObject.handle;
						var scriptObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(applicationHandle, scriptObject.guid);
						// Walks parent by parent, for example application, then its parent, then
						// the device above it, stopping at the first device type.
						while (!typeof(IDeviceObject).IsAssignableFrom(scriptObjectStub.ObjectType))
						{
							var objectGuid = scriptObjectStub.ParentObjectGuid;
							scriptObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(applicationHandle, objectGuid);
						}
						return Tuple.Create(applicationHandle, scriptObjectStub.ObjectGuid);
					}
				}
			}
			if (target is IScriptOnlineDevice)
			{
				var scriptOnlineDevice = target as IScriptOnlineDevice;
				return Tuple.Create(scriptOnlineDevice.device.BaseObject.handle, scriptOnlineDevice.device.BaseObject.guid);
			}

			throw new InvalidOperationException(string.Format("Cannot find corresponding device for {0}", target));
		}

		public CredentialSourceKind auth_fallback_modes
		{
			get { return _authFallbackModes; }
			set
			{
				EnsureObjectManagerSubscription();
				_authFallbackModes = value;
			}
		}

		// ITemporaryLoginCredentialsContext
		public bool QueryForCredentials(object sender, IProvideCredentialsArgs args)
		{
			// Only device credential requests that accept user and password are answered; a
			// matching specific entry wins over the default, and returning false leaves the
			// request to other credential sources.
			var deviceArgs = args as IProvideDeviceCredentialsArgs;
			if ((deviceArgs != null) && args.SupportedCredentialTypes.HasFlag(CredentialsType.UserPassword))
			{
				UserPasswordCredentials specific;
				if ((_specificCredentials != null) && _specificCredentials.TryGetValue(Tuple.Create(deviceArgs.DeviceObjectProjectHandle, deviceArgs.DeviceObjectGuid), out specific))
				{
					args.Credentials = specific;
					return true;
				}
				if (_defaultCredentials != null)
				{
					args.Credentials = _defaultCredentials;
					return true;
				}
			}

			return false;
		}

		// ITemporaryLoginCredentialsContext
		public CredentialSourceKind PermittedSourceKindsForFallback => _authFallbackModes;

		/// <summary>
		/// Drops all stored credentials but leaves the online manager registration and the fallback
		/// modes unchanged.
		/// </summary>
		public void clear_all_credentials()
		{
			_defaultCredentials = null;
			_specificCredentials = null;
		}
	}
	
	[TypeGuid("{B8D22C12-7B43-4000-93D7-761F8120189F}")]
	public class ScriptDriverOnline : IScriptDriver
	{
		public void OnDriverLoad(IScriptExecutor executor)
		{
			// Each executor gets its own ScriptOnline, so credentials and the execution stack are
			// per executor.
			executor.ProvideObjectForScript("online", new ScriptOnline(executor));

			// predefined values of the enums:			
			executor.ProvideObjectForScript("OnlineChangeOption", executor.Engine.PrepareType(typeof(OnlineChangeOption)));
			// Prepared types let scripts read enum values and name the exception types, for
			// example in an except clause.
			executor.ProvideObjectForScript("ApplicationState", executor.Engine.PrepareType(typeof(ApplicationState)));
			executor.ProvideObjectForScript("OperatingState", executor.Engine.PrepareType(typeof(OperatingState)));
			executor.ProvideObjectForScript("ValuesFailedException", executor.Engine.PrepareType(typeof(ValuesFailedException)));
			executor.ProvideObjectForScript("TimeoutException", executor.Engine.PrepareType(typeof(System.TimeoutException)));
			executor.ProvideObjectForScript("ResetOption", executor.Engine.PrepareType(typeof(ResetOption)));
			executor.ProvideObjectForScript("CredentialSourceKind", executor.Engine.PrepareType(typeof(CredentialSourceKind)));
			executor.ProvideObjectForScript("DeviceUserManagementFlags", executor.Engine.PrepareType(typeof(DeviceUserManagementFlags)));
		}
	}
}
