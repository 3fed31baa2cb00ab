using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// Utility class for the TextList
	/// This Class contains all the static methods required by the TextList 
	/// For Performance reasons some methods have to be performed several times 
	/// it has been stripped up in that manner, that these methods don't become dependent on a
	/// certain data type
	/// </summary>
	public abstract class Utilities
	{		
		// Guid used to reference "textlist.global" object
		public static readonly Guid GlobalTextListObject = new Guid("{B5430773-3042-47d6-A6D3-28650A6CE532}");

		// Command Guid to create the global text list
		public static readonly Guid CreateGlobalTextListCommand = new Guid("{3B079581-EC53-400c-88CB-79E702354D5B}");

		// To get the Guid of FlatVisualElementList
		public static readonly Guid FlatVisualElemList = new Guid("{E9944537-8140-42d4-AEA4-CE359EE646D6}");

		/// <summary>
		/// These are the member paths of an element's static text and tooltip. Renaming compares
		/// their values with the old text.
		/// </summary>
		public const string TEXT = "m_StaticTexts.pstText";
		public const string TOOLTIP = "m_StaticTexts.pstToolTip";
		 
		/// <summary>
		/// Return the current selected compiler info as <see cref="ICompilerVersionManager"/>
		/// </summary>
		public static ICompilerVersionManager CompilerVersionManager 
		{
			get 
			{
				// Null when no compiler version manager is registered.
				return ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof (ICompilerVersionManager).FullName) as ICompilerVersionManager;
			}
		}

		/// <summary>
		/// The search starts at the parent, so the child itself is never matched. Null is returned
		/// when no ancestor has the requested type.
		/// </summary>
		private static IMetaObjectStub FindOwningObject(int nProjectHandle, Guid guidObjectChild, Type typeToFind)
		{
			IMetaObjectStub stubChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObjectChild);
			IMetaObjectStub stubParent = null;
			while(stubChild.ParentObjectGuid != Guid.Empty)
			{
				stubChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, stubChild.ParentObjectGuid);
				Debug.Assert(stubChild != null);
				if(typeToFind.IsAssignableFrom(stubChild.ObjectType))
				{
					stubParent = stubChild;
					break;
				}
			}
			return stubParent;
		}

		public static IMetaObjectStub GetOwningDevice(int nProjectHandle, Guid guidObject)
		{
			return FindOwningObject(nProjectHandle, guidObject, typeof(IDeviceObject));
		}

		/// <summary>
		/// Decides, based on the local setting file, the TargetType and the compilerversion if a TextList
		/// of the assigned PLC (device) should be supported.
		/// Additionally it 'SupportedByPlc' evaluates the result of <see cref="Targetsettings"/>.
		/// We call this method mostly often: do not use something time consuming !! 
		/// </summary>
		/// <param name="mo">TextListObject</param>
		public static bool SupportsTextListByDevice(IMetaObject mo)
		{
			// A text list that is not below any device is always considered supported.
			IMetaObjectStub stub = GetOwningDevice (mo.ProjectHandle, mo.ObjectGuid);
			if (stub != null)
			{
				Targetsettings targetSettings = new Targetsettings(stub);
				return targetSettings.SupportedByPlc;
			}

			return true;
		}

		public static string GetGlobalTextListFilePath(string stFile, bool bCheckCompilerVersion)
		{
			string stPath = string.Empty;
			string stPathFromOptions = OptionHelper.GlobalTextListFilePath;
			// Environment variables are expanded only when the compiler version check is off or
			// the version is at least V3.5 SP3.
			if (!string.IsNullOrEmpty(stPathFromOptions))
			{
				// evaluate environment variables e.g. ($AP_PROTECTED_DATA)
				if (!bCheckCompilerVersion || CompilerVersions.GE_V35_3)
					stPathFromOptions = Environment.ExpandEnvironmentVariables(stPathFromOptions);
			}

			// An empty option, ".\\" or "\\" means the folder of the primary project. With project
			// path "C:\\Proj\\A.project" and file "T.txt", the result is "C:/Proj/t.txt".
			if(stPathFromOptions == ".\\" || stPathFromOptions == "" || stPathFromOptions == "\\")
			{
				// use path of the primary project, independent of the "open project".
				string stProjectPath = SystemInstances.Engine.Projects.PrimaryProject.Path;
				int nPathLength = stProjectPath.LastIndexOf(Path.DirectorySeparatorChar);
				stProjectPath = stProjectPath.Substring(0,nPathLength);
				stPath = Path.Combine(stProjectPath, stFile);
			}
			else
			{
				// use path stated in options (full or relative)
				stPath = Path.Combine(Path.GetFullPath(stPathFromOptions), stFile);
			}
			// The path is normalized to forward slashes; the file name is lower case, as the visu
			// download names the files, and the folder keeps its own case.
			stPath = Path.Combine(Path.GetDirectoryName(stPath), Path.GetFileName(stPath).ToLowerInvariant()).Replace("\\", "/");
			return stPath;
		}

		/// <summary>
		/// find textlist with specified name in the primary project or any other loaded project
		/// </summary>
		/// <param name="stObjectName">Name of the text list</param>
		/// <returns>The stub of the text list, or null if none was found</returns>
		public static IMetaObjectStub FindTextListInAllProjects(string stObjectName)
		{
			IObjectManager objectMgr = SystemInstances.ObjectMgr;
			IProjectManager projects = SystemInstances.Engine.Projects;

			// The primary project is searched first; after that, every loaded project is searched
			// in turn. The first stub that is a text list wins.
			Guid[] objectGuids = objectMgr.GetAllObjects(projects.PrimaryProject.Handle, stObjectName);

			foreach (Guid guid in objectGuids)
			{
				IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projects.PrimaryProject.Handle, guid);
				if (typeof(ITextListObject).IsAssignableFrom(metaObjectStub.ObjectType))
				{
					return metaObjectStub;
				}
			}


			foreach (IProject project in projects.Projects)
			{
				objectGuids = objectMgr.GetAllObjects(project.Handle, stObjectName);

				foreach (Guid guid in objectGuids)
				{
					IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, guid);
					if (typeof(ITextListObject).IsAssignableFrom(metaObjectStub.ObjectType))
					{
						return metaObjectStub;
					}
				}
			}
			return null;
		}

		private static IMetaObjectStub [] GetAllVisualizationStubs(int nProjectHandle)
		{
			Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
			List<IMetaObjectStub> objectStubsList =new List<IMetaObjectStub>();

			foreach (Guid guid in guids)
			{
				IMetaObjectStub metaObjectStub =  SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
				if (typeof (IVisualObject).IsAssignableFrom(metaObjectStub.ObjectType))
				{
					objectStubsList.Add(metaObjectStub);
				}
			}
			return objectStubsList.ToArray();
		}

		public static IMetaObjectStub [] GetAllTextListStubs(int nProjectHandle)
		{
			Guid [] guids = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
			List<IMetaObjectStub>  objectStubsList = new List<IMetaObjectStub>();

			foreach (Guid guid in guids)
			{
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
				if (typeof(ITextListObject).IsAssignableFrom(stub.ObjectType))
					objectStubsList.Add(stub);
			}
			return objectStubsList.ToArray();
		}

		/// <summary>
		/// Check in the OEM customization whether object pools should be used for visualizations
		/// </summary>
		/// <returns>True, if multiple applications should not share one visualization</returns>
		public static bool NoPoolObjects
		{
			get
			{
				// False when the engine has no OEM customization or the key is not set.
				IEngine3 engine3 = SystemInstances.Engine as IEngine3;
				if( engine3 != null )
				{
					IOEMCustomization oemc = engine3.OEMCustomization;
					if( oemc.HasValue("Visualization", "NoPoolObjects") )
						return oemc.GetBoolValue("Visualization", "NoPoolObjects");
				}
				return false;
			}
		}

		/// <summary>
		/// This is a lazy iterator over the primary project only. Object stubs are fetched as the
		/// caller enumerates.
		/// </summary>
		public static IEnumerable<IMetaObjectStub> GetAllApplications()
		{
			int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			// get all objects
			Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(projectHandle);			
			foreach (Guid guid in guids)
			{
				IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, guid);
				if (typeof(IApplicationObject).IsAssignableFrom(stub.ObjectType))
				{
					yield return stub;
				}
			}
		}
		
		internal static void UpdateVisualManagerObjects(GlobalTextListObject globalTextList, bool bToModify)
		{			
			int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

			foreach (IMetaObjectStub appStub in GetAllApplications())
			{
				foreach (Guid guid in appStub.SubObjectGuids)
				{
					IMetaObjectStub sub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
					if (typeof(IVisualManagerObject).IsAssignableFrom(sub.ObjectType))
					{
						IMetaObject mo = null;
						if (bToModify)
							mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, sub.ObjectGuid);
						else
							mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, sub.ObjectGuid);

						if (mo != null)
						{
							if (!bToModify || SystemInstances.ObjectMgr.IsObjectToModify(mo))
							{
								try
								{
									IVisualManagerObject5 visu = mo.Object as IVisualManagerObject5;
									if (visu != null && visu.VisuUserMgmt != null)
									{
										IVisuGroupList groupList = visu.VisuUserMgmt.GetGroups();

										IGlobalTextListSearcher searcher = new GlobalTextListSearcher();
										searcher.Initialize(nProjectHandle, mo.ObjectGuid, false);

										IMetaObjectStub lastLibTextListStub = null;
										IMetaObject lastLibTextListMo = null;
										IGlobalTextListObject libTextList = null;
										
										try
										{
											foreach (IVisuGroup group in groupList)
											{
												string realName1 = String.Empty;
												string name = group.Name;
												bool anyMatch = false;

												// In modify mode each group name is replaced by its
												// text list index. In read mode the rows the groups
												// reference are only marked as used.
												if (bToModify)
												{
													// check current library
													lastLibTextListStub = searcher.SearchForTextList(name, out anyMatch, out realName1);
													if (anyMatch)
													{
														group.GroupNameIndex = realName1;
													}
													else
													{
														// check others libraries
														if (lastLibTextListStub != null)
														{
															// The first library text list opened is reused for
															// all later groups, and it is written back once in
															// the finally block below.
															if (lastLibTextListMo == null)
															{
																lastLibTextListMo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, lastLibTextListStub.ObjectGuid);
															}
															if (lastLibTextListMo != null)
																libTextList = lastLibTextListMo.Object as IGlobalTextListObject;
															if (libTextList != null)
															{
																group.GroupNameIndex = libTextList.AddText(name);
															}
														}
													}
												}
												else
												{
													if (globalTextList.ContainsText(group.GroupNameIndex, 0, out int rowIndex))
													{
														TextListRow tlr = (TextListRow) globalTextList.GetTextListRowAt(rowIndex);
														tlr.Used = true;
													}
												}
											}
										}
										finally
										{
											if (lastLibTextListMo != null)
											{
												SystemInstances.ObjectMgr.SetObject(lastLibTextListMo, true, null);
											}
										}
									}
								}
								finally
								{
									// Objects opened for modification are always handed back, even
									// when updating the groups throws.
									if (bToModify && mo != null)
									{
										SystemInstances.ObjectMgr.SetObject(mo, true, null);
									}
								}
							}
						}
					}
				}
			}
		}

		public static void RemoveUnusedTextListRecords(Guid textListGuid)
		{
		    int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			IMetaObjectStub textListStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, textListGuid);
			if (textListStub != null)
			{
				IMetaObject mo = null;
				try
				{
					// A failure to open the list for modification is swallowed, and the method
					// then does nothing.
					mo = SystemInstances.ObjectMgr.GetObjectToModify(projectHandle, textListStub.ObjectGuid);
				}
				catch (Exception)
				{
				}
				if (mo != null && SystemInstances.ObjectMgr.IsObjectToModify(mo))
				{
					try
					{
						// The order matters: clear every used flag first, then let the
						// visualizations and the visual managers mark the rows they reference, and
						// only then remove the rows still unmarked. Reordering these steps would
						// delete rows that are still in use.
						GlobalTextListObject textList = (GlobalTextListObject) mo.Object;

						textList.SetAllUsedFlags(false);

						// visualisations first, because we need the unused ids in the
						// text list
						UpdateVisualizations(projectHandle, textList, false, false, string.Empty, string.Empty);

						UpdateVisualManagerObjects(textList, false);

						// now remove the unused textlist objects
						textList.RemoveAllUnusedItems();
					}
					finally
					{
						SystemInstances.ObjectMgr.SetObject(mo, true, null);
					}
				}
			}
		}

		public static IMetaObjectStub GetGlobalTextList( int iProjectHandle )
		{
			// The global text list has a fixed object Guid, so checking for existence is enough to
			// find it.
			if( SystemInstances.ObjectMgr.ExistsObject( iProjectHandle, Utilities.GlobalTextListObject ) )
				return SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, Utilities.GlobalTextListObject);

			// If the list is missing, the create command runs, and existence is checked again.
			// Null is returned when the command did not create the list.
			if (SystemInstances.Engine.CommandManager is ICommandManager2)
			{
				((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteStandardCommand(CreateGlobalTextListCommand, /*errorOutput*/false);
			}
			else
			{
				IStandardCommand command = SystemInstances.Engine.CommandManager.GetCommand(CreateGlobalTextListCommand) as IStandardCommand;
				if (command != null)
				{
					string[] args = command.CreateBatchArguments();
					if (args!=null) ((ICommand)command).ExecuteBatch( args );
				}
			}
			
			if( SystemInstances.ObjectMgr.ExistsObject( iProjectHandle, Utilities.GlobalTextListObject ) )
				return SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, Utilities.GlobalTextListObject);

			return null;
		}

		private static bool ContainsOldText(IVisualObject visualObject, string stOldText)
		{
			IVisualElemList2 elemList = (IVisualElemList2)visualObject.VisualElemList;
			foreach (IVisualElem elem in elemList)
			{
				IVisualElemMember member = elem.GetVisualElemMember(Utilities.TEXT);
				if (member.Value != null && member.Value is String)
				{					
					if (((String)member.Value).Equals(stOldText))					
						return true;
				}

				member = elem.GetVisualElemMember(Utilities.TOOLTIP);
				if (member.Value != null && member.Value is String)
				{				
					if (((String)member.Value).Equals(stOldText))					
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Update the Visualization according to a new TextList
		/// </summary>
		public static void UpdateVisualizations(int nProjectHandle, ITextListObject textList, bool bModify, bool bChangeText, string stOldText, string stNewText)
		{
			IMetaObjectStub [] objectStubs = GetAllVisualizationStubs(nProjectHandle);
			ArrayList errorList = new ArrayList();					

			// For Update of a Device TextList we have to go through all of its visu instances
			Guid deviceGuid = ((IObject)textList).MetaObject.ParentObjectGuid;
			
			foreach (IMetaObjectStub o in objectStubs)
			{
				try
				{
					// A text list with a parent belongs to a device, so only visualizations
					// directly under that same device are updated. A top-level list has an empty
					// parent and updates every visualization.
					if (deviceGuid != Guid.Empty && o.ParentObjectGuid != deviceGuid)
						continue;

					IMetaObject metaObject = null;

					// When renaming, the visualization is first opened read-only to look for the
					// old text. This way visualizations that do not contain it are never opened
					// for modification.
					if (bChangeText) 
					{
						// get information about visualization if we have to change the Text
						metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, o.ObjectGuid);

						if (!ContainsOldText((IVisualObject)metaObject.Object, stOldText))
							continue;
					}

					if (bModify)
						metaObject = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, o.ObjectGuid);
					else
						metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, o.ObjectGuid);

					if (metaObject != null)
					{
						if (!bModify || SystemInstances.ObjectMgr.IsObjectToModify(metaObject))
						{
							try
							{
								IVisualObject visualObject = (IVisualObject) metaObject.Object;
								IVisualElemList2 elemList = (IVisualElemList2)visualObject.VisualElemList;

								// Texts are renamed only for the global text list. Every other
								// list only gets its references refreshed.
								if (textList is IGlobalTextListObject)
								{
									if (bChangeText)
									{
										IFlatVisualElementList flatVisLst = (IFlatVisualElementList) ComponentManager.Singleton.CreateInstance(Utilities.FlatVisualElemList);
										flatVisLst.Initialize(elemList);

										foreach (IVisualElem elem in flatVisLst)
										{
											IVisualElemMember member =elem.GetVisualElemMember(Utilities.TEXT);
											if (member.Value != null && member.Value is string)										
											{												
												if (((string)member.Value).Equals(stOldText))
												{													
													member.Value = stNewText;
													// Repaint is set only on elements whose text or
													// tooltip actually changed.
													elem.Repaint = true;
												}
											}										

											member = elem.GetVisualElemMember(Utilities.TOOLTIP);

											if (member.Value != null && member.Value is string)
											{																						
												if (((string)member.Value).Equals(stOldText))
												{													
													member.Value = stNewText;
													elem.Repaint = true;
												}
											}																	
										}
									}
								}
								
								elemList.UpdateGlobalTextList(textList);
							}
							finally
							{
								if (metaObject != null)
								{
									if (bModify)
									{
										SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
									}
								}
							}
						}
					}
				}
				catch(Exception ex)
				{
					errorList.Add(ex.Message);
				}
			}
			
			if (errorList.Count>0)
			{
				string stMessage = TextListCommandHelper.BuildMessageBoxText(errorList,
					Strings.CannotUpdateTextIds,
					10);
				SystemInstances.Engine.MessageService.Error(stMessage);
			}
		}

		/// <summary>
		/// This Function will update only the project-specific visualizations
		/// </summary>
		public static void UpdateVisualizations(int nProjectHandle, bool bModify, bool bChangeText, string stOldText, string stNewText)
		{
			IMetaObjectStub[] objectStubs = GetAllVisualizationStubs (nProjectHandle);
			ArrayList errorList = new ArrayList ();
			// Start a Lengthy Operation, this has the advantage that the 
			// UpdateAllEditors will not be called more than once
			IProgressCallback progress = SystemInstances.Engine.StartLengthyOperation ();
			try
			{
				foreach (IMetaObjectStub o in objectStubs)
				{
					try
					{
						IMetaObject metaObject = null;

						if (bChangeText) 
						{
							// get information about visualization if we have to change the Text
							metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, o.ObjectGuid);

							if (!ContainsOldText((IVisualObject)metaObject.Object, stOldText))
								continue;
						}

						if (bModify)
							metaObject = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, o.ObjectGuid);
						else
							metaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, o.ObjectGuid);

						if (metaObject != null)
						{
							if (!bModify || SystemInstances.ObjectMgr.IsObjectToModify(metaObject))
							{
								try
								{
									IVisualObject visualObject = (IVisualObject) metaObject.Object;									
									IVisualElemList2 elemList = (IVisualElemList2)visualObject.VisualElemList;

									progress.NextTask(string.Format(Strings.UpdateTextIdsInVisualization, metaObject.Name),1,string.Empty);									

									if (bChangeText)
									{
										IFlatVisualElementList flatVisLst = (IFlatVisualElementList) ComponentManager.Singleton.CreateInstance(Utilities.FlatVisualElemList);
										flatVisLst.Initialize(elemList);

										foreach (IVisualElem elem in flatVisLst)
										{
											IVisualElemMember member =elem.GetVisualElemMember(Utilities.TEXT);
											if (member.Value != null && member.Value is string)										
											{												
												if (((string)member.Value).Equals(stOldText))
												{													
													member.Value = stNewText;
													elem.Repaint = true;
												}
											}										

											member = elem.GetVisualElemMember(Utilities.TOOLTIP);

											if (member.Value != null && member.Value is string)
											{																						
												if (((string)member.Value).Equals(stOldText))
												{													
													member.Value = stNewText;
													elem.Repaint = true;
												}
											}																	
										}
									}
									elemList.Update(VisualUpdateFlags.Elements);																		
								}
								finally
								{
									if (metaObject != null)
									{
										if (bModify)
										{
											SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
										}
									}
								}
							}
						}
					}
					catch(Exception ex)
					{
						errorList.Add(ex.Message);
					}
				}
		
				if (errorList.Count>0) 
				{
					string stMessage = TextListCommandHelper.BuildMessageBoxText(errorList,
						Strings.CannotUpdateTextIds,
						10);
					SystemInstances.Engine.MessageService.Error(stMessage);
				}
			}
			finally
			{
				// The lengthy operation is always finished, even when an update throws.
				progress.Finish ();
			}
		}

		/// <summary>
		/// This Method is needed by the Import/Export Functions in the Context Menus of the 
		/// Visualization-helpers. It Merges two TextListRows to one.
		/// If the defaults in both ListRows different and bMergeDefault is true, then the default value of rowFrom is taken
		/// else it will be ignored. If one Column (Raw) in the texts of the language has no String, then it will be substituted by
		/// the corresponding columns text of the other row. If both have one Raw and the values differ, then the rowFrom's value is taken. 
		/// Before caling this method you should make sure that in both ListRows the same amount of Languages (columns) are present. 
		/// other wise the merge will be difficult ;)
		/// The result of the merge will be placed and returned as row2 (rowInvolked).
		/// </summary>
		/// <param name="rowFrom">The path of the wrong ListRow</param>
		/// <param name="rowTo">The right and changed ListRow</param>
		/// <param name="bMergeDefault">Should the default be merged too?</param>
		/// <returns>The merged Row</returns>
		public static TextListRow MergeTextListRows(TextListRow rowFrom, TextListRow rowTo, bool bMergeDefault)
		{
			bool bEqual = rowFrom.Default == rowTo.Default;	
			bEqual = bEqual && rowFrom.LanguageTexts.Count == rowTo.LanguageTexts.Count;
			
			if (bEqual)
			{
				for (int i=0; i<rowFrom.LanguageTexts.Count;i++)
					bEqual = bEqual && rowFrom.LanguageTexts[i].Equals(rowTo.LanguageTexts[i]);
			}

			// Identical rows are both marked unchanged, and rowFrom is returned as it is.
			if (bEqual)
			{
				rowTo.Changed = rowFrom.Changed = false;
				return rowFrom;
			}
			
			// Rows with different language counts are not merged; rowFrom is returned untouched.
			if (rowFrom.LanguageTexts.Count!=rowTo.LanguageTexts.Count)
				return rowFrom;

			if (bMergeDefault)
				rowTo.Default = rowFrom.Default;

			// Both rows end up with the same texts per column. From ["", "B1"] and To ["A2",
			// "B2"], both become ["A2", "B1"]. An empty text in rowFrom is filled from rowTo; any
			// other text overwrites rowTo.
			for (int i=0; i<rowFrom.LanguageTexts.Count;i++)
			{				
				if(((string)rowFrom.LanguageTexts[i]).Length == 0)						
					rowFrom.LanguageTexts[i] = rowTo.LanguageTexts[i];
				else
					rowTo.LanguageTexts[i] = rowFrom.LanguageTexts[i];
			}

			return rowTo;
		}

		public static void AddNewLanguages(TextListObject textList, List<string> newLanguages)
		{
			// Languages are compared by position. With existing [en, de] and new [en, fr, de],
			// "fr" differs at index 1 and is inserted there, giving [en, fr, de]; "de" then
			// matches at index 2. Languages past the existing count are appended.
			for (int i=0; i<newLanguages.Count; i++)
			{
				string stLanguage = newLanguages[i];
				if (i < textList.Languages.Count)
				{
					if (!textList.Languages[i].Equals(stLanguage))
						textList.InsertLanguage(stLanguage, i);
					// else user deleted a language or changed the Languages Collection using RenameTextListLanguages
				}
				else
				{
					textList.AddLanguage(stLanguage);
				}
			}
		}		

		public static void AddLanguageTexts(ITextListRow row, string [] stTextComponents,List<string> stLoadedLanguages, ArrayList alTextListLanguages, int nStartIndex) 
		{
			// Exactly one text is added per text list language, in text list order, so the row's
			// column count always equals alTextListLanguages.Count.
			for (int i = 0 ; i < alTextListLanguages.Count ; i++)
			{
				string stLanguage = (string)alTextListLanguages[i];
				bool bLanguageFound = false;
				for  (int j = 0; j < stLoadedLanguages.Count ; j++)
				{
					if (String.Compare(stLoadedLanguages[j], stLanguage, StringComparison.OrdinalIgnoreCase) == 0)
					{
						bLanguageFound = true;
						// The text for loaded language j sits at column j + nStartIndex. With
						// nStartIndex 2, loaded [de, en] and list languages [EN, fr], the row gets
						// stTextComponents[3] and then an empty text, because "fr" was not loaded.
						if(stTextComponents.Length>j+nStartIndex)
							row.LanguageTexts.Add(stTextComponents[j + nStartIndex]);
						else
							row.LanguageTexts.Add(string.Empty);
						break;
						
					}
				}
				// add empty text if there was no entry in textlist file
				if (!bLanguageFound) 
				{
					row.LanguageTexts.Add(string.Empty);
				}
			}
		}
	}

	#region enums

	public enum TextListActionTypes : uint 
	{
		AddTextListRowAction,
		RemoveTextListRowAction,
		ChangeTestListRowAction,
		AddRemoveLanguageAction
	}

	#endregion

	/// <summary>
	/// Utility class for the TextList Excel files
	/// </summary>
	internal static class ExcelUtilities
	{
		/// <summary>
		/// Check if the string is masked
		/// MSDN: All double quotation marks within the option value must be represented by two double quotation marks
		/// </summary>
		public static bool IsMasked(string st)
		{
			// Null, and strings of two characters or fewer, never count as masked, so a lone pair
			// of quotes is kept as it is.
			if (st == null) 
				return false;
			
			if(st.Length <= 2)
				return false;
			
			return st.StartsWith("\"") && st.EndsWith("\"");
		}
		/// <summary>
		/// Remove one masking
		/// </summary>
		public static string UnMask(string st)
		{
			// The caller must pass a masked string. The outer quotes are dropped and doubled
			// quotes are collapsed, so "a""b" in quotes becomes a"b.
			Debug.Assert(st!=null);
			// remove first char
			st = st.Remove(0, 1);
			// remove last char
			st = st.Remove(st.Length - 1, 1);
			// replace masked quotation
			st = st.Replace("\"\"", "\"");
			return st;
		}
		/// <summary>
		/// If string is masked, the masking is removed
		/// </summary>
		public static string UnMaskIfNecessary(string st)
		{
			if (string.IsNullOrEmpty(st)) 
				return st;
			if (!IsMasked(st))
				return st;
			return UnMask(st);
		}
	}
}
