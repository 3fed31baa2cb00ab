/*
 * Finds library references in the primary project that have a newer installed version or a
 * hard-coded replacement, and lets the user choose an update for each one in a tree table.
 * NewVersionAvailable scans every object whose type is assignable to ILibManObject and fills both
 * _updateInformationList and _lmos. Initialize builds a PromptUpdateModel from that list. Save
 * reads the choices stored in each UpdateInformation, maps old display names to new ones, and
 * rewrites each object that uses an old name. SetAllItemsToNewestVersion picks the top version on
 * every row without asking, and those picks reach the project through Save. The provider class
 * returns a new control from each GetControl call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.VersionCompatibilityManager;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.IECTextEditor;
using System.Xml.Serialization;
using System.CodeDom.Compiler;

namespace PELTELOR.ElreVia.LibManEditor
{
	#region classLibVersionSelectionControl

	public class LibVersionSelectionControl : UserControl, IVersionSelectionControl
	{
		private IUndoManager _undoMgr = null;
		/// <summary>
		/// Marker version with all four parts at Int32.MaxValue. It is the only entry in
		/// AvailableUpdateVersions for a hard-coded replacement, where the target is given by
		/// HardCodedLibDisplayName rather than by a version number. System.Version overloads ==, so
		/// comparisons against it check values.
		/// </summary>
		internal static readonly Version NEWEST_VERSION = new Version(Int32.MaxValue, Int32.MaxValue, Int32.MaxValue, Int32.MaxValue);

		/// <summary>
		/// Component type id that ComponentManager uses in the constructor to create the undo
		/// manager.
		/// </summary>
		static readonly Guid GUID_UNDOMANAGER = new Guid("{80B00ACE-B8B1-454a-83F8-F96F29308EC6}");

		public LibVersionSelectionControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			_undoMgr = (IUndoManager)ComponentManager.Singleton.CreateInstance(GUID_UNDOMANAGER);
			Debug.Assert(_undoMgr != null);

		}

//-------------------------------------
// IVersionSelectionControl implementation
//-------------------------------------

		/// <summary>
		/// Called to find out whether this version selection control can do anything for the current project.
		/// </summary>
		/// <param name="bAutomaticCheck">
		/// True at automatic check when opening the project (which may be undesireable to prompt).
		/// False from ProjectCompare or any command that lets the user ask for that explicitly.
		/// </param>
		/// <returns>True if there are new versions available, false otherwise.</returns>
		public bool NewVersionAvailable(bool bAutomaticCheck)
		{
			// The project is rescanned on every call, replacing both cached lists. GetLibraries
			// returns null when the project has no lib-man objects and an empty list when nothing
			// newer exists, and both cases give false.
			_updateInformationList = GetLibraries();
			if (_updateInformationList != null && _updateInformationList.Count > 0)
				return true;//New version available

			return false;
		}

		/// <summary>
		/// Called after NewVersionAvailable() to initialize the user control and check whether
		/// user interaction is required at all.
		/// </summary>
		public void Initialize()
		{
			// Reuses the list from NewVersionAvailable and rescans only when it is missing or
			// empty. A null result shows the no-libraries note; an empty list gives a model with
			// the single "all up to date" dummy row.
			if (_updateInformationList == null || _updateInformationList.Count == 0)
				_updateInformationList = GetLibraries();

			if (_updateInformationList != null)
			{
				_treeTableView.Model = new PromptUpdateModel(_updateInformationList);

				_noteLabel.Text = String.Format(Strings.VersionSelectionControlDescription, Strings.UpdateAction);
			} 
			else
			{
				_noteLabel.Text = Strings.VersionSelection_NoLibrariesFound;
			}
		}

		/// <summary>
		/// Called to commit the user's decision. May be called multiple times with the same
		/// results.
		/// </summary>
		public void Save()
		{
			// With nothing offered, Save returns at once, so repeated calls after an empty scan
			// never open any object for modification.
			if(_updateInformationList == null || _updateInformationList.Count<1)
			{
				return;
			}

			// Commit edit.
			foreach(TreeTableViewNode node in _treeTableView.Nodes)
				node.EndEdit(3 /* column UpdateAction */, false);

			// Build map from old to new library display names.
			LDictionary<string, string> mapOldLibraryToNewLibraryDisplayName = new LDictionary<string, string>();
			// The EndEdit calls above push an open combo box edit in column 3 into
			// PromptUpdateNode.SetValue, so SelectedUpdateVersion is current before this loop
			// reads it. A null selection means the row was left at "do not update".
			foreach (UpdateInformation s in _updateInformationList)
			{
				if (s.SelectedUpdateVersion != null)
				{
					if (s.SelectedUpdateVersion == NEWEST_VERSION)
					{
						// Placeholder rows carry "Name = Resolution" as built by
						// GetDisplayNameForPlaceholderItem. For example "Util = Util, 1.0
						// (Vendor)" becomes the key "#Util", which is the placeholder item's own
						// Name, so Save's second pass can find it.
						if (s.DisplayName.Contains(" = "))
						{
							int idxEQ = s.DisplayName.IndexOf(" = ");
							string placeHolder = "#" + s.DisplayName.Substring(0, idxEQ);
							mapOldLibraryToNewLibraryDisplayName[placeHolder] = s.HardCodedLibDisplayName;
						}
						else
							mapOldLibraryToNewLibraryDisplayName[s.DisplayName] = s.HardCodedLibDisplayName;
					}
					else
						mapOldLibraryToNewLibraryDisplayName[s.DisplayName] = String.Format("{0}, {1} ({2})", s.Title, s.SelectedUpdateVersion.ToString(), s.Company);
				}
			}
			// Apply map to all lib-man objects.
			if(mapOldLibraryToNewLibraryDisplayName.Count>0)
			{
				// Each object is handled in two passes. The first pass works on the read copy from
				// GetObjectToRead and stops at the first item whose name is a map key. Only a
				// match opens the object for modification.
				foreach (ILibManObject lmo in _lmos)
				{
					bool bNeedsChange = false;

					// First run keeping the object unlocked for better performance.
					IEnumerable<ILibManItem> candidateLibraries = GetCandidateLibraries(lmo);
					foreach (ILibManItem lmi in candidateLibraries)
					{
						string stLibDisplayName = lmi.Name;
						IManagedLibrary library;
						if (lmi is IManagedLibManItem)
						{
							library = ((IManagedLibManItem) lmi).ManagedLibrary;
							// A managed item whose library is not installed still counts if its
							// name maps to a target that FindLibrary resolves. Otherwise the item
							// is skipped.
							if (library == null)
							{
								string stNew = String.Empty;
								if (mapOldLibraryToNewLibraryDisplayName.TryGetValue(lmi.Name, out stNew))
								{
									IManagedLibraryRepository repo;
									library = Common.ManagedLibraryMgr.FindLibrary(stNew, out repo);
								}
								if (library == null)
									continue;
							}
						}
						else if (lmi is IPlaceholderLibManItem)
						{
							string stEffectiveResolutionDisplayName = String.Empty;
							// The return value is not checked, and the out value becomes the
							// lookup key either way.
							IsUnboundPlaceholder(lmi, out stEffectiveResolutionDisplayName);

							stLibDisplayName = stEffectiveResolutionDisplayName;
						}
						else
							continue;

						if (mapOldLibraryToNewLibraryDisplayName.ContainsKey(stLibDisplayName))
						{
							bNeedsChange = true;
							break;
						}
					}

					// Second run, changing is needed
					if (bNeedsChange)
					{
						IMetaObject metaObject = null;
						try
						{
							// GetObjectToModify gives a writable object that must be handed back
							// through SetObject. The finally block commits it with true unless the
							// catch has already handed it back. A continue inside the try still
							// runs the finally block.
							metaObject = SystemInstances.ObjectMgr.GetObjectToModify(
								lmo.MetaObject.ProjectHandle, lmo.MetaObject.ObjectGuid);
							Debug.Assert(metaObject != null);

							ILibManObject palmoModify = metaObject.Object as ILibManObject;
							if (palmoModify == null)
								continue;

							// Candidates are collected again from the writable object so that
							// Remove and Add below act on that object's own items.
							candidateLibraries = GetCandidateLibraries(palmoModify);
							foreach (ILibManItem libmanItem in candidateLibraries)
							{
								if (libmanItem is IManagedLibManItem || libmanItem is IPlaceholderLibManItem)
								{
									//get the right library name
									string libName = libmanItem.Name;
									string effectiveResultionDisplayName = String.Empty;
									bool bIsUnboundedPlaceholder = false;
									// An unbound placeholder is looked up by its effective
									// resolution. Other placeholders and managed items are looked
									// up by Name, such as "#Util", which matches the keys built
									// for hard-coded entries.
									if (IsUnboundPlaceholder(libmanItem, out effectiveResultionDisplayName))
									{
										libName = effectiveResultionDisplayName;
										bIsUnboundedPlaceholder = true;
									}

									ILibManItem newLibraryItem = null;
									IManagedLibrary library = null;
									string newDisplayName = String.Empty;

									// get the "new" library
									if (mapOldLibraryToNewLibraryDisplayName.TryGetValue(libName, out newDisplayName))
									{
										// Library repository wildcard, only available for objects that can handle placeholders.
										if (lmo is ILibManObject5 && newDisplayName.Contains("*"))
										{
											// A target name containing "*" is turned into an item
											// directly, without a FindLibrary lookup.
											newLibraryItem = ((ILibManObject5)(object)lmo).CreateManagedLibManItem(newDisplayName, -1);
										}
										else
										{
											IManagedLibraryRepository repo;
											library = Common.ManagedLibraryMgr.FindLibrary(newDisplayName, out repo);
											// If the target library cannot be found, the old item
											// stays unchanged.
											if (library == null)
												continue;

											// An unbound placeholder is not replaced. Its
											// redirection is pointed at the new display name under
											// the name without "#", so "#Util" is redirected as
											// "Util". newLibraryItem stays null, which skips the
											// Remove and Add below.
											if (bIsUnboundedPlaceholder && palmoModify is ILibManObject5)
											{
												string stPlaceholderName = libmanItem.Name;
												if (stPlaceholderName.StartsWith("#"))
													stPlaceholderName = stPlaceholderName.Substring(1);
												IPlaceholderRedirection redirection = ((ILibManObject5)(object)palmoModify).PlaceholderRedirection;
												if (redirection != null)
													redirection.SetRedirectedPlaceholderResolution(stPlaceholderName, newDisplayName);
											}
											else
												newLibraryItem = palmoModify.CreateManagedLibManItem(library);
										}
									}
									// The replacement keeps the old namespace, and each old
									// parameter value is written by key into the dictionary
									// returned by the new item before the items are swapped.
									if (newLibraryItem != null)
									{
										newLibraryItem.Namespace = libmanItem.Namespace;

										//copy parameter values
										Dictionary<string, IExpression> parameterValues = null;
										if (libmanItem is ILibManItem3)
											parameterValues = ((ILibManItem3)libmanItem).GetParameterValues();
										if (newLibraryItem is ILibManItem3 && parameterValues != null)
										{
											Dictionary<string, IExpression> newParameterValues =
												((ILibManItem3)newLibraryItem).GetParameterValues();
											if (newParameterValues != null)
											{
												foreach (KeyValuePair<string, IExpression> keyValuePair in parameterValues)
												{
													newParameterValues[keyValuePair.Key] = keyValuePair.Value;
												}
											}
										}

										// if libraries were changed successfully replace lib in the lmo
										palmoModify.Remove(libmanItem);
										palmoModify.Add(newLibraryItem);

									}
								}
							}
						}
						catch
						{
							// Any exception hands the object back with false, discarding its
							// changes, and nulls it so the finally block does not commit it.
							// Processing goes on with the next object.
							if (metaObject != null && metaObject.IsToModify)
							{
								SystemInstances.ObjectMgr.SetObject(metaObject, false, null);
								metaObject = null;
							}
						}
						finally
						{
							if (metaObject != null && metaObject.IsToModify)
							{
								SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true only for an IPlaceholderLibManItem4 whose
		/// EffectiveResolutionIgnoreRedirection is null while EffectiveResolution has a non-blank
		/// display name. That display name is returned through the out value. A null item or any
		/// other case gives false and String.Empty.
		/// </summary>
		private bool IsUnboundPlaceholder(ILibManItem lmi, out string stEffectiveResolutionDisplayName)
		{
			bool bIsUnboundPlaceholder = false;
			stEffectiveResolutionDisplayName = String.Empty;
			if (lmi != null)
			{
				if (lmi is IPlaceholderLibManItem4 && ((IPlaceholderLibManItem4)lmi).EffectiveResolutionIgnoreRedirection == null &&
					((IPlaceholderLibManItem)lmi).EffectiveResolution != null && !String.IsNullOrWhiteSpace(((IPlaceholderLibManItem)lmi).EffectiveResolution.DisplayName))
				{
					stEffectiveResolutionDisplayName = ((IPlaceholderLibManItem4)lmi).EffectiveResolution.DisplayName;
					bIsUnboundPlaceholder = true;
				}
			}
			return bIsUnboundPlaceholder;
		}

		/// <summary>
		/// For a placeholder named "#X" (length over 1), returns "X = resolution", preferring the
		/// effective resolution over the default one. For example, "#Util" with default "Util, 1.0
		/// (Vendor)" gives "Util = Util, 1.0 (Vendor)". With neither resolution the raw name is
		/// returned, and any other item gives String.Empty.
		/// </summary>
		private string GetDisplayNameForPlaceholderItem(ILibManItem lmi)
		{
			if ((lmi is IPlaceholderLibManItem) && 
				(lmi.Name != null) &&
				(lmi.Name.Length > 1) &&
				(lmi.Name.StartsWith("#")))
			{
				string plcResolution = String.Empty;
				if (((IPlaceholderLibManItem)lmi).EffectiveResolution != null)
					plcResolution = ((IPlaceholderLibManItem)lmi).EffectiveResolution.DisplayName;
				else if (((IPlaceholderLibManItem)lmi).DefaultResolution != null)
					plcResolution = ((IPlaceholderLibManItem)lmi).DefaultResolution;
				else
					return lmi.Name;
				return lmi.Name.Substring(1) + " = " + plcResolution;
			}

			return String.Empty;
		}

        /// <summary>
        /// Called to abandon the user's decision. May be called multiple times with the same
        /// results.
        /// </summary>
		public void Cancel()
		{
		}

        /// <summary>
        /// Called to automatically set all libraries usages of the devices in the given project to the newest version.
        /// </summary>
        /// <returns>Information which library usage was changed or null, if nothing changed</returns>
		public Dictionary<string, string> SetAllItemsToNewestVersion()
		{
			// Returns null when no model has been set or when no row changed. Otherwise the result
			// maps a description of each changed row to its new target.
			Dictionary<string, string> result = new Dictionary<string, string>();
            if(_treeTableView.Model == null)
                return null;
			
			for (int i = 0; i < _treeTableView.Model.Sentinel.ChildCount; i++)
			{
				// The cast skips the dummy row, which is not a PromptUpdateNode.
				PromptUpdateNode node = _treeTableView.Model.Sentinel.GetChild(i) as PromptUpdateNode;

				if (node != null)
				{
					object nodeValue1 = node.GetValue(1/*COLIDX_VERSION*/);
					object nodeValue2 = node.GetValue(2/*COLIDX_RECOMMENDED_VERSION*/);
					// Versioned rows give an ExactVersion in column 1 and a Version in column 2.
					// Rows whose versions print the same are skipped, and each key is "Title
					// (Company): old version".
					if (nodeValue1 is ExactVersion && nodeValue2 is Version)
					{
						ExactVersion oldVersion = nodeValue1 as ExactVersion;
						Version newVersion = nodeValue2 as Version;
						if(oldVersion.ToString()!=newVersion.ToString())
						{
							if (node.SetNewestVersion())
							{
								result.Add((string) node.GetValue(0) + ": " + oldVersion.ToString(), newVersion.ToString());
							}
						}
					}
					else if (nodeValue2 is String)
					{
						if (node.SetNewestVersion())
						{
							result[(string) node.GetValue(0)] = (string)nodeValue2;
						}
					}
				}
			}
			if (result.Count > 0)
				return result;
			return null;
		}

//-------------------------------------
// Implementation
//-------------------------------------

		private ICollection<UpdateInformation> _updateInformationList = new LList<UpdateInformation>();
		/// <summary>
		/// Read copies of every lib-man object, filled by GetLibraries and walked by Save.
		/// </summary>
		private ICollection<ILibManObject> _lmos = new LList<ILibManObject>();

		/// <summary>
		/// Builds at most one entry per display name. The first object that produces a name wins,
		/// and system libraries are skipped. A placeholder that is not unbound gets no parsed title
		/// or version, so only the hard-coded lookup can produce an entry for it.
		/// </summary>
		private ICollection<UpdateInformation> GetLibraries()
		{
			LList<UpdateInformation> result = new LList<UpdateInformation>();

			// Loop over lib-man objects
			_lmos = GetLibManObjectList();

			if (_lmos.Count == 0)
				return null;
			
			foreach (ILibManObject lmo in _lmos)
			{
				IEnumerable<ILibManItem> candidateLibraries = GetCandidateLibraries(lmo);
					
				foreach (ILibManItem lmi in candidateLibraries)
				{
					AbstractVersion currentVersion = null;
					string title = string.Empty, company = string.Empty, titleAndCompany = string.Empty;
					string libName = string.Empty;

					if (lmi.SystemLibrary)
						continue;

					if (lmi is IManagedLibManItem)
					{
						Common.ParseDisplayName(lmi.Name,
							out title, out currentVersion, out company);
						titleAndCompany = lmi.Name;
						libName = lmi.Name;
					}
					else if (lmi is IPlaceholderLibManItem)
					{
						string stEffectiveResolutionDisplayName = String.Empty;
						if (IsUnboundPlaceholder(lmi, out stEffectiveResolutionDisplayName))
						{
							libName = stEffectiveResolutionDisplayName;
							Common.ParseDisplayName(libName, out title, out currentVersion, out company);
						}
						else
						{
							titleAndCompany = GetDisplayNameForPlaceholderItem(lmi);
						}
					}
					else
						continue;

					LList<Version> newerLibraryVersions = new LList<Version>();
				
					UpdateInformation updateInformation = null;
				
					string updateTo = string.Empty;
					string sTitle = string.Empty, sCompany = string.Empty;
					// A non-empty result means the item has a hard-coded replacement. The first
					// installed library with the matching title and company then yields a single
					// NEWEST_VERSION entry, and no version comparison is done.
					string hardCoded = HardCodedUpdateProvider.Singleton.LookForHardCodedLibrary(lmi.Name, out sTitle, out sCompany);

					foreach (IManagedLibrary library in Common.ManagedLibraryMgr.GetAllLibraries(true))
					{
						if (hardCoded != string.Empty)//try to get the "known" library
						{
							if (library.Title != sTitle || library.Company != sCompany)
								continue;
							updateInformation = new UpdateInformation(titleAndCompany,
							                                          new Version[] { NEWEST_VERSION }, hardCoded);
							break;
						}
						else if (library.Title == title &&
						         library.Company == company &&
						         currentVersion is ExactVersion &&
						         (Version) library.Version > ((ExactVersion) currentVersion).ToVersion())
						{
							newerLibraryVersions.Add((Version)library.Version);
						}
					}						
					if (newerLibraryVersions.Count > 0)
					{
						newerLibraryVersions.Sort();
						updateInformation = new UpdateInformation(libName, 
							newerLibraryVersions.ToArray(), string.Empty);
					}
					
					bool exists = false;
					if (updateInformation != null)
					{
						foreach (UpdateInformation inf in result)
						{
							if (inf.DisplayName == updateInformation.DisplayName)
							{
								exists = true;
							}
						}
						if (!exists)
							result.Add(updateInformation);
					}
				}
			}

			return result;
		}
		
		/// <summary>
		/// Takes every item from GetAllLibraries(false), then adds only the unbound placeholders
		/// from GetAllLibraries(true). The hash set keeps an item from appearing twice.
		/// </summary>
		private LHashSet<ILibManItem> GetCandidateLibraries(ILibManObject lmo)
		{
		    string stUnused;
			LHashSet<ILibManItem> candidateLibraries = new LHashSet<ILibManItem>();
			ILibManItem[] libArray = lmo.GetAllLibraries(false);
			if (libArray != null)
			{
				foreach (ILibManItem lmi in libArray)
				{
					candidateLibraries.Add(lmi);
				}
			}
			libArray = lmo.GetAllLibraries(true);
			if (libArray != null)
			{
				foreach (ILibManItem lmi in libArray)
				{
					if (lmi is IPlaceholderLibManItem && IsUnboundPlaceholder(lmi, out stUnused)
						&& !candidateLibraries.Contains(lmi))
						candidateLibraries.Add(lmi);
				}
			}
			return candidateLibraries;
		}
		
		/// <summary>
		/// The type is checked on the stub before the object is loaded. Objects that throw while
		/// being read are left out without notice.
		/// </summary>
		private ICollection<ILibManObject> GetLibManObjectList()
		{
			LList<ILibManObject> result = new LList<ILibManObject>();
			int handle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
			Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(handle);

			foreach (Guid g in guids)
			{
				IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(handle, g);

				if (typeof(ILibManObject).IsAssignableFrom(metaObjectStub.ObjectType))
				{
					try
					{
						IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(handle, g);
						result.Add(metaObject.Object as ILibManObject);
					}
					catch
					{}
				}
			}
			
			return result;
		}
		
#region Windows-generiert
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibVersionSelectionControl));
            this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.label1 = new System.Windows.Forms.Label();
            this._noteLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _treeTableView
            // 
            resources.ApplyResources(this._treeTableView, "_treeTableView");
            this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._treeTableView.DoNotShrinkColumnsAutomatically = false;
            this._treeTableView.GridLines = false;
            this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._treeTableView.HideSelection = false;
            this._treeTableView.ImmediateEdit = false;
            this._treeTableView.Indent = 20;
            this._treeTableView.KeepColumnWidthsAdjusted = true;
            this._treeTableView.Model = null;
            this._treeTableView.MultiSelect = false;
            this._treeTableView.Name = "_treeTableView";
            this._treeTableView.OpenEditOnDblClk = true;
            this._treeTableView.ReadOnly = false;
            this._treeTableView.Scrollable = true;
            this._treeTableView.ShowLines = false;
            this._treeTableView.ShowPlusMinus = false;
            this._treeTableView.ShowRootLines = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _noteLabel
            // 
            resources.ApplyResources(this._noteLabel, "_noteLabel");
            this._noteLabel.BackColor = System.Drawing.SystemColors.Info;
            this._noteLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._noteLabel.ForeColor = System.Drawing.Color.Blue;
            this._noteLabel.Name = "_noteLabel";
            // 
            // LibVersionSelectionControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._noteLabel);
            this.Controls.Add(this._treeTableView);
            this.Controls.Add(this.label1);
            this.MinimumSize = new System.Drawing.Size(580, 486);
            this.Name = "LibVersionSelectionControl";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
		private TreeTableView _treeTableView;
		private Label label1;
		private Label _noteLabel;
#endregion
	}

	#endregion //classLibVersionSelectionControl

	#region classVersionSelectionControlProvider

	/// <summary>
	/// The framework gets a new control from each GetControl call, so scan results are never shared
	/// between prompts.
	/// </summary>
	[TypeGuid("{D2961266-D6B7-4363-B1A5-3314FA2E798C}")]
	public class VersionSelectionControlProvider :
		PELTELOR.ElreVia.VersionCompatibilityManager.IVersionSelectionControlProvider
	{
        public UserControl GetControl()
        {
            return new LibVersionSelectionControl();
        }

        public string ProviderName
        {
            get
            {
                return Strings.VersionSelectionProviderName;
            }
        }
    }

	#endregion // class VersionSelectionControlProvider
}
