using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.WatchList;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.CrossReferenceView
{
    #region documentation
    /// <summary>
    /// View instance of the CrossReferenceViewFactory.
    /// </summary>
	#endregion
	[AssociatedOnlineHelpTopic("core.CrossReferenceView.View.chm::/Cross_Reference_View.htm")]
	public class CrossReferenceView : System.Windows.Forms.UserControl, IView, IKeyHandlingView
	{
		private const CrossRefSearchType CR_TYPE = CrossRefSearchType.AllReferences;
		private const CrossReferenceMatchType CR_MATCH_TYPE = CrossReferenceMatchType.ExactMatch;
		private const CrossRefOccurence CR_OCCURENCE = CrossRefOccurence.All;
		/// <summary>
		/// The service is created on first use and shared by all instances.
		/// </summary>
		private static readonly Lazy<ICrossReferenceService> S_CrossReferenceService = new Lazy<ICrossReferenceService>(() => ComponentManager.Singleton.InstanceFactory.CreateInstance(new Guid("46B78F02-D871-41DF-A993-382AFF8FC20C"), null) as ICrossReferenceService);

		private static readonly Guid GUID_CROSSREFERENCEMESSAGECATEGORY = new Guid("{C9B9A0EA-E9B9-4f34-BBCF-950F91384E98}");
		/// <summary>
		/// One scanner and parser are shared by all instances. CheckInput, ParseDirectAddress and
		/// ParseInputString each re-initialize the scanner, so they must not interleave.
		/// </summary>
		private static IScanner s_scanner = SystemInstances.LanguageModelMgr.CreateScanner("", false, false, false, false);
		private static IParser s_parser = SystemInstances.LanguageModelMgr.CreateParser(s_scanner);
		
		#region Konstruktoren

		public CrossReferenceView()
		{
			InitializeComponent();
			_modelView = new CrossRefModel(_treeTableView,this);
			_treeTableView.Model = _modelView;
			_treeTableView.DoubleClick += new System.EventHandler(this.OnTreeTableViewDoubleClick);
			_treeTableView.KeyDown += new KeyEventHandler(this.OnTreeTableViewKeyDown);
			_treeTableView.ColumnClick +=new ColumnClickEventHandler(this.OnColumnClick);

			_cbName.ComboBox.KeyDown += new KeyEventHandler(this.OnComboBoxNameKeyDown);
			_cbName.ComboBox.SelectedIndexChanged += new EventHandler(this.OnNameComboBoxSelectedIndexChanged);
			_cbScope.ComboBox.SelectedIndexChanged += new EventHandler(this.OnScopeComboBoxSelectedIndexChanged);

			SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(this.OnPrimaryProjectSwitched);
			_treeTableView.DragEnter += new DragEventHandler(OnDragEnter);
			_treeTableView.DragDrop += new DragEventHandler(OnDragDrop);
			_treeTableView.DragOver	+= new DragEventHandler(OnDragOver);
			

			_treeTableView.SelectionChanged += new EventHandler(this.OnSelectionChanged);
			_treeTableView.SizeChanged += new EventHandler(this.OnSizeChanged);

			// Get notified if the auto cross reference option changed
			SystemInstances.OptionStorage.OptionChanged += new OptionEventHandler(this.OnOptionsChanged);
			m_timer = new Timer();
			// 500 ms between polls of the editor selection. The timer runs only while the auto
			// cross reference option is on.
			m_timer.Interval = 500;
			m_timer.Tick +=new EventHandler(AutoUpdateTimerElapsed);
			if (SmartCodingOptionsHelper.EnableAutoCrossRef)
			{
				m_timer.Start();
			}
		}
    
		#endregion

		#region Properties
		
		/// <summary>
		/// Returns an array of controls that have to be docked in the workspace.
		/// </summary>
		public Control[] Panes
		{
			get { return new Control[] { _treeTableView }; }
		}
		
		/// <summary>
		/// Returns the control of the IView for embedding it into the workspace
		/// </summary> 
		public Control Control
		{
			get { return this;}
		}
		
		/// <summary>
		/// Returns the large icon of the IView (should be 32x32 pixels)
		/// </summary>
		public System.Drawing.Icon LargeIcon
		{
			get { return SmallIcon; }
		}
		
		/// <summary>
		/// Returns the Icon of the IView (should be 16x16 pixels)
		/// </summary>
		public System.Drawing.Icon SmallIcon
		{
			get
			{
				return SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.CrossReferenceView.Resources.CrossRefSmall.ico");
			}
		}
		
		/// <summary>
		/// Additional description of the window used e.g. for the status bar text when
		/// the window is selected
		/// </summary>
		public string Description
		{
			get { return I18N("CrossRefViewFactoryDescription"); }
		}
		
		/// <summary>
		/// The caption of the IView as shown in the tab of the workspace.
		/// </summary>
		public string Caption
		{
			get { return I18N("CrossRefViewFactoryName"); }
		}
		
		/// <summary>
		/// The default docking position of this view.
		/// </summary>
		public DockingPosition DefaultDockingPosition
		{
			get { return DockingPosition.Bottom; }
		}
		
		/// <summary>
		/// Checks if a standard command is enabled for this view.
		/// This function is called from CanExecuteCallback of the StandardCommandHelper.
		/// There is no need to check access rights or the active state of the command
		/// because this is done elsewhere.
		/// </summary>
		/// <param name="commandGuid">Guid of the standard command to be checked.</param>
		/// <returns>true, if the standard command is enabled for this view</returns>
		public bool CanExecuteStandardCommand(Guid commandGuid)
		{
			return false;
		}
		
		/// <summary>
		/// Requests the view to execute a standard command.
		/// This function is called from CommandExecutedCallback of the StandardCommandHelper.
		/// </summary>
		/// <param name="commandGuid">Guid of the standard command to be executed.</param>
		public void ExecuteStandardCommand(Guid commandGuid)
		{
		}
		
		/// <summary>
		/// Returns a combination of bit flags that indicate, where this view can be
		/// used as a docked view.
		/// </summary>
		public DockingPosition PossibleDockingPositions
		{
			get { return DockingPosition.Float | DockingPosition.Bottom | DockingPosition.Right; }
		}
		
		#endregion

		#region Dispose

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				SystemInstances.Engine.Projects.PrimaryProjectSwitched -= new PrimaryProjectSwitchedEventHandler(this.OnPrimaryProjectSwitched);
				SystemInstances.OptionStorage.OptionChanged -= new OptionEventHandler(this.OnOptionsChanged);
				if (m_timer != null)
				{
					m_timer.Stop();
					m_timer.Dispose();
				}
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region ComponentDesigner generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CrossReferenceView));
            this._toolBar = new TD.SandBar.ToolBar();
            this._cbName = new TD.SandBar.ComboBoxItem();
            this._btShow = new TD.SandBar.ButtonItem();
            this._btDumpToMessageView = new TD.SandBar.ButtonItem();
            this._btShowCurrent = new TD.SandBar.ButtonItem();
            this._btShowPrevious = new TD.SandBar.ButtonItem();
            this._btShowNext = new TD.SandBar.ButtonItem();
            this._btGoToDefinition = new TD.SandBar.ButtonItem();
            this._btPrintCrossRef = new TD.SandBar.ButtonItem();
            this._cbScope = new TD.SandBar.ComboBoxItem();
            this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this.SuspendLayout();
            // 
            // _toolBar
            // 
            resources.ApplyResources(this._toolBar, "_toolBar");
            this._toolBar.Guid = new System.Guid("266fd977-aa18-433a-baa6-51a0260f1d00");
            this._toolBar.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this._cbName,
            this._btShow,
            this._btDumpToMessageView,
            this._btShowCurrent,
            this._btShowPrevious,
            this._btShowNext,
            this._btGoToDefinition,
            this._btPrintCrossRef,
            this._cbScope});
            this._toolBar.Name = "_toolBar";
            this._toolBar.Overflow = TD.SandBar.ToolBarOverflow.WhenCustom;
            this._toolBar.Renderer = new TD.SandBar.WhidbeyRenderer();
            // 
            // _cbName
            // 
            this._cbName.ControlHeight = 21;
            this._cbName.MinimumControlWidth = 250;
            resources.ApplyResources(this._cbName, "_cbName");
            // 
            // _btShow
            // 
            this._btShow.Icon = ((System.Drawing.Icon)(resources.GetObject("_btShow.Icon")));
            resources.ApplyResources(this._btShow, "_btShow");
            this._btShow.Activate += new System.EventHandler(this.OnButtonShow_Click);
            // 
            // _btDumpToMessageView
            // 
            this._btDumpToMessageView.Icon = ((System.Drawing.Icon)(resources.GetObject("_btDumpToMessageView.Icon")));
            resources.ApplyResources(this._btDumpToMessageView, "_btDumpToMessageView");
            this._btDumpToMessageView.Activate += new System.EventHandler(this.OnButtonDumpToMessageView_Click);
            // 
            // _btShowCurrent
            // 
            this._btShowCurrent.BeginGroup = true;
            this._btShowCurrent.Enabled = false;
            this._btShowCurrent.Icon = ((System.Drawing.Icon)(resources.GetObject("_btShowCurrent.Icon")));
            resources.ApplyResources(this._btShowCurrent, "_btShowCurrent");
            this._btShowCurrent.Activate += new System.EventHandler(this._btShowCurrent_Activate);
            // 
            // _btShowPrevious
            // 
            this._btShowPrevious.BeginGroup = true;
            this._btShowPrevious.Enabled = false;
            this._btShowPrevious.Icon = ((System.Drawing.Icon)(resources.GetObject("_btShowPrevious.Icon")));
            resources.ApplyResources(this._btShowPrevious, "_btShowPrevious");
            this._btShowPrevious.Activate += new System.EventHandler(this._btShowPrevious_Activate);
            // 
            // _btShowNext
            // 
            this._btShowNext.Enabled = false;
            this._btShowNext.Icon = ((System.Drawing.Icon)(resources.GetObject("_btShowNext.Icon")));
            resources.ApplyResources(this._btShowNext, "_btShowNext");
            this._btShowNext.Activate += new System.EventHandler(this._btShowNext_Activate);
            // 
            // _btGoToDefinition
            // 
            this._btGoToDefinition.BeginGroup = true;
            this._btGoToDefinition.Icon = ((System.Drawing.Icon)(resources.GetObject("_btGoToDefinition.Icon")));
            resources.ApplyResources(this._btGoToDefinition, "_btGoToDefinition");
            this._btGoToDefinition.Activate += new System.EventHandler(this._btGoToDefinition_Activate);
            // 
            // _btPrintCrossRef
            // 
            this._btPrintCrossRef.Icon = ((System.Drawing.Icon)(resources.GetObject("_btPrintCrossRef.Icon")));
            resources.ApplyResources(this._btPrintCrossRef, "_btPrintCrossRef");
            this._btPrintCrossRef.Activate += new System.EventHandler(this.OnPrintCrossRef);
            // 
            // _cbScope
            // 
            this._cbScope.BeginGroup = true;
            this._cbScope.ControlHeight = 21;
            this._cbScope.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbScope.MinimumControlWidth = 200;
            resources.ApplyResources(this._cbScope, "_cbScope");
            // 
            // _treeTableView
            // 
            this._treeTableView.AllowDrop = true;
            this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this._treeTableView, "_treeTableView");
            this._treeTableView.DoNotShrinkColumnsAutomatically = false;
            this._treeTableView.GridLines = false;
            this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
            this._treeTableView.HideSelection = false;
            this._treeTableView.ImmediateEdit = false;
            this._treeTableView.Indent = 20;
            this._treeTableView.KeepColumnWidthsAdjusted = false;
            this._treeTableView.Model = null;
            this._treeTableView.MultiSelect = true;
            this._treeTableView.Name = "_treeTableView";
            this._treeTableView.OpenEditOnDblClk = false;
            this._treeTableView.ReadOnly = false;
            this._treeTableView.Scrollable = true;
            this._treeTableView.ShowLines = true;
            this._treeTableView.ShowPlusMinus = false;
            this._treeTableView.ShowRootLines = false;
            // 
            // CrossReferenceView
            // 
            this.Controls.Add(this._treeTableView);
            this.Controls.Add(this._toolBar);
            this.Name = "CrossReferenceView";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Button to dump crossreferences called text into messageview
		/// </summary>
		private void OnButtonDumpToMessageView_Click(object sender, EventArgs e)
		{
			string stText = _cbName.ControlText;
			if (stText!= string.Empty)
			{
				AddToHistory(_cbName.ControlText);
				_bInNameSelectedIndexChanged = true; //To set it when add event
				_cbName.ControlText = stText;
			}
				
			BrowseCrossReference(stText, Guid.Empty);
		}

		public void BrowseCrossReference(string stIdentifier, Guid guidObject)
		{
			// Old results are cleared first, so an empty or rejected input still leaves just the
			// zero count message.
			SystemInstances.MessageStorage.ClearMessages(_MessageCategory);

			// Taken from the raw text before trimming and adapting. Wildcards apply only to text
			// with no '.'.
			bool bWithWildcards = (stIdentifier.Contains("*") && !stIdentifier.Contains("."));
			
			stIdentifier = stIdentifier.Trim();
			stIdentifier = AdaptInputString(stIdentifier);

			// Whitespace-only input reports a count of 0 without querying.
			if(stIdentifier == string.Empty)
			{
				SystemInstances.MessageStorage.AddMessage(_MessageCategory, new CountMessage(0, stIdentifier));
				return;
			}

			// Wildcard input skips CheckInput, which would reject the '*'. Other input must be a
			// valid identifier chain or a direct address, otherwise only a zero count is reported.
			if(!bWithWildcards && !CheckInput(stIdentifier) && (ParseDirectAddress(stIdentifier) == null))
			{
				SystemInstances.MessageStorage.AddMessage(_MessageCategory, new CountMessage(0, stIdentifier));
				return;
			}

			try
			{
				Cursor = Cursors.WaitCursor;

				ScopeComboBoxItem scbi = _cbScope.ComboBox.SelectedItem as ScopeComboBoxItem;
				Guid guidActiveApplication = Guid.Empty;
				if(scbi != null  &&  scbi.ActiveApplication)
					guidActiveApplication = SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication;

				LList<CrossRefNode> alCrossRefNodes = null;
				if(bWithWildcards)
				{
					bWithWildcards = true;
					// Each '*' stands for exactly one character in the pattern, e.g. "Mot*r"
					// becomes "Mot.r". Matching ignores case.
					Regex regex = new Regex(stIdentifier.Replace('*','.'), RegexOptions.IgnoreCase);
					alCrossRefNodes = CreateCrossReferenceNodes(regex, guidObject, guidActiveApplication);
				}
				else
				{
					alCrossRefNodes = CreateCrossReferenceNodes(stIdentifier, guidObject, guidActiveApplication);
				}

				// The comparer reads this static flag, so it must be set right before the sort.
				CrossRefComparer.s_bWithWildcards = bWithWildcards;
				alCrossRefNodes.Sort(CrossRefComparer.sCompare);

				int nVisibleCount = 0;
				foreach(CrossRefNode crn in alCrossRefNodes)
				{
					if(crn.Visible)
					{
						SystemInstances.MessageStorage.AddMessage(_MessageCategory, crn);
						nVisibleCount++;
					}
				}
				SystemInstances.MessageStorage.AddMessage(_MessageCategory, new CountMessage(nVisibleCount, stIdentifier));
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		public static String I18N(string st)
		{
			return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), st);
		}

		private CrossRefNode GetActivatedNode()
		{
			for(int i = 0; i < _treeTableView.Nodes.Count; i++)
			{
				TreeTableViewNode ttvn = _treeTableView.Nodes[i];
				CrossRefNode crn = _treeTableView.GetModelNode(ttvn) as CrossRefNode;
				// Every root node must map to a CrossRefNode.
				if(crn.Activated)
					return crn;
			}
			return null;

		}

		private CrossRefNode GetSelectedNode(bool bLastSelectedNode)
		{
			int nCount = _treeTableView.SelectedNodes.Count;
			if(nCount == 0)
				return null;
			TreeTableViewNode ttvn = _treeTableView.SelectedNodes[0];

			if(bLastSelectedNode)
				ttvn = _treeTableView.SelectedNodes[nCount-1];

			return _treeTableView.GetModelNode(ttvn) as CrossRefNode;
		}

		private void OnColumnClick(object sender, ColumnClickEventArgs e)
		{
			_modelView.SortByColumn(e.Column);
		}

		#region Gehe zu Position

		private void OnTreeTableViewDoubleClick(object sender, System.EventArgs e)
		{
			ShowCrossRefPosition();
		}

		private void OnTreeTableViewKeyDown(object sender, KeyEventArgs e)
		{
			if(sender == _treeTableView)
				if(e.KeyData == Keys.Return) //Carriage Return
				{
					ShowCrossRefPosition();
					_treeTableView.Focus();
				}
		}

		private void ShowCrossRefPosition()
		{
			CrossRefNode crn = GetSelectedNode(false); 
			if (crn == null)
				return;
			// get access info
			IAccessInfo ai = crn.AccessInfo;
			IProject proj = SystemInstances.Engine.Projects.GetProjectByHandle(crn.ProjectHandle);
			if (proj == null)
				return;

			if (! SystemInstances.ObjectMgr.ExistsObject(crn.ProjectHandle, crn.PositionGuid))
				return;

			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(crn.ProjectHandle, crn.PositionGuid);

			if (mos == null)
				return;

			// The object's default editor is used, not a fixed one.
			Guid defView =	SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(mos.ObjectType, mos.EmbeddedObjectTypes);

			IEditorView edView = SystemInstances.Engine.Frame.OpenEditorView(mos, defView, null);
			if (edView != null)
			{
				if (ai != null)
					edView.Select(ai.Position.PositionCombination, (int)ai.Position.Length);
				try
				{
                    _treeTableView.BeginUpdate();
				    // The activated node is the starting point for the next previous/next step.
				    _modelView.ActivateNode(crn);
                    _treeTableView.Invalidate();
				}
				finally
				{
                    _treeTableView.EndUpdate();
                    _treeTableView.Focus();
				}
				
				
			}
		}

		#endregion

		#region Name Eingabe, Liste

		private void OnButtonShow_Click(object sender, EventArgs e)
		{
			// Taking focus makes the auto-update timer skip its ticks, so the typed search is not
			// replaced by the editor selection.
			Focus();
			string stText = _cbName.ControlText;
            AddToHistory(_cbName.ControlText);
			try 
			{
				Cursor = Cursors.WaitCursor;
				FillCrossRefTable(stText, Guid.Empty, null, true);
			    _bInNameSelectedIndexChanged = true; //To set it when add event
                _cbName.ControlText = stText;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void OnComboBoxNameKeyDown(object sender, KeyEventArgs e)
		{
			if(sender == _cbName.ComboBox)
				if(e.KeyData == Keys.Return) //Carriage Return
				{
					AddToHistory(_cbName.ControlText);
					try 
					{
						Cursor = Cursors.WaitCursor;
						FillCrossRefTable(_cbName.ControlText, Guid.Empty, null, true);
					}
					finally
					{
						Cursor = Cursors.Default;
					}
				}
		}

		private void OnNameComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if(sender == _cbName.ComboBox)
			{
				// The flag swallows exactly one following SelectedIndexChanged, the one caused by
				// the view's own text change or history reordering.
				if (_bInNameSelectedIndexChanged)
				{
					_bInNameSelectedIndexChanged = false;
					return ;
				}
				// AddToHistory reorders the items, which can raise this event again. The flag
				// turns that event into a no-op.
				_bInNameSelectedIndexChanged = true;
				string stText = _cbName.ControlText;
				AddToHistory(stText);
				_cbName.ControlText = stText;

				try 
				{
					Cursor = Cursors.WaitCursor;
					FillCrossRefTable(_cbName.ControlText, Guid.Empty, null, true);
				}
				finally
				{
					Cursor = Cursors.Default;
				}
			}
		}

		#endregion

		#region IGCtrl - Liste

		private void OnScopeComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			ScopeComboBoxItem scbi = _cbScope.ComboBox.SelectedItem as ScopeComboBoxItem;
			if(scbi != null)
			{
				try
				{
					Cursor = Cursors.WaitCursor;
					FillCrossRefTable(_cbName.ControlText, scbi.ObjectGuid, scbi, true);
				}
				finally
				{
					Cursor = Cursors.Default;
				}
			}
		}

		#endregion

		#region Editor selection changed

		private void OnOptionsChanged(object sender, OptionEventArgs e)
		{
			// Every option change re-reads the flag, so the timer follows the setting.
			if (SmartCodingOptionsHelper.EnableAutoCrossRef)
			{
				m_timer.Start();
			}
			else
			{
				m_timer.Stop();
			}
		}

		private void AutoUpdateTimerElapsed(object sender, EventArgs e)
		{
		    // Skips while this view has focus, so typed input is not replaced, and while it cannot
		    // take focus.
		    if (ContainsFocus || !CanFocus)
		    {
		        return;
		    }
			IEditorView ied = SystemInstances.Engine.Frame.EditorViewInFront;
			if (ied == null || !ied.Control.ContainsFocus)
			{
				return;
			}
			string st = string.Empty;
			IMetaObject mo = null;
			try
			{
				long lLine;
				int iColumn;
				ied.GetSelection(out lLine, out iColumn);

				mo = ied.Editor.GetObjectToRead();
				if (mo == null)
				{
					return;
				}
                // Only a focused control that is an IWatchListView4 supplies the expression.
                // Otherwise the word at the editor caret is used.
                IWatchListView4 wlv = null;
			    Control[] controls = UIHelper.GetFocusedControls();
			    foreach (Control control in controls)
			    {
			        if (control is IWatchListView)
			        {
			            wlv = control as IWatchListView4;
			            break;
			        }
			    }
				
				if (wlv != null)
				{
					bool complete = false;
					string selExpr = wlv.GetSelectedExpression(false, out complete);
					// Only the last component of a dotted expression is used, e.g. "fb.inst.x"
					// gives "x".
					if (selExpr.Contains("."))
					{
						string[] split = selExpr.Split('.');
						if (split.Length > 1)
						{
							st = split[split.Length - 1];
						}
					}
					else
					{
						st = selExpr;
					}
				}
				else
				{
					st = mo.Object.GetContentString(ref lLine, ref iColumn, true);
				}
				if (string.IsNullOrEmpty(st))
				{
					return;
				}
			}
			catch (Exception)
			{
				// Any failure while reading the selection just skips this tick.
				return;
			}
			
			ShowCrossReferences(st, mo);
		}

		/// <summary>
		/// Allows other plug-ins to show cross references without reimplementing much of
		/// the logic found in this view.
		/// </summary>
		/// <param name="st">String to query.</param>
		/// <param name="mo"><see cref="IMetaObject"/> to scope to.</param>
		public void ShowCrossReferences(string st, IMetaObject mo)
		{
			if (string.IsNullOrEmpty(st) || mo == null)
			{
				return;
			}

			st = st.Trim();
			if (st == string.Empty)
			{
				return;
			}

			st = AdaptInputString(st);

			if (!CheckInput(st) && (ParseDirectAddress(st) == null))
			{
				return;
			}

			// The table is refilled only when the text or scope changed, so repeated ticks on the
			// same word do not query again.
			if ((_cbName.ControlText!=st) || (_guidLastScope!=mo.ObjectGuid))
			{
				_guidLastScope = mo.ObjectGuid;
				_cbName.ControlText = st;
				// Wildcards are off here, so '*' from the editor is not treated as a pattern.
				FillCrossRefTable(st, mo.ObjectGuid, null, false);
			}
		}
	
		#endregion

		#region Drag and Drop
		private string GetDragData(DragEventArgs e)
		{
			if (e == null || e.Data == null)
			{
				return null;
			}
			
			// Real check, if we can drop this stuff	
			if ( !e.Data.GetDataPresent(DataFormats.StringFormat) )
			{
				return null;
			}

			// Get the string and check it for the right syntax...
			string st = e.Data.GetData(DataFormats.StringFormat) as string;
			if (st == null)
			{
				return null;	
			}
			st = st.Trim();
			if(st == string.Empty)
			{
				return null;
			}
			st = AdaptInputString(st);

			// Real check for syntax
			if(!CheckInput(st) && (ParseDirectAddress(st) == null))
			{
				return null;	
			}
			return st;
		}
		/// <summary>
		/// Occurs when any valid data is dragged over the cross-reference control.
		/// Checks if the drag data matches a string variable or an input/output/memory variable and 
		/// sets the allowed effect to DragDropEffects.Copy.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Event arguments with the drag data.</param>
		private void OnDragEnter(object sender, DragEventArgs e)
		{		
			string st = GetDragData(e);
			if (st == null)
			{
				return;
			}
			// We can do the drop now
			e.Effect = DragDropEffects.Copy;
		}

		/// <summary>
		/// Occurs when a drag operation from the editor view over the cross-reference control.
		/// Checks if the drag data matches a string variable or an input/output/memory variable and 
		/// sets the allowed effect to DragDropEffects.Copy.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Event arguments with the drag data.</param>
		private void OnDragOver(object sender, DragEventArgs e)
		{		
			string st = GetDragData(e);
			if (st == null)
			{
				return;
			}
		
			// We can do the drop now
			e.Effect = DragDropEffects.Copy;
		}
		
		/// <summary>
		/// Occurs when the data is dropped on the cross-reference control. 
		/// Uses the drag data as cross-reference identifier and searches for cross-reference entries.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e">Event arguments with the drag data.</param>
		private void OnDragDrop(object sender, DragEventArgs e)
		{		
			string st = GetDragData(e);
			if (st == null || st == string.Empty)
			{
				return;
			}

			// We can do the drop now
			e.Effect = DragDropEffects.Copy;

			AddToHistory(st);
			_cbName.ControlText = st;

			try 
			{
				Cursor = Cursors.WaitCursor;

				Guid guidObject = Guid.Empty;
				IEditorView ied = SystemInstances.Engine.Frame.EditorViewInFront;
				if(ied!=null)
				{
					IMetaObject mo = ied.Editor.GetObjectToRead();
					if (mo != null)
						guidObject = mo.ObjectGuid;
				}
				
				FillCrossRefTable(st, guidObject, null, false);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
		#endregion

		#region Button Handling

		/// <summary>
		/// Selects the next or the previous  Node 
		/// </summary>
		/// <param name="nDirection">direction (- previous node, 0 current node, + next node)</param>
		private void ShowNext(int nDirection)
		{
			// Index rules for a list of 5 nodes: from the activated node at 4, next wraps to 0.
			// From the activated node at 0, previous wraps to 4. With nothing activated or
			// selected, next goes to 0 and previous to 4.
			int iChildCount = _modelView.ChildCount;
			if(iChildCount <= 0)
				return;
			int nIndex =-1;
			if(nDirection == 0)
			{
				CrossRefNode crn = GetSelectedNode(true);
				if(crn == null)
					nIndex=0;
				else
					nIndex = _modelView.GetIndex(crn);
			}
			else 
			{
				// Without an activated node the last selected node is used without stepping, so
				// the first F4 shows the selected node itself.
				bool bNotSelected = false;
				CrossRefNode crn = GetActivatedNode();
				if(crn == null)
				{
					bNotSelected = true;
					crn = GetSelectedNode(true);
				}

				if(crn != null)
					nIndex = _modelView.GetIndex(crn);
				if(nDirection < 0)//previous
				{
					if(!bNotSelected)
						nIndex--;
					if(nIndex < 0)
						nIndex = iChildCount-1;
				}
				else   //next
				{
					if(!bNotSelected)
						nIndex++;
					if(nIndex >= iChildCount)
						nIndex = 0;
					if(nIndex < 0)					// No node now selected or activated
						nIndex = 0;
					
				}
			}
			try
			{
				// Single selection is needed so that setting Selected replaces the selection.
				// Multi-select is restored in finally.
				_treeTableView.MultiSelect = false;	
				// Assumes the view's root nodes are in the same order as the model's indices.
				TreeTableViewNode ttvn = _treeTableView.Nodes[nIndex];
				ttvn.Selected = true;
				ttvn.EnsureVisible(0);
				ShowCrossRefPosition();
			}
			finally
			{
				_treeTableView.Focus();
				_treeTableView.MultiSelect = true;
			}
		}

		/// <summary>
		/// <see cref="IKeyHandlingView.InterceptKeys"/>
		/// </summary>
		public bool InterceptKeys
		{ get { return true; } }
		
		/// <summary>
		/// Called by the frame when a KeyDown event reaches the frame. If a view has
		/// overridden the InterceptKeys property then the frame calls this method first
		/// before calling MenuCommandManager.HandleKeyDown.
		/// If the key is processed then the return value should be true, otherwise false. If
		/// the return value is true then the KeyUp event won't be passed to the frame (and from
		/// there not to the MenuCommandManager).
		/// If the view between removing focus from the current view and the following activation
		/// process KeyUp events (which don't generate or have any influence on messages), then
		/// they shouldn't be filtered out while the view doesn't intercept keys (i.e. while the
		/// property InterceptKeys returns false).
		/// </summary>
		public bool HandleKeyDown(KeyEventArgs e)
		{
			// F4 steps forward, Shift+F4 back, F2 goes to the declaration.
			if(e.KeyCode == Keys.F4)
			{
				if(e.Shift)
					ShowNext(-1);
				else 
					ShowNext(1);
				return true;
			}
			if (e.KeyCode == Keys.F2)
			{
				GoToDeclaration();
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// See also <see cref="IKeyHandlingView.HandleKeyDown"/>
		/// </summary>
		public bool HandleKeyUp(KeyEventArgs e)
		{
			// The same keys are consumed on KeyUp, so the frame never sees half of the key press.
			if(e.KeyCode == Keys.F4 || e.KeyCode == Keys.F2)
				return true;
			return false;
		}
		
		private void _btShowCurrent_Activate(object sender, EventArgs e)
		{
			ShowNext(0);
		}

		private void _btShowPrevious_Activate(object sender, EventArgs e)
		{
			ShowNext(-1);
		}

		private void _btShowNext_Activate(object sender, EventArgs e)
		{
			ShowNext(1);
		}

		private void _btGoToDefinition_Activate(object sender, EventArgs e)
		{
			GoToDeclaration();
		}

		private void GoToDeclaration()
		{
			CrossRefNode crn = GetSelectedNode(true);
			if (crn == null)
				return;

			// get access info
			IAccessInfo ai = crn.AccessInfo;
			if(ai == null || ai.Access == AccessFlag.NotDeclared
				|| ai.Access == AccessFlag.Logical)
				return;
			// For library accesses no declaration is opened. The selected use is shown again
			// instead.
			if(ai.Access == AccessFlag.Library)
			{
				ShowNext(0);
				return;
			}
			IMetaObjectStub mo =null;
			ISourcePosition ps = crn.GetDeclarationPosition(out mo);
			if(mo != null)
			{
				IEditorView edView = SystemInstances.Engine.Frame.OpenEditorView(mo, Guid.Empty, null);
				if (edView != null && ps != null)
					edView.Select(ps.PositionCombination, (int)ps.Length);
			}
			_treeTableView.Focus();
		}

		private void OnPrintCrossRef(object sender, System.EventArgs e)
		{
			// Perform printing
			_modelView.Print(_cbName.ControlText.Trim());
		}
		#endregion

		private void OnSizeChanged(object sender, System.EventArgs e)
		{
			// 500 is used while the view has no width. Example at 1000 px: columns 0 and 1 get 150
			// each and column 2 gets 80. The shares add up to 98%, and columns from index 8 keep
			// their width.
			int nWidth = 500;
			if(_treeTableView.Width > 0)
				nWidth = _treeTableView.Width;

			for(int i =0; i< _treeTableView.Columns.Count; i++) 
			{
				switch(i)
				{
					case 0: //Zeile
						_treeTableView.Columns[0].Width = (int)(nWidth*0.15);
						break;
					case 1: //NameZeile
						_treeTableView.Columns[1].Width = (int)(nWidth*0.15);
						break;
					case 2: //Spalte
						_treeTableView.Columns[2].Width = (int)(nWidth*0.08);
						break;
					case 3: // NameSpalte
						_treeTableView.Columns[3].Width = (int)(nWidth*0.13);
						break;
					case 4: //Art
						_treeTableView.Columns[4].Width = (int)(nWidth*0.07);
						break;
					case 5: //DaType
						_treeTableView.Columns[5].Width = (int)(nWidth*0.08);
						break;
					case 6: //Zugriff
						_treeTableView.Columns[6].Width = (int)(nWidth*0.12);
						break;																	
					case 7: //OrtZ
						_treeTableView.Columns[7].Width = (int)(nWidth*0.2);					
						break;
					default: //Text
						break;
				}
	
			}
				
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			CrossRefNode crn = GetSelectedNode(false);
			if(crn == null)
			{
				_btGoToDefinition.Enabled = false;
				return;
			}

			// get access info
			IAccessInfo ai = crn.AccessInfo;
			if(ai == null || ai.Access == AccessFlag.NotDeclared
				|| ai.Access == AccessFlag.Logical)
			{
				_btGoToDefinition.Enabled = false;
				return;
			}
			if(ai.Access == AccessFlag.Library)
			{
				_btGoToDefinition.Enabled = true;
				return;
			}
			IMetaObjectStub mo = null;
			ISourcePosition ps = crn.GetDeclarationPosition(out mo);
			// The button stays enabled when only one of the position and the object is known.
			// GoToDeclaration opens an editor only when the object is known.
			if(ps == null && mo == null)
			{
				_btGoToDefinition.Enabled = false;
				return;
			}
			_btGoToDefinition.Enabled = true;
		}

		private void AddToHistory(string stName)
		{
			// Blank names are ignored. Others are stored untrimmed and matched case-sensitively.
			if(stName.Trim() == string.Empty)
				return;
			ComboBox.ObjectCollection alEntries = _cbName.ComboBox.Items;
			int nIndex = alEntries.IndexOf(stName);
			if(nIndex >= 0)
				alEntries.RemoveAt(nIndex);
			alEntries.Insert(0, stName);
			// Most recent first, at most 20 entries. A repeated name moves to the front instead of
			// being added twice.
			if (alEntries.Count > 20)
				alEntries.RemoveAt(alEntries.Count-1);
		}
    
		private void EnableNavigationButtons()
		{
			int nChildCount = _modelView.ChildCount;
			if(nChildCount == 0)
			{
				_btShowCurrent.Enabled = false;
				_btShowPrevious.Enabled = false;    	
				_btShowNext.Enabled = false;    	
			}
			else if(nChildCount == 1)
			{
				_btShowCurrent.Enabled = true;
				_btShowPrevious.Enabled = false;
				_btShowNext.Enabled = false;
			}
			else
			{
				_btShowCurrent.Enabled = true;
				_btShowPrevious.Enabled = true;
				_btShowNext.Enabled = true;			
			}
			// Disabled until a selection change re-evaluates the node.
			_btGoToDefinition.Enabled = false;
		}

		Operator GetPOUType(Guid objectGuid)
		{
			// An empty guid or an object without a signature gives Operator.None, which is never
			// Directive.
			if (objectGuid == Guid.Empty)
			{
				return Operator.None;
			}
			
			IPreCompileContext unused = null;
			ISignature rootSig = SystemInstances.LanguageModelMgr.FindSignature(objectGuid, out unused);
			if (rootSig == null)
			{
				return Operator.None;
			}
			return rootSig.POUType;
		}
		
		/// <summary>
		/// Retrieves cross reference nodes (query objects for the TreeTableModel) for the given <see cref="Regex"/> using the ICrossReferenceService.
		/// Read <see cref="IAccessInfo"/> for discovered languagemodel objects and adapts that information to be used in the extended TreeTableView.
		/// Automatically listens to the <see cref="IAccessInfo"/> and adapts itself if the information change.
		/// THIS IS A SYNCHRON CALL! IT WILL TAKE SOME TIME DEPENDING ON THE RESULTS OF THE SERVICE!!!
		/// </summary>
		/// <param name="regex">The regex to search for.</param>
		/// <param name="guidObject">The scope to search within.</param>
		/// <param name="guidActiveApplication">The guid of the active application or guid.empty to search for single objects.</param>
		/// <returns>The list of CrossRefNodes.</returns>
		LList<CrossRefNode> CreateCrossReferenceNodes(Regex regex, Guid guidObject, Guid guidActiveApplication)
		{
			IList<ICrossReferenceNode> rawNodes = null;
			// rawNodes is set only when at most one of the two guids is non-empty.
			// ConvertCrossReferenceNodes needs a non-null list.
			if (guidObject == Guid.Empty && guidActiveApplication == Guid.Empty)
			{
				// complete project scope
				rawNodes = S_CrossReferenceService.Value.GetCrossReferenceNodesWithinProject(regex, guidObject, CR_TYPE, CR_OCCURENCE, CR_MATCH_TYPE);
			}
			else if (guidObject != Guid.Empty && guidActiveApplication == Guid.Empty)
			{
				// single object mode
				rawNodes = S_CrossReferenceService.Value.GetCrossReferenceNodesWithinSignature(regex, guidObject, CR_TYPE, CR_OCCURENCE, CR_MATCH_TYPE, guidObject);
			}
			else if (guidObject == Guid.Empty && guidActiveApplication != Guid.Empty)
			{
				// active application scope
				rawNodes = S_CrossReferenceService.Value.GetCrossReferenceNodesWithinApplication(regex, guidObject, CR_TYPE, CR_OCCURENCE, CR_MATCH_TYPE, guidActiveApplication);
			}
			
			return ConvertCrossReferenceNodes(rawNodes);
		}
		
		/// <summary>
		/// Retrieves cross reference nodes (query objects for the TreeTableModel) for the given <paramref name="stName"/> using the ICrossReferenceService.
		/// </summary>
		/// <param name="stName">The expression to search for.</param>
		/// <param name="guidObject">The scope to search within.</param>
		/// <param name="guidActiveApplication">The guid of the active application or guid.empty to search for single objects.</param>
		/// <returns>The list of CrossRefNodes.</returns>
		LList<CrossRefNode> CreateCrossReferenceNodes(string stName, Guid guidObject, Guid guidActiveApplication)
		{
			IList<ICrossReferenceNode> rawNodes = null;
			// rawNodes is set only when at most one of the two guids is non-empty.
			// ConvertCrossReferenceNodes needs a non-null list.
			if (guidObject == Guid.Empty && guidActiveApplication == Guid.Empty)
			{
				// complete project scope
				rawNodes = S_CrossReferenceService.Value.GetCrossReferenceNodesWithinProject(stName, string.Empty, guidObject, CR_TYPE, CR_OCCURENCE, CR_MATCH_TYPE);
			}
			else if (guidObject != Guid.Empty && guidActiveApplication == Guid.Empty)
			{
				// single object mode
				rawNodes = S_CrossReferenceService.Value.GetCrossReferenceNodesWithinSignature(stName, string.Empty, guidObject, CR_TYPE, CR_OCCURENCE, CR_MATCH_TYPE, guidObject);
			}
			else if (guidObject == Guid.Empty && guidActiveApplication != Guid.Empty)
			{
				// active application scope
				rawNodes = S_CrossReferenceService.Value.GetCrossReferenceNodesWithinApplication(stName, string.Empty, guidObject, CR_TYPE, CR_OCCURENCE, CR_MATCH_TYPE, guidActiveApplication);
			}
			
			return ConvertCrossReferenceNodes(rawNodes);
		}

		/// <summary>
		/// Converts the ICrossReferenceNodes to CrossRefNode instances.
		/// </summary>
		/// <param name="rawNodes">The raw nodes.</param>
		/// <returns>LList of CrossRefNodes.</returns>
		LList<CrossRefNode> ConvertCrossReferenceNodes(IList<ICrossReferenceNode> rawNodes)
		{
			// rawNodes must not be null. An empty list gives an empty result.
			LList<CrossRefNode> nodes = new LList<CrossRefNode>(rawNodes.Count);
			for (int i = 0; i < rawNodes.Count; i++)
			{
				// i is the node's position in the service's result list.
				nodes.Add(new CrossRefNode(rawNodes[i], i));
			}

			return nodes;
		}

		/// <summary>
		/// Replaces the table with the visible nodes. The scope combo is rebuilt only when the
		/// search did not come from that combo, so choosing a scope keeps the list it was chosen
		/// from.
		/// </summary>
		void DisplayCrossReferences(LList<CrossRefNode> alNodes, Guid guidObject, ScopeComboBoxItem scbiSelected, bool bWithWildcards)
		{
			try
			{
				_treeTableView.BeginUpdate();
				_modelView.Clear();
				HashSet<Guid> alFromLibs = new HashSet<Guid>();

				// The comparer reads this static flag, so it must be set right before the sort.
				CrossRefComparer.s_bWithWildcards = bWithWildcards;
				alNodes.Sort(CrossRefComparer.sCompare);

				LList<CrossRefNode> nodes = new LList<CrossRefNode>();
				foreach (CrossRefNode node in alNodes)
				{
					if (node.Visible)
					{
						nodes.Add(node);
					}

					// Objects of library accesses are collected, even for hidden nodes, and become
					// extra scope entries.
					if ((node.AccessInfo != null) && (node.AccessInfo.Access == AccessFlag.Library)
					    && (node.ObjectGuid != Guid.Empty)  &&  !alFromLibs.Contains(node.ObjectGuid))
					{
						alFromLibs.Add(node.ObjectGuid);
					}

					string st = node.GetNameText();
					// Names starting with "%" also add their object as a scope entry.
					if (!string.IsNullOrEmpty(st)  &&  st.StartsWith("%")  &&  !alFromLibs.Contains(node.ObjectGuid))
					{
						alFromLibs.Add(node.ObjectGuid);
					}
				}

				CrossRefNode[] rootNodes = new CrossRefNode[nodes.Count];
				nodes.CopyTo(rootNodes, 0);
				_modelView.SetRootNodes(rootNodes);
                // if there was no selected item, we can fill the complete comboboxscope
                if (scbiSelected == null)
                {
                    int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                    var items = _cbScope.ComboBox.Items;
                    items.Clear();
                    // -1 and -2 with an empty guid are the markers that ScopeComboBoxItem turns
                    // into the global and active-application entries.
                    ScopeComboBoxItem scbiGlobal = new ScopeComboBoxItem(-1, Guid.Empty);
                    items.Add(scbiGlobal);
                    ScopeComboBoxItem scbiActiveApplication = new ScopeComboBoxItem(-2, Guid.Empty);
                    items.Add(scbiActiveApplication);
                    // Setting SelectedItem raises SelectedIndexChanged and so reaches
                    // FillCrossRefTable again. The static guard makes that call return at once.
                    _cbScope.ComboBox.SelectedItem = scbiGlobal;
                    foreach (Guid guidPOU in alFromLibs)
                    {
                        // The current object is left out here because it is added last and
                        // selected. Objects whose POU type is Directive are never offered.
                        if ((guidObject != guidPOU)  &&  (GetPOUType(guidPOU) != Operator.Directive))
                        {
                            items.Add(new ScopeComboBoxItem(nProjectHandle, guidPOU));
                        }
                    }
                    if (guidObject != Guid.Empty)
                    {
                        ScopeComboBoxItem scbiPOU = new ScopeComboBoxItem(nProjectHandle, guidObject);
                        items.Add(scbiPOU);
                        _cbScope.ComboBox.SelectedItem = scbiPOU;
                    }
                }
			}
			finally
			{
				_treeTableView.EndUpdate();
				// Runs even if filling fails, so the navigation buttons always match the model's
				// child count.
				EnableNavigationButtons();
			}
		}

		void FillCrossRefTable(string stSymbol, Guid guidObject, ScopeComboBoxItem scbiSelected, bool bAllowWildcards)
		{
			// Re-entrant calls are dropped, not queued. This covers the scope combo's
			// SelectedIndexChanged, which fires when DisplayCrossReferences rebuilds that combo.
			if(_bInFillCrossRefTable)
				return;
			try
			{
				_bInFillCrossRefTable = true;
				if (bAllowWildcards)
				{
					Cursor = Cursors.WaitCursor;
				}

				Guid guidActiveApplication = Guid.Empty;
				if(scbiSelected!=null && scbiSelected.ActiveApplication)
					guidActiveApplication = SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication;

				LList<CrossRefNode> alCrossRefNodes = null;
				bool bWithWildcards = false;
                if (bAllowWildcards && stSymbol.Contains("*") && !stSymbol.Contains("."))
				{
					bWithWildcards = true;
					Regex regex = new Regex(stSymbol.Replace('*','.'), RegexOptions.IgnoreCase);
					alCrossRefNodes = CreateCrossReferenceNodes(regex, guidObject, guidActiveApplication);
				}
				else
				{
					alCrossRefNodes = CreateCrossReferenceNodes(stSymbol, guidObject, guidActiveApplication);
				}

				DisplayCrossReferences(alCrossRefNodes, guidObject, scbiSelected, bWithWildcards);
			}
			finally
			{
				// The cursor is always reset, even when bAllowWildcards was false and no wait
				// cursor was set.
				Cursor = Cursors.Arrow;
				// Cleared in finally so that one failed query does not block all later ones.
				_bInFillCrossRefTable = false;
			}
		}

		IDirectVariable ParseDirectAddress(string st)
		{
			// s_parser reads from s_scanner, so initializing the scanner here sets the parser's
			// input.
			s_scanner.Initialize(st);
			IExpression exp = s_parser.ParseOperand();
			// Returns non-null only when the whole operand parses as an address expression.
			// Anything else yields null.
			if(exp != null && exp is IAddressExpression)
			{
				IAddressExpression adr = exp as IAddressExpression;
				return adr.DirectAddress;
			}
			return null;
		}

		/// <summary>
		/// Accepts only a chain of identifiers joined by qualified access or dereference operators.
		/// Tokens between Subscript and Selection are not checked, so any index expression passes.
		/// Any other operator or non-identifier token outside them rejects the input.
		/// </summary>
		bool CheckInput(string st)
		{
			// The limit of 300 is checked before trimming, so surrounding blanks count toward it.
			if(st.Length > 300)
				return false;
			st = st.Trim();
			s_scanner.Initialize(st);
			IToken token = null;
			int nBracket = 0;
			while (s_scanner.GetNext(ref token) != TokenType.NoToken)
			{
				if (token.Type == TokenType.Operator)
				{
					Operator op = s_scanner.GetOperator(token);
					// nBracket counts Subscript minus Selection operators. Only tokens at depth 0
					// are checked.
					if(op == Operator.Subscript)
						nBracket++;
					else if(op == Operator.Selection)
						nBracket--;
					else if(nBracket == 0 && op != Operator.QualifiedAccess && op != Operator.Dereference)
					{
						return false;
					}
				}
				else if(nBracket == 0 && token.Type != TokenType.Identifier)
				{
					return false;
				}
			}
			return true;
		}

		LList<string> ParseInputString(string st)
		{
			LList<string> alTokens = new LList<string>();
			s_scanner.Initialize(st);
			IToken token = null;
			int nBracket = 0;
			while (s_scanner.GetNext(ref token) != TokenType.NoToken)
			{
				if (token.Type == TokenType.Operator)
				{
					Operator op = s_scanner.GetOperator(token);
					if(op == Operator.Subscript)
					{
						nBracket++;
						continue;
					}
					else if(op == Operator.Selection)
					{
						nBracket--;
						continue;
					}
				}
				// Collects the identifiers at bracket depth 0 in order. Identifiers inside an
				// index expression are skipped.
				if(nBracket == 0 && token.Type == TokenType.Identifier)
				{
					alTokens.Add(s_scanner.GetIdentifier(token));
				}
			}
			return alTokens;
		}

		/// <summary>
		/// Drops a trailing ".&lt;unsigned number&gt;" so the search runs on the part before it,
		/// e.g. "xVar.3" becomes "xVar". Text starting with "%" is kept whole. Text with no dot or
		/// a dot only at position 0 is returned unchanged, and a tail that is not a number (as in
		/// "a.b") is kept.
		/// </summary>
		string AdaptInputString(string st)
		{
			int nLastDot = st.LastIndexOf('.');
			if(nLastDot <= 0 || st.StartsWith("%"))
				return st;
			string stEnd = st.Substring(nLastDot);
			stEnd = stEnd.TrimStart(new char[] {'.'});
			bool bNumber = false;
			try{
				// Throws for an empty tail (input ending in '.'), a non-numeric tail or one above
				// UInt32.MaxValue. Any exception means the text stays as it is.
				UInt32.Parse(stEnd);
				bNumber = true;
			}
			catch{}
			if(bNumber)
				st= st.Remove(nLastDot);
			return st;
		}

		bool IsFromUserDefType(IType type, string stType, int iDepth)
		{
			// With a start depth of 0 at most six types are examined. A struct or enum behind more
			// than five array or pointer wrappers is not found.
			if(iDepth>5 || type == null)
				return false;
			iDepth++;
			if(type.Class == TypeClass.Array)
			{
				IArrayType artype = type as IArrayType;
				return IsFromUserDefType(artype.Base, stType, iDepth);
			}
			if(type.Class == TypeClass.Pointer)
			{
				IPointerType pointertype = type as IPointerType;
				return IsFromUserDefType(pointertype.Base, stType, iDepth);
			}
			if(type.Class == TypeClass.Strukt || type.Class == TypeClass.Enum)
			{
				// Type names are compared case-insensitively.
				if(type.ToString().ToUpperInvariant() == stType.ToUpperInvariant())
				{
					return true;
				}
				return false;
			}
			return false;
		}

		private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			_modelView.Clear();
		}

		/// <summary>
		/// Realizes the access to the <see cref="IOnlineUIServices"/> interface.
		/// </summary>
		public static IOnlineUIServices OnlineUIServices
		{
			get { return (IOnlineUIServices)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IOnlineUIServices).FullName); }
		}
		#region Members

		private TD.SandBar.ToolBar _toolBar;
		private TreeTableView _treeTableView;
		private System.ComponentModel.Container components = null;
		private TD.SandBar.ComboBoxItem _cbName;
		private TD.SandBar.ButtonItem _btShow;
		private CrossRefModel _modelView;
		private System.Windows.Forms.Timer m_timer;
		Guid _guidLastScope = Guid.Empty;
		string _stLastEditorSelection = string.Empty;
		static readonly CrossRefMessageCategory _MessageCategory = new CrossRefMessageCategory();
		/// <summary>
		/// Static, so the guard is shared by every instance of this view.
		/// </summary>
		static bool _bInFillCrossRefTable = false;
		TD.SandBar.ButtonItem _btDumpToMessageView;
		TD.SandBar.ButtonItem _btPrintCrossRef;
		TD.SandBar.ButtonItem _btShowPrevious;
		TD.SandBar.ButtonItem _btShowCurrent;
		TD.SandBar.ButtonItem _btShowNext;
		TD.SandBar.ButtonItem _btGoToDefinition;
		TD.SandBar.ComboBoxItem _cbScope;
		bool _bInNameSelectedIndexChanged = false;
		#endregion

		#region ScopeComboBoxItem
		
		class ScopeComboBoxItem
		{
			public ScopeComboBoxItem(int nProjectHandle, Guid guidObject)
			{
				try
				{
					// A failed lookup leaves _mos null. Such an entry shows "???" and has an empty
					// ObjectGuid, so choosing it searches the whole project.
					if((nProjectHandle == -1) && (guidObject == Guid.Empty))
						_bGlobal = true;
					else if((nProjectHandle == -2) && (guidObject == Guid.Empty))
						_bActiveApplication = true;
					else
						_mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);
				}
				catch(Exception)
				{
					_mos = null;
				}
			}

			public Guid ObjectGuid
			{
				get
				{
					if(_mos !=null)
						return _mos.ObjectGuid;
					return Guid.Empty;
				}
			}

			public override string ToString()
			{
				if(_mos !=null)
					return _mos.Name;
				else if (_bGlobal)
					return I18N("AllScopes");
				else if (_bActiveApplication)
					return I18N("ActiveApplicationScope");
				return "???";
			}

			public bool ActiveApplication
			{ get{return _bActiveApplication;} }

			IMetaObjectStub _mos = null;
			bool _bGlobal = false;
			bool _bActiveApplication = false;
		}

		#endregion
	}
}
