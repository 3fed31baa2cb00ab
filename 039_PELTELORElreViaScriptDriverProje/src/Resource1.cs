/*
 * Supplies the localized message texts that the driver's exceptions use. One ResourceManager,
 * created by the static constructor, is bound to the resource base name and the executing
 * assembly. Each property looks up its text by a string key that equals its own name. That literal
 * key, not the property name, is what has to match the resource entry.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Globalization;

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
	static class Resource1
	{
		static ResourceManager STR_Resources;

		/// <summary>
		/// Runs once before the first property read, so every property shares the same
		/// ResourceManager.
		/// </summary>
		static Resource1()
		{
			STR_Resources = new ResourceManager("PELTELOR.ElreVia.ScriptDriverProjects.Resource1", Assembly.GetExecutingAssembly());
		}

		private static string GetResourceString(string i_stResourceName)
		{
			// The culture is read on every call, so the current thread's CurrentCulture at the
			// time of the read decides the language. ResourceManager falls back through parent
			// cultures to the neutral resources, and a key missing from all of them gives null.
			return STR_Resources.GetString(i_stResourceName, CultureInfo.CurrentCulture);
		}


		/// <summary>
		/// Every property does a fresh lookup on each access and caches nothing.
		/// Common.UserManagement uses this text when no user management can be resolved.
		/// </summary>
		public static string UserManagementNotAvailable
		{
			get { return GetResourceString("UserManagementNotAvailable"); }
		}

		public static string UserManagement3NotAvailable
		{
			get { return GetResourceString("UserManagement3NotAvailable"); }
		}

		/// <summary>
		/// Shared by all four checker properties in Common, so the message does not say which
		/// checker was missing.
		/// </summary>
		public static string CheckerNotAvailable
		{
			get { return GetResourceString("CheckerNotAvailable"); }
		}

		public static string CommandManager4NotAvailable
		{
			get { return GetResourceString("CommandManager4NotAvailable"); }
		}

		/// <summary>
		/// Used when Common.ObjectManager turns an InvalidCastException into an
		/// InvalidOperationException.
		/// </summary>
		public static string ObjectManagerMustImplementObjectManager2
		{
			get { return GetResourceString("ObjectManagerMustImplementObjectManager2"); }
		}

		public static string AllExportedObjectsMustBeFromTheSameProject
		{
			get { return GetResourceString("AllExportedObjectsMustBeFromTheSameProject"); }
		}

		public static string DongleActivationInconsistency
		{
			get { return GetResourceString("DongleActivationInconsistency"); }
		}

		public static string FolderExportNeedsPlcOpenXmlExportService2
		{
			get { return GetResourceString("FolderExportNeedsPlcOpenXmlExportService2"); }
		}

		public static string NativeExportNeedsIScriptProject2
		{
			get { return GetResourceString("NativeExportNeedsIScriptProject2"); }
		}

		public static string NoConverterFactoryFoundWithGuidX0
		{
			get { return GetResourceString("NoConverterFactoryFoundWithGuidX0"); }
		}

		public static string NoIDocumentServiceInstalled
		{
			get { return GetResourceString("NoIDocumentServiceInstalled"); }
		}

		public static string NoImportableObjects
		{
			get { return GetResourceString("NoImportableObjects"); }
		}

		public static string NoMatchingConverterFoundForFileX0
		{
			get { return GetResourceString("NoMatchingConverterFoundForFileX0"); }
		}

		public static string NoNativeXmlExportServiceInstalled
		{
			get { return GetResourceString("NoNativeXmlExportServiceInstalled"); }
		}

		public static string NoProjectArchiveServiceInstalled
		{
			get { return GetResourceString("NoProjectArchiveServiceInstalled"); }
		}

		public static string NoUserAuthenticationForProject
		{
			get { return GetResourceString("NoUserAuthenticationForProject"); }
		}

		public static string ObjectInvalidOrNotAcceptedByParent
		{
			get { return GetResourceString("ObjectInvalidOrNotAcceptedByParent"); }
		}

		public static string ObjectManager8Needed
		{
			get { return GetResourceString("ObjectManager8Needed"); }
		}

		public static string ObjectTypeNotAvailable
		{
			get { return GetResourceString("ObjectTypeNotAvailable"); }
		}

		public static string PasswordProtectedArchivesNeedObjectManager9
		{
			get { return GetResourceString("PasswordProtectedArchivesNeedObjectManager9"); }
		}

		public static string PlainTextExportNeedsPlcOpenXmlExportService3
		{
			get { return GetResourceString("PlainTextExportNeedsPlcOpenXmlExportService3"); }
		}

		public static string PreventDirectLibCatAccess
		{
			get { return GetResourceString("PreventDirectLibCatAccess"); }
		}

		public static string PrintingNotSupportedInNoUIMode
		{
			get { return GetResourceString("PrintingNotSupportedInNoUIMode"); }
		}

		public static string ProductFirmCodeRange
		{
			get { return GetResourceString("ProductFirmCodeRange"); }
		}

		public static string ScriptObjectsNeedANonEmptyGuid
		{
			get { return GetResourceString("ScriptObjectsNeedANonEmptyGuid"); }
		}

		public static string VersionConversionError
		{
			get { return GetResourceString("VersionConversionError"); }
		}

		public static string VersionTupleElementError
		{
			get { return GetResourceString("VersionTupleElementError"); }
		}
	}
}
