using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;


namespace PELTELOR.ElreVia.RecipeManObject
{
	#region RecipeDefinitionObject
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{6B3DFB6A-1865-4356-A39B-1FE0EF89651C}")]
	public class RecipeDefinitionObject : GenericObject2, IRecipeDefinitionObject2, IObject, IGenericObject, ILanguageModelProviderWithDependencies, IFindReplace, IUpdateableGuids
	{
		#region Suffix and Pou
		internal static readonly Guid GUID_POUNAMESPACE = new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");
		#endregion Suffix and Pou

		#region Recipe Method guids and names
		private class RecipeMethodsEntryProvider : ILanguageModelGuidEntryProvider
		{
			public string[] EntryNames
			{
				get
				{
					return (new string[] 
                    { 
                        Methods.FillDescription, 
                        Methods.Name, 
                        Methods.Read, 
                        Methods.UpdateFromDescription, 
                        Methods.Write, 
                        Methods.ValuesInit, 
                        Methods.PrvFillDataserverStructures,
                        Methods.DataServerAwarenessPrgNameWithNewGuid,
                        Methods.NameSet,
                    });
				}
			}
		}
		#endregion Recipe Method guids and names

		#region Methods and Properties of the Recipe Definition
		#region IMetaObject
		private IMetaObject _metaObject = null;
		#endregion IMetaObject

		#region Unique Id Generator String
		/// <summary>
		/// The Id Generator of the Recipe Definition.
		/// </summary>
		[DefaultSerialization("UniqueIdGenerator")]
		[DefaultDuplication(DuplicationMethod.Ignore)]
		[StorageVersion("3.3.0.0")]
		private string UniqueIdGeneratorString 
		{
			get 
			{
				return _idGen.StoreToString();
			}

			set 
			{
				_idGen.RestoreFromString(value);
			}
		}

		LocalUniqueIdGenerator _idGen = new LocalUniqueIdGenerator();
		#endregion Unique Id Generator String

