using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;

using Core = PELTELOR.ElreVia.Core;
using PRV  = PELTELOR.ElreVia.PropertyView;
using PRT  = PELTELOR.ElreVia.ProjectInfoObject;
using ODM  = PELTELOR.ElreVia.ObjectManagerUtilities;
using INA  = PELTELOR.ElreVia.InputAssistant;
using CM   = PELTELOR.ElreVia.Controls.Controls;
using IP   = PELTELOR.ElreVia.ImagePool;
using CS   = PELTELOR.ElreVia.Core;
using VSt  = PELTELOR.ElreVia.VisualStyles;
using DevObj = PELTELOR.ElreVia.DeviceObject;
using CDev = PELTELOR.ElreVia.ImplementationObject;
using STO = PELTELOR.ElreVia.STObject;
using PLO = PELTELOR.ElreVia.PlcLogicObject;


namespace PELTELOR.ElreVia.VisualElem
{
	#region InputAssistantImagePoolDefaultValueTreeTableViewEditor
	/// <summary>
	/// Image pool editor that adds a default entry. The image for that entry is chosen from the
	/// element's description tree, using the element's bitmap ID and, for some element types, its
	/// orientation.
	/// </summary>
	public class InputAssistantImagePoolDefaultValueTreeTableViewEditor : InputAssistantImagePoolTreeTableViewEditor
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="nProjectHandle">The project handle</param>
		/// <param name="objectGuid">Guid to the object</param>
		public InputAssistantImagePoolDefaultValueTreeTableViewEditor(int nProjectHandle, Guid objectGuid, IntelliSenseItemDefault defaultListItem, ITypeNodeTree descriptionTree)
			: base (nProjectHandle, objectGuid)
		{
			// Both values are stored unchanged and only read later, when the default category is
			// built.
			_defaultListItem = defaultListItem;
			_descriptionTree = descriptionTree;
		}

		#endregion Constructors
		#region Methods

		/// <summary>
		/// Specifies whether default entry is necessary.
		/// </summary>
		/// <returns>true</returns>
		protected override bool AdditionalDefaultEntry()
		{
			return true;
		}

		/// <summary>
		/// Gets the intellisenseitem for default list
		/// </summary>
		/// <returns>the intellisenseitem for default list</returns>
		protected override CM.IntelliSenseItem GetDefaultIntelliSenseItem()
		{
			return _defaultListItem;
		}

