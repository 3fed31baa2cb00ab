/*
 * Emits the XML description of the data server's generated IEC code as functions, function blocks,
 * their methods and global variable lists, each written as one element to the shared XmlWriter.
 * Generate drives the whole output. For each piece it asks the nested helper for declaration and
 * body text, then passes that text to small writer methods. Those methods wrap it in pou, method
 * or global-interface elements whose ids come from LMGuids. The helper builds most texts in the
 * inherited _sbTemp buffer, and each property is read once, as an argument to one writer call.
 * Compiler version checks choose GVL names and extra attributes, and the per-application GVLs
 * built from the data sources' variable selections are written last.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Diagnostics;

using PELTELOR.ElreVia.DataSourceObject;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourceObject.Obsolete
{
    /// <summary>
    /// The method elements written here refer to their function block by the POU guid looked up in
    /// LMGuids, so each block must have an id entry under the same name it is written with.
    /// </summary>
    internal class DataServerLanguageModel_Textual : DataServerLanguageModelBase_Textual
    {
		#region constructor

		internal DataServerLanguageModel_Textual(DataServerObject dso, XmlWriter xmlWriter)
			: base(dso, xmlWriter)
		{
		}

		#endregion

		#region interface methods

		/// <summary>
		/// Writes the elements in a fixed order: activation function, init block with its
		/// Initialize method, data server GVL, call-init block with its FB_Init method, the slot
		/// GVL holding the call-init instance, then one GVL per application.
		/// </summary>
		internal void Generate()
        {
            LanguageModelHelper lmh = new LanguageModelHelper(_dso);

            CreateFunction ("Visu_FctActivateDataServerVar", lmh.ActivateDataServerVarFunctionInterface,
                                                                            lmh.ActivateDataServerVarFunctionBody);
            CreateFunctionBlock ("__DataServerInit", lmh.InitFbInterface, lmh.InitFbBody);

            // The method's id and its name are both looked up under "Initialize"; the pou-id ties
            // it to the __DataServerInit block written just above.
            CreateMethod (LMGuids["__DataServerInit"], "Initialize",
                            "Initialize", lmh.InitFbMyInitInterface, lmh.InitFbMyInitBody);

            if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3,2,1,1))
                CreateGVL("__GVL_DataServer", lmh.GlobalVariables, _dso.MetaObject.ObjectGuid, 
                                                            SignatureFlag.ManuallyCreated | SignatureFlag.DataServer );
            else
            CreateGVL("GVL_DataServer", lmh.GlobalVariables, _dso.MetaObject.ObjectGuid, 
                                                                    SignatureFlag.ManuallyCreated);

            // The call-init block has no logic of its own, so its body is just an empty statement;
            // its work happens in the FB_Init method added next.
            CreateFunctionBlock("__DS_CallInit_Fb", lmh.CallInitFbInterface, ";");

            CreateMethod(LMGuids["__DS_CallInit_Fb"], DataServerObject.Names.CallInitializationFb_InitMethod_GuidName,
                                "FB_Init",
                                lmh.CallInitFb_FbInitInterface, lmh.CallInitFb_FbInitBody);

            // Among the GVLs written here only this one carries a global_init_slot attribute; the
            // slot number is passed in its text form.
            CreateSlotGvl("__DS_CallInit_Gvl", lmh.CallInitGVL,
                LMGuids["__DS_CallInit_Gvl"],
                123456.ToString(),
                SignatureFlag.ManuallyCreated
                );


            // GVLs der Variablenauswahl
            string[] stsInterfaces, stsGVLNames;
            Guid[] guids;
            // CollectGVLs returns three parallel arrays, one entry per application; false means no
            // data source selected any global variable, and then no further GVL is written.
            if (lmh.CollectGVLs(out stsInterfaces, out stsGVLNames, out guids))
            {
                Debug.Assert(stsInterfaces.Length == stsGVLNames.Length);
                for (int i = 0; i < stsInterfaces.Length; i++)
                    CreateGVL(stsGVLNames[i], stsInterfaces[i], guids[i], default(SignatureFlag));
            }

        }

        /// <summary>
        /// Writes a method element; gdPou must be the id of a POU already written, and stGuidName
        /// must have an LMGuids entry, which becomes the method's own id. Interface and body both
        /// start with MessageGuidPragma.
        /// </summary>
        private void CreateMethod(Guid gdPou, string stGuidName, string stMethodName,
                                    string stInterface, string stBody)
        {
            _xmlWriter.WriteStartElement("method");
            _xmlWriter.WriteAttributeString("id", XmlConvert.ToString(LMGuids[stGuidName]));
            _xmlWriter.WriteAttributeString("pou-id", XmlConvert.ToString(gdPou));
            _xmlWriter.WriteAttributeString("name", stMethodName);
            _xmlWriter.WriteElementString("interface", MessageGuidPragma + stInterface);
            _xmlWriter.WriteElementString("body", MessageGuidPragma + stBody);
            _xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes a pou element whose id is looked up in LMGuids by the POU name itself, so every
        /// name passed here needs such an entry.
        /// </summary>
        private void CreateFunction(string stName, string stInterface, string stBody)
        {
            _xmlWriter.WriteStartElement("pou");
            _xmlWriter.WriteAttributeString("id", XmlConvert.ToString(LMGuids[stName]));
            _xmlWriter.WriteAttributeString("name", stName);
            _xmlWriter.WriteElementString("interface", MessageGuidPragma + stInterface);
            _xmlWriter.WriteElementString("body", MessageGuidPragma + stBody);
            _xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Produces the same pou element shape as CreateFunction; whether the POU is a function or
        /// a function block comes only from the FUNCTION or FUNCTION_BLOCK keyword in the interface
        /// text.
        /// </summary>
        private void CreateFunctionBlock(string stName, string stInterface, string stBody)
        {
            _xmlWriter.WriteStartElement("pou");
            _xmlWriter.WriteAttributeString("id", XmlConvert.ToString(LMGuids[stName]));
            _xmlWriter.WriteAttributeString("name", stName);
            _xmlWriter.WriteElementString("interface", MessageGuidPragma + stInterface);
            _xmlWriter.WriteElementString("body", MessageGuidPragma + stBody);
            _xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Passing null as the slot leaves out the global_init_slot attribute.
        /// </summary>
        private void CreateGVL(string stName, string stInterface, Guid gdGvl, SignatureFlag sf)
        {
            CreateSlotGvl(stName, stInterface, gdGvl, null, sf);
        }

        private void CreateSlotGvl(string stName, string stInterface, Guid gdGvl,
                                            string stGlobalInitSlot, SignatureFlag sf)
        {
            _xmlWriter.WriteStartElement("global-interface");
            _xmlWriter.WriteAttributeString("inhibit-online-change", XmlConvert.ToString(true));
            _xmlWriter.WriteAttributeString("id", XmlConvert.ToString(gdGvl));
            _xmlWriter.WriteAttributeString("name", stName);

            StringBuilder stb = new StringBuilder();
            stb.Append(MessageGuidPragma);
            
            if (stGlobalInitSlot != null)
                stb.AppendLine(string.Format("{{attribute 'global_init_slot' := '{0}'}}", 
                                stGlobalInitSlot));

            Utilities.AppendSignatureFlag(stb, sf);

            stb.AppendLine(stInterface);
            _xmlWriter.WriteElementString("interface", stb.ToString());
            _xmlWriter.WriteEndElement();
        }

		#endregion

		#region class LanguageModelHelper

		/// <summary>
		/// Builds the IEC text pieces for this code from data the base class takes from the
		/// DataServerObject, such as the data source names and objects.
		/// </summary>
		private class LanguageModelHelper : LanguageModelHelper_Base
		{
			public const string BUFFERSIZE = "BUFFERSIZE";

			#region constructor

			public LanguageModelHelper(DataServerObject dso)
				: base(dso)
			{
			}

			#endregion

			#region interface methods
            
            /// <summary>
            /// Returns the meta object stubs of the project's objects whose type implements
            /// IApplicationObject, in the order GetAllObjects yields their guids.
            /// </summary>
            private IMetaObjectStub[] CollectAllApplications(int nProjectHandle)
            {
                Guid[] ga = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
                List<IMetaObjectStub> list = new List<IMetaObjectStub>();
                foreach (Guid gd in ga)
                {
                    IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gd);
                    if (typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(stub.ObjectType))
                        list.Add(stub);
                }
                return list.ToArray();
            }


			/// <summary>
			/// Groups the global variables selected by all data sources by application name,
			/// ignoring case, and builds one VAR_GLOBAL text per application. Example: sources A
			/// and B both select x : INT from App1, and A also selects y : BOOL; the result is one
			/// GVL App1 declaring y, with a compile warning in place of x.
			/// </summary>
			public bool CollectGVLs(out string[] stsInterfaces, out string[] stsGVLNames, out Guid[] guids)
			{	
				Dictionary<string, Dictionary<string, string>> dictAppName2GVLName2DataType = new Dictionary<string, Dictionary<string,string>>(StringComparer.OrdinalIgnoreCase);
				Dictionary<string, Guid> dictAppName2AppGuid = new Dictionary<string,Guid>(StringComparer.OrdinalIgnoreCase);

				// Marker stored instead of a type once a variable name has been seen twice for the
				// same application; later occurrences keep the marker.
				string alreadyincluded = "123 __ALREADYINCLUDED__";

				//alle AppNamen und GVLs einsammeln
				foreach (DataSourceObject srcobject in _dataSourceObjects)
				{
					string stAppName = null;
					Guid gdApp = Guid.Empty;
					string[] arrVarNames = null, arrVarTypes = null;
					// Data sources without a global variable selection are skipped.
					if (!srcobject.Selection.GetGlobalVarEntries(out stAppName, out gdApp,
											out arrVarNames, out arrVarTypes))
						continue;

					Debug.Assert(arrVarNames.Length == arrVarTypes.Length);
					Dictionary<string, string> dictName2Type;

					// The first data source seen for an application decides its guid; later ones
					// with the same name, in any casing, only add variables.
					if (!dictAppName2GVLName2DataType.TryGetValue(stAppName, out dictName2Type))
					{
						Debug.Assert(!dictAppName2AppGuid.ContainsKey(stAppName));
						dictName2Type = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
						dictAppName2GVLName2DataType.Add(stAppName, dictName2Type);
						dictAppName2AppGuid[stAppName] = gdApp;
					}
					for (int i = 0; i < arrVarNames.Length; i++)
					{
						//Duplicates gibt es dann, wenn 2 oder mehr Datenquellenobjekte genau die gleiche GVL referenzieren
						if (dictName2Type.ContainsKey(arrVarNames[i]))
							dictName2Type[arrVarNames[i]] = alreadyincluded;
						else
							dictName2Type[arrVarNames[i]] = arrVarTypes[i];
					}
				}	
		
				List<string> lstInterfaces = new List<string>();
				List<string> lstGVLNames = new List<string>();
				List<Guid> lstApps = new List<Guid>();
				foreach (var kvp in dictAppName2GVLName2DataType)
				{
					// The buffer is emptied before each application so every interface text holds
					// only that application's declarations.
					_sbTemp.Remove(0, _sbTemp.Length);
					string stAppName = kvp.Key;
					Dictionary<string, string> dictName2Type = kvp.Value;
	
					// The GVL takes the application's name, and lstApps keeps the guid at the same
					// index so the three lists stay parallel.
					lstGVLNames.Add(stAppName);
					Debug.Assert(dictAppName2AppGuid.ContainsKey(stAppName));
					lstApps.Add(dictAppName2AppGuid[stAppName]);
					if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 2, 0, 4))
					{
						_sbTemp.AppendLine(
                                "{attribute 'global_init_slot' := '70000'}");  //force compile in last phase
					}
					if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 3, 0, 0))
					{
						_sbTemp.AppendLine(
                                    "{attribute 'qualified_only'}");  //force qualified access
					}

					_sbTemp.Append("{implicit on}\r\nVAR_GLOBAL\r\n");

					foreach (var kvpVarName2Type in dictName2Type)
					{
						if (kvpVarName2Type.Value == alreadyincluded)
						{
							string warning = string.Format(Strings.DuplicateVarDefinition, kvpVarName2Type.Key);
							_sbTemp.AppendFormat("{{warning '{0}' show_compile}}\r\n", warning);
						}
						else
							_sbTemp.AppendFormat("{0} : {1};\r\n", kvpVarName2Type.Key, kvpVarName2Type.Value);
					}
					_sbTemp.Append("END_VAR\r\n{implicit off}\r\n");
					lstInterfaces.Add(_sbTemp.ToString());
				}


				stsInterfaces = lstInterfaces.ToArray();
				stsGVLNames = lstGVLNames.ToArray();
				guids = lstApps.ToArray();

				// True only when at least one application contributed a GVL.
				return stsInterfaces.Length > 0;
			}

			public string GlobalVariables
			{
				get
				{
      				string DataServerGenericDeclarationAvailableVersion = "";

         			// in earlier versions of the runtime, the IGeneric interface doesn't exist
					if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version("3.2.0.0"))
						DataServerGenericDeclarationAvailableVersion = string.Format("\t{0} : Data_Server.Dataserver_Interfaces.IGeneric := {1};\r\n",
							"g_DataServerGeneric",
							"__DataServer");

					_sbTemp.AppendFormat(
                        "{{implicit on}}\r\n" +
						"VAR_GLOBAL\r\n" +
						"	{0} : DataServerImpl;\r\n" +
						"	{{attribute '{4}'}}\r\n" + //"DataServerInstance"
						"	{1} : Data_Server.Dataserver_Interfaces.IDataServer2 := {0};\r\n" +
						"{7}\r\n" +
						"	{5} : {6};\r\n" +
						"	{2} : {3};\r\n" +
						"END_VAR\r\n" +
						"{{implicit off}}",
						"__DataServer",
						"g_DataServer",
						"__DataServerInitInst",
						"__DataServerInit",
						"DataServerInstance",
						"g_DataServerFrameManager",
						"DataServer_FBFrameManager",
						DataServerGenericDeclarationAvailableVersion
						);

					return GetReturnValue();
				}
			}//GlobalVariables

			/// <summary>
			/// Declares a hidden BOOL function taking a pointer to the variable name string and a
			/// flag that selects release instead of use.
			/// </summary>
			public string ActivateDataServerVarFunctionInterface
			{
				get
				{
					_sbTemp.Append("{implicit on}\r\n{attribute 'hide'}\r\n");
					_sbTemp.AppendFormat("FUNCTION {0} : BOOL\r\n", "Visu_FctActivateDataServerVar");
					_sbTemp.Append("VAR_INPUT\r\n");
					_sbTemp.Append("pstrVar : POINTER TO STRING;\r\n");
					_sbTemp.Append("bDeactivate : BOOL;\r\n");
					_sbTemp.Append("END_VAR\r\n");
					_sbTemp.Append("{implicit off}\r\n");
					return GetReturnValue();
				}
			}

			/// <summary>
			/// When bDeactivate is TRUE the generated code calls ReleaseData on g_DataServer,
			/// otherwise UseData, both with the same string pointer.
			/// </summary>
			public string ActivateDataServerVarFunctionBody
			{
				get
				{
					_sbTemp.Append("IF bDeactivate THEN\r\n");
					_sbTemp.Append("g_DataServer.ReleaseData(pstrVar);\r\n");
					_sbTemp.Append("ELSE\r\n");
					_sbTemp.Append("g_DataServer.UseData(pstrVar);\r\n");
					_sbTemp.Append("END_IF\r\n");   
 					return GetReturnValue();
				}
			}

 			/// <summary>
 			/// For data source names A and B this declares __arrDataSources : ARRAY[0..1] OF
 			/// DataSource and, per name, a one-element top-level item array plus __AInitProvider of
 			/// type __A_InitProvider and __AInitSelection of type __A_InitSelection; with no data
 			/// sources the VAR block stays empty.
 			/// </summary>
 			public string InitFbInterface
			{
				get
				{
					_sbTemp.Append("{implicit on}\r\n{attribute 'hide'}\r\n");
					_sbTemp.AppendFormat("FUNCTION_BLOCK {0}\r\n", "__DataServerInit");
					_sbTemp.Append("VAR\r\n");

					if (HasDataSources)
					{
						_sbTemp.AppendFormat("__arrDataSources :ARRAY[0..{0}] OF DataSource;\r\n",
							(_stsDataSources.Length - 1));
						for (int t = 0; t < _stsDataSources.Length; t++)
						{
							_sbTemp.AppendFormat("__{0}TopLevelItems : ARRAY[0..0] OF POINTER TO Data_Server.SymbolicVarsBase.Collections.AbstrTreeNode;\r\n",
								_stsDataSources[t]);
							_sbTemp.AppendFormat("__{0}InitProvider : __{0}_InitProvider;\r\n", _stsDataSources[t]);
							_sbTemp.AppendFormat("__{0}InitSelection : __{0}_InitSelection;\r\n", _stsDataSources[t]);
						}
					}

					_sbTemp.Append("END_VAR\r\n");
					_sbTemp.Append("{implicit off}\r\n");

					return GetReturnValue();
				}
			}

			/// <summary>
			/// The init block does its work in its Initialize method, so its own body is empty.
			/// </summary>
			public string InitFbBody
			{
				get
				{
					return String.Empty;
				}
			}

			/// <summary>
			/// FB_Init header with the two BOOL inputs bInitRetains and bInCopyCode; the call-init
			/// block reuses it.
			/// </summary>
			public string InitFbInitInterface
			{
				get
				{
					return String.Format(
						"METHOD {0}: BOOL\r\n" +
						"VAR_INPUT\r\n\t" +
						"bInitRetains,bInCopyCode: BOOL;\r\n" +
						"END_VAR\r\n",
						"FB_Init");
				}
			}

			/// <summary>
			/// The generated FB_Init only calls the block's Initialize method; FB_Reinit reuses
			/// this body.
			/// </summary>
			public string InitFbInitBody
			{
				get
				{
					return string.Format("{0}();\r\n", "Initialize");
				}
			}

			public string InitFbReInitInterface
			{
				get
				{
					return String.Format(
						"METHOD {0}: BOOL\r\n",
						"FB_Reinit");
				}
			}

			public string InitFbReInitBody
			{
				get
				{
					return InitFbInitBody;
				}
			}

			public string InitFbMyInitInterface
			{
				get
				{
					return String.Format(
						"METHOD {0}: BOOL\r\n",
						"Initialize");
				}
			}
			
			public string InitFbMyInitBody
			{
				get
				{
					_sbTemp.Append("{implicit on}\r\n");
					if (HasDataSources)
					{
						for (int i = 0; i < _stsDataSources.Length; i++)
						{
							_sbTemp.AppendFormat("__{0}InitProvider.Initialize();\r\n", _stsDataSources[i]);
							_sbTemp.AppendFormat("__{0}InitSelection.Initialize();\r\n", _stsDataSources[i]);
							_sbTemp.AppendFormat("__arrDataSources[{0}]._allTopLevelItems := ADR(__{1}TopLevelItems);\r\n", 
								i, _stsDataSources[i]);
							_sbTemp.AppendFormat("__{0}InitProvider.InitializeDataSource(ADR(__arrDataSources[{1}]));\r\n", 
								_stsDataSources[i], i);
							_sbTemp.AppendFormat("__{0}InitSelection.InitializeDataSource(ADR(__arrDataSources[{1}]));\r\n", 
								_stsDataSources[i], i);

						}
						_sbTemp.AppendFormat("{0}._sources.pSources := ADR(__arrDataSources);\r\n",
							"__DataServer");

						// The count equals the number of names, matching the upper bound Length -
						// 1 that InitFbInterface declares for the array.
						_sbTemp.AppendFormat("{0}._sources.iCount := {1};\r\n",
							"__DataServer",
							_stsDataSources.Length);

						_sbTemp.AppendFormat("{0}.Initialize();\r\n", "__DataServer");

					}
					_sbTemp.Append("{implicit off}\r\n");
					return GetReturnValue();
				}
			}

		  	
			/// <summary>
			/// Declares the single global instance __DataServerCallInitInst of the call-init block.
			/// </summary>
			public string CallInitGVL
			{
				get
				{
					_sbTemp.AppendLine("VAR_GLOBAL");
                    _sbTemp.AppendLine("{implicit on}");
                    _sbTemp.AppendLine(string.Format("{0} : {1};",            
                            "__DataServerCallInitInst", "__DS_CallInit_Fb"));
                    _sbTemp.AppendLine("{implicit off}");
					_sbTemp.AppendLine("END_VAR");
					return GetReturnValue();
				}
			}

			public string CallInitFbInterface
			{
				get
				{
                    _sbTemp.Append("{implicit on}\r\n");
					_sbTemp.AppendFormat("FUNCTION_BLOCK {0}\r\n", "__DS_CallInit_Fb");
                    _sbTemp.Append("{implicit off}\r\n");

 					return GetReturnValue();
				}
			}

			/// <summary>
			/// Unless DS_INITBYAPPLICATION is defined, the code calls Initialize on the init
			/// instance through the version-dependent GVL name. A compile error with
			/// InvalidDSLibVersion is raised when DataServer_PRG.__DSToCall does not exist;
			/// otherwise __DataServer is assigned to it.
			/// </summary>
			public string CallInitFb_FbInitBody
			{
				get
				{
					return string.Format(
                            "{{implicit on}}\r\n" +
                            "\t{{IF NOT defined(DS_INITBYAPPLICATION)}}\r\n" +
                            "\t\t{0}.{1}.Initialize();\r\n" +
                            "\t{{END_IF}}\r\n" +
                            "\t{{IF NOT defined(variable:DataServer_PRG.__DSToCall)}}\r\n" +
                            "\t\t{{error '{3}' show_compile}}\r\n" +
                            "\t{{END_IF}}\r\n" +
                            "\tDataServer_PRG.__DSToCall := {2};\r\n" +
                            "{{implicit off}}\r\n",
						    Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 2, 1, 1) ?
							    "__GVL_DataServer" : "GVL_DataServer",
						    "__DataServerInitInst", 
						    "__DataServer",
                            Strings.InvalidDSLibVersion);

				}
			}

			/// <summary>
			/// The call-init block's FB_Init uses the same header as the init block's.
			/// </summary>
			public string CallInitFb_FbInitInterface
			{
				get
				{
					return InitFbInitInterface;
				}
			}

		  #endregion

		}
		#endregion
	}
}
