using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete;
using PELTELOR.ElreVia.VisualEditor.Hotkeys;
using LibraryIdentifiersFactory = PELTELOR.ElreVia.VisualObject.CodeGeneration.LibraryIdentifiersFactory;

namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// Implements the visual object.
	/// </summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{F18BEC89-9FEF-401d-9953-2F11739A6808}")]
	public class VisualObject : GenericObject2, IVisualObject5, PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelProvider
	{
		/// <summary>
		/// Implements a Visual Object
		/// </summary>
		public VisualObject()
		{
			_visualElemList = (IVisualElemList)ComponentManager.Singleton.CreateInstance(Guids.VisualElemList);

			_textDocument = (ITextDocument)ComponentManager.Singleton.CreateInstance(Guids.TextDocument);
			_textDocument.SetUniqueIdGenerator(UniqueIdGenerator);
			// Must be set after unique id generator, as otherwise a comment will be added
			_textDocument.Text = DEFAULT_INPUT_TEXT;

			// Configure Hotkeys
			CreateHotkeysConfiguration();
		}

		#region Properties and Methods from Common Lib
		/// <summary>
		/// Holds the last used id for the Identifier generation as long as the Application is runnung
		/// </summary>
		[DefaultSerialization("LastUsedIdForIdentifier")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private int _iLastUsedIdForIdentifier;

		/// <summary>
		/// <see cref="ITextDocument"/> that holds the text of a visu.
		/// </summary>
		[DefaultSerialization("TextDocument")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[StorageVersion("3.3.0.0")]
		private ITextDocument _textDocument;
		/// <summary>
		/// Constant for default width.
		/// </summary>
		public const int DEFAULT_WIDTH = 1024; 
		/// <summary>
		/// Constant for default height.
		/// </summary>
		public const int DEFAULT_HEIGHT = 768; 
		/// <summary>
		/// Flag for checking wheter default global variable list has been created or not.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[DefaultSerialization("GvlCreated")]
		[StorageVersion("3.3.0.0")]
		private bool _bGvlCreated;
		/// <summary>
		/// The name of the default input function block fb.
		/// </summary>
		public const string DEFAULTINPUT_FB = "VisuFbInputBase";
		/// <summary>
		/// The Identifieridentifier of the text in the <see cref="VisualObject.LanguageModelEntries.VisuFbDescription.Methods"/>.
		/// </summary>
		public const string TEXT = "m_StaticTexts.pstText";
		/// <summary>
		/// The Identifier of the tool tip in the <see cref="VisualObject.LanguageModelEntries.VisuFbDescription.Methods"/>.
		/// </summary>
		public const string TOOLTIP = "m_StaticTexts.pstToolTip";
		/// <summary>
		/// Default text of interface text
		/// </summary>
		private const string DEFAULT_INPUT_TEXT = "VAR_IN_OUT\n\t\nEND_VAR";

		/// <summary>
		/// Holds the last computed LanguageModel, cached for performance reasons.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("LMEntry")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private string _stGeneratedLanguageModel;

		/// <summary>
		/// Flags whether the loaded visualization had a persisted language model
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		internal bool _bHadCachedLanguageModel;

		/// <summary>
		/// Holds the minor version for the languagemodel
		/// </summary>
		[StorageVersion("3.3.0.10")]
		[DefaultSerialization("LMVerMinor")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private int _iLanguageModelMinorVersion;

		/// <summary>
		/// Holds the major version for the languagemodel
		/// </summary>
		[StorageVersion("3.3.0.10")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		[DefaultSerialization("LMVerMajor")]
		private int _iLanguageModelMajorVersion;

		/// <summary>
		/// The hotkey configuration of the visualization.
		/// </summary>
		[StorageVersion("3.3.1.0")]
		[DefaultSerialization("Hotkeys")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private IHotkeysConfiguration _hotKeys;

		/// <summary>
		/// The list of visual elements.
		/// </summary>
		private IVisualElemList _visualElemList;

		/// <summary>
		/// The container meta object.
		/// </summary>
		private IMetaObject _metaObject;

		/// <summary>
		/// Offset added to the meta object's timestamp when computing the object version.
		/// </summary>
		internal int _iTimestampOffset;

		/// <summary>
		/// Cached visitor holding the searchable text blocks.
		/// </summary>
		private CollectSearchableTextBlocksVisitor m_TextBlocksVisitor;
	
		/// <summary>
		/// LanguageModel (as transient object) for the last outstanding generated code. This property used only
		/// for compatibility before 3.5.3.0 - it's mainly not used.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Copy)]
		[DefaultSerialization("LastVisuLanguageModelEntry")]
		[StorageVersion("3.3.0.0")]
		private string ObsoleteSavedLanguageModel
		{
			// Reads always yield null and writes are discarded. The storage key stays known, but
			// no code is stored under it any more.
			get
			{
				// this property is currently not needed as there are already stored guids by GeneratedLmmDescriptions:
				// to save up space we don't save the code here any more.
				return null;
			}
			set { }
		}

		/// <summary>
		/// String representation of the identifier generator
		/// </summary>
		[DefaultSerialization("UniqueIdGenerator")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		private string UniqueIdGeneratorString
		{
			// The generator state is stored as a string and restored through this property on
			// load; copies get the same state.
			get { return _idGen.StoreToString(); }
			set { _idGen.RestoreFromString(value); }
		}

		/// <summary>
		/// holds the languagemodelentries which contain all guids of visualization prgs 
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("GeneratedLMMDescriptions")]
		[DefaultDuplication(DuplicationMethod.Clone)]
		private GeneratedLanguageModelEntriesData _genLmmData = new GeneratedLanguageModelEntriesData(true);

		/// <summary>
		/// LocalUniqueIdGenerator instance for this object.
		/// </summary>
		private LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();

		/// <summary>
		/// Holds the profile compatibility id.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[DefaultSerialization("ProfileCompatibilityId")]
		[StorageVersion("3.3.0.0")]
		private long _lProfileCompatibilityId = -1;

		/// <summary>
		/// Component guid of the image pool searcher.
		/// </summary>
		private static readonly Guid ImagePoolSearcher = new Guid("{9FA073FA-1519-4c3e-9695-624712FC4C88}");

		/// <summary>
		/// Object guid of the global image pool.
		/// </summary>
		private static readonly Guid GUID_GLOBALIMAGEPOOLOBJECT = new Guid("{FC78C95F-A5AE-4a77-AECD-C933E8F27592}");

		/// <summary>
		/// Member name of the bitmap id.
		/// </summary>
		private static readonly string BITMAP_ID = "m_stStaticID";

		/// <summary>
		/// Member name of the button bitmap id.
		/// </summary>
		private static readonly string BUTTON_BITMAP_ID = "m_BitmapInfo.m_stStaticID";

		#endregion

		#region IVisualObject Members

		/// <summary>
		/// The container meta object
		/// </summary>
		public IMetaObject MetaObject
		{
			get { return _metaObject; }
			set
			{
				_metaObject = value;
				if (_metaObject != null)
				{
					// Keeps the visu function block guid equal to the object guid. Assigning null
					// keeps the previous guid.
					_genLmmData.VisuFbDescription.FbGuid = _metaObject.ObjectGuid;
				}
			}
		}

		/// <summary>
		/// The namespace guid of the Visualization object.
		/// </summary>
		public Guid Namespace
		{
			get { return NamespaceGuid; }
		}

		/// <summary>
		/// The embedded objects; there are none.
		/// </summary>
		public IEmbeddedObject[] EmbeddedObjects
		{
			get { return null; }
		}

		/// <summary>
		/// Checks whether name is a valid identifier.
		/// </summary>
		/// <param name="stName">The name to test.</param>
		/// <returns>True if the specified name is valid, false otherwise.</returns>
		public bool CheckName(string stName)
		{
			return Utilities.CheckIdentifier(stName);
		}

		/// <summary>
		/// Returns true if the visualization object can be renamed, false otherwise.
		/// </summary>
		public bool CanRename
		{
			get { return true; }
		}

		/// <summary>
		/// Called after shell rename operation has occurred. If rename of text document is desired it should be done here.
		/// </summary>
		public void HandleRenamed()
		{
		}

		/// <summary>
		/// Returns a string representation of a given text position in a string.
		/// </summary>
		/// <param name="nPosition">The text position.</param>
		/// <returns>The string represenation of the <paramref name="nPosition"/></returns>
		public string GetPositionText(long nPosition)
		{
			VisualSourcePosition visuSrcPos = new VisualSourcePosition(nPosition);
			if (visuSrcPos.HotkeyPosition)
			{
				return _hotKeys.GetPositionText(nPosition);
			}
			return visuSrcPos.ToString();
		}

		/// <summary>
		/// Returns a string that was selected at a position.
		/// </summary>
		/// <param name="nPosition">The position</param>
		/// <param name="Length">The length</param>
		/// <param name="bWord"></param>
		/// <returns></returns>
		public string GetContentString(ref long nPosition, ref int Length, bool bWord)
		{
			VisualSourcePosition visuSrcPos = new VisualSourcePosition(nPosition);

			string stResultingContent = null;

			long pos;
			short columnpos;
			// The packed position carries a column part. Only the part without the column
			// identifies the line or text block. The hotkey branch still gets the original packed
			// value.
			PositionHelper.SplitPosition(nPosition, out pos, out columnpos);

			visuSrcPos = new VisualSourcePosition(pos);

			// Show the selected key of VisuElem, in the case of Hotkey Configuration
			if (visuSrcPos.HotkeyPosition)
			{
				return _hotKeys.GetContentString(ref nPosition, ref Length, bWord);
			}

			if (visuSrcPos.VisuInputdefinition) // In the case of inputdefinition
			{
				// get line content
				int sLine = visuSrcPos.VisuInputLine;
				stResultingContent = Interface.GetLineText(sLine);
			}

			if (stResultingContent == null) // No match so far
			{
				CollectSearchableTextBlocksVisitor visitor = GetCollectSearchableTextBlocksVisitor();

				// search the text block with the current position as position ids and grep the string
				for (int i = 0; i < visitor.Result.Count; i++)
				{
					SearchableTextBlock tb = visitor.Result[i];
					// The first block whose second position id matches wins. If nothing matches,
					// null is returned.
					if (tb.PositionIds[1] == pos) // the position
					{
						stResultingContent = tb.Text;
						break;
					}
				}
			}
			return stResultingContent;
		}


		/// <summary>
		/// Returns the next unique identifier.
		/// </summary>
		public IUniqueIdGenerator UniqueIdGenerator
		{
			get
			{
				return _idGen;
			}
		}

		/// <summary>
		/// Checks if child objects of type childObjectType are accepted.
		/// </summary>
		/// <param name="childObjectType">The type of the child object.</param>
		/// <returns>True if the specified type of child object is accepted, false otherwise.</returns>
		public bool AcceptsChildObject(Type childObjectType)
		{
			return Relationships.AcceptsChildObject(childObjectType);
		}

		/// <summary>
		/// Checks if the parent object parentObject is accepted.
		/// </summary>
		/// <param name="parentObject">The parent object.</param>
		/// <returns>True if the specified parent object is accepted, false otherwise.</returns>
		public bool AcceptsParentObject(IObject parentObject)
		{
			return Relationships.AcceptsParentObject(parentObject);
		}

		/// <summary>
		/// Checks relationship of the visual element itself and its child visual elements.
		/// </summary>
		/// <param name="parentObject">The parent of itself. See <see cref="Relationships.CheckRelationships(IObject,IObject[],Type)"/> for more information</param>
		/// <param name="childObjects">Child objects of this elementary visual object. Can be null.</param>
		/// <returns>OR combination of <see cref="Relationships.RelationCheckResult.Ok"/>
		/// and all other flags of <see cref="Relationships.RelationCheckResult"/> 
		/// that might not apply.</returns>
		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			return Relationships.CheckRelationships(parentObject, childObjects, GetType());
		}

		/// <summary>
		/// VisualElemList as storage property
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Clone)]
		[DefaultSerialization("VisualElemList")]
		[StorageVersion("3.3.0.0")]
		public IVisualElemList VisualElemList
		{
			get { return _visualElemList; }
			set { _visualElemList = value; }
		}

		/// <summary>
		/// The size of the visu determined by the the visu elements used in the visu.
		/// </summary>
		public Size Size
		{
			get { return CalculateSize(); }
		}

		/// <summary>
		/// Does nothing.
		/// </summary>
		public void UpdateLanguageModel()
		{
			// obsolete
		}

		/// <summary>
		/// Guid of the parent application of the visualization, or Guid.Empty if the parent is no application.
		/// </summary>
		public Guid ApplicationGuid
		{
			get
			{
				Guid applicationGuid = Guid.Empty;
				// Only the direct parent is checked. An application further up gives Guid.Empty.
				if (_metaObject.ParentObjectGuid != Guid.Empty)
				{
					IMetaObjectStub mos = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);

					if (typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(mos.ObjectType))
					{	// the parent metaobject is an application
						applicationGuid = mos.ObjectGuid;
					}
				}
				return applicationGuid;
			}
		}

		/// <summary>
		/// Returns the interface to the textual description of the input interface.
		/// </summary>
		public ITextDocument Interface
		{
			get { return _textDocument; }
		}

		/// <summary>
		/// Unique identifier gerenerated just provisional
		/// </summary>
		public string UniqueIdentifier
		{
			get
			{
				// Every read advances the counter, including reads from a debugger watch. Example:
				// counter 4 gives "GenElemInst_5". The counter is stored and copied on
				// duplication, so copies continue from the same number.
				_iLastUsedIdForIdentifier++;
				return "GenElemInst_" + _iLastUsedIdForIdentifier;
			}
		}

		/// <summary>
		/// ProfileCompatibilityId
		/// </summary>
		public long ProfileCompatibilityId
		{
			get { return _lProfileCompatibilityId; }
			set { _lProfileCompatibilityId = value; }
		}

		/// <summary>
		/// MajorLanguageModelVersion
		/// </summary>
		public int MajorLanguageModelVersion
		{
			get { return _iLanguageModelMajorVersion; }
			set
			{
				// Only major versions 0 and 1 are accepted.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("MajorLanguageModelVersion", "Only non negative Values allowed");
				}
				else if (value > 1)
				{
					throw new NotSupportedException("A MajorLanguageModelVersion > 1 is not yet supported");
				}

				// The function block description is recreated before the version is stored. An
				// exception here leaves the old version in place, and setting the same value again
				// recreates the description anyway.
				if (value == 0)
				{
					PrepareForLanguageModelVersion_0();
				}
				if (value == 1)
				{
					PrepareForLanguageModelVersion_1();
				}

				_iLanguageModelMajorVersion = value;
			}
		}

		/// <summary>
		/// MinorLangageModelVersion
		/// </summary>
		public int MinorLangageModelVersion
		{
			get { return _iLanguageModelMinorVersion; }
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("MinorLangageModelVersion", "Only non negative Values allowed");
				}
				_iLanguageModelMinorVersion = value;
			}
		}

		/// <summary>
		/// Updates the Guids of the <see cref="VisualObject._genLmmData"/>, updates the corresponding values in the <see cref="ILanguageModel">Language Model</see>.
		/// </summary>
		public void UpdateLanguageModelGuids()
		{
			if (_metaObject == null)
			{
				throw new InvalidOperationException("MetaObject necessary");
			}

			// The model registered for this object is removed before new guids are made. This
			// requires a meta object.
			PELTELOR.ElreVia.Core.SystemInstances.LanguageModelMgr.RemoveLanguageModelOfObject(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
			_genLmmData.RecreateVisuFbDescription((MajorLanguageModelVersion)_iLanguageModelMajorVersion, Utilities.IsDialogVisualization(_metaObject));
		}
		#endregion

		/// <summary>
		/// Holds the last indentification number of the nested visual elements (_visualElemList), to get new unique Id
		/// </summary>
		internal int _nLastElementId = 0;

		#region Code Generation and Behavior Support

		/// <summary>
		/// Returns the next free element id.
		/// </summary>
		public int UniqueId
		{
			get { return GetNextFreeElemId(); }
		}

		/// <summary>
		/// The method is called whenever the container META-Object is converted.
		/// </summary>
		/// <param name="converter">The converter performing the conversion.</param>
		/// <param name="nProjectHandle">The handle of the (target!) project. To modifiy the contents of the project, the 
		/// project has to be loaded as a transient project first.</param>
		public void NotifyConverted(IProjectConverter converter, int nProjectHandle)
		{
			try
			{
				// The global image pool may be missing; then only the text markers are converted.
				IMetaObjectStub gipomos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, GUID_GLOBALIMAGEPOOLOBJECT);
				IMetaObject metaObjImagePool = null;
				try
				{
					IGlobalImagePoolObject gipo = null;
					if (gipomos != null)
					{
						// Convert IImage-Type Objects
						metaObjImagePool = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, gipomos.ObjectGuid);
						if (metaObjImagePool != null)
						{
							gipo = (IGlobalImagePoolObject)metaObjImagePool.Object;
						}
					}

					// 1st Step we have to change all the ImageID to the new ImageID
					IVisualElemList3 visueleml = _visualElemList as IVisualElemList3;
					// Background and element bitmap ids are replaced by the pool item ids. An id
					// the pool does not return is left as it is.
					if (visueleml != null && visueleml.Background.BackgroundBitmapId != null && visueleml.Background.BackgroundBitmapId.Length > 0 && gipo != null)
					{
						IImagePoolItem ipo = gipo.AddImagePoolItem(visueleml.Background.BackgroundBitmapId);
						if (ipo != null)
						{
							visueleml.Background.BackgroundBitmapId = ipo.ID;
						}
					}

					foreach (IVisualElem visuelem in _visualElemList)
					{
						visuelem.Repaint = true;
						if (visuelem.GetVisualElemMember(BITMAP_ID) != null || visuelem.GetVisualElemMember(BUTTON_BITMAP_ID) != null)
						{
							if (gipo != null)
							{
								IVisualElemMember bitmapidMember = visuelem.GetVisualElemMember(BITMAP_ID);
								IVisualElemMember buttonbitmapidMember = visuelem.GetVisualElemMember(BUTTON_BITMAP_ID);
								if (bitmapidMember != null)
								{
									IImagePoolItem ipo = gipo.AddImagePoolItem((string)bitmapidMember.Value);
									if (ipo != null)
									{
										bitmapidMember.Value = ipo.ID;
									}
								}
								if (buttonbitmapidMember != null)
								{
									IImagePoolItem ipo = gipo.AddImagePoolItem((string)buttonbitmapidMember.Value);
									if (ipo != null)
									{
										buttonbitmapidMember.Value = ipo.ID;
									}
								}
							}
						}

						if (visuelem.GetVisualElemMember(TEXT) != null)
						{
							IVisualElemMember text = visuelem.GetVisualElemMember(TEXT);
							string st = text.Value.ToString();
							// The stored line-break marker is turned back into CR LF in texts and
							// tool tips.
							st = st.Replace("##NEW#LINE##", "\r\n");
							text.Value = st;
						}
						if (visuelem.GetVisualElemMember(TOOLTIP) != null)
						{
							IVisualElemMember tip = visuelem.GetVisualElemMember(TOOLTIP);
							string st = tip.Value.ToString();
							st = st.Replace("##NEW#LINE##", "\r\n");
							tip.Value = st;
						}
					}
				}
				finally
				{
					if (metaObjImagePool != null)
					{
                        // The pool is written back even when the conversion throws.
                        SystemInstances.ObjectMgr.SetObject(metaObjImagePool, true, null);
					}
				}
			}
			catch (Exception e)
			{
				// Conversion errors end up as a warning message and are not rethrown. The size
				// recalculation below runs either way.
				string message = string.Format(Strings.ProblemOccured_Pattern, e.Message);
				VisualMessage vismsg = new VisualMessage(Guid.Empty, nProjectHandle, message, Severity.Warning);
				IMessageCategory msgcat = (IMessageCategory)ComponentManager.Singleton.CreateInstance(Guids.VisualMessageCategory);
				SystemInstances.MessageStorage.AddMessage(msgcat, vismsg);
			}
			VisualElemList.Update(VisualUpdateFlags.RecalculateSize);
		}

		/// <summary>
		/// generates the Visualizationcode that later will be compiled
		/// </summary>
		/// <returns>the LanguageModel as a string</returns>
		public string GetLanguageModel()
		{
			return DoGetLanguageModel(null);
		}

		/// <summary>
		/// Context will be set before requesting <see cref="GetLanguageModel2"/>
		/// </summary>
		public bool NeedsContextForLanguageModelProvision
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// generates the Visualizationcode that later will be compiled
		/// </summary>
		/// <returns>the LanguageModel as a string</returns>
		public string GetLanguageModel2(out List<List<string>> codeTables)
		{
			codeTables = new List<List<string>>();
			return DoGetLanguageModel(codeTables);
		}

		/// <summary>
		/// Generates the Visualization code
		/// </summary>
		/// <param name="lmbuilder">Language Model Builder</param>
		/// <returns></returns>
		public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmbuilder)
		{
			return GetStructuredLanguageModel(lmbuilder, true);
		}

		/// <summary>
		/// Generates the Visualization code
		/// </summary>
		/// <param name="lmbuilder"></param>
		/// <param name="completeLanguageModel"></param>
		/// <returns></returns>
		public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmbuilder, bool completeLanguageModel)
		{
			if (lmbuilder == null)
			{
				throw new ArgumentNullException("lmbuilder");
			}

			using (new CompilerVersion35360NamespaceSearchOptimizer())
			{
				ILanguageModelBuilder3 lmbuilder3 = lmbuilder as ILanguageModelBuilder3; // for 3.5.3.0

				// The parser serves only as a capability check: structured generation needs
				// IParser3. Otherwise null is returned and no model is built here.
				IParser3 parser = SystemInstances.LanguageModelMgr.CreateParser(SystemInstances.LanguageModelMgr.CreateScanner("INT", false, false, false, false)) as IParser3;

				if (CompilerVersions.GE_V35_1 && lmbuilder3 != null && parser != null && _iLanguageModelMajorVersion >= 1)
				{
					if (_metaObject == null)
					{
						throw new InvalidOperationException("This object does not belong to a meta object.");
					}

					LanguageModelHelper helper = new LanguageModelHelper(lmbuilder3, ApplicationGuid, _metaObject.ObjectGuid, _metaObject.ProjectHandle);

					// Both prevention checks return the helper's model without adding anything to
					// it, and they run before the delayed path is considered.
					if (PreventLanguageModelByCustomization())
					{
						return helper.LanguageModel;
					}
					if (PreventLanguageModelByContext())
					{
						return helper.LanguageModel;
					}

					// A delayed model is used only for library visus on compilers from 3.5.4 on,
					// only when the caller accepts an incomplete model, and only when the
					// heuristics do not ask for full models. The one-argument overload always asks
					// for the complete model.
					if (UseDelayedLanguageModel() && !completeLanguageModel && !VisuLibLoadingHeuristically.Singleton.FullLanguageModel)
					{	
						// Only generate a minimal language model and defer the full one to on-demand provision.
						return GetDelayedLanguageModel(helper);
					}
					return GetFullLanguageModel(helper);  
				}
				return null;
			}
		}

		internal bool UseDelayedLanguageModel()
		{
			return IsFromLibrary() && CompilerVersions.GE_V35_4;
		}

		private void TriggerVisuLazyLoadIfNecessary()
		{
			// Referenced visus are queued by name only while lazy loading is active.
			if (VisuLibLoadingHeuristically.Singleton.LazyLoadActive)
			{
				VisuLibLoadingHeuristically.Singleton.EnqueueReferences(DeriveReferencedVisusWithoutResolvingToObjects());
			}
		}

		private IEnumerable<string> DeriveReferencedVisusWithoutResolvingToObjects()
		{
			// Names are collected from frames, element input actions and hotkey standard actions.
			// They are not resolved and may repeat.
			List<string> toLoad = new List<string>();

			FlatVisualElementList flatElementList = new FlatVisualElementList(_visualElemList);
			foreach(IVisualElem element in flatElementList.FlatElements)
			{
				if (element.IsFrame)
				{
					toLoad.AddRange(element.FrameInformation.ContainedVisualizations);
				}
				IVisualElem8 element8 = element as IVisualElem8;
				if (element8 != null)
				{
					foreach (IInputEvent evt in element8.InputEvents)
					{
						foreach (IInputAction ac in evt.Actions)
						{
							IInputActionReferencesVisualizations acReferences = ac as IInputActionReferencesVisualizations;
							if (acReferences != null)
							{
								toLoad.AddRange(acReferences.ReferencedVisuNames);
							}
						}
					}
				}
			}
			foreach (IHotkeyInput hotkeyInput in _hotKeys.ConfiguredHotkeys)
			{
				IExecuteStandardAction standardAction = hotkeyInput.InputAction as IExecuteStandardAction;
				if (standardAction != null && standardAction.InputAction != null)
				{
					IInputActionReferencesVisualizations acReferences = standardAction.InputAction as IInputActionReferencesVisualizations;
					if (acReferences != null)
					{
						toLoad.AddRange(acReferences.ReferencedVisuNames);
					}
				}
			}

			return toLoad;
		}

		private ILanguageModel GetFullLanguageModel(LanguageModelHelper helper)
		{
			Debug.Assert(helper != null, "helper != null");
			
			#region  upcoming code

			UniqueIdentifierGenerator uig = new UniqueIdentifierGenerator();
			
			uig.AddDefinedGlobalSignature( _genLmmData.GlobalSignatureNames );

			VisualizationInterfaceInfo interfaceInfo = VisualizationInterfaceInfo.CreateIfNeeded( _metaObject.Name, _textDocument.Text, Utilities.IsDialogVisualization( _metaObject ) );

			ILocalCodegenTypesMap typesMap = LocalCodegenTypesMap.Singleton;

			CodeGenContext cgContext = new CodeGenContext( this, interfaceInfo, uig, LibraryIdentifiersFactory.CreateLibraryIdentifiers( _metaObject ), typesMap, helper );

			GlobalErrorChecks errChecks = new GlobalErrorChecks( cgContext );

			if (_metaObject.ParentObjectGuid != Guid.Empty)
			{
				TargetVisuLight targetVisuLight = new TargetVisuLight(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
				// The light target takes its own path and returns early, so no input function
				// block, lazy loading or dialog type is produced for it.
				if (targetVisuLight.IsTargetVisuLight())
				{
					CodeGenerationVisuLight codeGenerationLight = new CodeGenerationVisuLight(cgContext, errChecks);
					codeGenerationLight.Generate(errChecks);

					return cgContext.LMHelp.LanguageModel;
				}
			}

            CodeGenerationInputs inputsGenerator = new CodeGenerationInputs( cgContext );
			FunctionBlock visuInputBaseFB = null;
			// Inputs are generated and referenced visus are queued only without global errors. The
			// visu generator still runs so that the error checks are reported.
			if (errChecks.NoErrors)
			{
				visuInputBaseFB = inputsGenerator.Generate();
				TriggerVisuLazyLoadIfNecessary();
			}

            CodeGenerationVisu visuGenerator = new CodeGenerationVisu( cgContext, inputsGenerator.CreatedComplexInputInstances );
			visuGenerator.Generate(errChecks, inputsGenerator.UsedVariables);

			// The input function block is added after the visu code has been generated.
			if (visuInputBaseFB != null)
			{
				visuInputBaseFB.AddToLanguageModel(helper.Builder, helper.LanguageModel, cgContext.OmitUpToDateCheck);
			}

			CreateDialogDutIfNecessary(cgContext);

			#endregion

			return cgContext.LMHelp.LanguageModel;

		}

		private bool ContainsDialogParameters(VisualUsageType usage)
		{
			VisualizationInterfaceInfo interfaceInfo = VisualizationInterfaceInfo.CreateIfNeeded(_metaObject.Name, _textDocument.Text, Utilities.IsDialogVisualization(usage));
			if (interfaceInfo == null)
			{
				return false;
			}

			return interfaceInfo.Variables.Length > 0;
		}

		/// <summary>
		/// This method uses the meta object's guid as sole source of lazy lang mod data.
		/// This means the visu must be "self registered" via <see cref="VisuLibLoadingHeuristically"/>.
		/// Doing so again after clients have informed the visu that additional data has been provided in
		/// <see cref="IVisuLibContentProvider.OnDemandContentRequired"/> is not considered harmless.
		/// Therefore: visus which call client code code in order to provide "full" lang mods will not use
		/// this method directly, because the call does not "originate" in the visu itself but in the client.
		/// </summary>
		/// <param name="helper"></param>
		/// <returns></returns>
		private ILanguageModel GetDelayedLanguageModel(LanguageModelHelper helper)
		{
			// Registering with the heuristics is what lets the full model be provided later on
			// demand.
			VisuLibLoadingHeuristically.Singleton.NotifyOfLibVisu(this);

			// Required for reference actions to contained visus!
			// Primitive, but works and it's fastest.
			FunctionBlock fb = new FunctionBlock(Common.GetVisuTypename(_metaObject.Name));
			fb.LanguageModelGuid = _metaObject.ObjectGuid;

			fb.AddAttribute("delayed_languagemodel_provision");
			// The checksum follows ObjectVersion, so a changed timestamp or offset makes the stub
			// out of date.
			fb.AddAttribute("uptodate_check_checksum", ObjectVersion.ToString());
			fb.AddToLanguageModel(helper.Builder, helper.LanguageModel, false);

			VisualUsageType usageType = Utilities.DeriveUsageType(_metaObject);
			if (usageType == VisualUsageType.Dialog || usageType == VisualUsageType.Popup)
			{
				// The dialog type is declared only when the interface has variables. It carries no
				// members here, and its attribute holds the owning object guid.
				if (ContainsDialogParameters(usageType))
				{
					DUT dutForDialogGeneration = new DUT(_metaObject.Name + Common.DIALOG_DUT_EXTENSION);
					dutForDialogGeneration.LanguageModelGuid = _genLmmData.DialogDutGuid;
					dutForDialogGeneration.AddAttribute("delayed_languagemodel_provision", _metaObject.ObjectGuid.ToString());

					dutForDialogGeneration.AddToLanguageModel(helper.Builder, helper.LanguageModel, true /* always up-to-dater: it's not generated on demand! */);
				}
			}
			return helper.LanguageModel;
		}

		internal long ObjectVersion
		{
			get
			{
				// 0 without an IMetaObject3. Example: timestamp 1000 and offset 3 give 1003.
				long result = 0;
				IMetaObject3 mo = _metaObject as IMetaObject3;
				if (mo != null)
				{
					long lTimestamp = mo.TimeStamp;
					result = lTimestamp + _iTimestampOffset;
				}
				return result;
			}
		}

		bool IsFromLibrary()
		{
			string projectId;
			return IsFromLibrary(out projectId);
		}

		bool IsFromLibrary(out string projectId)
		{
			Debug.Assert(_metaObject != null, "_metaObject != null");
			IProject project = PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
			Debug.Assert(project != null, "project != null");
			projectId = project.Id;
			return project.Library;
		}

		private void CreateDialogDutIfNecessary(CodeGenContext context)
		{
			Debug.Assert(context != null, "context != null");
			VisualUsageType usageType = Utilities.DeriveUsageType(_metaObject);
			if (usageType == VisualUsageType.Dialog || usageType == VisualUsageType.Popup)
			{
				// The dialog type is created only for dialog and popup usage with at least one
				// interface variable.
				if (context.InterfaceInfo != null && context.InterfaceInfo.Variables.Length > 0)
				{
                    DUT dutForDialogGeneration = new DUT(_metaObject.Name + Common.DIALOG_DUT_EXTENSION);
                    dutForDialogGeneration.LanguageModelGuid = _genLmmData.DialogDutGuid;
                    foreach (VarInfo info in context.InterfaceInfo.Variables)
                    {
                        // STRING variables are left out of the dialog type.
                        if (!string.Equals(info.type, "STRING", StringComparison.OrdinalIgnoreCase)) // Elrevia_VT.VT_STRING: the type enum is nowhere in the source; VarInfo keeps the type as text
                        {
                            dutForDialogGeneration.DeclareVariable(info.Duplicate());
                        }
                    }
                    dutForDialogGeneration.AddToLanguageModel(context.LMHelp.Builder, context.LMHelp.LanguageModel, context.OmitUpToDateCheck);
				}
			}
		}

		#endregion

		#region Hotkeys implementation

		/// <summary>
		/// Hotkey Configuration 
		/// </summary>
		public IHotkeysConfiguration Hotkeys
		{
			get { return _hotKeys; }
		}

		/// <summary>
		/// IVisualizationLanguageModelGuidInfo
		/// </summary>
		public IVisualizationLanguageModelGuidInfo LanguageModelGuidInfo
		{
			get { return _genLmmData; }
		}

		#endregion

		#region Search

		/// <summary>
		/// Returns an array of strings containing text blocks that can be searched in.
		/// </summary>
		/// <returns>An array of searchable text blocks. Can have zero length but not be null.</returns>
		public SearchableTextBlock[] GetSearchableTextBlocks()
		{
			// The cache is dropped first so a search sees the current elements. GetContentString
			// reuses whatever this call collected.
			m_TextBlocksVisitor = null;
			CollectSearchableTextBlocksVisitor visitor = GetCollectSearchableTextBlocksVisitor();
			Debug.Assert(visitor.Result != null);

			IFindReplace hotkeysFindReplace = _hotKeys as IFindReplace;

			SearchableTextBlock[] blocksFromHotkeys = new SearchableTextBlock[] { };

			if (hotkeysFindReplace != null)
			{
				blocksFromHotkeys = hotkeysFindReplace.GetSearchableTextBlocks();
			}
			// Element blocks come first and hotkey blocks follow. Example: 3 element blocks and 2
			// hotkey blocks give 5 entries, with the hotkey blocks at 3 and 4.
			SearchableTextBlock[] visitedBlocks = new SearchableTextBlock[visitor.Result.Count + blocksFromHotkeys.Length];

			visitor.Result.CopyTo(visitedBlocks, 0);
			Array.Copy(blocksFromHotkeys, 0, visitedBlocks, visitor.Result.Count, blocksFromHotkeys.Length);

			return visitedBlocks;
		}

		/// <summary>
		/// Replaces the text from a position with length by another string.
		/// </summary>
		/// <param name="nPosition">The text position.</param>
		/// <param name="nLength">The length.</param>
		/// <param name="stReplacement">The replacement string.</param>
		public void Replace(long nPosition, int nLength, string stReplacement)
		{
			long iPos;
			short iColPos;

			// As in GetContentString, the position flags below are decoded from the packed value
			// without its column part.
			PositionHelper.SplitPosition(nPosition, out iPos, out iColPos);

			VisualSourcePosition pos = new VisualSourcePosition();
			pos.Position = iPos;

			// Hotkey Replacement
			if (pos.HotkeyPosition)
			{
				IFindReplace frHotkeys = _hotKeys as IFindReplace;
				if (frHotkeys != null)
				{
					frHotkeys.Replace(nPosition, nLength, stReplacement);
				}
				return;
			}

			// VisuElem Replacement
			short iElemId = pos.ElementNumber;
			// Negative element numbers replace nothing.
			if (iElemId == -1 || iElemId < 0)
			{
				return;
			}

			IVisualElem foundElem = null;
			// The kind of the first element decides the lookup for all of them. IVisualElem6 lists
			// are searched by stored id, nested elements included. Other lists treat the element
			// number as an index into the top-level list.
			if (VisualElemList.Count > 0 && VisualElemList[0] is IVisualElem6)
			{
				foundElem = FindElementById(iElemId);
			}
			else
			{
				if (iElemId < VisualElemList.Count)
				{
					foundElem = VisualElemList[iElemId];
				}
			}

			if (foundElem != null)
			{
				IVisualElemMember member = GetVisualElemTextMember(pos, foundElem);

				ITypeNodeTree tnt = foundElem.DescriptionTree;
				// Change listeners are called before the member text is changed below, so they see
				// the text as it was before the replacement.
				foreach (ITypeNode tn in tnt.TypeNodes)
				{
					ReplaceInTypeNodes(member, foundElem, tnt, tn, iColPos, nLength, stReplacement);
				}

				// replace the instance name or the textes
				if (member != null) // textes
				{
					// The column part of the position is the offset into the text. Offset plus
					// length must lie inside the current text, or String.Remove throws.
					string stExisting = (string)member.Value;
					stExisting = stExisting.Remove(iColPos, nLength);
					stExisting = stExisting.Insert(iColPos, stReplacement);
					member.Value = stExisting;
					foundElem.Repaint = true;
					return;
				}
				if (pos.ConfiguredInput)
				{
					int iConfEventNr = pos.ConfiguredInputEventNr;
					int iConfActNr = pos.ConfiguredInputActionNr;

					IInputConfiguration confInput = foundElem.InputConfiguration;
					// Only the event index is range-checked here; the action index is used as
					// given.
					if (iConfEventNr >= 0 && iConfEventNr < confInput.InputEvents.Length)
					{
						IInputEvent iEvent = confInput.InputEvents[iConfEventNr];
						IInputAction iAction = iEvent.Actions[iConfActNr];

						// Replace the position (not available in the UI)
						if (iAction is IFindReplace)
						{
							IFindReplace ifiRep = iAction as IFindReplace;
							ifiRep.Replace(nPosition, nLength, stReplacement);
						}
					}
					foundElem.Repaint = true;
					return;
				}
				if (pos.ElementName)
				{
					// insert/change the name of the visuelem
					string stReplacedElemName;
					Debug.Assert(foundElem.InstanceName != null);
					stReplacedElemName = foundElem.InstanceName;
					stReplacedElemName = stReplacedElemName.Remove(iColPos, nLength);
					stReplacedElemName = stReplacedElemName.Insert(iColPos, stReplacement);
					foundElem.InstanceName = stReplacedElemName;
					foundElem.Repaint = true;
				}
			}
		}

		#endregion

		#region Special text handling for VisuElem type nodes

		/// <summary>
		/// Gets the IVisualElemMember for the special Textmarker or null if an error occurs or can't get found
		/// </summary>
		/// <param name="pos">the positioninfo</param>
		/// <param name="elem">the actual visuelem</param>
		/// <returns>found IVisualElemMember</returns>
		public IVisualElemMember GetVisualElemTextMember(VisualSourcePosition pos, IVisualElem elem)
		{
			IVisualElemMember foundMember = null;

			if (pos.IsTypeNodePosition)
			{
				short id = pos.TypeNodeId;
				if (id != -1)
				{
					// In debug builds, type node ids are expected below 0x1000.
					Debug.Assert(id < 0x1000);
					// get the typenode of the field whose text we want to replace
					ITypeNode typenode = FindTypeNodeById(elem, id);
					if (typenode != null)
					{
						// The element's own members are searched by path first, then the complex
						// inputs by CRC id.
						foundMember = elem.GetVisualElemMember(typenode.CompletePath);
						if (foundMember != null)
						{
							return foundMember;
						}

						// check the listbox's contents
						IComplexInput[] complexes = elem.InputConfiguration.ComplexInputs;
						foreach (IComplexInput ci in complexes)
						{
							IComplexInput2 ci2 = (IComplexInput2)ci;
							foundMember = ci2.GetVisualElemMember(typenode.CRCIdNumber);
							if (foundMember != null)
							{
								return foundMember;
							}
						}
					}
				}
			}

			return foundMember;
		}

		#endregion
		
		#region Helper methods

		internal string MessageGuidPragma
		{
			get
			{
                Guid metaObjectGuid = Guid.Empty;
                if (_metaObject != null)
                {
                    metaObjectGuid = _metaObject.ObjectGuid;
                }
				return "{nobp}" + Utilities.GetMessageGuidPragma(metaObjectGuid);
			}
		}

		internal GeneratedLanguageModelEntriesData LanguageModelEntries
		{
			get { return _genLmmData; }
		}

		internal VisualProperty Properties
		{
			get
			{
				if (_metaObject == null)
				{
					throw new InvalidOperationException("This object does not belong to a meta object.");
				}
				return _metaObject.GetProperty(VisualProperty.Guid) as VisualProperty;
			}
		}

		/// <summary>
		/// Returns the actual size of the visual objects in the list (may be more than defined in VisuProperties however)
		/// The size is calculated by the up and most left positioned elements and the VisualPropertySizes, but it does not exceed the VisualPropertySize
		/// </summary>
		internal Size CalculateSize()
		{
			bool recalculateSizeAtRuntime = false;

			if (Properties != null)
			{
				// Manual mode returns the configured size without looking at elements. Only
				// Automatically mode lets the background bitmap enlarge the result. Properties
				// throws when there is no meta object.
				if (Properties.VisuSizeMode == VisualVisuSizeMode.Manual)
				{
					return Properties.Size;
				}
				else if (Properties.VisuSizeMode == VisualVisuSizeMode.Automatically)
				{
					recalculateSizeAtRuntime = true;
				}
			}

			// The union starts from an empty rectangle at the origin, so the origin is always
			// included. Example: one element at (100,50) sized 200x100 gives 300x150. An empty
			// list gives 0x0 unless a background bitmap adds to it.
			Rectangle myRect = new Rectangle(0, 0, 0, 0);

			// Calculate Size by Elements
			for (int i = 0; i < _visualElemList.Count; i++)
			{
				IVisualElem visuElem = _visualElemList[i];
				Rectangle visuElemRect = new Rectangle();
				visuElem.GetRect(ref visuElemRect, true, true);
				myRect = Rectangle.Union(visuElemRect, myRect);
			}

			// If "Recalculate visu size at runtime" a size by background bitmap with transparency can be calculated
			IVisualElemList3 visuelemIl = _visualElemList as IVisualElemList3;
			IBackgroundSettings bs = visuelemIl != null ? visuelemIl.Background : null;
			if (recalculateSizeAtRuntime && bs != null && bs.UseBackgroundBitmap)
			{
				string image = bs.BackgroundBitmapId;
				if (image != null && image.Length > 0)
				{
					Image backImage = null;
					// HACK: We only can search in the primary project.
					int projectHandle = PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
					IImagePoolSearcher imageSearcher = (IImagePoolSearcher)ComponentManager.Singleton.CreateInstance(ImagePoolSearcher);
					imageSearcher.Initialize(projectHandle, _metaObject.ObjectGuid, false);
					IImagePoolObject imgPool = imageSearcher.SearchForImagePool(image);
					if (imgPool != null)
					{
						// Only the part after the last dot is passed to the pool. Example: "A.B"
						// looks up "B".
						string[] imgguid = image.Split('.');
						backImage = imgPool.GetImageFromID(imgguid[imgguid.Length - 1]);
					}
					if (backImage != null)
					{
						// The bitmap is anchored at the origin, so only its width and height
						// count.
						myRect = Rectangle.Union(new Rectangle(0, 0, backImage.Width, backImage.Height), myRect);
					}
				}
			}

			return myRect.Size;
		}

		/// <summary>
		/// Flags whether the visu has general gvl's. This is needed to check
		/// whether a project with this visu has been converted or not. If the flag
		/// is set to true, the project hasn't been converted!
		/// </summary>
		internal bool GeneralGvlsCreated
		{
			get { return _bGvlCreated; }
		}

		#endregion

		#region Clone and Serialization

		/// <summary>
		/// AfterDeserialize
		/// </summary>
		public override void AfterDeserialize()
		{
			// reconfigure id generation
			_textDocument.SetUniqueIdGenerator(UniqueIdGenerator);

			// reset cached language model (just used with version >= 3.3.0.10)
			if (_stGeneratedLanguageModel != null)
			{
				_bHadCachedLanguageModel = true;
				_stGeneratedLanguageModel = null;
			}

            // Every input method name must have an entry with a guid. Missing ones get a fresh
            // guid, and missing data is recreated.
            foreach (string required in FunctionBlockTemplates.GetAllInputMethodNames())
            {
                if (_genLmmData == null)
                {
                    _genLmmData = new GeneratedLanguageModelEntriesData(true);
                }
                if (!_genLmmData.VisuInputsPou.Methods.ContainsKey(required))
                {
                    _genLmmData.VisuInputsPou.AddMethod(required, Guid.NewGuid());
                }
            }

			// Assign element ids if some elements have none.
			CheckIdGeneration();
		}

		/// <summary>
		/// AfterClone
		/// </summary>
		public override void AfterClone()
		{
			// reconfigure id generation
			_textDocument.SetUniqueIdGenerator(UniqueIdGenerator);
		}

		#endregion

		#region Status Code

		/// <summary>
		/// GetStatusCode
		/// </summary>
		/// <returns>number of current generation, 2 means it is up to date</returns>
		public int GetStatusCode()
		{
			// 2 means up to date, 4 means the general GVLs exist (an unconverted project), and 6
			// means a nonzero timestamp offset.
			if (_iTimestampOffset == 0)
			{
				if (!_bGvlCreated)
					return 2;
				return 4;
			}
			else
				return 6;
		}

		#endregion
		
		#region Global Properties

		/// <summary>
		/// The type GUID of the visualization object.
		/// </summary>
		public static Guid TypeGuid
		{
			get
			{
				// Reads the TypeGuid attribute on each call; the class must carry it.
				TypeGuidAttribute attrib = (TypeGuidAttribute)typeof(VisualObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0];
				return attrib.Guid;
			}
		}

		/// <returns>the guid of the visu object</returns>
		public static Guid NamespaceGuid
		{
			get { return Guids.VisualNamespace; }
		}

		#endregion

		#region Methods for Typenode handling

		/// <summary>
		/// Searches a visual elem by the private visuelem base id.
		/// </summary>
		/// <param name="iId"></param>
		/// <returns></returns>
		public IVisualElem FindElementById(int iId)
		{
			// The flat list is rebuilt on each call and includes nested elements. Elements that
			// are not IVisualElem6 are skipped, and the first matching id wins.
			FlatVisualElementList fveList = new FlatVisualElementList(_visualElemList); // not stored member, enumerate at any access
			foreach (FlatVisualElementEntry entry in fveList)
			{
				IVisualElem6 visuElem6 = entry.Element as IVisualElem6;
				if (visuElem6 != null)
				{
					if (visuElem6.Id == iId)
					{
						return visuElem6;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Forwards a replacement to the complex property change listener of a type node and of its child nodes.
		/// </summary>
		/// <param name="member">the member whose text is replaced</param>
		/// <param name="elem">the visual element</param>
		/// <param name="tnt">the description tree of the element</param>
		/// <param name="node">the current type node</param>
		/// <param name="nPositionOffset">the offset of the replacement</param>
		/// <param name="nLength">the length of the replaced text</param>
		/// <param name="stReplacement">the replacement string</param>
		private void ReplaceInTypeNodes(IVisualElemMember member, IVisualElem elem, ITypeNodeTree tnt, ITypeNode node, int nPositionOffset, int nLength, string stReplacement)
		{
			// A listener is created for each matching node from the component guid in its
			// attribute, and a malformed guid throws. Child nodes are always visited, whether or
			// not the node matched.
			if (Utilities.NodeHasOldAttribute(node, CommonAttributes.None, "ComplexPropertyChangeListener") && member != null && node.CRCIdNumber == member.Id)
			{
				string stListenerGuid = node.Attributes.GetAttributeValue("ComplexPropertyChangeListener");
				Guid listenerGuid = new Guid(stListenerGuid);
				object listener = ComponentManager.Singleton.CreateInstance(listenerGuid);
				IComplexPropertyChangeListener changeListener = listener as IComplexPropertyChangeListener;
				if (changeListener != null)
				{
					changeListener.Replace(nPositionOffset, nLength, stReplacement, elem as IVisualElemMemberProvider, _metaObject.ObjectGuid, node, node.CRCIdNumber, tnt);
				}
			}

			int nChildCount = node.ChildCount;
			for (int i = 0; i < nChildCount; i++)
			{
				ITypeNode childNode = node.GetChild(i);
				ReplaceInTypeNodes(member, elem, tnt, childNode, nPositionOffset, nLength, stReplacement);
			}
		}

		/// <summary>
		/// Fallback search, if a visu still does not support identify the element by the private base id
		/// </summary>
		/// <param name="elem">the visu element</param>
		/// <param name="sId">the instance memvers id</param>
		/// <returns>the found typenode or null</returns>
		private ITypeNode FindTypeNodeById(IVisualElem elem, short sId)
		{
			// Search order is the element's description tree, then each complex input's tree,
			// depth-first. The first match wins.
			ITypeNode[] nodes = elem.DescriptionTree.TypeNodes;
			foreach (ITypeNode node in nodes)
			{
				ITypeNode foundNode = FindTypeNodeById(node, sId);
				if (foundNode != null)
				{
					return foundNode;
				}
			}

			// if we arriving here, nothing is found in the normal instance nodes
			// so look in the visuelem's inputconfiguration
			// this handles the cases MultiState, Listbox-Contents and Text(single global)
			IComplexInput[] complexes = elem.InputConfiguration.ComplexInputs;
			foreach (IComplexInput ci in complexes)
			{
				foreach (ITypeNode node in ci.DescriptionTree.TypeNodes)
				{
					ITypeNode foundNode = FindTypeNodeById(node, sId);
					if (foundNode != null)
					{
						return foundNode;
					}
				}
			}

			return null; // not found
		}

		/// <summary>
		/// Search node by private type node id
		/// </summary>
		/// <param name="tnParent">current typenode we arrived at</param>
		/// <param name="sId">instance member id</param>
		/// <returns>found typenode or null</returns>
		private ITypeNode FindTypeNodeById(ITypeNode tnParent, short sId)
		{
			Debug.Assert(tnParent != null);
			if (tnParent.IdNumber == sId)
			{
				return tnParent;
			}

			// this node is not the one we are looking for, so continue looking in the child nodes
			foreach (ITypeNode childNode in tnParent)
			{
				ITypeNode foundNode = FindTypeNodeById(childNode, sId);
				if (foundNode != null)
				{
					return foundNode;
				}
			}

			return null; // not found
		}

		#endregion

		#region private methods


		/// <summary>
		/// Creates the hotkey configuration and initializes it with the hotkey position range.
		/// </summary>
		private void CreateHotkeysConfiguration()
		{
			_hotKeys = new HotkeyConfiguration();
			long iStart, iEnd;
			// The hotkey configuration owns this position range; positions inside it are passed on
			// to it.
			VisualSourcePosition.GetHotkeysRange(out iStart, out iEnd);
			_hotKeys.Initialize(iStart, iEnd);
		}

		/// <summary>
		/// deserialization just some visual elements don't have valid Identification numbers, so an Identification number on base of there current position in the list is set.
		/// If any top level element has no valid Identification number, all elements including the nested ones are numbered again.
		/// </summary>
		private void CheckIdGeneration()
		{
			// Renumbering happens only when a top-level element has id -1. Nested elements with -1
			// under a numbered parent do not trigger it.
			bool freeIdFound = false;
			for (int j = 0; j < _visualElemList.Count; j++)
			{
				IVisualElem6 visuelemIL = _visualElemList.GetVisualElem(j) as IVisualElem6;
				if (visuelemIL != null)
				{
					if (visuelemIL.Id == -1)
					{
						freeIdFound = true;
						break;
					}
				}
			}

			if (freeIdFound)
			{
				// Every element is renumbered depth-first from 0, including ones with valid ids.
				// Example: A holding B and C, then D, gives A=0, B=1, C=2, D=3. Stored positions
				// that carry element numbers then point at the new ids.
				int nElemNr = 0;
				for (int j = 0; j < _visualElemList.Count; j++)
				{
					InitElementId(_visualElemList.GetVisualElem(j) as IVisualElem6, ref nElemNr);
				}
			}
		}

		private void InitElementId(IVisualElem6 elem, ref int nElemId)
		{
			if (elem != null)
			{
				elem.Id = nElemId++;

				// Every IVisualElem6 reached here must also be an IVisualElem5, or this cast
				// throws.
				IVisualElem[] nested = ((IVisualElem5)elem).NestedElements;
				if (nested != null)
				{
					foreach (IVisualElem subElem in nested)
					{
						InitElementId(subElem as IVisualElem6, ref nElemId);
					}
				}
			}
		}

		private int GetNextFreeElemId()
		{
			// Scans upward from the last id handed out (inclusive) for the lowest id that no
			// element, nested ones included, uses. Example: last id 5, ids 5 and 6 taken, so it
			// returns 7. The id is only remembered, not assigned, so a second call before an
			// element takes it returns the same id.
			int nElemId = _nLastElementId - 1;
			bool bFreeElemIdFound = false;
			while (bFreeElemIdFound == false)
			{
				nElemId++;
				bFreeElemIdFound = true;
				for (int j = 0; j < _visualElemList.Count; j++)
				{
					CheckFreeElemId(_visualElemList.GetVisualElem(j) as IVisualElem6, nElemId, ref bFreeElemIdFound);
				}
			}

			_nLastElementId = nElemId;
			return nElemId;
		}

		private void CheckFreeElemId(IVisualElem6 elem, int nElemId, ref bool bFreeElemIdFound)
		{
			if (elem != null)
			{
				if (elem.Id == nElemId)
				{
					bFreeElemIdFound = false;
					return;
				}

				IVisualElem[] nested = ((IVisualElem5)elem).NestedElements;
				if (nested != null)
				{
					foreach (IVisualElem subElem in nested)
					{
						CheckFreeElemId(subElem as IVisualElem6, nElemId, ref bFreeElemIdFound);
					}
				}
			}
		}

		private bool PreventLanguageModelByCustomization()
		{
			IEngine3 engine3 = PELTELOR.ElreVia.Core.SystemInstances.Engine as IEngine3;
			if (engine3 != null)
			{
				IOEMCustomization customization = engine3.OEMCustomization;
				// The customization can switch off the generation of the language model.
				if (customization.HasValue("VisualObject", "NoLanguageModel") && customization.GetBoolValue("VisualObject", "NoLanguageModel"))
				{
					return true;
				}
			}
			return false;
		}

		private bool PreventLanguageModelByContext()
		{
			// Internal mode is checked first, so deferral is not requested for visus used in
			// internal mode.
			if (VisualModeUtilities.IsVisualizationUsedInInternalMode(MetaObject))
			{
				return true;
			}
			if (DeferredVisualObjectLanguageModelProvision.Singleton.DeferObjectIfNecessary(this))
			{
				return true;
			}			
			return false;
		}

		private string DoGetLanguageModel(List<List<string>> codeTables)
		{
			// The customization is checked before the meta object, so with generation switched off
			// no meta object is needed. Both prevention checks return an empty string.
			if (PreventLanguageModelByCustomization())
			{
				return string.Empty;
			}
			if (_metaObject == null)
			{
				throw new InvalidOperationException("This object does not belong to a meta object.");
			}
			if (PreventLanguageModelByContext())
			{
				return string.Empty;
			}

			StringWriter writerSource = null;
			System.Xml.XmlTextWriter writer = null;
			try
			{
				writerSource = new StringWriter();
				writer = new System.Xml.XmlTextWriter(writerSource);
				writer.WriteStartElement("language-model");

				string projectId;
				if (IsFromLibrary(out projectId))
				{
					writer.WriteAttributeString("library-id", projectId);
				}

				writer.WriteAttributeString("application-id", ApplicationGuid.ToString());
				writer.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());

				// The generated text is inserted unescaped, so it must already be well-formed XML.
				writer.WriteRaw(GenerateLanguageModel(codeTables));

				writer.WriteEndElement();
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
				}

				if (writerSource != null)
				{
					writerSource.Close();
				}
			}
			// StringWriter keeps its text after Close, so the result is still available here.
			return writerSource.ToString();
		}

		private CollectSearchableTextBlocksVisitor GetCollectSearchableTextBlocksVisitor()
		{
			if (m_TextBlocksVisitor == null)
			{
				m_TextBlocksVisitor = new CollectSearchableTextBlocksVisitor();
				m_TextBlocksVisitor.visit(this);
			}
			return m_TextBlocksVisitor;
		}

		/// <summary>
		/// Will NOT check if languagemodel should be generated! Check MetaData (<see cref="IUpToDateCheckSupport"/>) and use
		/// <see cref="GetLanguageModel"/> for a general way or use checks explicitly.
		/// </summary>
		/// <param name="codeTables"></param>
		/// <returns></returns>
		private string GenerateLanguageModel(List<List<string>> codeTables)
		{
			Debug.Assert(_metaObject != null);
			try
			{
				#region Upcoming code for generation
				Guid applicationGuid = ApplicationGuid;

				UniqueIdentifierGenerator uig = new UniqueIdentifierGenerator();
				uig.AddDefinedGlobalSignature(_genLmmData.GlobalSignatureNames);

				VisualizationInterfaceInfo interfaceInfo;
				// Compilers older than 3.3.2 never get the dialog form of the interface.
				if (CompilerVersions.GE_V33_2_0)
				{
					interfaceInfo = VisualizationInterfaceInfo.CreateIfNeeded(_metaObject.Name, _textDocument.Text, Utilities.IsDialogVisualization(_metaObject));
				}
				else
				{
					interfaceInfo = VisualizationInterfaceInfo.CreateIfNeeded(_metaObject.Name, _textDocument.Text, false);
				}

				ILocalCodegenTypesMap typesMap = LocalCodegenTypesMap.Singleton;

				CodeGenContext cgContext = new CodeGenContext(this, interfaceInfo, uig, LibraryIdentifiersFactory.CreateLibraryIdentifiers(_metaObject), typesMap, null);
				GlobalErrorChecks_Textual errChecks = new GlobalErrorChecks_Textual(cgContext);

				STInputsGenerator inputsGenerator = new STInputsGenerator(cgContext);

				string inputs = string.Empty;

				List<string> usedVars = new List<string>();

				// With errors, no inputs are generated and the used-variables list stays empty.
				if (errChecks.NoErrors)
				{
					inputs = inputsGenerator.GenerateLanguageModel(usedVars);
				}

				VisualUsageType usageType = Utilities.DeriveUsageType(MetaObject);
				STCodeGenerator visuGenerator = new STCodeGenerator(_genLmmData.VisuFbDescription, inputsGenerator.CreatedComplexInputInstances, cgContext, usageType);
				string lmentry = visuGenerator.Generate(errChecks, usedVars.ToArray(), usageType, codeTables);

				#endregion Upcoming code for generation

				StringWriter writerSource = new StringWriter();
				System.Xml.XmlWriter xmlwriter = null;
				try
				{
					xmlwriter = new System.Xml.XmlTextWriter(writerSource);
					// Output order is the version comment, old-style registration, visu code,
					// inputs, then the dialog type.
					xmlwriter.WriteComment(CurrentLanguageModelVersion);
					CompatibilityInstantiation(applicationGuid, cgContext, usageType, xmlwriter);
					xmlwriter.WriteRaw(lmentry);
					xmlwriter.WriteRaw(inputs);

					if (usageType == VisualUsageType.Dialog || usageType == VisualUsageType.Popup)
					{
						if (interfaceInfo != null && interfaceInfo.Variables.Length > 0)
						{
							TextualLanguageModelUtils.CreateDutForDialog(xmlwriter, _metaObject.Name, _genLmmData.DialogDutGuid, interfaceInfo);
						}
					}
				}
				finally
				{
					if (writerSource != null)
					{
						writerSource.Close();
					}
					if (xmlwriter != null)
					{
						xmlwriter.Close();
					}
				}
				return writerSource.ToString();
			}
			catch (Exception e2)
			{
				// The failure is recorded as an error message with the exception text and then
				// rethrown.
				IMessageCategory msgcat = (IMessageCategory)ComponentManager.Singleton.CreateInstance(Guids.VisualMessageCategory);
                string msg = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VisucodegenerationError_Internal");
				msg += "\n" + e2;
				VisualMessage vismsg = new VisualMessage(_metaObject.ObjectGuid, _metaObject.ProjectHandle, msg, Severity.Error);
				SystemInstances.MessageStorage.AddMessage(msgcat, vismsg);
				throw;
			}
		} 

		private void CompatibilityInstantiation(Guid appGuid, CodeGenContext cgCon, VisualUsageType usageType, System.Xml.XmlWriter xmlret)
		{
			// Registration code is written only for compilers before 3.4, only under an
			// application, and only for top-level visus.
			if (CompilerVersions.LT_V34 && appGuid != Guid.Empty)
			{
				if (Utilities.IsTopLevelVisualization(this, usageType))
				{
					VisuRegistrationObject vrObject = new VisuRegistrationObject(_metaObject, usageType, appGuid);

					VisuRegistrationCodeGeneration vrCodeGeneration = new VisuRegistrationCodeGeneration(_genLmmData.VisuRegisterDescription, _genLmmData.VisuRegisterGVL, vrObject, MessageGuidPragma, false, cgCon.Identifiers, _lProfileCompatibilityId);
					xmlret.WriteRaw(vrCodeGeneration.LanguageModelEntry);
				}
			}
		}
		#endregion


		#region MajorLanguageModelVersion handling

		/// <summary>
		/// Gets the Parent-ProjectName
		/// </summary>
		string ApplicationName
		{
			get
			{
				try
				{
					// Valid only under an application object. Any other parent throws, and debug
					// builds flag the caller.
					if (_metaObject.ParentObjectGuid == Guid.Empty)
					{
						throw new InvalidOperationException("Property ApplicationName may only be called if the Objects is a Child of an ApplicationObject");
					}
					IMetaObjectStub mos = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
					if (!typeof(IApplicationObject).IsAssignableFrom(mos.ObjectType))
					{
						throw new InvalidOperationException("Property ApplicationName may only be called if the Objects is a Child of an ApplicationObject");
					}

					return mos.Name;
				}
				catch (Exception e)
				{
					e.ToString();
					Debug.Assert(false, "Should not occur, Code calling this method has to be changed!");
					throw;
				}
			}
		}

		string CurrentLanguageModelVersion
		{
			get { return LanguageModelVersionHelper.RecentVersionComment; }
		}

		/// <summary>
		/// Checks whether the visu is used under an IApplicationObject or a ILogicObject.
		/// Therefor the grand-parent of the IMetaObject is needed
		/// </summary>
		bool IsOldProjectStructure
		{
			get
			{
				if (_metaObject == null)
				{
					return false;
				}
				Guid applicationGuid = ApplicationGuid;
				if (applicationGuid == Guid.Empty)
				{
					return false;
				}
				IMetaObjectStub stub1 = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, applicationGuid);
				Debug.Assert(stub1 != null);

				// Old structure means the application's parent is not a PLC logic object. Visus
				// without an application never count as old.
				if (stub1.ParentObjectGuid == Guid.Empty)
				{
					return false;
				}

				IMetaObjectStub stub2 = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(stub1.ProjectHandle, stub1.ParentObjectGuid);
				Debug.Assert(stub2 != null);

				// If ParentObject of the application is an IPlcLogicObject then it has new project structure
				if (typeof(IPlcLogicObject).IsAssignableFrom(stub2.ObjectType))
				{
					return false;
				}

				// If ParentObject is not an IPlcLogicObject then project structure is old, 
				return true;
			}
		}		

		private void PrepareForLanguageModelVersion_0()
		{
			// Without a meta object the visu is treated as a dialog.
			bool isDialog = _metaObject == null || Utilities.IsDialogVisualization(_metaObject);
			_genLmmData.RecreateVisuFbDescription(PELTELOR.ElreVia.VisualObject.MajorLanguageModelVersion.Version_0, isDialog);
		}

		private void PrepareForLanguageModelVersion_1()
		{
			bool isDialog = _metaObject == null || Utilities.IsDialogVisualization(_metaObject);
			_genLmmData.RecreateVisuFbDescription(PELTELOR.ElreVia.VisualObject.MajorLanguageModelVersion.Version_1, isDialog);
		}

		#endregion

		#region Conversion

		private class VisualObjectConversionManager
		{
			// Hack for CWB-1469
			// If the compilation of the converted visu fails, the IMessageMigrationProvider5.TranslateMessages
			// would be called only once per converted visu. This message watcher ensures, that the list
			// of converted visus is cleared if the project is switched. This way, an conversion message
			// is displayed only one time even after the compiled has been repeated.
			private static VisualObjectConversionsMessageWatcher s_MessageWatcher = VisualObjectConversionsMessageWatcher.Singleton;


			class VisualObjectConversionsMessageWatcher
			{
				private VisualObjectConversionsMessageWatcher()
				{
					// A second instance would subscribe a second handler.
					if (s_instance != null)
					{
						throw new InvalidOperationException("Only one instance of VisualObjectConversionsMessageWatcher allowed");
					}

					SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
				}

				/// <summary>
				/// Delete the list of converted visualizations in case the project has been switched
				/// </summary>
				/// <param name="oldProject"></param>
				/// <param name="newProject"></param>
				private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
				{
					SystemInstances.MessageStorage.ClearMessages(VisualObjectConversionMessageCategory.Singleton);
				}

				static private VisualObjectConversionsMessageWatcher s_instance;
				
				static internal VisualObjectConversionsMessageWatcher Singleton
				{
					get
					{
						if (s_instance == null)
						{
							s_instance = new VisualObjectConversionsMessageWatcher();
						}
						return s_instance;
					}
				}
			}

			private VisualObject _vo;
			public VisualObjectConversionManager(VisualObject vo)
			{
				_vo = vo;
			}
			public void Convert()
			{
				ConvertLanguageModel();
			}
			private void ConvertLanguageModel()
			{
				// The stored data is cloned once, just before the first converter that applies.
				// The original stays untouched until every conversion has succeeded.
				ConversionUtility util = new ConversionUtility(_vo._stGeneratedLanguageModel);

				int maxVersion = 0;
				var conversions = LanguageModelVersionHelper.LMConverters;
				foreach (ILanguageModelConverter conv in conversions)
				{
					// The target version is the highest over all converters, including those that
					// did not apply.
					maxVersion = Math.Max(conv.VersionAfterConversion, maxVersion);
					if (conv.HaveToConvert(util.LanguageModelVersion))
					{
						if (!util.ReadyForConversion)
						{
							Debug.Assert(_vo._genLmmData != null);
							GeneratedLanguageModelEntriesData clone = 
							    (GeneratedLanguageModelEntriesData)_vo._genLmmData.Clone();
							util.Prepare(clone);
						}
						conv.ConvertLanguageModel(util);
					}
				}

				// Results are written back only when some converter ran. Failures while writing
				// are rethrown as ConversionFailedException.
				if (util.ConversionDone)
				{
					// Hack For CWB-1469 begin
					{
						try
						{
							_vo._stGeneratedLanguageModel = XmlUtils.GetXmlAsString(util.WriteXml(maxVersion));
							_vo._genLmmData = util.LanguageModelEntries;
							string msgToShow = string.Format(
								SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "VisualizationConversionDonePattern"), _vo._genLmmData.VisuFbDescription.FbName);
							// The message is attached to the primary project, not to this object's
							// project.
							IMessageMigrationInformation message = new VisualObjectConversionDoneMessage(msgToShow, SystemInstances.Engine.Projects.PrimaryProject.Handle, Guid.Empty);

							SystemInstances.MessageStorage.AddMessage(VisualObjectConversionMessageCategory.Singleton, message);
						}
						catch (Exception e)
						{
							throw new ConversionFailedException("Problem during generation of languagemodel as xml", e);
						}
					}
					// Hack For CWB-1469 end					
				}
			}
		}

		#endregion
    }
}
