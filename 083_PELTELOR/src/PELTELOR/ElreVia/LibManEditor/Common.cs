/*
 * Provides static helpers for the library manager editor. Service properties create or look up
 * system components on first access and cache them in static fields. The byte-array helpers wrap
 * item arrays in the nested collection and pass it through the binary archive writer and reader.
 * ParseDisplayName splits library names shaped like "Title, Version (Company)".
 * FindPlaceholderForLibrary and FindNewestCandidatesForPlaceholder both rely on it to compare
 * libraries by title, version and company. Other helpers collect signature variables (following
 * base signatures), build category paths, and run a file dialog that picks libraries to install.
 */
using PELTELOR.ElreVia.ProjectInfoObject;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.LibManObject.VersionCompatibility;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Controls.Common;	
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// Declared abstract so it cannot be instantiated; every member apart from the nested
	/// collection type is static.
	/// </summary>
	internal abstract class Common
	{
		#region Unique component GUIDs

		/// <summary>
		/// Component id that the ManagedLibraryMgr getter passes to CreateInstance.
		/// </summary>
		private static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

		/// <summary>
		/// Writer and reader component ids used by LibManItemsToByteArray and
		/// ByteArrayToLibManItems respectively.
		/// </summary>
		private static readonly Guid GUID_BINARYARCHIVEWRITER = new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");
		private static readonly Guid GUID_BINARYARCHIVEREADER = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");

		/// <summary>
		/// Component id used by FindPlaceholderForLibrary to create the resolver stored in
		/// s_placeholderResolution.
		/// </summary>
		private static readonly Guid GUID_PLACEHOLDERRESOLUTION = new Guid("{b303f5ce-75ff-4668-a777-7da8debb449c}");

		#endregion

		#region Well known property GUIDs
	
		/// <summary>
		/// Property key that GetDocumentationProperty looks up on a meta object.
		/// </summary>
		static readonly Guid GUID_DOCUMENTATIONPROPERTY = new Guid("{613C3058-08E8-47fc-A572-4B88D0C9FFC8}");
		
		#endregion
	
		#region System instances

		private static IManagedLibraryManager s_managedLibraryMgr;
		/// <summary>
		/// Created through CreateInstance on first access and reused afterwards; while the cached
		/// field is null, every access tries creating it again.
		/// </summary>
		public static IManagedLibraryManager ManagedLibraryMgr
		{
			get
			{
				if (s_managedLibraryMgr == null)
					s_managedLibraryMgr = (IManagedLibraryManager)ComponentManager.Singleton.CreateInstance(GUID_MANAGEDLIBRARYMANAGER); 
				return s_managedLibraryMgr;
			}
		}
		
		private static ILibraryLoader s_libraryLoader;
		/// <summary>
		/// Looked up by the interface's full type name as a system instance, then cached; the same
		/// pattern serves DeviceRepository, TargetSettingsMgr and CompilerVersionMgr.
		/// </summary>
		public static ILibraryLoader LibraryLoader
		{
			get
			{
				if (s_libraryLoader == null)
					s_libraryLoader = (ILibraryLoader)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ILibraryLoader).FullName);
				return s_libraryLoader;
			}
		}

		private static IDeviceRepository s_deviceRepository;
		public static IDeviceRepository DeviceRepository
		{
			get
			{
				if (s_deviceRepository == null)
					s_deviceRepository = (IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
				return s_deviceRepository;
			}
		}

		private static ITargetSettingsManager s_targetSettingsMgr;
		public static ITargetSettingsManager TargetSettingsMgr
		{
			get
			{
				if (s_targetSettingsMgr == null)
					s_targetSettingsMgr = (ITargetSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ITargetSettingsManager).FullName);
				return s_targetSettingsMgr;
			}
		}

		private static IFeatureSettingsManager s_featureSettingsMgr;
		/// <summary>
		/// Fetched only when the factory reports the instance as available, so this can return
		/// null; while unavailable, the availability check repeats on each call.
		/// </summary>
		private static IFeatureSettingsManager FeatureSettingsMgr
		{
			get
			{
				if (s_featureSettingsMgr == null && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IFeatureSettingsManager).FullName))
					s_featureSettingsMgr = (IFeatureSettingsManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IFeatureSettingsManager).FullName);
				return s_featureSettingsMgr;
			}
		}

		private static ILibraryPlaceholderResolution s_placeholderResolution;

		private static ICompilerVersionManager s_compilerVersionMgr;
		public static ICompilerVersionManager CompilerVersionMgr
		{
			get
			{
				if (s_compilerVersionMgr == null)
					s_compilerVersionMgr = (ICompilerVersionManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName);
				return s_compilerVersionMgr;
			}
		}
		
		/// <summary>
		/// False when no feature settings manager exists; otherwise the setting is read with false
		/// as the third argument.
		/// </summary>
		public static bool EnableSimplifiedLibraryHandling
		{
			get
			{
				IFeatureSettingsManager mgr = FeatureSettingsMgr;
				return mgr != null && mgr.GetFeatureSettingValue("library-management", "enable-simplified-library-handling", false);
			}
		}

		public static bool HideSystemLibraries
		{
			get
			{
				IFeatureSettingsManager mgr = FeatureSettingsMgr;
				return mgr != null && mgr.GetFeatureSettingValue("library-management", "hide-system-libraries", false);
			}
		}

		/// <summary>
		/// Unlike the two flags above, this yields true when no feature settings manager exists;
		/// only with a manager present can the setting switch the dialog off.
		/// </summary>
		public static bool EnableRepositoryDialog
		{
			get
			{
				IFeatureSettingsManager mgr = FeatureSettingsMgr;
				return mgr == null || mgr.GetFeatureSettingValue("library-management", "enable-repository-dialog", false);
			}
		}

		public static ILibraryProfileManager LibraryProfileMgr
		{
			get
			{
				// Only managers implementing IManagedLibraryManager5 expose a profile manager; any
				// other manager yields null.
				if (ManagedLibraryMgr is IManagedLibraryManager5)
					return ((IManagedLibraryManager5)ManagedLibraryMgr).LibraryProfileMgr;
				else
					return null;
			}
		}
		
		#endregion

		#region Well known property helpers

		/// <summary>
		/// When the object does not exist, returns null with an empty name and bIsFolder false. The
		/// "as" cast also yields null when the stored property is not an IDocumentationProperty.
		/// </summary>
		public static IDocumentationProperty GetDocumentationProperty(int nProjectHandle, Guid objectGuid, out string stObjectName, out bool bIsFolder)
		{
			if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
			{
				IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
				
				stObjectName = metaObject.Name;
				bIsFolder = (metaObject.Object is IFolderObject);
				
				return metaObject.GetProperty(GUID_DOCUMENTATIONPROPERTY) as IDocumentationProperty;
			}
			else
			{
				stObjectName = string.Empty;
				bIsFolder = false;
				return null;
			}
		}
		
		#endregion

		#region ILibManItem helpers

		/// <summary>
		/// Finds the library context whose LibraryPath equals the item's name, ignoring case. It
		/// first tries objectGuid as a signature of its own. Failing that, it treats objectGuid as
		/// a property of the parent signature, identified by the property's message GUID attribute.
		/// Returns null if no context, signature or property matches.
		/// </summary>
		public static SignatureOrPropertyInfo GetSignatureOrPropertyInfo(ILibManItem item, Guid objectGuid, Guid parentObjectGuid)
		{
			Debug.Assert(item != null);

			IPreCompileContext[] plibraryCollection = SystemInstances.LanguageModelMgr.LibraryContexts;
			if (plibraryCollection == null)
				return null;

			IPreCompileContext pprecompileContext = null;
			string stName;
			foreach (IPreCompileContext precompileContext in plibraryCollection)
			{
				// The name depends only on the item: managed items use the library display name,
				// placeholder items use the display name of their effective resolution, and others
				// use Name.
				if (item is IManagedLibManItem)
					stName = ((IManagedLibManItem)item).ManagedLibrary.DisplayName;
				else if (item is IPlaceholderLibManItem)
					stName = ((IPlaceholderLibManItem)item).EffectiveResolution.DisplayName;
				else
					stName = item.Name;
				
				if (string.Compare(precompileContext.LibraryPath, stName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					pprecompileContext = precompileContext;
					break;
				}
			}

			if (pprecompileContext == null)
				return null;

			ISignature signature = pprecompileContext.GetSignature(objectGuid);
			if (signature != null)
				return new SignatureOrPropertyInfo(signature);

			// Only property variables carrying a message GUID attribute are candidates; all others
			// are passed over.
			signature = pprecompileContext.GetSignature(parentObjectGuid);
			if (signature != null && signature.All != null)
				foreach (IVariable variable in signature.All)
					if (variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY)
							&& variable.HasAttribute(CompileAttributes.ATTRIBUTE_MESSAGE_GUID)
					   )
						try
						{
							// A malformed attribute value makes the Guid constructor throw; the
							// empty catch below then skips just that variable and the scan goes
							// on.
							Guid objectGuidVar = new Guid(variable.GetAttributeValue(CompileAttributes.ATTRIBUTE_MESSAGE_GUID));
							if (objectGuidVar == objectGuid)
							{
								ISignature getSignature = null;
								ISignature setSignature = null;
								// Accessors are matched by name, so for a property whose OrgName
								// is "Speed" the sub-signatures "__getSpeed" and "__setSpeed" are
								// picked; either may stay null if absent.
								foreach (ISignature sig in pprecompileContext.GetSubSignatures(parentObjectGuid))
								{
									if (sig.OrgName == "__get" + variable.OrgName)
										getSignature = sig;
									else if (sig.OrgName == "__set" + variable.OrgName)
										setSignature = sig;
								}

								PropertyInfo propertyInfo = new PropertyInfo(variable, getSignature, setSignature);
								SignatureOrPropertyInfo result = new SignatureOrPropertyInfo(propertyInfo);
								return result;
							}
						}
						catch
						{
						}

			return null;
		}

		/// <summary>
		/// Serializes the items with Unicode string encoding, wrapped in a LibManItemCollection so
		/// that ByteArrayToLibManItems can read them back.
		/// </summary>
		public static byte[] LibManItemsToByteArray(ILibManItem[] items)
		{
			ChunkedMemoryStream memoryStream = new ChunkedMemoryStream();

			LibManItemCollection libManItemCollection = new LibManItemCollection(items);

			IArchiveWriter archiveWriter = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(GUID_BINARYARCHIVEWRITER);
			Debug.Assert(archiveWriter != null);
			archiveWriter.Initialize(memoryStream, Encoding.Unicode);
			archiveWriter.Save(libManItemCollection);

            // do not call memoryStream.Flush(); 
			memoryStream.Close();

			return memoryStream.ToArray();
		}

		/// <summary>
		/// Inverse of LibManItemsToByteArray. Returns null when the archive's root object is not a
		/// LibManItemCollection.
		/// </summary>
		public static ILibManItem[] ByteArrayToLibManItems(byte[] data)
		{
			ChunkedMemoryStream memoryStream = new ChunkedMemoryStream(data);

			IArchiveReader archiveReader = (IArchiveReader)ComponentManager.Singleton.CreateInstance(GUID_BINARYARCHIVEREADER);
			Debug.Assert(archiveReader != null);
			archiveReader.Initialize(memoryStream);
			LibManItemCollection libManItemCollection = archiveReader.Load() as LibManItemCollection;

			memoryStream.Close();

			return (libManItemCollection != null) ? libManItemCollection.Items: null;
		}
		
		#endregion

		#region Path helper
		
		/// <summary>
		/// Convenience overload that discards the validity flag.
		/// </summary>
		public static string NormalizePath(string stPath)
		{
			bool bIsValid;
			return NormalizePath(stPath, out bIsValid);
		}
		
		public static string NormalizePath(string stPath, out bool bIsValid)
		{
			try
			{
				bIsValid = true;
				
				Uri uri = new Uri(stPath);
				return uri.IsFile ? uri.LocalPath : stPath;
			}
			catch
			{
				bIsValid = false;
				return stPath;
			}
		}
		
		#endregion

		#region Parsing helper
		
		public static bool ParseDisplayName(string stDisplayName, out string stTitle, out AbstractVersion version, out string stCompany)
		{
			Debug.Assert(stDisplayName != null);
			
			int i = 0;
			
			LStringBuilder sbTitle = new LStringBuilder();
			LStringBuilder sbVersion = new LStringBuilder();
			LStringBuilder sbCompany = new LStringBuilder();
			
			// Without a comma, the whole string becomes the title and the version text stays
			// empty, so success then depends on AbstractVersion.Parse accepting an empty string.
			while (i < stDisplayName.Length)
			{
				if (stDisplayName[i] == ',')
				{
					i++;
					break;
				}
				sbTitle.Append(stDisplayName[i]);
				i++;
			}
			
			while (i < stDisplayName.Length)
			{
				if (stDisplayName[i] == '(')
				{
					i++;
					break;
				}
				sbVersion.Append(stDisplayName[i]);
				i++;
			}
			
			while (i < stDisplayName.Length)
			{
				if (stDisplayName[i] == ')')
				{
					i++;
					break;
				}
				sbCompany.Append(stDisplayName[i]);
				i++;
			}
			
			// Only the version parse can throw here; on failure all three outputs are null and the
			// result is false.
			try
			{
				stTitle = sbTitle.ToString();
				version = AbstractVersion.Parse(sbVersion.ToString());
				stCompany = sbCompany.ToString();

				// The title is returned untrimmed; it just has to contain something besides white
				// space. Returning false here still leaves the outputs filled.
				return stTitle.Trim().Length > 0;
			}
			catch
			{
				stTitle = null;
				version = null;
				stCompany = null;

				return false;
			}
		}
		
		/// <summary>
		/// Accepts text of the form "#name#default". Splitting on every '#' means exactly one
		/// further '#' is required: "#a#b" gives "a" and "b", "#a" or "#a#b#c" give false, and "##"
		/// gives two empty strings with true. Both outputs stay null on false.
		/// </summary>
		public static bool ParsePlaceholderSpec(string stPlaceholderSpec, out string stPlaceholderName, out string stDefaultResolution)
		{
			Debug.Assert(stPlaceholderSpec != null);

			stPlaceholderName = null;
			stDefaultResolution = null;

			if (!stPlaceholderSpec.StartsWith("#"))
				return false;
			
			string[] split = stPlaceholderSpec.Substring(1).Split(new char[] { '#' });
			Debug.Assert(split != null);
			
			if (split.Length == 2)
			{
				stPlaceholderName = split[0];
				stDefaultResolution = split[1];
				return true;
			}
			else
				return false;
		}

		#endregion

		#region Categories handling
		
		/// <summary>
		/// Walks from the category up through its parents, inserting each localized name at the
		/// front with "|" between them. The result therefore reads root first, for example
		/// "Root|Child|Leaf". It is empty when the manager lacks IManagedLibraryManager2 or the id
		/// is unknown.
		/// </summary>
		public static string GetCategoryDisplayName(Guid categoryId)
		{
			if (!(ManagedLibraryMgr is IManagedLibraryManager2))
				return string.Empty;
			
			LStringBuilder sb = new LStringBuilder();
			for (ILibraryCategory category = ((IManagedLibraryManager2)ManagedLibraryMgr).GetLibraryCategory(categoryId); category != null; category = ((IManagedLibraryManager2)ManagedLibraryMgr).GetLibraryCategory(category.ParentCategoryId))
			{
				if (sb.Length > 0)
					sb.Insert(0, "|");
				
				sb.Insert(0, category.GetLocalizedName(System.Globalization.CultureInfo.CurrentUICulture, true));
				
				// Ends the walk at a root category without a further lookup; a parent id the
				// manager cannot resolve ends it through the null check in the loop condition.
				if (category.ParentCategoryId == Guid.Empty)
					break;
			}
			
			return sb.ToString();
		}
		
		/// <summary>
		/// Produces one display path per category id, in id order. Duplicates are kept, and an
		/// unknown id contributes an empty string.
		/// </summary>
		public static ICollection<string> GetCategories(IManagedLibrary2 library)
		{
			if (library == null)
				throw new ArgumentNullException("library");
			
			LList<string> list = new LList<string>();
			if (library.CategoryIds != null)
				foreach (Guid id in library.CategoryIds)
					list.Add(GetCategoryDisplayName(id));
				
			return list;
		}
		
		#endregion

		#region IVariable handling

		/// <summary>
		/// Fills four new lists. allList also receives every variable placed in the other three.
		/// The path chosen depends on whether the signature and the language model support
		/// inheritance lookup.
		/// </summary>
		public static void GetAllVariables(ISignature signature, out IList<VariableInfo> inputList, out IList<VariableInfo> inOutList, out IList<VariableInfo> outputList, out IList<VariableInfo> allList)
		{
			if (signature == null)
				throw new ArgumentNullException("signature");
			
			inputList = new LList<VariableInfo>();
			inOutList = new LList<VariableInfo>();
			outputList = new LList<VariableInfo>();
			allList = new LList<VariableInfo>();
			
			// In this path, inherited variables come first and the flags decide the lists. INPUT
			// is tested before INOUT and OUTPUT, so a variable goes to the first matching list
			// only. Variables with none of the five tested flags are left out of every list.
			if (signature is ISignature2 && SystemInstances.LanguageModelMgr is ILanguageModelManager4)
			{
				LList<VariableInfo> tempList = new LList<VariableInfo>();
				GetAllVariables((ISignature2)signature, tempList, null);
				
				foreach (VariableInfo v in tempList)
				{
					if (v.Variable.GetFlag(VarFlag.INPUT))
					{
						inputList.Add(v);
						allList.Add(v);
					}
					else if (v.Variable.GetFlag(VarFlag.INOUT))
					{
						inOutList.Add(v);
						allList.Add(v);
					}
					else if (v.Variable.GetFlag(VarFlag.OUTPUT))
					{
						outputList.Add(v);
						allList.Add(v);
					}
					else if (v.Variable.GetFlag(VarFlag.STATIC) || v.Variable.GetFlag(VarFlag.EXTERNAL))
					{
						allList.Add(v);
					}
				}
			}
			else
			{
				// In this path, nothing is inherited and every entry has a null origin. allList is
				// ordered inputs, in-outs, outputs, locals, then external variables taken from
				// All.
				foreach (IVariable variable in signature.Inputs)
				{
					VariableInfo info = new VariableInfo(variable, null);
					inputList.Add(info);
					allList.Add(info);
				}
				
				foreach (IVariable variable in signature.InOuts)
				{
					VariableInfo info = new VariableInfo(variable, null);
					inOutList.Add(info);
					allList.Add(info);
				}
				
				foreach (IVariable variable in signature.Outputs)
				{
					VariableInfo info = new VariableInfo(variable, null);
					outputList.Add(info);
					allList.Add(info);
				}
				
				foreach (IVariable variable in signature.Locals)
				{
					VariableInfo info = new VariableInfo(variable, null);
					allList.Add(info);
				}
				
				foreach (IVariable variable in signature.All)
				{
					if(variable.GetFlag(VarFlag.EXTERNAL))
					{
						VariableInfo info = new VariableInfo(variable, null);
						allList.Add(info);
					}
				}
			}
		}
		
		/// <summary>
		/// Recurses into the base signature first, so base variables precede derived ones. Each
		/// variable is tagged with the OrgName of the signature it came from, and the top-level
		/// call passes null. For C extending B extending A, the order is A's variables tagged "A",
		/// then B's tagged "B", then C's with null.
		/// </summary>
		private static void GetAllVariables(ISignature2 signature, IList<VariableInfo> listToFill, string stInheritedFrom)
		{
			ISignature2 baseSignature = GetBaseSignature(signature);
			if (baseSignature != null)
				GetAllVariables(baseSignature, listToFill, baseSignature.OrgName);
				
			foreach (IVariable variable in signature.All)
				listToFill.Add(new VariableInfo(variable, stInheritedFrom));
		}

		/// <summary>
		/// Returns null when there is no base expression or no context can be found. Otherwise it
		/// resolves the base expression by a global lookup in a scope created for Guid.Empty.
		/// </summary>
		private static ISignature2 GetBaseSignature(ISignature2 signature)
		{
			if (signature == null)
				return null;

			if (signature.BaseExpression == null)
				return null;

			IPreCompileContext2 baseContext = GetPrecompileContextOfSignature(signature);
			if (baseContext == null)
				return null;

			IPrecompileScope2 scope = baseContext.CreatePrecompileScope(Guid.Empty) as IPrecompileScope2;

			return scope.FindSignatureGlobal(signature.BaseExpression) as ISignature2;
		}

		/// <summary>
		/// Signatures that carry a LibraryPath are matched against the loaded library contexts,
		/// ignoring case, and yield null when none matches. Other signatures are located by
		/// ObjectGuid through the language model.
		/// </summary>
		private static IPreCompileContext2 GetPrecompileContextOfSignature(ISignature signature)
		{
			if (signature == null)
				return null;
			
			if (!string.IsNullOrEmpty(signature.LibraryPath))
			{
				foreach (IPreCompileContext context in SystemInstances.LanguageModelMgr.LibraryContexts)
				{
					IPreCompileContext2 context2 = (IPreCompileContext2)context;
					if (string.Equals(signature.LibraryPath, context2.LibraryPath, System.StringComparison.OrdinalIgnoreCase))
						return context2;
				}
				
				return null;
			}
			else
			{
				SystemInstances.LanguageModelMgr.FindSignature(signature.ObjectGuid, out IPreCompileContext context);
				return context as IPreCompileContext2;
			}
		}
        
		/// <summary>
		/// Returns the first loaded library context whose path equals the argument, ignoring case,
		/// or null.
		/// </summary>
		internal static IPreCompileContext GetLibraryContext(string stLibraryPath)
		{
            var lanuageModelManager = SystemInstances.LanguageModelMgr as ILanguageModelManager6;
            var libraryContexts = lanuageModelManager.LibraryContexts;
			
			foreach (IPreCompileContext context in libraryContexts)
				if (string.Equals(context.LibraryPath, stLibraryPath, System.StringComparison.OrdinalIgnoreCase))
					return context;
				
			return null;
		}
		
		#endregion

		#region ILibraryPlaceholderResolution2 helpers

		/// <summary>
		/// Looks for a placeholder whose current resolution names the same library. Both names are
		/// parsed with ParseDisplayName, and title, version and company must all be equal. The
		/// first matching placeholder wins. The resolver is created once. If creation throws, this
		/// returns false and leaves the field null, so a later call tries again.
		/// </summary>
		internal static bool FindPlaceholderForLibrary(ITargetSettings targetSettings, string stDisplayName, out string stPlaceholderName, out string stResolution, out string stDefaultNamespace)
		{
			stPlaceholderName = null;
			stResolution = null;
			stDefaultNamespace = null;
			
			if (s_placeholderResolution == null)
			{
				try
				{
					s_placeholderResolution = (ILibraryPlaceholderResolution)ComponentManager.Singleton.CreateInstance(GUID_PLACEHOLDERRESOLUTION);
				}
				catch
				{
					return false;
				}
			}

			if (!(s_placeholderResolution is ILibraryPlaceholderResolution2))
				return false;

            ILibraryPlaceholderResolution2 resolver = s_placeholderResolution as ILibraryPlaceholderResolution2;

			if (resolver == null)
				return false;

			string stTitle;
			AbstractVersion version;
			string stCompany;
			// An unparsable display name cannot match anything, so the loop is skipped.
			if (!ParseDisplayName(stDisplayName, out stTitle, out version, out stCompany))
				return false;

			string stDummy;
            foreach (string stPlaceholder in resolver.GetPlaceholderNames(targetSettings))
			{
                // Resolves with an empty string as the third argument; its out value is what gets
                // reported as the default namespace on a match.
                string stCandidate = resolver.ResolvePlaceholder(targetSettings, stPlaceholder, string.Empty, out stDummy);
			    if (!string.IsNullOrEmpty(stCandidate))
			    {
				    string _stTitle;
				    AbstractVersion _version;
				    string _stCompany;
				    if (ParseDisplayName(stCandidate, out _stTitle, out _version, out _stCompany))
				    {
					    // Titles and companies are compared exactly, so differing case or
					    // surrounding spaces prevent a match.
					    if ((stTitle == _stTitle) && (version == _version) && (stCompany == _stCompany))
					    {
						    stPlaceholderName = stPlaceholder;
						    stResolution = stCandidate;
						    stDefaultNamespace = stDummy;
						    return true;
					    }
				    }
			    }
			}
			
			return false;
		}
		
		#endregion

		#region IManagedLibraryManager.Install helpers
		
		/// <summary>
		/// Builds the dialog filter string together with a parallel list holding one converter
		/// factory id per filter pair. The dialog's 1-based FilterIndex can then pick the factory
		/// for the chosen filter. Built-in resource filters map to Guid.Empty. Returns null and
		/// Guid.Empty when the dialog is cancelled.
		/// </summary>
		internal static string[] SelectLibrariesToInstall(IWin32Window parentWindow, out Guid converterFactoryGuid)
		{
			OpenFileDialog dlg = new OpenFileDialog();

			dlg.DefaultExt = "compiled-library";
			dlg.Multiselect = true;

			string stFilter = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileOpenFilter1") + "|";

			stFilter += SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileOpenFilter2") + "|";

			IProjectConverterFactory[] factories = SystemInstances.ObjectMgr.ProjectConverterFactoryManager.Factories;
			Debug.Assert(factories != null);

			LList<Guid> tmpConverterFactoryGuids = new LList<Guid>();
			// Two entries for the two leading resource filters, which need no converter.
			tmpConverterFactoryGuids.Add(Guid.Empty);
			tmpConverterFactoryGuids.Add(Guid.Empty);

			for (int i = 0; i < factories.Length; i++)
			{
				try
				{
					IProjectConverterFactory factory = factories[i];
					if (factory.ProjectType == ProjectType.Library)
					{
						stFilter += factory.FileFilter + "|";
                        converterFactoryGuid = TypeGuidAttribute.FromObject(factory).Guid;
						// A filter string alternates descriptions and patterns, so the pair count
						// is half the number of '|'-separated parts. For "A (*.a)|*.a|B (*.b)|*.b"
						// that is 4 / 2 = 2 entries for this factory.
						int fileCount = factory.FileFilter.Split('|').Length / 2;
						for (int j = 0; j < fileCount; j++)
							tmpConverterFactoryGuids.Add(converterFactoryGuid);
					}
				}
				catch
				{
				}
			}

			stFilter += SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileOpenFilter3");

			// The entry for the trailing resource filter appended above.
			tmpConverterFactoryGuids.Add(Guid.Empty);

			dlg.Filter = stFilter;
			dlg.Title = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "FileOpenTitle");

            // Fixed key under which the dialog's state is restored before showing and stored after
            // OK.
            Guid openFileDialogStateId = new Guid("{BCEC2D31-EAE7-49a4-BF92-9D6D816DFA25}");
            FileDialogHelper.RestoreState(dlg, openFileDialogStateId);
			if (dlg.ShowDialog(parentWindow) == DialogResult.OK)
			{
            	FileDialogHelper.StoreState(dlg, openFileDialogStateId);
                // FilterIndex starts at 1, hence the subtraction. Choosing the third filter, for
                // example, selects the first factory entry at index 2.
                converterFactoryGuid = tmpConverterFactoryGuids[dlg.FilterIndex - 1];
				return dlg.FileNames;
			}
			else
			{
				converterFactoryGuid = Guid.Empty;
				return null;
			}
		}
		
		#endregion
		
		#region Misc helpers
		
		/// <summary>
		/// Gives a keyword for the signature. For type signatures, UNION takes precedence over
		/// STRUCT, STRUCT over ALIAS, and ALIAS over plain TYPE. Global signatures give ENUM or
		/// "VAR_GLOBAL" with qualifiers. All other kinds use the scanner's text for the POU
		/// operator. A null signature gives an empty string.
		/// </summary>
		internal static string GetPOUTypeString(ISignature signature)
		{
			if (signature == null)
				return string.Empty;

			if (signature.POUType == Operator.Type)
			{
				if (signature.GetFlag(SignatureFlag.UNION))
					return "UNION";
				else if (signature.GetFlag(SignatureFlag.STRUCTURE))
					return "STRUCT";
				else if (signature.GetFlag(SignatureFlag.ALIAS))
					return "ALIAS";
				else
					return "TYPE";
			}
			else if (signature.POUType == Operator.Global)
			{
				if (signature.GetFlag(SignatureFlag.ENUM))
				{
					return "ENUM";
				}
				else
				{
					LStringBuilder sb = new LStringBuilder();
					sb.Append("VAR_GLOBAL");
					if (signature.All.Length > 0)
					{
                        // The qualifiers are read from the first variable alone, for example
                        // "VAR_GLOBAL CONSTANT RETAIN"; an empty block gives plain "VAR_GLOBAL".
                        IVariable variable = signature.All[0];
						if (variable.GetFlag(VarFlag.CONSTANT))
							sb.Append(" CONSTANT");
						if (variable.GetFlag(VarFlag.RETAIN))
							sb.Append(" RETAIN");
						if (variable.GetFlag(VarFlag.PERSISTENT))
							sb.Append(" PERSISTENT");
					}
					
					return sb.ToString();
				}
			}
			else
			{
				LStringBuilder sb = new LStringBuilder();
				IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(string.Empty, false, false, false, false);
				Debug.Assert(scanner != null);
				sb.Append(scanner.GetOperatorText(signature.POUType, true));
				return sb.ToString();
			}
		}

		/// <summary>
		/// Keeps only the four visibility-related flags of the signature; a null signature gives no
		/// flags.
		/// </summary>
		internal static SignatureFlag ExtractVisibilityFlags(ISignature signature)
		{
			SignatureFlag sf = (SignatureFlag)0;

			if (signature != null)
			{
				if (signature.GetFlag(SignatureFlag.FINAL))
					sf |= SignatureFlag.FINAL;

				if (signature.GetFlag(SignatureFlag.INTERNAL))
					sf |= SignatureFlag.INTERNAL;

				if (signature.GetFlag(SignatureFlag.PROTECTED))
					sf |= SignatureFlag.PROTECTED;

				if (signature.GetFlag(SignatureFlag.PRIVATE))
					sf |= SignatureFlag.PRIVATE;
			}
			
			return sf;
		}

		internal static string GetVisibilityString(ISignature signature)
		{
			return GetVisibilityString(ExtractVisibilityFlags(signature));
		}

		/// <summary>
		/// Words appear in the fixed order FINAL, INTERNAL, PRIVATE, PROTECTED, whatever the flag
		/// order. FINAL|PROTECTED gives "FINAL PROTECTED", and no flags gives an empty string after
		/// the trim.
		/// </summary>
		internal static string GetVisibilityString(SignatureFlag signatureFlag)
		{
			string stVisibilityString = string.Empty;

			if ((signatureFlag & SignatureFlag.FINAL) != 0)
				stVisibilityString += " FINAL";

			if ((signatureFlag & SignatureFlag.INTERNAL) != 0)
				stVisibilityString += " INTERNAL";

			if ((signatureFlag & SignatureFlag.PRIVATE) != 0)
				stVisibilityString += " PRIVATE";

			if ((signatureFlag & SignatureFlag.PROTECTED) != 0)
				stVisibilityString += " PROTECTED";

			return stVisibilityString.Trim();
		}

		/// <summary>
		/// Returns Guid.Empty when the object does not exist in the project.
		/// </summary>
		internal static Guid GetParentObjectGuid(int nProjectHandle, Guid objectGuid)
		{
			if (SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, objectGuid))
				return SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid).ParentObjectGuid;
			else
				return Guid.Empty;
		}

		#endregion

		#region LibManItemCollection

		/// <summary>
		/// Root object written and read by the byte-array helpers. The attributes give its storage
		/// version and type id, and the parameterless constructor leaves the list empty.
		/// </summary>
		[StorageVersion(CompositeVersion.V33)]
		[TypeGuid("{55EF1583-AFDC-4af3-8996-263C58C2FB97}")]
		public class LibManItemCollection : GenericObject2
		{
			public LibManItemCollection() 
			{
			}

			public LibManItemCollection(ILibManItem[] items)
			{
				_itemList.AddRange(items);
			}

            /// <summary>
            /// Serialized under the name "Items"; the second attribute marks a range of storage
            /// versions between the two given constants.
            /// </summary>
            [StorageVersion(CompositeVersion.V33)]
            [StorageSaveAsNonGenericCollection(CompositeVersion.V33, CompositeVersion.V350)]
			[DefaultSerialization("Items")]
			public LList<ILibManItem> _itemList = new LList<ILibManItem>();
			public ILibManItem[] Items
			{
				get { return _itemList.ToArray(); }
			}
		}

		#endregion

		#region Misc version constant

		public static readonly Version NULL_VERSION = new Version(0, 0, 0, 0);

		#endregion

		public static string[] FindNewestCandidatesForPlaceholder(string placeholder)
		{
			Dictionary<string, Version> dictNameVersion = new Dictionary<string, Version>();

			foreach (IManagedLibrary lib in ManagedLibraryMgr.GetAllLibraries(true))
			{
				try
				{
					IProjectInfoObject pio = (lib.ProjectInfo != null) ? lib.ProjectInfo : null;
					object val = (pio != null) ? pio.GetValue("Placeholder") : null;

					if (val != null && val is string && (string)val == placeholder)
					{
						string stName, stVendor;
						AbstractVersion abstractVersion;
						if (ParseDisplayName(lib.DisplayName, out stName, out abstractVersion, out stVendor))
						{
							// Libraries whose parsed version is not an ExactVersion are ignored,
							// since only exact versions can be ordered here.
							if (abstractVersion is ExactVersion)
							{
								// Grouping key with the version replaced by "*"; the same "*" is
								// later replaced with the winning version to rebuild a display
								// name.
								string stFakeHash = string.Format("{0}, * ({1})", stName, stVendor);

								Version vPrev;
								dictNameVersion.TryGetValue(stFakeHash, out vPrev);
								// vPrev is null when the key is new, so the first version seen is
								// stored; after that, only a strictly higher version replaces it.
								if (vPrev == null || vPrev < ((ExactVersion)abstractVersion).ToVersion())
									dictNameVersion[stFakeHash] = ((ExactVersion)abstractVersion).ToVersion();
							}
						}
					}
				}
				catch { }
			}

			// make result
			List<string> listResults = new List<string>();
			foreach (KeyValuePair<string, Version> kvp in dictNameVersion)
			{
				string value = kvp.Key;
				Version version = kvp.Value;
				string valueModified = value.Replace("*", version.ToString());
				listResults.Add(valueModified);
			}
			listResults.Sort();

			return listResults.ToArray();
		}
	}
}
