/*
 * An options page for an SFC editor. It copies layout sizes and an online step-time flag from
 * OptionsHelper into numeric boxes and a checkbox. It writes a chosen font straight to
 * TextOptionsHelper as soon as the font dialog closes with OK. It shows a tree of element classes,
 * their attribute categories and their attributes, each attribute with two checkbox columns. The
 * tree model is built once in the constructor from the SFC component factories. Attribute nodes
 * keep checkbox edits in memory until Save calls Flush, which writes back only the flags that were
 * changed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.Core.OnlineHelp;
using TabControl = System.Windows.Forms.TabControl;
using TabPage = System.Windows.Forms.TabPage;

namespace PELTELOR.ElreVia.SFCEditor
{
	//////////////////////////////////////////////////////////////////////
	///OptionsDialog

	[AssociatedOnlineHelpTopic("core.SFCEditor.Options.chm::/core_sfceditor_options_home.htm")]
	public class OptionControl : UserControl
	{
		/// <summary>
		/// Designer controls must exist before the stored values are copied in. Setting
		/// NumericUpDown.Value outside the control's Minimum and Maximum throws
		/// ArgumentOutOfRangeException, so stored sizes must fit those ranges. The designer sets
		/// Minimum to 2, or 1 for step height.
		/// </summary>
		public OptionControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			_stepHeightNumeric.Value = OptionsHelper.StepHeight;
			_stepWidthNumeric.Value = OptionsHelper.StepWidth;
			_actionWidthNumeric.Value = OptionsHelper.ActionWidth;
			_qualifierWidthNumeric.Value = OptionsHelper.QualifierWidth;
			_propertyWidthNumeric.Value = OptionsHelper.PropertyWidth;
			_stepTimeCheckBox.Checked = OptionsHelper.ShowOnlineStepTime;
			
			// BeginUpdate and EndUpdate stay paired even if building the model throws. The whole
			// tree is filled and expanded as one update.
			try
			{
				_showPropertiesTreeTableView.BeginUpdate();
				_showPropertiesTreeTableView.Model = new ShowPropertiesTreeModel();
				_showPropertiesTreeTableView.ExpandAll();
			}
			finally
			{
				_showPropertiesTreeTableView.EndUpdate();
			}
		}
	
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		
		/// <summary>
		/// Column fitting waits until load, when the control has its real size, rather than running
		/// in the constructor.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			_showPropertiesTreeTableView.FitToControl(true, false, true);
		}
		
		private static readonly Guid GUID_VERSION = new Guid("{78562AE7-5A2E-4542-9033-C5C093009235}");

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionControl));
			this._layoutTabPage = new System.Windows.Forms.TabPage();
			this._elementsGroupBox = new System.Windows.Forms.GroupBox();
			this._propertyWidthLabel = new System.Windows.Forms.Label();
			this._propertyWidthNumeric = new System.Windows.Forms.NumericUpDown();
			this._actionWidthLabel = new System.Windows.Forms.Label();
			this._stepWidthLabel = new System.Windows.Forms.Label();
			this._qualifierWidthLabel = new System.Windows.Forms.Label();
			this._stepWidthNumeric = new System.Windows.Forms.NumericUpDown();
			this._actionWidthNumeric = new System.Windows.Forms.NumericUpDown();
			this._stepHeightLabel = new System.Windows.Forms.Label();
			this._qualifierWidthNumeric = new System.Windows.Forms.NumericUpDown();
			this._stepHeightNumeric = new System.Windows.Forms.NumericUpDown();
			this.tabControl = new System.Windows.Forms.TabControl();
			this._viewTabPage = new System.Windows.Forms.TabPage();
			this._onlineGroupBox = new System.Windows.Forms.GroupBox();
			this._stepTimeCheckBox = new System.Windows.Forms.CheckBox();
			this._propertiesGroupBox = new System.Windows.Forms.GroupBox();
			this._showPropertiesTreeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
			this._viewFontGroupBox = new System.Windows.Forms.GroupBox();
			this._fontButton = new System.Windows.Forms.Button();
			this._fontDialog = new System.Windows.Forms.FontDialog();
			this._layoutTabPage.SuspendLayout();
			this._elementsGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._propertyWidthNumeric)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._stepWidthNumeric)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._actionWidthNumeric)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._qualifierWidthNumeric)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._stepHeightNumeric)).BeginInit();
			this.tabControl.SuspendLayout();
			this._viewTabPage.SuspendLayout();
			this._onlineGroupBox.SuspendLayout();
			this._propertiesGroupBox.SuspendLayout();
			this._viewFontGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _layoutTabPage
			// 
			this._layoutTabPage.Controls.Add(this._viewFontGroupBox);
			this._layoutTabPage.Controls.Add(this._elementsGroupBox);
			resources.ApplyResources(this._layoutTabPage, "_layoutTabPage");
			this._layoutTabPage.Name = "_layoutTabPage";
			// 
			// _elementsGroupBox
			// 
			this._elementsGroupBox.Controls.Add(this._propertyWidthLabel);
			this._elementsGroupBox.Controls.Add(this._propertyWidthNumeric);
			this._elementsGroupBox.Controls.Add(this._actionWidthLabel);
			this._elementsGroupBox.Controls.Add(this._stepWidthLabel);
			this._elementsGroupBox.Controls.Add(this._qualifierWidthLabel);
			this._elementsGroupBox.Controls.Add(this._stepWidthNumeric);
			this._elementsGroupBox.Controls.Add(this._actionWidthNumeric);
			this._elementsGroupBox.Controls.Add(this._stepHeightLabel);
			this._elementsGroupBox.Controls.Add(this._qualifierWidthNumeric);
			this._elementsGroupBox.Controls.Add(this._stepHeightNumeric);
			resources.ApplyResources(this._elementsGroupBox, "_elementsGroupBox");
			this._elementsGroupBox.Name = "_elementsGroupBox";
			this._elementsGroupBox.TabStop = false;
			// 
			// _propertyWidthLabel
			// 
			resources.ApplyResources(this._propertyWidthLabel, "_propertyWidthLabel");
			this._propertyWidthLabel.Name = "_propertyWidthLabel";
			// 
			// _propertyWidthNumeric
			// 
			resources.ApplyResources(this._propertyWidthNumeric, "_propertyWidthNumeric");
			this._propertyWidthNumeric.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this._propertyWidthNumeric.Name = "_propertyWidthNumeric";
			this._propertyWidthNumeric.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			// 
			// _actionWidthLabel
			// 
			resources.ApplyResources(this._actionWidthLabel, "_actionWidthLabel");
			this._actionWidthLabel.Name = "_actionWidthLabel";
			// 
			// _stepWidthLabel
			// 
			resources.ApplyResources(this._stepWidthLabel, "_stepWidthLabel");
			this._stepWidthLabel.Name = "_stepWidthLabel";
			// 
			// _qualifierWidthLabel
			// 
			resources.ApplyResources(this._qualifierWidthLabel, "_qualifierWidthLabel");
			this._qualifierWidthLabel.Name = "_qualifierWidthLabel";
			// 
			// _stepWidthNumeric
			// 
			resources.ApplyResources(this._stepWidthNumeric, "_stepWidthNumeric");
			this._stepWidthNumeric.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this._stepWidthNumeric.Name = "_stepWidthNumeric";
			this._stepWidthNumeric.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			// 
			// _actionWidthNumeric
			// 
			resources.ApplyResources(this._actionWidthNumeric, "_actionWidthNumeric");
			this._actionWidthNumeric.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this._actionWidthNumeric.Name = "_actionWidthNumeric";
			this._actionWidthNumeric.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			// 
			// _stepHeightLabel
			// 
			resources.ApplyResources(this._stepHeightLabel, "_stepHeightLabel");
			this._stepHeightLabel.Name = "_stepHeightLabel";
			// 
			// _qualifierWidthNumeric
			// 
			resources.ApplyResources(this._qualifierWidthNumeric, "_qualifierWidthNumeric");
			this._qualifierWidthNumeric.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this._qualifierWidthNumeric.Name = "_qualifierWidthNumeric";
			this._qualifierWidthNumeric.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			// 
			// _stepHeightNumeric
			// 
			resources.ApplyResources(this._stepHeightNumeric, "_stepHeightNumeric");
			this._stepHeightNumeric.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this._stepHeightNumeric.Name = "_stepHeightNumeric";
			this._stepHeightNumeric.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this._layoutTabPage);
			this.tabControl.Controls.Add(this._viewTabPage);
			resources.ApplyResources(this.tabControl, "tabControl");
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			// 
			// _viewTabPage
			// 
			this._viewTabPage.Controls.Add(this._onlineGroupBox);
			this._viewTabPage.Controls.Add(this._propertiesGroupBox);
			resources.ApplyResources(this._viewTabPage, "_viewTabPage");
			this._viewTabPage.Name = "_viewTabPage";
			// 
			// _onlineGroupBox
			// 
			this._onlineGroupBox.Controls.Add(this._stepTimeCheckBox);
			resources.ApplyResources(this._onlineGroupBox, "_onlineGroupBox");
			this._onlineGroupBox.Name = "_onlineGroupBox";
			this._onlineGroupBox.TabStop = false;
			// 
			// _stepTimeCheckBox
			// 
			resources.ApplyResources(this._stepTimeCheckBox, "_stepTimeCheckBox");
			this._stepTimeCheckBox.Name = "_stepTimeCheckBox";
			this._stepTimeCheckBox.UseVisualStyleBackColor = true;
			// 
			// _propertiesGroupBox
			// 
			this._propertiesGroupBox.Controls.Add(this._showPropertiesTreeTableView);
			resources.ApplyResources(this._propertiesGroupBox, "_propertiesGroupBox");
			this._propertiesGroupBox.Name = "_propertiesGroupBox";
			this._propertiesGroupBox.TabStop = false;
			// 
			// _showPropertiesTreeTableView
			// 
			resources.ApplyResources(this._showPropertiesTreeTableView, "_showPropertiesTreeTableView");
			this._showPropertiesTreeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._showPropertiesTreeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this._showPropertiesTreeTableView.DoNotShrinkColumnsAutomatically = false;
			this._showPropertiesTreeTableView.ForceFocusOnClick = false;
			this._showPropertiesTreeTableView.GridLines = true;
			this._showPropertiesTreeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Clickable;
			this._showPropertiesTreeTableView.HideSelection = false;
			this._showPropertiesTreeTableView.ImmediateEdit = false;
			this._showPropertiesTreeTableView.Indent = 20;
			this._showPropertiesTreeTableView.KeepColumnWidthsAdjusted = false;
			this._showPropertiesTreeTableView.Model = null;
			this._showPropertiesTreeTableView.MultiSelect = false;
			this._showPropertiesTreeTableView.Name = "_showPropertiesTreeTableView";
			this._showPropertiesTreeTableView.NoSearchStrings = false;
			this._showPropertiesTreeTableView.OpenEditOnDblClk = true;
			this._showPropertiesTreeTableView.ReadOnly = false;
			this._showPropertiesTreeTableView.Scrollable = true;
			this._showPropertiesTreeTableView.ShowLines = true;
			this._showPropertiesTreeTableView.ShowPlusMinus = true;
			this._showPropertiesTreeTableView.ShowRootLines = true;
			this._showPropertiesTreeTableView.ToggleOnDblClk = false;
			// 
			// _viewFontGroupBox
			// 
			this._viewFontGroupBox.Controls.Add(this._fontButton);
			resources.ApplyResources(this._viewFontGroupBox, "_viewFontGroupBox");
			this._viewFontGroupBox.Name = "_viewFontGroupBox";
			this._viewFontGroupBox.TabStop = false;
			// 
			// _fontButton
			// 
			this._fontButton.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this._fontButton, "_fontButton");
			this._fontButton.ForeColor = System.Drawing.Color.Black;
			this._fontButton.Name = "_fontButton";
			this._fontButton.UseVisualStyleBackColor = false;
			this._fontButton.Click += new System.EventHandler(this._fontButton_Click);
			// 
			// _fontDialog
			// 
			this._fontDialog.ShowColor = true;
			this._fontDialog.ShowEffects = false;
			// 
			// OptionControl
			// 
			this.Controls.Add(this.tabControl);
			resources.ApplyResources(this, "$this");
			this.Name = "OptionControl";
			this._layoutTabPage.ResumeLayout(false);
			this._elementsGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._propertyWidthNumeric)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._stepWidthNumeric)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._actionWidthNumeric)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._qualifierWidthNumeric)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._stepHeightNumeric)).EndInit();
			this.tabControl.ResumeLayout(false);
			this._viewTabPage.ResumeLayout(false);
			this._onlineGroupBox.ResumeLayout(false);
			this._onlineGroupBox.PerformLayout();
			this._propertiesGroupBox.ResumeLayout(false);
			this._viewFontGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Writes every numeric value and the checkbox back, then flushes the pending attribute
		/// flags. Casting decimal to int drops any fraction, so 12.7 becomes 12. It always returns
		/// true and never assigns stMessage or failedControl. The font is not written here, because
		/// the font handler already stored it.
		/// </summary>
		public bool Save(ref string stMessage, ref Control failedControl)
		{
			OptionsHelper.ActionWidth = (int)_actionWidthNumeric.Value;
			OptionsHelper.StepWidth = (int)_stepWidthNumeric.Value;
			OptionsHelper.StepHeight = (int)_stepHeightNumeric.Value;
			OptionsHelper.QualifierWidth = (int)_qualifierWidthNumeric.Value;		
			OptionsHelper.PropertyWidth = (int)_propertyWidthNumeric.Value;
			OptionsHelper.ShowOnlineStepTime = _stepTimeCheckBox.Checked;
			
			(_showPropertiesTreeTableView.Model as ShowPropertiesTreeModel).Flush();
			
			return true;
		}

		/// <summary>
		/// Controls created and laid out by InitializeComponent. Only the numerics, the checkbox,
		/// the tree view, the font button and the font dialog are read by code outside it.
		/// </summary>
		NumericUpDown _stepHeightNumeric;
		Label _stepWidthLabel;
		Label _stepHeightLabel;
		Label _actionWidthLabel;
		NumericUpDown _stepWidthNumeric;
		NumericUpDown _actionWidthNumeric;
		TabControl tabControl;
		Label _qualifierWidthLabel;
		NumericUpDown _qualifierWidthNumeric;
		TabPage _layoutTabPage;
		TabPage _viewTabPage;
		GroupBox _propertiesGroupBox;
		TreeTableView _showPropertiesTreeTableView;
		GroupBox _elementsGroupBox;
		Label _propertyWidthLabel;
		NumericUpDown _propertyWidthNumeric;
		GroupBox _onlineGroupBox;
		CheckBox _stepTimeCheckBox;
		GroupBox _viewFontGroupBox;
		Button _fontButton;
		FontDialog _fontDialog;
		/// <summary>
		/// Stays null unless the designer adds components, so Dispose checks it before disposing.
		/// </summary>
		System.ComponentModel.Container components = null;

		/// <summary>
		/// Opens the dialog on the stored name and size in Regular style. After OK, only the family
		/// name and size are kept, and the chosen style and colour are dropped. A family without a
		/// Regular style is rejected with an error, and nothing is stored. Otherwise the button
		/// font is updated to preview the choice.
		/// </summary>
		private void _fontButton_Click(object sender, EventArgs e)
		{
			string stFontName = TextOptionsHelper.Font;
			float fFontSize = TextOptionsHelper.FontSize;
			FontStyle fontStyle = FontStyle.Regular;
			_fontDialog.Font = CombineFont(stFontName, fFontSize, fontStyle);

			if(_fontDialog.ShowDialog(this) == DialogResult.OK)
			{
				SplitFont(_fontDialog.Font, out stFontName, out fFontSize, out fontStyle);
				if(!_fontDialog.Font.FontFamily.IsStyleAvailable(FontStyle.Regular))
				{
					string st = string.Format(Strings.GetString("WrongFont"), stFontName);
					SystemInstances.Engine.MessageService.Error(st);
					return;
				}
				TextOptionsHelper.Font = stFontName;
				TextOptionsHelper.FontSize = fFontSize;
				_fontButton.Font = CombineFont(stFontName, fFontSize, FontStyle.Regular);
			}
		}

		/// <summary>
		/// Returns a new Font on each call, and the caller owns it.
		/// </summary>
		private Font CombineFont(string stFontName, float fFontSize, FontStyle fontStyle)
		{
			Font font = new Font(stFontName, fFontSize, fontStyle);
			return font;
		}
		/// <summary>
		/// Reads name, size and style from the font, leaving it unchanged.
		/// </summary>
		private void SplitFont(Font font, out string stFontName, out float fFontSize, out FontStyle fontStyle)
		{
			stFontName = font.Name;
			fFontSize = (float)font.Size;
			fontStyle = font.Style;
		}
	}

	//////////////////////////////////////////////////////////////////////
	///ShowPropertiesTreeModel
	public class ShowPropertiesTreeModel : AbstractTreeTableModel 
	{
		/// <summary>
		/// Column indexes follow the order of the AddColumn calls in the constructor: property
		/// name, the value checkbox, then the name checkbox.
		/// </summary>
		public const int COLIDX_NAME = 0;
		public const int COLIDX_SHOWVALUE = 1;
		public const int COLIDX_SHOWNAME = 2;
		
		
		/// <summary>
		/// Columns must be added before Refill, because nodes answer GetValue by these column
		/// indexes.
		/// </summary>
		public ShowPropertiesTreeModel()
		{
			UnderlyingModel.AddColumn(Strings.GetString("ShowProperties.Column.Property"), HorizontalAlignment.Left,
				MyIconLabelTreeTableViewRenderer.NormalString, MyIconTextBoxTreeTableViewEditor.TextBox, false);

			UnderlyingModel.AddColumn(Strings.GetString("ShowProperties.Column.Value"),
				HorizontalAlignment.Left, MyCheckBoxTreeTableViewRenderer.CheckBox,	MyCheckBoxTreeTableViewEditor.CheckBox, true);
			
			UnderlyingModel.AddColumn(Strings.GetString("ShowProperties.Column.Name"),
				HorizontalAlignment.Left, MyCheckBoxTreeTableViewRenderer.CheckBox,	MyCheckBoxTreeTableViewEditor.CheckBox, true);	
			
			Refill();
		}
		
		/// <summary>
		/// Finds the node's index in its parent, or in the sentinel for a root node, so the view
		/// can locate the row to repaint.
		/// </summary>
		public void RaiseChanged(ITreeTableNode node)
		{
			if(node == null)
				throw new ArgumentNullException("node");
			
			int nIndex = (node.Parent != null ? node.Parent.GetIndex(node) : UnderlyingModel.Sentinel.GetIndex(node));
			RaiseChanged(new TreeTableModelEventArgs(node.Parent, nIndex, node));
		}
		/// <summary>
		/// Raises a structure change for the first root node only, with a null parent. It does
		/// nothing when there are no roots.
		/// </summary>
		public void Invalidate()
		{
			if(UnderlyingModel.Sentinel.ChildCount > 0)
			{
				ITreeTableNode node = UnderlyingModel.Sentinel.GetChild(0);
				int nIndex = (node.Parent != null ? node.Parent.GetIndex(node) : UnderlyingModel.Sentinel.GetIndex(node));
				RaiseStructureChanged(new TreeTableModelEventArgs(null, nIndex, node));
			}
		}
		/// <summary>
		/// Visits each root class node. Node Flush recurses, so attribute nodes at any depth under
		/// categories are written.
		/// </summary>
		public void Flush()
		{
			for(int i = 0; i < UnderlyingModel.Sentinel.ChildCount; ++i)
			{
				AbstractShowPropertyNode node = UnderlyingModel.Sentinel.GetChild(i) as AbstractShowPropertyNode;
				if(node != null)
					node.Flush();
			}
		}

		/// <summary>
		/// Clears the tree, then adds one class node per element in ClassElements. If either
		/// factory or the implementation object cannot be created, it returns and the tree stays
		/// empty.
		/// </summary>
		void Refill()
		{
			UnderlyingModel.ClearRootNodes();
			
			ISFCElementFactory2 factory = ComponentManager.Singleton.CreateInstance(Common.GUID_SFCELEMENTFACTORY) as ISFCElementFactory2;
			if(factory == null)
				return;

			IImplementationObjectFactory objectFactory = ComponentManager.Singleton.CreateInstance(Common.GUID_SFCOBJECTFACTORY) as IImplementationObjectFactory;
			if(objectFactory == null)
				return;

			ISFCImplementationObject impl = objectFactory.Create() as ISFCImplementationObject;
			if(impl == null)
				return;

			ISFCElement[] elements = factory.ClassElements;
			foreach(ISFCElement element in elements)
			{
				AddNode(element, factory, impl);
			}
		}

		/// <summary>
		/// Builds one class node with its categories and attributes, and adds it as a root only
		/// after all its children are attached. An attribute is skipped if it has no description or
		/// is Hidden. It is also skipped if its description implements ISFCAttributeDescription2
		/// with EditorVisibilityHint false.
		/// </summary>
		void AddNode(ISFCElement element, ISFCElementFactory2 factory, ISFCImplementationObject impl)
		{
			ISFCAttribute[] attributes = element.Attributes;
			// FromHicon turns the class icon into a Bitmap for the name column.
			ClassNode classNode = new ClassNode(this, null, factory.GetElementClassName(element), factory.GetElementClassKey(element), Bitmap.FromHicon(factory.GetElementClassIcon(element).Handle));
			// A new dictionary per element class, so each class gets its own category nodes.
			LDictionary<Guid, AbstractShowPropertyNode> htCategories = new LDictionary<Guid, AbstractShowPropertyNode>();
			
			foreach(ISFCAttribute attribute in attributes)
			{
				ISFCAttributeDescription description = impl.GetAttributeDescription(attribute.AttributeId);
				if (description == null || description.Hidden == true) continue;
					
				if(description is ISFCAttributeDescription2 && !(description as ISFCAttributeDescription2).EditorVisibilityHint)
					continue;
				
				// Categories must exist first, so the lookup just below can find the attribute's
				// parent category.
				InsertCategoryNodes(impl, classNode, htCategories, description);
	
				AbstractShowPropertyNode parent = classNode;
				AbstractShowPropertyNode categoryNode;
				// An attribute with no category, or one whose category was not found, goes
				// directly under the class node.
				if(description.ParentCategory != Guid.Empty && htCategories.TryGetValue(description.ParentCategory, out categoryNode))
				{
					parent = categoryNode;
				}
				
				AttributeNode attributeNode = new AttributeNode(this, parent, description.Title, attribute.AttributeId);
				parent.AddChild(attributeNode);
			}
			
			UnderlyingModel.AddRootNode(classNode);
		}
		
		/// <summary>
		/// Resolves the attribute's direct category and hands it to the overload below. An
		/// uncategorised attribute adds nothing.
		/// </summary>
		void InsertCategoryNodes(ISFCImplementationObject impl, AbstractShowPropertyNode parent, LDictionary<Guid, AbstractShowPropertyNode> dictCategories, ISFCAttributeDescription desc)
		{
			if(desc.ParentCategory == Guid.Empty)
				return;
			ISFCAttributeCategory category = impl.GetCategory(desc.ParentCategory);
			InsertCategoryNodes(impl, parent, dictCategories, category);
		}
		
		/// <summary>
		/// Returns the existing or newly made node for the category.
		/// </summary>
		AbstractShowPropertyNode InsertCategoryNodes(ISFCImplementationObject impl, AbstractShowPropertyNode parent, LDictionary<Guid, AbstractShowPropertyNode> dictCategories, ISFCAttributeCategory category)
		{
			AbstractShowPropertyNode categoryNode;
			// Categories are keyed by Id in a dictionary made once per element class, so a
			// category shared by several attributes yields one node per class. A parent category
			// is inserted first, so the child category is made and added under it.
			if(!dictCategories.TryGetValue(category.Id, out categoryNode))
			{
				if(category.ParentCategory != Guid.Empty)
				{
					ISFCAttributeCategory parentCateogry = impl.GetCategory(category.ParentCategory);
					// The returned node replaces parent. For a category B whose parent is A, A is
					// made under the class node first and B is then made under A.
					parent = InsertCategoryNodes(impl, parent, dictCategories, parentCateogry);
				}
				
				categoryNode = new CategoryNode(this, parent, category.Title);
				dictCategories[category.Id] = categoryNode;
				
				parent.AddChild(categoryNode);
			}
			return categoryNode;
		}
	}

	//////////////////////////////////////////////////////////////////////
	///AbstractShowPropertyNode
	abstract class AbstractShowPropertyNode : ITreeTableNode
	{
		/// <summary>
		/// The model is kept so that child inserts and value changes raise events on it. Class
		/// nodes are built with a null parent.
		/// </summary>
		public AbstractShowPropertyNode(ShowPropertiesTreeModel model, AbstractShowPropertyNode parent, string stDisplayName)
		{
			_model = model;
			_parent = parent;
			_stDisplayName = stDisplayName;
		}
		
		public abstract bool IsCategory { get; }

		LList<ITreeTableNode> _childNodes = new LList<ITreeTableNode>();
		protected ShowPropertiesTreeModel _model;
		protected AbstractShowPropertyNode _parent;
		protected string _stDisplayName;
		
		/// <summary>
		/// Walks up the ancestors until one gives a non-null Class. ClassNode returns its key, so
		/// category and attribute nodes take the key of their class node. A node with no ClassNode
		/// above it returns null.
		/// </summary>
		public virtual string Class
		{
			get
			{
				AbstractShowPropertyNode nodeCurrent = _parent;
				string stClass = null;
				while(nodeCurrent != null && stClass == null)
				{
					stClass = nodeCurrent.Class;
					nodeCurrent = nodeCurrent.Parent as AbstractShowPropertyNode;
				}
				
				return stClass;
			}
		}
		
		/// <summary>
		/// Appends the child and reports its index as the last position, so a third child is
		/// reported at index 2.
		/// </summary>
		public void AddChild(AbstractShowPropertyNode childNode)
		{
			if(childNode == null)
				throw new ArgumentNullException("childNode");
			
			_childNodes.Add(childNode);
			int newIndex = _childNodes.Count - 1;
			
			_model.RaiseInserted(new TreeTableModelEventArgs(this, newIndex, childNode));
		}
		
		#region ITreeTableNode Members
		public bool HasChildren
		{
			get { return _childNodes.Count > 0; }
		}

		public int ChildCount
		{
			get { return _childNodes.Count; }
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return _childNodes[nIndex];
		}

		public ITreeTableNode Parent
		{
			get { return _parent; }
		}

		public int GetIndex(ITreeTableNode node)
		{
			return _childNodes.IndexOf(node);
		}

		/// <summary>
		/// Swaps the two entries without raising any model event.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			ITreeTableNode c1 = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = c1;
		}

		public virtual bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		/// <summary>
		/// The default for class and category nodes. Both checkbox columns show an unchecked box,
		/// and any unknown column shows an empty string.
		/// </summary>
		public virtual object GetValue(int nColumnIndex)
		{
			switch(nColumnIndex)
			{
				case ShowPropertiesTreeModel.COLIDX_NAME:
					return new MyIconLabelTreeTableViewCellData(null, _stDisplayName, IsCategory);
				case ShowPropertiesTreeModel.COLIDX_SHOWNAME:
					return new MyCheckBoxTreeTableViewCellData(false, true, IsCategory);
				case ShowPropertiesTreeModel.COLIDX_SHOWVALUE:
					return new MyCheckBoxTreeTableViewCellData(false, true, IsCategory);
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Ignores edits, since non-attribute nodes are never editable.
		/// </summary>
		public virtual void SetValue(int nColumnIndex, object value)
		{
		}
		#endregion

		/// <summary>
		/// Children are only added through AddChild, which takes AbstractShowPropertyNode, so the
		/// cast in the loop holds.
		/// </summary>
		public virtual void Flush()
		{
			foreach(AbstractShowPropertyNode node in _childNodes)
				node.Flush();
		}
	}
	
	//////////////////////////////////////////////////////////////////////
	///ClassNode
	class ClassNode : AbstractShowPropertyNode
	{
		public ClassNode(ShowPropertiesTreeModel model, AbstractShowPropertyNode parent, string stDisplayName, string stClass, Image image) : base(model, parent, stDisplayName)
		{ 
			_stClass = stClass;
			_image = image;
		}
		
		public override bool IsCategory
		{
				get { return false; }
		}
		
		/// <summary>
		/// Differs from the base class only by showing the class icon in the name column.
		/// </summary>
		public override object GetValue(int nColumnIndex)
		{
			switch(nColumnIndex)
			{
				case ShowPropertiesTreeModel.COLIDX_NAME:
					return new MyIconLabelTreeTableViewCellData(_image, _stDisplayName, IsCategory);
				default:
					return base.GetValue(nColumnIndex);
			}
		}
		
		public override string Class
		{
			get { return _stClass; }
		}
		
		protected string _stClass;
		protected Image _image;
	}
	
	//////////////////////////////////////////////////////////////////////
	///CategoryNode
	class CategoryNode : AbstractShowPropertyNode
	{
		public CategoryNode(ShowPropertiesTreeModel model, AbstractShowPropertyNode parent, string stDisplayName) : base(model, parent, stDisplayName)
		{
		}
	
		public override bool IsCategory
		{
			get { return true; }
		}
	}
	
	//////////////////////////////////////////////////////////////////////
	///AttributeNode
	class AttributeNode : AbstractShowPropertyNode
	{
		public AttributeNode(ShowPropertiesTreeModel model, AbstractShowPropertyNode parent, string stDisplayName, Guid attributeGuid) : base(model, parent, stDisplayName)
		{
			_attributeGuid = attributeGuid;
		}
		
		/// <summary>
		/// Only the two checkbox columns are editable, and only on attribute nodes.
		/// </summary>
		public override bool IsEditable(int nColumnIndex)
		{
			switch(nColumnIndex)
			{
				case ShowPropertiesTreeModel.COLIDX_SHOWVALUE:
				case ShowPropertiesTreeModel.COLIDX_SHOWNAME:
					return true;
				default:
					return false;
			}
		}
		
		public override bool IsCategory
		{
				get { return false; }
		}

		/// <summary>
		/// Writes a flag only if the user changed it, keyed by class key and attribute Guid. It
		/// then clears the modified marks, so later reads come from OptionsHelper again.
		/// </summary>
		public override void Flush()
		{
			if(_bShowNameModified)
			{
				OptionsHelper.SetShowPropertyName(Class, _attributeGuid, _bShowName);
			}
			_bShowNameModified = false;
			
			if(_bShowValueModified)
			{
				OptionsHelper.SetShowPropertyValue(Class, _attributeGuid, _bShowValue);
			}
			_bShowValueModified = false;
		}
		
		public override object GetValue(int nColumnIndex)
		{
			switch(nColumnIndex)
			{
				case ShowPropertiesTreeModel.COLIDX_SHOWNAME:
					return new MyCheckBoxTreeTableViewCellData(ShowName, false, IsCategory);
				case ShowPropertiesTreeModel.COLIDX_SHOWVALUE:
					return new MyCheckBoxTreeTableViewCellData(ShowValue, false, IsCategory);
			}
			return base.GetValue(nColumnIndex);
		}
		
		/// <summary>
		/// Value is expected to be checkbox cell data. A change to either checkbox column raises a
		/// change for this node so the row repaints, and other columns fall through to the no-op
		/// base method.
		/// </summary>
		public override void SetValue(int nColumnIndex, object value)
		{
			bool bChanged = false;
			switch(nColumnIndex)
			{
				case ShowPropertiesTreeModel.COLIDX_SHOWNAME:
					ShowName = (value as MyCheckBoxTreeTableViewCellData).Checked;
					bChanged = true;
					break;					
				case ShowPropertiesTreeModel.COLIDX_SHOWVALUE:
					ShowValue = (value as MyCheckBoxTreeTableViewCellData).Checked;
					bChanged = true;
					break;
			}
			if(bChanged)
				_model.RaiseChanged(this);
			else
				base.SetValue (nColumnIndex, value);
		}
		
		/// <summary>
		/// Until set, this reads the stored option live. For example, with a stored value of true,
		/// unticking sets _bShowName to false and marks it modified, so the getter returns false.
		/// Flush writes false, clears the mark, and the getter then reads the stored false.
		/// </summary>
		private bool ShowName
		{
			get
			{
				if(_bShowNameModified)
					return _bShowName;
				else
					return OptionsHelper.GetShowPropertyName(Class, _attributeGuid);
			}
			set
			{
				_bShowName = value;
				_bShowNameModified = true;
			}
		}
		
		/// <summary>
		/// Follows the same pending-then-stored pattern as ShowName, for the value column.
		/// </summary>
		private bool ShowValue
		{
				get
			{
					if(_bShowValueModified)
						return _bShowValue;
					else
						return OptionsHelper.GetShowPropertyValue(Class, _attributeGuid);
			}
				set
			{
					_bShowValue = value;
					_bShowValueModified = true;
			}
		}
		/// <summary>
		/// Identifies the attribute within its class for the OptionsHelper get and set calls.
		/// </summary>
		protected Guid _attributeGuid;
		
		protected bool _bShowName;
		protected bool _bShowNameModified;
		protected bool _bShowValue;
		protected bool _bShowValueModified;
	}
}
