using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Text;
using System.IO;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.ObjectManagerUtilities;

namespace PELTELOR.ElreVia.VisualObject
{


	/// <summary>
	/// This cache is used to hold VisualErrors from CheckVisualization
	/// </summary>
	[TypeGuid("{97F8F036-F142-4ec0-AA6E-6CC6EB060967}")]
	[StorageVersion("3.4.0.0")]
	public class VisualConstraintCheckerCache : GenericObject2, IVisualConstraintCheckerCache3
	{
#region Properties
		// name for the automatically added GVL in which the errors and also the constant path
		// to the static element GVL is stored
		public const string GVLName = "VisualConstraintErrorsGVL";

		// name for the automatically added GVL (only in external mode) in which the drawing commands
		// for the static elements are stored
		public const string GVLStaticElementDrawingCommandsName = "__StaticElementDrawingCommandsGVL";
		
		// GVL guid for global variable list declaration which holds constraint errors
		[DefaultSerialization("GuidVisualConstraintErrorsGVL")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.4.0.0")]
		protected Guid _guidVisualConstraintErrorsGVL = Guid.NewGuid();
		
		// GVL guid for global variable list declaration which holds static element drawing commands compiled as byte-arrays
		[DefaultSerialization("GuidStaticElementDrawingCommandsGVL")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.5.1.0")]
		protected Guid _guidStaticElementDrawingCommandsGVL = Guid.NewGuid();
		
		// errors to objects and its names
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("ObjectErrorList")]
		[StorageVersion("3.4.0.0")]
		private Dictionary<ObjectInfo, VisualErrorList> _objectErrorList;

		// flags, which objects have to be rechecked
		[DefaultSerialization("ObjectUpdateList")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.4.0.0")]
		private Dictionary<ObjectInfo, bool> _objectUpdateList;

		/// <summary>
		/// List of static Elementbuffers. One for each object in the project which inherits from IVisualObject. Sorted by name and project for the GVL.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("StaticElementDrawingCommands")]
		[StorageVersion("3.5.1.0")]
		private SortedDictionary<ObjectInfo, IStaticElementBuffer> _staticElementBuffer;

		// byte order of target files, for order in which elements were checked in CheckVisualization
		protected ByteOrder _byteOrder;
		// handle to the primary project
		protected int _projectHandle;
		// last style variable name
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("LastStyleName")]
		[StorageVersion("3.4.4.0")]
		private string _lastCheckStyleName;
		// not serialized variable
		// telss which visualization style is active in the currently selected VisuManager
		// hack until the style is known in the checker
		// Also see VisualConstraintChecker.CheckVisualization()
		private IVisualizationStyle _activeStyle;

		// visual errors which are not commected with a object in the project
		private VisualErrorList _generalErrors;
		#endregion
		#region Constructor/Destructor
		/// <summary>
		/// Constructor of VisualConstraintCheckerCache
		/// </summary>
		public VisualConstraintCheckerCache()
		{
			_objectErrorList = new Dictionary<ObjectInfo, VisualErrorList>();
			_objectUpdateList = new Dictionary<ObjectInfo, bool>();
			_generalErrors = new VisualErrorList();
			_staticElementBuffer = new SortedDictionary<ObjectInfo,IStaticElementBuffer>();
		}
		#endregion
		#region IVisualConstraintCheckerCache Members

		/// <summary>
		/// Sets byte order
		/// </summary>
		public ByteOrder ByteOrder
		{
			// This is used only when static element buffers are built in Check.
			set { _byteOrder = value; }
		}

		/// <summary>
		/// This is Guid.Empty until set. It is passed to each static element buffer and used by
		/// Clear to find the converted-image cache.
		/// </summary>
		public Guid ApplicationGuid
		{
			get
			{
				return _appGuid;
			}
			set
			{
				_appGuid = value;
			}
		}

		/// <summary>
		/// set the projekt handle
		/// </summary>
		public int ProjectHandle
		{
			get
			{
				return _projectHandle;
			}
			set
			{
				_projectHandle = value;
			}
		}

		/// <summary>
		/// Used to serialize _objectErrorList
		/// </summary>
		/// See <see cref="GenericObject.GetGenericCollectionSerializationMode"/> for more details
		/// on these types of serialization.
		public override GenericCollectionSerializationMode? GetGenericCollectionSerializationMode(
			string valueName,
			IArchiveVersionInfo info,
			bool forceLegacy,
			IArchiveReporter reporter)
		{
			if(IsCompatibilitySerializationMember(valueName))
			{
				if(forceLegacy || IsCompatibilitySerializationVersion(info))
				{
					return GenericCollectionSerializationMode.MultiKeyedArray;
				}
			}

			return base.GetGenericCollectionSerializationMode(valueName, info, forceLegacy, reporter);
		}

		private bool IsCompatibilitySerializationMember(string valueName)
		{
			return valueName == "ObjectErrorList" ||
				valueName == "ObjectUpdateList" ||
				valueName == "ReferenceCounter";
		}

		private bool IsCompatibilitySerializationVersion(IArchiveVersionInfo info)
		{
			return info != null && ((Version)info.GetTargetVersion(this)) < new Version(3, 5, 1, 0);
		}

		/// <summary>
		/// gets a flag that tells, wether an object must be rechecked or not
		/// </summary>
		/// <returns>flag</returns>
		private bool NeedsCheck(ObjectInfo info)
		{
			bool bCheck = true;
			// insert a default value into _objectUpdateList, if it does not exist
			if (!_objectUpdateList.ContainsKey(info))
				_objectUpdateList.Add(info, true);

			// The stored key is needed, not only its value, because it carries the timestamp of
			// the last check. The passed info carries the current one. For a key added just above,
			// storedInfo is info itself, so the timestamps match and only the update flag forces
			// the check.
			ObjectInfo storedInfo = FindObjectInfo(info);
			Debug.Assert(storedInfo != null, "storedInfo != null");
			// Example: stored 100 and current 105 means a check is needed. Equal timestamps mean
			// no check unless the update flag below is set.
			bCheck = storedInfo.TimeStamp != info.TimeStamp;
			// If forceupdate then check object
			if (_objectUpdateList[info])
				bCheck = true;
			return bCheck;
		}
		/// <summary>
		/// Clears the whole object list
		/// </summary>
		public void Clear()
		{
			_objectErrorList.Clear();
			_objectUpdateList.Clear();
			_staticElementBuffer.Clear();
			_generalErrors.Clear();
			_refCounter.Clear();
			// This deletes the converted-image cache for the current project handle and
			// application GUID. Both must be set before Clear to hit the right cache.
			ConvertedImagesCache.DeleteCache(_projectHandle, _appGuid);
		}

		private void CheckImages(PELTELOR.ElreVia.Core.Objects.IMetaObject mo, IAvailableTargetConstraintsProvider6 provider, IVisualErrorHandler errorHandler)
		{
			Debug.Assert(mo != null, "mo != null");
			Debug.Assert(provider != null, "provider != null");
			Debug.Assert(errorHandler != null, "errorHandler != null");

			// An empty format list means nothing is checked and no errors are added.
			if (Fun.IsEmpty(provider.AllSupportedImageFormats))
			{
				return;
			}

			IImagePoolObject imagePool = (IImagePoolObject)mo.Object;
			// The dot is prefixed so that "png" matches "a.png" but not "apng".
			IEnumerable<string> imageFomats = Fun.Map(s => "." + s, provider.AllSupportedImageFormats);
			for (int i = 0; i < imagePool.Count; i++)
			{
				var item = imagePool.GetImagePoolItem(i);
				// Items with no ID or no FileID are not checked.
				if (string.IsNullOrEmpty(item.ID) == false && string.IsNullOrEmpty(item.FileID) == false)
				{
					CheckForSupportedFormats(errorHandler, imagePool, imageFomats, item);
				}
			}

		}

		private static void CheckForSupportedFormats(IVisualErrorHandler errorHandler, IImagePoolObject imagePool, IEnumerable<string> imageFomats, IImagePoolItem item)
		{
			Debug.Assert(errorHandler != null, "errorHandler != null");
			Debug.Assert(imagePool != null, "imagePool != null");
			Debug.Assert(imageFomats != null, "imageFomats != null");
			Debug.Assert(item != null, "item != null");

			bool formatIsSupported = false;
			foreach (string supportedFomat in imageFomats)
			{
				// Only FileID is lowercased and trimmed, not the supported formats. So "Pic.PNG "
				// matches ".png" but would not match ".PNG".
				if (item.FileID.ToLowerInvariant().Trim().EndsWith(supportedFomat))
				{
					formatIsSupported = true;
					break;
				}
			}
			if (formatIsSupported == false)
			{
				// This takes the last four characters of FileID. For example, "logo.jpeg" gives
				// "jpeg" and "logo.png" gives ".png". A FileID shorter than four characters is
				// taken whole.
				string format = item.FileID.Substring(Math.Max(0, item.FileID.Length - 4));
				string error = string.Format(Strings.UnsupportedImageFormat_Error, format);
				int imageIndex = 0;
				imagePool.ContainsFileID(item.FileID, ref imageIndex);

				// The image index goes into bits 16 to 31, with only its low 16 bits kept, and the
				// low word is 2. Example: index 5 gives (5 << 16) | 2 = 0x50002 = 327682.
				long refSub = ((imageIndex & 0xFFFFL) << 16) | 2L;

				errorHandler.AddError(VisualErrorSeverity.Info, error, refSub);
			}

		}
		
		/// <summary>
		/// Checks a certain visu object - optimized according to last check and update list
		/// </summary>
		/// <param name="mo">visu objekt</param>
		/// <param name="targetProviders">Array of available target providers of the device to evaluate visual target constraints</param>
		public void Check(PELTELOR.ElreVia.Core.Objects.IMetaObject mo, IAvailableTargetProvider[] targetProviders)
		{
			// Any exception ends Check silently. The update flag and timestamp are stored only at
			// the end, so a failed object stays marked and is checked again on the next call.
			try
			{
				// This restores empty lists if any field is null, so the lookups below never see
				// null.
				if (_objectErrorList == null)
					_objectErrorList = new Dictionary<ObjectInfo, VisualErrorList>();
				if (_objectUpdateList == null)
					_objectUpdateList = new Dictionary<ObjectInfo, bool>();
				if (_staticElementBuffer == null)
					_staticElementBuffer = new SortedDictionary<ObjectInfo,IStaticElementBuffer>();

				// This is set for objects with no error entry yet, and for visual objects without
				// a buffer entry. It forces a check whatever the timestamps say.
				bool uI = false;
				ObjectInfo info = new ObjectInfo(mo);
				// Check if object info exists in error list
				if (!_objectErrorList.ContainsKey(info))
				{
					uI = true;
					_objectErrorList.Add(info, new VisualErrorList());
				}

				// check if object info exists in buffer list (only VisualObjects) and override timestamp comparison
				if (!_staticElementBuffer.ContainsKey(info) && mo.Object is IVisualObject)
					uI = true;

				// NeedsCheck must stay on the left of ||. It always runs first and adds the
				// update-list entry for objects seen for the first time. FindObjectInfo below
				// relies on that entry and would return null without it.
				if (NeedsCheck(info) || uI)
				{
					_objectErrorList[info].Clear();
					if (mo.Object is IImagePoolObject)
					{
						// Each provider of this type runs its own pass. With two such providers,
						// one unsupported image is reported twice.
						foreach (var t in targetProviders)
						{
							if (t is IAvailableTargetConstraintsProvider6)
							{
								CheckImages(mo, (IAvailableTargetConstraintsProvider6)t, new VisualErrorHandler(mo, this));
							}
						}
					}
					else if (mo.Object is IVisualObject)
					{
						VisualConstraintChecker checker = VisualConstraintChecker.Checker;
						checker.CheckVisualization((IVisualObject)mo.Object, targetProviders, new VisualErrorHandler(mo, this), this, _activeStyle);

						// The buffer entry is replaced on every check, and its value can be null.
						// ByteOrder and ApplicationGuid must be set before this point because they
						// go into the buffer.
						IVisualObject visu = (IVisualObject)mo.Object;

						// Create and insert the new element buffer of static elements for drawing communication and sorted it by project and name for the GVL
						_staticElementBuffer[info] = _staticElementOptimizer.GetStaticElementBuffer(visu.VisualElemList, ((IObject)visu).MetaObject.ProjectHandle, ((IObject)visu).MetaObject.ObjectGuid, _appGuid, _byteOrder);
					}
					// The flag is cleared only after the check has run through. An exception above
					// leaves it set.
					_objectUpdateList[info] = false;

					ObjectInfo storedInfo = FindObjectInfo(info);
					Debug.Assert(storedInfo != null, "storedInfo != null");
					// This writes the timestamp into the dictionary key itself. That is allowed
					// because Equals, GetHashCode and CompareTo of ObjectInfo ignore TimeStamp, so
					// the key is still found afterwards. The next NeedsCheck compares against this
					// stored value.
					storedInfo.TimeStamp = info.TimeStamp;
				}
		  }
		  catch (Exception) { }
	  }

	  /// <summary>
		/// Finds the stored object infos, because of failure in implementation of GetHashCode()
		/// </summary>
		private ObjectInfo FindObjectInfo(ObjectInfo infoIn)
		{
			foreach (ObjectInfo info in _objectUpdateList.Keys)
			{
				if (info.Equals(infoIn))
					return info;
			}

			return null;
		}

		/// <summary>
		/// invalidate all objects (force a recheck)
		/// </summary>
		public void InvalidateAll()
		{
			// The keys are copied first because setting a Dictionary value while enumerating its
			// Keys throws InvalidOperationException in .NET Framework 4.0.
			List<ObjectInfo> keyCopy = new List<ObjectInfo>(_objectUpdateList.Keys);
			foreach (ObjectInfo info in keyCopy)
			{
				_objectUpdateList[info] = true;
				// Delete referencing objects from _refCounter
				ClearAllFromRefCounter(info);
			}
		}

		/// <summary>
		/// invalidate an object (force a recheck)
		/// </summary>
		public void Invalidate(PELTELOR.ElreVia.Core.Objects.IMetaObject mo)
		{
			Debug.Assert(mo != null, "mo != null");
			if (SystemInstances.Engine.Projects.GetProjectByHandle(mo.ProjectHandle) == null)
			{
				// ProjectHandle is wrong, invalidate all (must be a global element - at the moment the only case is in TextList!)
				this.InvalidateAll();
			}
			else
			{
				Invalidate(new ObjectInfo(mo));
			}
		}

		/// <summary>
		/// invalidate an object (force a recheck) using object stub
		/// </summary>
		public void Invalidate(IMetaObjectStub mos)
		{
			Debug.Assert(mos != null, "mos != null");
			if (SystemInstances.Engine.Projects.GetProjectByHandle(mos.ProjectHandle) == null)
			{
				// ProjectHandle is wrong, invalidate all (must be a global element - at the moment the only case is in TextList!)
				this.InvalidateAll();
			}
			else
			{
				Invalidate(new ObjectInfo(mos));
			}
		}

		private void Invalidate(ObjectInfo info)
		{
			Debug.Assert(info != null, "info != null");
			// set updateflag only if existing in _objectErrorList
			// if we set flag in UpdateList, although there is no information about it in error list
			// we would create a whole check when Check is called
			if (_objectErrorList.ContainsKey(info))
				_objectUpdateList[info] = true;

			// Delete referencing objects from _refCounter
			ClearAllFromRefCounter(info);

			}

		/// <summary>
		/// removes an entrance form list
		/// </summary>
		/// <param name="mo">meta object</param>
		public void Remove(PELTELOR.ElreVia.Core.Objects.IMetaObject mo)
		{
			Debug.Assert(mo != null);
			if (SystemInstances.Engine.Projects.GetProjectByHandle(mo.ProjectHandle) != null)
			{
				ObjectInfo info = new ObjectInfo(mo);
				// Check creates the error entry before NeedsCheck adds the update entry, and
				// Invalidate adds update flags only for known objects. So without an error entry
				// there is nothing to remove here.
				if (_objectErrorList.ContainsKey(info))
				{
					_objectErrorList.Remove(info);
					_objectUpdateList.Remove(info);
					_staticElementBuffer.Remove(info);
				}

				// Delete referencing objects from _refCounter
				ClearAllFromRefCounter(info);
			}
			// project doesn't exist anymore, we don't do anything
			// this occures, when project has been closed and we reload
			// the visual cache
		}
		
		/// <summary>
		/// adds an error to attributes lists
		/// </summary>
		/// <param name="mo">object that contains error</param>
		/// <param name="error">error</param>
		public void AddError(PELTELOR.ElreVia.Core.Objects.IMetaObject mo, IVisualError error)
		{
			ObjectInfo info = new ObjectInfo(mo);
			// This throws KeyNotFoundException unless Check has already created the error entry
			// for this object. Check does that before any checker adds errors.
			VisualErrorList list = _objectErrorList[info];
			Debug.Assert(list != null);
			list.Add(error);
		}

		/// <summary>
		/// clears all general errors
		/// </summary>
		public void ClearGeneralErrors()
		{
			// AddError(IVisualError) relies on _generalErrors not being null; this and the
			// constructor ensure that.
			if (_generalErrors == null)
				_generalErrors = new VisualErrorList();
			else
				_generalErrors.Clear();			
		}

		/// <summary>
		/// adds an error to general error list
		/// </summary>
		/// <param name="error">eror</param>
		public void AddError(IVisualError error)
		{
			_generalErrors.Add(error);
		}
		
		/// <summary>
		/// returns a xml description of gvl containing errors
		/// </summary>
		/// <param name="xmlwriter">xml writer</param>
		/// <param name="stMessageGuidPragma">pragma as string</param>
		public void GetVisualConstraintErrorsGVL(XmlWriter xmlwriter, string stMessageGuidPragma,bool bIsVisualizationUsedInInternalMode)
		{
			string staticVariableDecl = GetErrorDeclaration(bIsVisualizationUsedInInternalMode);
			VisuSignatureFlag sigFlag = VisuSignatureFlag.LinkAlways;
			sigFlag |= VisuSignatureFlag.Generated;
			
			TextualLanguageModelUtils.WriteGlobalVarList(
				xmlwriter,
				_guidVisualConstraintErrorsGVL,
				GVLName,
				staticVariableDecl,
				stMessageGuidPragma,
				string.Empty,
				sigFlag);
		}

		/// <summary>
		/// Returns error declaration for internal mode
		/// </summary>
		/// <returns>error declaration string</returns>
		public string GetErrorDeclaration(bool bIsVisualizationUsedInInternalMode)
		{
			StringBuilder errorDeclaration = new StringBuilder(2000);

			errorDeclaration.AppendLine("{attribute 'qualified_only'}");
			errorDeclaration.AppendLine("{attribute 'hide'}");
			errorDeclaration.AppendLine("VAR_GLOBAL CONSTANT");

			// differentiate between encoding of element errors for internal and external mode
			VisualTargetType vtt = VisualTargetType.External;

			if (bIsVisualizationUsedInInternalMode)
			{
				vtt = VisualTargetType.Internal;
				// In internal mode, errors go to the message storage instead of the GVL. The
				// declaration then holds only the header lines and END_VAR.
				IMessageCategory category = (IMessageCategory)ComponentManager.Singleton.CreateInstance(Guids.VisualMessageCategory);

				// clear the message category first
				SystemInstances.MessageStorage.ClearMessages(category);

				foreach (VisualErrorList visualErrors in _objectErrorList.Values)
				{
					foreach (VisualError error in visualErrors.Errors)
						// add message to category
						SystemInstances.MessageStorage.AddMessage(category, error.GetVisualMessage(vtt));
				}

				// General errors are always reported as Warning with an empty GUID and position
				// -1, whatever their own severity.
				foreach (VisualError vE in _generalErrors.Errors)
					// add message to category
					SystemInstances.MessageStorage.AddMessage(category, new VisualMessage(Guid.Empty, -1, vE.GetErrorString(vtt), Severity.Warning));
			}
			else
			{
				// In external mode, each error string becomes one declaration line inside
				// VAR_GLOBAL CONSTANT.
				List<string> errorList = new List<string>();

				foreach (VisualErrorList visualErrors in _objectErrorList.Values)
				{
					foreach (VisualError error in visualErrors.Errors)
						errorList.Add(error.GetErrorString(vtt));
				}

				foreach (VisualError vE in _generalErrors.Errors)
					errorList.Add(vE.GetErrorString(vtt));

				if (CompilerVersions.GE_V35_1)
				{
					// Sorting makes the declaration independent of dictionary order, so unchanged
					// errors yield unchanged text.
					errorList.Sort();
				}
				foreach (var errorString in errorList)
				{
					errorDeclaration.AppendLine(errorString);
				}
			}

			errorDeclaration.AppendLine("END_VAR");

			return errorDeclaration.ToString();
		}

		/// <summary>
		/// Helper-function. Gets a value which determines if the given objectInfo is in the used visu's.
		/// </summary>
		/// <param name="objectInfo">Element of the project containing Visualisations.</param>
		/// <param name="lstAllUsedVisus">List of all visu's which are used in current visu-manager's.</param>
		/// <returns>True if the given objectInfo is found in the List of used visu's given by <c>lstAllUsedVisus</c>.</returns>
		private bool IsInUsedVisusList(ObjectInfo objectInfo, List<VisuRegistrationObject> lstAllUsedVisus)
		{
			foreach (VisuRegistrationObject visuInfo in lstAllUsedVisus)
			{
				if (visuInfo.ObjectGuid == objectInfo.ObjectGuid)
				{
					// We need to check for each object in lstAllUsedVisus if it really matches with the given objectInfo. We can't depend on the GUID only, because the object
					// could be in another project! Then the IDs are not equal and we have to exit the checking with return false.
					IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(visuInfo.ProjectHandle);
					string visuProjectId = project.Id;
					if (string.Equals(visuProjectId, objectInfo.ProjectId, StringComparison.OrdinalIgnoreCase))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// returns a xml description of gvl containing the byte-arrays of static elements
		/// </summary>
		/// <param name="lmHelper">language model helper</param>
		/// <param name="stMessageGuidPragma">pragma as string</param>
		public void GetStaticElementDrawingCommandsGVL(LanguageModelHelper lmHelper, string stMessageGuidPragma, bool bIsVisualizationUsedInInternalMode, List<VisuRegistrationObject> lstAllUsedVisus)
		{
			// ## No need to handle _appGuid as target name here. ##
			GVL gvl = new GVL(GVLStaticElementDrawingCommandsName, _guidStaticElementDrawingCommandsGVL);

			// declare the message GVL as qualified_only
			gvl.AddAttribute(CompileAttributes.ATTRIBUTE_QUALIFIED_ONLY);
			// hide the GVL from the user
			gvl.AddAttribute(CompileAttributes.ATTRIBUTE_HIDE);

			// add sig flag to have this GVL always linked - even when empty
			SignatureFlag sf = 0;
			sf |= SignatureFlag.Generated;
			sf |= SignatureFlag.LinkAlways;
			sf |= SignatureFlag.Unload;
			// The combined flags are written as a decimal Int64 string.
			gvl.AddAttribute(CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, ((Int64)sf).ToString());

			// In internal mode the GVL is still added with its attributes but without variables.
			// LinkAlways keeps it linked.
			if (bIsVisualizationUsedInInternalMode == false)
			{
				// Variables appear in ObjectInfo.CompareTo order, so the GVL text stays stable
				// between builds.
				foreach (KeyValuePair<ObjectInfo, IStaticElementBuffer> data in _staticElementBuffer)
				{
					// A Buffer can be null if the visu does not have any static elements! 
					if (data.Value != null)
					{
						// Prevent a error within the ELREVIA-compiler.
						if (IsInUsedVisusList(data.Key, lstAllUsedVisus) == true)
						{
							ObjectInfo obj = data.Key;
							IStaticElementBuffer buffer = data.Value;

							// Names get no suffix for the primary project and an escaped project
							// id otherwise. Example: visu "Main" in the primary project gives
							// g_arrmain and g_udimainCommandCount. The primary-project test
							// ignores case.
							string objectProjectId = obj.ProjectId;
							// make sure to remove the brackets only in the primary project, since the scope operator cannot be used in a priori manner
							if (SystemInstances.Engine.Projects.PrimaryProject.Id.Equals(objectProjectId, StringComparison.OrdinalIgnoreCase))
							{
								// remove brackets if the element is defined in the primary project
								objectProjectId = string.Empty;
							}
							else
							{
								// encode the project id if the element is defined in any other project (primary project has been checked above)
								objectProjectId = Utilities.EscapeProjectId(objectProjectId);
							}

							// The upper bound is length - 1. For example, 10 bytes gives
							// ARRAY[0..9], and an empty buffer gives ARRAY[0..0].
							byte[] buff = buffer.ByteArray;
							List<IExpression> initExpr = new List<IExpression>();
							// init constant array with data
							VarInfo var = VarInfo.Create("g_arr" + obj.Name.ToLowerInvariant() + objectProjectId, String.Format("ARRAY[0..{0}] OF BYTE", Math.Max(0, buff.Length - 1)));
							var.AddAttribute("blobinitconst"); // compiler version 3.4.4.30 and greater shows message if const is not initialized, we don't want that
							var.AddAttribute(CompileAttributes.ATTRIBUTE_INIT_ON_ONLCHANGE);
							var.vartype = Operator.VariableConst;

							// One literal expression is made per byte, in buffer order.
							foreach (byte b in buff)
								initExpr.Add(lmHelper.Builder.CreateLiteralExpression(null, (long)b));

							var.InitValueExpr = lmHelper.Builder.CreateArrayInitialisation(null, initExpr);
							gvl.DeclareVariable(var);

							var = VarInfo.Create("g_udi" + obj.Name.ToLowerInvariant() + objectProjectId + "CommandCount", "UDINT");
							var.AddAttribute(CompileAttributes.ATTRIBUTE_INIT_ON_ONLCHANGE);
							var.vartype = Operator.VariableConst;
							var.InitValueString = String.Format("{0}", buffer.CommandCount);
							gvl.DeclareVariable(var);
						}
					}
				}
			}

			// add GVL to project
			gvl.AddToLanguageModel(lmHelper.Builder, lmHelper.LanguageModel, false);
		}

		/// <summary>
		/// Returns static declaration for external mode
		/// </summary>
		/// <param name="bIsVisualizationUsedInInternalMode">Is visualization used in internal mode?</param>
		/// <returns>static declaration string</returns>
		public string GetStaticElementDrawingCommandsDeclaration(bool bIsVisualizationUsedInInternalMode)
		{
			// ## No need to handle _appGuid as target name here. ##
			return string.Empty;
		}
		#endregion



		#region Set-members to use the additional style information if needed

		/// <summary>
		/// SetMethod to store the style context which is needed in the checks. 
		/// <value>The activated estyle by the user.</value>
		/// </summary>
		internal void SetActiveStyle(IVisualizationStyle style)
		{
			_activeStyle = style;
			// A null style stores a null name. A non-null VisualizationStyle then always differs
			// and clears the cache.
			_lastCheckStyleName = (null != style) ? style.Identification.DisplayName : null;
		}
		#endregion

		internal void VisuManagerModified(VisualManagerObject vmo)
		{
			Debug.Assert(vmo != null, "vmo != null");
			// The string comparison here is case-sensitive. _lastCheckStyleName is not changed
			// here, so every call clears again until SetActiveStyle records the new name.
			if (vmo._ViewSettings.VisualizationStyle != _lastCheckStyleName)
			{
				this.Clear();
			}
		}
		#region IVisualConstraintCheckerCache2 and IVisualConstraintCheckerCache3 Members
		[DefaultSerialization("ReferenceCounter")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.4.4.0")]
		private Dictionary<IItemObjectInfo, List<IObjectInfo>> _refCounter = new Dictionary<IItemObjectInfo, List<IObjectInfo>>();
		/// <summary>
		/// Gets the number of ref counting objects
		/// </summary>
		/// <param name="mo">MetaObject containing ImagePool</param>
		/// <param name="stID">ID of ImagePool entry</param>
		/// <returns>Number of ref counting objects</returns>
		public int GetRefCountFromImagePoolItem(PELTELOR.ElreVia.Core.Objects.IMetaObject mo, string stID)
		{
			ItemObjectInfo itemInfo = new ItemObjectInfo(mo, stID);
			List<IObjectInfo> list;
			if (_refCounter.TryGetValue(itemInfo, out list))
			{
				return list.Count;
			}
			else
			{
				return 0;
			}
		}
		public void ClearAllFromRefCounter(IObjectInfo refObjectInfo)
		{
			if (null == refObjectInfo) { throw new ArgumentNullException("refObjectInfo"); }
			foreach (var info in _refCounter.Values)
			{
				// Only the referrer is removed. Item entries stay in the dictionary even when
				// their list becomes empty, and then report a count of 0. Entries that are not
				// ObjectInfo are never removed.
				info.RemoveAll(fromList =>
					{
						ObjectInfo oInfoFromList = fromList as ObjectInfo;
						ObjectInfo oInfoRefObjectInfo = refObjectInfo as ObjectInfo;
						if ((null == oInfoFromList) || (null == oInfoRefObjectInfo)) { return false; }
						return ((oInfoFromList.ObjectGuid == oInfoRefObjectInfo.ObjectGuid) &&
							(oInfoFromList.ProjectId == oInfoRefObjectInfo.ProjectId) &&
							(oInfoFromList.Name == oInfoRefObjectInfo.Name));
					});
			}
		}
		public void AddToRefCounter(IItemObjectInfo itemObjectInfo, IObjectInfo refObjectInfo)
		{
			List<IObjectInfo> objectInfos;
			if (_refCounter.TryGetValue(itemObjectInfo, out objectInfos))
			{
				// Each referrer is kept once per item, by ObjectInfo.Equals, so repeated checks do
				// not raise the count.
				if (!objectInfos.Contains(refObjectInfo))
				{
					objectInfos.Add(refObjectInfo);
				}
			}
			else
			{
				List<IObjectInfo> objNewItemList = new List<IObjectInfo>();
				objNewItemList.Add(refObjectInfo);
				_refCounter[itemObjectInfo] = objNewItemList;
			}

		}

		public IEnumerable<IObjectInfo> GetReferencesFromImagePoolItem(PELTELOR.ElreVia.Core.Objects.IMetaObject mo, string stID)
		{
			ItemObjectInfo itemInfo = new ItemObjectInfo(mo, stID);
			List<IObjectInfo> list;
			if (_refCounter.TryGetValue(itemInfo, out list))
			{
				// This returns the stored list itself, so later changes to the reference counter
				// show through it.
				return list;
			}
			else
			{
				return new IObjectInfo[] { };
			}
		}
		#endregion

		#region Non public fields

		/// <summary>
		/// handle a static element optimizer to get more used care for the static elements.
		/// </summary>
		private StaticElementOptimizer _staticElementOptimizer = new StaticElementOptimizer();

		/// <summary>
		/// handle to the current application (needed for writing element trace)
		/// </summary>
		protected Guid _appGuid = Guid.Empty;
        #endregion
    }
}
