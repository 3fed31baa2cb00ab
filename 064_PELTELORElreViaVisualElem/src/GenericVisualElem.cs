/*
 * Holds the persisted state of one visual element: its names, identity guids, member list,
 * configured inputs, sub elements and nested elements, each field tagged with its serialization
 * key and duplication mode. Init sends the data to ObsoleteInit unless it implements
 * IVisualElemInitData2. ObsoleteInit reads the signature and loads the type's description tree,
 * then builds a fresh member list. It picks the geometry object from the ElementType attribute,
 * seeds default members and subscribes to that object's change events. Text, tooltip and image
 * properties find their members lazily through attribute-tagged nodes of the description tree. A
 * marker property-view node is built in the constructor, reset by ObsoleteInit and dropped when
 * Repaint is set to true.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualPaintCommands;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Controls;

using PELTELOR.ElreVia.VisualElemRepository;




namespace PELTELOR.ElreVia.VisualElem
{
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{F86C2928-8614-4cca-824B-E819AC4D58C4}")]
	public partial class GenericVisualElem : GenericObject2, IVisualElem17, IVisualElemMemberProvider, IVisualElemSpecialPainting
	{
		/// <summary>
		/// Persisted under the key VisualElementDescription with reference duplication;
		/// ObsoleteInit does not fill it and works from _originalDescriptionTree instead.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("VisualElementDescription")]
		[StorageVersion("3.3.0.0")]
		private TypeNodeTree _DescriptionTreeDeprecated;

		/// <summary>
		/// Loaded in ObsoleteInit by OptimizedTypeNodeTree.TreeForElement with the signature name;
		/// the ImageId setter searches this field directly for its ImageIdNode node.
		/// </summary>
		private OptimizedTypeNodeTree _originalDescriptionTree;
		private TypeNodeTree _cachedDescriptionTree;

        /// <summary>
        /// Serialization shim: saving reads ConfiguredComplexInputs, and loading merges each input
        /// into _htConfiguredComplexInputs keyed by ImplementationName, so a later input with the
        /// same name overwrites an earlier one and entries with other names are kept.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultSerialization("ConfiguredComplexInputs")]
        [DefaultDuplication(DuplicationMethod.Reference)]
		private ComplexInput[] ConfiguredComplexInputsForSave
        {
            get { return ConfiguredComplexInputs; }
            set
            {
                foreach (ComplexInput inputToSave in value)
                {
                    _htConfiguredComplexInputs[inputToSave.ImplementationName] = inputToSave;
                }
            }
        }

		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("VisualElemMemberList")]
		[StorageVersion("3.3.0.0")]
		private VisualElemMemberList _memberList;

		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("VisualElementIsRectangle")]
		[StorageVersion("3.3.0.0")]
		private bool m_bRectElement;

		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("VisualElementInputActions")]
		[StorageVersion("3.3.0.0")]
		private Hashtable _htConfiguredInputs = new Hashtable();

		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("VisualElementName")]
		[StorageVersion("3.3.0.0")]
		private string _stName = "";

		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("VisualElementTypeName")]
		[StorageVersion("3.3.0.0")]
		private string _stTypeName = "";

		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("VisualElementIdentifier")]
		[StorageVersion("3.3.0.0")]
		private string _stIdentifier = string.Empty;

		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("VisualElementIdentification")]
		[StorageVersion("3.3.0.0")]
		private Guid _guidIdentification = Guid.NewGuid();

		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("VisualElementOwningObjectGuid")]
		[StorageVersion("3.3.0.0")]
		private Guid _guidOwningObject = Guid.Empty;

		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("LMGuids")]
		[StorageVersion("3.3.0.0")]
		private Guid[] _guidsLanguageModel = new Guid[0];

		/// <summary>
		/// Only values that are IVisualElem are returned by GetSubElements; any other value in the
		/// table is skipped.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("SubElements")]
		[StorageVersion("3.3.0.0")]
		private Hashtable _subElements = new Hashtable();

		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("VisualElementOfflinePaintCommands")]
		[StorageVersion("3.3.0.0")]
		[Obsolete("Do not access the paintcommands any more as they are not evaluated since 3.4.4!")]
		private IOfflinePaintCommandStream _ObsoletePaintCommands = null;

		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("VisualElementFrameInformation")]
		[StorageVersion("3.3.0.0")]
		private VisualFrameInfo _FrameInfo;

		/// <summary>
		/// Starts at -1 for a new element; the Id setter stores any value without checks.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("VisualElementId")]
		[StorageVersion("3.3.0.0")]
		private int _Id = -1;

		/// <summary>
		/// The getter copies _nestedElements into a new list, which is empty when the array is
		/// null, so edits to the returned list do not reach the element; the setter replaces the
		/// array with a copy whose items must all be IVisualElem.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.Reference)]
		[DefaultSerialization("Elements")]
		[StorageVersion("3.3.0.0")]
		protected ArrayList ElementsToSerialize
		{
			get
			{
				ArrayList l = new ArrayList();
				if (_nestedElements != null)
					l.AddRange(_nestedElements);
				return l;
			}
			set
			{
				_nestedElements = new IVisualElem[value.Count];
				value.CopyTo(_nestedElements);
			}
		}
		
		// Die wichtigsten Informationen:
		private IVisualElem[] _nestedElements;

		/// <summary>
		/// Geometry object created in ObsoleteInit: VisualRectElem, VisualPie or VisualPolygon;
		/// OwningObjectGuid is forwarded to it once it exists.
		/// </summary>
		private VisualElem _veVisualElem;

		private IVisualElem _veNestedElementParent;

		/// <summary>
		/// When set, it is told before sub elements are listed and decides for each one whether it
		/// is active.
		/// </summary>
		private IVisualElemDelegate _visualElemDelegate;

		private bool _bDelayedAfterSerialize;
		/// <summary>
		/// Marker node from the constructor; ObsoleteInit clears its children and names its item,
		/// and Repaint = true sets it to null.
		/// </summary>
		private IPropertyViewNode _sentinel;

		/// <summary>
		/// Cached members for the image id, text id, tooltip id, static text and static tooltip,
		/// each filled on first successful lookup.
		/// </summary>
		private IVisualElemMember _vemImageId;
		private IVisualElemMember _vemTextId;
		private IVisualElemMember _vemTooltipId;
		
		private IVisualElemMember _vemText;
		private IVisualElemMember _vemTooltip;
		
        [DefaultDuplication(DuplicationMethod.Reference)]
        [DefaultSerialization("UserManagementAccessRights")]
		[StorageDefaultValueEmptyCollection]
		[StorageVersion("3.5.2.0")]
        private ArrayList _userManagementAccessRights = new ArrayList();
        
		/// <summary>
		/// Eigenschaften, die nur für den Editor Gültigkeit haben.
		/// Sie werden NICHT serialisiert.
		/// </summary>
		private EditorContext _editorContext = new EditorContext();
		private string _stParentPath = string.Empty;

		private bool _bRepaint;
		/// <summary>
		/// Together they cache the SupportsText answer after its first call.
		/// </summary>
		private bool _bSupportsTextSet;
		private bool _bSupportsText;

		private bool _bIgnoreCtrl;

		private VisualElementChangedHandler _elementChangedHandler;
		private bool bDebug;
		private VisualElementHotkeyConfigurationChangedEventHandler _hotkeyConfigurationChangedHandler;
		
		/// <summary>
		/// beinhaltet die Verknuepfung zwischen den Propertiewview-Items und den Zeilen-Eintraegen
		/// in den Zeilen-Tables
		/// </summary>
		private Hashtable m_htPropertyViewItem2TypeNodeId = new Hashtable();

		/// <summary>
		/// beinhaltet die Verknuepfung zwischen Propertyview-Items und Objekten.
		/// Die Categories haben keinen Eintrag im Hashtable!
		/// </summary>
		private Hashtable m_htObject2PropertyViewNode = new Hashtable();

        private float _fZoomFactor = 1.0f;

		/// <summary>
		/// Keyed by ComplexInput.ImplementationName, filled through ConfiguredComplexInputsForSave.
		/// </summary>
		private Hashtable _htConfiguredComplexInputs = new Hashtable();

		/// <summary>
		/// Builds the marker node through the node-item factory that ComponentManager creates from
		/// Guids.NodeItemFactory, giving the node a fresh item.
		/// </summary>
		public GenericVisualElem()
		{
			IPropertyViewNodeItemFactory factory = (IPropertyViewNodeItemFactory)ComponentManager.Singleton.CreateInstance(
				Guids.NodeItemFactory);
			// create marker node
			IPropertyViewItem item = factory.CreatePropertyViewItem();
			_sentinel = factory.CreatePropertyViewNode();
			// Only nodes that implement IPropertyViewNode4 get the flag; OR-ing sets the lowest
			// bit and keeps the other bits.
			if (_sentinel is IPropertyViewNode4)
				((IPropertyViewNode4)_sentinel).AdditionalFlag |= 1;
			_sentinel.Item = item;
		}

        internal VisualElem GetVisualElem()
        {
            return _veVisualElem;
        }
		
		/// <summary>
		/// Builds a new list on every call; order follows Hashtable enumeration, not the order of
		/// insertion.
		/// </summary>
		public IVisualElemList GetSubElements()
		{
			IVisualElemList veSubElements = new VisualElemList();
            // The delegate may change the table before it is enumerated.
            if (_visualElemDelegate != null)
			    _visualElemDelegate.BeforeGetSubElements(_subElements, this);
			bool bActive = false;
			IVisualElem ve = null;
			foreach (object oElement in _subElements.Values)
			{
				if (oElement is IVisualElem)
				{
					ve = (IVisualElem)oElement;
					// Without a delegate every IVisualElem value counts as active.
					if (_visualElemDelegate == null)
                        bActive = true;
                    else
						bActive = _visualElemDelegate.IsSubelementActive(this, ve);
					if (bActive)
						veSubElements.Add(ve);
				}
			}
			return veSubElements;
		}

		/// <summary>
		/// Returns the live table, so changes made by the caller affect this element directly.
		/// </summary>
		internal Hashtable GetSubElementsHashtable()
		{
			return _subElements;
		}

		/// <summary>
		/// The element-specific delegate (table, trace, alarm table ...); null for a plain element.
		/// </summary>
		internal IVisualElemDelegate ElemDelegate
		{
			get { return _visualElemDelegate; }
		}
		
		internal void SetParentPath(string stParentPath)
		{
			_stParentPath = stParentPath;
		}
		
		public VisualElemMemberList VisualElemMemberList { get { return _memberList; } }

		public string ElementName { get { return _stName; } }
		public string TypeName { get { return _stTypeName; } }

		public float ZoomFactor { get { return _fZoomFactor; } }
        
		/// <summary>
		/// The setter turns null into string.Empty, so assigning null reads back as an empty
		/// string.
		/// </summary>
		public string InstanceName
		{
			get	{ return _stIdentifier; }
			set
			{
				if (value == null)
				{
					_stIdentifier = string.Empty;
				}
				else
				{
					_stIdentifier = value;
				}
			}
		}
        
		/// <summary>
		/// The getter returns null until the image member exists; the first assignment creates that
		/// member from the first ImageIdNode node, using its Name.
		/// </summary>
		public string ImageId
		{
			get
			{
				if (_vemImageId != null)
					return (string)_vemImageId.Value;
				return null;
			}
			set
			{
				// Elements whose description tree has no ImageIdNode node drop the assignment
				// silently.
				if (_vemImageId == null)
				{
					ITypeNode[] nodes = Utilities.FindTypeNodesByAttribute(_originalDescriptionTree, "ImageIdNode");
					if (nodes == null  || nodes.Length == 0 || nodes[0] == null)
					{
						// this element can not store an image
						return;
					}
					_vemImageId = new VisualElemMember(nodes[0].CRCIdNumber, nodes[0].Name, value);
					this._memberList.Add(_vemImageId);
				}

				if (_vemImageId != null)
					_vemImageId.Value = value;
			}
		}
		
		/// <summary>
		/// Ersatz für StaticText
		/// </summary>
		public string TextId
		{
			// The getter looks the member up without creating it; if none exists, the field stays
			// null and the search runs again on the next read.
			get
			{
				if (_vemTextId != null)
					return (string)_vemTextId.Value;
				ITypeNode[] nodes = Utilities.FindTypeNodesByAttribute(OriginalDescriptionTree, "TextIdNode");
				if (nodes == null  || nodes.Length == 0 || nodes[0] == null)
				{
					// this element can not store text
					return null;
				}
				// no create, because then the element would always support text at least internally
				_vemTextId = GetVisualElemMember(nodes[0].CRCIdNumber, nodes[0].CompletePath, false, null);
				if (_vemTextId == null)
					return null;
				return (string)_vemTextId.Value;
			}
			set
			{
					// The repaint request comes first, so it runs even when the element has no
					// TextIdNode node and the value is dropped.
					Update(VisualUpdateFlags.Paint);
				if (_vemTextId == null)
				{
					ITypeNode[] nodes = Utilities.FindTypeNodesByAttribute(OriginalDescriptionTree, "TextIdNode");
					if (nodes == null  || nodes.Length == 0 || nodes[0] == null)
					{
						// this element can not store text
						return;
					}
					// The first assignment creates the member with the value as its initial
					// content.
					_vemTextId = GetVisualElemMember(nodes[0].CRCIdNumber, nodes[0].CompletePath, true, value);
				}

				// A null value never overwrites an existing text id.
				if (_vemTextId != null && value != null)
					_vemTextId.Value = value;
			}
		}

		/// <summary>
		/// Computed once: true only when the repository knows _stTypeName and the description tree
		/// has a TextIdNode node; later changes to either are not picked up.
		/// </summary>
		public bool SupportsText()
		{
			if (!_bSupportsTextSet)
			{
				_bSupportsTextSet = true;
				IVisualElementIdentification installedElement = Common.VisualElementRepository.FindInstalledElement(_stTypeName);
				if (installedElement != null)
				{
					_bSupportsText = true;
					ITypeNode[] nodes = Utilities.FindTypeNodesByAttribute(OriginalDescriptionTree, "TextIdNode");
					if (nodes == null  || nodes.Length == 0 || nodes[0] == null)
					{
						// this element can not store text
						_bSupportsText = false;
					}
				}
				else
				{
					_bSupportsText = false;
				}
			}
			return _bSupportsText;
		}
		
		/// <summary>
		/// Ersatz für StaticTooltip
		/// </summary>
		public string TooltipId
		{
			// Same lazy, non-creating lookup as TextId, but for the TooltipIdNode node.
			get
			{
				if (_vemTooltipId != null)
					return (string)_vemTooltipId.Value;
				ITypeNode[] nodes = Utilities.FindTypeNodesByAttribute(OriginalDescriptionTree, "TooltipIdNode");
				if (nodes == null  || nodes.Length == 0 || nodes[0] == null)
				{
					// does not exist
					return null;
				}
				// no create, because then the element would always support tooltip at least internally
				_vemTooltipId = GetVisualElemMember(nodes[0].CRCIdNumber, nodes[0].CompletePath, false, null);
				if (_vemTooltipId == null)
					return null;
				return (string)_vemTooltipId.Value;
			}
			set
			{
					// Runs the paint update before the checks, as in TextId; a null value does not
					// overwrite an existing tooltip id.
					Update(VisualUpdateFlags.Paint);
				if (_vemTooltipId == null)
				{
					ITypeNode[] nodes = Utilities.FindTypeNodesByAttribute(OriginalDescriptionTree, "TooltipIdNode");
					if (nodes == null  || nodes.Length == 0 || nodes[0] == null)
					{
						// does not exist
						return;
					}
					_vemTooltipId = GetVisualElemMember(nodes[0].CRCIdNumber, nodes[0].CompletePath, true, value);
				}

				if (_vemTooltipId != null && value != null)
					_vemTooltipId.Value = value;
			}
		}

		public string Text
		{
			// The first read creates the m_StaticTexts.pstText member with an empty default; a
			// null value reads as string.Empty.
			get
			{
				if (_vemText == null)
				{
					// really create the member, because this is a general property
					_vemText = GetVisualElemMember("m_StaticTexts.pstText", true, string.Empty);
				}
				if (_vemText != null && _vemText.Value != null)
					return (string)_vemText.Value;
				return string.Empty;
			}
			set
			{
				// Acts only once _vemText has been fetched by the getter or
				// InitStaticTextAndTooltip, and only when the new value differs from the current
				// value's string form.
				if (_vemText != null &&
					value != _vemText.Value.ToString())
				{
					_vemText.Value = value;
					// A real change is passed to HandleTextChange, and then the property tree is
					// rebuilt.
					HandleTextChange(true, false, null, value, false);
					CreatePropertyTree();
				}
			}
		}

		public string Tooltip
		{
			// Like Text, the first read creates the m_StaticTexts.pstToolTip member; there is no
			// setter.
			get
			{
				if (_vemTooltip == null)
				{
					// really create the member, because this is a general property
					_vemTooltip = GetVisualElemMember("m_StaticTexts.pstToolTip", true, string.Empty);
				}
				if (_vemTooltip != null && _vemTooltip.Value != null)
					return (string)_vemTooltip.Value;
				return string.Empty;
			}
		}
		
		/// <summary>
		/// Checks nine absolute and relative animation members without creating them; any member
		/// whose value has a non-empty string form marks the position as animated. For example,
		/// with only RotateBy holding "r", the third check returns false; with none of them set,
		/// the result is true.
		/// </summary>
		public bool HasStaticPosition()
		{
			IVisualElemMember member = GetVisualElemMember("m_pAbsoluteAnimation..Data.MoveBy.iX", false, string.Empty);
			if (member != null && member.Value != null && !string.IsNullOrEmpty(member.Value.ToString()))
				return false;
			member = GetVisualElemMember("m_pAbsoluteAnimation..Data.MoveBy.iY", false, string.Empty);
			if (member != null && member.Value != null && !string.IsNullOrEmpty(member.Value.ToString()))
				return false;
			
			member = GetVisualElemMember("m_pAbsoluteAnimation..Data.RotateBy", false, string.Empty);
			if (member != null && member.Value != null && !string.IsNullOrEmpty(member.Value.ToString()))
				return false;
			
			member = GetVisualElemMember("m_pAbsoluteAnimation..Data.ScaleBy", false, string.Empty);
			if (member != null && member.Value != null && !string.IsNullOrEmpty(member.Value.ToString()))
				return false;
			
			member = GetVisualElemMember("m_pAbsoluteAnimation..Data.RotateInteriorBy", false, string.Empty);
			if (member != null && member.Value != null && !string.IsNullOrEmpty(member.Value.ToString()))
				return false;
			
			member = GetVisualElemMember("m_pRelativeAnimation..MoveTopLeftBy.iX", false, string.Empty);
			if (member != null && member.Value != null && !string.IsNullOrEmpty(member.Value.ToString()))
				return false;
			member = GetVisualElemMember("m_pRelativeAnimation..MoveTopLeftBy.iY", false, string.Empty);
			if (member != null && member.Value != null && !string.IsNullOrEmpty(member.Value.ToString()))
				return false;
			
			member = GetVisualElemMember("m_pRelativeAnimation..MoveBottomRightBy.iX", false, string.Empty);
			if (member != null && member.Value != null && !string.IsNullOrEmpty(member.Value.ToString()))
				return false;
			member = GetVisualElemMember("m_pRelativeAnimation..MoveBottomRightBy.iY", false, string.Empty);
			if (member != null && member.Value != null && !string.IsNullOrEmpty(member.Value.ToString()))
				return false;
			
			
			return true;
		}

		public bool Repaint
		{
			get
			{
				return _bRepaint;
			}
			// Setting true drops the marker node; setting false leaves it unchanged.
			set
			{
				_bRepaint = value;
				if (_bRepaint)
				{
					_sentinel = null;
				}
			}
		}

		public Guid Identification
		{
			get
			{
				return _guidIdentification;
			}
			set
			{
				_guidIdentification = value;
			}
		}

		public int Id
		{
			get
			{
				return _Id;
			}
			set
			{
				_Id = value;
			}
		}
		
		public Guid OwningObjectGuid
		{
			get
			{
				return _guidOwningObject;
			}

			// Before ObsoleteInit has created the geometry object, only the field is stored.
			set
			{
				_guidOwningObject = value;
				if (_veVisualElem != null)
					_veVisualElem.OwningObjectGuid = value;
			}
		}

		/// <summary>
		/// The getter hands out the live list, and the setter replaces the reference without
		/// copying.
		/// </summary>
		public ArrayList UserManagementAccessRights 
						{
							get { return _userManagementAccessRights; }
							set {_userManagementAccessRights = value; }
						}
		                
		
		public IVisualElemMemberList MemberList
		{
			get
			{
				return _memberList;
			}
		}

		/// <summary>
		/// Order matters: the identifier and owner are set and the marker's children cleared before
		/// the signature is checked, so a null signature throws after those changes are already
		/// made.
		/// </summary>
		private void ObsoleteInit(ISignature signature, string stIdentifier, Guid owningObjectGuid, bool bInitByDefault, ISubElementType subElementType)
		{
			InstanceName = stIdentifier;
			OwningObjectGuid = owningObjectGuid;
			_sentinel.RemoveAllChilds();
			if (signature == null)
			{
				throw new ArgumentException("Signature not found, VisualElement could not be created");
			}
			// The type name always comes from the signature; the display name uses the Name
			// attribute when present.
			_stName = _stTypeName = signature.Name;
			if (signature.HasAttribute("Name"))
				_stName = signature.GetAttributeValue("Name");
			_sentinel.Item.Name = _stName;
			// Each call replaces the member list, so members from an earlier init are not carried
			// over.
			_memberList = new VisualElemMemberList();
			_memberList.SetOwner(this);
			
			// The description tree must be loaded before CreatePropertyTree and the member lookups
			// that follow.
			_originalDescriptionTree = OptimizedTypeNodeTree.TreeForElement(signature.Name);
			CreatePropertyTree();
			string stElementType;
			if (signature.HasAttribute("ElementType"))
			{
				stElementType = signature.GetAttributeValue("ElementType");
				// FrameType and RectangleType give a rectangle, PieType gives a pie, any other
				// ElementType value gives a polygon, and a missing attribute falls back to a
				// rectangle.
				if (stElementType == "FrameType" || stElementType == "RectangleType")
				{
					_veVisualElem = new VisualRectElem(this, _memberList, bInitByDefault);
					// Only Image, Button and Line get the seeded frame and colour members.
					if (_stName == "Image" || _stName == "Button" || _stName == "Line")
					{
						// Receive automatically member delivering value to default value definition of element descriptor
						GetVisualElemMember("m_bShowFrame", true, (object)true);
						if (_stName == "Button")
						{
							// light gray
							GetVisualElemMember("m_StaticColors.dwNormalColor", true, (object)(uint)0xD4D0C8);
						}
						else
						{
							// Color.Black.ToArgb() is -16777216; the uint cast keeps the bits as
							// 0xFF000000, alpha included.
							GetVisualElemMember("m_StaticColors.dwNormalColor", true, (object)(uint)(System.Drawing.Color.Black.ToArgb()));
						}
						GetVisualElemMember("m_StaticColors.dwAlarmColor", true, (object)(uint)(System.Drawing.Color.Black.ToArgb()));
						CreatePropertyTree();
					}
					m_bRectElement = true;
					if (stElementType == "FrameType")
					{
						// Only FrameType elements get frame information.
						_FrameInfo = new VisualFrameInfo();
						AttachToFrameInfo();
					}
				}
				else if (stElementType == "PieType")
				{
					_veVisualElem = new VisualPie(this, _memberList, bInitByDefault, true);
					m_bRectElement = false;
				}
				else
				{
					_veVisualElem = new VisualPolygon(this, _memberList, bInitByDefault, true);
					m_bRectElement = false;
				}
			}
			else
			{
				// default case: element is rectangle type
				m_bRectElement = true;
				_veVisualElem = new VisualRectElem(this, _memberList, bInitByDefault);
			}
			// Defaults seeded for every element type.
			GetVisualElemMember("m_StaticColors.AlarmColors.dwFillColor", true, (object)(uint)(System.Drawing.Color.White.ToArgb()));
			GetVisualElemMember("m_StaticColors.AlarmColors.dwFrameColor", true, (object)(uint)(System.Drawing.Color.Black.ToArgb()));
			// default like VE-control:
			GetVisualElemMember("m_StaticElementLook.iLineWidth", true, (object)(uint)1);
			// alignment of text
			GetVisualElemMember("m_pStaticTextProperties..HorizontalAlignment", true, "HCENTER");
			GetVisualElemMember("m_pStaticTextProperties..VerticalAlignment", true, "VCENTER");
			
			// check if subElement is required
			if (subElementType != null)
			{
				// The optional sub-element type writes its enum value into the member it names.
				GetVisualElemMember(subElementType.EnumMemberName, true, subElementType.EnumValue);
				CreatePropertyTree();
			}
			
			// Assigning an empty image id creates the image member when the type has an
			// ImageIdNode node.
			ImageId = string.Empty;

			// set Text and Tooltip members in case there are none
			InitStaticTextAndTooltip();

			// Subscriptions come last, on the geometry object created by this call.
			_veVisualElem.ElementDescriptionChanged+=new VisualElementDescriptionChangedHandler(OnElementDescriptionChanged);
			_veVisualElem.RectangleChanged+=new VisualElementRectangleChangedHandler(OnRectangleChanged);
		}

        public void Init(IVisualElemInitData initData)
        {
            // Data that also implements IVisualElemInitData2 goes to that overload; anything else
            // goes through ObsoleteInit using its fields.
            if (initData is IVisualElemInitData2)
            {
                Init(initData as IVisualElemInitData2);
            }
            else
            {
                ObsoleteInit(initData.Signature, initData.Identifier, initData.OwningObjectGuid, initData.InitByDefault, initData.SubElementType);
            }
        }


		/// <summary>
		/// Ensures the static text and tooltip members exist, then rebuilds the text-id and
		/// tooltip-id members from them.
		/// </summary>
		private void InitStaticTextAndTooltip()
		{
			// collect objects
			_vemText = this.GetVisualElemMember("m_StaticTexts.pstText", /*create=*/true, string.Empty);
			_vemTooltip = this.GetVisualElemMember("m_StaticTexts.pstToolTip", /*create=*/true, string.Empty);
			uint luid = Common.CurrentLanguageModelVersionOr0;

			// The text-id node is found through the Input common attribute, and the tooltip-id
			// node below through Output.
			ITypeNode[] textNodes = Utilities.FindTypeNodesByCommonAttribute(OriginalDescriptionTree, CommonAttributes.Input, luid, "TextIdNode");
			if (textNodes != null && textNodes.Length != 0 && textNodes[0] != null)
			{
				IVisualElemMember member = this._memberList.GetVisualElemMemberByTypeNodeId(textNodes[0].CRCIdNumber);
				object oValue = null;
				if (member != null)
				{
					oValue = member.Value;
				}
				// Removes every member with that node id, not just one, keeping only the first
				// value found.
				while (member != null)
				{
					this._memberList.Remove(member);
					member = this._memberList.GetVisualElemMemberByTypeNodeId(textNodes[0].CRCIdNumber);
				}
				// only necessary if old text is not empty
				if (!string.IsNullOrEmpty((string)_vemText.Value))
				{
					this.GetVisualElemMember(textNodes[0].CRCIdNumber, textNodes[0].CompletePath, true, oValue);
				}
			}
			ITypeNode[] tooltipNodes = Utilities.FindTypeNodesByCommonAttribute(OriginalDescriptionTree, CommonAttributes.Output, luid, "TooltipIdNode");
			if (tooltipNodes != null && tooltipNodes.Length != 0 && tooltipNodes[0] != null)
			{
				IVisualElemMember member = this._memberList.GetVisualElemMemberByTypeNodeId(tooltipNodes[0].CRCIdNumber);
				object oValue = null;
				if (member != null)
				{
					oValue = member.Value;
				}
				while (member != null)
				{
					this._memberList.Remove(member);
					member = this._memberList.GetVisualElemMemberByTypeNodeId(tooltipNodes[0].CRCIdNumber);
				}
				// only necessary if old tooltip is not empty
				if (!string.IsNullOrEmpty((string)_vemTooltip.Value))
				{
					this.GetVisualElemMember(tooltipNodes[0].CRCIdNumber, tooltipNodes[0].CompletePath, true, oValue);
				}
			}
		}


		/// <summary>
		/// Shortcut that always initializes by default and adds no sub-element member.
		/// </summary>
		public void Init(ISignature signature, string stIdentifier, Guid owningObjectGuid)
		{
			ObsoleteInit(signature, stIdentifier, owningObjectGuid, /*initByDefault=*/true, null);
		}
	}
}
