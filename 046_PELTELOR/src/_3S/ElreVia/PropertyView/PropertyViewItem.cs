/*
 * Maps the property-view interfaces onto the generic tree-table property classes. PropertyViewItem
 * and PropertyViewNode subclass PropertyItem and PropertyNode and expose them under view-specific
 * types. The item keeps its own renderer and editor factories and converts view object wrappers
 * into object wrappers for its base. PropertyViewModel resets the underlying model to a Property
 * column and a Value column. PropertyViewNodeDescription snapshots a node's cell value, bounds and
 * view appearance; the renderer wrapper builds one per call before handing it to an
 * IPropertyViewRenderer. The object wrapper classes forward each member from one wrapper interface
 * to the other, in opposite directions.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.PropertyView
{
	#region PropertyViewItem

	public class PropertyViewItem: PropertyItem, IPropertyViewItem2
	{
        public PropertyViewItem()
        {
        }

        /// <summary>
        /// Null tree-table renderer and editor factories go to the base. The property-view
        /// factories are kept in this class's own fields, so RendererFactory and EditorFactory
        /// return these values, not anything the base holds.
        /// </summary>
        public PropertyViewItem(string stName, string stDescription, 
            object dataObject, string category, PropertyViewType type, 
            PropertyViewAccess access, string lowerBound, string upperBound, 
            Guid rendererGuid, IPropertyViewRendererFactory rendererViewFactory, 
            Guid editorGuid, IPropertyViewEditorFactory editorViewFactory, 
            object tag)
            : base(stName, stDescription, dataObject, category, type, access, 
                    lowerBound, upperBound, rendererGuid, 
                    (ITreeTableViewRendererFactory)null, editorGuid, 
                    (ITreeTableViewEditorFactory)null, tag)
        {
            _rendererViewFactory    = rendererViewFactory;
            _editorViewFactory      = editorViewFactory;
        }

		/// <summary>
		/// These new members only re-expose the base values under the property-view types. Code
		/// holding a PropertyItem reference reaches the base members directly.
		/// </summary>
		public new PropertyViewAccess Access { get { return base.Access; }
			set { base.Access = value; } }
		public new PropertyViewType Type { get { return base.Type; }
			set { base.Type = value; } }

		public IPropertyViewObjectWrapper ObjectWrapper
		{
			get
			{
				return _viewWrapper;
			}
			set
			{
				// Assigning null is ignored: the previous view wrapper and the base wrapper both
				// stay in place.
				if (value != null)
				{
					_viewWrapper = value;

                    // A wrapper that also implements IPropertyViewObjectWrapper2 gets an adapter
                    // that forwards IsAllowedValueObject as well. Plain wrappers get the basic
                    // adapter.
                    IPropertyViewObjectWrapper2 wrapper2 = _viewWrapper as IPropertyViewObjectWrapper2;

                    if (wrapper2 != null)
					{
						base.ObjectWrapper = new GenericPropertyViewToObjectWrapper2(wrapper2);
					}
					else
					{
						base.ObjectWrapper = new GenericPropertyViewToObjectWrapper(_viewWrapper);
					}
				}
			}
		}

        /// <summary>
        /// The setters only store the factory; nothing here passes it on to the base item.
        /// </summary>
        public IPropertyViewRendererFactory RendererFactory
		{ 
			set
			{
				this._rendererViewFactory = value;
			}
            get
            {
                return this._rendererViewFactory;
            }
		}

        public IPropertyViewEditorFactory EditorFactory
		{ 
			set
			{
				_editorViewFactory = value;
			}
            get
            {
                return this._editorViewFactory;
            }
		}

        /// <summary>
        /// OnlineHelpURL and OnlineHelpKeyword are plain stored values with no checks.
        /// </summary>
        public string OnlineHelpURL 
        { 
            get
            {
                return _onlineHelpURL;
            }
            set
            {
                _onlineHelpURL = value;
            }
        }

        public string OnlineHelpKeyword
        {
              get
              {
                  return _onlineHelpKeyword;
              }
              set
              {
                  _onlineHelpKeyword = value;
              }
        }

        private IPropertyViewRendererFactory	_rendererViewFactory;
		private IPropertyViewEditorFactory	_editorViewFactory;
		private IPropertyViewObjectWrapper	_viewWrapper;

        private string _onlineHelpURL;
        private string _onlineHelpKeyword;
	}

	#endregion							// PropertyViewItem

	#region PropertyViewNode

	/// <summary>
	/// A property node that also serves generic extension events and the GetId/SetId function
	/// calls. The events are delegated to a provider component that only the parameterless
	/// constructor creates.
	/// </summary>
	public class PropertyViewNode: PropertyNode, IPropertyViewNode4, Core.IGenericInterfaceExtensionProvider
	{
		public PropertyViewNode()
		{
			_baseGenericInterfaceExtensionProvider =
				(Core.IGenericInterfaceExtensionProvider)(Core.Components.ComponentManager.Singleton.CreateInstance(GUID_GENERICINTERFACEEXTENSIONPROVIDER));
		}//Constructor

        /// <summary>
        /// This constructor creates no extension provider, so AttachToEvent, DetachFromEvent and
        /// RaiseEvent throw NotSupportedException on nodes built with it. The base receives
        /// string.Empty as the fourth argument.
        /// </summary>
        public PropertyViewNode(PropertyModel model, PropertyViewNode parent,
            IPropertyViewItem propertyViewItem)
            : base(model, parent, (IPropertyItem)propertyViewItem, string.Empty)
        {
        }

		public new IPropertyViewItem Item { get { return (IPropertyViewItem)base.PropertyItem; }
			// The setter stores a clone, so later changes to the caller's item do not reach the
			// node. The value must implement ICloneable or the cast throws InvalidCastException,
			// and a null value fails at the Clone call.
			set { base.PropertyItem = (IPropertyItem)(((System.ICloneable)value).Clone()); } }

		new public IPropertyViewNode ParentNode { get { return (IPropertyViewNode)(base.ParentNode); }
			set { base.ParentNode = (IPropertyNode)value; } }
		new public void AppendChild(IPropertyViewNode node)
		{ 
			base.AppendChild(node);
		}
		new public IPropertyViewNode GetChild(string stName) { return (IPropertyViewNode)base.GetChild(stName); }
		new public IPropertyViewNode GetChild(int iIndex) { return (IPropertyViewNode)base.GetChild(iIndex); }
		/// <summary>
		/// The getter casts the base _model, so a node whose model is a plain PropertyModel throws
		/// InvalidCastException here.
		/// </summary>
		new public PropertyViewModel Model { get { return (PropertyViewModel)_model; } set { _model = value; } }

		#region IGenericInterfaceExtensionProvider-Implementierung
		public void AttachToEvent(string stEvent, Core.GenericEventDelegate callback)
		{
			// A provider is present only when the parameterless constructor ran and CreateInstance
			// produced a component castable to the interface. Otherwise the call throws
			// NotSupportedException.
			if (_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.AttachToEvent(stEvent, callback);
				return;
			}//if
			throw new System.NotSupportedException();
		}

		public void DetachFromEvent(string stEvent, Core.GenericEventDelegate callback)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.DetachFromEvent(stEvent, callback);
				return;
			}//if
			throw new System.NotSupportedException();
		}

		public void RaiseEvent(string stEvent, System.Xml.XmlDocument eventData)
		{
			if (_baseGenericInterfaceExtensionProvider != null)
			{
				_baseGenericInterfaceExtensionProvider.RaiseEvent(stEvent, eventData);
				return;
			}//if
			throw new System.NotSupportedException();
		}
		#endregion
		#region IGenericEnhancedInterfaceProvider-Implementierung

		/// <summary>
		/// Only the exact, case-sensitive names "GetId" and "SetId" are reported available; every
		/// other name returns false.
		/// </summary>
		public bool IsFunctionAvailable(string stFunction)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");

			switch (stFunction)
			{
				case "GetId":
				case "SetId":
					return true;

				default:
					return false;
			}//switch
		}//IsFunctionAvailable()

		public System.Xml.XmlDocument CallFunction(string stFunction, System.Xml.XmlDocument functionData)
		{
			if (stFunction == null)
				throw new ArgumentNullException("stFunction");
			if (functionData == null)
				throw new ArgumentNullException("functionData");

			// Every call returns a document with an Output root. GetId places Id as its text, and
			// SetId takes the whole inner text of functionData's root. For example,
			// "<Input>Node7</Input>" sets Id to "Node7" and returns an empty Output. Unknown names
			// also return an empty Output without error, yet functionData must still be non-null.
			System.Xml.XmlDocument output = new System.Xml.XmlDocument();

			output.AppendChild(output.CreateElement("Output"));

			switch (stFunction)
			{
				case "GetId":
					output.DocumentElement.InnerText = Id;
					break;

				case "SetId":
					Id = functionData.DocumentElement.InnerText;
					break;
			}//switch

			return output;
		}//CallFunction()
		#endregion

		#region IPropertyViewNode2-Implementierung

		/// <summary>
		/// SortFlag and AdditionalFlag forward to the base values, which makes them reachable
		/// through the node interface.
		/// </summary>
		public int SortFlag
		{
			get { return base.SortFlag; }
			set { base.SortFlag = value; }
		}
		/// <summary>
		/// These read and write the same Id that CallFunction uses, so both routes stay consistent.
		/// </summary>
		public string GetId() { return Id; }
		public void SetId(string stId) { Id = stId; }
		public int AdditionalFlag
		{
			get
			{
				return base.AdditionalFlag;
			}
			set
			{
				base.AdditionalFlag = value;
			}
		}

		#endregion

		Core.IGenericInterfaceExtensionProvider _baseGenericInterfaceExtensionProvider;
		static readonly Guid GUID_GENERICINTERFACEEXTENSIONPROVIDER = new Guid("{BB638AD5-B61D-4e5e-AF2A-C68E0100BFEB}");
	}//PropertyViewNode

	#endregion							// PropertyViewNode

	#region PropertyViewModel

	public class PropertyViewModel: PropertyModel
	{
		/// <summary>
		/// Resets the underlying model to exactly two columns. Column 0 is "Property" with a
		/// text-box editor, and column 1 is "Value" with the generic editor. The final flag is
		/// false for Property and true for Value. GenericPropertyViewEditorWrapper.AcceptEdit
		/// depends on Value being at index 1.
		/// </summary>
		private void Init()
		{
			// Removing index 0 until the count reaches zero clears any number of columns, and does
			// nothing when there are none.
			while (UnderlyingModel.ColumnCount > 0)
				UnderlyingModel.RemoveColumn(0);

			UnderlyingModel.AddColumn(Strings.GetString("Property"), System.Windows.Forms.HorizontalAlignment.Left,
				GenericPropertyViewRenderer.Control, TextBoxTreeTableViewEditor.TextBox, false);
			
			UnderlyingModel.AddColumn(Strings.GetString("Value"), System.Windows.Forms.HorizontalAlignment.Left,
				GenericPropertyViewRenderer.Control, GenericPropertyViewEditor.Control, true);
		}

		/// <summary>
		/// Both constructors run Init after the base constructor, so every model starts with the
		/// same two columns.
		/// </summary>
		public PropertyViewModel(): base()
		{
			Init();
		}
		public PropertyViewModel(IPropertyModelProvider provider): base(provider)
		{
			Init();
		}
	}
	#endregion							// PropertyViewModel

	#region PropertyViewNodeDescription
	/// <summary>
	/// An immutable snapshot of one cell and its view, taken at construction. Later changes to the
	/// node or view do not show in it. Each constructor throws if the node is null or not attached
	/// to a view.
	/// </summary>
	public class PropertyViewNodeDescription: IPropertyViewNodeDescription, IPropertyViewNodeDescription2
	{
		// .ctor
		public PropertyViewNodeDescription(TreeTableViewNode node, int nColumnIndex)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			TreeTableView view = node.View;
			if (view == null)
				throw new ArgumentException("The node is not associated with a view.");

			// nColumnIndex must be valid for both CellValues and view.Columns; the bounds cover
			// the Value and Text portions of the cell.
			_value			= node.CellValues[nColumnIndex];
			_bounds			= node.GetBounds(nColumnIndex, CellBoundsPortion.Value | CellBoundsPortion.Text);
			_font			= view.Font;
			_backColor		= view.BackColor;
			_foreColor		= view.ForeColor;
			_alignment		= (view.Columns[nColumnIndex]).TextAlign;
            _viewBounds     = view.Bounds;
		}//Constructor
		// .ctor
		//	Special constructor used by GetEditableArea()
		// (to prevent triggering GetBounds() eternally...)
		public PropertyViewNodeDescription(TreeTableViewNode node, int nColumnIndex, System.Drawing.Rectangle bounds)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			TreeTableView view = node.View;
			if (view == null)
				throw new ArgumentException("The node is not associated with a view.");

			_value			= node.CellValues[nColumnIndex];
			// Uses the bounds the caller supplies instead of calling node.GetBounds.
			_bounds			= bounds;
			_font			= view.Font;
			_backColor		= view.BackColor;
			_foreColor		= view.ForeColor;
			_alignment		= (view.Columns[nColumnIndex]).TextAlign;
            _viewBounds     = view.Bounds;
		}//Constructor
		// .ctor
		//	Special constructor used for the dummy node
		// (i.e. not fully initialized instance to be used
		// for editor initialization provider)
		public PropertyViewNodeDescription(TreeTableViewNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			TreeTableView view = node.View;
			if (view == null)
				throw new ArgumentException("The node is not associated with a view.");

			// This constructor stores no cell value, uses empty bounds and centered alignment, and
			// never assigns _viewBounds, so ViewBounds returns Rectangle.Empty.
			_value			= null;
			_bounds			= System.Drawing.Rectangle.Empty;
			_font			= view.Font;
			_backColor		= view.BackColor;
			_foreColor		= view.ForeColor;
			_alignment		= System.Windows.Forms.HorizontalAlignment.Center;
		}//Constructor

		#region IPropertyViewNodeDescription Members

		#region IPropertyViewNodeDescription Members

		public object Value
		{
			get { return _value; }
		}

		public System.Drawing.Rectangle Bounds
		{
			get { return _bounds; }
		}

		public System.Drawing.Font Font
		{
			get { return _font; }
		}

		public System.Drawing.Color BackColor
		{
			get { return _backColor; }
		}

		public System.Drawing.Color ForeColor
		{
			get { return _foreColor; }
		}

		public System.Windows.Forms.HorizontalAlignment Alignment
		{
			get { return _alignment; }
		}

		public System.Drawing.Rectangle ViewBounds
		{
			get { return _viewBounds; }
		}

		#endregion

		#endregion

		object _value;
		System.Drawing.Rectangle _bounds;
		System.Drawing.Font _font;
		System.Drawing.Color _backColor;
		System.Drawing.Color _foreColor;
		System.Windows.Forms.HorizontalAlignment _alignment;
		System.Drawing.Rectangle _viewBounds;
	}
	#endregion
	#region GenericPropertyViewRendererWrapper

	/// <summary>
	/// Adapts an IPropertyViewRenderer to the tree-table renderer interface by building a fresh
	/// node description for every call.
	/// </summary>
	public class GenericPropertyViewRendererWrapper: Controls.Controls.ITreeTableViewRenderer
	{
		// .ctor
		public GenericPropertyViewRendererWrapper(IPropertyViewRenderer renderer)
		{
			_renderer = renderer;
		}//Constructor

		public void DrawCell(TreeTableViewNode node, int nColumnIndex,
			System.Drawing.Graphics g)
		{
			IPropertyViewNodeDescription description =
				new PropertyViewNodeDescription(node, nColumnIndex);

			_renderer.DrawCell(description, nColumnIndex, g);
		}//DrawCell()

		public System.Drawing.Rectangle GetEditableArea(TreeTableViewNode node,
			int nColumnIndex, System.Drawing.Graphics g)
		{
			// GetEditableArea passes the ValueColumn bounds through the three-argument
			// constructor. The other calls get the Value and Text bounds computed by the
			// two-argument constructor.
			IPropertyViewNodeDescription description =
				new PropertyViewNodeDescription(node, nColumnIndex, node.GetBounds(nColumnIndex, 
					CellBoundsPortion.ValueColumn));

			return _renderer.GetEditableArea(description, nColumnIndex, g);
		}//GetEditableArea()

		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex,
			System.Drawing.Graphics g)
		{
			IPropertyViewNodeDescription description =
				new PropertyViewNodeDescription(node, nColumnIndex);

			return _renderer.GetPreferredWidth(description, nColumnIndex, g);
		}//GetPreferredWidth()

		public string GetStringRepresentation(TreeTableViewNode node,
			int nColumnIndex)
		{
			IPropertyViewNodeDescription description =
				new PropertyViewNodeDescription(node, nColumnIndex);

			return _renderer.GetStringRepresentation(description, nColumnIndex);
		}//GetStringRepresentation()


		private IPropertyViewRenderer _renderer;
	}//GenericPropertyViewRendererWrapper

	#endregion							// GenericPropertyViewRenderWrapper

	#region GenericPropertyObjectToViewWrapper

	/// <summary>
	/// Forwards each member unchanged to the wrapped IPropertyObjectWrapper, so reads and writes go
	/// straight to it.
	/// </summary>
	public class GenericPropertyObjectToViewWrapper: IPropertyViewObjectWrapper
	{
		// .ctor
		public GenericPropertyObjectToViewWrapper(IPropertyObjectWrapper wrapper)
		{
			_wrapper = wrapper;
		}//Constructor
		#region IPropertyViewObjectWrapper Members

		public System.Collections.ArrayList ArrayListObject
		{
			get
			{
				return _wrapper.ArrayListObject;
			}
			set
			{
				_wrapper.ArrayListObject = value;
			}
		}

		public object StandardObject
		{
			get
			{
				return _wrapper.StandardObject;
			}
			set
			{
				_wrapper.StandardObject = value;
			}
		}

		public object ConvertToStandardObject(System.Collections.ArrayList arrayObject)
		{
			return _wrapper.ConvertToStandardObject(arrayObject);
		}

		public System.Collections.ArrayList ConvertToArrayObject(object standardObject)
		{
			return _wrapper.ConvertToArrayObject(standardObject);
		}

		#endregion
		private IPropertyObjectWrapper _wrapper;
	}//GenericPropertyObjectViewWrapper

	#endregion							// GenericPropertyObjectViewWrapper

	#region GenericPropertyViewToObjectWrapper

	/// <summary>
	/// The reverse adapter: PropertyViewItem.ObjectWrapper uses it to hand a view wrapper to the
	/// base PropertyItem.
	/// </summary>
	public class GenericPropertyViewToObjectWrapper: IPropertyObjectWrapper
	{
		// .ctor
		public GenericPropertyViewToObjectWrapper(IPropertyViewObjectWrapper wrapper)
		{
			_wrapper = wrapper;
		}//Constructor
		#region IPropertyViewObjectWrapper Members

		public System.Collections.ArrayList ArrayListObject
		{
			get
			{
				return _wrapper.ArrayListObject;
			}
			set
			{
				_wrapper.ArrayListObject = (System.Collections.ArrayList)value;
			}
		}

		public object StandardObject
		{
			get
			{
				return _wrapper.StandardObject;
			}
			set
			{
				_wrapper.StandardObject = value;
			}
		}

		public object ConvertToStandardObject(System.Collections.ArrayList arrayObject)
		{
			return _wrapper.ConvertToStandardObject((System.Collections.ArrayList)arrayObject);
		}

		public System.Collections.ArrayList ConvertToArrayObject(object standardObject)
		{
			return _wrapper.ConvertToArrayObject(standardObject);
		}

		#endregion
		private IPropertyViewObjectWrapper _wrapper;
	}//GenericPropertyViewToObjectWrapper

	#endregion							// GenericPropertyViewToObjectWrapper

	#region GenericPropertyViewToObjectWrapper2

	/// <summary>
	/// Keeps a second, typed reference to the same wrapper so IsAllowedValueObject can reach the
	/// IPropertyViewObjectWrapper2 member. The base class forwards every other member.
	/// </summary>
	public class GenericPropertyViewToObjectWrapper2: GenericPropertyViewToObjectWrapper, IPropertyObjectWrapper2
	{
		public GenericPropertyViewToObjectWrapper2(IPropertyViewObjectWrapper2 wrapper)
			:base(wrapper)
		{
			_wrapper2 = wrapper;
		}

		public bool IsAllowedValueObject(object value)
		{
			return _wrapper2.IsAllowedValueObject(value);
		}

		private IPropertyViewObjectWrapper2 _wrapper2;
	}
	#endregion
}