		/// <summary>
		/// Gets the default image and default imagepool item
		/// </summary>
		/// <param name="projectHandleForDefault">Default project handle</param>
		/// <param name="objectGuidForDefault">Default object guid</param>
		protected override void GetDefaultImageForDefaultCategory(int projectHandleForDefault,Guid objectGuidForDefault, out System.Drawing.Image defaultImage, out IP.IImagePoolItem3 defaultItem)
		{
			// Both out parameters are assigned first so that every return path leaves them
			// defined. Null in both means no default image was found.
			defaultImage = null;
			defaultItem = null;
			IP.IImagePoolItem imgPoolItem;
			string stIconName = string.Empty;

			// Only StyleTypes nodes named m_Background that have children are searched. The first
			// child named m_stBitmapID gives the base icon name. A later matching m_Background
			// node replaces the name found by an earlier one.
			ITypeNode[] fieldList = Utilities.FindTypeNodesByAttribute(_descriptionTree,"StyleTypes");
			foreach (ITypeNode style in fieldList)
			{
				if (style.ChildCount > 0 && style.Name.Equals("m_Background"))
				{
					int ChildCount = style.ChildCount;
					for (int i = 0; i < ChildCount; i++)
					{
						ITypeNode typenode = style.GetChild(i);

						if (typenode != null && typenode.Name.Equals("m_stBitmapID"))
						{
							IBasicTypeNode basicTypeNode1 = typenode as IBasicTypeNode;
							// The raw bitmap ID is the lookup key. The branches below may add a
							// suffix to it.
							stIconName = basicTypeNode1.Value.ToString();
							// For these element types the orientation picks an image variant by
							// adding a suffix. For example, a bitmap ID Meter with AngleRange
							// TOPLEFT is looked up as Meter-TopLeft.
							if (_descriptionTree.Name == "VISUFBELEMMETER90")
							{
								ITypeNode[] arrow = null;
								// Only the first top-level node named m_Arrow is searched for the
								// angle range.
								foreach (ITypeNode type in _descriptionTree.TypeNodes)
								{
									if(type.Name == "m_Arrow")
									{
										arrow = Utilities.FindTypeNodesByPath(type, "m_Arrow.AngleRange");
										break;
									}
								}
								if(arrow!=null && arrow.Length >0 && arrow[0] != null)
								{
									IBasicTypeNode baseNode = arrow[0] as IBasicTypeNode;
									// A value not listed here leaves the base name unchanged, so
									// the lookup uses the unsuffixed ID.
									switch (baseNode.Value.ToString())
									{
										case "TOPRIGHT":
											stIconName = stIconName + "-TopRight";
											break;
										case "TOPLEFT":
											stIconName = stIconName + "-TopLeft";
											break;
										case "BOTTOMLEFT":
											stIconName = stIconName + "-BottomLeft";
											break;
										case "BOTTOMRIGHT":
											stIconName = stIconName + "-BottomRight";
											break;
									}
								}
							}
							// This element type uses side values (TOP, LEFT, BOTTOM, RIGHT)
							// instead of the corner values of the other meter.
							if (_descriptionTree.Name == "VISUFBELEMMETER180")
							{								
								ITypeNode[] arrow = null;
								foreach (ITypeNode type in _descriptionTree.TypeNodes)
								{
									if (type.Name == "m_Arrow")
									{
										arrow = Utilities.FindTypeNodesByPath(type, "m_Arrow.AngleRange");
										break;
									}
								}
								if (arrow != null && arrow.Length > 0 && arrow[0] != null)
								{
									IBasicTypeNode baseNode = arrow[0] as IBasicTypeNode;
									switch (baseNode.Value.ToString())
									{
										case "TOP":
											stIconName = stIconName + "-Top";
											break;
										case "LEFT":
											stIconName = stIconName + "-Left";
											break;
										case "BOTTOM":
											stIconName = stIconName + "-Bottom";
											break;
										case "RIGHT":
											stIconName = stIconName + "-Right";
											break;
									}
								}
							}
							// The bar display takes its suffix from m_Bar.BarOrientation. The
							// local is still named arrow.
							if (_descriptionTree.Name == "VISUFBELEMBARDISPLAYIMAGE")
							{
								ITypeNode[] arrow = null;
								foreach (ITypeNode type in _descriptionTree.TypeNodes)
								{
									if (type.Name == "m_Bar")
									{
										arrow = Utilities.FindTypeNodesByPath(type, "m_Bar.BarOrientation");
										break;
									}
								}
								if (arrow != null && arrow.Length > 0 && arrow[0] != null)
								{
									IBasicTypeNode baseNode = arrow[0] as IBasicTypeNode;
									switch (baseNode.Value.ToString())
									{
										case "VERTICAL":
											stIconName = stIconName + "-Vertical";
											break;
										case "HORIZONTAL":
											stIconName = stIconName + "-Horizontal";
											break;
									}
								}
							}
							// Only the first m_stBitmapID child of this style node is used.
							break;
						}
					}
				}
			}
			

     		// get reference to the current object
			Core.Objects.IMetaObject metaObject = Core.SystemInstances.ObjectMgr.GetObjectToRead(projectHandleForDefault,objectGuidForDefault);
			// If the object is not an image pool, both out parameters stay null.
			if(metaObject.Object is IP.IImagePoolObject)
			{
				IP.IImagePoolObject imagePool = (IP.IImagePoolObject)metaObject.Object;

				for(int i = 0; i < imagePool.Count; i++)
				{
					imgPoolItem = imagePool.GetImagePoolItem(i);

					// The match is exact and case-sensitive. An empty icon name never matches,
					// because the ID must be non-empty. Items without a FileID are skipped, and
					// the first match wins.
					if (!String.IsNullOrEmpty(imgPoolItem.ID) && imgPoolItem.ID.Equals(stIconName) && !String.IsNullOrEmpty(imgPoolItem.FileID))
					{
						defaultItem = imgPoolItem as IP.IImagePoolItem3;
						
						// A matching item that does not implement IImagePoolItem3 ends the search
						// with both outputs null.
						if (defaultItem == null)
							break;

						// Vector images are rendered at their intrinsic size. Other images use the
						// image already stored in the item.
						IP.IImageInfoVectorBased vectorImgInfo = defaultItem.ImageInfo as IP.IImageInfoVectorBased;
						if (vectorImgInfo != null)
						{
							defaultImage = vectorImgInfo.RenderIntriniscSize();
							return;
						}
						defaultImage = defaultItem.ImageInfo.Image;
						return;
					}
				}
			}
		}

