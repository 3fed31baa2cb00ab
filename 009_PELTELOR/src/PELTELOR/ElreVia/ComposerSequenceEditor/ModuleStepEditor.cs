/*
 * Shows a tree of module instances as a grid of step tiles in an MSEGfxControl and edits them.
 * Reload stores the instance, then ReloadWithObject rebuilds m_SequenceLookUp from the owned
 * instance tree, links each step to the steps that follow it, assigns grid rows and columns,
 * centers the rows and hands the steps to the graphics control. Project-structure, option and
 * online events start the same rebuild, and an online application blocks the edit commands.
 * Renames, parameter, comment and IO changes, deletes and pastes are undoable actions recorded in
 * m_UndoMng. Copied nodes sit in a static stream that every editor instance shares.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Options;

using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.OnlineUI;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Composer;


using System.IO;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
	public class ModuleStepEditor : UserControl, IModuleStepEditor, IModuleInstanceSubeditor, IPrintableEx
	{
		#region ***** Fields *****

		/// <summary>
		/// Static, so a selection copied in one editor can be pasted into any other
		/// ModuleStepEditor; it stays null until the first copy, and paste stays disabled until
		/// then.
		/// </summary>
		static Stream s_PasteStream = null;
		/// <summary>
		/// Number of top-level nodes in the last copy, after nested selections were dropped;
		/// PasteStreamToNode uses it to know how many pasted nodes to record for undo.
		/// </summary>
		static int s_iPasteRootNodes = 0;

		/// <summary>
		/// Project handle taken from the primary project in Reload; the edit and existence checks
		/// below run against it.
		/// </summary>
		int m_nProj;

		IModuleInstanceEditor m_MIE = null;
		IModuleInstance m_ModuleInstance = null;

		IUndoManager m_UndoMng = null;

		/// <summary>
		/// Maps each owned instance's InstanceGuid to its step; cleared and refilled on every
		/// rebuild, so it holds only the current tree.
		/// </summary>
		Dictionary<Guid, ISequenceStep> m_SequenceLookUp;
		/// <summary>
		/// Step of the reloaded instance itself; layout starts from it.
		/// </summary>
		ISequenceStep m_StartSeq = null;

		/// <summary>
		/// While true, project-structure changes made under the edited instance do not clear the
		/// undo stack.
		/// </summary>
		bool m_bMSEEdit = false;

		OnlineState m_OnlineState;

		/// <summary>
		/// Guards UnlogEvents so that handle destruction followed by Dispose unsubscribes only
		/// once.
		/// </summary>
		bool m_bDisposed = false;

		private IContainer components = null;
		private MSEGfxControl m_MSEGfxControl;

		#endregion Fields

		#region ***** ***** Constructor und Init ***** *****

		/// <summary>
		/// Shared by both constructors. It subscribes to project closing, to structure changes of
		/// the project that is primary at this moment, to option changes and to four online-manager
		/// events, and creates the undo manager. UnlogEvents must remove each of these
		/// subscriptions again.
		/// </summary>
		private void InitializeModuleStepEditor()
		{
			this.InitializeComponent();

			m_SequenceLookUp = new Dictionary<Guid, ISequenceStep>();

			IObjectManager4 om = (IObjectManager4)SystemInstances.ObjectMgr;
			om.ProjectClosing += new ProjectClosingEventHandler(OnProjectClosing);

			IProjectStructure projStruct = OH.OM.GetProjectStructure(Common.PrimaryProject().Handle);
			projStruct.Changed += new EventHandler<PSChangedEventArgs>(OnProjectStructureChanged);

			SystemInstances.OptionStorage.OptionChanged += new OptionEventHandler(OnOptionChanged);

			m_UndoMng = ComponentManager.Singleton.CreateInstance(MSEH.GUID_UNDO_MANAGER) as IUndoManager;

			// onlinezeug
			IOnlineManager8 onlMgr = SystemInstances.OnlineMgr as IOnlineManager8;
			onlMgr.AfterApplicationLogin += new AfterApplicationLoginEventHandler(OnApplicationStateChanged);
			onlMgr.AfterApplicationLogout += new AfterApplicationLogoutEventHandler(OnApplicationStateChanged);
			onlMgr.AfterApplicationDownload2 += new AfterApplicationDownload2EventHandler(OnApplicationStateChanged);
			onlMgr.ApplicationStateChanged += new ApplicationStateChangedEventHandler(OnApplicationStateChanged);

			this.HandleDestroyed += new EventHandler(OnHandleDestroyed);

			m_bDisposed = false;
		}

		public ModuleStepEditor()
		{
			InitializeModuleStepEditor();
		}

		public ModuleStepEditor(IModuleInstanceEditor MIE)
		{
			// Set before the shared init; Reload builds nothing while this is null, so the
			// parameterless constructor yields an editor that stays empty.
			m_MIE = MIE;

			InitializeModuleStepEditor();
		}

		private void InitializeComponent()
		{
			this.m_MSEGfxControl = new MSEGfxControl();
			this.SuspendLayout();
			// 
			// m_MSEGfxControl
			// 
			this.m_MSEGfxControl.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
				| AnchorStyles.Left)
				| AnchorStyles.Right)));
			this.m_MSEGfxControl.Location = new System.Drawing.Point(0, 0);
			this.m_MSEGfxControl.Name = "m_MSEGfxControl";
			this.m_MSEGfxControl.Size = new System.Drawing.Size(797, 800);
			this.m_MSEGfxControl.TabIndex = 0;
			// 
			// ModuleStepEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.m_MSEGfxControl);
			this.Name = "ModuleStepEditor";
			this.Size = new System.Drawing.Size(800, 800);
			this.ResumeLayout(false);
		}

		#endregion ***** ***** Constructor und Init ***** *****

		void OnHandleDestroyed(object sender, EventArgs e)
		{
			// The control can lose its handle before Dispose runs, so unsubscribing happens here
			// as well; the m_bDisposed flag keeps the second call from repeating it.
			UnlogEvents(true);
		}

		/// <summary>
		/// Removing a newly created delegate works because C# delegate removal matches on target
		/// and method, not on the delegate instance. The project-structure handler is removed only
		/// if a primary project and its structure still exist at this point.
		/// </summary>
		void UnlogEvents(bool disposing)
		{
			if (m_bDisposed == false)
			{
				IOnlineManager8 onlMgr = SystemInstances.OnlineMgr as IOnlineManager8;
				onlMgr.AfterApplicationLogin -= new AfterApplicationLoginEventHandler(OnApplicationStateChanged);
				onlMgr.AfterApplicationLogout -= new AfterApplicationLogoutEventHandler(OnApplicationStateChanged);
				onlMgr.AfterApplicationDownload2 -= new AfterApplicationDownload2EventHandler(OnApplicationStateChanged);
				onlMgr.ApplicationStateChanged -= new ApplicationStateChangedEventHandler(OnApplicationStateChanged);

				SystemInstances.OptionStorage.OptionChanged -= new OptionEventHandler(OnOptionChanged);

				IObjectManager4 om = (IObjectManager4)SystemInstances.ObjectMgr;
				om.ProjectClosing -= new ProjectClosingEventHandler(OnProjectClosing);

				if (Common.PrimaryProject() != null)
				{
					IProjectStructure projStruct = OH.OM.GetProjectStructure(Common.PrimaryProject().Handle);
					if (projStruct != null)
						projStruct.Changed -= new EventHandler<PSChangedEventArgs>(OnProjectStructureChanged);
				}

				if (m_SequenceLookUp != null)
				{
					m_SequenceLookUp.Clear();
				}

				MSECellConstants.Dispose(disposing);

				// Set last, so every later call, from Dispose or from handle destruction, skips
				// all the work above.
				m_bDisposed = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Called only on the disposing path; the finalizer path (disposing false) touches
				// no other objects.
				UnlogEvents(disposing);
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region ***** Interface ModuleStepEditor *****

		public GfxCell RightClickedCell
		{
			get { return m_MSEGfxControl.RightClickedCell; }
		}

		public GfxCellCollection SelectedCells
		{
			get { return m_MSEGfxControl.SelectedCells; }
		}

		public IUndoManager UndoManager
		{
			get { return m_UndoMng; }
		}

		/// <summary>
		/// Flag which determines if SqEdChanges in combination with InstanceModification shall cause ReloadWithOldObject()
		/// </summary>
		public bool MSEEdit
		{
			get { return m_bMSEEdit; }
			set { m_bMSEEdit = value; }
		}

		public MSEGfxControl MSEGfxControl
		{
			get { return m_MSEGfxControl; }
		}

		public IModuleInstanceEditor ModuleInstanceEditor
		{
			get { return m_MIE; }
		}

		public bool IsOnline
		{
			// Online means CheckIfOnlineApplication found a logged-in application that is running
			// or halted; it resets the application guid to Guid.Empty in every other case.
			get { return m_OnlineState.OnlineApplication != Guid.Empty; }
		}

		public OnlineState OnlineState
		{
			get { return m_OnlineState; }
		}
		#endregion Interface

		#region ***** IPrintable *****

		/// <summary>
		/// Rebuilds the layout first so the printer gets up-to-date steps, then prints every step
		/// in the lookup.
		/// </summary>
		public IPrintPainterEx CreatePrintPainter(long nPosition, int nLength)
		{
			// updaten alle Instances sind diep
			ReloadWithOldObject();

			return new MSEPrinter(m_SequenceLookUp.Values, this);
		}

		#endregion

		/// <summary>
		/// Returns null for an instance that is not in the current tree or was added after the last
		/// rebuild.
		/// </summary>
		public ISequenceStep GetSequenceStep(IModuleInstance mi)
		{
			ISequenceStep ss;

			if (m_SequenceLookUp.TryGetValue(mi.InstanceGuid, out ss))
				return ss;

			return null;
		}

		#region ***** Event Methods *****

		private void OnApplicationStateChanged(object sender, OnlineEventArgs e)
		{
			// All four online events come here; the state is worked out again from scratch for the
			// application guid they carry.
			CheckIfOnlineApplication(e.GuidObject);
		}

		void OnOptionChanged(object sender, OptionEventArgs e)
		{
			// Only changes to the user-options key rebuild; other option changes are ignored.
			if (e.OptionKey.Equals(MSEConstantOptions.UserOptions))
				ReloadWithOldObject();
		}

		void OnProjectClosing(object sender, ProjectClosingEventArgs e)
		{
			// Unsubscribes from the structure of the project that is closing, which is not always
			// the one subscribed to in the constructor.
			IProjectStructure projStruct = OH.OM.GetProjectStructure(e.ProjectHandle);
			projStruct.Changed -= new EventHandler<PSChangedEventArgs>(OnProjectStructureChanged);
		}

		/// <summary>
		/// Rebuilds the tree when a composer object under the project changes, and clears undo
		/// history when the change did not come from this editor. Any change that ends up setting
		/// bModified causes one rebuild after the whole batch.
		/// </summary>
		void OnProjectStructureChanged(object sender, PSChangedEventArgs e)
		{
			bool bModified = false;

			// ziemlich kompliziert: selbst root nicht mehr da -> null, oder Guid stimmt nicht, dann einfach Fenster schliessen, wenn geht
			Guid guidInstance = Guid.Empty;
			try
			{
				if (m_ModuleInstance == null)
					return;

				// Captured once so the ancestor walk and the existence checks below compare
				// against the same guid.
				guidInstance = m_ModuleInstance.InstanceGuid;
			}
			catch (NullReferenceException)
			{
				// wenn die ModuleInstance nicht mehr existiert, ist alles schon geschehen *uiii*
				return;
			}

			foreach (IPSChange iPSChange in e.Changes)
			{
				// The application composer's objects (the stand-in composer's, in the platform assembly).
				if (typeof(ComposerObject).IsAssignableFrom(iPSChange.AffectedNode.ObjectType))
				{
					// Changes made from outside this editor under the edited instance could make
					// the recorded undo steps invalid, so the whole undo stack is dropped. The
					// walk goes from the changed node up through its parents and stops at the
					// first match.
					if (m_bMSEEdit == false)
					{
						// wenn direkt im pou etwas geaendert wird, koennte man undomanger clearen
						// erschwerend kommt hinzu, dass man im MSE auch aendert, da ganzer Baum pauschal behandelt wird!!
						for (IPSNode node = iPSChange.AffectedNode; node != null; node = node.ParentNode)
						{
							Guid guid = node.ObjectGuid;

							if (guid.Equals(guidInstance))
							{
								m_UndoMng.Clear();
								break;
							}
						}
					}

					IObject iObj = iPSChange.AffectedNode.GetObject(false);
					// Module instances that carry a module-step declaration get the root and
					// existence checks below; every other composer object, such as a slot or
					// reference, marks the tree modified outright.
					if (typeof(IModuleInstanceObject).IsAssignableFrom(iObj.GetType()) == true)
					{
						IModuleInstanceObject mIO = iObj as IModuleInstanceObject;
						IModule mD = mIO.MetaData;
						if (mD != null)
						{
							IModuleStepDecl mSD = (IModuleStepDecl)mD.GetExtensionDecl(ModuleStepDeclCreator.ID);

							if (mSD != null)
							{
								if (mSD.IsRoot == true)
								{
									// das heisst einfach man ist wieder online und neuer shadow pou gescheit
									// das neu pou ist fuer einen moment gar nicht da und bekommt im naechsten call to this das attribut root
									// im falle des umbenannten pou: ist bereits da
									if (iPSChange.Action == PSChangeAction.Downloaded)
										return;
									// Changed, Added and Moved on a root step reload only while
									// the edited instance still exists; if it is gone, the loop
									// goes on to the next change without setting the flag.
									if (iPSChange.Action == PSChangeAction.Changed || iPSChange.Action == PSChangeAction.Added || iPSChange.Action == PSChangeAction.Moved)
									{
										// nur wenn pou noch vorhanden - relevant bei Move vermutlich nicht
										if (OH.OM.ExistsObject(m_nProj, guidInstance))
											bModified = true;
										else
											continue;
									}
								}
								else
								{
									// A change to a non-root step reloads only while the edited
									// instance exists; a missing instance leaves the flag
									// untouched.
									if (OH.OM.ExistsObject(m_nProj, guidInstance))
										bModified = true;
								}
							}
						}
					}
					else
						bModified = true;

				}
			}

			// Rebuilds from the stored instance, not from the changed node.
			if (bModified == true)
			{
				ReloadWithObject(m_ModuleInstance);

				// das rechte Fenster muss selbst auf das Neuladen reagieren und wieder focus einnehmen
				Focus();
			}
		}

		#endregion Event Methods

		#region ***** Button behaviour and Online changes *****
		/// <summary>
		/// Clears the online state first, so a logout, an empty guid or a stopped application all
		/// leave the editor offline. Only a logged-in application that is running or halted sets
		/// the guid and the instance path and rebuilds. The offline path does no rebuild and no
		/// refresh.
		/// </summary>
		public void CheckIfOnlineApplication(Guid appGuid)
		{
			m_OnlineState.OnlineApplication = Guid.Empty;
			m_OnlineState.InstancePath = string.Empty;

			if (appGuid == Guid.Empty)
				return;

			IOnlineApplication15 oa = SystemInstances.OnlineMgr.GetApplication(appGuid) as IOnlineApplication15;
			if (oa.IsLoggedIn == true)
			{
				if (oa.ApplicationState == ApplicationState.Running || oa.ApplicationState == ApplicationState.Halted)
				{
					// falls gerade editiert wird, dann haut man sich gleich auf den Deckel
					if (m_MSEGfxControl.IsEditing() == true)
						m_MSEGfxControl.ResetEditing();

					// From here on IsOnline is true, so CanExecuteStandardCommand refuses every
					// edit command.
					m_OnlineState.OnlineApplication = oa.ApplicationGuid;
					m_OnlineState.InstancePath = SystemInstances.LanguageModelMgr.GetApplicationNameByGuid(oa.ApplicationGuid);
					ReloadWithOldObject();

					m_MSEGfxControl.GfxControl.Refresh();
				}
			}
		}
		#endregion Button behaviour and Online changes

		#region ***** Build GFX Seq *****

		/// <summary>
		/// Stores the instance and project handle even when m_MIE is null; in that case nothing is
		/// built and the online state stays as it was.
		/// </summary>
		public void Reload(GetModuleInstanceObj getObj, GetToplevelInstances getToplevel)
		{
			m_ModuleInstance = getObj(false);			
			m_nProj = Common.PrimaryProject().Handle;

			// Module Step Editor der ModuleEditor eine Referenz haben soll, muss nicht gleich der MIE meines modells
			if (m_MIE == null)
				return;

			ReloadWithObject(m_ModuleInstance);

			// Runs after the rebuild, because going online triggers another ReloadWithOldObject,
			// which needs m_ModuleInstance set.
			CheckIfOnlineApplication(MSEH.GetParentTopLevelApplicationGuid(m_nProj, m_ModuleInstance));
		}

		public void ReloadWithOldObject()
		{
			ReloadWithObject(m_ModuleInstance);
		}

		/// <summary>
		/// Guards on the stored instance rather than on the argument. The steps run in a fixed
		/// order: the lookup must be complete before BuildSeqConnections, which throws on a missing
		/// guid, and the connections must exist before positions are set, because layout walks
		/// Childs and Parents.
		/// </summary>
		public void ReloadWithObject(IModuleInstance mI)
		{
			if (m_ModuleInstance == null)
				return;

			MSECellConstants.ReLoadCellConstants();

			// erst mal das ganze LookUp neu, damit nicht doppelte Instanzguids schon in LookUp sind
			// es soll und muss ein neues MS gebaut werden
			m_SequenceLookUp.Clear();

			BuildSeqLookUp(mI);
			BuildSeqConnections(mI);

			// Throws when the argument's guid is not in the lookup, so an argument that
			// BuildSeqLookUp did not add cannot reach layout.
			if (m_SequenceLookUp.TryGetValue(mI.InstanceGuid, out m_StartSeq) == false)
				throw new Exception("No Sequence Built!");

			SetSeqTilePositionsCentered(m_StartSeq);

			AddTilesToControl();
		}

		// baut das Dict von Instances
		private void BuildSeqLookUp(IModuleInstance mI)
		{
			ISequenceStep seq;

			if (mI == null)
				return;

			if (mI != null)
			{
				if (m_SequenceLookUp.ContainsKey(mI.InstanceGuid) == false)
				{
					seq = new SequenceStep(mI, this);
					m_SequenceLookUp.Add(mI.InstanceGuid, seq);
				}
			}

			foreach (ISlotInstance si in mI.Slots)
			{
				foreach (IModuleConnection icon in si.Modules)
				{
					IModuleInstance mInst = icon.Target;

					if (icon.Ownership == ESlotOwnership.Own)
						BuildSeqLookUp(mInst);
				}
			}
		}

		/// <summary>
		/// Walks the same owned tree as BuildSeqLookUp. It links each step both ways to the steps
		/// GetChildsAfterMI says follow it, and records reference slots. Successors outside the
		/// lookup are skipped without error.
		/// </summary>
		private void BuildSeqConnections(IModuleInstance mI)
		{
			if (mI == null)
				return;

			// verantwortlich fuer die Geometrie der Synchroneaeste und Sprungziele
			ISequenceStep mStep, mStepExtra;
			if (m_SequenceLookUp.TryGetValue(mI.InstanceGuid, out mStep) == true)
			{
				IList<IModuleInstance> lMITest = GetChildsAfterMI(mI);
				if (lMITest != null)
				{
					foreach (IModuleInstance mIChild in lMITest)
					{
						if (m_SequenceLookUp.TryGetValue(mIChild.InstanceGuid, out mStepExtra) == true)
						{
							mStep.Childs.Add(mStepExtra);
							mStepExtra.Parents.Add(mStep);
						}
					}	
				}

				foreach (ISlotInstance si in mI.Slots)
				{
					// Called once per slot, before the slot's own children are visited.
					SetPossibleReference(mStep, si as ISlotInstance);

					foreach (IModuleConnection icon in si.Modules)
					{
						IModuleInstance mInst = icon.Target;

						if (icon.Ownership == ESlotOwnership.Own)
							BuildSeqConnections(mInst);						
					}
				}
			}
			else
			{
				throw new Exception("Sequence LookUp Not Complete");
			}
		}

		/// <summary>
		/// Adds the slot object to the step's References only when its declaration is a reference
		/// slot; a slot with no declaration is skipped.
		/// </summary>
		private void SetPossibleReference(ISequenceStep mS, ISlotInstance mNewSI)
		{
			if (mNewSI == null)
				return;

			IModuleSlotObject mSO = OH.Resolve<IModuleSlotObject>(Common.PrimaryProject().Handle, (mNewSI as ISlotInstance2).InstanceGuid);

			// reference slots are not updated
			if (mSO.Declaration == null)
				return;

			if (mSO.Declaration.Ownership == ESlotOwnership.Reference)
			{
				mS.References.Add(mSO);
			}
		}

		/// <summary>
		/// Finds the steps that come next in the drawn sequence. A parallel or branch instance
		/// yields all its owned children across all slots. Any other instance yields its first
		/// owned child. Without children it climbs the ancestors and takes the next owned sibling
		/// after the current node in the first parent that is neither parallel nor branch. At the
		/// top, with no parent, it returns null, which marks the end of the sequence.
		/// </summary>
		private IList<IModuleInstance> GetChildsAfterMI(IModuleInstance mI)
		{
			if (mI == null)
				return null;

			IList<IModuleInstance> lMChilds = new List<IModuleInstance>();
			if (MSEH.IsParallel(mI) == true || MSEH.IsBranch(mI) == true)
			{
				foreach (ISlotInstance iSlot in mI.Slots)
				{
					foreach (IModuleConnection mCon in iSlot.Modules)
					{
						if (mCon.Ownership == ESlotOwnership.Own)
							lMChilds.Add(mCon.Target);
					}
				}

				// A parallel or branch with no owned children falls through and is treated like a
				// plain step.
				if (lMChilds.Count > 0)
					return lMChilds;
			}

			// in diesem Zweig fuer alle Childs im richtigen Zweig werden alle Childs der anderen Aeste nicht beruecksichtigt
			// wenn ein Child phasenweise auch im parallelen Ast lebt, verschiebt sich wieder alles
			foreach (ISlotInstance iSlot in mI.Slots)
			{
				foreach (IModuleConnection mCon in iSlot.Modules)
				{
					if (mCon.Target != null)
					{
						// Child im linken Ast
						if (mCon.Ownership == ESlotOwnership.Own)
						{
							lMChilds.Add(mCon.Target);
							// Only the first owned connection is used, so a plain step has at most
							// one direct successor from its own slots.
							return lMChilds;
						}
					}
				}
			}

			// wenn es keine Childs von mI gibt, dann Geschwisterknoten
			while (true)
			{
				// root wird nie weggelassen, also hier wohl auch besser so
				if (mI.Parent == null)
					return null;

				// Siblings inside a parallel or branch parent are skipped, because each of them is
				// a separate path. The search then moves up, so the last step of a branch is
				// followed by whatever comes after the branch node itself.
				bool bRightMI = false;
				// Das erste Mal sich und alle aeltesten Geschwister ausser Branch/Parallel nehmen und voellig ignorieren, ansonsten nur noch die Childs der jeweils aelteren
				if (MSEH.IsParallel(mI.Parent) == false && MSEH.IsBranch(mI.Parent) == false)
				{
					foreach (ISlotInstance iSlot in mI.Parent.Slots)
					{
						foreach (IModuleConnection mCon in iSlot.Modules)
						{
							if (bRightMI == true)
							{
								if (mCon.Ownership == ESlotOwnership.Own)
								{
									lMChilds.Add(mCon.Target);
									return lMChilds;
								}
							}

							// The flag is set after the check above, so the owned connection right
							// after mI is picked, not mI itself.
							if (mCon.Target.Equals(mI) == true)
							{
								bRightMI = true;
							}
						}
					}
				}

				// wenn das alles nichts gebracht hat, dann gehts eben im Parent weiter
				mI = mI.Parent;

			}
		}

		/// <summary>
		/// RowWidths gets one slot per row of the sequence below the start step;
		/// SetSeqTilePositions fills the widths and root flags, and CenterSeqTilePositions then
		/// shifts every step horizontally.
		/// </summary>
		private void SetSeqTilePositionsCentered(ISequenceStep mS)
		{
			int[] RowWidths = new int[mS.SequenceHeightAfter()];
			bool[] RootRows = new bool[RowWidths.Length];

			// man muss sich fuer alle Geschwister widerholen wg links und rechts
			ISequenceStep mSRoot = mS;

			SetSeqTilePositions(mS, mSRoot, ref RowWidths, ref RootRows, 0, 0);

			// an Root Width orientieren
			CenterSeqTilePositions(RowWidths, RootRows, mS);
		}

		/// <summary>
		/// Sets Position Coordinates in Sequence into Tuple-Data, also determines MaxWidthSeq
		/// </summary>
		/// <param name="mS"></param>
		/// <param name="iX"></param>
		/// <param name="iY"></param>
		private void SetSeqTilePositions(ISequenceStep mS, ISequenceStep mSRoot, ref int[] RowWidths, ref bool[] RootRows, int iX, int iY)
		{
			// Places the step at column iX, row iY. It widens the row's recorded width to iX + 1
			// and marks the row as a root row when this step's parent is the start step's
			// instance; the last step placed in a row decides its flag.
			mS.X = iX;
			mS.Y = iY;

			if (iX + 1 > RowWidths[iY])
				RowWidths[iY] = iX + 1;

			if (mS.Instance.Parent.Equals(mSRoot.Instance))
				RootRows[iY] = true;
			else
				RootRows[iY] = false;


			// Children start one row down. A child already placed deeper, through another parent,
			// pulls the row down to its existing Y.
			iY++;
			foreach (ISequenceStep mSChild in mS.Childs)
			{
				// links nach unten
				if (mSChild.Y > iY)
					iY = mSChild.Y;

				// genug Platz nach rechts für Branch- bzw. Syncherzweigung
				if (mSChild.Parents.Count > 1)
				{
					// For a join step with several parents, the column moves to the middle between
					// the current column and the rightmost parent. Example: iX 0 and parents at X
					// 0 and 4 give iX = (0 + 4) / 2 = 2.
					int iRight = iX;
					foreach (ISequenceStep mSParent in mSChild.Parents)
					{
						if (iRight < mSParent.X && mSParent.Instance != null)
							iRight = mSParent.X;
					}
					iX = (iX + iRight) / 2;
				}

				SetSeqTilePositions(mSChild, mSRoot, ref RowWidths, ref RootRows, iX, iY);

				// die eigentliche Breite der Childsequenz
				int iDelta = mSChild.SequenceWidthAfter(mSChild.Instance.Parent) + 1;

				// The next child starts right of the previous child's whole subtree, whose width
				// is measured relative to that child's parent, plus one column gap.
				iX += iDelta;
			}
		}

		/// <summary>
		/// Makes all rows in the same paralellity level to have maximum width, also determines MaxWidthSeq
		/// </summary>
		/// <param name="RowWidths"></param>
		/// <param name="iColIndicator"></param>
		private void MaximizeRowWidths(int[] RowWidths, bool[] RootRows, ref int MaxWidth, ISequenceStep mSRoot)
		{
			// Starts at row 1 and compares each row with the rows above it. Two earlier non-root
			// rows of equal width make a non-root row take that width. Otherwise a non-root row
			// narrower than the row above is widened to it. MaxWidth collects the largest width
			// from row 1 on.
			for (int i = 1; i < RowWidths.Length; i++)
			{
				if (RootRows[i] == false && RootRows[i - 1] == false && i > 2 && RowWidths[i - 1] == RowWidths[i - 2])
					RowWidths[i] = RowWidths[i - 1];

				// wichtig! dadurch kann ein Branch auf den Root zeigen wenn die Breite von Branch = 0 ist
				else if (RootRows[i] == false && RowWidths[i] < RowWidths[i - 1])
					RowWidths[i] = RowWidths[i - 1];


				if (MaxWidth < RowWidths[i])
					MaxWidth = RowWidths[i];
			}
		}

		// dekr. je x um 0.5 * Breite der row x
		private void CenterSeqTilePositions(int[] RowWidths, bool[] RootRows, ISequenceStep mSRoot)
		{
			int MaxWidth = 0;
			MaximizeRowWidths(RowWidths, RootRows, ref MaxWidth, mSRoot);

			foreach (ISequenceStep mSS in m_SequenceLookUp.Values)
			{
				// Shifts each step left by half its row's width, then right by half the widest
				// row, using integer division. Example: row widths 1 and 3 give MaxWidth 3; the
				// step at row 0, X 0, ends at 0 - 0 + 1 = 1, and steps at row 1, X 0, 1, 2, end at
				// 0, 1, 2.
				mSS.X -= RowWidths[mSS.Y] / 2;
			}

			foreach (ISequenceStep mSS in m_SequenceLookUp.Values)
			{
				mSS.X += MaxWidth / 2;
			}
		}

		private void AddTilesToControl()
		{
			m_MSEGfxControl.FillControlWithSequence(m_SequenceLookUp.Values);
		}

		#endregion Build GFX Seq

		#region ***** Die SequenceSteps missbrauchen zum Setzen von Werten *****

		public void SetModuleInstanceName(IMSETextCell cell, string Name)
		{
			// Computes a name that is unique under the parent instance, and that is the name
			// actually applied, so it may differ from what was typed.
			string UniqueName = OH.GetUniqueMIName(m_nProj, cell.ModuleInstanceObject.Parent.InstanceGuid, Name);

			// Only a valid name that differs from the current one starts a rename; anything else
			// leaves the model and the undo stack unchanged.
			if (cell.ModuleInstanceObject.CheckName(Name) == true && cell.ModuleInstanceObject.InstanceName != Name)
			{
				string oldName = cell.ModuleInstanceObject.InstanceName;
				Guid MIOGuid = cell.ModuleInstanceObject.InstanceGuid;

				GenericAction _renameModule = new GenericAction(this,
					() => { OH.OM.RenameObject(m_nProj, MIOGuid, UniqueName); },
					() => { OH.OM.RenameObject(m_nProj, MIOGuid, oldName); },
					"Rename Object", "Undo Rename Object");

				// The action runs once through Redo and is then recorded; undo renames back to the
				// name read before the change.
				_renameModule.Redo();
				m_UndoMng.AddAction(_renameModule);
			}
		}

		public void SetModuleInstanceData(IMSEParamCell cell, string Value)
		{
			// Read before validation, so undo restores the value from before this edit.
			string oldValue = cell.GetCurrentParamValue();
			IModuleParamDecl mPD = cell.Parameter;

			// IsValidLiteral braucht External Dialog
			IModule mM = cell.ModuleInstanceObject.MetaData;
			// Rejects a literal that does not fit the parameter's declared type and shows an error
			// box instead of throwing; if the instance has no metadata, the check is skipped and
			// the value is applied.
			if (mM != null && ModuleStepExtension.ComposerH.CompileHelpers.GetCompileInfo().IsValidLiteral(mM.FBDeclaration, Value, mPD.Type) == false)
			{
				MessageBox.Show(string.Format(MSEStrings.SubEd_Param_Err_InvVal_2, Value, mPD.Type),
					"ArgumentException", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			GenericObjAction<IModuleInstanceObject> _changeParam = new GenericObjAction<IModuleInstanceObject>(this, m_nProj, cell.ModuleInstanceObject.InstanceGuid,
				(mIOW) => { MSEH.SetCurrentParamValue(mIOW, mPD, Value); },
				(mIOW) => { MSEH.SetCurrentParamValue(mIOW, mPD, oldValue); },
				"Change Parameter", "Undo Change Parameter");

			_changeParam.Redo();
			m_UndoMng.AddAction(_changeParam);
		}

		public void SetModuleInstanceData(IMSECommentCell cell, string Value)
		{
			string oldValue = cell.GetComment();

			// The lambdas read cell.ParentCell.Sequence.X and Y each time they run, not when the
			// action is created, so a rebuild that moves the step changes which position the
			// comment is written to.
			GenericObjAction<IModuleInstanceObject> _changeParam = new GenericObjAction<IModuleInstanceObject>(this, m_nProj, cell.ModuleInstanceObject.InstanceGuid,
				(mIOW) => { MSEH.SetCurrentComment(mIOW, cell.ParentCell.Sequence.X, cell.ParentCell.Sequence.Y, Value); },
				(mIOW) => { MSEH.SetCurrentComment(mIOW, cell.ParentCell.Sequence.X, cell.ParentCell.Sequence.Y, oldValue); },
				"Change Comment", "Undo Change Comment");

			_changeParam.Redo();
			m_UndoMng.AddAction(_changeParam);
		}
		public void SetModuleInstanceData(IMSEIOCell cell, IIoConnection newCon)
		{
			IModuleIoDecl mIOD = cell.IoDecl;
			IModuleInstanceObject mIO = cell.ModuleInstanceObject;
			// The current mapping is captured before the change so undo can restore it.
			IIoConnection mICon = MSEH.GetCurrentIoMappingConnection(mIO, mIOD);

			GenericObjAction<IModuleInstanceObject> _changeMapping = new GenericObjAction<IModuleInstanceObject>(this, m_nProj, mIO.InstanceGuid,
				(mIOW) => { ModuleStepExtension.ComposerH.ModuleHelpers.ChangeIOMapping(newCon, mIOD, mIOW, m_nProj); },
				(mIOW) => { ModuleStepExtension.ComposerH.ModuleHelpers.ChangeIOMapping(mICon, mIOD, mIOW, m_nProj); },
				"Change IO-Connection", "Undo Change IO-Connection");

			_changeMapping.Redo();
			m_UndoMng.AddAction(_changeMapping);
		}

		#endregion Die SequenceSteps missbrauchen zum Setzen von Werten

		#region ***** Selectionzeug: Copy, Cut, Delete, Paste *****

		/// <summary>
		/// Removes Selected Cells
		/// </summary>
		/// <param name="cells">The cells to remove</param>
		/// <returns>Something happened</returns>
		public bool RemoveCells(IList<GfxCell> cells)
		{
			// Collects guids before deleting, because deleting changes the model under the cells.
			// Non-step cells are skipped. Returns true for any non-empty list, even when no
			// removal happened.
			if (cells.Count == 0)
				return false;
			
			IList<Guid> guids = new List<Guid>();

			foreach (GfxCell c in cells)
			{
				IMSECell cell = c as IMSECell;
				if (cell != null)
					guids.Add(cell.Sequence.Instance.InstanceGuid);
			}

			// All removals are grouped in one compound undo action, so one undo restores the whole
			// selection.
			using (CompoundUndoAction cmpundo = new CompoundUndoAction(UndoManager))
			{
				foreach (Guid g in guids)
				{
					// Check wg nach vorheriger Aktion gelöschte aufeinenderfolgenden oder auch verschachtelten Instances 
					if (OH.Exists(m_nProj, g) == false)
						continue;

					IUndoableAction _removeModule = RemoveModuleAction.GenAction(g, this, false);
					_removeModule.Redo();
					UndoManager.AddAction(_removeModule);
				}
			}

			return true;
		}

		private bool RemoveCells(GfxCellCollection cells)
		{
			return RemoveCells(MSEH.GetGfxCellList(cells));
		}

		/// <summary>
		/// Gives a Serializable Stream that contains all selected TreeNodes and subordinate ones for OLE drag/drop
		/// </summary>
		/// <param name="SelCells">The Selection</param>
		/// <returns></returns>
		public bool CopySelectionToPasteStream(IList<GfxCell> SelCells)
		{
			// Maps each selected step cell to its structured-view node and keeps only the top-most
			// ones. The result replaces the shared static stream and root count.
			IStructuredView sv = MSESVH.GetStructuredView();
			IList<ISVNode> nodes = new List<ISVNode>();

			foreach (IMSECell cell in Fun.Filter<GfxCell>(gfxCell => (gfxCell is IMSECell), SelCells))
				nodes.Add(MSESVH.GetNodeFromGuid(cell.Sequence.Instance.InstanceGuid, sv.Children));

			nodes = RemoveRelated(nodes);

			ISVNode[] svn = new ISVNode[nodes.Count];
			nodes.CopyTo(svn, 0);
			s_iPasteRootNodes = nodes.Count;
			s_PasteStream = MSESVH.GetStreamForNodes(svn, sv);

			return true;
		}

		private bool CopySelectionToPasteStream(GfxCellCollection SelCells)
		{
			return CopySelectionToPasteStream(MSEH.GetGfxCellList(SelCells));
		}

		/// <summary>
		/// Picks the node a paste targets for the one selected step. A parallel targets its first
		/// child node. A branch returns null, which blocks the paste. A root, or a step directly
		/// under a parallel or branch, targets its first child node, or that node's own first child
		/// when there is one. Any other step targets its next sibling, or its parent when it is the
		/// last child. A missing or deleted instance also returns null.
		/// </summary>
		public ISVNode GetTargetNodeFromSelection(IStructuredView sv, IMSECell msecell)
		{
			if ((msecell == null) || OH.Exists(m_nProj, msecell.Sequence.Instance.InstanceGuid) == false)
				return null;
			ISVNode ndsel = null;

			// Parallel
			if (MSEH.IsParallel(msecell.Sequence.Instance) == true)
				return MSESVH.GetChildByIndex(MSESVH.GetNodeFromGuid(msecell.Sequence.Instance.InstanceGuid, sv.Children), 0);

			// Branch
			if (MSEH.IsBranch(msecell.Sequence.Instance) == true)
				return null;

			// Root psd
			if (MSEH.IsRoot(msecell.Sequence.Instance) == true)
			{
				ISVNode ndRoot = MSESVH.GetChildByIndex(MSESVH.GetNodeFromGuid(msecell.Sequence.Instance.InstanceGuid, sv.Children), 0);
				if (ndRoot.Children.Length > 0)
					return MSESVH.GetChildByIndex(ndRoot, 0);
				return ndRoot;
			}

			if ((MSEH.IsParallel(msecell.Sequence.Instance.Parent) == true) || (MSEH.IsBranch(msecell.Sequence.Instance.Parent) == true))
			{
				ISVNode ndCont = MSESVH.GetChildByIndex(MSESVH.GetNodeFromGuid(msecell.Sequence.Instance.InstanceGuid, sv.Children), 0);
				if (ndCont.Children.Length > 0)
					return MSESVH.GetChildByIndex(ndCont, 0);
				return ndCont;
			}

			// Die anderen -> anhaengen nach dem Knoten
			ndsel = MSESVH.GetNodeFromGuid(msecell.Sequence.Instance.InstanceGuid, sv.Children);
			if (ndsel == null)
				return null;

			if (ndsel.Index < ndsel.Parent.Children.Length - 1)
				return MSESVH.GetChildByIndex(ndsel.Parent, ndsel.Index + 1);
			return ndsel.Parent;
		}

		/// <summary>
		/// Compares child counts before and after the paste to find where the nodes landed. If the
		/// target gained children, they are its last children; if only the target's parent grew,
		/// they sit just before the target; if neither changed, nothing was pasted and false is
		/// returned. The target must have a parent.
		/// </summary>
		public bool PasteStreamToNode(ISVNode ndtarget, IStructuredView sv)
		{
			if (ndtarget == null)
				return false;
			
			int iOldcountTarget = ndtarget.Children.Length;
			int iOldcount = ndtarget.Parent.Children.Length;

			using (MSEEditWrapper miow = new MSEEditWrapper(this))
			{
				MSESVH.PasteFromStream(ndtarget, s_PasteStream, sv);

				// Fuer evtl spaeteres Pasten noch einmal
				s_PasteStream.Seek(0, SeekOrigin.Begin);
			}

			// entweder Differenzbildung oder Wra (Wolf-Rayet )
			if (iOldcountTarget == ndtarget.Children.Length)
			{
				if (iOldcount == ndtarget.Parent.Children.Length)
					return false;

				// The paste itself has already happened, so these actions are only recorded, not
				// run through Redo.
				using (CompoundUndoAction cmpundo = new CompoundUndoAction(UndoManager))
				{
					ISVNode ndRm = ndtarget.Parent;
					for (int i = 1; i <= s_iPasteRootNodes; i++)
					{
						// The pasted nodes sit right before the target, whose index now counts
						// them. Example: target now at index 5 and two roots pasted gives indices
						// 4 and 3; the index never goes below 0.
						int iTemp = ndtarget.Index - i >= 0 ? ndtarget.Index - i : 0;

						IUndoableAction _removeModule = RemoveModuleAction.GenAction(MSESVH.GetChildByIndex(ndRm, iTemp).ObjectGuid, this, true);
						UndoManager.AddAction(_removeModule);
					}
				}
			}
			else
			{
				using (CompoundUndoAction cmpundo = new CompoundUndoAction(UndoManager))
				{
					ISVNode ndRm = ndtarget;
					for (int i = 1; i <= s_iPasteRootNodes; i++)
					{
						// Pasted nodes are the target's last children. Example: 6 children after
						// pasting 2 roots gives indices 5 and 4.
						IUndoableAction _removeModule = RemoveModuleAction.GenAction(MSESVH.GetChildByIndex(ndRm, ndtarget.Children.Length - i).ObjectGuid, this, true);
						UndoManager.AddAction(_removeModule);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Keeps only the nodes with no selected ancestor, so a subtree is copied once. Example:
		/// selecting A and its child B keeps only A.
		/// </summary>
		static IList<ISVNode> RemoveRelated(IList<ISVNode> nodelist)
		{
			IList<ISVNode> l = new List<ISVNode>(nodelist);
			foreach (ISVNode nd in nodelist)
			{
				// the node should not be removed if anyone of its parents is also selected
				// if the node is removed multiple times, error will occur
				for (ISVNode parent = nd.Parent; parent != null; parent = parent.Parent)
				{
					if (nodelist.Contains(parent) == true)
					{
						l.Remove(nd);
						break;
					}
				}
			}
			return l;
		}

		#endregion Selectionzeug: Copy, Cut, Delete, Paste

		#region ***** Interface IStdCmdClient *****
		public Control Control
		{
			get { return this; }
		}

		/// <summary>
		/// Undo and redo need an idle undo manager with something to replay; delete, copy and cut
		/// are always offered; paste needs a non-empty shared stream. Every case returns false
		/// while online.
		/// </summary>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			if ((commandGuid == StdCommandsH.GUID_EDIT_REDO && this.m_UndoMng.CanRedo  == true && this.m_UndoMng.InRedo  == false && this.m_UndoMng.InUndo  == false && this.m_UndoMng.InCompoundAction == false) ||
				(commandGuid == StdCommandsH.GUID_EDIT_UNDO && this.m_UndoMng.CanUndo  == true && this.m_UndoMng.InRedo  == false && this.m_UndoMng.InUndo  == false && this.m_UndoMng.InCompoundAction == false) ||
				(commandGuid == StdCommandsH.GUID_EDIT_DELETE || commandGuid == StdCommandsH.GUID_EDIT_COPY || commandGuid == StdCommandsH.GUID_EDIT_CUT || (commandGuid == StdCommandsH.GUID_EDIT_PASTE && (s_PasteStream != null ? s_PasteStream.Length > 0 : false))))
				return IsOnline == false;

			return false;
		}

		public void ExecuteStandardCommand(Guid commandGuid)
		{
			if (commandGuid == StdCommandsH.GUID_EDIT_REDO)
			{
				if (UndoManager.CanRedo == true)
				{
					try
					{
						UndoManager.Redo();
					}
					catch (Exception e)
					{
						// A failed undo or redo empties the whole undo stack, so the broken step
						// cannot be replayed. The error is then raised again as a
						// WarningException.
						UndoManager.Clear();
						throw new WarningException(e.Message);
					}
				}
			}
			else if (commandGuid == StdCommandsH.GUID_EDIT_UNDO)
			{
				if (UndoManager.CanUndo == true)
				{
					try
					{
						UndoManager.Undo();
					}
					catch (Exception e)
					{
						UndoManager.Clear();
						throw new WarningException(e.Message);
					}
				}
			}
			else if (commandGuid == StdCommandsH.GUID_EDIT_DELETE)
			{
				// Without a selection, delete works only on a right-clicked reference or
				// jump-reference cell and removes that reference object. With a selection, it
				// removes the selected steps unless the selection contains the root.
				if (SelectedCells.Count == 0)
				{
					if (RightClickedCell is IMSERefCell || RightClickedCell is IMSEJumpRefCell)
					{
						IUndoableAction _removeRef = null;
						IModuleReferenceObject mRO = RightClickedCell is IMSERefCell ? ((RightClickedCell as IMSERefCell).Reference) : ((RightClickedCell as IMSEJumpRefCell).ModuleReferenceObject);
						if (mRO != null)
						{
							_removeRef = RemoveModuleAction.GenAction(mRO.MetaObject.ObjectGuid, this, false);
							_removeRef.Redo();
							UndoManager.AddAction(_removeRef);
						}

						return;
					}
				}
				else
				{
					if (MSEH.ContainsRoot(SelectedCells) == true)
						return;

					RemoveCells(SelectedCells);
				}
			}
			else if (commandGuid == StdCommandsH.GUID_EDIT_COPY)
			{
				// The root cannot be copied or cut; the command returns without touching the paste
				// stream.
				if (MSEH.ContainsRoot(SelectedCells) == true)
					return;

				CopySelectionToPasteStream(SelectedCells);
			}
			else if (commandGuid == StdCommandsH.GUID_EDIT_CUT)
			{
				if (MSEH.ContainsRoot(SelectedCells) == true)
					return;

				// Copies before removing, because the removal deletes the nodes the stream is
				// built from.
				CopySelectionToPasteStream(SelectedCells);
				RemoveCells(SelectedCells);
			}
			else if (commandGuid == StdCommandsH.GUID_EDIT_PASTE)
			{
				// Paste needs exactly one selected cell as its anchor; GetTargetNodeFromSelection
				// may still return null, and then PasteStreamToNode does nothing.
				if (SelectedCells.Count != 1)
					return;

				IStructuredView sv = MSESVH.GetStructuredView();
				IMSECell cell = (SelectedCells[0] as IMSECell);

				ISVNode ndtarget = GetTargetNodeFromSelection(sv, cell);

				PasteStreamToNode(ndtarget, sv);
			}
		}

		#endregion Interface IStdCmdClient	

		#region ***** Interface ISelectStreamTextEditor *****

		public void Select(uint uiPosition, int nLength)
		{
			// The position packs the column into bits 12 to 23 and the row into bits 0 to 11,
			// mirroring GetSelection. Example: 12293 gives x = 3, y = 5.
			uint x = (uiPosition & 0xFFF000) >> 12;
			uint y = uiPosition & 0xFFF;

			foreach (ISequenceStep ss in m_SequenceLookUp.Values)
			{
				// Each match clears the selection first, so when several steps share a position,
				// the last one found stays selected.
				if (ss.X == x && ss.Y == y)
				{
					m_MSEGfxControl.GfxControl.DeselectAll();
					m_MSEGfxControl.GfxControl.SelectCell(ss.Cell as GfxCell, true);
					ss.Cell.CenterViewToCell();
				}
			}
		}

		/// <summary>
		/// Provides the current selected Items in the Editor
		/// </summary>
		/// <param name="uiPosition">offset of the first char of the selection</param>
		/// <param name="nLength">length of the selection</param>		
		public void GetSelection(out uint uiPosition, out int nLength)
		{
             if (SelectedCells.Count > 0)
			{
				IMSECell firstCell = Fun.First<GfxCell>(SelectedCells) as IMSECell;
				if (firstCell != null)
				{
					// Packs the first selected step's column and row into 12 bits each, so values
					// of 4096 or more wrap. Example: X 3, Y 5 gives (3 << 12) + 5 = 12293. nLength
					// is the number of selected cells, not a text length.
					uiPosition = (uint)(((firstCell.Sequence.X & 0xfff) << 12) + (firstCell.Sequence.Y & 0xfff));

					nLength = SelectedCells.Count;
					return;
				}
			}

			// No selection, or a first cell that is not a step cell, reports position 0 with
			// length 0.
			uiPosition = 0;
			nLength = 0;
		}
		#endregion Interface ISelectStreamTextEditor	
	}
}