		#region _recipes as IRecipeList
		[DefaultSerialization("Recipes")]
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.CopyOnDuplicate)]
		RecipeList _recipes = new RecipeList();
		#endregion _recipes as IRecipeList

		#region _recipeVariables as RecipeVariableList
		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.CopyOnDuplicate)]
		[DefaultSerialization("RecipeVariables")]
		RecipeVariableList _recipeVariables = new RecipeVariableList();
		#endregion

		#region _lmGuids 
		[DefaultSerialization("LMGuids")]
		[DefaultDuplication(DuplicationMethod.CopyOnDuplicate)]
		[StorageVersion("3.3.0.0")]
		LanguageModelGuidHelper _lmGuids = new LanguageModelGuidHelper( new RecipeMethodsEntryProvider());
		#endregion _lmGuids

		#region IRecipeDefinitionObject3
		public RecipeDefinitionObject()
		{
			_recipes.ParentObject = this;
			_recipeVariables.ParentObject = this;

			// Events fuer das Umbenennen der Variablen
			_recipes.AttachToVariableList(_recipeVariables);
		}

		public IRecipe CreateRecipe(string stName)
		{
			if (stName == null)
			{
				throw new ArgumentNullException("stName");
			}
			IRecipe recipe = new Recipe(stName, _recipeVariables, _idGen.GetNext(true));
			return recipe;
		}

		public IRecipeVariable CreateVariable()
		{
            RecipeVariable ret = new RecipeVariable(_idGen.GetNext(true));
            ret.DefinitionObjectGuid = this.MetaObject.ObjectGuid;
            return ret;
		}

		public IRecipeList Recipes
		{
			get
			{
				return _recipes;
			}
		}

		public IRecipeVariableList Variables
		{
			get
			{
                return _recipeVariables;
			}
		}

		public ISourcePositionHelper SourcePositionHelper
		{
			get
			{
				return new SourcePositionHelperImpl(this);
			}
		}
		#endregion IRecipeDefinitionObject3

		#region IObject
		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			return Common.CheckRelationShipRecipeDefinition(parentObject, childObjects);
		}

		public bool CanRename
		{
			get
			{
				return true;
			}
		}

		public bool AcceptsChildObject(Type childObjectType)
		{
			return false;
		}

		public Guid Namespace
		{
			get
			{
				return GUID_POUNAMESPACE;
			}
		}

		public void HandleRenamed()
		{
		}

        public string GetPositionText(long nPosition)
        {
            var helper = new SourcePositionTool(nPosition);
            return helper.GetPositionText(this);
        }

        public IMetaObject MetaObject
        {
            get
            {
                return _metaObject;
            }
            set
            {
                _metaObject = value;
                if (MetaObject != null)
                {
                    foreach (RecipeVariable variable in _recipeVariables)
                    {
                        variable.DefinitionObjectGuid = MetaObject.ObjectGuid;
                    }
                }
            }
        }

        public bool CheckName(string stName)
        {
            if (!Common.IsValidIdentifier(stName))
            {
                return false;
            }
            if (stName.ToUpperInvariant() == "RECIPEDEFINITION" ||
                stName.ToUpperInvariant() == "RECIPEMANAGER" ||
                stName.ToUpperInvariant() == "RECIPEDESCRIPTION")
            {
                return false;
            }
            return true;
        }

        public IEmbeddedObject[] EmbeddedObjects
        {
            get
            {
                return null;
            }
        }
		#endregion IObject

		#region IUniqueIdGeneratorHost
		public IUniqueIdGenerator UniqueIdGenerator
		{
			get
			{
				return _idGen;
			}
		}
		#endregion IUniqueIdGeneratorHost

		#region IFindReplace
		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
            long basePosition;
            short pseudoPosition;
            PositionHelper.SplitPosition(nPosition, out basePosition, out pseudoPosition);

            var helper = new SourcePositionTool(basePosition);
            var text = helper.GetContent(this);

			if (text == null || text.Length == 0) return string.Empty;

			if (nLength == 0) 
			{
				if (bWord)
				{
                    int pos_start = TextUtilities.FindWordStart(text, pseudoPosition, null);
					int pos_end = TextUtilities.FindWordEnd(text, pseudoPosition, null);

					nPosition = PositionHelper.CombinePosition(basePosition, (short) pos_start);
					nLength = pos_end - pos_start;

					Debug.Assert(text.Length>pos_start && (pos_start+nLength)<=text.Length);
					return text.Substring(pos_start, nLength);
				}
				else
				{
					return text;
				}
			}
			else
			{
				Debug.Assert(text.Length>pseudoPosition && (pseudoPosition+nLength)<=text.Length);
                return text.Substring((int) pseudoPosition, nLength);
			}
		}
		#endregion

		#region ILanguageModelProvider
		public bool AcceptsParentObject(IObject parentObject)
		{
			return Common.AcceptsParentObjectRecipeDef(parentObject, true);
		}

		#region SearchableBlock

        public SearchableTextBlock[] GetSearchableTextBlocks()
        {
            ArrayList al = new ArrayList();            
            IRecipeVariable v;            
            SourcePositionTool tool;
            SearchableTextBlockHelper helper, helper2;

            for ( int i = 0; i < _recipeVariables.Count; i++ )
            {
                v = _recipeVariables[i];
                
                // Variablenname
                tool = SourcePositionTool.CreateForVariable(v, VariablePositionInfo.Name);
                helper = new SearchableTextBlockHelper();
                helper.AddText(v.VariableName , tool.Position);    
                tool.VariableInfo = VariablePositionInfo.Type;
                helper.AddText(v.TypeAsString, tool.Position);    
                tool.VariableInfo = VariablePositionInfo.DisplayName;
                helper.AddText(v.Name, tool.Position);    
                al.Add(helper.GetTextBlock());                
                
                // Grenzwerte
                if (v.Boundaries != null)
                {
                    helper2 = new SearchableTextBlockHelper();
                
                    tool.VariableInfo = VariablePositionInfo.MinValue;
                    helper2.AddText(v.Boundaries.LowerBound, tool.Position);    
                    tool.VariableInfo = VariablePositionInfo.MaxValue;
                    helper2.AddText(v.Boundaries.UpperBound, tool.Position);    
                    al.Add(helper2.GetTextBlock());
                }
            }

            IRecipe r;
            for ( int i = 0; i < Recipes.Count; i++ )
            {
                r = Recipes[i];

                tool = SourcePositionTool.CreateForRecipeName(r);
                helper = new SearchableTextBlockHelper();
                helper.AddText(r.Name, tool.Position);    

                for (int j = 0; j < r.RecipeValues.Length; j++)
                {
                    IRecipeValue val = r.RecipeValues[j];                    
                    if (val.Value != null && val.Value.Length > 0)
                    {
                        tool = SourcePositionTool.CreateForRecipe(r, j);
                        helper.AddText(r.RecipeValues[j].Value, tool.Position);                    
                    }
                }
                al.Add(helper.GetTextBlock());
            }

			SearchableTextBlock[] arSearchableText = new SearchableTextBlock[al.Count];
			al.CopyTo(arSearchableText);
			return arSearchableText;
        }
		#endregion
        
		public void Replace(long nPosition, int nLength, string stReplacement)
		{
            long basePosition;
            short pseudoPosition;
            PositionHelper.SplitPosition(nPosition, out basePosition, out pseudoPosition);

            var info = this.SourcePositionHelper.GetPositionInfo(basePosition);
			if (info.Variable != null)
			{
                var v = info.Variable;
				switch (info.VariableDetails)
				{
					case VariablePositionInfo.Name:
						v.VariableName = GetReplacement(v.VariableName, pseudoPosition, nLength, stReplacement);
						break;
						
					case VariablePositionInfo.Type:
						// Workaround: Typ kann nur als String editiert werden
						break;

					case VariablePositionInfo.MinValue:
						Debug.Assert(v.Boundaries != null);
						v.Boundaries.LowerBound = GetReplacement(v.Boundaries.LowerBound, pseudoPosition, nLength, stReplacement);
						break;
						
					case VariablePositionInfo.MaxValue:
						Debug.Assert(v.Boundaries != null);
						v.Boundaries.UpperBound = GetReplacement(v.Boundaries.UpperBound, pseudoPosition, nLength, stReplacement);
						break;
				}
			} 
			else if (info.Recipe != null) 
			{
                var r = info.Recipe;
                if (!info.RecipeName &&
                    info.RecipeValueNumber >= 0 &&
                    info.RecipeValueNumber < r.RecipeValues.Length)
                {
                    var rv = r.RecipeValues[info.RecipeValueNumber];
                    rv.Value = GetReplacement(rv.Value, pseudoPosition, nLength, stReplacement);
                }
            }
		}

		public string GetLanguageModel()
		{
			if (_metaObject == null)
			{
				throw new InvalidOperationException("This object does not belong to a meta object.");
			}

			if (PreventLanguageModel)
			{
				return string.Empty; // no language model should be created
			}

			Guid gdApplication = this.ApplicationGuid;

			StringWriter sw = new StringWriter();
			XmlTextWriter xmlwriter = new XmlTextWriter(sw);

			xmlwriter.WriteStartElement("language-model");
			xmlwriter.WriteAttributeString("application-id", gdApplication.ToString());
			xmlwriter.WriteAttributeString("object-id", _metaObject.ObjectGuid.ToString());

            string stDSPrgName = SafeGetDataServerAwarenessPrgName();
            LanguageModelHelper lmh = new LanguageModelHelper(this);
            
            string stPrecompileErrors = lmh.CheckForPrecompileErrors();
            Debug.Assert(stPrecompileErrors != null);

            if ( CompilerVersions.GE_34_0_0 && stPrecompileErrors.Length > 0 )
            {
                CreatePrecompileErrorLanguageModel( xmlwriter, stDSPrgName, lmh, stPrecompileErrors );
            }
            else
            {
                // generate Pou
                CreatePou(xmlwriter, _metaObject.Name + Common.RECIPEDEF_FB_EXTENSION,
                    _metaObject.ObjectGuid, lmh.RecipeInterface, lmh.RecipeBody);

                if ( Common.CompilerVersionIncludesDataServerAwareness )
                {
                    CreatePou( xmlwriter, stDSPrgName,
                        _lmGuids.GetGuidByPrefix( Methods.DataServerAwarenewssPrgNamePrefix ),
                        lmh.DataServerPrgInterface( stDSPrgName ), lmh.DataServerPrgBody( stDSPrgName ) );
                }

                // generate method
                CreateMethod(xmlwriter, Methods.FillDescription, lmh.FillDescriptionInterface, lmh.FillDescriptionBody);
                CreateMethod(xmlwriter, Methods.Read, lmh.ReadInterface, lmh.ReadBody(stDSPrgName));
                CreateMethod(xmlwriter, Methods.Write, lmh.WriteInterface, lmh.WriteBody(stDSPrgName));
                CreateMethod(xmlwriter, Methods.UpdateFromDescription, lmh.UpdateFromDescriptionInterface, lmh.UpdateFromDescriptionBody);
    
                // generate property get 
                CreateProperty(xmlwriter, Methods.Name, lmh.NameInterfaceGetName, lmh.NameBodyGetName, false);
                if (CompilerVersions.GE_33_1_10)
                {
                    // create property set (since compiler 3.3.1.10)
                    CreateProperty(xmlwriter, Methods.Name, lmh.NameInterfaceSetName, lmh.NameBodySetName, true);
                }
                // Initialisierungsfunktion
                CreatePou(xmlwriter, LanguageModelHelper.ValueInitFunction( _metaObject.Name ), _lmGuids[Methods.ValuesInit], lmh.RecipeInitInterface, lmh.RecipeInitBody);
            }
			
            xmlwriter.WriteEndElement();
            xmlwriter.Close();

			return sw.ToString();
		}

	    bool PreventLanguageModel 
	    {
			get 
			{ 
				if ( CompilerVersions.GE_34_1 )
				{
					IObjectHandle handle = SystemInstances.ObjectMgr.GetObjectToRead( _metaObject.ProjectHandle, _metaObject.ParentObjectGuid );
					IRecipeManObject3 manager = handle.Object as IRecipeManObject3;
					if ( manager != null && !manager.RecipesInPlc )
					{
						return true;
					}
				}
				return false;
			}
		}

		private void CreatePrecompileErrorLanguageModel(XmlTextWriter xmlwriter, string stDSPrgName, LanguageModelHelper lmh, string stPrecompileErrors)
		{
			string stName = _metaObject.Name + Common.RECIPEDEF_FB_EXTENSION;
			CreatePou( xmlwriter, stName, _metaObject.ObjectGuid,
				string.Format("\r\n{{implicit}}\r\nFUNCTION_BLOCK {0} IMPLEMENTS IRecipe\r\nVAR_INPUT\r\n\t{{attribute 'property'}}\r\n\tName : STRING;\r\n\t{1} : STRING;\r\nEND_VAR",
										 stName, LanguageModelHelper.NAMEVAR),
				stPrecompileErrors );
			
            // generate method
            CreateMethod( xmlwriter, Methods.FillDescription, lmh.FillDescriptionInterface, string.Empty );
            CreateMethod( xmlwriter, Methods.Read, lmh.ReadInterface, string.Empty );
            CreateMethod( xmlwriter, Methods.Write, lmh.WriteInterface, string.Empty );
            CreateMethod( xmlwriter, Methods.UpdateFromDescription, 
                string.Format(  "\r\nMETHOD {0} : BOOL \r\n" + 
                                "VAR_INPUT \r\n" + 
                                "\tdesc : REFERENCE TO {1}; \r\n" + 
                                "END_VAR",
                                Methods.UpdateFromDescription,
                                LibraryIdentifiersFactory.CreateLibraryIdentifiers(_metaObject).RecipeDescription), string.Empty );
   
            // generate property get 
            CreateProperty( xmlwriter, Methods.Name, lmh.NameInterfaceGetName, string.Empty, false );
            CreateProperty( xmlwriter, Methods.Name, lmh.NameInterfaceSetName, string.Empty, true );

            // Initialisierungsfunktion
            CreatePou( xmlwriter, LanguageModelHelper.ValueInitFunction( _metaObject.Name ),
                _lmGuids[Methods.ValuesInit],                
                "{implicit}PROGRAM " + LanguageModelHelper.ValueInitFunction( _metaObject.Name ), string.Empty );

            CreatePou( xmlwriter, stDSPrgName,
                _lmGuids.GetGuidByPrefix( Methods.DataServerAwarenewssPrgNamePrefix ),
                "{implicit}PROGRAM " + stDSPrgName, string.Empty );
        }

        public Guid[] ObjectsToUpdate
		{
			get
			{
                var ret = new Guid[1];					
				Debug.Assert( _metaObject != null );
				ret[0] = _metaObject.ParentObjectGuid;
				return ret;
			}
		}
		#endregion ILanguageModelProviderWithDependencies

		#region Serialization
		public override void AfterDeserialize()
		{
			base.AfterDeserialize ();
			_recipeVariables.ParentObject = this;
			_recipes.ParentObject = this;
			_recipes.AttachToVariableList(_recipeVariables);
		}
		#endregion

		#region AfterClone()
		public override void AfterClone()
		{
			base.AfterClone ();
			_recipeVariables.ParentObject = this;
			_recipes.ParentObject = this;
			_recipes.AttachToVariableList(_recipeVariables);
		}
		#endregion AfterClone()

		#region IUpdateableGUIDs
		public void UpdateGuids()
		{
			_lmGuids = new LanguageModelGuidHelper( new RecipeMethodsEntryProvider() );
		}

		public Guid GetComparisonGuid()
		{
			return _lmGuids[Methods.FillDescription];
		}
		#endregion IUpdateableGUIDs

		internal LanguageModelGuidHelper LanguageModelGuids 
		{
			get 
			{ 
				return _lmGuids; 
			}
		}

        internal static class Methods
        {
            public const string FillDescription = "FillDescription";
            public const string Read = "Read";
            public const string Write = "Write";
            public const string UpdateFromDescription = "UpdateFromDescription";
            public const string Name = "Name";
            public const string NameSet = "NameSET";
            public const string ValuesInit = "ValuesInit";
            public const string PrvFillDataserverStructures = "prvFillDataServerStructures";
            public const string DataServerAwarenewssPrgNamePrefix = "REC_DS_PRG__";
            public static string DataServerAwarenessPrgNameWithNewGuid
            {
                get { // so unprecomposable wie moeglich
                    return DataServerAwarenewssPrgNamePrefix + Guid.NewGuid().ToString("N");
                }
            }
        }

        private string SafeGetDataServerAwarenessPrgName()
        {
            string stRet = _lmGuids.GetNameByPrefix( Methods.DataServerAwarenewssPrgNamePrefix );               
            if ( stRet != null )
            {   // bestehender Name wird weiterverwendet
                return stRet;
            }
            else
            {   // neuer Name; bekommt neue Guid
                stRet = RecipeDefinitionObject.Methods.DataServerAwarenessPrgNameWithNewGuid;
                _lmGuids.AddGuid( stRet );
                return stRet;
            }
        }

		#region Helper

        private Guid ApplicationGuid
        {
            get
            {
                if (_metaObject == null)
                {
                    throw new InvalidOperationException("This object does not belong to a meta object.");
                }

                Guid gdApplication = Common.GetApplicationGuid(_metaObject.ProjectHandle, _metaObject.ObjectGuid);

                if (gdApplication == Guid.Empty)
                {
                    throw new InvalidOperationException("RecipeDefinition.ApplicationGuid, Application not found");
                }
                return gdApplication;
            }
        }

        private void CreateMethod(XmlWriter writer, string stName, string stInterface, string stBody)
        {
            writer.WriteStartElement("method");
            writer.WriteAttributeString("id", XmlConvert.ToString(_lmGuids[stName]));
            writer.WriteAttributeString("pou-id", XmlConvert.ToString(_metaObject.ObjectGuid));
            writer.WriteAttributeString("name", stName);
            writer.WriteElementString("interface", stInterface);
            writer.WriteElementString("body", stBody);            
            writer.WriteEndElement();
        }

        private void CreateProperty(XmlWriter writer, string stName, string stInterface, string stBody, bool bSet)
        {
            writer.WriteStartElement("method");

            string stNameId = stName;
            if (bSet)
            {
                stNameId += "SET";
            }
            writer.WriteAttributeString("id", XmlConvert.ToString(_lmGuids[stNameId]));
            writer.WriteAttributeString("pou-id", XmlConvert.ToString(_metaObject.ObjectGuid));

            writer.WriteAttributeString("name", stName);
            string ifaceWithPreamble = "{implicit on}\r\n{attribute 'property'}\r\n{attribute 'hide'}" + stInterface + "\r\n{implicit off}";
            writer.WriteElementString("interface", ifaceWithPreamble);
            writer.WriteElementString("body", stBody);
            writer.WriteEndElement();
        }

        private void CreatePou(XmlWriter writer, string stName, Guid gd, string stInterface, string stBody)
        {
            writer.WriteStartElement("pou");
            writer.WriteAttributeString("id", XmlConvert.ToString(gd));
            writer.WriteAttributeString("name", stName);
            writer.WriteElementString("interface", stInterface);
            writer.WriteElementString("body", stBody);
            writer.WriteEndElement();
        }

	    private string MessageGuidPragma 
	    {
			get 
			{ 
				Guid gdRecDef = Guid.Empty;
				if ( _metaObject != null )
				{
					gdRecDef = _metaObject.ObjectGuid;
				}
				string stRet = string.Format( "{{messageguid '{0}'}}\n", gdRecDef );
				return stRet;
			}
		}

		private string GetReplacement(string stText, short nOffset, int nLength, string stReplacement)
		{
			Debug.Assert(nOffset >= 0 && nLength >= 0 && !(nOffset+nLength>stText.Length));
			stText = stText.Remove(nOffset, nLength);
			stText = stText.Insert(nOffset, stReplacement);
			return stText;
		}
		#endregion Helper

		internal long NextId()
		{
			return _idGen.GetNext( true );
		}

		public IRecipeDefinitionOnlineAccess CreateOnlineAccess()
		{
			return new RecipeDefinitionOnlineAccess( this );
		}

		public IRecipeDefinitionFileAccess CreateFileAccess()
		{
			return new RecipeDefinitionFileAccess( this );
		}

		internal class LanguageModelHelper
		{
			#region static
			public const string NAMEVAR = "_stName";

            static IScanner s_Scanner = SystemInstances.LanguageModelMgr.CreateScanner(string.Empty, false, false, false, false);

            private static string[] s_stCharsToReplaceInExpressions = new string[] { "(", ")", "[", "]", "^", "." };
			#endregion static static

			#region construction
			public LanguageModelHelper(RecipeDefinitionObject obj)
			{
				Debug.Assert(obj != null && obj.MetaObject != null);
				_obj = obj;
				_identifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers(obj.MetaObject);
			}
			#endregion construction
			
			#region fields
			RecipeDefinitionObject _obj = null;
			StringBuilder _sbTemp = new StringBuilder();
			ILibraryIdentifiers _identifiers;
            System.Collections.Hashtable _htTypePointers = new System.Collections.Hashtable();
            private const string RemoteVarsArrayName = "remote_vars";
            private const string RemoteVarsStructName = "remote_vars_all";
            #endregion fields

            #region recipe


            public string RecipeInterface
			{
				get
				{
					Clear();
					_htTypePointers.Clear();
					const string namevar = NAMEVAR;
					_sbTemp.Append("{implicit on}");
					_sbTemp.AppendFormat("{0}\r\nFUNCTION_BLOCK {1} IMPLEMENTS {2}\r\n",
						_obj.MessageGuidPragma, _obj.MetaObject.Name + Common.RECIPEDEF_FB_EXTENSION, _identifiers.IRecipe);
					_sbTemp.Append("VAR\r\n");
					_sbTemp.AppendFormat("{0} : STRING({1});\r\n", namevar, Math.Max(MaxRecipeNameLength, 40));

					IRecipeVariableList rvl = _obj.Variables;
					for (int i=0; i<rvl.Count; i++)
					{
						IRecipeVariable v = rvl[i];
						SourcePositionTool helper = SourcePositionTool.CreateForVariable(v, VariablePositionInfo.Type);
						_sbTemp.AppendFormat("{0} : {1}{2};\r\n", VarName(i), helper.PositionPragma, v.TypeAsString);
						_sbTemp.AppendFormat("{0} : {1}{2};\r\n", CopyVarName(i), helper.PositionPragma, v.TypeAsString);

						IRecipeVariableBoundaries rvb = v.Boundaries;
						if (rvb != null)
						{
							if (rvb.LowerBound.Length > 0 || rvb.UpperBound.Length > 0) 
							{
                                if (CompilerVersions.GE_33_1)
                                {
                                    if (false == _htTypePointers.ContainsKey(v.TypeAsString))
                                    {
                                        _htTypePointers.Add(v.TypeAsString, TempPointerTypeName(v.TypeAsString));
                                        _sbTemp.AppendFormat("{0} : POINTER TO {1};\r\n", TempPointerTypeName(v.TypeAsString), v.TypeAsString);
                                    }
                                }
                                else
                                {
                                    _sbTemp.AppendFormat("{0} : POINTER TO {1};\r\n", TempPointerName(i), v.TypeAsString);
                                }
							}
							if (rvb.LowerBound.Length > 0) 
							{
								_sbTemp.AppendFormat("{0} : {1}{2};\r\n", MinVarName(i), helper.PositionPragma, v.TypeAsString);
							}
							if (rvb.UpperBound.Length > 0) 
							{
								_sbTemp.AppendFormat("{0} : {1}{2};\r\n", MaxVarName(i), helper.PositionPragma, v.TypeAsString);
							}
						}
						_sbTemp.Append(SourcePositionTool.EmptyPositionPragma);
					
					}
                    _sbTemp.Append("END_VAR\r\n"); 

					_sbTemp.Append("VAR_INPUT\r\n{attribute 'property'}\r\n{implicit off}\r\nName : STRING;\r\nEND_VAR\r\n");
					return _sbTemp.ToString();
				}
			}
			
            private void AppendDataServerAwarenessDeclaration(StringBuilder sb, IRecipeVariableList vars)
            {
                Debug.Assert(sb != null);
                Debug.Assert(vars != null);
                IRecipeVariable[] vs = GetDataserverVariableCandidates(vars);
                for (int i = 0; i < vs.Length; i++)
                {
                    var instancePath = vs[i].VariableName;
                    sb.AppendLine(string.Format( "{0} : STRING({1}) := '{2}';", InstancePathVarName(i), instancePath.Length, instancePath ));
                }
                sb.AppendLine(string.Format( "{0}: ARRAY[0..{1} - 1] OF {2};", RemoteVarsArrayName, vs.Length, _identifiers.RecipeRemoteVariable ));
                sb.AppendLine(string.Format( "{0}: {1};", RemoteVarsStructName, _identifiers.RecipeRemoteVariables ));
            }

            private IRecipeVariable[] GetDataserverVariableCandidates(IRecipeVariableList vars)
            {
                Debug.Assert(vars != null);
                List<IRecipeVariable> RetVal = new List<IRecipeVariable>();
                string stInstanceFoundUpper;
                foreach (IRecipeVariable var in vars)
                {
                    stInstanceFoundUpper = GetDataserverPrefixStringIfPossible(var.VariableName);
                    if (stInstanceFoundUpper != null)
                    {
                        RetVal.Add(var);
                    }
                }
                return RetVal.ToArray();
            }


            private string GetDataserverPrefixStringIfPossible(string stInstancePath)
            {
                Debug.Assert(stInstancePath != null);
                // erkennt die erste zwei Identifier plus zwei separatoren bis zum zweiten Unterprogramm.
                // das liegt daran, dass die Instanzpfade 'Application.RecipeMan.MyRecipes_REC' sind, wo das
                // erste Unterprogramm dem Applicationname entspricht und das 2eite dem RecipeMan.

                s_Scanner.Initialize(stInstancePath);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < 3; i++)
                {
                    IToken token;
                    TokenType tt = s_Scanner.GetNext(out token);
                    if (tt != TokenType.Identifier)
                    {
                        return null;
                    }
                    sb.Append(s_Scanner.GetTokenText(token));
                    tt = s_Scanner.GetNext(out token);
                    if (tt != TokenType.Operator)
                    {
                        return null;
                    }
                    if ((int)s_Scanner.GetOperator(token) != (int)Operators.ReferenceAccess)
                    {
                        return null;
                    }
                    if (i < 2)
                    {   // nur sofern nicht beim letzten Durchlauf
                        sb.Append(".");
                    }
                }
                return sb.ToString();
            }

            public string RecipeBody
			{
				get
				{
					return string.Empty; 
				}
			}
			#endregion recipe

			#region Method: FillDescription
			public string FillDescriptionInterface
			{
				get
				{
					Clear();
					_sbTemp.AppendFormat("{0}{1}", _obj.MessageGuidPragma,
						"METHOD FillDescription : BOOL\r\n" +
						"VAR_INPUT\r\n" +
						"\tdesc : REFERENCE TO " + _identifiers.RecipeDescription + ";\r\n" +
						"END_VAR\r\n" +
						"VAR\r\n" +
						"END_VAR\r\n");
					return _sbTemp.ToString();
				}
			}

			public string FillDescriptionBody
			{
				get
				{
					Clear();
					_sbTemp.EnsureCapacity(800 * (_obj.Variables.Count));
					IRecipeVariableList rvl = _obj.Variables;
					_sbTemp.AppendFormat("{0}", _obj.MessageGuidPragma);

					_sbTemp.AppendFormat("IF desc.data.iDataCount <> {0} OR desc.data.pData = 0 THEN\r\n{1}RETURN;\r\nEND_IF\r\n", _obj.Variables.Count, LanguageModelUtilities.GetOptionalLogOutput( _obj.MetaObject.Name, "Invalid RecipeDescription structure given in FillDescription" ));

					_sbTemp.AppendFormat("{0} := TRUE;\r\n", Methods.FillDescription);
					_sbTemp.AppendFormat("desc.stName := {0};\r\n", NAMEVAR);
                    bool bIsVersionWithFixAndTypeSupport = CompilerVersions.GE_33_0_10;
					for (int i=0; i<rvl.Count; i++)
					{
						IRecipeVariable v = rvl[i];
                        SourcePositionTool helper = SourcePositionTool.CreateForVariable(v, VariablePositionInfo.Type);

						_sbTemp.AppendFormat("desc.data.pData^[{0}].value.pData := ADR({1});\r\n", 
							i, CopyVarName(i));
                       
                        string stNewTypeAsString = AdaptStringTypes(v.TypeAsString,bIsVersionWithFixAndTypeSupport);
						_sbTemp.AppendFormat("{0}desc.data.pData^[{1}].value.typeof := {3}.TYPE_{2};\r\n", 
							helper.PositionPragma, i, stNewTypeAsString, _identifiers.IEC_DataType);
						
                        if (bIsVersionWithFixAndTypeSupport)
                        {
                            _sbTemp.AppendLine(string.Format("\r\n" +
                                "{{IF defined(variable:{0})}}\r\n" + 
                                    "\tdesc.data.pData^[{1}].value.size := SIZEOF({2});\r\n" + 
                                "{{END_IF}}\r\n", _identifiers.RecipeManager_Version_AtLeast_3_3_0_10, i, CopyVarName(i)));
                        }

                        #if DEBUG
						// Hier nur für DEBUG Versionen. Es ist sinnlos, die Variablennamen im Language Model zu haben,
						// da es hier stört bei sehr langen Variablennamen. Ausserdem fallen hier MAL-Codes an, so das bei dem
						// StandardMonitoring aufgefallen ist, dass EnergyCode und/oder FlashCode überschritten wurden.
						if (CompilerVersions.GE_32_1_1)
						{
							string stInternalStringInstancePath = string.Format("desc.descData.pData^[{0}].stVarName", i);
							string stInternalPointerInstancePath = string.Format("desc.descData.pData^[{0}].pstVarName", i);
							_sbTemp.AppendLine(string.Format("{0}\r\n" +
								"{{IF defined(variable:{4})}}\r\n" +
								"\t{1} := ADR('{2}');\r\n" +
								"\t{5}(pstDest := ADR({3}), pstSrc := {1}, diDestSize := SIZEOF({3}));\r\n" +
								"{{ELSE}}\r\n" +
								"\t{3} := '{2}';\r\n" +
								"{{END_IF}}", helper.PositionPragma, stInternalPointerInstancePath, v.VariableName, stInternalStringInstancePath, _identifiers.RecipeManager_Version_AtLeast_3_2_0_1, _identifiers.RecipePStrnCpy));
						}
						else 
						{
                            _sbTemp.AppendFormat("{0}desc.descData.pData^[{1}].stVarName := '{2}';\r\n",
                                helper.PositionPragma, i, v.VariableName);                            
						}

						// Kommentar
                        if (CompilerVersions.GE_33 && v is IRecipeVariable2)
                        {
                            string stInternalPointerInstancePath = string.Format("desc.descData.pData^[{0}].pstComment", i);                        
                            _sbTemp.AppendLine(string.Format(
                                "{0}\r\n" +
                                "{{IF defined(variable:{3})}}\r\n" +
                                "\t{1} := ADR('{2}');\r\n" +
                                "{{END_IF}}", helper.PositionPragma, stInternalPointerInstancePath, ((IRecipeVariable2)v).Comment, _identifiers.RecipeManager_Version_AtLeast_3_2_0_2));
					    }
                        #endif

						_sbTemp.AppendFormat("{0}desc.descData.pData^[{1}].stName := '{2}';\r\n",
							helper.PositionPragma, i, v.Name);
						_sbTemp.AppendFormat("{0}desc.descData.pData^[{1}].typeof := {3}.TYPE_{2};\r\n", helper.PositionPragma, i, stNewTypeAsString, _identifiers.IEC_DataType);

						// Grenzwerte					
						IRecipeVariableBoundaries rvb = v.Boundaries;
						if (rvb != null && rvb.LowerBound.Length > 0) 
						{
                            string stToGenerate = string.Empty;
                            bool bIsVariable = IsVariable(rvb.LowerBound, ref stToGenerate, v.TypeAsString);

                            if (bIsVariable  && CompilerVersions.GE_33)
                            {  // fuer die Plugin-Variable einfach den pointer auf die Adresse der Variablen reingeben
                                // Aber nur wenn der Compiler es unterstuetzt
                                _sbTemp.AppendFormat("desc.descData.pData^[{0}].MinValue.pData := {1};\r\n", i, stToGenerate);
                                _sbTemp.AppendFormat("desc.descData.pData^[{0}].MinValue.typeof := {2}.TYPE_{1};\r\n",i, stNewTypeAsString, _identifiers.IEC_DataType);                                                            
                            }
                            else
                            { // ansonsten mit den InternVarnamen Pointer darauf zuweisen und d.rauf dann den Pointer zuweisen.   
                                string stPointerVarName = TempPointerName(i);
                                if (CompilerVersions.GE_33_1)
                                {   // nutze fuer gleiche Datentypen den selben Pointer
                                    if (false == _htTypePointers.ContainsKey(v.TypeAsString))
                                    {
                                        _htTypePointers.Add(v.TypeAsString, TempPointerTypeName(v.TypeAsString));
                                    }
                                    stPointerVarName = (string)_htTypePointers[_obj.Variables[i].TypeAsString];
                                }
                                _sbTemp.AppendFormat("desc.descData.pData^[{0}].MinValue.pData := ADR({1});\r\n", i, MinVarName(i));
                                _sbTemp.AppendFormat("{0}desc.descData.pData^[{1}].MinValue.typeof := {3}.TYPE_{2};\r\n", helper.PositionPragma, i, stNewTypeAsString, _identifiers.IEC_DataType);                                
                                _sbTemp.AppendFormat("{0} := desc.descData.pData^[{1}].MinValue.pData;\r\n", stPointerVarName, i);
                                // nachtraeglich rein, damit die Literale im die korrekte Adresszuweiseung laufen
                                GenerateAssignAddress(rvb.LowerBound, stPointerVarName, v.TypeAsString);
                            }
						}
						else 
						{
							// Grenzwert, falls nicht gesetzt: NULL-Pointer!
							_sbTemp.AppendFormat("desc.descData.pData^[{0}].MinValue.pData := 0;\r\n", i);
							_sbTemp.AppendFormat("{0}desc.descData.pData^[{1}].MinValue.typeof := {2}.TYPE_NONE;\r\n", helper.PositionPragma, i, _identifiers.IEC_DataType);
						}

						if (rvb != null && rvb.UpperBound.Length > 0) 
						{
                            string stToGenerate = string.Empty;
                            bool bIsVariable = IsVariable(rvb.UpperBound, ref stToGenerate, v.TypeAsString);

                            if (bIsVariable && CompilerVersions.GE_33)
                            {   // fuer die Plugin-Variable einfach den pointer auf die Adresse der Variablen reingeben
                                _sbTemp.AppendFormat("desc.descData.pData^[{0}].MaxValue.pData := {1};\r\n", i, stToGenerate);
                                _sbTemp.AppendFormat("desc.descData.pData^[{0}].MaxValue.typeof := {2}.TYPE_{1};\r\n", i, stNewTypeAsString, _identifiers.IEC_DataType);
                            }
                            else
                            { // ansonsten mit den InternVarnamen Pointer darauf zuweisen und dann den Pointer zuweisen    
                                string stPointerVarName = TempPointerName(i);
                                if (CompilerVersions.GE_33_1)
                                {   // optimiert den Code indem es die Pointer ausnutz
                                    if (false == _htTypePointers.ContainsKey(v.TypeAsString))
                                    {
                                        _htTypePointers.Add(v.TypeAsString, TempPointerTypeName(v.TypeAsString));
                                    }
                                    stPointerVarName = (string)_htTypePointers[_obj.Variables[i].TypeAsString];
                                }
                                _sbTemp.AppendFormat("desc.descData.pData^[{0}].MaxValue.pData := ADR({1});\r\n", i, MaxVarName(i));
                                _sbTemp.AppendFormat("{0}desc.descData.pData^[{1}].MaxValue.typeof := {3}.TYPE_{2};\r\n", helper.PositionPragma, i, stNewTypeAsString, _identifiers.IEC_DataType);
                                _sbTemp.AppendFormat("{0} := desc.descData.pData^[{1}].MaxValue.pData;\r\n", stPointerVarName, i);
                                GenerateAssignAddress(rvb.UpperBound, stPointerVarName, v.TypeAsString);
                            }
						}
						else 
						{
							// Grenzwert, falls nicht gesetzt: NULL-Pointer!
							_sbTemp.AppendFormat("desc.descData.pData^[{0}].MaxValue.pData := 0;\r\n", i);
							_sbTemp.AppendFormat("{0}desc.descData.pData^[{1}].MaxValue.typeof := {2}.TYPE_NONE;\r\n", helper.PositionPragma, i, _identifiers.IEC_DataType);
						}

						_sbTemp.Append(SourcePositionTool.EmptyPositionPragma);
					}

					return _sbTemp.ToString();
				}
			}

		    /// <summary>
		    /// prueft ob das was uebergeben, der reine Variablenname ist (Bsp.: MyVar) oder
		    /// ein komplexerer Ausdruck mit Objektreferenzen und Adressangabe (z.B. &OBJ_PIDCONTROL.i_iOutputValue).
		    /// Wenn es eine reine Variable ist, kann hier das ADR-Operator mit angefuegt werden.
		    /// </summary>
		    /// <param name="stValue">
		    /// Variablenname Bsp.: MyVar
		    /// </param>
		    /// <param name="stToGenerate"> 
		    /// bekommt als Ergebnisparameter den uebergebenen Variablenname inklusive des ADR-Operators zugewiesen ODER
		    /// den Variablenname mit einem Casting, je nachdem ob vo Reference oder eine direkte Variable vorliegt.
		    /// Sofern es keine Variable war ungeaendert.
		    /// </param>
		    /// <returns>
		    /// true => stValue war tatsaechlich eine Variable
		    /// false sonst
		    /// </returns>
		    private bool IsVariable(string stValue, ref string stToGenerate, string stForcedType)
            {
                Debug.Assert(stValue != null);
                bool bRet = false;
                //hier muss die Expression geparst werden um zu sehen, ob der Inhalt vom MinValue/MaxValue 
                //wirklich eine adressierte Variable ist
                IExpressionInfo exprInfo = GetExpressionInfo(stValue, _obj.ApplicationGuid, _obj._metaObject.ObjectGuid);
                if (exprInfo != null && exprInfo.Expression != null)
                {
					if (exprInfo.Expression is IVariableExpression ||
						exprInfo.Expression is ICompoAccessExpression ||
						exprInfo.Expression is IIndexAccessExpression ||
						exprInfo.Expression is IGlobalScopeExpression ||
						exprInfo.Expression is IDeRefAccessExpression)
                    {
						IType ivt = exprInfo.Type;
						bool bIsReferenceType = ivt != null && ivt is IReferenceType;
					    if (bIsReferenceType)
					    {
						    stToGenerate = string.Format("REFERENCE_TO_POINTER({0})", stValue);
					    }
					    else
					    {
						    stToGenerate = string.Format("ADR({0})", stValue);
					    }
					    bRet = true;
                    }
                }
                return bRet;
            }

            /// <summary>
            /// Generiert im Language Model denn Code fuer die uebergbene Variable. Es ist nicht bloss eine 
            /// einfache Adresszuweisung (Bsp. := ADR(Hallo)), weil es stValue eine beliebig komplexe Variable sein kann
            /// </summary>
            private void GenerateAssignAddress(string stValue, string stTempPointerVar, string stForcedType )
            {
                Debug.Assert(stValue != null);

                //hier muss die Expression geparst werden um zu sehen, ob der Inhalt vom MinValue/MaxValue 
                //wirklich eine adressierte Variable ist
                IExpressionInfo exprInfo = GetExpressionInfo(stValue, _obj.ApplicationGuid, _obj._metaObject.ObjectGuid);
                if (exprInfo != null && exprInfo.Expression != null)
                {
					if (exprInfo.Expression is IVariableExpression ||
						exprInfo.Expression is ICompoAccessExpression ||
						exprInfo.Expression is IIndexAccessExpression ||
						exprInfo.Expression is IGlobalScopeExpression ||
						exprInfo.Expression is IDeRefAccessExpression)
                    {
						IType ivt = exprInfo.Type;
						bool bIsReferenceType = ivt != null && ivt is IReferenceType;
						
					    if (bIsReferenceType)
					    {
						    _sbTemp.AppendFormat("{0} := REFERENCE_TO_POINTER({1});", stTempPointerVar, stValue);
					    }
					    else
					    {
						    _sbTemp.AppendFormat("{0} := ADR({1});", stTempPointerVar, stValue);
					    }
                    }
                    else if (exprInfo.Type != null)
                    {
                        _sbTemp.AppendFormat("{0}^ := {1};\r\n", stTempPointerVar, stValue);
                    }
                }
            }

            /// <summary>
            /// Gibt die IExpressionInfo fuer gdSign fuer die entsprechende gdApplication fuer stExpr zurueck.
            /// </summary>
            /// <param name="stExpr">Expression, dessen Analyse zurueck gegeben werden soll (z. B. Var1)</param>
            /// <param name="gdApplication">GUID der Application, die gdSign enthaelt.</param>
            /// <param name="gdSign">GUID des Objektes, worin das Statement liegt.</param>
            /// <returns>IExpressionInfo falls der Compiler verfuegbar ist, ansonsten null (in diesem Fall kann man auf die IExpressionInfo nicht vertrauen)</returns>
            public static IExpressionInfo GetExpressionInfo(string stExpr, Guid gdApplication, Guid gdSign)
            {
                if (stExpr == null || stExpr.Length == 0)
                {                    
                    return null;
                }

                IPreCompileContext context = SystemInstances.LanguageModelMgr.GetPrecompileContext(gdApplication);

                if (context == null)
                {
                    return null;
                }                

                try
                {
                    IExpressionInfo ret = context.GetExpressionInfo(gdSign, stExpr);                    
                    return ret;
                }
                catch
                {
                    return null;
                }
            }

		    #endregion Method: FillDescription

			#region Method: Read
		    public string ReadInterface
			{
				get
				{
					Clear();
					_sbTemp.AppendFormat("{0}{1}", _obj.MessageGuidPragma,
						"METHOD Read : BOOL\r\n" +
						"VAR_INPUT\r\n" +
						"END_VAR\r\n" +
						"VAR\r\n" +
						"\tudiTemp : UDINT;\r\n" +
						"END_VAR\r\n");
					return _sbTemp.ToString();
				}
			}

			public string ReadBody(string stDSPrgName)            
			{
				Clear();
				_sbTemp.AppendFormat("{0}", _obj.MessageGuidPragma);
				IRecipeVariableList rvl = _obj.Variables;
				_sbTemp.Append("{implicit on}\r\n");

                bool bDataServerSupport = Common.CompilerVersionIncludesDataServerAwareness;
                bool bThereExistsAnyWhatsoeverDataServerInstances = GetDataserverVariableCandidates(_obj.Variables).Length > 0;

                #region gen: check Dataserver Read
                if (bDataServerSupport)
                {
                    if (bThereExistsAnyWhatsoeverDataServerInstances)
                    {
                        _sbTemp.AppendLine(string.Format(
                            "\r\n{{IF defined(variable:g_DataServer)}}\r\n" +
                            "\t{{implicit on}}\r\n" +
                            "\t\t{{IF NOT (defined(variable:__DATASERVER_VERSION_3_2_0_1) AND defined(variable:DSD_STANDARDMONITORING_VERSION_ATLEAST_3_2_0_1))}}\r\n" +                            
                            "\t\t\t{{warning '{3}' show_compile}}\r\n" +
                            "\t\t{{END_IF}}\r\n" +                            
                            "\t{{implicit off}}\r\n" +
                        
                            "\t{{IF NOT defined(variable:{4})}}\r\n" +
                                "\t\t{{warning '{0}' show_compile}}\r\n" +
                            "\t{{ELSE}}\r\n" +
                            "\t\t{{implicit on}}\r\n" +
                                    "\t\t{1}();\r\n" +
                                    "        {{IF defined(variable:{6})}}\r\n" +
                    		        "\t\t    udiTemp := {5}({1}.{2}, FALSE, g_RecipeManager, g_DataServer);\r\n" +
                                    "        {{ELSE}}\r\n" +
                                    "            udiTemp := {5}({1}.{2}, FALSE);\r\n" +
                                    "        {{END_IF}}\r\n" +
                            "\t\t{{implicit off}}\r\n" +
                            "\t{{END_IF}}\r\n" +
                            "{{END_IF}}\r\n" +
                            "IF udiTemp = 0 THEN\r\n"
                                , Strings.NoDataServerSupport_Warning
                                , stDSPrgName
                                , RemoteVarsStructName
                                , Strings.NoDataServerSupportDueToDsLibs_Warning
                                , _identifiers.RecipeManager_Version_AtLeast_3_2_0_0
                                , _identifiers.RecipeDoDataServerExchange
                                , _identifiers.RecipeManager_Version_AtLeast_3_3_0_0));
                    }
                }
                #endregion

                #region gen: Read without DataServerCheck            
                for (int i=0; i<rvl.Count; i++)                 
				{
					IRecipeVariable v = rvl[i];
                    SourcePositionTool helper = SourcePositionTool.CreateForVariable(v, VariablePositionInfo.Name);

					_sbTemp.AppendFormat("{0}{1} := {2} := {3};\r\n", 
						helper.PositionPragma, VarName(i), CopyVarName(i), v.VariableName);
					_sbTemp.Append(SourcePositionTool.EmptyPositionPragma);
				}
                #endregion gen: Read without DataServerCheck

                #region gen: check Dataserver Read - fallunterscheidung
                if (bDataServerSupport)
                {
                    if (bThereExistsAnyWhatsoeverDataServerInstances)
                    {
                        _sbTemp.AppendLine("END_IF");
                    }
                }
                #endregion

	            _sbTemp.Append("{implicit off}\r\n");
				return _sbTemp.ToString();
			}
			#endregion Method: Read

			#region Method: Write
		    public string WriteInterface
			{
				get
				{
					Clear();
					_sbTemp.AppendFormat("{0}{1}", _obj.MessageGuidPragma,
						"METHOD Write : BOOL\r\n" +
						"VAR_INPUT\r\n" +
						"END_VAR\r\n" +
						"VAR\r\n" +
						"END_VAR\r\n");
					return _sbTemp.ToString();
				}
			}

			public string WriteBody(string stDSPrgName)
			{
				Clear();
				_sbTemp.AppendFormat("{0}", _obj.MessageGuidPragma);

				
				_sbTemp.Append("{implicit on}\r\n");
				IRecipeVariableList rvl = _obj.Variables;
				for (int i=0; i<rvl.Count; i++)
				{
					IRecipeVariable v = rvl[i];
					SourcePositionTool helper = SourcePositionTool.CreateForVariable(v, VariablePositionInfo.Name);

					string t = string.Format("{0}{1} ", helper.PositionPragma, v.VariableName);
					string stResultLimitation = VarName(i);
					if (v.Boundaries != null)
					{
						bool hasMin = v.Boundaries.LowerBound != null && v.Boundaries.LowerBound.Length > 0;
						bool hasMax = v.Boundaries.UpperBound != null && v.Boundaries.UpperBound.Length > 0;
                        SourcePositionTool helperMin = SourcePositionTool.CreateForVariable(v, VariablePositionInfo.MinValue);
                        SourcePositionTool helperMax = SourcePositionTool.CreateForVariable(v, VariablePositionInfo.MaxValue);

						if (hasMin && hasMax) 
						{
                            string stMessage = string.Empty;
                            if (false == MinMaxChecker.IsMinMaxInLimits(v.Boundaries.UpperBound, v.Boundaries.LowerBound, v.Boundaries.Type, ref stMessage))
                            {
                                if (string.IsNullOrEmpty(stMessage))
                                {
                                    stMessage = string.Format(Strings.InvalidLimits_Error, v.VariableName);
                                }
                                _sbTemp.AppendFormat("{0}", helperMin.PositionPragma);                                
                                _sbTemp.AppendFormat("{{warning '{0}' show_compile}}", stMessage);
                            }
							stResultLimitation = string.Format("LIMIT({0}{1}{2}, {3}, {5}{4}{2})", helperMin.PositionPragma, v.Boundaries.LowerBound, SourcePositionTool.EmptyPositionPragma, stResultLimitation, v.Boundaries.UpperBound, helperMax.PositionPragma);
						}
						else if (hasMin)
						{
							stResultLimitation = string.Format("MAX({0}{1}{2}, {3})", helperMin.PositionPragma, v.Boundaries.LowerBound, SourcePositionTool.EmptyPositionPragma, stResultLimitation );
						}
						else if(hasMax) 
						{
							stResultLimitation = string.Format("MIN({0}{1}{2}, {3})", helperMax.PositionPragma, v.Boundaries.UpperBound, SourcePositionTool.EmptyPositionPragma,  VarName(i));
						}
					}
					_sbTemp.AppendFormat("{0} := {1};\r\n", t, stResultLimitation);
					_sbTemp.Append(SourcePositionTool.EmptyPositionPragma);
				}                

                #region gen: Write with DataServer Support
                bool bDataServerSupport = Common.CompilerVersionIncludesDataServerAwareness;
                bool bThereExistsAnyWhatsoeverDataServerInstances = GetDataserverVariableCandidates(_obj.Variables).Length > 0;

                if (bDataServerSupport)
                {
                    if (bThereExistsAnyWhatsoeverDataServerInstances)
                    {
                        _sbTemp.AppendLine(string.Format(                            
                            "\r\n{{IF defined(variable:g_DataServer)}}\r\n" +
                                    "\t{{IF defined(variable:{2})}}\r\n" +
                                    "\t\t{{implicit on}}\r\n" +
                                        "\t\t{0}();\r\n" +
                                        "        {{IF defined(variable:{4})}}\r\n" +
                    		            "\t\t    {3}({0}.{1}, TRUE, g_RecipeManager, g_DataServer);\r\n" +
                                        "        {{ELSE}}\r\n" +
                                        "            {3}({0}.{1}, TRUE);\r\n" +
                                        "        {{END_IF}}\r\n" +
                                    "\t\t{{implicit off}}\r\n" +
                                    "\t{{END_IF}}\r\n" +
                            "{{END_IF}}\r\n"
                                , stDSPrgName
                                , RemoteVarsStructName
                                , _identifiers.RecipeManager_Version_AtLeast_3_2_0_0
                                , _identifiers.RecipeDoDataServerExchange
                                , _identifiers.RecipeManager_Version_AtLeast_3_3_0_0));
                    }
                }
                        
                #endregion gen: Write with DataServer Support
                _sbTemp.Append("{implicit off}\r\n");
				return _sbTemp.ToString();
			}
			#endregion Method: Write

			#region Method: UpdateFromDescription
			public string UpdateFromDescriptionInterface
			{
				get
				{
                    Clear();
                    _htTypePointers.Clear();
					_sbTemp.AppendFormat("{0}", _obj.MessageGuidPragma);
					_sbTemp.AppendFormat("{0}{1}", _obj.MessageGuidPragma,
						"METHOD UpdateFromDescription : BOOL\r\n" +
						"VAR_INPUT\r\n" +
						"\tdesc : REFERENCE TO " + _identifiers.RecipeDescription + ";\r\n" +
						"END_VAR\r\n" +
						"VAR\r\n" +
						";"); 

					IRecipeVariableList rvl = _obj.Variables;
					for (int i=0; i<rvl.Count; i++)
					{
                        if (CompilerVersions.GE_33_1)
                        {
                            if (false == _htTypePointers.ContainsKey(_obj.Variables[i].TypeAsString))
                            {
                                _htTypePointers.Add(_obj.Variables[i].TypeAsString, TempPointerTypeName(_obj.Variables[i].TypeAsString));
                                _sbTemp.AppendFormat("{0} : POINTER TO {1};\r\n", TempPointerTypeName(_obj.Variables[i].TypeAsString), _obj.Variables[i].TypeAsString);
                            }
                        }
                        else
                        {
                            _sbTemp.AppendFormat("{0} : POINTER TO {1};\r\n", TempPointerName(i), _obj.Variables[i].TypeAsString);
                        }
					}
					_sbTemp.Append("END_VAR\r\n");
					return _sbTemp.ToString();
				}
			}

			public string UpdateFromDescriptionBody
			{
				get
				{
					Clear();
					_sbTemp.AppendFormat("{0}", _obj.MessageGuidPragma);
					_sbTemp.AppendFormat("IF desc.data.iDataCount <> {0} OR desc.data.pData = 0 THEN\r\n{1}\r\nRETURN;\r\nEND_IF\r\n", _obj.Variables.Count, LanguageModelUtilities.GetOptionalLogOutput( _obj.MetaObject.Name, "Invalid RecipeDescription structure given in UpdateDescription" ));

                    bool bIsVersionWithFixAndTypeSupport = CompilerVersions.GE_33_0_10;

                    for (int i = 0; i < _obj.Variables.Count; i++)
                    {
						IRecipeVariable v = _obj.Variables[i];
						SourcePositionTool helper = SourcePositionTool.CreateForVariable(v, VariablePositionInfo.Type);
						
                        string NewTypeAsString = AdaptStringTypes(v.TypeAsString, bIsVersionWithFixAndTypeSupport);
						_sbTemp.AppendFormat("{0}IF desc.data.pData^[{1}].value.typeof <> {4}.TYPE_{2} OR desc.data.pData^[{1}].value.pData = 0 THEN\r\n{3}\r\nRETURN;\r\nEND_IF\r\n", helper.PositionPragma, i, NewTypeAsString, LanguageModelUtilities.GetOptionalLogOutput( _obj.MetaObject.Name, string.Format("Invalid RecipeDataValue for variable {0}", i) ), _identifiers.IEC_DataType);
						_sbTemp.Append(SourcePositionTool.EmptyPositionPragma);
					}

					_sbTemp.AppendFormat("{0} := TRUE;\r\n", Methods.UpdateFromDescription);
					for (int i = 0; i < _obj.Variables.Count; i++)
					{
                        string stPointerVarName = TempPointerName(i);
                        if (CompilerVersions.GE_33_1)
                        {   // nutze fuer gleiche Datentypen den selben Pointer
                            if (false == _htTypePointers.ContainsKey(_obj.Variables[i].TypeAsString))
                            {
                                _htTypePointers.Add(_obj.Variables[i].TypeAsString, TempPointerTypeName(_obj.Variables[i].TypeAsString));
                            }
                            stPointerVarName = (string)_htTypePointers[_obj.Variables[i].TypeAsString];
                        }

						_sbTemp.AppendFormat("{0} := desc.data.pData^[{1}].value.pData;\r\n", stPointerVarName, i);
						_sbTemp.AppendFormat("{0} := {1} := {2}^;\r\n", VarName(i), CopyVarName(i), stPointerVarName);
					}
					return _sbTemp.ToString();
				}
			}
			#endregion Method: UpdateFromDescription

			#region Name/SET-Property
			#region Method: Name GETTER
			public string NameInterfaceGetName
			{
				get
				{
					Clear();
					_sbTemp.AppendFormat("{0}{1}", _obj.MessageGuidPragma,
						"METHOD __getName : STRING\r\n" +
						"VAR\r\n" +
						"END_VAR\r\n");
					return _sbTemp.ToString();
				}
			}
			public string NameBodyGetName
			{
				get
				{
                    return string.Format(
                        "{{implicit on}}\r\n" +
                        "{0}__getName := {1};\r\n" +
                        "{{implicit off}}", _obj.MessageGuidPragma, NAMEVAR);	
				}
			}
			#endregion Method: Name GETTER

			#region Method: Name SETTER
			public string NameInterfaceSetName
			{
				get
				{
					Clear();
					_sbTemp.AppendFormat("{0}{1}", _obj.MessageGuidPragma,
						"METHOD __setName : BOOL\r\n" +
						"VAR_INPUT\r\n" +
						"    Name : STRING;\r\n" +
						"END_VAR\r\n");
					return _sbTemp.ToString();
				}
			}

			public string NameBodySetName
			{
				get
				{
                    return string.Format(
                        "{{implicit on}}\r\n" + 
                        "{0}{1} := Name;\r\n" +
                        "{{implicit off}}", _obj.MessageGuidPragma, NAMEVAR);
				}
			}
			#endregion Method: Name SETTER
			#endregion Name/SET-Property

			#region Method: Initialisierung und Berechnung der min/max-Variablen
			/// <summary>
			/// The variable names inside the function block are built this way: varVarIdx_defidx, defidx is the
			/// index of the recipe inside the list, VarIdx is the index of the variable.
			/// </summary>
			public string RecipeInitInterface
			{
				get
				{
					Clear();
					Hashtable ht = new Hashtable();

					string decl = string.Format( 
						"FUNCTION {0} : BOOL\r\n" +
						"VAR_INPUT\r\n" +
						"END_VAR\r\n",
						ValueInitFunction( _obj.MetaObject.Name ));

					_sbTemp.AppendFormat("{0}\r\n{{implicit on}}{1}\r\nVAR\r\n", _obj.MessageGuidPragma, decl);
					IRecipeVariableList rvl = _obj.Variables;
					foreach (IRecipeVariable item in rvl)
					{
						if (!ht.ContainsKey(item.TypeAsString))
						{
							_sbTemp.AppendFormat("{0} : POINTER TO {1};\r\n", PointerFromType(item.TypeAsString), item.TypeAsString);
							ht.Add(item.TypeAsString, null);
						}
					}
					_sbTemp.AppendFormat("def : {0};\r\n" +
						"recDesc : {1};\r\n" +
						"cursor : {2};\r\n" +
						"i : INT;\r\n", 
						_identifiers.IRecipeDefinition, _identifiers.RecipeDescription, _identifiers.IRecipeSelection);

					_sbTemp.Append("END_VAR\r\n{implicit off}\r\n");
					return _sbTemp.ToString();
				}
			}
			

			public string RecipeInitBody
			{
				get
				{
					Clear();
					_sbTemp.Append( _obj.MessageGuidPragma );
					IRecipeList ri = _obj.Recipes;
					IRecipeVariableList rvl = _obj.Variables;
					if (ri.Count > 0 && rvl.Count > 0) 
					{
						_sbTemp.Append("{implicit on}\r\n");
                        if (CompilerVersions.GE_33)
                        {   // da kein ResetPattern bei Compilerversion >= 3.3.0.0 benutzt wird, wird hier dieser Wert zuvor da gecheckt, um auch von Optimized Device/Library erreichbar zu sein.                            
                            _sbTemp.AppendLine(
                                string.Format("{{IF defined(variable:{3})}}\r\n" +
                                "\t                            def := {0}.GetRecipeDefinitionByName('{1}');\r\n" +
                                "                                {{ELSE}}\r\n" +
                                "                                def := {2}.GetRecipeDefinitionByName('{1}');\r\n" +
                                "                                {{END_IF}}",
                                "g_RecipeManager", _obj._metaObject.Name, _identifiers.G_RecipeManager, _identifiers.RecipeManager_Version_AtLeast_3_3_0_0));
                        }
                        else
                        {
                            _sbTemp.AppendFormat("def := {0}.GetRecipeDefinitionByName('{1}');\r\n", _identifiers.G_RecipeManager, _obj._metaObject.Name);
                        }
						_sbTemp.AppendFormat("FOR i := 0 TO {0} DO\r\n", ri.Count-1);
						_sbTemp.Append("recDesc := def.GetRecipe(i);\r\n");

                        _sbTemp.AppendFormat("IF recDesc.{0} = 0 OR recDesc.{1} <> {2} THEN\r\n" +
                            "{3}\r\n" +
                            "CONTINUE;\r\n" +
                            "END_IF\r\n", "data.pData", "data.iDataCount", rvl.Count, LanguageModelUtilities.GetOptionalLogOutput( _obj._metaObject.Name, 
                    string.Format( "Invalid Recipedescription returned of init for Recipedescription <{0}>", _obj.MetaObject.Name )));
                        bool bIsVersionWithFixAndTypeSupport = CompilerVersions.GE_33_0_10;
                        for (int k = 0; k < rvl.Count; k++)
                        {
                            #region rcpDesc is not correct
                            string stVarDataValueValueMember = string.Format("recDesc.{0}^[{1}].{2}", "data.pData", k, "value");
                            _sbTemp.AppendFormat("IF {0}.pData = 0 OR {0}.typeof <> {3}.TYPE_{1} THEN\r\n" +
                                "{2}\r\n" +
                                "CONTINUE;\r\n" +
                                "END_IF\r\n", stVarDataValueValueMember, AdaptStringTypes(rvl[k].TypeAsString, bIsVersionWithFixAndTypeSupport), LanguageModelUtilities.GetOptionalLogOutput( _obj.MetaObject.Name, 
                    string.Format( "Invalid Recipedescription returned of init for Recipedescription <{0}>, Variable Nr. {1}", _obj.MetaObject.Name, k) ), 
                                _identifiers.IEC_DataType);
                            #endregion rcpDesc is not correct
                        }
                        for (int i = 0; i < ri.Count; i++) 
						{
							IRecipe r = ri[i];
							IRecipeValue[] rvs = r.RecipeValues;
							string stIf = (i == 0) ? "IF" : "ELSIF";
							
							_sbTemp.AppendFormat("{0} recDesc.stName = '{1}' THEN\r\n", stIf, r.Name);

							Debug.Assert(rvs.Length == rvl.Count);
							bool bAssignmentMade = false; // dann wird fuer nichts zugewiesen bzw auf nichts gecalled werden muss.
							for (int j=0; j<rvl.Count; j++) 
							{
								IRecipeVariable v = rvl[j];
								IRecipeValue val = rvs[j];
								if (val.Value != null && val.Value.Length > 0) 
								{
                                    SourcePositionTool helper = SourcePositionTool.CreateForRecipe(r, j);

									bAssignmentMade = true;
                                    string stPointerName = PointerFromType(v.TypeAsString);
                                    _sbTemp.AppendFormat("\t{0} := recDesc.{1}^[{2}].{3}.pData;\r\n", stPointerName, "data.pData", j, "value");
                                    _sbTemp.AppendFormat("\t{0}{1}^ := {2};\r\n", helper.PositionPragma, stPointerName, val.Value);
									_sbTemp.Append(SourcePositionTool.EmptyPositionPragma);
								}
							}
							if (!bAssignmentMade) 
							{
								_sbTemp.Append(";\r\n");
							}
						}
						_sbTemp.Append("END_IF\r\n");
						_sbTemp.AppendFormat("def.SelectRecipe(i);\r\ncursor := def.Current;\r\n"); 
						_sbTemp.AppendFormat("cursor.UpdateFromValues(recDesc);\r\n"); 
						_sbTemp.Append("END_FOR\r\n");
						_sbTemp.Append("{implicit off}");
					}
					else 
					{
						_sbTemp.Append(";\r\n");
					}
					return _sbTemp.ToString();
				}
			}
		
		    internal static string VarName(int iVarIndex)
		    {
			    return string.Format("var_{0}", iVarIndex);
		    }

		    private static string CopyVarName(int iVarIndex)
		    {
			    return string.Format("var_{0}_copy", iVarIndex);
		    }

		    private static string MinVarName(int iVarIndex)
		    {
			    return string.Format("var_{0}_min", iVarIndex);
		    }

		    private static string MaxVarName(int iVarIndex)
		    {
			    return string.Format("var_{0}_max", iVarIndex);
		    }

            private static string InstancePathVarName(int iVarIndex)
            {
                return string.Format("var_instpath_{0}", iVarIndex);
            }

            private static string TempPointerName(int iVarIndex)
		    {
                return string.Format("pvar_{0}", iVarIndex);
            }


            private static string TempPointerTypeName(string stType)
            {
                string stRet = stType;
                if (CompilerVersions.GE_33_2)
                {   // Typenamen mache keine Klammern und Kommata drin bei von Operatoren uebergebene Parametern --> 
                    // da es eh kurze interne Namen sind, sollte das akzeptiv werden
                    stRet = stType.Replace('(', '_').Replace(')', '_');
                }
                return string.Format("pvar_{0}", stRet);
            }

            private static string PointerFromType(string stType)
            {
                string stSizeSuffix;
                stType = AdaptStringTypes(stType, CompilerVersions.GE_33_0_10, out stSizeSuffix);
			    return string.Format("p{0}{1}", stType, stSizeSuffix);
            }

			internal static string ValueInitFunction(string stRecipeDefName)
			{
				return string.Format( "INIT__{0}__VALUES", stRecipeDefName );
			}
			#endregion Funktion: Initialisierung

			#region Helper
			private int MaxRecipeNameLength 
			{
				get
				{
					int iMax = 0;
					foreach (IRecipe r in _obj.Recipes) 
					{
						iMax = Math.Max(iMax, r.Name.Length);
					}
					return iMax;
				}
			}

            /// <summary>
            /// Wandelt die Längenangabe im Datentyp im ExprementString in einen PouIdentifier um
            /// </summary>
            private static string ExpressionToIdentifierPart(IExpression expr)
            {
                if (expr == null)
                {
                    throw new ArgumentNullException("expr");
                }

                string stText = expr.ToString();
                foreach (string c in s_stCharsToReplaceInExpressions)
                {
                    stText = stText.Replace(c, "");
                }
                return stText;
            }
            
            /// <summary>
            /// Zu Hochzeiten von ElreVia 2.3 gab es auch noch das Problem, dass Option Pack World STRING[zwei Typen und je nachdem, welches
            /// OptionPack vorliegt, mussen sie dementsprechend portiert werden.
            /// </summary>
            private static string AdaptStringTypes(string stType, bool bNewVersion)
            {
                string stSizeSuffix;
                return AdaptStringTypes(stType, bNewVersion, out stSizeSuffix);
            }

            /// <summary>
            /// Zu Hochzeiten von ElreVia 2.3 gab es auch noch das Problem, dass Option Pack World STRING[zwei Typen und je nachdem, welches
            /// OptionPack vorliegt, mussen sie dementsprechend portiert werden.
            /// </summary>
            /// <param name="stSizeSuffix">Rückgabe der Längenangabe im Datentyp; Bsp. "+2" für WSTRING[+2]</param>
            private static string AdaptStringTypes(string stType, bool bNewVersion, out string stSizeSuffix)
            {
				if (stType == null)
				{
					throw new ArgumentNullException("stType");
				}

                stSizeSuffix = string.Empty;
                if (bNewVersion)
                {
                    // Compiler pruefen
                    // Parse aks Type ob es String oder Wstring ist
                    IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stType, false, false, false, false);
                    IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
                    ICompiledType compType = parser.ParseTypeDeclaration();
                    if (compType != null)
                    {
                        if (compType.Class == TypeClass.String)
                        {
                            stType = "STRING";
                            IExpression lengthExpr = compType is IStringType ? ((IStringType)compType).LengthExpression : null;
                            if (lengthExpr != null)
                            {
                                stSizeSuffix = ExpressionToIdentifierPart(lengthExpr);
                            }
                        }
                        else if (compType.Class == TypeClass.WString)
                        {
                            stType = "WSTRING";
                            IExpression lengthExpr = compType is IWStringType ? ((IWStringType)compType).LengthExpression : null;
                            if (lengthExpr != null)
                            {
                                stSizeSuffix = ExpressionToIdentifierPart(lengthExpr);
                            }
                        }
                    }
                    return stType;
                }
                else
                {                                        
                    return stType;                    
                }
            }

		    private void Clear()
		    {
				_sbTemp.Remove(0, _sbTemp.Length);
            }
			#endregion Helper

            #region Precompile error support
            
            /// <summary>
            /// Collect precompile errors and text strings ready to be written to the source
            /// </summary>
            /// <returns>string containing error descriptions</returns>
            internal string CheckForPrecompileErrors()
            {
                var errorCollector = new ErrorCollector();
                CheckForInvalidTypeVariables(errorCollector);
                return errorCollector.ErrorText;
            }
            
            /// <summary>
            /// Collect error messages for all variables with type unknown
            /// (these occur if a precompile reset has happened)
            /// </summary>
            private void CheckForInvalidTypeVariables(ErrorCollector errorCollector)
            {
                foreach (IRecipeVariable var in _obj.Variables)
                {
                    if (var.TypeAsString == RecipeVariable.InvalidType)
                    {
                        SourcePositionTool helper = SourcePositionTool.CreateForVariable(var, VariablePositionInfo.Type);
                        errorCollector.AddError(helper.Position, string.Format(Strings.InvalidVariableType_ErrorPattern, var.VariableName));
                    }
                }
            }
            #endregion Precompile error support

            #region DataServer Support 

            internal string DataServerPrgInterface(string stPrgName)
            {
                Clear();
                _sbTemp.AppendLine("{implicit}");
                _sbTemp.AppendLine(string.Format("PROGRAM {0}", stPrgName));
                _sbTemp.AppendLine("VAR_OUTPUT");
                AppendDataServerAwarenessDeclaration(_sbTemp, _obj.Variables);
                _sbTemp.AppendLine("END_VAR");
                return _sbTemp.ToString();
            }

            internal string DataServerPrgBody(string stPrgName)
            {
                Clear();
                IRecipeVariable[] RecipeDefVarCandidates = GetDataserverVariableCandidates(_obj.Variables);

                if (RecipeDefVarCandidates.Length > 0)
                {
                    var mapOrigvarnameToIdx = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    int iindex;
                    for (iindex = 0; iindex < RecipeDefVarCandidates.Length; ++iindex)
                    {
                        mapOrigvarnameToIdx[RecipeDefVarCandidates[iindex].VariableName] = iindex;
                    }

                    Array.Sort(RecipeDefVarCandidates,
                        delegate(IRecipeVariable var1, IRecipeVariable var2)
                        {
                            return string.Compare(var1.VariableName, var2.VariableName, StringComparison.OrdinalIgnoreCase);
                        });

                    int iwrittenCount = 0;
                    for (int i = 0; i < RecipeDefVarCandidates.Length; ++i)
                    {
                        string stInstanceFoundUpper = GetDataserverPrefixStringIfPossible(RecipeDefVarCandidates[i].VariableName);
                        Debug.Assert(stInstanceFoundUpper != null);
                        _sbTemp.AppendLine(string.Format("{{IF hasattribute(variable:{0}, 'DataServerImage')}}", stInstanceFoundUpper));
                        for (; 
                            i < RecipeDefVarCandidates.Length && 
                            RecipeDefVarCandidates[i].VariableName.ToUpperInvariant().StartsWith(stInstanceFoundUpper.ToUpperInvariant()); 
                            ++i)
                        {
                            int originalInstanceIndex = mapOrigvarnameToIdx[RecipeDefVarCandidates[i].VariableName];
                            _sbTemp.AppendLine(string.Format("{0}[{1}].pbtInstancePath := ADR({2});", RemoteVarsArrayName, i, InstancePathVarName(originalInstanceIndex)));                                
                            ++iwrittenCount;
                        }
                        --i;
                        _sbTemp.AppendLine("{END_IF}");
                    }
                    _sbTemp.AppendLine(string.Format("{0}.diCount := {1};", RemoteVarsStructName, iwrittenCount));
                    _sbTemp.AppendLine(string.Format("{0}.pVariables := ADR({1});", RemoteVarsStructName, RemoteVarsArrayName));
                }
                return _sbTemp.ToString();
            }

            #endregion DataServer Support 

        }
		#endregion recipedefinition	
    }
	#endregion RecipeDefinitionObject
}