		#endregion Methods

		#region Fields

		/// <summary>
		/// Both fields are set once in the constructor.
		/// </summary>
		private IntelliSenseItemDefault _defaultListItem;
		private ITypeNodeTree _descriptionTree;
		#endregion Fields
	}
	#endregion InputAssistantImagePoolDefaultValueTreeTableViewEditor

	#region DefaultImagePoolCategory
	/// <summary>
	/// class representing imagepool category to inputassistant
	/// </summary>
	public class DefaultImagePoolInputAssistantCategory : INA.IInputAssistantCategory, INA.IInputAssistantImageDefaultCategory, INA.IInputAssistantImageListCategory
	{
		#region Fields

		private string _stCategoryName = string.Empty;
		private Guid _gdObject;
		private int _nProjectHandle;
		private System.Drawing.Image _image;
		private IP.IImagePoolItem3 _item;
		#endregion Fields

		#region Constructors

		/// <summary>
		/// constructor
		/// </summary>
		public DefaultImagePoolInputAssistantCategory(int nProjectHandle, Guid objectGuid, string DefaultCategory,System.Drawing.Image image,IP.IImagePoolItem3 item)
		{
			// The project handle and object guid are fixed here and are used for every later item
			// request.
			_stCategoryName = DefaultCategory;
			_nProjectHandle = nProjectHandle;
			_gdObject = objectGuid;
			_image = image;
			_item = item;
		}
		#endregion Constructors

		#region IInputAssistantCategory Members
		/// <summary>
		/// Gets all items of a defined imagepool
		/// </summary>
		/// <param name="bStructuredView">this category should only be viewed in listmode</param>
		/// <param name="nProjectHandle">the current project handle</param>
		/// <param name="objectGuid">guid of the object, where the request is made</param>
		/// <returns>array of items</returns>
		public INA.IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
		{
			// The handle and guid passed in are ignored. The values given to the constructor are
			// used instead.
			return CollectItem(_nProjectHandle, _gdObject);
		}

		/// <summary>
		/// Name of the category
		/// </summary>
		public string Name
		{
			set
			{
				_stCategoryName = value;
			}
			get
			{
				return _stCategoryName;
			}
		}

		/// <summary>
		/// Set to false, such that no structured view is allowed
		/// </summary>
		public bool IsEmpty(int nProjectHandle, Guid objectGuid)
		{
		  INA.IInputAssistantItem[] items = GetItems(false, nProjectHandle, objectGuid);
		  return items == null || items.Length == 0;
		}

		public bool Sorted
		{
		  get { return false; }
		}

		public bool EnableStructuredView
		{
			get
			{
				return false;
			}
		}
		#endregion IInputAssistantCategory Members

		#region Operations
		/// <summary>
		/// Collects the default imagepool item.
		/// </summary>
		/// <param name="nRequestingProjHandle">the handle of the requesting project</param>
		/// <param name="gdrequestingObj">guid of the requesting object</param>
		/// <returns>Array holding the default item.</returns>
		private ImagePoolInputAssistantItem[] CollectItem(int nRequestingProjHandle, Guid gdrequestingObj)
		{
			// Always exactly one entry. When the item or the image is missing, the entry has an
			// empty name and no image, so the list is never empty.
			ImagePoolInputAssistantItem[] fullItems = new ImagePoolInputAssistantItem[1];
			if (_item != null && _image != null)
			{
				fullItems[0] = new ImagePoolInputAssistantItem(_item.ID, _image);
			}
			else
			{
				fullItems[0] = new ImagePoolInputAssistantItem(string.Empty,null);
			}
			return fullItems;
		}
		#endregion Operations
	}
	#endregion DefaultImagePoolCategory

	#region ImagePoolInputAssistantItem
	/// <summary>
	/// representing an imagepool item for inputassistant.
	/// </summary>
	public class ImagePoolInputAssistantItem : INA.IInputAssistantItem6
	{
		#region Fields
		private string _stQualifiedName = string.Empty;
		private System.Drawing.Image _image; 
		#endregion Fields

		#region Constructors
		/// <summary>
		/// Contructor
		/// </summary>
		/// <param name="stID">ID of the imagepool item</param>
		public ImagePoolInputAssistantItem(string stID, System.Drawing.Image image)
		{
			_stQualifiedName = stID;
			_image = image;
		}
		#endregion Constructors

		#region Properties

		/// <summary>
		/// All items selectable (default true)
		/// </summary>
		public bool Selectable
		{
			get { return true; }
		}

		/// <summary>
		/// No documentation currently display for this items
		/// </summary>
		public string HtmlDocumentation
		{
			get { return null; }
		}

		/// <summary>
		/// No subitems, therefore no return
		/// </summary>
		/// <returns>Empty INA.IInputAssistantItem[] array.</returns>
		public INA.IInputAssistantItem[] GetItems()
		{
			return new INA.IInputAssistantItem[0];
		}

		/// <summary>
		/// Name of the item in string format
		/// </summary>
		public string QualifiedName
		{
			get
			{
				return _stQualifiedName;
			}
		}

		/// <summary>
		/// Name of the item in string format
		/// </summary>
		public string Name
		{
			// Name and QualifiedName both return the image pool ID, so a selected entry stores
			// that ID.
			get
			{
				return _stQualifiedName;
			}
		}

		/// <summary>
		/// Type of the variable is set to null
		/// </summary>
		public string Type
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Icon of the item (always null)
		/// </summary>
		public System.Drawing.Icon Icon
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Image of the item
		/// </summary>
		public System.Drawing.Image Image
		{
			get
			{
				return _image;
			}
		}

		/// <summary>
		/// Returns always false - flags aren't used
		/// </summary>
		/// <param name="itemFlag">Flag to check</param>
		/// <returns>false</returns>
		public bool GetFlag(INA.ItemFlags itemFlag)
		{
			return false;
		}

		/// <summary>
		/// GVLPrefix is not needed - empty string
		/// </summary>
		public string GVLPrefix
		{
			get
			{
				return string.Empty;
			}
		}
		/// <summary>
		/// Address of the item
		/// </summary>
		public Core.LanguageModel.IDirectVariable Address
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// No precompile context for this items
		/// </summary>
		public Core.LanguageModel.IPreCompileContext PreCompileContext
		{
			get { return null; }
		}
		public string Namespace
		{
			get { return null; }
		}

		/// <summary>
		/// Origin is a string which is inserted in front of the item's qualified name
		/// </summary>
		public string Origin
		{
			get { return string.Empty; }
		}

		// set selectable value
		bool INA.IInputAssistantItem2.Selectable
		{
			get { return Selectable; }
			// Assignments are ignored, so Selectable always stays true.
			set
			{}

		}

		/// <summary>
		/// Returns a comment about the item - currently not used, leave empty
		/// </summary>
		public string Comment
		{
			get { return String.Empty; }
		}

		#endregion Properties

		/// <summary>
		/// Intellisense item to return the qualified name of the variable
		/// </summary>
		/// <param name="stAccessPath">Path where the item is accessible (not needed for variable,
		/// could be checked that stAccessPath is empty)</param>
		/// <param name="items">Dictionary with the intellisense items</param>
		public void AddIntelliSenseItems(string stAccessPath, Dictionary<string, INA.IInputAssistantItem> items)
		{
			// The first item added under a name keeps that slot. Later items with the same ID do
			// not overwrite it.
			if (!items.ContainsKey(Name))
			{
				items[Name] = this;
			}
		}
	}
	#endregion ImagePoolInputAssistantItem

	#region AvailableImagePoolsInputAssistantCategory
	/// <summary>
	/// class representing imagepool category to inputassistant
	/// </summary>
	public class AvailableImagePoolsInputAssistantCategory : INA.IInputAssistantCategory, INA.IInputAssistantImageListCategory
	{
		#region Fields

		private string m_stName = string.Empty;
		private Guid _gdObject;
		private int _nProjectHandle;
		#endregion Fields

		#region Constructors

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="stCompletePath">the complete path of the ip</param>
		public AvailableImagePoolsInputAssistantCategory(int nProjectHandle, Guid objectGuid, string stCompletePath)
		{
			m_stName = stCompletePath;
			_nProjectHandle = nProjectHandle;
			_gdObject = objectGuid;
		}
		#endregion Constructors

		#region IInputAssistantCategory Members

		/// <summary>
		/// Gets all items of a defined imagepool
		/// </summary>
		/// <param name="bStructuredView">this category should only be viewed in listmode</param>
		/// <param name="nProjectHandle">the current project handle</param>
		/// <param name="objectGuid">guid of the object, where the request is made</param>
		/// <returns>array of items</returns>
		public INA.IInputAssistantItem[] GetItems(bool bStructuredView, int nProjectHandle, Guid objectGuid)
		{
			// The handle and guid passed in are ignored. The values given to the constructor are
			// used instead.
			return CollectItems(_nProjectHandle,_gdObject);
			
		}

		/// <summary>
		/// Name of the category
		/// </summary>
		public string Name
		{
			set
			{
				m_stName = value;
			}
			get
			{
				return m_stName;
			}
		}

		/// <summary>
		/// Set to false, such that no structured view is allowed
		/// </summary>
		public bool IsEmpty(int nProjectHandle, Guid objectGuid)
		{
		  INA.IInputAssistantItem[] items = GetItems(false, nProjectHandle, objectGuid);
		  return items == null || items.Length == 0;
		}

		public bool Sorted
		{
		  get { return false; }
		}

		public bool EnableStructuredView
		{
			get
			{
				return false;
			}
		}
		#endregion IInputAssistantCategory Members

		#region Operations
		/// <summary>
		/// Component type guid used to create the image pool utilities instance.
		/// </summary>
		public static readonly Guid ImagePoolUtilities = new Guid("{C6458530-2590-43FA-9582-B2E314A2C9AC}");
		/// <summary>
		/// Collects the imagepool items of the requesting object.
		/// </summary>
		/// <param name="nRequestingProjHandle">the handle of the requesting project</param>
		/// <param name="gdrequestingObj">guid of the requesting object</param>
		/// <returns>Collected imagepool items.</returns>
		private ImagePoolInputAssistantItem[] CollectItems(int nRequestingProjHandle, Guid gdrequestingObj)
		{
			// get reference to the current object
			Core.Objects.IMetaObject metaObject = Core.SystemInstances.ObjectMgr.GetObjectToRead(nRequestingProjHandle,gdrequestingObj);

			// Returns null, not an empty array, when the object is not an image pool.
			ImagePoolInputAssistantItem[] fullItems = null;
			if(metaObject.Object is IP.IImagePoolObject)
			{
				IP.IImagePoolObject imagePool = (IP.IImagePoolObject)metaObject.Object;
				System.Collections.Generic.List<ImagePoolInputAssistantItem> all = new System.Collections.Generic.List<ImagePoolInputAssistantItem>();
				IP.IImagePoolItem imgPoolItem;

				for(int i = 0; i < imagePool.Count; i++)
				{
					imgPoolItem = imagePool.GetImagePoolItem(i);

					// Items without an ID or a FileID are not listed.
					if (!String.IsNullOrEmpty(imgPoolItem.ID) && !String.IsNullOrEmpty(imgPoolItem.FileID))
					{
						IP.IImagePoolItem3 iItem = imgPoolItem as IP.IImagePoolItem3;
						System.Drawing.Image image = null;
						if(iItem != null)
						{
							IP.IImageInfoVectorBased vectorImgInfo = iItem.ImageInfo as IP.IImageInfoVectorBased;
							if (vectorImgInfo != null)
							{
								image = vectorImgInfo.RenderIntriniscSize();
							}
							else
							{
								image = iItem.ImageInfo.Image;
							}
						}
						else if(imgPoolItem.Image == null && imgPoolItem.FileID != null && imgPoolItem.FileID.Length > 0)
						{ 
							// For items that are not IImagePoolItem3 and have no image yet, the
							// image is loaded into the pool item itself.
							IP.IImagePoolUtilities iPUtil = 
								CS.Components.ComponentManager.Singleton.CreateInstance(ImagePoolUtilities) as IP.IImagePoolUtilities;
							iPUtil.SetImageInImagePoolItem(imgPoolItem, nRequestingProjHandle, gdrequestingObj);
							image = imgPoolItem.Image;
						}

						// Entries follow the pool's index order.
						all.Add(new ImagePoolInputAssistantItem(imgPoolItem.ID, image));
					}
				}
				fullItems = all.ToArray();
			}
			return fullItems;
		}
		#endregion Operations
	}
	#endregion AvailableImagePoolsInputAssistantCategory

	#region InputAssistantImagePoolEditorFactory
	/// <summary>
	/// Factory that creates the imagepool input assistant editor
	/// </summary>
    [Core.Components.TypeGuid("{223B7D5B-2032-4C55-B1FA-71D6345C523F}")]
    public class InputAssistantImagePoolEditorFactory : PRV.IPropertyViewEditorFactory
	{
		#region Fields
		/// <summary>
		/// One editor per factory. It is created on first use and returned on every later call.
		/// </summary>
		private InputAssistantImagePoolTreeTableViewEditor _editor;
		#endregion Fields

		#region Constructors

		/// <summary>
		/// Constructor for a specialized factory
		/// </summary>
		/// <param name="nProjectHandle">project, where the object belongs to</param>
		/// <param name="owningObjectGuid">guid of the owning object</param>
		public InputAssistantImagePoolEditorFactory(int nProjectHandle, Guid owningObjectGuid)
		{
			// The specialized factory fixes the project and owner here, so the guid passed to
			// CreatePropertyViewEditor is not used.
			_editor = new InputAssistantImagePoolTreeTableViewEditor(nProjectHandle,owningObjectGuid);
		}

		/// <summary>
		/// Constructor for generic factory.
		/// Used to instantiate generic editor.
		/// </summary>
        public InputAssistantImagePoolEditorFactory()
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Gets the propertyviewEditor of the object guid filled with the right information
		/// </summary>
		/// <param name="guid">the guid of the objetc</param>
		/// <returns>Editor</returns>
		public PRV.IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
		{
			// Only the parameterless constructor reaches this branch. The editor is bound to the
			// primary project and the first guid requested, and later calls return the same editor
			// whatever guid they pass.
			if (_editor == null)
			{
				// normal editor
				int nProjectHandle = Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;

				_editor = new InputAssistantImagePoolTreeTableViewEditor(nProjectHandle, guid);

			}
			return _editor;
		}
		#endregion Methods
	}
	#endregion InputAssistantImagePoolEditorFactory

}
