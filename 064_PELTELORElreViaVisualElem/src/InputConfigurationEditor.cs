using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.OnlineHelp;

using Forms = System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// Dialog class to configure the input reactions of controls
	/// </summary>
	[AssociatedOnlineHelpTopic("core.VisualEditor.Editor.chm::/core_visualeditor_editor_home.htm")]
	public partial class InputConfigurationEditor : Form
	{
		#region FactoryByAction Class
		/// <summary>
		/// Map input action types to input action factories
		/// </summary>
		private class FactoryByAction
		{
			/// <summary>
			/// Map input actions from the given factory and add the mapping factory to the map
			/// </summary>
			/// <param name="factory">Factory</param>
			public void AddFactory(IInputActionFactory factory)
			{
				if (factory == null)
					throw new ArgumentNullException("factory");

				// A sample action is created only to learn its runtime type. Lookup is by exact
				// type, so a later factory for the same type replaces the earlier one, and a
				// factory returning null is never registered.
				IInputAction action = factory.CreateInputAction();
				if (action != null)			
					_htContent[action.GetType()] = factory;
			}

			/// <summary>
			/// Return the factory for a given input action or null
			/// </summary>
			public IInputActionFactory this[IInputAction action]
			{
				get
				{
					if (action == null) return null;
					// A subclass of a registered action type is not found here; null is returned.
					return (IInputActionFactory)_htContent[action.GetType()];
				}
			}

			/// <summary>
			/// Returns the factory for a given input action type or null
			/// </summary>
			public IInputActionFactory this[Type type]
			{
				get
				{
					if (type == null) return null;
					return (IInputActionFactory)_htContent[type];
				}
			}

			/// <summary>
			/// Member
			/// </summary>
			private Hashtable _htContent = new Hashtable();
		}
		#endregion

		#region Controls
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _ttvAvailableActions;
		private System.Windows.Forms.Panel _pnConfiguration;
		private System.Windows.Forms.Label _lblAction;
		private System.Windows.Forms.Label _lblEvent;
		private System.Windows.Forms.Button _btnAdd;
		private System.Windows.Forms.Button _btnRemove;
		private System.Windows.Forms.Button _btnOk;
		private System.Windows.Forms.Button _btnCancel;
		private PELTELOR.ElreVia.Controls.Controls.TreeTableView _ttvSelectedActions;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputConfigurationEditor));
			this._ttvAvailableActions = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._ttvSelectedActions = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._pnConfiguration = new System.Windows.Forms.Panel();
			this._lblAction = new System.Windows.Forms.Label();
			this._lblEvent = new System.Windows.Forms.Label();
			this._btnAdd = new System.Windows.Forms.Button();
			this._btnRemove = new System.Windows.Forms.Button();
			this._btnOk = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _ttvAvailableActions
			// 
			this._ttvAvailableActions.AccessibleDescription = null;
			this._ttvAvailableActions.AccessibleName = null;
			resources.ApplyResources(this._ttvAvailableActions, "_ttvAvailableActions");
			this._ttvAvailableActions.BackColor = System.Drawing.SystemColors.Window;
			this._ttvAvailableActions.BackgroundImage = null;
			this._ttvAvailableActions.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._ttvAvailableActions.DoNotShrinkColumnsAutomatically = false;
			this._ttvAvailableActions.Font = null;
			this._ttvAvailableActions.GridLines = false;
			this._ttvAvailableActions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._ttvAvailableActions.HideSelection = true;
			this._ttvAvailableActions.ImmediateEdit = false;
			this._ttvAvailableActions.Indent = 20;
			this._ttvAvailableActions.KeepColumnWidthsAdjusted = true;
			this._ttvAvailableActions.Model = null;
			this._ttvAvailableActions.MultiSelect = true;
			this._ttvAvailableActions.Name = "_ttvAvailableActions";
			this._ttvAvailableActions.OpenEditOnDblClk = false;
			this._ttvAvailableActions.Scrollable = true;
			this._ttvAvailableActions.ShowLines = false;
			this._ttvAvailableActions.ShowPlusMinus = false;
			this._ttvAvailableActions.ShowRootLines = false;
			this._ttvAvailableActions.SelectionChanged += new System.EventHandler(this._ttvAvailableActions_SelectionChanged);
			this._ttvAvailableActions.DoubleClick += new System.EventHandler(this._ttvAvailableActions_DoubleClick);
			// 
			// _ttvSelectedActions
			// 
			this._ttvSelectedActions.AccessibleDescription = null;
			this._ttvSelectedActions.AccessibleName = null;
			resources.ApplyResources(this._ttvSelectedActions, "_ttvSelectedActions");
			this._ttvSelectedActions.BackColor = System.Drawing.SystemColors.Window;
			this._ttvSelectedActions.BackgroundImage = null;
			this._ttvSelectedActions.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._ttvSelectedActions.DoNotShrinkColumnsAutomatically = false;
			this._ttvSelectedActions.Font = null;
			this._ttvSelectedActions.GridLines = false;
			this._ttvSelectedActions.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this._ttvSelectedActions.HideSelection = true;
			this._ttvSelectedActions.ImmediateEdit = false;
			this._ttvSelectedActions.Indent = 20;
			this._ttvSelectedActions.KeepColumnWidthsAdjusted = true;
			this._ttvSelectedActions.Model = null;
			this._ttvSelectedActions.MultiSelect = true;
			this._ttvSelectedActions.Name = "_ttvSelectedActions";
			this._ttvSelectedActions.OpenEditOnDblClk = false;
			this._ttvSelectedActions.Scrollable = true;
			this._ttvSelectedActions.ShowLines = false;
			this._ttvSelectedActions.ShowPlusMinus = false;
			this._ttvSelectedActions.ShowRootLines = false;
			this._ttvSelectedActions.SelectionChanged += new System.EventHandler(this._ttvSelectedActions_SelectionChanged);
			this._ttvSelectedActions.DoubleClick += new System.EventHandler(this._ttvSelectedActions_DoubleClick);
			// 
			// _pnConfiguration
			// 
			this._pnConfiguration.AccessibleDescription = null;
			this._pnConfiguration.AccessibleName = null;
			resources.ApplyResources(this._pnConfiguration, "_pnConfiguration");
			this._pnConfiguration.BackgroundImage = null;
			this._pnConfiguration.Font = null;
			this._pnConfiguration.Name = "_pnConfiguration";
			// 
			// _lblAction
			// 
			this._lblAction.AccessibleDescription = null;
			this._lblAction.AccessibleName = null;
			resources.ApplyResources(this._lblAction, "_lblAction");
			this._lblAction.BackColor = System.Drawing.Color.DarkGray;
			this._lblAction.ForeColor = System.Drawing.Color.White;
			this._lblAction.Name = "_lblAction";
			this._lblAction.UseMnemonic = false;
			// 
			// _lblEvent
			// 
			this._lblEvent.AccessibleDescription = null;
			this._lblEvent.AccessibleName = null;
			resources.ApplyResources(this._lblEvent, "_lblEvent");
			this._lblEvent.BackColor = System.Drawing.Color.DarkGray;
			this._lblEvent.ForeColor = System.Drawing.Color.White;
			this._lblEvent.Name = "_lblEvent";
			this._lblEvent.UseMnemonic = false;
			// 
			// _btnAdd
			// 
			this._btnAdd.AccessibleDescription = null;
			this._btnAdd.AccessibleName = null;
			resources.ApplyResources(this._btnAdd, "_btnAdd");
			this._btnAdd.BackgroundImage = null;
			this._btnAdd.Font = null;
			this._btnAdd.Name = "_btnAdd";
			this._btnAdd.Click += new System.EventHandler(this._btnAdd_Click);
			// 
			// _btnRemove
			// 
			this._btnRemove.AccessibleDescription = null;
			this._btnRemove.AccessibleName = null;
			resources.ApplyResources(this._btnRemove, "_btnRemove");
			this._btnRemove.BackgroundImage = null;
			this._btnRemove.Font = null;
			this._btnRemove.Name = "_btnRemove";
			this._btnRemove.Click += new System.EventHandler(this._btnRemove_Click);
			// 
			// _btnOk
			// 
			this._btnOk.AccessibleDescription = null;
			this._btnOk.AccessibleName = null;
			resources.ApplyResources(this._btnOk, "_btnOk");
			this._btnOk.BackgroundImage = null;
			this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnOk.Font = null;
			this._btnOk.Name = "_btnOk";
			this._btnOk.Click += new System.EventHandler(this._btnOk_Click);
			// 
			// _btnCancel
			// 
			this._btnCancel.AccessibleDescription = null;
			this._btnCancel.AccessibleName = null;
			resources.ApplyResources(this._btnCancel, "_btnCancel");
			this._btnCancel.BackgroundImage = null;
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btnCancel.Font = null;
			this._btnCancel.Name = "_btnCancel";
			// 
			// InputConfigurationEditor
			// 
			this.AcceptButton = this._btnOk;
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this._btnCancel;
			this.Controls.Add(this._btnCancel);
			this.Controls.Add(this._btnOk);
			this.Controls.Add(this._btnRemove);
			this.Controls.Add(this._btnAdd);
			this.Controls.Add(this._lblEvent);
			this.Controls.Add(this._lblAction);
			this.Controls.Add(this._pnConfiguration);
			this.Controls.Add(this._ttvSelectedActions);
			this.Controls.Add(this._ttvAvailableActions);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputConfigurationEditor";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
		}
		#endregion

		#region Constructing & Initializing

		/// <summary>
		/// Initializes the dialog
		/// </summary>
		public InputConfigurationEditor()
		{
			InitializeComponent();

            // A single, non-editable column shows each action's icon and name.
            _ttvAvailableActions.Columns.Add(string.Empty, -1);
            _ttvAvailableActions.SetColumnRenderer(0, PELTELOR.ElreVia.Controls.Controls.IconLabelTreeTableViewRenderer.NormalString);
            _ttvAvailableActions.SetColumnEditable(0, false);
            _ttvAvailableActions.SetColumnEditor(0, PELTELOR.ElreVia.Controls.Controls.IconTextBoxTreeTableViewEditor.TextBox);


            _ttvSelectedActions.Columns.Add(string.Empty, -1);
            _ttvSelectedActions.SetColumnRenderer(0, PELTELOR.ElreVia.Controls.Controls.IconLabelTreeTableViewRenderer.NormalString);
            _ttvSelectedActions.SetColumnEditable(0, false);
            _ttvSelectedActions.SetColumnEditor(0, PELTELOR.ElreVia.Controls.Controls.IconTextBoxTreeTableViewEditor.TextBox);
        }
		#endregion

		#region Properties
		/// <summary>
		/// Gets the current configuration event
		/// </summary>
		public string ConfigurationEvent
		{
			// The event label's text is also the event name passed to each factory's IsAvailable,
			// so set it before InputActions.
			get{return _lblEvent.Text;}
			set	{_lblEvent.Text = value;}
		}

		/// <summary>
		/// Sets the input action factories to display
		/// </summary>
		public IInputActionFactory[] InputActions
		{
			get
			{
				// Holds one entry per node created in either tree, so a factory appears once for
				// each of its nodes, in Hashtable order.
				IInputActionFactory[] factories = new IInputActionFactory[_htInputActionFactories.Count];
				_htInputActionFactories.Values.CopyTo(factories, 0);
				return factories;
			}
			set
			{
				// ElementToConfigure and ConfigurationEvent must already be set, since
				// availability depends on them. This must also run before ConfiguredInputActions,
				// which finds factories only through the map filled here.
				if (value == null) 
					throw new ArgumentNullException("InputActions");
			
				//remove old available input action tree table nodes:
				_ttvAvailableActions.Nodes.Clear();
				_ttvSelectedActions.Nodes.Clear(); //hide confused user
				
				//create new ones
				foreach ( IInputActionFactory factory in value )
				{
					// add if factory claims to be available
					if (factory.IsAvailable(_elemToConf, ConfigurationEvent) )
					{
                        // Each available node gets its own fresh action from the factory; it is
                        // the template that gets cloned when added.
                        TreeTableViewNode node = CreateNodeByFactory(factory, null); Debug.Assert(node != null);
						_ttvAvailableActions.Nodes.Add(node);
						_actionFactoryMap.AddFactory(factory);
					}
				}
				//select the first element per default
				if (_ttvAvailableActions.Nodes.Count>0)
				{
					_ttvAvailableActions.Nodes[0].Selected = true;
                    _ttvAvailableActions.Nodes[0].Focus(0);

                    IInputActionFactory fac = (IInputActionFactory)_htInputActionFactories[_ttvAvailableActions.Nodes[0]];
                    if (fac != null)
                        _ToolTip.SetToolTip(_ttvAvailableActions, fac.Description);
                }
			}
		}
        private System.Windows.Forms.ToolTip _ToolTip = new System.Windows.Forms.ToolTip();

		/// <summary>
		/// Gets all input actions with applied configuration or the original ones,
		/// if the user canceled the dialog
		/// </summary>
		public IInputAction[] ConfiguredInputActions
		{
			// Edits are made on clones, so on cancel the caller gets back exactly the instances it
			// passed in.
			get
			{
				if (this.DialogResult == DialogResult.OK)
                    return _committedActions;
				return _originalConfiguredActions;
			}
			// Nodes are appended; only the InputActions setter clears the selected list.
			set
			{
				if (value == null) 
					throw new ArgumentNullException("ConfiguredInputActions");

				//store original action array info:
				_originalConfiguredActions = new IInputAction[value.Length];
				// Only the array is copied; the elements are the caller's own instances.
				value.CopyTo(_originalConfiguredActions, 0);

                // create nodes and local cloned IInputAction objects out of given IInputActions
				foreach (IInputAction action in value)
				{
					// get the input action factory
					IInputActionFactory factory = _actionFactoryMap[action];
                
					// Actions whose type has no registered factory, or whose factory is
					// unavailable here, get no node and are left out.
					if (factory == null) continue; // no appropriate factory found, this implies that it is not available
					if (!factory.IsAvailable(_elemToConf, ConfigurationEvent) ) continue; //also not available

					// now clone the action and learn it.
                    IInputAction actionClone = (IInputAction)((ICloneable)action).Clone(); //get a clone instance of the action we have
                    // Every action must implement ICloneable or the cast throws. The clone, not
                    // the caller's action, is what the dialog edits.
                    TreeTableViewNode node = CreateNodeByFactory(factory, actionClone); Debug.Assert(node != null);
					
					_ttvSelectedActions.Nodes.Add(node);
				}
			}
		}

        /// <summary>
        /// Provides access to the current visual element, which configuration is requested.
        /// </summary>
        public IVisualElem ElementToConfigure
        {
            get { return _elemToConf; }
            set { _elemToConf = value; }
        }

		#endregion

		#region Events

		/// <summary>
		/// Handle the add button click event
		/// </summary>
		private void _btnAdd_Click(object sender, System.EventArgs e)
		{
			// Writes the panel's current edits into their action before the new node's selection
			// replaces the panel.
			SaveCurrentControl();

			// there may be more selected
			foreach (TreeTableViewNode node in _ttvAvailableActions.SelectedNodes)
			{
				IInputActionFactory factory = GetFactoryByNode(node);
                // The available node's template is cloned, so each added entry is independent and
                // the template stays unedited.
                IInputAction action = GetActionByNode(node);
                Debug.Assert(factory != null && action != null);
				
                // add to _ttvSelectedActions a clone of the node here
				AddNodeToSelection(factory, //a kind of action checkout
                    (IInputAction)((ICloneable)action).Clone());
			}
		}

		/// <summary>
		/// Handle the remove button click event
		/// </summary>
		private void _btnRemove_Click(object sender, System.EventArgs e)
		{

            ICollection	java = (ICollection)_ttvSelectedActions.SelectedNodes;
			foreach (TreeTableViewNode node in java)
			{
				RemoveNodeFromSelection(node);
			}
		}

		/// <summary>
		/// Process the available actions selection changed event
		/// </summary>
		private void _ttvAvailableActions_SelectionChanged(object sender, System.EventArgs e)
		{


			// Once a non-empty set has been committed, selection events no longer save into or
			// rebuild the panel. Available actions are never edited: selecting one only saves
			// pending edits and empties the panel.
			if (AfterOkClick) return;
			TreeTableViewNode currentMarkedNode = null;
			if (_ttvAvailableActions.SelectedNodes.Count > 0)
			{
				currentMarkedNode = _ttvAvailableActions.SelectedNodes[0];
                IInputActionFactory fac = (IInputActionFactory)_htInputActionFactories[_ttvAvailableActions.SelectedNodes[0]]; 
                Debug.Assert(fac != null);
                _ToolTip.SetToolTip(_ttvAvailableActions, fac.Description);
			}
            
            // save the current entered values
			SaveCurrentControl();
			// show control
			_pnConfiguration.Controls.Clear();
			_lblAction.Text = string.Empty;
		}

		/// <summary>
		/// Handle the available actions double click event
		/// </summary>
		private void _ttvAvailableActions_DoubleClick(object sender, System.EventArgs e)
		{
			// Double clicks outside column 0 are ignored. Exceptions are reported through the
			// message service instead of leaving the handler.
			try 
			{
				int columnIndex = 0;
				//using the focused node:
				TreeTableViewNode node =
                    _ttvAvailableActions.GetFocusedNode(out columnIndex);

				//there must be a node and we react on clicks in the first column only
				if (node != null && columnIndex == 0)
				{
					SaveCurrentControl();

					IInputActionFactory factory = GetFactoryByNode(node);
					IInputAction action = GetActionByNode(node);
					Debug.Assert(factory != null && action != null);


                    // add to _ttvSelectedActions a clone of the node here
                    AddNodeToSelection(factory, //a kind of action checkout
                        (IInputAction)((ICloneable)action).Clone());
				}
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}

		/// <summary>
		/// Process the selected actions after selection change
		/// </summary>
		private void _ttvSelectedActions_SelectionChanged(object sender, System.EventArgs e)
		{
			if (AfterOkClick) return;
			TreeTableViewNode currentMarkedNode = null;
			if (_ttvSelectedActions.SelectedNodes.Count > 0)
			{
				currentMarkedNode = _ttvSelectedActions.SelectedNodes[0];
                IInputActionFactory fac = (IInputActionFactory)_htInputActionFactories[_ttvSelectedActions.SelectedNodes[0]]; 
                Debug.Assert(fac != null);
                _ToolTip.SetToolTip(_ttvSelectedActions, fac.Description);
			}

			// Saving must come before showing. The control is shared by all actions of one
			// factory, and Load for the new action overwrites whatever is still unsaved in it.
			// With several nodes selected, only the first one's editor is shown.
			SaveCurrentControl();
			ShowControlByNode(currentMarkedNode);
		}

		/// <summary>
		/// Takes the edited actions: the open editor is saved, then the actions of the selected
		/// list are committed in its order.
		/// </summary>
		private void _btnOk_Click(object sender, System.EventArgs e)
		{
			SaveCurrentControl();

			IInputAction[] committedActions = new IInputAction[_ttvSelectedActions.Nodes.Count];
			for (int i = 0; i < committedActions.Length; i++)
			{
				committedActions[i] = (IInputAction)_htInputActions[_ttvSelectedActions.Nodes[i]];
			}
			_committedActions = committedActions;
		}

		/// <summary>
		/// Process the selected actions double click event
		/// </summary>
		private void _ttvSelectedActions_DoubleClick(object sender, System.EventArgs e)
		{
			try 
			{
                int columnIndex = 0;
				TreeTableViewNode node =
					_ttvSelectedActions.GetFocusedNode(out columnIndex);
				if (node != null && columnIndex == 0)
				{
					RemoveNodeFromSelection(node);
				}
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}
		}
		#endregion

		#region task-implementing methods

		/// <summary>
		/// Check, if ok button was clicked
		/// </summary>
		private bool AfterOkClick
		{get{return _committedActions.Length > 0;}}

		/// <summary>
		/// Create a new tree node by the given factory
		/// </summary>
		/// <param name="factory">InputActionFactory</param>
		/// <param name="optConfAction">optional configured action, maybe NULL</param>
		/// <returns>new node</returns>
		private TreeTableViewNode CreateNodeByFactory(IInputActionFactory factory, IInputAction optConfAction)
		{
            // Registers the node in both node maps; only RemoveNodeFromSelection removes these
            // entries.
            Debug.Assert(factory != null);
			// get the smallIcon from the factory and convert it to an image
            Image image = null;
			// Without an icon the node shows the name only.
			if (factory.SmallIcon != null)
				image = factory.SmallIcon.ToBitmap();
		
			// create a new node
			TreeTableViewNode node = new TreeTableViewNode();
		
			// the column 0 will be filled with a string and image.
			node.CellValues.Add(new IconLabelTreeTableViewCellData(image, factory.Name));
			
			// maintain mapping (node, factory)
			_htInputActionFactories[node] = factory;
			// maintain mapping (node, action)
            if (optConfAction == null) 
                _htInputActions[node] = factory.CreateInputAction();
                // create a new empty instance on the fly, when no yet persisted copy of it is available
            else
                _htInputActions[node] = optConfAction;
                // assign a new copy of an existing persisted instance

            return node;
		}

		/// <summary>
		/// Show the appropriate config control for the given node in the container
		/// container consists of two parts: 1) action name label (above) and 2) control placeholder (below)
		/// </summary>
		private void ShowControlByNode(TreeTableViewNode node)
		{
			//remove the current control
			_pnConfiguration.Controls.Clear();
			_lblAction.Text = string.Empty;

			// Panel and action label are cleared even when no node is given.
			if (node == null) return;
			
			IInputAction action = GetActionByNode(node);
			Debug.Assert(action != null);

			// now display this control
			ShowControlByAction(action);
		}

		private void ShowControlByAction(IInputAction action)
		{
			// Editor controls are created once per factory and reused for every action of that
			// factory. A null control is cached too, so the factory is not asked again and the
			// panel stays empty.
			IInputActionFactory factory = _actionFactoryMap[action];
			Debug.Assert(factory != null);
			
			// write it into the system area above this control placeholder
			_lblAction.Text = factory.Name;

			// at first check if a control was already instantiated for this factory
			if (!_htControls.ContainsKey(factory))
				// we need this control, create it
				_htControls[factory] = factory.CreateControl();

			Control ctrl = (Control)_htControls[factory];
			// The Tag records which action currently owns the shared control, so
			// SaveCurrentControl writes back to that action.
			if (ctrl != null)
			{
				// when a control is defined, add it to the panel
				ctrl.Tag = action;
				action.Load(ctrl, _elemToConf);

				_pnConfiguration.Controls.Add(ctrl);
			}
		}

		/// <summary>
		/// Save the current control content to the current node
		/// </summary>
		private void SaveCurrentControl()
		{
			// Only the first panel control is considered, and only when its Tag holds an action.
			if (_pnConfiguration.Controls.Count>0)
			{
				Control ctrl = _pnConfiguration.Controls[0];
				if (ctrl != null && ctrl.Tag is IInputAction)
				{
					IInputAction action = (IInputAction)ctrl.Tag;
					Debug.Assert(action != null);
					action.Save(ctrl);
				}
			}
		}

		/// <summary>
		/// Add a node to the selection, create right objects
		/// </summary>
		private void AddNodeToSelection(IInputActionFactory factory, 
            IInputAction action)
		{
			// create the node
            TreeTableViewNode node = CreateNodeByFactory(factory, action);

			// clear selection and add to selected actions central collection, then select.
			foreach (TreeTableViewNode oldNode in _ttvSelectedActions.SelectedNodes)
				oldNode.Selected = false;
			//note when setting 'Selected = false' above, the ShowControlByNode method was already executed findig no more nodes being actually selected,
			//but here we add and select a new node and finally redisplay associated action editor (friendness).
			_ttvSelectedActions.Select();
			_ttvSelectedActions.Nodes.Add(node);
			node.Selected = true;
		}

		/// <summary>
		/// Remove a node from the selection
		/// </summary>
		private void RemoveNodeFromSelection(TreeTableViewNode node)
		{
			// check parameters
			if (node == null) 
				throw new ArgumentNullException("node");

			// clear the maps
            Debug.Assert(_htInputActionFactories.ContainsKey(node) && _htInputActions.ContainsKey(node));
			// Both entries must go together; GetFactoryByNode and GetActionByNode throw for a node
			// missing from either map.
			_htInputActionFactories.Remove(node);
			_htInputActions.Remove(node);

			// clear the tree table node
			_ttvSelectedActions.Nodes.Remove(node);
		}

		/// <summary>
		/// Get a factory by given node
		/// </summary>
		private IInputActionFactory GetFactoryByNode(TreeTableViewNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			
			// A missing or null entry throws ArgumentOutOfRangeException rather than returning
			// null.
			IInputActionFactory factory = (IInputActionFactory)_htInputActionFactories[node];
			if (factory == null)
				throw new ArgumentOutOfRangeException("node", "No InputActionFactory registered for node");
			
			return factory;
		}

		/// <summary>
		/// Get an action by given node
		/// </summary>
		private IInputAction GetActionByNode(TreeTableViewNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			
			IInputAction action = (IInputAction)_htInputActions[node];
			if (action == null)
				throw new ArgumentOutOfRangeException("node", "No InputAction registered for node");
			
			return action;
		}

		/// <summary>
		/// Get an list of all configured input actions
		/// </summary>
		private IInputAction[] GetAllConfiguredInputActions()
		{
			// Order follows the selected list. The returned actions are the dialog's working
			// instances, not further copies, and a node without an action throws.
			ArrayList al = new ArrayList();

            // get the action of all nodes
			foreach (TreeTableViewNode node in _ttvSelectedActions.Nodes)
				al.Add(GetActionByNode(node));
	
			// finally
			IInputAction[] actions = new IInputAction[al.Count];
			al.CopyTo(actions);
			return actions;
		}

		/// <summary>
		/// Get the control for a given input action
		/// </summary>
		private Control GetControlByInputAction(IInputAction action)
		{
			IInputActionFactory factory = _actionFactoryMap[action];
			// Null when the action's type has no factory or its control has not been created yet.
			if (factory == null) return null;
			return (Control)_htControls[factory];
		}
		#endregion

		#region members

		/// <summary>
		/// Element to configure
		/// </summary>
		private IVisualElem _elemToConf;
		
		/// <summary>
		/// Copy of the originally configured actions
		/// </summary>
		private IInputAction[] _originalConfiguredActions = new IInputAction[0];
		
		/// <summary>
		/// Copy of changed actions when ok is pressed
		/// </summary>
        private IInputAction[] _committedActions = new IInputAction[0];
		
		/// <summary>
		/// Hashtable with pairs of nodes and input action instances,
        /// These are the native instances (not yet copied).
		/// </summary>
		private Hashtable _htInputActions = new Hashtable();
		/// <summary>
		/// Hashtable with pairs of nodes and input action factory instances
		/// </summary>
		private Hashtable _htInputActionFactories = new Hashtable();
		
		/// <summary>
		/// The current mapping (IInputAction -> IInputActionFactory)
		/// </summary>
		private FactoryByAction _actionFactoryMap = new FactoryByAction();
		
		/// <summary>
		/// Maps of factories to controls
		/// </summary>
		private Hashtable _htControls = new Hashtable();
		#endregion
	}
}
