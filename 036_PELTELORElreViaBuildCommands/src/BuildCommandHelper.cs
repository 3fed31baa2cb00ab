/*
 * Static helpers that work through the shared SystemInstances managers. Build and GenerateCode
 * first run CompleteLanguageModel, which finishes loading the primary project and every
 * language-model project and saves the editors, and then hand the application GUID to the language
 * model manager. GenerateHexFile generates code, passes the download info and compile context to
 * HexFile, and reports the result through AddMessage. The name properties and target-settings
 * lookups start from the primary project's active application, and FindDeviceObject walks up its
 * parent chain to the device.
 */
using System;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.BuildCommands
{
	internal abstract class BuildCommandHelper
	{
		#region static fields
		private static readonly Guid GUID_MESSAGEVIEWFACTORY	= new Guid("{0EABD42C-7E07-400b-A13F-644ED86551BC}");
		/// <summary>
		/// Object GUID read from a project to reach its project information object.
		/// </summary>
		private static readonly Guid GUID_PROJECTINFOOBJECT	= new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");
		
		/// <summary>
		/// Matched against each message category's TypeGuid in AddMessage.
		/// </summary>
		private static readonly Guid GUID_BUILDMESSAGECATEGORY = new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}");

		private static readonly string PROPERTY_VERSION = "Version";
		private static readonly string PROPERTY_DEFAULTNAMESPACE = "DefaultNamespace";

		#endregion

		#region static bool Build(Guid guidApplication)
        /// <summary>
        /// Brings the message view to the front and completes the language model before compiling;
        /// returns the result of Compile.
        /// </summary>
        public static bool Build(Guid guidApplication)
		{
			ActivateMessageView();
			CompleteLanguageModel();
			return SystemInstances.LanguageModelMgr.Compile(guidApplication);
		}
		#endregion

		#region static void ForceRebuildAll(Guid guidApplication)
		public static void ForceRebuildAll(Guid guidApplication)
		{
			SystemInstances.LanguageModelMgr.ForceRebuildAll(guidApplication);
		}
		#endregion

		#region static void Clean(Guid guidApplication)
		/// <summary>
		/// The same forced rebuild as ForceRebuildAll, followed by clearing the application's
		/// download context.
		/// </summary>
		public static void Clean(Guid guidApplication)
		{
			SystemInstances.LanguageModelMgr.ForceRebuildAll(guidApplication);
			SystemInstances.LanguageModelMgr.ClearDownloadContext(guidApplication);
		}
		#endregion

		#region static void CleanAll()
		/// <summary>
		/// Clears the whole language model, saves all editors and rebuilds each project's language
		/// model; marks the primary project dirty afterwards if one exists.
		/// </summary>
		public static void CleanAll()
		{
			SystemInstances.LanguageModelMgr.ClearAll();
			
			SystemInstances.Engine.EditorManager.SaveAllEditors(true);
			
			foreach (IProject project in SystemInstances.Engine.Projects.Projects)
			{
				// The begin call is inside the try so the end call runs for each project even if
				// the begin call or the update throws; the exception still leaves the loop.
				try
				{
					Engine_BeginCleanAll();
					SystemInstances.Engine.UpdateLanguageModel(project.Handle);
				}
				finally
				{
					Engine_EndCleanAll();
				}
			}
			if(SystemInstances.Engine.Projects.PrimaryProject != null)
				SystemInstances.Engine.Projects.PrimaryProject.SetDirty();
		}

		private static void Engine_BeginCleanAll()
		{
			if(SystemInstances.Engine is PELTELOR.ElreVia.Core.IEngine4)
			{
				((PELTELOR.ElreVia.Core.IEngine4)SystemInstances.Engine).BeginCleanAll();
				return;
			}
			// The fallback needs both BeginCleanAll and EndCleanAll, and Engine_EndCleanAll checks
			// the same pair, so both sides always take the same route.
			if((SystemInstances.Engine is PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider) && 
				((PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider)SystemInstances.Engine).IsFunctionAvailable("BeginCleanAll") &&
				((PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider)SystemInstances.Engine).IsFunctionAvailable("EndCleanAll"))
			{
				System.Xml.XmlDocument xmlInput = new System.Xml.XmlDocument();
				xmlInput.AppendChild(xmlInput.CreateElement("Input"));
				((PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider)SystemInstances.Engine).CallFunction("BeginCleanAll", xmlInput);
			}
		}

		private static void Engine_EndCleanAll()
		{
			if(SystemInstances.Engine is PELTELOR.ElreVia.Core.IEngine4)
			{
				((PELTELOR.ElreVia.Core.IEngine4)SystemInstances.Engine).EndCleanAll();
				return;
			}
			if((SystemInstances.Engine is PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider) && 
				((PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider)SystemInstances.Engine).IsFunctionAvailable("BeginCleanAll") &&
				((PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider)SystemInstances.Engine).IsFunctionAvailable("EndCleanAll"))
			{
				System.Xml.XmlDocument xmlInput = new System.Xml.XmlDocument();
				xmlInput.AppendChild(xmlInput.CreateElement("Input"));
				((PELTELOR.ElreVia.Core.IGenericInterfaceExtensionProvider)SystemInstances.Engine).CallFunction("EndCleanAll", xmlInput);
			}
		}
		#endregion

		#region static bool GenerateCode(Guid guidApplication, bool bOnlineChange, bool bKeepCompileInfo)
        /// <summary>
        /// Like Build but without activating the message view; the flags pass straight through.
        /// </summary>
        public static bool GenerateCode(Guid guidApplication, bool bOnlineChange, bool bKeepCompileInfo)
		{
			CompleteLanguageModel(); 
            return SystemInstances.LanguageModelMgr.GenerateCode(guidApplication, bOnlineChange, bKeepCompileInfo);
        }
		#endregion

		#region static void AddMessage(Guid guidCategorie, BuildMessage bm)
		/// <summary>
		/// Posts to the first category whose TypeGuid equals guidCategorie; without such a
		/// category, or without a category list, the message is dropped silently.
		/// </summary>
		public static void AddMessage(Guid guidCategorie, BuildMessage bm)
		{
			if(SystemInstances.MessageStorage.Categories != null)
			{
				foreach(IMessageCategory cat in SystemInstances.MessageStorage.Categories)
				{
					if(TypeGuidAttribute.FromObject(cat).Guid == guidCategorie)
					{
						SystemInstances.MessageStorage.AddMessage(cat, bm);
						break;
					}
				}
			}
		}
		#endregion
		
		#region static void GenerateHexFile(Guid guidApplication)
		/// <summary>
		/// Every failure posts the same HexFileNotGenerated error; success posts HexFileGenerated
		/// with the file name in place of {0}.
		/// </summary>
		public static void GenerateHexFile(Guid guidApplication)
		{
			string stMessage = string.Empty;
            if (!BuildCommandHelper.GenerateCode(BuildCommandHelper.ActiveApplicationGuid, false, false))
            {
                stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "HexFileNotGenerated");
                BuildCommandHelper.AddMessage(GUID_BUILDMESSAGECATEGORY, new BuildMessage(stMessage, Severity.Error));
                return;
            }

			IDownloadInfo dli = SystemInstances.LanguageModelMgr.GetDownloadInfo(BuildCommandHelper.ActiveApplicationGuid, false, false);
			ICompileContext comcon = SystemInstances.LanguageModelMgr.GetCompileContext(guidApplication);

			if(dli == null || comcon == null)
			{
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "HexFileNotGenerated");
				BuildCommandHelper.AddMessage(GUID_BUILDMESSAGECATEGORY, new BuildMessage(stMessage, Severity.Error));
				return;
			}

			string stFileName = string.Empty;
			StreamWriter sw = null;
			HexFile hf;
			try
			{
				// The file sits next to the primary project file and is overwritten; for example,
				// Plant.project gives Plant.hex.
				stFileName = Path.ChangeExtension(SystemInstances.Engine.Projects.PrimaryProject.Path, "hex");
				sw = new StreamWriter(stFileName, false);
				hf = new HexFile(dli, comcon, BuildCommandHelper.ActiveApplicationGuid, sw);
				// On a false Dump, whatever was already written stays in the file.
				if(!hf.Dump())
				{
					sw.Flush();
					sw.Close();
					stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "HexFileNotGenerated");
					BuildCommandHelper.AddMessage(GUID_BUILDMESSAGECATEGORY, new BuildMessage(stMessage, Severity.Error));
					return;
				}
				sw.Flush();
				sw.Close();
			}
			catch
			{
				// Any exception ends here, including one from a missing primary project; errors
				// while closing are swallowed so the failure message is still posted.
				if(sw != null)
				{
					try { sw.Close(); } catch { }
				}
				stMessage = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "HexFileNotGenerated");
				BuildCommandHelper.AddMessage(GUID_BUILDMESSAGECATEGORY, new BuildMessage(stMessage, Severity.Error));
				return;
			}
			string stTemp = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "HexFileGenerated");
			stMessage = string.Format(stTemp, stFileName);
			BuildCommandHelper.AddMessage(GUID_BUILDMESSAGECATEGORY, new BuildMessage(stMessage, Severity.Info));
		}
		#endregion

		#region static bool GetSuccess(Guid guidApplication)
		/// <summary>
		/// False only if a compiler message has severity Error or Exception; a null or empty list
		/// counts as success.
		/// </summary>
		public static bool GetSuccess(Guid guidApplication)
		{
			IMessage[] messages = SystemInstances.LanguageModelMgr.GetCompilerMessages(guidApplication);
			if(messages != null)
			{
				foreach(IMessage message in messages)
				{
					switch(message.Severity)
					{
						case Severity.Error:
						case Severity.Exception:
							return false;
					}
				}
			}
			return true;
		}
		#endregion

		#region static Guid ActiveApplicationGuid
		/// <summary>
		/// Guid.Empty when there is no primary project or reading it throws; the name properties
		/// treat this as no active application.
		/// </summary>
		public static Guid ActiveApplicationGuid
		{
			get
			{
				try
				{
					IProject project = SystemInstances.Engine.Projects.PrimaryProject;
					return project == null ? Guid.Empty : project.ActiveApplication;
				}
				catch
				{
					return Guid.Empty;
				}
			}
		}
		#endregion

		#region static string NoActiveApplication
		public static string NoActiveApplication
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "None");
			}
		}
		#endregion

		#region static string ActiveResourceName
		/// <summary>
		/// Full name of the object directly above the active application, or an empty string if any
		/// link is missing or a lookup throws.
		/// </summary>
		public static string ActiveResourceName
		{
			get
			{
				try
				{
					Guid activeApplication = ActiveApplicationGuid;
					IProject project = SystemInstances.Engine.Projects.PrimaryProject;
					if(project != null)
						if(activeApplication != Guid.Empty)
						{
							IMetaObjectStub sub = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, activeApplication);
							if(sub != null && sub.ParentObjectGuid != Guid.Empty)
								return SystemInstances.ObjectMgr.GetFullName(project.Handle, sub.ParentObjectGuid);
							return string.Empty;
						}
						else
							return string.Empty;
					else
						return string.Empty;
				}
				catch
				{
					return string.Empty;
				}
			}
		}
		#endregion

		#region static string ApplicationName
		/// <summary>
		/// Short stub name, unlike the full name from ActiveApplicationName; a null stub throws on
		/// Name and ends in the None fallback.
		/// </summary>
		public static string ApplicationName
		{
			get
			{
				try
				{
					IProject project = SystemInstances.Engine.Projects.PrimaryProject;
					if(project != null)
					{
						Guid activeApplication = ActiveApplicationGuid;
						if(activeApplication != Guid.Empty)
						{
							IMetaObjectStub sub = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, activeApplication);
							return sub.Name;
						}
					}
					return NoActiveApplication;
				}
				catch
				{
					return NoActiveApplication;
				}
			}
		}
		#endregion

		#region static string ActiveApplicationName
		public static string ActiveApplicationName
		{
			get
			{
				try
				{
					IProject project = SystemInstances.Engine.Projects.PrimaryProject;
					if(project != null)
					{
						Guid activeApplication = ActiveApplicationGuid;
						if(activeApplication != Guid.Empty)
							return SystemInstances.ObjectMgr.GetFullName(project.Handle, activeApplication);
					}
					return NoActiveApplication;
				}
				catch
				{
					return NoActiveApplication;
				}
			}
		}
		#endregion

		#region internal static bool MotorolaByteOrder(Guid guidApplication)
		/// <summary>
		/// False whenever the project, device or settings are missing, and also when the setting is
		/// absent, because GetBoolValue gets false as its default.
		/// </summary>
		internal static bool MotorolaByteOrder(Guid guidApplication)
		{
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			if(project == null)
				return false;
			IDeviceObject devObj = FindDeviceObject(project.Handle, guidApplication);
			if(devObj == null)
				return false;
			IDeviceIdentification devId = devObj.DeviceIdentification;
			ITargetSettings targetSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devId);
			if(targetSettings == null)
				return false;
			return targetSettings.GetBoolValue(CGConstants.TRG_MOTOROLABYTEORDER, false);
		}
		#endregion
		
		/// <summary>
		/// Starts at the object's parent, so the object itself is never returned, and returns the
		/// first ancestor whose Object is an IDeviceObject. Returns null if the stub is missing, if
		/// a link can't be read, or if the chain reaches Guid.Empty.
		/// </summary>
		internal static IDeviceObject FindDeviceObject(int nProjectHandle, Guid guid)
		{
			IMetaObjectStub sub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
			if(sub == null)
				return null;

			Guid parentObject = sub.ParentObjectGuid;
			while(parentObject != Guid.Empty)
			{
				IMetaObject par = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, parentObject);
				if(par == null)
					return null;
				if(par.Object is IDeviceObject)
					return par.Object as IDeviceObject;
				parentObject = par.ParentObjectGuid;
			}
			return null;
		}

		#region internal static ITargetSettings TargetSettings(Guid guid)
		/// <summary>
		/// The same device lookup as MotorolaByteOrder, returning the settings or null at the first
		/// missing link.
		/// </summary>
		internal static ITargetSettings TargetSettings(Guid guid)
		{
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;
			if(project == null)
				return null;
			IDeviceObject devObj = FindDeviceObject(project.Handle, guid);
			if(devObj == null)
				return null;
			IDeviceIdentification devId = devObj.DeviceIdentification;
			return SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(devId);
		}
		#endregion

		#region internal static string GetLibraryVersion(int nProjectHandle)
		/// <summary>
		/// Null if the information object can't be read or cast, or holds no IVersion under
		/// Version.
		/// </summary>
		internal static string GetLibraryVersion(int nProjectHandle)
		{
			IMetaObject metaObject = null;
			ProjectInfoObject.IProjectInfoObject info = null;
			
			try
			{
				// get project information
				metaObject = SystemInstances.ObjectMgr.GetObjectToRead (nProjectHandle, GUID_PROJECTINFOOBJECT);
				// Debug.Assert only acts in debug builds; in release a null metaObject throws on
				// the next line and is caught below.
				System.Diagnostics.Debug.Assert (!ReferenceEquals (metaObject, null));
				info = (ProjectInfoObject.IProjectInfoObject)metaObject.Object;
				System.Diagnostics.Debug.Assert (!ReferenceEquals (info, null));
			}
			catch
			{
				return null;
			}

			ProjectInfoObject.IVersion version = (info.GetValue (PROPERTY_VERSION) as ProjectInfoObject.IVersion);
			if(ReferenceEquals(version, null))
				return null;
			return version.ToString ();
		}
		#endregion
		
		#region internal static string GetLibraryNamespace(int nProjectHandle)
		/// <summary>
		/// Like GetLibraryVersion, but returns an empty string instead of null.
		/// </summary>
		internal static string GetLibraryNamespace(int nProjectHandle)
		{
			IMetaObject metaObject = null;
			ProjectInfoObject.IProjectInfoObject info = null;
			
			try
			{
				// get project information
				metaObject = SystemInstances.ObjectMgr.GetObjectToRead (nProjectHandle, GUID_PROJECTINFOOBJECT);
				System.Diagnostics.Debug.Assert (!ReferenceEquals (metaObject, null));
				info = (ProjectInfoObject.IProjectInfoObject)metaObject.Object;
				System.Diagnostics.Debug.Assert (!ReferenceEquals (info, null));
			}
			catch
			{
				return "";
			}

			string stNamespace = (string)info.GetValue (PROPERTY_DEFAULTNAMESPACE);
			if(ReferenceEquals(stNamespace, null))
				return "";
			return stNamespace;
		}
		#endregion
		
		#region static void CompleteLanguageModel()
		/// <summary>
		/// Does nothing without a primary project.
		/// </summary>
		private static void CompleteLanguageModel()
		{
			IProject project = SystemInstances.Engine.Projects.PrimaryProject;

			if(project != null)
			{
				// Work list keyed by project handle; the value records whether FinishLoadProject
				// has already run for that handle.
				System.Collections.Hashtable hashProjects = new System.Collections.Hashtable();
				hashProjects[project.Handle] = false;

				while (true)
				{
					int nProjectHandle = -1;
					// Takes one unfinished handle and breaks, because the table is changed below
					// and a Hashtable must not change while it is being enumerated.
					foreach (System.Collections.DictionaryEntry entry in hashProjects)
					{
						bool bCompleted = (bool)entry.Value;

						if(!bCompleted)
						{
							nProjectHandle = (int)entry.Key;
							break;
						}
					}

					// Example: primary 1, with projects 2 and 3 providing a language model. Pass
					// one loads 1 and adds 2 and 3, the next two passes load them, and the fourth
					// pass ends the loop.
					if(nProjectHandle < 0)
						break;

					IProject prj = SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle);
					System.Diagnostics.Debug.Assert(prj != null);
					SystemInstances.ObjectMgr.FinishLoadProject(prj.Handle);

					hashProjects[prj.Handle] = true;
					
					// The list is read again after each load, so any language-model project
					// present by then joins; handles already present are not added twice.
					IProject[] projects = SystemInstances.Engine.Projects.Projects;
					foreach(IProject currentProject in projects)
					{
						if(currentProject.HasAttribute(ProjectAttributes.ProvidesLanguageModel)
							&& !hashProjects.ContainsKey(currentProject.Handle))
							hashProjects[currentProject.Handle] = false;
					}
				}

				IEditor[] editors = SystemInstances.Engine.EditorManager.GetEditors();
				foreach(IEditor editor in editors)
					editor.Save(true);
			}
		}
		#endregion

		#region static void ActivateMessageView()
		/// <summary>
		/// Makes the first message view active; without a frame or such a view, nothing changes.
		/// </summary>
		private static void ActivateMessageView()
		{
			if(SystemInstances.Engine.Frame != null)
			{
				IView[] views = SystemInstances.Engine.Frame.GetViews(GUID_MESSAGEVIEWFACTORY);
				System.Diagnostics.Debug.Assert(views != null);
				if(views.Length > 0)
					SystemInstances.Engine.Frame.ActiveView = views[0];
			}
		}
		#endregion
	}
}
