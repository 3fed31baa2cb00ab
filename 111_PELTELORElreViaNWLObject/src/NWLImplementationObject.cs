/*
 * Holds an ordered list of networks that make up an FBD, LD or IL implementation. Turns them into
 * declaration and implementation code, both as text and structured, and into position
 * descriptions, searchable text and in-place replacements. Most queries first split an encoded
 * position into item id, ressort and byte offset, then walk the networks with an NWLItemVisitor
 * wrapped around a finder, collector or repairer. Setting OwnerObject assigns or checks item ids;
 * after that, added networks take ids from the owner's generator. Static handlers share a
 * per-project compiler version cache and flags that drive a one-time format repair after a
 * compiler version change and a one-time semantics warning during code generation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Refactoring;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.NWLObject
{
	[TypeGuid("{25E509DE-33D4-4447-93F8-C9E4EA381C8B}")]
	[StorageVersionAttribute("3.3.0.0")]
	public class NWLImplementationObject : GenericObject2, INWLImplementationObject2, ILanguageModelSnippetProvider, ISignatureAttribute, IFindReplace2, IConsistent, IStructuredLanguageModelSnippetProvider, ISupportRefactoring
	{
		[DefaultSerializationAttribute("NetworkListComment")]		
		[DefaultDuplication(DuplicationMethod.None)]
		[StorageVersionAttribute("3.3.0.0")]	
		private string _stNWLComment = "";

		/// <summary>
		/// Read by RepairFormat: "Ld" selects the ladder repair, "Il" selects the IL repair, and
		/// any other value, this default included, selects FBD.
		/// </summary>
		[DefaultSerializationAttribute("DefaultViewMode")]
		[DefaultDuplication(DuplicationMethod.None)]
		[StorageVersionAttribute("3.3.0.0")]	
		private string _stDefaultViewMode = "Fbd";

		/// <summary>
		/// The list index is the network number shown by GetPositionText, where index 0 is shown as
		/// 1, and it is the index carried by every change event.
		/// </summary>
		[DefaultSerializationAttribute("NetworkList")]
		[DefaultDuplication(DuplicationMethod.Copy)]	
		[StorageVersionAttribute("3.3.0.0")]	
		[StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
		private LList<INetwork> _networkList = new LList<INetwork>();

		/// <summary>
		/// Holds the last value computed by GetNextBranchCounter; that method recomputes it from
		/// the networks each time instead of reading it.
		/// </summary>
		[DefaultSerializationAttribute("BranchCounter")]	
		[DefaultDuplication(DuplicationMethod.None)]
		[StorageVersionAttribute("3.3.0.0")]	
		private int _nBranchCounter = 1;

		/// <summary>
		/// Becomes true once item ids have been prepared through OwnerObject. While it is false,
		/// added networks keep their ids as they are and their branch variable ids are not
		/// renumbered.
		/// </summary>
		[DefaultSerializationAttribute("ValidIds")]	
		[DefaultDuplication(DuplicationMethod.None)]
		[StorageVersionAttribute("3.3.0.0")]	
		private bool _bValidIds = false;

		/// <summary>
		/// Taken from the owner when OwnerObject is set, and used by NWLItemIdAdder for networks
		/// added later.
		/// </summary>
		private IUniqueIdGenerator _idGenerator;
		private IObject _ownerObject;
		/// <summary>
		/// Set when a declaration snippet provider reports an instance variable attribute.
		/// SignatureAttributes reflects it only after a declaration snippet has been generated.
		/// </summary>
		private bool _bInstanceVarAttributeDeclared;
		/// <summary>
		/// Only ever ORed with each tree's inconsistency result, so once true it stays true for
		/// this instance; IsConsistent returns its negation.
		/// </summary>
		private bool _bInconsistent;

        #region Static
	    /// <summary>
	    /// Compiler version per project handle. Filled the first time an object of that project
	    /// loads and removed when the project closes; read by the semantics warning and on import.
	    /// </summary>
	    private static LDictionary<int, Version> _sProjectHandleToStorageVersion = new LDictionary<int, Version>();
		/// <summary>
		/// Resolved from the system instances on first use of RefactoringHelper, not when the type
		/// is initialized.
		/// </summary>
		private static readonly Lazy<IRefactoringService> s_RefactoringService =
			new Lazy<IRefactoringService>(() => (IRefactoringService)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IRefactoringService).ToString()));
		private static IRefactoringHelper RefactoringHelper
		{
			get { return s_RefactoringService.Value.Helper; }
		}
		/// <summary>
		/// Category of the format-check messages; it is cleared when the primary project closes or
		/// when an automatic repair succeeds for every object.
		/// </summary>
		internal static readonly IMessageCategory s_formatCheckMessageCategory = new NWLFormatCheckMessageCategory();
        /// <summary>
        /// Category holding the per-object results of the automatic repair plus one summary
        /// message.
        /// </summary>
        private static readonly IMessageCategory s_autoformatCorrectionResultsMessageCategory = new NWLAutoFormatCorrectionResultsMessageCategory();
        #endregion

        #region Constructors

        /// <summary>
        /// Sets the back-link only for networks that implement INetwork3; null networks and other
        /// implementations are left untouched.
        /// </summary>
        private static void SetImplObjOfNetwork(INetwork network, INWLImplementationObject implObj)
        {
            if (network == null)
                return;
            var networkWithImplObj = network as INetwork3;
            if (networkWithImplObj != null)
                networkWithImplObj.ImplObj = implObj;
        }
        /// <summary>
        /// Runs once before the type is first used and subscribes the static handlers. The compiler
        /// version manager is optional, and its change event is hooked only when it implements
        /// ICompilerVersionManager2.
        /// </summary>
        static NWLImplementationObject()
        {
            ObjectMgr.ObjectLoaded += ObjectMgr_ObjectLoaded;
            ObjectMgr.ProjectClosed += OnProjectClosed;

            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(
                typeof(ICompilerVersionManager).FullName))
            {
                var compilerVM = ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICompilerVersionManager).FullName) as ICompilerVersionManager;
                Debug.Assert(compilerVM != null);
                var compilerVm = compilerVM as ICompilerVersionManager2;
                if (compilerVm != null)
                {
                    compilerVm.CompilerVersionChanged += OnCompilerVersionChanged;
                }
            }
            if (Engine.Projects is IProjects2)
            {
                ((IProjects2)Engine.Projects).ProjectImported += OnProjectImported;
            }
        }
	    /// <summary>
	    /// Repairs every object of the primary project that embeds an INWLImplementationObject. It
	    /// acts only while CompilerVersionChangeover is set, and only once until the primary
	    /// project closes. Old result messages are cleared first. Each object then gets a success
	    /// or error message with its name, followed by one summary; full success also clears the
	    /// format-check messages.
	    /// </summary>
	    private static void OnCompilerVersionChanged(object sender, CompilerVersionChangedEventArgs args)
		{
	        if (CompilerVersionChangeover && !AutoCorrectAttemptIsAlreadyPerformed)
	        {
	            // The flag is set before the primary project is checked, so a missing primary
	            // project also uses up the attempt, and later events do nothing.
	            AutoCorrectAttemptIsAlreadyPerformed = true;
                IProject primaryProject = Engine.Projects.PrimaryProject;
                if (primaryProject == null)
                    return;
                var objectGuids = ObjectMgr.GetAllObjects(primaryProject.Handle);
	            SystemInstances.MessageStorage.ClearMessages(s_autoformatCorrectionResultsMessageCategory);
                var success = true;
                foreach (var objectGuid in objectGuids)
	            {
                    IMetaObjectStub mo = ObjectMgr.GetMetaObjectStub(
                        primaryProject.Handle, objectGuid);
	                if (mo == null) continue;
	                String name = mo.Name;
	                var embeddedObjectTypes = mo.EmbeddedObjectTypes;
	                if (embeddedObjectTypes == null) continue;
	                // Embedded types are scanned from last to first, while RepairFormat itself
	                // always works on the last embedded object.
	                for (int i = embeddedObjectTypes.Length - 1; i >= 0; i--)
	                {
	                    if (typeof (INWLImplementationObject).IsAssignableFrom(
	                        embeddedObjectTypes[i]))
	                    {
	                        var repairResult = RepairFormat
	                            (primaryProject.Handle, objectGuid);
	                        NWLAutoFormatCorrectionResultsCheckMessage message;
	                        if (repairResult)
	                        {
	                            message = new NWLAutoFormatCorrectionResultsCheckMessage
	                                  (primaryProject.Handle, objectGuid,
	                                   String.Format(
                                Engine.ResourceManager.GetString(typeof (Strings),
                                                                 "NWLObjectAutoConvertedSuccesfully"), 
                                                                 name), Severity.Message);

	                        }
	                        else
	                        {
	                            message = new NWLAutoFormatCorrectionResultsCheckMessage
                                (primaryProject.Handle, objectGuid,
                                 String.Format(
                                Engine.ResourceManager.GetString(typeof (Strings),
                                                                 "NWLObjectAutoConversionFailed"), 
                                                                 name), Severity.Error);
	                            // One failure makes the summary report not OK, but the remaining
	                            // objects are still processed.
	                            success = false;
	                        }
	                        SystemInstances.MessageStorage.AddMessage(
                            s_autoformatCorrectionResultsMessageCategory, message);						
		                }
	                }
	            }
	            if (success)
	            {
	                // The summary uses Guid.Empty because it belongs to no single object.
	                var finalMessage = new NWLAutoFormatCorrectionResultsCheckMessage(
                    primaryProject.Handle, Guid.Empty,
                    Engine.ResourceManager.GetString(typeof(Strings),
                                                                 "NWLAutoConversionOK"), Severity.Message);
                    SystemInstances.MessageStorage.ClearMessages(s_formatCheckMessageCategory);
                    SystemInstances.MessageStorage.AddMessage(
                            s_autoformatCorrectionResultsMessageCategory, finalMessage);	
	            }
	            else
	            {
	                var finalMessage = new NWLAutoFormatCorrectionResultsCheckMessage(
                    primaryProject.Handle, Guid.Empty,
                    Engine.ResourceManager.GetString(typeof (Strings),
                                                     "NWLAutoConversionNotOK"), Severity.Message);
                    SystemInstances.MessageStorage.AddMessage(
                            s_autoformatCorrectionResultsMessageCategory, finalMessage);	
	            }
	   }
		}
        /// <summary>
        /// Caches the compiler version of a project the first time one of its objects loads; later
        /// loads hit the cache. A lookup that throws or returns null leaves no entry, so the next
        /// load tries again.
        /// </summary>
        private static void ObjectMgr_ObjectLoaded(object sender, ObjectEventArgs e)
        {
            Version storageVersion;
            if (!_sProjectHandleToStorageVersion.TryGetValue(e.ProjectHandle, out storageVersion))
            {
                var project = Engine.Projects.GetProjectByHandle(e.ProjectHandle);
                if (project != null)
                {
                    var version = Common.CompilerVersionManager as ICompilerVersionManager4;
                    if (version != null)
                    {
                        try
                        {
                            Version projectVersion = version.CompilerVersionToUse(e.ProjectHandle);
                            if (projectVersion != null)
                                _sProjectHandleToStorageVersion[e.ProjectHandle] = projectVersion;
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The closed project's entry is always dropped. Closing the primary project also resets
        /// all shared state, so the next project gets its own repair attempt and its own warning.
        /// </summary>
        private static void OnProjectClosed(object sender, ProjectClosedEventArgs e)
        {
            _sProjectHandleToStorageVersion.Remove(e.ProjectHandle);
            IProject primaryProject = Engine.Projects.PrimaryProject;
            if (primaryProject != null && e.ProjectHandle == primaryProject.Handle)
            {
                _sProjectHandleToStorageVersion.Clear();
                SystemInstances.MessageStorage.ClearMessages(s_formatCheckMessageCategory);
                CompilerVersionChangeover = false;
                AutoCorrectAttemptIsAlreadyPerformed = false;
                CriticalWarning = false;
                AlreadySeen = false;
            }
        }

	    /// <summary>
	    /// Exposes the live static cache itself, so callers see later loads and removals.
	    /// </summary>
	    public static LDictionary<int, Version> ProjectVersions
        {
            get 
            {
                return _sProjectHandleToStorageVersion;
            }
        }

        /// <summary>
        /// When set, the next code generation shows the semantics warning once, unless a changeover
        /// is in progress.
        /// </summary>
        public static bool CriticalWarning
        {
            get;
            set;
        }
        /// <summary>
        /// Set by ShowCriticalSemanticsChangeMessage and reset only when the primary project
        /// closes.
        /// </summary>
        private static bool AlreadySeen
        {
            get;
            set;
        }
		/// <summary>
		/// Gates OnCompilerVersionChanged and also suppresses the semantics warning while true.
		/// </summary>
		public static bool CompilerVersionChangeover
		{
            get;
            set;
		}

        private static bool AutoCorrectAttemptIsAlreadyPerformed
        {
            get;
            set;
        }

        /// <summary>
        /// Repairs the last embedded object of the given object when it is an
        /// INWLImplementationObject2. The repair view mode is chosen from that object's
        /// DefaultViewMode, and the object is written back through ObjectMgr. Returns false when
        /// the object can't be opened for modification, has no embedded objects, its last one isn't
        /// an NWL object, or anything throws.
        /// </summary>
        internal static bool RepairFormat(int nProjectHandle, Guid objectGuid)
        {
            try
            {
	            IMetaObject metaObj = ObjectMgr.GetObjectToModify(nProjectHandle, objectGuid);
	            if (metaObj != null && ObjectMgr.IsObjectToModify(metaObj) 
					&& metaObj.Object.EmbeddedObjects.Length > 0)
				{
					var nwl = metaObj.Object.EmbeddedObjects[metaObj.Object.EmbeddedObjects.Length - 1] as INWLImplementationObject2;
					if (nwl != null)
					{
						var viewMode = NWLDisplayMode.FBD;
						if(nwl.DefaultViewMode == "Ld")
						{
							viewMode = NWLDisplayMode.LADDER;
						}
						else if(nwl.DefaultViewMode == "Il")
						{
							viewMode = NWLDisplayMode.IL;
						}
						var findForward = new NWLFormatRepairer(RepairerParams.ClearTopLevelAssignmentModifier, nProjectHandle, objectGuid, viewMode);
						nwl.Accept(findForward);
						ObjectMgr.SetObject(metaObj, true, null);
                        return true;
					}
				}
            }
            catch { }
            return false;
        }

        /// <summary>
        /// On import, a primary project with no cached compiler version triggers the repair pass,
        /// with CompilerVersionChangeover forced on only for that call. If the repair was already
        /// attempted since the primary project opened, the call does nothing.
        /// </summary>
        private static void OnProjectImported(IProject project)
        {
            if (project != null)
            {
                var primaryProject = Engine.Projects.PrimaryProject;
                if (primaryProject != null)
                {
                    Version projectVersion = null;
                    if (!_sProjectHandleToStorageVersion.TryGetValue(primaryProject.Handle, out projectVersion))
                    {
                        CompilerVersionChangeover = true;
                        OnCompilerVersionChanged(null, null);
                        CompilerVersionChangeover = false;
                    }
                }
            }
        }
        #endregion Constructors

		#region Overrides
		/// <summary>
		/// Cloned networks need their back-reference set to this instance; AfterDeserialize does
		/// the same for loaded networks.
		/// </summary>
		public override void AfterClone()
		{
			base.AfterClone();
            //after cloning, set associated implementation object each network.
            foreach (var network in _networkList)
            {
                SetImplObjOfNetwork(network, this);
            }
		}
		
		public override void AfterDeserialize()
		{
			base.AfterDeserialize();
            //after deserializing, set associated implementation object each network.
            foreach (var network in _networkList)
            {
                SetImplObjOfNetwork(network, this);
            }
        }
		#endregion Overrides
        
		#region INWLImplementationObject Members
		
		/// <summary>
		/// Describes an encoded position for messages. The position is split into item position and
		/// byte offset, the item position into item id and ressort, and the item is searched across
		/// the networks. A negative position gives null and an unfound item gives "Unknown
		/// Position". Otherwise the result reads network, slash, kind and quoted text; an operand x
		/// in the first network shows network number 1, the localized operand word and 'x'.
		/// </summary>
		public string GetPositionText(long nPosition)
		{
			long lPosition, lRessort;
			short nByteOffset;
			string resPosition = string.Empty;
			
			if(nPosition < 0)
			{
				return null;
			}
			PositionHelper.SplitPosition(nPosition, out lPosition, out nByteOffset);
			NWLElementPosition.Split(lPosition, out lPosition, out lRessort);
			
			NWLItemFinder itemFinder = new NWLItemFinder(lPosition);
			NWLItemVisitor itemVisitor = new NWLItemVisitor(itemFinder);
			this.Accept(itemVisitor);
			
			if(itemFinder.Item != null)
			{
				// CurrentNetwork is the zero-based index where the finder stopped; adding one
				// makes the first network number 1.
				var strNetworkContext = (itemVisitor.CurrentNetwork + 1).ToString("Network #####");
				var strItemContext = String.Empty;
				if(itemFinder.Item is IOperand)
				{
					strItemContext = Engine.ResourceManager.GetString(typeof(Strings), "NWLOperand") + " '" + (itemFinder.Item as IOperand).OperandExpr + "'";
				}
				else if(itemFinder.Item is IBoxTreeOperand)
				{
					strItemContext = Engine.ResourceManager.GetString(typeof(Strings), "NWLOperand") + " '" + (itemFinder.Item as IBoxTreeOperand).Operand.OperandExpr + "'";
				}
				else if(itemFinder.Item is IBoxTreeBox)
				{
                    // Boxes are classified in this order: instance call, operator-like call with
                    // operator info, function, program, action call, method call, then plain box;
                    // the first match wins. An instance call shows instance and type joined by a
                    // colon, with an empty instance part when no instance is set.
                    if ((itemFinder.Item as BoxTreeBox).CallType == Operator.Instance)
					{
						var sInstance = String.Empty;
						if((itemFinder.Item as BoxTreeBox).Instance != null)
						{
							sInstance = (itemFinder.Item as BoxTreeBox).Instance.OperandExpr;
						}
						strItemContext = Engine.ResourceManager.GetString(typeof(Strings), "NWLFunctionBlock") + " '" + sInstance + ":" + (itemFinder.Item as BoxTreeBox).BoxType + "'";
					}
					else if(Common.OperatorLikeCall(itemFinder.Item as IBoxTreeBox) && (itemFinder.Item as BoxTreeBox).OperatorInfo != null)
					{
						strItemContext = Engine.ResourceManager.GetString(typeof(Strings), "NWLOperator") + " '" + (itemFinder.Item as BoxTreeBox).BoxType + "'";
					}					
					else if((itemFinder.Item as BoxTreeBox).CallType == Operator.Function)
					{
						strItemContext = Engine.ResourceManager.GetString(typeof(Strings), "NWLFunction") + " '" + (itemFinder.Item as BoxTreeBox).BoxType + "'";
					}
                    else if ((itemFinder.Item as BoxTreeBox).CallType == Operator.Program)
					{
						strItemContext = Engine.ResourceManager.GetString(typeof(Strings), "NWLProgram") + " '" + (itemFinder.Item as BoxTreeBox).BoxType + "'";
					}
                    else if ((itemFinder.Item as BoxTreeBox).CallType == Operator.CallAction)
					{
						strItemContext = Engine.ResourceManager.GetString(typeof(Strings), "NWLAction") + " '" + (itemFinder.Item as BoxTreeBox).BoxType + "'";
					}
			        else if ((itemFinder.Item as BoxTreeBox).CallType == Operator.MethodCall)
					{
						strItemContext = Engine.ResourceManager.GetString(typeof(Strings), "NWLMethod") + " '" + (itemFinder.Item as BoxTreeBox).BoxType + "'";
					}
					else
					{
						strItemContext = Engine.ResourceManager.GetString(typeof(Strings), "NWLBox") + " '" + (itemFinder.Item as BoxTreeBox).BoxType + "'";
					}
				}
				else if(itemFinder.Item is IBoxTreeAssign)
				{
					var basi = String.Empty;
					// An assignment is named after its first output when there is one; otherwise
					// only the localized word is shown.
					if((itemFinder.Item as BoxTreeAssign).Outputs.List.Length > 0 && (itemFinder.Item as BoxTreeAssign).Outputs.List[0] != null)
					{
						basi = " '" + (itemFinder.Item as BoxTreeAssign).Outputs.List[0].OperandExpr + "'";
					}
					strItemContext = Engine.ResourceManager.GetString(typeof(Strings), "NWLAssignment") + basi;
				}
				else if(itemFinder.Item is IBoxTreeDemux)
				{
					strItemContext = Engine.ResourceManager.GetString(typeof(Strings), "NWLBranch");
				}
				else if(itemFinder.Item is IILStatement)
				{
					// An IL statement is shown as its operator, prefix, operand expression and
					// postfix inside one quoted string.
					strItemContext = Engine.ResourceManager.GetString(typeof(Strings), "NWLStatement") + " '" + (itemFinder.Item as IILStatement).Operator + " " + (itemFinder.Item as IILStatement).PreFix + (itemFinder.Item as IILStatement).Operand.OperandExpr  + (itemFinder.Item as IILStatement).PostFix + "'";
				}
				resPosition = strNetworkContext + " / " + strItemContext;
			}
			
			if(!String.IsNullOrEmpty(resPosition))
			{
				return resPosition;
			}
			return "Unknown Position";
		}
		
        /// <summary>
        /// Setting a non-null owner prepares item ids. A verifier visit clears the valid flag when
        /// ids are corrupted, and the owner's id generator is taken. NWLItemIdSetter then runs if
        /// the ids aren't valid, otherwise NWLItemIdGeneratorInitalizer runs. Boxes are repaired
        /// and the ids are marked valid, which makes AppendNetwork, InsertNetwork and
        /// ReplaceNetwork assign ids to incoming networks. Setting null only stores null.
        /// </summary>
        public IObject OwnerObject
        {
            get { return _ownerObject; }
            set
            {
                _ownerObject = value;
                if (_ownerObject != null)
                {
					var nwlItemIdVerifier = new NWLItemIdVerifier();
					this.Accept(new NWLItemVisitor(nwlItemIdVerifier));
                    if (nwlItemIdVerifier.Corrupted)
						_bValidIds = false;
                    _idGenerator = _ownerObject.UniqueIdGenerator;
                    if (!_bValidIds)
                        this.Accept(new NWLItemVisitor(new NWLItemIdSetter(_idGenerator)));
                    else
                        this.Accept(new NWLItemVisitor(new NWLItemIdGeneratorInitalizer(_idGenerator)));
					this.Accept(new NWLItemVisitor(new NWLItemBoxRepair()));
                    _bValidIds = true;
                }
            }
        }

	    /// <summary>
	    /// Selects text from st and narrows the offset and length to it. With length zero and bWord
	    /// set, it picks the whole word around the offset, or returns null when the offset is at or
	    /// past the end. With length zero and bWord clear, it selects all of st. A given length is
	    /// clipped to the end: for st "abc def", offset 4 and length 10, the length becomes 3 and
	    /// the result is "def".
	    /// </summary>
	    private string GetContentString(string st, ref short nOffset, ref int nLength, bool bWord)
		{
			if(nLength == 0)
			{
				if(bWord)
				{
					if(nOffset < st.Length)
					{
						int nFrom = TextUtilities.FindWordStart(st, nOffset, null);
                        int nTo = TextUtilities.FindWordEnd(st, nOffset, null);
						nOffset = (short)nFrom;
						nLength = (nTo - nFrom);
						return st.Substring(nOffset, nLength);
					}
					else
					{
						return null;
					}
				}
				else
				{
					nOffset = 0;
					nLength = st.Length;
					return st;
				}
			}
			else
			{
				nLength = Math.Min(nLength, st.Length - nOffset);
				return st.Substring(nOffset, nLength);
			}
		}
		
		/// <summary>
		/// Returns the text at an encoded position and writes back the position and length actually
		/// covered; in word mode the offset moves to the word start. The item is found by id, and
		/// its network decides the source. In IL mode that is a statement's operator plus prefix,
		/// or an operand's expression plus its IL line's postfix. Otherwise the ressort part
		/// selects operand, box, network or box-tree operand text.
		/// </summary>
		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			long lPosition, lItemId, lRessort;
			short nByteOffset;
			
			PositionHelper.SplitPosition(nPosition, out lPosition, out nByteOffset);
			NWLElementPosition.Split(lPosition, out lItemId, out lRessort);
			INetwork inw = null;
			
			NWLItemFinder itemFinder = new NWLItemFinder(lItemId);
			NWLItemVisitor itemVisitor = new NWLItemVisitor(itemFinder);
			this.Accept(itemVisitor);
			
			if(itemFinder.Item != null)
			{
                Debug.Assert((itemVisitor.CurrentNetwork < _networkList.Count));
				inw = _networkList[itemVisitor.CurrentNetwork];
				var operand = itemFinder.Item as IOperand;

				if(inw != null)
				{
					var inwil = inw as INetworkWithIL;
					
					if(inwil.ILActive)
					{
						var ils = itemFinder.Item as IILStatement;
						if(ils != null)
						{
							String cStatement = ils.Operator + ils.PreFix;
							var cResult = GetContentString(cStatement, ref nByteOffset, ref nLength, bWord);
							nPosition = PositionHelper.CombinePosition(lPosition, nByteOffset);
							return cResult;
						}
						else if(operand != null)
						{
							// An IL operand has no postfix of its own, so the line owning it is
							// searched by operand id.
							for(var i = 0; i < inwil.ILLineCount; i++)
							{
								IILStatement current = inwil.GetILLine(i);
								if(current.Operand.Id == lItemId)
								{
									var cResult = GetContentString(operand.OperandExpr + current.PostFix, ref nByteOffset, ref nLength, bWord);
									nPosition = PositionHelper.CombinePosition(lPosition, nByteOffset);
									return cResult;
								}
							}
						}
					}
					else
					{
						// Three ressort constants are kept out of the expression case. The one
						// paired with Comment is handled next; the other two fall through to the
						// box and network checks.
						if(operand != null && lRessort != 123145302310912L && lRessort != 140737488355328L && lRessort != 158329674399744L && operand.OperandExpr != null)
						{
							var result = GetContentString(operand.OperandExpr, ref nByteOffset, ref nLength, bWord);
							nPosition = PositionHelper.CombinePosition(lPosition, nByteOffset);
							return result;
						}
						else if(operand != null && lRessort == 123145302310912L)
						{
							var result = GetContentString(operand.Comment, ref nByteOffset, ref nLength, bWord);
							nPosition = PositionHelper.CombinePosition(lPosition, nByteOffset);
							return result;
						}
						
						var box = itemFinder.Item as IBoxTreeBox;
						if(box != null)
						{
							var result = GetContentString(box.BoxType, ref nByteOffset, ref nLength, bWord);
							nPosition = PositionHelper.CombinePosition(lPosition, nByteOffset);
							return result;
						}
						
						// For a network, the ressort constants select its title, comment or label;
						// any other value falls through.
						var current = itemFinder.Item as INetwork;
						if(current != null && lRessort == 17592186044416L)
						{
							var result = GetContentString(current.Title, ref nByteOffset, ref nLength, bWord);
							nPosition = PositionHelper.CombinePosition(lPosition, nByteOffset);
							return result;
						}
						else if(current != null && lRessort == 123145302310912L)
						{
							var result = GetContentString(current.Comment, ref nByteOffset, ref nLength, bWord);
							nPosition = PositionHelper.CombinePosition(lPosition, nByteOffset);
							return result;
						}
						else if(current != null && lRessort == 35184372088832L)
						{
							var result = GetContentString(current.Label, ref nByteOffset, ref nLength, bWord);
							nPosition = PositionHelper.CombinePosition(lPosition, nByteOffset);
							return result;
						}
						
						var bto = itemFinder.Item as IBoxTreeOperand;
						if(bto != null)
						{
							var result = GetContentString(bto.Operand.OperandExpr, ref nByteOffset, ref nLength, bWord);
							nPosition = PositionHelper.CombinePosition(lPosition, nByteOffset);
							return result;
						}
					}
				}
			}
			// The fallback keeps the item part of the position but resets the byte offset, so
			// callers see an empty match at the start of the item.
			nLength = 0;
			nByteOffset = 0;
			nPosition = PositionHelper.CombinePosition(lPosition, nByteOffset);
			return "";
		}
		
		public string GetDeclarationSnippet()
		{
			LStringBuilder declarationSnippet = new LStringBuilder();
			bool bDeclarationEmpty = true;
			LList<String> declaredVars = new LList<string>();
			var actionName = ActionName;
								
			for(var i = 0; i < _networkList.Count; i++)
			{
				var inw = _networkList[i];
				if(inw.OutCommented)
					continue;

				var inwil = inw as INetworkWithIL;

				if(inwil != null)
				{
					if(!inwil.ILActive)
					{
						for(var j = 0; j < inw.NetworkItemCount; j++)
						{
							var op = inw.GetSplitPoint(j);
							
							if (op != null) 
							{
								bool exists = false;
								for(var k = 0; k < declaredVars.Count; k++) {
									// Duplicates are compared on the bare expression without
									// regard to case, so X and x in the same object are declared
									// only once.
									if(declaredVars[k].ToUpperInvariant() == op.OperandExpr.ToUpperInvariant()) {
										exists = true;
										break;
									}
								}
								
								if(!exists)
								{
									// The header is written only before the first declaration;
									// later declarations reuse it.
									if(bDeclarationEmpty) {
										declarationSnippet.Append("VAR\r\n\t{implicit on}\r\n");
									}
									if(actionName != null) {
										declarationSnippet.AppendFormat("\t{{attribute 'action' := '{0}'}}\r\n", new object[] { actionName });
									}
			
									declarationSnippet.Append("\t{attribute 'hide'} ");
									declarationSnippet.Append(op.OperandExpr);
									if(actionName != null) {
										declarationSnippet.Append("_");
										declarationSnippet.Append(actionName);
									}
									declarationSnippet.Append(": __LAZY;\r\n");
									declaredVars.Add(op.OperandExpr);
									bDeclarationEmpty = false;
								}
							}

							var tree = inw.GetTree(j);
							if(tree != null)
							{
							    // The provider may append its own declarations and update
							    // bDeclarationEmpty through the ref argument, so later steps must
							    // read the flag after this call.
							    var finder = new NWLImplicitVariablesGenerator(tree, this);
							    var variableDeclarationProvider = new NWLLanguageImplicitDeclarationProvider(
									declarationSnippet, tree, OwnerObject, ref bDeclarationEmpty);
								if(variableDeclarationProvider.AttributeInstanceVarDeclared)
								{
									_bInstanceVarAttributeDeclared = true;
								}
                                if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_3_2_0)
                                {
                                    foreach (var variable in finder.Vars.List)
                                    {
                                        if (bDeclarationEmpty)
                                        {
                                            if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0)
                                            {
                                                declarationSnippet.Append("VAR\r\n\t{implicit on}\r\n");
                                                bDeclarationEmpty = false;
                                            }
                                        }
                                        declarationSnippet.Append("\t{attribute 'hide'} ");
                                        declarationSnippet.Append(variable.Name);
                                        declarationSnippet.Append(": __LAZY;\r\n");
                                    }
                                }
							}
						}
					}
                    else if (Common.CompilerVersionManager.CompilerVersionToUse() >= Common.V3_4_1_0)
                    {
                        var finder = new NWLImplicitVariablesGenerator(inwil, this);
                        if (bDeclarationEmpty)
                        {
                            declarationSnippet.Append("VAR\r\n\t{implicit on}\r\n");
                            bDeclarationEmpty = false;
                        }
                        foreach (var variable in finder.Vars.List)
                        {
                            declarationSnippet.Append("\t{attribute 'hide'} ");
                            declarationSnippet.Append(variable.Name);
                            declarationSnippet.Append(": __LAZY;\r\n");
                        }
                    }

					
				}
			}
			
			// Covers text appended while the flag was still set, such as variables written before
			// any header; the header is put in front of them.
			if(bDeclarationEmpty && declarationSnippet.Length > 0) {
				declarationSnippet.Insert(0, "VAR\r\n\t{implicit on}\r\n");
				bDeclarationEmpty = false;
			}
			
			if(!bDeclarationEmpty) {
				declarationSnippet.Append("\t{implicit off}\r\nEND_VAR");
			}
			
			if(declarationSnippet.Length == 0) {
				return null;
			}
            return declarationSnippet.ToString();
        }
				
		public string GetImplementationSnippet()
		{
			LStringBuilder implSnippet = new LStringBuilder();
			var actionName = ActionName;
			bool notInCommentedNetwork = true;
			for(var i = 0; i < _networkList.Count; i++)
			{
				var inw = _networkList[i]; 
				if(inw.OutCommented)
					continue;

				LStringBuilder networkSnippet = new LStringBuilder();

				if(inw.Label != null && inw.Label != "")
				{
					var scanner = LanguageModelMgr.CreateScanner(inw.Label, false, false, false, false);
					
					implSnippet.Append(inw.Label);
					
					IToken token;
					
					// The colon is appended only when the label scans as an identifier followed by
					// an assignment token.
					if(scanner.GetNext(out token) == TokenType.Identifier)
					{
						if(scanner.GetNext(out token) == TokenType.Assign)
						{
							implSnippet.Append(":");
						}
					}
					implSnippet.Append("\r\n");
				}

				var inwil = inw as INetworkWithIL;
				if(inwil != null && !inwil.ILActive)
				{
					//LD or Fbd Network:
				    for (var j = 0; j < inw.NetworkItemCount; j++)
				    {
				        var tree = inw.GetTree(j);
				        if (tree != null)
				        {
				            //do semantic conversion of all content
				            var plp = new NWLLanguageSnippetProvider(
				                networkSnippet,
				                tree,
				                null, /*nSkipSplitPoint*/
				                -1 /*nSkipRelOut*/,
				                this /*inwImpl obj */,
				                false,
				                true,
				                true,
				                true,
				                false,
				                false);
						    _bInconsistent |= plp.Inconsistent;
						    if(_bInconsistent)
						    {
						        if (notInCommentedNetwork)
						        {
						            notInCommentedNetwork = false;
						            implSnippet.Append("{p " + inw.Id + "}");
						            implSnippet.Append("{ error '" + string.Format(Engine.ResourceManager.GetString(
						                typeof (Strings), "NWLErrInconsistencyDetected"),
						                                                           Engine.ResourceManager.GetString(
						                                                               typeof (Strings),
						                                                               "RepairCommand_Name")) +
						                               "'};\r\n");
						        }
						    }
					    }
				    }
				}
				else
				{
					((inwil as Network)).GetImplementationSnippetFromIL(networkSnippet, true, true);
				}
				//Insert position-pointer and networksSnippet into a local italcode-variable string
			    if (Common.CompilerVersionManager.CompilerVersionToUse() < Common.V3_4_0_0)
			    {
				    var bHasCode = Common.ContainsCode(networkSnippet.ToString());
				    if (bHasCode)
				    {
					    implSnippet.Append("{bpdef ");
					    implSnippet.Append(inw.Id);
					    implSnippet.Append("}");
				    }
				    else
				    {
					    implSnippet.Append("{nobp}");
				    }
				    implSnippet.Append("{p ");
				    implSnippet.Append(inw.Id);
				    implSnippet.Append("}");
				    implSnippet.Append(networkSnippet);
				    if (!bHasCode)
				    {
					    implSnippet.Append("{bp}");
				    }
			    }
			    else
			    {
					implSnippet.Append("{nobp}");
				    implSnippet.Append("{p ");
				    implSnippet.Append(inw.Id);
				    implSnippet.Append("}");
					implSnippet.Append("{bp}");
				    implSnippet.Append(networkSnippet);
			    }
			}

            // Shown at most once until the primary project closes, and never during a compiler
            // version changeover.
            if (CriticalWarning && !AlreadySeen && !CompilerVersionChangeover)
            {
                ShowCriticalSemanticsChangeMessage();
            }

            return implSnippet.ToString();
		}
		
		public string NWLComment
		{
			get { return _stNWLComment; }
			set { _stNWLComment = value; }
		}
		
		public string DefaultViewMode
		{
			get { return _stDefaultViewMode; }
			set { _stDefaultViewMode = value; }
		}
		
		/// <summary>
		/// Change the list only through AppendNetwork, InsertNetwork, ReplaceNetwork and
		/// RemoveNetwork, so that ids, back-links and Changed events stay in step.
		/// </summary>
		public INetwork[] NetworkList
		{
			get { return _networkList.ToArray(); }
		}
		
		/// <summary>
		/// Any out-of-range index, including a negative one, gives null instead of throwing.
		/// </summary>
		public INetwork GetNetwork(int i)
		{
			if (i >= _networkList.Count || i < 0)
				return null;
			return _networkList[i];
		}
		
		/// <summary>
		/// With valid ids, the incoming network's items get ids from the owner's generator and its
		/// branch demux items get new variable ids. The network is then added and linked back, and
		/// Changed reports an Add at the last index.
		/// </summary>
		public void AppendNetwork(INetwork inw)
		{
			if (_bValidIds)
			{
				(inw as INetwork4).Accept(new NWLItemVisitor(new NWLItemIdAdder(_idGenerator)));
				// Branch ids are computed before the network is in the list, so
				// GetNextBranchCounter counts only the networks already present.
				UpdateBranchVarIds(inw);
			}
			_networkList.Add(inw);
            SetImplObjOfNetwork(inw, this);
            OnChanged(new NetworkEventArgs2(null, inw.Id, _networkList.Count - 1, NetworkOperation.Add));
		}
		
		public void InsertNetwork(int i, INetwork inw)
		{
			if (_bValidIds)
			{
				(inw as INetwork4).Accept(new NWLItemVisitor(new NWLItemIdAdder(_idGenerator)));
				UpdateBranchVarIds(inw);
			}
			_networkList.Insert(i, inw);
            SetImplObjOfNetwork(inw, this);
			OnChanged(new NetworkEventArgs2(null, inw.Id, i, NetworkOperation.Add));
		}
		
		/// <summary>
		/// Replacing a network with the same instance keeps its back-link and only raises the
		/// event. A different instance first unlinks the old network. The event carries Remove and
		/// Add together.
		/// </summary>
		public void ReplaceNetwork(int i, INetwork inw)
		{
            if (_bValidIds)
            {
                (inw as INetwork4).Accept(new NWLItemVisitor(new NWLItemIdAdder(_idGenerator)));
                UpdateBranchVarIds(inw);
            }
            if (!object.ReferenceEquals(inw, GetNetwork(i)))
            {
                SetImplObjOfNetwork(_networkList[i], null);
                _networkList[i] = inw;
                SetImplObjOfNetwork(inw, this);
            }
			OnChanged(new NetworkEventArgs2(null, inw.Id, i, NetworkOperation.Remove | NetworkOperation.Add));
		}
		
		/// <summary>
		/// The id is read before removal because the event must still name the removed network.
		/// </summary>
		public void RemoveNetwork(int i)
		{
			long lId = _networkList[i].Id;
            SetImplObjOfNetwork(_networkList[i], null);
			_networkList.RemoveAt(i);
			OnChanged(new NetworkEventArgs2(null, lId, i, NetworkOperation.Remove));
		}
		
		/// <summary>
		/// Recomputes the next free branch counter by visiting all networks and stores it in the
		/// persisted field.
		/// </summary>
		public int GetNextBranchCounter()
		{
			NWLItemNextBranchFinder branchFinder = new NWLItemNextBranchFinder();
			this.Accept(new NWLItemVisitor(branchFinder));
			_nBranchCounter = branchFinder.NextBranchCounter;
			return branchFinder.NextBranchCounter;
		}

        internal virtual void OnChanged(NetworkEventArgs2 e)
        {
            if (Changed != null)
                Changed(this, e);
        }
		public int IndexOf(INetwork inw)
		{
			return this._networkList.IndexOf(inw);
		}
		
		/// <summary>
		/// Collects the branch references of a non-IL network, grouped by key, then gives each
		/// group the next consecutive branch variable id. With a next counter of 5 and two groups,
		/// one group's demux items get 5 and the other's get 6. IL networks collect nothing, so
		/// only the counter is recomputed.
		/// </summary>
		private void UpdateBranchVarIds(INetwork inw)
		{
			var branchReferences = new LDictionary<int, LList<long>>();
			var il = inw as INetworkWithIL;
			if(il == null || !il.ILActive)
			{
				for(var i = 0; i < inw.NetworkItemCount; i++)
				{
					var tree = inw.GetTree(i);
					
					if(tree != null)
					{
						tree.Visit(new NWLBranchReferenceFinder(branchReferences));
					}
				}
			}
			
			var branchVarId = GetNextBranchCounter();
			
			foreach(var branchReference in branchReferences)
			{
				foreach(var id in branchReference.Value)
				{
					(inw.GetItemById(id) as IBoxTreeDemux).VarId = branchVarId;
				}
				branchVarId++;
			}
		}
		
        public event NetworkEventHandler Changed;
		/// <summary>
		/// Non-null only when the owner is an action object; then it is the owner's name, used to
		/// tag and suffix implicit variables.
		/// </summary>
		internal string ActionName
		{
			get
			{
			    return _ownerObject != null && typeof (IActionObject).IsAssignableFrom(this._ownerObject.GetType()) ? 
                    _ownerObject.MetaObject.Name : null;
			}
		}
		/// <summary>
		/// Empty until a declaration snippet, text or structured, has reported an instance variable
		/// attribute; after that it is the instancevar attribute.
		/// </summary>
		public string SignatureAttributes
		{
			get
			{
				string resultat = string.Empty;
				if(_bInstanceVarAttributeDeclared) {
					resultat += "{attribute 'instancevar'}";
				}
				return resultat;
			}
		}
		
		public bool IsConsistent
		{
			get
			{
				return !_bInconsistent;
			}
		}
        /// <summary>
        /// Hands this object to the visitor; every traversal in this class starts here.
        /// </summary>
        public void Accept(INWLItemVisitor visitor)
        {
            visitor.Visit(this);
        }
		#endregion
		
		#region IStructuredLanguageModelSnippetProvider Members
		
        /// <summary>
        /// Builds the declaration part through the language model builder; kind is always None and
        /// name always empty. Returns null when the builder isn't an ILanguageModelBuilder3. A
        /// reported instance variable attribute sets the flag behind SignatureAttributes.
        /// </summary>
        public ISequenceStatement GetStructuredDeclarationSnippet(ILanguageModelBuilder builder, out Operator kind, out string name)
        {
            if (builder == null)
                throw new ArgumentNullException("builder");
            kind = Operator.None;
            name = string.Empty;
            if (builder == null)
                throw new ArgumentNullException("builder");
            var builder2 = builder as ILanguageModelBuilder3;
            if (builder2 == null)
                return null;
            var provider = new NWLStructuredDeclarationSnippetProvider(builder2, _ownerObject, SnippetParams.Default);
            this.Accept(provider);
            if (provider.AttributeInstanceVarDeclared)
             {
                _bInstanceVarAttributeDeclared = true;
            }
			return provider.Result;
		}

        /// <summary>
        /// Shows the warning with the compiler version in use and the project's cached version, or
        /// &lt;???&gt; when none is cached. AlreadySeen is set before the prompt, so the warning
        /// appears only once.
        /// </summary>
        private void ShowCriticalSemanticsChangeMessage()
        {
            Version v = null;
            string projectVersion = "<???>";
            if (_ownerObject != null)
            {
                int projectHandle = _ownerObject.MetaObject.ProjectHandle;
                if (_sProjectHandleToStorageVersion.TryGetValue(projectHandle, out v))
                {
                    projectVersion = v.ToString();
                }
            }
            string compilerVersion = Common.CompilerVersionManager.CompilerVersionToUse().ToString();
            String msg = String.Format(Engine.ResourceManager.GetString(typeof(Strings), "NWLWarnSemanticsChange"),
                                       compilerVersion, projectVersion);

            AlreadySeen = true;
            Common.ShowPrompt(msg, PromptChoice.OK, PromptResult.OK, "NWLWarnSemanticsChange");
        }

        /// <summary>
        /// Structured counterpart of GetImplementationSnippet, with the same one-time warning.
        /// Returns null for builders that don't implement ILanguageModelBuilder3.
        /// </summary>
        public ISequenceStatement GetStructuredImplementationSnippet(ILanguageModelBuilder builder)
        {
            if (builder == null)
                throw new ArgumentNullException("builder");
            var builder2 = builder as ILanguageModelBuilder3;
            if (builder2 == null)
                return null;
            var provider = new NWLStructuredImplementationSnippetProvider(builder2, _ownerObject, SnippetParams.Default);
            this.Accept(provider);

            if( CriticalWarning && !AlreadySeen && !CompilerVersionChangeover)
            {
                ShowCriticalSemanticsChangeMessage();
            }

            return provider.Result;
        }

        // The platform's interfaces name the builder as ILanguageModelBuilder3 (and the declaration
        // snippet also in a ref form); both go to the methods above.
        ISequenceStatement IStructuredLanguageModelSnippetProviderBase.GetStructuredDeclarationSnippet(ILanguageModelBuilder3 builder, out Operator kind, out string name)
        {
            return GetStructuredDeclarationSnippet(builder, out kind, out name);
        }

        ISequenceStatement IStructuredLanguageModelSnippetProvider.GetStructuredDeclarationSnippet(ILanguageModelBuilder3 builder, ref Operator kind, ref string name)
        {
            // The ref arguments are overwritten, not read, because they are passed on as out
            // parameters.
            return GetStructuredDeclarationSnippet(builder, out kind, out name);
        }

        ISequenceStatement IStructuredLanguageModelSnippetProvider.GetStructuredImplementationSnippet(ILanguageModelBuilder3 builder)
        {
            return GetStructuredImplementationSnippet(builder);
        }

		#endregion
		
		#region IFindReplace Members

        /// <summary>
        /// Collects the text blocks of the one network whose id equals the item part of the
        /// position; no ressort split is done here. No match gives an empty array.
        /// </summary>
        public SearchableTextBlock[] GetSearchableTextBlocks(long nPosition, int nLength)
        {
            long lPosition;
            short nByteOffset;
			
			PositionHelper.SplitPosition(nPosition, out lPosition, out nByteOffset);
			
            var collectedResult = new LList<SearchableTextBlock>();
            foreach (var inet in _networkList)
            {
                if (inet.Id == lPosition)
                {
					var tmpId = inet as INetwork4;
				    var tic = new NWLTextItemCollector();
					tmpId.Accept(new NWLItemVisitor(tic));
					return tic.Result;
                }
            }
            return collectedResult.ToArray();
        }

		/// <summary>
		/// Collects the text blocks of the whole object in a single visit.
		/// </summary>
		public SearchableTextBlock[] GetSearchableTextBlocks()
        {
			NWLTextItemCollector itemCollector = new NWLTextItemCollector();
			
           	this.Accept(new NWLItemVisitor(itemCollector));
			
			return itemCollector.Result;
        }
		
		/// <summary>
		/// Replaces nLength characters at the byte offset inside the text chosen by item and
		/// ressort, with the same item lookup as GetContentString. Ressort 0 selects an operand's
		/// expression and the comment constant selects its comment; then come box type, IL
		/// operator, and a network's title, comment or label. Expression counterA with offset 7,
		/// length 1 and replacement B gives counterB. An unmatched item leaves everything
		/// unchanged.
		/// </summary>
		public void Replace(long nPosition, int nLength, String stReplacement)
		{
			long lPosition, lRessort;
			short nByteOffset;
			
			PositionHelper.SplitPosition(nPosition, out lPosition, out nByteOffset);
			NWLElementPosition.Split(lPosition, out lPosition, out lRessort);
			
			NWLItemFinder itemFinder = new NWLItemFinder(lPosition);
			this.Accept(new NWLItemVisitor(itemFinder));
			var item = itemFinder.Item as IOperand;
			// An operand with a null expression and ressort 0 falls through to the box, statement
			// and network checks.
			if(item != null && lRessort == 0)
			{
				if(item.OperandExpr != null)
				{
					String st = item.OperandExpr;
					st = st.Remove(nByteOffset, nLength);
					item.OperandExpr = st.Insert(nByteOffset, stReplacement);
					return;
				}
			}
			else if(item != null && lRessort == 123145302310912L)
			{
				String st = item.Comment;
				st = st.Remove(nByteOffset, nLength);
				item.Comment = st.Insert(nByteOffset, stReplacement);
				return;
			}
			
			var box = itemFinder.Item as IBoxTreeBox;
			if(box != null)
			{
				String st = box.BoxType;
				st = st.Remove(nByteOffset, nLength);
				box.BoxType = st.Insert(nByteOffset, stReplacement);
				return;
			}
			
			var mec = itemFinder.Item as IILStatement;
			if(mec != null)
			{
				String st = mec.Operator;
				st = st.Remove(nByteOffset, nLength);
				mec.Operator = st.Insert(nByteOffset, stReplacement);
				return;
			}
			
			var inw = itemFinder.Item as INetwork;
			if(inw != null)
			{
				if(lRessort == 17592186044416L)
				{
					String st = inw.Title;
					st = st.Remove(nByteOffset, nLength);
					inw.Title = st.Insert(nByteOffset, stReplacement);
					return;
				}
				else if(lRessort == 123145302310912L)
				{
					String st = inw.Comment;
					st = st.Remove(nByteOffset, nLength);
					inw.Comment = st.Insert(nByteOffset, stReplacement);
					return;
				}
				else if(lRessort == 35184372088832L)
				{
					String st = inw.Label;
					st = st.Remove(nByteOffset, nLength);
					inw.Label = st.Insert(nByteOffset, stReplacement);
				}
			}
		}
		#endregion
		#region ISupportRefactoring implementation

		/// <summary>
		/// Only rename operations, including types derived from them, are supported.
		/// </summary>
		public bool Supports(Type operation)
		{
			if (typeof(IRefactoringRenameOperation).IsAssignableFrom(operation))
				return true;
			return false;
		}

		/// <summary>
		/// Groups the cross references by position id so the renamer can find each item's
		/// references during a single visit; returns whether anything changed.
		/// </summary>
		public bool Perform(RefactoringExecutionPerformerEventArgs refactoringEvent, ICrossRefCollection crossReferences)
		{
			IDictionary<long, ICrossRefCollection> posIdToCrossRefMap = crossReferences.SplitByPositionId();

			var visitor = new NWLRefactorRenamer(posIdToCrossRefMap);
			
			this.Accept(visitor);
			return visitor.Modified;
		}
		#endregion
    }
}
