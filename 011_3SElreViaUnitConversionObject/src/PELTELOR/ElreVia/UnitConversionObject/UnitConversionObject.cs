/*
 * Keeps an ordered list of unit conversions, each with an id, a name, a conversion type and a
 * condition, and turns that list into a structured language model for the compiler.
 * GetStructuredLanguageModel builds the model in a fixed order. First comes a global variable list
 * with one instance per conversion. Next comes, per conversion, a function block with Convert and
 * Reverse methods. Last comes an init program that registers the variables collected along the way
 * with the data server. The init program depends on state the function-block pass leaves behind:
 * _assignmentValues and bCreateNewGuidForInit. Encoded error positions, which carry a conversion
 * id and a sub-part, are turned back into readable text by GetPositionText and GetContentString.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.UnitConversionObject
{
	/// <summary>
	/// Object type that stores the conversion list and its persisted ids and GUIDs, and acts as a
	/// language model provider so that its conversions become generated POUs.
	/// </summary>
	[TypeGuid("{9031C721-D39F-4557-8A8F-AB12B4A71EBC}")]
	[StorageVersion("3.5.4.0")]
	public class UnitConversionObject : GenericObject2, IUnitConversionObject, ILanguageModelProvider, IStructuredLanguageModelProvider
	{
		#region IGenericObject Implementation

		/// <summary>
		/// Returns or sets the corresponding meta object (properties) to this object.
		/// </summary>
		public IMetaObject MetaObject
		{
			get { return _metaObject; }
			// Each assignment calls LoadLibrary, which does nothing for a null value and stops
			// doing work once a load has succeeded.
			set
			{
				_metaObject = value;
				LoadLibrary();
			}
		}

		/// <summary>
		/// Returns GUID of the namespace for special compiler symbols used by this object.
		/// </summary>
		/// <remarks>
		/// This guid is combined with an identifier to form a GUID which is then used as an 
		/// IDENTIFIER_GUID or a SYMBOL_FILE_GUID attribute for a compiler variable. The GUID is also used
		/// to identify the correct symbol file.
		/// </remarks>
		public Guid Namespace
		{
			get { return Guids.NamespaceGuid; }
		}
		#endregion

		#region IRenamable implementation

		/// <summary>
		/// A name is accepted when the language scanner reads it as an identifier; see
		/// CheckIdentifier.
		/// </summary>
		public bool CheckName(string stName)
		{
			return CheckIdentifier(stName);
		}

		public bool CanRename
		{
			get { return true; }
		}

		/// <summary>
		/// Nothing is updated on rename: generated names such as the global variable list and the
		/// init program are taken from the meta object's current name at each model build.
		/// </summary>
		public void HandleRenamed()
		{
		}
		#endregion

		#region IErrorPosition Implementation

		/// <summary>
		/// Decodes nPosition into a conversion id plus a flag for which part of the conversion it
		/// points at, then finds that conversion by id. The result is "Conversion: name, Setting:
		/// text" when the conversion type supplies its own position text. It is "Conversion: name,
		/// Condition: text" for a language or variable condition setting, and "Conversion: name"
		/// otherwise. An empty string is returned when the id is negative or matches no conversion.
		/// </summary>
		public string GetPositionText(long nPosition)
		{
			long nConversionPos;	//position value without read only bit
			short nReadOnlyPos;		//0 = non read-only position, 1 = read-only position
			string stConvName = string.Empty;	//Name of the Convesion
			// Stays null unless the conversion type implements IConversionTypeUsesErrorPosition
			// and returns text; null makes the code fall through to the later formats.
			string stInfoText = null;	//Error Position Text from ConversionType
			string stSettingText = null; //Setting Text from ConversionType
			{
				//Get PositionValue without read-only bit
				PositionHelper.SplitPosition(nPosition, out nConversionPos, out nReadOnlyPos);

				UnitConversionPosition conversionPos = new UnitConversionPosition(nConversionPos);
				// A negative id means the position was not produced for any conversion in this
				// object.
				if (conversionPos.ConversionId < 0)
					return string.Empty;

				IUnitConversionBase currentConversion = _ConversionList.Find(delegate(IUnitConversionBase conv)
				{ return (conv.ConversionId == conversionPos.ConversionId); } );
				if (currentConversion == null)
					return string.Empty;

				stConvName = currentConversion.ConversionName;
				// The type-internal flag is tested before the condition-setting flag, so if both
				// are set, the type's text wins.
				if (conversionPos.ConversionType == true)
				{
					//Conversion Type internal position
					if (currentConversion.ConversionType is IConversionTypeUsesErrorPosition)
					{
						IConversionTypeUsesErrorPosition ConvType = currentConversion.ConversionType as IConversionTypeUsesErrorPosition;
						stInfoText = ConvType.GetPositionText(conversionPos.InfoEntry);
					}
				}
				else if (conversionPos.ConditionSetting == true)
				{
					//Condition Setting
					if (currentConversion.ConversionCondition == ConversionCondition.ConditionByLanguage)
						stSettingText = Strings.ConvLanguage;
					else if (currentConversion.ConversionCondition == ConversionCondition.ConditionByVariable)
						stSettingText = Strings.ConvVariable;
				}
			}

			// Info text is checked before setting text; at most one of the two is non-null,
			// because they come from exclusive branches above.
			if (stInfoText != null)
				return String.Format("{0}: {1}, {2}: {3}", Strings.Conversion, stConvName, Strings.Setting, stInfoText);

			if (stSettingText != null)
				return String.Format("{0}: {1}, {2}: {3}", Strings.Conversion, stConvName, Strings.Condition_1, stSettingText);

			// Reached for ConditionNone settings, for types without their own position text, and
			// for positions that point at neither part.
			return String.Format("{0}: {1}", Strings.Conversion, stConvName);
		}

		/// <summary>
		/// Uses the same decoding as GetPositionText, but only type-internal positions produce
		/// content, taken from the conversion type via InfoEntry. Condition settings and unknown
		/// ids give an empty string. nPosition and nLength are left unchanged here, and nLength
		/// reaches the type by value.
		/// </summary>
		public string GetContentString(/*in*/ ref long nPosition, /*in,out*/ ref int nLength, /*in*/ bool bWord)
		{
			long nConversionPos;	//position value without read only bit
			short nReadOnlyPos;		//0 = non read-only position, 1 = read-only position
			PositionHelper.SplitPosition(nPosition, out nConversionPos, out nReadOnlyPos);

			UnitConversionPosition conversionPos = new UnitConversionPosition(nConversionPos);
			if (conversionPos.ConversionId < 0)
				return string.Empty;

			IUnitConversionBase currentConversion = _ConversionList.Find(delegate(IUnitConversionBase conv)
				{ return (conv.ConversionId == conversionPos.ConversionId); } );
			if (currentConversion == null)
				return string.Empty;

			string stTemp = string.Empty;
			if (conversionPos.ConversionType == true)
			{
				//Conversion Type internal position
				if (currentConversion.ConversionType is IConversionTypeUsesErrorPosition)
				{
					IConversionTypeUsesErrorPosition ConvType = currentConversion.ConversionType as IConversionTypeUsesErrorPosition;
					stTemp = ConvType.GetContentString(conversionPos.InfoEntry, nLength, bWord);
				}
			}
			else if (conversionPos.ConditionSetting == true)
			{
				//Condition Setting
				stTemp = string.Empty;
			}
			return stTemp;
		}
		#endregion

		#region IObject Members

		/// <summary>
		/// Each object can contain other objects. They are then referred to as embedded 
		/// objects.
		/// </summary>
		public IEmbeddedObject[] EmbeddedObjects
		{
			get
			{
				// No embedded objects are exposed.
				return null;
			}
		}

		/// <summary>
		/// Called for every active unit to generate a new Guid. Used together
		/// with CreateNewObjectGuid to generate a unique identifier for the object.
		/// </summary>
		public IUniqueIdGenerator UniqueIdGenerator
		{
			get
			{
				return _idGen;
			}
		}

		/// <summary>
		/// Check, if a parent object is permitted to contain this object.
		/// </summary>
		/// <remarks>
		/// Identical to ISubObjectRelations.AcceptsParentObject().
		/// </remarks>
		/// <param name="parentObject">Possible parent object.</param>
		/// <returns>true: parent is permitted, false: parent not permitted.</returns>
		public bool AcceptsParentObject(IObject parentObject)
		{
			return Relationships.AcceptsParentObject(parentObject);
		}

		/// <summary>
		/// Check, if objects of a certain type are permitted to be contained by this object.
		/// </summary>
		/// <remarks>
		/// Identical to ISubObjectRelations.AcceptsChildObject().
		/// </remarks>
		/// <param name="childObjectType">Object type of a potential child.</param>
		/// <returns>true: given object type allowed as child, false: object type not permitted.</returns>
		public bool AcceptsChildObject(Type childObjectType)
		{
			return Relationships.AcceptsChildObject(childObjectType);
		}

		/// <summary>
		/// Verify that a parent-child relation inside an object is permitted.
		/// </summary>
		/// <remarks>
		/// Identical to ISubObjectRelations.CheckRelationships()
		/// </remarks>
		/// <param name="parentObject">Parent object of the relation.</param>
		/// <param name="childObjects">Array of child objects.</param>
		/// <returns>0: all child objects permitted, 1: one or more child objects not permitted.</returns>
		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			// Passes the runtime type, so relationship rules apply to the actual class and not to
			// the declared interface.
			return Relationships.CheckRelationships(parentObject, childObjects, this.GetType());
		}

		#endregion

		#region IUnitConversionObject Members
		/// <summary>
		/// Builds a conversion with a fresh id from NextId but does not add it to the list; callers
		/// pass it to AddConversion or InsertConversionAt. An id is consumed even if the result is
		/// never added.
		/// </summary>
		public IUnitConversionBase CreateConversion(string name, IConversionType type, string setting, ConversionCondition condition, string conditionvalue)
		{
			return new UnitConversionBaseObjects(NextId(), name, type, setting, condition, conditionvalue);
		}

		/// <summary>
		/// Appends by inserting at index Count, so the same checks as InsertConversionAt apply.
		/// </summary>
		public IUnitConversionBase AddConversion(IUnitConversionBase conversion)
		{
			return InsertConversionAt(_ConversionList.Count, conversion);
		}

		/// <summary>
		/// Stores input.Clone() in the list and returns that stored object, so later changes should
		/// go through the returned reference rather than the argument. The clone must be a
		/// UnitConversionBaseObjects, or the cast throws.
		/// </summary>
		public IUnitConversionBase InsertConversionAt(int iIndex, IUnitConversionBase input)
		{
			// Index may equal Count, which means append. For example, with 3 conversions, indices
			// 0 to 3 are accepted and 4 throws. The index is checked before the null check.
			if (iIndex < 0 || iIndex > _ConversionList.Count)
				throw new System.IndexOutOfRangeException(string.Format(Strings.OutOfRange, iIndex));

			if (input == null)
				throw new System.ArgumentNullException("input");

			UnitConversionBaseObjects conv = (UnitConversionBaseObjects)input.Clone();
			_ConversionList.Insert(iIndex, conv);
			return conv;
		}

		/// <summary>
		/// Assigns an explicit id under two rules, checked in this order: no other conversion in
		/// this list may already hold the id, and the conversion must be in this list by reference.
		/// Re-setting a conversion to its own id passes the first rule.
		/// </summary>
		public void SetConversionId(IUnitConversionBase conversion, int Id)
		{
			if (conversion == null)
				throw new System.ArgumentNullException("input");
			IUnitConversionBase checkByID = GetConversion(Id);
			if (checkByID != null && checkByID != conversion)
				throw new System.InvalidOperationException("Cannot reuse a id");
			// Membership is tested by reference equality on the interface, not by name or id.
			if (_ConversionList.FindAll(delegate(IUnitConversionBase inputParam) { return conversion == inputParam; }).Count == 0)
				throw new System.InvalidOperationException("Cannot modify the id of a conversion from another ConversionList");
			conversion.ConversionId = Id;
		}

		/// <summary>
		/// Removes every conversion whose name equals the given name by ordinal string comparison,
		/// so duplicates all go; no match leaves the list unchanged.
		/// </summary>
		public void RemoveConversion(string name)
		{
			_ConversionList.RemoveAll(delegate(IUnitConversionBase conv)
				{ return conv.ConversionName == name; });
		}

		/// <summary>
		/// Returns the live list itself, so callers can change it without the checks in
		/// InsertConversionAt and SetConversionId.
		/// </summary>
		public List<IUnitConversionBase> ConversionList
		{
			get
			{
				return _ConversionList;
			}
		}

		/// <summary>
		/// Returns the first conversion with that exact name, or null when there is none.
		/// </summary>
		public IUnitConversionBase GetConversion(string name)
		{
			int index = GetIndexByName(name);
			if (index >= 0)
				return _ConversionList[index];

			return null;
		}

		/// <summary>
		/// Loads the unit conversion interface library for the project, passing the parent object's
		/// GUID from the stub, or Guid.Empty when the stub is missing or has no parent. Success
		/// clears bLoadLibrary so later MetaObject assignments skip the load. Any exception is
		/// swallowed and leaves the flag set, so the next assignment retries.
		/// </summary>
		private void LoadLibrary()
		{
			if (_metaObject != null && bLoadLibrary == true)
			{
				try
				{
					Guid parentGuid = Guid.Empty;
					IMetaObjectStub metaObjStub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ObjectGuid);
					if (metaObjStub != null && metaObjStub.ParentObjectGuid != Guid.Empty)
						parentGuid = metaObjStub.ParentObjectGuid;

					Utilities.LoadUnitConversionInterfaceLibrary(_metaObject.ProjectHandle, parentGuid);
					bLoadLibrary = false;
				}
				catch
				{
					bLoadLibrary = true;
				}
			}
		}

		/// <summary>
		/// Same lookup as the name overload but by ConversionId; null when no conversion carries
		/// the id.
		/// </summary>
		public IUnitConversionBase GetConversion(int id)
		{
			int index = GetConversionIndexById(id);
			if (index >= 0)
				return _ConversionList[index];
			return null;
		}
		#endregion

		#region IUnitConversionObject Members
		/// <summary>
		/// Returns the index of a conversion by its id
		/// </summary>
		/// <param name="lId">Conversion ID</param>
		/// <returns>Index >= 0 when index found.</returns>
		private int GetConversionIndexById(int lId)
		{
			// FindIndex already yields -1 when nothing matches, so -1 means not found.
			int iCount = _ConversionList.FindIndex(delegate(IUnitConversionBase arg)
					{ return arg.ConversionId == lId; } );
			if (iCount >= 0)
				return iCount;
			return -1;
		}
		#endregion

		#region ILanguageModelProvider implementation
		/// <summary>
		/// No text model is produced here; the generated code comes from
		/// GetStructuredLanguageModel.
		/// </summary>
		public string GetLanguageModel()
		{
			return string.Empty;
		}
		#endregion

		#region IStructuredLanguageModelProvider implementation
		/// <summary>
		/// Requires a meta object and a builder, and returns null for an empty list, so no variable
		/// list, FBs or init program exist then. The steps run in this order: model shell, global
		/// variable list, function blocks, init program. The FB step must precede the init program,
		/// because it fills _assignmentValues and sets bCreateNewGuidForInit, which the init
		/// program reads.
		/// </summary>
		public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmbuilder)
		{
			if (_metaObject == null)
				throw new System.InvalidOperationException("This object does not belong to a meta object.");
			if (lmbuilder == null)
				throw new System.ArgumentNullException("lmbuilder");

			if (_ConversionList == null)
				return null;
			if (_ConversionList.Count == 0)
				return null;

			ILanguageModel langModel = CreateTheLanguageModel(lmbuilder);
			CreateConversionsGVL(ref lmbuilder, ref langModel);
			CreateTheConversionFBs(ref lmbuilder, ref langModel);
			CreateDataServerActivation(ref lmbuilder, ref langModel);
			return langModel;
		}
		#endregion

		/// <summary>
		/// Any exception from GetNextId is reported as exhausted conversion ids.
		/// </summary>
		private ushort NextId()
		{
			try
			{
				return GetNextId();
			}
			catch (Exception)
			{
				throw new System.InvalidOperationException("All conversion ids have been used up. To be able to add further conversions, please use a new conversion editor");
			}
		}

		/// <summary>
		/// Pre-increments the persisted counter and returns the new value, so a fresh object's
		/// first id is 1. For example, _lIdNext 4 becomes 5 and 5 is returned.
		/// </summary>
		public ushort GetNextId()
		{
			_lIdNext++;
			return _lIdNext;
		}

		/// <summary>
		/// Creates the empty model and ties it to the parent. If the parent's type is a PLC logic
		/// object, only plcLogicObjectGuid is set; if it is an application object, only
		/// applicationObjectGuid is set; with no parent, both stay empty. libraryId is filled only
		/// when the project is a library.
		/// </summary>
		private ILanguageModel CreateTheLanguageModel(ILanguageModelBuilder lmbuilder)
		{
			Guid applicationObjectGuid = Guid.Empty;
			Guid plcLogicObjectGuid = Guid.Empty;
			string libraryId = string.Empty;
			if (_metaObject.ParentObjectGuid != Guid.Empty)
			{
				IMetaObjectStub mostub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);

				if (typeof(IPlcLogicObject).IsAssignableFrom(mostub.ObjectType))
					plcLogicObjectGuid = mostub.ObjectGuid;
				else if (typeof(IApplicationObject).IsAssignableFrom(mostub.ObjectType))
					applicationObjectGuid = mostub.ObjectGuid;
			}
			IProject project = Core.SystemInstances.Engine.Projects.GetProjectByHandle(_metaObject.ProjectHandle);
			if (project.Library == true)
				libraryId = project.Id;

			ILanguageModel languageModel = lmbuilder.CreateLanguageModel(applicationObjectGuid, plcLogicObjectGuid, _metaObject.ObjectGuid, libraryId);

			return languageModel;
		}

		/// <summary>
		/// Declares a global variable list named after the meta object, with one variable per
		/// conversion whose type is the conversion's function block. For example, conversion "Temp"
		/// becomes "Temp : Temp_Impl". The type name has to match the FB name built in
		/// CreateSingleFB.
		/// </summary>
		private void CreateConversionsGVL(ref ILanguageModelBuilder lmbuilder, ref ILanguageModel langModel)
		{
			ILMGlobVarlist globalVarList = null;

			//Create global variable list
			globalVarList = lmbuilder.CreateGlobVarlist(_metaObject.Name, _metaObject.ObjectGuid);

			//Create variable definition statement
			ISequenceStatement globVarSeqStatement = lmbuilder.CreateSequenceStatement(null);

			foreach (IUnitConversionBase ucb in _ConversionList)
			{
				IMessage message = null;
				string datatype = ucb.ConversionName + ConversionFBNameExtension;
				ICompiledType ct = lmbuilder.CreateComplexType(datatype, out message);
				IVariableDeclarationStatement vardec = lmbuilder.CreateSimpleVariableDeclarationStatement(null, ucb.ConversionName, ct );
				globVarSeqStatement.AddStatement(vardec);
			}

			IVariableDeclarationListStatement varListStatement = null;
			// The declarations are wrapped in a DUT-flagged declaration list, which is then placed
			// in an outer sequence used as the list's interface.
			varListStatement = lmbuilder.CreateVariableDeclarationListStatement(null, VarFlag.DUT, globVarSeqStatement);
			// we need a sequence statement of the complete interface code
			ISequenceStatement2 varSeqStatement = lmbuilder.CreateSequenceStatement(null);
			varSeqStatement.AddStatement(varListStatement);

			globalVarList.Interface = varSeqStatement;
			// The list is marked to inhibit online change, as the generated FBs are.
			globalVarList.InhibitOnlineChange = true;
			globalVarList.ObjectGuid = _metaObject.ObjectGuid;

			langModel.AddGlobalVariableList(globalVarList);
		}
		
		/// <summary>
		/// Resets the shared activation list and the init-GUID flag, then builds three POUs per
		/// conversion: the FB and its Convert and Reverse methods, which are parented to the FB's
		/// GUID. The method bodies append variable names to _assignmentValues. If any conversion's
		/// FB GUID clashes with another unit conversion object, that conversion gets fresh GUIDs,
		/// and the init program gets one too.
		/// </summary>
		private void CreateTheConversionFBs(ref ILanguageModelBuilder lmbuilder, ref ILanguageModel langModel)
		{
			_assignmentValues.Clear();
			bCreateNewGuidForInit = false; 
			foreach (IUnitConversionBase ucb in _ConversionList)
			{
				
				//Check if the guids are already used in another Tool Conversion Object
				//Creation of guids is needed if the object is copy and paste
				bool bCreateNewGuidForConv = CheckIfNewGuidIsNeeded(ucb);
				
				if (bCreateNewGuidForConv == true)
				{
					//at least one conversion needs new guid, so create one guid to 
					//make sure there is only one new guid for the data server init program
					bCreateNewGuidForInit = true;
				}

				ILMPOU FB = CreateSingleFB(ucb, lmbuilder, bCreateNewGuidForConv);
				ILMPOU sub1 = CreateMethodConvert(ucb, lmbuilder, FB.POUGuid, bCreateNewGuidForConv);
				ILMPOU sub2 = CreateMethodReverse(ucb, lmbuilder, FB.POUGuid, bCreateNewGuidForConv);
				langModel.AddPou(FB);
				langModel.AddPou(sub1);
				langModel.AddPou(sub2);
			}
		}
		
		/// <summary>
		/// Only builds and adds the init program; whether it gets a new GUID depends on the flag
		/// left by CreateTheConversionFBs.
		/// </summary>
		private void CreateDataServerActivation(ref ILanguageModelBuilder lmbuilder, ref ILanguageModel langModel)
		{
			//bForceNewGuid indicates if at least one conversion FB needs a new guid
			//bForceNewGuid is only true when object is copy and paste
			
			bool bForceNewGuid = bCreateNewGuidForInit;
			ILMPOU program = CreateProgram(lmbuilder, bForceNewGuid);
			langModel.AddPou(program);
		}
		
		private ILMPOU CreateProgram(ILanguageModelBuilder lmbuilder, bool bCreateNewGuid)
		{
			if (_InitPrgGuid == Guid.Empty || bCreateNewGuid == true)
				_InitPrgGuid = Guid.NewGuid();
			
			string progname = "__" + _metaObject.Name + "_InitPrg";
			ILMPOU Program = lmbuilder.CreatePou(progname, _InitPrgGuid);
			
			IPOUDeclarationStatement progDecl = lmbuilder.CreatePOUDeclarationStatement(null, Operator.Program, progname);
			
			ISequenceStatement interfaceStatement = lmbuilder.CreateSequenceStatement(null);

			ILanguageModelBuilder3 lmb3 = (ILanguageModelBuilder3)lmbuilder;
			interfaceStatement.AddStatement(lmb3.CreatePragmaStatement2(null, "attribute 'call_after_global_init_slot' := '123456'"));
			int flags = 0x40000000;
			interfaceStatement.AddStatement(lmb3.CreatePragmaStatement2(null, "attribute '" + CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG + "' := '" + flags.ToString() + "'"));
			interfaceStatement.AddStatement(progDecl);
			Program.Interface = interfaceStatement;

			ISequenceStatement seqBody = lmbuilder.CreateSequenceStatement(null);
			CreatePrgInitBody(lmbuilder, ref seqBody);

			Program.Body = seqBody;
			Program.MessageGuid = _metaObject.ObjectGuid;

			return Program;
		}
		
		private void CreatePrgInitBody(ILanguageModelBuilder lmbuilder, ref ISequenceStatement seqBody)
		{
			ILanguageModelBuilder3 lmb3 = (ILanguageModelBuilder3)lmbuilder;
			ISequenceStatement2 seqMainBody = lmbuilder.CreateSequenceStatement(null);
			
			//Get compo access expression
			IExpression compoAcc = lmbuilder.CreateCompoAccessExpression(null, lmbuilder.CreateVariableExpression(null, Common.GVL_DATASERVERINTERN), lmbuilder.CreateVariableExpression(null, "g_Dataserver"));
			
			//Create pragma condition on g_Dataserver
			IExpression ie = (lmbuilder.DuplicateExprement(compoAcc)) as IExpression;
			IExpression condition = lmbuilder.CreatePragmaOperatorExpression(null, Operator.Unequal, lmbuilder.CreateDefinedExpression(null, lmbuilder.CreateVariableReference(null, compoAcc)), lmbuilder.CreateHasAttributeExpression(null, lmbuilder.CreateVariableReference(null, ie), "DataServerInstance"));
			
			//set implicitly by value true
			seqMainBody.AddStatement(lmb3.CreatePragmaStatement2(null, "implicit on"));

			//call BeginDataConfiguration(TRUE)
			ie = (lmbuilder.DuplicateExprement(compoAcc)) as IExpression;
			IExpression calleebegin = lmbuilder.CreateCompoAccessExpression(null, ie, lmbuilder.CreateVariableExpression(null, "BeginDataConfiguration"));
			List<IExpression> argumentbegin = new List<IExpression>();
			argumentbegin.Add(lmbuilder.CreateLiteralExpression(null, true));
			IStatement statementbegin = lmb3.CreateNonFormalCallStatement(null, calleebegin, null, null, argumentbegin, new List<IAssignmentExpression>());
			seqMainBody.AddStatement(statementbegin);
			
			//call all function to activate the variables		
			VariableExpressionCollector varDtUnitCollWOD = new VariableExpressionCollector(_assignmentValues);
			_assignmentValues.Clear();
			_assignmentValues.AddRange(varDtUnitCollWOD.DeleteDuplicates());
			foreach (string varToActivate in _assignmentValues)
			{
				// Spaces are removed before comparing and emitting. "rValue" is skipped because it
				// is the methods' input parameter, not a data server variable; for example,
				// "rValue " is also skipped once its space is removed.
				string varSave = varToActivate.Replace(" ","");
				if(!varSave.Equals("rValue"))
				{
					IExpression[] args = new IExpression[2];
					args[0] = lmbuilder.CreateOperatorExpression(null, Operator.AddressOf, lmbuilder.CreateLiteralExpression(null, varSave));
					args[1] = lmbuilder.CreateLiteralExpression(null, false);
					IExpression ie2 = lmbuilder.CreateCompoAccessExpression(null, lmbuilder.CreateVariableExpression(null, "VisuElems"), lmbuilder.CreateVariableExpression(null,"Visu_FctActivateDataServerVar"));
					seqMainBody.AddStatement(lmb3.CreateNonFormalCallStatement(null, ie2, null, null, args, new List<IAssignmentExpression>()));
				}
			}
			
			//call EndDataConfiguration()
			ie = (lmbuilder.DuplicateExprement(compoAcc)) as IExpression;
			IExpression calleeend = lmbuilder.CreateCompoAccessExpression(null, ie, lmbuilder.CreateVariableExpression(null, "EndDataConfiguration"));
			List<IExpression> argumentend = new List<IExpression>();
			IStatement statementend = lmb3.CreateNonFormalCallStatement(null, calleeend, null, null, argumentend, new List<IAssignmentExpression>());
			seqMainBody.AddStatement(statementend);
			
			seqMainBody.AddStatement(lmb3.CreatePragmaStatement2(null, "implicit off"));
			

			seqBody.AddStatement(lmbuilder.CreatePragmaIfStatement(null, condition, seqMainBody, null));
		}
		
		/// <summary>
		/// Declares "&lt;ConversionName&gt;_Impl" as a FUNCTION_BLOCK implementing
		/// UC.IUnitConversion, with an empty body; its behaviour lives in the Convert and Reverse
		/// methods. MessageGuid points at this object so compiler messages are reported here.
		/// </summary>
		private ILMPOU CreateSingleFB(IUnitConversionBase conversion, ILanguageModelBuilder lmbuilder, bool bCreateNewGuid)
		{
			ISequenceStatement seqInterfaceSingleFB = lmbuilder.CreateSequenceStatement(null);

			string LibName = conversion.ConversionName + ConversionFBNameExtension;
			// The GUID is written back into the conversion, so it is persisted and reused on the
			// next build unless a clash forces a new one.
			if (conversion.ConversionFBGuid == Guid.Empty || bCreateNewGuid == true)
				conversion.ConversionFBGuid = System.Guid.NewGuid();

			ILMPOU FUNCTION_BLOCK = lmbuilder.CreatePou(LibName, conversion.ConversionFBGuid);

			IPOUDeclarationStatement programTypeRef = lmbuilder.CreatePOUDeclarationStatement(null, Operator.FunctionBlock, LibName);
			
			IExpression implexpr = lmbuilder.ParseExpression("UC.IUnitConversion");
			List<IExpression> implements = new List<IExpression>(1);
			implements.Add(implexpr);
			programTypeRef.ImplementsList = implements;

			// we need a sequence statement of the complete interface code
			seqInterfaceSingleFB.AddStatement(programTypeRef);

			ISequenceStatement seqBody = lmbuilder.CreateSequenceStatement(null);

			FUNCTION_BLOCK.Body = seqBody;
			FUNCTION_BLOCK.Interface = seqInterfaceSingleFB;
			FUNCTION_BLOCK.MessageGuid = _metaObject.ObjectGuid;
			FUNCTION_BLOCK.InhibitOnlineChange = true;

			return FUNCTION_BLOCK;
		}
		
		/// <summary>
		/// Builds METHOD Convert as a child of the FB with VAR_INPUT rValue : REAL and VAR_OUTPUT
		/// Convert : REAL, reusing the persisted method GUID unless it is empty or forced. The body
		/// comes from CreateMethodBody in conversion mode, which also feeds the activation list.
		/// </summary>
		private ILMPOU CreateMethodConvert(IUnitConversionBase conversion, ILanguageModelBuilder lmbuilder, Guid POUGuid, bool bCreateNewGuid)
		{
			if (conversion.MethodConvertGuid == Guid.Empty || bCreateNewGuid == true)
				conversion.MethodConvertGuid = Guid.NewGuid();

			ILMPOU METHOD = lmbuilder.CreatePou("Convert", conversion.MethodConvertGuid);
			METHOD.ParentObjectGuid = POUGuid;

			IPOUDeclarationStatement programTypeRef = lmbuilder.CreatePOUDeclarationStatement(null, Operator.Method, "Convert");
			ISequenceStatement seqInterfaceMETHOD = lmbuilder.CreateSequenceStatement(null);
			seqInterfaceMETHOD.AddStatement(programTypeRef);
			//rValue as VAR_INPUT
			IVariableDeclarationStatement inputVar = lmbuilder.CreateSimpleVariableDeclarationStatement(null, "rValue",	lmbuilder.CreateSimpleType(TypeClass.Real));
			ISequenceStatement seqVarStatement = lmbuilder.CreateSequenceStatement(null);
			seqVarStatement.AddStatement(inputVar);
			IVariableDeclarationListStatement varListStatement = lmbuilder.CreateVariableDeclarationListStatement(null, VarFlag.Input, seqVarStatement);
			seqInterfaceMETHOD.AddStatement(varListStatement);
			//Convert as VAR_OUTPUT
			IVariableDeclarationStatement outputVar = lmbuilder.CreateSimpleVariableDeclarationStatement(null, "Convert",	lmbuilder.CreateSimpleType(TypeClass.Real));
			ISequenceStatement seqVarStatement2 = lmbuilder.CreateSequenceStatement(null);
			seqVarStatement2.AddStatement(outputVar);
			IVariableDeclarationListStatement varListStatement2 = lmbuilder.CreateVariableDeclarationListStatement(null, VarFlag.Output, seqVarStatement2);
			seqInterfaceMETHOD.AddStatement(varListStatement2);
			METHOD.Interface = seqInterfaceMETHOD;

			ISequenceStatement seqBody = lmbuilder.CreateSequenceStatement(null);
			CreateMethodBody(conversion, lmbuilder, true, ref seqBody);

			METHOD.Body = seqBody;
			METHOD.MessageGuid = _metaObject.ObjectGuid;
			return METHOD;
		}
		/// <summary>
		/// Mirror of CreateMethodConvert for METHOD Reverse, with output Reverse : REAL; the body
		/// is built in reverse mode.
		/// </summary>
		private ILMPOU CreateMethodReverse(IUnitConversionBase conversion, ILanguageModelBuilder lmbuilder, Guid POUGuid, bool bCreateNewGuid)
		{
			if (conversion.MethodReverseGuid == Guid.Empty || bCreateNewGuid == true)
				conversion.MethodReverseGuid = Guid.NewGuid();

			ILMPOU METHOD = lmbuilder.CreatePou("Reverse", conversion.MethodReverseGuid);
			METHOD.ParentObjectGuid = POUGuid;

			IPOUDeclarationStatement programTypeRef = lmbuilder.CreatePOUDeclarationStatement(null, Operator.Method, "Reverse");
			ISequenceStatement seqInterfaceMETHOD = lmbuilder.CreateSequenceStatement(null);
			seqInterfaceMETHOD.AddStatement(programTypeRef);
			//rValue as VAR_INPUT
			IVariableDeclarationStatement inputVar = lmbuilder.CreateSimpleVariableDeclarationStatement(null, "rValue", lmbuilder.CreateSimpleType(TypeClass.Real));
			ISequenceStatement seqVarStatement = lmbuilder.CreateSequenceStatement(null);
			seqVarStatement.AddStatement(inputVar);
			IVariableDeclarationListStatement varListStatement = lmbuilder.CreateVariableDeclarationListStatement(null, VarFlag.Input, seqVarStatement);
			seqInterfaceMETHOD.AddStatement(varListStatement);
			//Reverse as VAR_OUTPUT
			IVariableDeclarationStatement outputVar = lmbuilder.CreateSimpleVariableDeclarationStatement(null, "Reverse", lmbuilder.CreateSimpleType(TypeClass.Real));
			ISequenceStatement seqVarStatement2 = lmbuilder.CreateSequenceStatement(null);
			seqVarStatement2.AddStatement(outputVar);
			IVariableDeclarationListStatement varListStatement2 = lmbuilder.CreateVariableDeclarationListStatement(null, VarFlag.Output, seqVarStatement2);
			seqInterfaceMETHOD.AddStatement(varListStatement2);
			METHOD.Interface = seqInterfaceMETHOD;

			ISequenceStatement seqBody = lmbuilder.CreateSequenceStatement(null);
			CreateMethodBody(conversion, lmbuilder, false, ref seqBody);

			METHOD.Body = seqBody;
			METHOD.MessageGuid = _metaObject.ObjectGuid;
			return METHOD;
		}
		/// <summary>
		/// Produces "Convert := &lt;expr&gt;", where the conversion type builds the expression text
		/// around "rValue" and the builder parses it. Variable names the type reports are run
		/// through VariableExpressionCollector, and the results are added to _assignmentValues for
		/// the init program. The type's message is returned through the out parameter.
		/// </summary>
		private IExpressionStatement CreateConversion(ILanguageModelBuilder lmbuilder, IUnitConversionBase conversion, IConversionTypeGeneratesSTCode ConvType, out IMessage message)
		{
			IExpression leftside = lmbuilder.CreateVariableExpression(null, "Convert");
			message = null;
			List<string> lsVar = new List<string>();
			string strConv = ConvType.GetConversionExpression("rValue", conversion, _metaObject.ProjectHandle, _metaObject.ObjectGuid, out message, out lsVar);
			IExpression rightside = lmbuilder.ParseExpression(strConv);
	  	IExpressionStatement assignment = lmbuilder.CreateAssignmentStatement(null, leftside, rightside);
			if (lsVar != null)
			{
				VariableExpressionCollector VarColl = new VariableExpressionCollector(lsVar);
				VarColl.Collect();
				_assignmentValues.AddRange(VarColl.CollectedExpressions);
			}
			return assignment;
  		}
		/// <summary>
		/// Like CreateConversion but assigns to Reverse using the type's revert expression; no
		/// variable names are collected on this side.
		/// </summary>
		private IExpressionStatement CreateReverse(ILanguageModelBuilder lmbuilder, IUnitConversionBase conversion, IConversionTypeGeneratesSTCode ConvType, out IMessage message)
		{
			IExpression leftside = lmbuilder.CreateVariableExpression(null, "Reverse");
			message = null;
			string strConv = ConvType.GetRevertExpression("rValue", conversion, _metaObject.ProjectHandle, _metaObject.ObjectGuid, out message);
			IExpression rightside = lmbuilder.ParseExpression(strConv);
			return lmbuilder.CreateAssignmentStatement(null, leftside, rightside);
		}
		/// <summary>
		/// Pass-through assignment "Convert := rValue", used as the ELSE branch when a variable or
		/// language condition is false.
		/// </summary>
		private IExpressionStatement ReturnJustValueAsConvert(ILanguageModelBuilder lmbuilder)
		{
			IExpression leftside = lmbuilder.CreateVariableExpression(null, "Convert");
			IExpression rightside = lmbuilder.CreateVariableExpression(null, "rValue");
			return lmbuilder.CreateAssignmentStatement(null, leftside, rightside);
		}
		/// <summary>
		/// Pass-through "Reverse := rValue" for the ELSE branch of the Reverse method.
		/// </summary>
		private IExpressionStatement ReturnJustValueAsReverse(ILanguageModelBuilder lmbuilder)
		{
			IExpression leftside = lmbuilder.CreateVariableExpression(null, "Reverse");
			IExpression rightside = lmbuilder.CreateVariableExpression(null, "rValue");
			return lmbuilder.CreateAssignmentStatement(null, leftside, rightside);
		}
		
		/// <summary>
		/// Decides whether a conversion's GUIDs must be renewed, as after a copy and paste. The
		/// check runs only when the conversion already has a Convert method GUID. It looks for
		/// another unit conversion object that holds a conversion with the same FB GUID. With no
		/// parent it scans every object in the project; otherwise it scans only the parent's direct
		/// children. It returns true on the first match.
		/// </summary>
		private bool CheckIfNewGuidIsNeeded(IUnitConversionBase conversion)
		{
			bool bCreate = false;
			if (conversion.MethodConvertGuid != Guid.Empty)
			{
				
				if (_metaObject.ParentObjectGuid == Guid.Empty)
				{
					Guid[] guids = Core.SystemInstances.ObjectMgr.GetAllObjects(_metaObject.ProjectHandle);
					foreach (Guid guid in guids)
					{
						//First get the meta object stub because some object throws an exception if we request the object directly
						IMetaObjectStub mos = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, guid);
						//Skip this object itself
						if (mos.ObjectGuid == _metaObject.ObjectGuid)
							continue;
						//Only check the unit conversion object
						if (!typeof(IUnitConversionObject).IsAssignableFrom(mos.ObjectType))
							continue;

						//Request meta object
						IMetaObject metaObject = Core.SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, guid);
						// Objects whose loaded instance does not expose IUnitConversionObject are
						// skipped.
						IUnitConversionObject ucoLoaded = metaObject.Object as IUnitConversionObject;
						if (ucoLoaded == null)
							continue;

						if (ucoLoaded.ConversionList.Count > 0)
						{
							foreach (IUnitConversionBase conv in ucoLoaded.ConversionList)
							{
								if (conv.ConversionFBGuid == conversion.ConversionFBGuid)
								{
									bCreate = true;
									return bCreate;
								}
							}
						}
					}
				}
				else
				{
					IMetaObjectStub parentObject = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
					Guid[] childGuids = parentObject.SubObjectGuids;
					foreach (Guid AllGuid in childGuids)
					{
						IMetaObjectStub childObject = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, AllGuid);
						//Skip this object itself
						if (childObject.ObjectGuid == _metaObject.ObjectGuid)
							continue;
						//Only check the unit conversion object
						if (!typeof(IUnitConversionObject).IsAssignableFrom(childObject.ObjectType))
							continue;

						//Request meta object
						IMetaObject metaObject = Core.SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, AllGuid);
						IUnitConversionObject ucoLoaded = metaObject.Object as IUnitConversionObject;
						if (ucoLoaded == null)
							continue;

						if (ucoLoaded.ConversionList.Count > 0)
						{
							foreach (IUnitConversionBase conv in ucoLoaded.ConversionList)
							{
								if (conv.ConversionFBGuid == conversion.ConversionFBGuid)
								{
									bCreate = true;
									return bCreate;
								}
							}
						}
					}
				}
			}
			return bCreate;
		}
		
		/// <summary>
		/// Appends the body of Convert (bForConversion true) or Reverse (false), choosing a path by
		/// the type's interfaces. Types with condition settings supply whole ST bodies. Types that
		/// generate ST expressions are wrapped according to ConversionCondition: none, by variable,
		/// or by language. Any other type leaves the body empty. Compiler warnings are attached as
		/// empty statements that carry a message at an encoded position.
		/// </summary>
		private void CreateMethodBody(IUnitConversionBase conversion, ILanguageModelBuilder lmbuilder, bool bForConversion, ref ISequenceStatement seqBody)
		{
			IMessage autoErrorText = null;
			// Checked first, so a type implementing both interfaces always takes the whole-body
			// path.
			if (conversion.ConversionType is IConversionTypeUsesConditionSetting)
			{
				IConversionTypeUsesConditionSetting ConvType = conversion.ConversionType as IConversionTypeUsesConditionSetting;
				string strCode = null;
				IMessage[] cnsbcmessage = null;
				bool bLanguageCondition = false;
				if (conversion.ConversionCondition == ConversionCondition.ConditionByLanguage)
					bLanguageCondition = true;
				if (bForConversion == true)
				{
					List<string> lsVar = new List<string>();
					strCode = ConvType.GetConversionMethodBody("rValue", "Convert", conversion, _metaObject.Name, _metaObject.ProjectHandle, _metaObject.ObjectGuid, out cnsbcmessage, out lsVar);
					if (lsVar != null)
					{
						VariableExpressionCollector VarColl = new VariableExpressionCollector(lsVar);
						VarColl.Collect();
						_assignmentValues.AddRange(VarColl.CollectedExpressions);
					}
				}
				else
					strCode = ConvType.GetRevertMethodBody("rValue", "Reverse", conversion, _metaObject.Name, _metaObject.ProjectHandle, _metaObject.ObjectGuid, out cnsbcmessage);
				if (bLanguageCondition == true)
				{
					IExpression VisuElemCURRENTLANGUAGE = lmbuilder.CreateCompoAccessExpression(null, lmbuilder.CreateVariableExpression(null, "VisuElems"), lmbuilder.CreateVariableExpression(null, "CURRENTLANGUAGE"));
					IDefinedExpression visustudiocheck = lmbuilder.CreateDefinedExpression(null, lmbuilder.CreateVariableReference(null, VisuElemCURRENTLANGUAGE));

					UnitConversionPosition errorPosAutoLang = new UnitConversionPosition();
					errorPosAutoLang.SetConditionSettingPos(conversion.ConversionId, 1);
					IMessage langMessage = new UnitConversionMessage(Strings.Error_language, Severity.Warning, _metaObject.ObjectGuid, this._metaObject.ProjectHandle, errorPosAutoLang.Position);
					IStatement emptyStmt1 = lmbuilder.CreateEmptyStatement(null);
					IExprementPosition exprPos1 = lmbuilder.CreateExprementPosition(langMessage.Position);
					lmbuilder.CreateCompilerMessage(exprPos1, emptyStmt1, langMessage.Text, langMessage.Severity, ShowAttribute.OnlineExpression);
					IStatement[] ifTrue = { emptyStmt1 };
					List<IStatement> nList = new List<IStatement>(ifTrue);
					// The array is reused: the first sequence keeps the warning statement, then
					// slot 0 is replaced with the parsed snippet. A new List is built from the
					// array for the second sequence.
					ISequenceStatement ifTrueSeq = lmbuilder.CreateSequenceStatement(exprPos1, nList);
					ifTrue[0] = lmbuilder.ParseSTSnippet(strCode);
					nList = new List<IStatement>(ifTrue);
					ISequenceStatement ifFalseSeq = lmbuilder.CreateSequenceStatement(null, nList);
					// When VisuElems.CURRENTLANGUAGE is defined, the parsed body is compiled;
					// otherwise only the Error_language warning is.
					seqBody.AddStatement(lmbuilder.CreatePragmaIfStatement(null, visustudiocheck, ifFalseSeq, ifTrueSeq));  // Create language condition
				}
				else
				{
					ISequenceStatement2 seq2 = lmbuilder.ParseSTSnippet(strCode);
					seqBody.AddStatement(seq2);
				}
				if (cnsbcmessage != null)
				{
					foreach (IMessage m in cnsbcmessage)
					{
						// Messages are emitted in order until the first null entry; anything after
						// a null is ignored.
						if (m == null)
							break;
						IStatement emptyStmt = lmbuilder.CreateEmptyStatement(null);
						IExprementPosition exprPos = lmbuilder.CreateExprementPosition(m.Position);
						lmbuilder.CreateCompilerMessage(exprPos, emptyStmt, m.Text, m.Severity, ShowAttribute.OnlineExpression);
						seqBody.AddStatement(emptyStmt);
					}
				}
			}
			else if (conversion.ConversionType is IConversionTypeGeneratesSTCode)
			{
				IConversionTypeGeneratesSTCode ConvType = conversion.ConversionType as IConversionTypeGeneratesSTCode;
				if (conversion.ConversionCondition == ConversionCondition.ConditionNone)
				{
					if (bForConversion == true)
						seqBody.AddStatement(CreateConversion(lmbuilder, conversion, ConvType, out autoErrorText));
					else
						seqBody.AddStatement(CreateReverse(lmbuilder, conversion, ConvType, out autoErrorText));
				}
				else if (conversion.ConversionCondition == ConversionCondition.ConditionByVariable)
				{
					// The condition is expected as two sides around an equality. The first '=' is
					// removed before splitting on '='. For example, "a==b" becomes "a=b" and
					// splits into "a" and "b", while "a=b" becomes "ab", gives one part, and takes
					// the warning branch.
					string stCondition = conversion.ConditionValue;
					if (string.IsNullOrEmpty(stCondition) == false)
					{
						//Check if the Setting Value is right
						//Check Error only if left or right side from "=" is empty
						int iIndexAssignment = stCondition.IndexOf('=');
						//Remove "=" so " = " can be found
						if (iIndexAssignment >= 0)
							stCondition = stCondition.Remove(iIndexAssignment,1);
						string[] stConditionSplit = stCondition.Split('=');
						// The setting is invalid when the split does not give exactly two parts,
						// or when either part is empty.
						if(stConditionSplit.Length == 2 && (string.IsNullOrEmpty(stConditionSplit[0]) || string.IsNullOrEmpty(stConditionSplit[1])) || stConditionSplit.Length != 2)
						{
							// Chooses which side the warning points at: 2 when the remaining '='
							// is the last character, otherwise 1. For example, "a==" reduces to
							// "a=", the index equals Length-1, and the result is 2; "==b" reduces
							// to "=b" and gives 1.
							int iErrorPointer = 1;
							int iIndexCurrentCondition = stCondition.IndexOf('=');
							if(iIndexCurrentCondition == 0)
								iErrorPointer = 1;
							else if (iIndexCurrentCondition == stCondition.Length-1)
								iErrorPointer = 2;
							// With an invalid condition, the conversion is still emitted
							// unconditionally. The warning is added only in Convert, so it appears
							// once per conversion rather than twice.
							if (bForConversion == true)
								seqBody.AddStatement(CreateConversion(lmbuilder, conversion, ConvType, out autoErrorText));
							else
								seqBody.AddStatement(CreateReverse(lmbuilder, conversion, ConvType, out autoErrorText));
							if(bForConversion == true)
							{
								UnitConversionPosition errorPos = new UnitConversionPosition();
								errorPos.SetConditionSettingPos(conversion.ConversionId, iErrorPointer);
								IMessage conditionMessage = new UnitConversionMessage (Strings.ConditionVal, Severity.Warning, _metaObject.ObjectGuid, this._metaObject.ProjectHandle, errorPos.Position);
								IStatement emptyStmt1 = lmbuilder.CreateEmptyStatement(null);
								IExprementPosition exprPos1 = lmbuilder.CreateExprementPosition(conditionMessage.Position);
								lmbuilder.CreateCompilerMessage(exprPos1, emptyStmt1, conditionMessage.Text, conditionMessage.Severity, ShowAttribute.OnlineExpression);

								seqBody.AddStatement(emptyStmt1);
							}

						}
						else
						{
							UnitConversionPosition errorPosL = new UnitConversionPosition();
							errorPosL.SetConditionSettingPos(conversion.ConversionId, 1);
							UnitConversionPosition errorPosR = new UnitConversionPosition();
							errorPosR.SetConditionSettingPos(conversion.ConversionId, 2);
							string currentVar = string.Format("{{p {0}}}({1}) = {{p {2}}}({3})", new object[]{ errorPosL.Position, stConditionSplit[0], errorPosR.Position, stConditionSplit[1]});
							IExpression LeftExpressions = lmbuilder.ParseExpression(currentVar);
							// Both condition sides go through the collector, so their variables
							// are activated by the init program; this happens for both Convert and
							// Reverse.
							VariableExpressionCollector VarColl = new VariableExpressionCollector(new List<string>{stConditionSplit[0], stConditionSplit[1]});
							VarColl.Collect();
							_assignmentValues.AddRange(VarColl.CollectedExpressions);
							ISequenceStatement ifTrueS = lmbuilder.CreateSequenceStatement(null);
							if(bForConversion == true)
								ifTrueS.AddStatement(CreateConversion(lmbuilder, conversion, ConvType, out autoErrorText));
							else
								ifTrueS.AddStatement(CreateReverse(lmbuilder, conversion, ConvType, out autoErrorText));
							ISequenceStatement ifFalseS = lmbuilder.CreateSequenceStatement(null);
							if(bForConversion == true)
								ifFalseS.AddStatement(ReturnJustValueAsConvert(lmbuilder));
							else
								ifFalseS.AddStatement(ReturnJustValueAsReverse(lmbuilder));
							// Generates "IF left = right THEN conversion ELSE pass-through
							// END_IF".
							IIfStatement ifStatement = lmbuilder.CreateIfStatement(null, LeftExpressions,ifTrueS, ifFalseS);
							seqBody.AddStatement(ifStatement);
						}
					}
					else
					{
						// An empty condition value also falls back to the unconditional
						// conversion, with a warning pointing at side 1, in Convert only.
						if (bForConversion == true)
							seqBody.AddStatement(CreateConversion(lmbuilder, conversion, ConvType, out autoErrorText));
						else
							seqBody.AddStatement(CreateReverse(lmbuilder, conversion, ConvType, out autoErrorText));
						if(bForConversion == true)
						{
							UnitConversionPosition errorPos = new UnitConversionPosition();
							errorPos.SetConditionSettingPos(conversion.ConversionId, 1);
							IMessage conditionMessage = new UnitConversionMessage (Strings.ConditionVal, Severity.Warning, _metaObject.ObjectGuid, this._metaObject.ProjectHandle, errorPos.Position);
							IStatement emptyStmt1 = lmbuilder.CreateEmptyStatement(null);
							IExprementPosition exprPos1 = lmbuilder.CreateExprementPosition(conditionMessage.Position);
							lmbuilder.CreateCompilerMessage(exprPos1, emptyStmt1, conditionMessage.Text, conditionMessage.Severity, ShowAttribute.OnlineExpression);

							seqBody.AddStatement(emptyStmt1);
						}
					}
				}
				else if (conversion.ConversionCondition == ConversionCondition.ConditionByLanguage)
				{
					// Requires a value that still has characters after trimming commas and
					// semicolons from both ends. For example, ",;" takes the else branch with a
					// warning.
					string stCondition = conversion.ConditionValue;
					if (string.IsNullOrEmpty(stCondition) == false && stCondition.Trim(',', ';').Length > 0)
					{
						char[] delimiters = { ',', ';' };
						// Splits on ',' and ';' and drops empty entries. For example, "de, en;"
						// gives "de" and " en", and each entry is trimmed when the comparison is
						// built.
						string[] conditions = stCondition.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
						string CONDITION = null;
						foreach (string conditionText in conditions)
						{
							string countCondition = new string(conditionText.ToCharArray());
							CONDITION += "VisuElems.CURRENTLANGUAGE = '" + countCondition.Trim() + "' OR ";
						}
						// Cuts the trailing "OR " from the chain, leaving
						// "VisuElems.CURRENTLANGUAGE = 'de' OR VisuElems.CURRENTLANGUAGE = 'en' "
						// to be parsed.
						CONDITION = CONDITION.Remove(CONDITION.Length - 3);
						IExpression conditionExpr = lmbuilder.ParseExpression(CONDITION);
						ISequenceStatement ifTrueS = lmbuilder.CreateSequenceStatement(null);
						if (bForConversion == true)
							ifTrueS.AddStatement(CreateConversion(lmbuilder, conversion, ConvType, out autoErrorText));
						else
							ifTrueS.AddStatement(CreateReverse(lmbuilder, conversion, ConvType, out autoErrorText));
						ISequenceStatement ifFalseS = lmbuilder.CreateSequenceStatement(null);
						if (bForConversion == true)
							ifFalseS.AddStatement(ReturnJustValueAsConvert(lmbuilder));
						else
							ifFalseS.AddStatement(ReturnJustValueAsReverse(lmbuilder));
						IIfStatement ifStatement = lmbuilder.CreateIfStatement(null, conditionExpr, ifTrueS, ifFalseS);

						IExpression VisuElemCURRENTLANGUAGE2 = lmbuilder.CreateCompoAccessExpression(null, lmbuilder.CreateVariableExpression(null, "VisuElems"), lmbuilder.CreateVariableExpression(null, "CURRENTLANGUAGE"));
						IDefinedExpression visustudiocheck2 = lmbuilder.CreateDefinedExpression(null, lmbuilder.CreateVariableReference(null, VisuElemCURRENTLANGUAGE2));

						UnitConversionPosition errorPosAutoLang = new UnitConversionPosition();
						errorPosAutoLang.SetConditionSettingPos(conversion.ConversionId, 1);
						IMessage langMessage = new UnitConversionMessage(Strings.Error_language, Severity.Warning, _metaObject.ObjectGuid, this._metaObject.ProjectHandle, errorPosAutoLang.Position);
						IStatement emptyStmt1 = lmbuilder.CreateEmptyStatement(null);
						IExprementPosition exprPos1 = lmbuilder.CreateExprementPosition(langMessage.Position);
						lmbuilder.CreateCompilerMessage(exprPos1, emptyStmt1, langMessage.Text, langMessage.Severity, ShowAttribute.OnlineExpression);
						IStatement[] ifTrue = { emptyStmt1 };
						List<IStatement> nList = new List<IStatement>(ifTrue);
						ISequenceStatement ifTrueSeq = lmbuilder.CreateSequenceStatement(exprPos1, nList);
						ifTrue[0] = ifStatement;
						nList = new List<IStatement>(ifTrue);
						ISequenceStatement ifFalseSeq = lmbuilder.CreateSequenceStatement(null, nList);
						// When VisuElems.CURRENTLANGUAGE is defined, the language IF is compiled;
						// otherwise only the Error_language warning is, so the method then has no
						// assignment.
						seqBody.AddStatement(lmbuilder.CreatePragmaIfStatement(null, visustudiocheck2, ifFalseSeq, ifTrueSeq));
					}
					else
					{
						// The warning statement is added right away, because autoErrorText is
						// overwritten by the out argument of the conversion call that follows.
						if (bForConversion == true)
						{
							UnitConversionPosition errorPos = new UnitConversionPosition();
							errorPos.SetConditionSettingPos(conversion.ConversionId, 1);
							autoErrorText = new UnitConversionMessage(Strings.ConditionVal, Severity.Warning, _metaObject.ObjectGuid, this._metaObject.ProjectHandle, errorPos.Position);
							IStatement emptyStmt1 = lmbuilder.CreateEmptyStatement(null);
							IExprementPosition exprPos1 = lmbuilder.CreateExprementPosition(autoErrorText.Position);
							lmbuilder.CreateCompilerMessage(exprPos1, emptyStmt1, autoErrorText.Text, autoErrorText.Severity, ShowAttribute.OnlineExpression);

							seqBody.AddStatement(emptyStmt1);
						}

						if (bForConversion == true)
							seqBody.AddStatement(CreateConversion(lmbuilder, conversion, ConvType, out autoErrorText));
						else
							seqBody.AddStatement(CreateReverse(lmbuilder, conversion, ConvType, out autoErrorText));
					}
				}
			}
			{
				{
					// Attaches the message last returned through autoErrorText, normally the
					// conversion type's own message, after the body; when it is null, nothing is
					// added.
					if (autoErrorText != null)
					{
						IStatement emptyStmt = lmbuilder.CreateEmptyStatement(null);
						IExprementPosition exprPos = lmbuilder.CreateExprementPosition(autoErrorText.Position);
						lmbuilder.CreateCompilerMessage(exprPos, emptyStmt, autoErrorText.Text, autoErrorText.Severity, ShowAttribute.OnlineExpression);
						seqBody.AddStatement(emptyStmt);
					}
				}
			}
		}
		
		/// <summary>
		/// Check if the given identifier is valid
		/// </summary>
		public static bool CheckIdentifier(string stText)
		{
			// Runs the language model scanner over the text and reports success when matching an
			// identifier token gives a positive result.
			IScanner scanner = Core.SystemInstances.LanguageModelMgr.CreateScanner(stText, true, true, true, true);
			IToken tok;
			int scanResult = scanner.Match(TokenType.Identifier, true, out tok);
			return (scanResult > 0);
		}
		
		/// <summary>
		/// Same as FindIndex on the name; -1 when no conversion has that name.
		/// </summary>
		private int GetIndexByName(string name)
		{
			int iCount = _ConversionList.FindIndex(delegate(IUnitConversionBase arg)
				{ return arg.ConversionName == name; });
			if (iCount >= 0)
				return iCount;
			return -1;
		}

		/// <summary>
		/// Persisted as "ConversionList" and duplicated as an exclusive child. Conversion ids,
		/// names and generated GUIDs all live in its entries.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.ExclusiveChild),
			DefaultSerialization("ConversionList"),
			StorageVersion("3.5.4.0")]
		private List<IUnitConversionBase> _ConversionList = new List<IUnitConversionBase>();
		/// <summary>
		/// Persisted as "Id"; holds the last id handed out by GetNextId.
		/// </summary>
		[DefaultSerialization("Id"),
			DefaultDuplication(DuplicationMethod.ExclusiveChild),
			StorageVersion("3.5.4.0")]
		private ushort _lIdNext;
		/// <summary>
		/// Init GUID is necessary for data server program
		/// </summary>
		[DefaultSerialization("InitPrgGuid"),
			DefaultDuplication(DuplicationMethod.Reference),
			StorageVersion("3.5.4.0")]
		private Guid _InitPrgGuid;
		/// <summary>
		/// Set through MetaObject; model generation throws while it is null, and most generation
		/// steps read its name, GUIDs and project handle.
		/// </summary>
		private IMetaObject _metaObject = null;
		private LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();
		/// <summary>
		/// True until LoadLibrary succeeds; a failed load leaves it true so the load is retried on
		/// the next MetaObject assignment.
		/// </summary>
		private bool bLoadLibrary = true;
		/// <summary>
		/// Suffix appended to a conversion name to form the FB type name, shared by the variable
		/// list declarations and CreateSingleFB.
		/// </summary>
		private const string ConversionFBNameExtension = "_Impl";
		/// <summary>
		/// Variable names gathered while method bodies are built and consumed by the init program.
		/// It is cleared at the start of each FB pass and has no serialization attribute.
		/// </summary>
		private readonly List<string> _assignmentValues = new List<string>();
		/// <summary>
		/// Set during the FB pass when any conversion got new GUIDs, and read afterwards by
		/// CreateDataServerActivation to renew the init program GUID.
		/// </summary>
		private bool bCreateNewGuidForInit;
	}
}
