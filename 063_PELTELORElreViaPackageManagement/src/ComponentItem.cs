/*
 * Builds the in-memory model of a package's target directory definitions, components and
 * minimum-profile dependencies from XML elements, and exposes it for editing in a property grid.
 * Each XML constructor validates its element through XmlHelper, reads required and optional values
 * against the package's string table and base directory, and throws XmlSchemaException on content
 * it cannot accept. A Component parses its subtree recursively: child components are built with
 * the current component as parent and registered with the package, while required components are
 * kept as ids and resolved later through the package. The parameterless and package-only
 * constructors create empty objects for the designer. AddObject and RemoveObject route to the Add
 * and Delete helpers, which rebuild the backing arrays on every change.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisualElemRepository;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace PELTELOR.ElreVia.PackageManagement
{
	/// <summary>
	/// Holds one target directory entry: an id, a localized name and description, whether the user
	/// is prompted, and an optional default value string. It accepts no child objects.
	/// </summary>
	[Serializable]
	internal class TargetDirectoryDefinition: AbstractAnnotation, ITargetDirectoryDefinition2, PELTELOR.ElreVia.Core.OnlineHelp.IHasAssociatedOnlineHelpTopic
	{
		private int _nId;
		private ILocalizedString _lstName;
		private ILocalizedString _lstDescription;
		/// <summary>
		/// True unless the XML says otherwise; both constructors start from true.
		/// </summary>
		private bool _bPromptUser;
		private string _stDefaultValue;
		
		internal TargetDirectoryDefinition(XmlElement element, Package package)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			if (package == null)
			{
				throw new ArgumentNullException("package");
			}
			// Id and Name are required. Description falls back to an empty string and PromptUser
			// to true; Annotation is optional.
			XmlHelper.CheckAllowedElementsNoAttributes(element, "Id", "Name", "Description", "PromptUser", "DefaultValue", "Annotation");
			_nId = XmlHelper.GetRequiredIntElement(element, "Id");
			_lstName = XmlHelper.GetRequiredLocalizedStringElement(element, "Name", package.StringTable);
			_lstDescription = XmlHelper.GetOptionalLocalizedStringElement(element, "Description", string.Empty, package.StringTable);
			_bPromptUser = XmlHelper.GetOptionalBoolElement(element, "PromptUser", true);
			// _stAnnotation is not declared in this class; it comes from AbstractAnnotation.
			_stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
			
			XmlElement defaultValueElement = XmlHelper.GetOptionalSingleElement(element, "DefaultValue");
			
			if (defaultValueElement != null)
			{
				// Called with no names, so DefaultValue may have no child elements or attributes;
				// its text content is the value.
				XmlHelper.CheckAllowedElementsNoAttributes(defaultValueElement);
				_stDefaultValue = defaultValueElement.InnerText;
				// Whitespace-only text is stored as null, so "   " and an empty element both leave
				// DefaultValue null. This happens inside this branch, so the missing-default check
				// below is not reached, even when PromptUser is false.
				if (_stDefaultValue.Trim().Length == 0)
				{
					_stDefaultValue = null;
				}
			}
			else if (!_bPromptUser)
			{
				// Reached only when there is no DefaultValue element and PromptUser is false,
				// which needs an explicit false because the default is true.
				throw new XmlSchemaException(Properties.Resources.MissingDefaultValue);
			}
		}
		
		/// <summary>
		/// Designer constructor: Id stays 0 and the strings stay null, while prompting matches the
		/// XML default.
		/// </summary>
		internal TargetDirectoryDefinition()
		{
			_bPromptUser = true;
		}

		[LocalizedDisplayName("PropertyGridTargetDirectoryDefinitionDisplayNameAttributeId")]
		[LocalizedDescription("PropertyGridTargetDirectoryDefinitionDescriptionAttributeId")]
		[TypeConverter(typeof(IntConverter))]
		[Browsable(true)]
		public int Id
		{
			get
			{
				return _nId;
			}
			set
			{
				_nId = value;
			}
		}

		[LocalizedDisplayName("PropertyGridTargetDirectoryDefinitionDisplayNameAttributeName")]
		[LocalizedDescription("PropertyGridTargetDirectoryDefinitionDescriptionAttributeName")]
		[TypeConverter(typeof(LocalizedStringConverter))]
		[Mandatory(MandatoryCheckType.String)]
		[Browsable(true)]
		public ILocalizedString Name
		{
			get
			{
				return _lstName;
			}
			set
			{
				_lstName = value;
			}
		}

		[LocalizedDisplayName("PropertyGridTargetDirectoryDefinitionDisplayNameAttributeDescription")]
		[LocalizedDescription("PropertyGridTargetDirectoryDefinitionDescriptionAttributeDescription")]
		[TypeConverter(typeof(LocalizedStringConverter))]
		[Browsable(true)]
		public ILocalizedString Description
		{
			get
			{
				return _lstDescription;
			}
			set
			{
				_lstDescription = value;
			}
		}
		
		[LocalizedDisplayName("PropertyGridTargetDirectoryDefinitionDisplayNameAttributePromptUser")]
		[LocalizedDescription("PropertyGridTargetDirectoryDefinitionDescriptionAttributePromptUser")]
		[Browsable(true)]
		public bool PromptUser
		{
			get
			{
				return _bPromptUser;
			}
			set
			{
				_bPromptUser = value;
			}
		}

		[LocalizedDisplayName("PropertyGridTargetDirectoryDefinitionDisplayNameAttributeDefaultValue")]
		[LocalizedDescription("PropertyGridTargetDirectoryDefinitionDescriptionAttributeDefaultValue")]
		[Browsable(true)]
		public string DefaultValue
		{
			get => _stDefaultValue;
			set => _stDefaultValue = value;
		}
		
		/// <summary>
		/// Has no children, so nothing can be added beneath it.
		/// </summary>
		public bool AcceptsChild(object child)
		{
			return false;
		}
		
		/// <summary>
		/// There is no keyword; help is located through the fixed topic URL returned below.
		/// </summary>
		public string GetOnlineHelpKeyword()
		{
			return null;
		}
		
		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_TargetDirectoryDefinition.htm";
		}
	}
	
	/// <summary>
	/// A node in the package's component tree. It holds general settings, child components, ids of
	/// required components, dependencies, installable items, an optional profile selection list and
	/// post-install actions.
	/// </summary>
	[Serializable]
	internal class Component : AbstractAnnotation, IComponent5, IComponent4, IComponent3, PELTELOR.ElreVia.Core.OnlineHelp.IHasAssociatedOnlineHelpTopic
	{
		
		/// <summary>
		/// Used to resolve required component ids, and exposed through Package.
		/// </summary>
		private Package _package;
		private int _nId;
		private ILocalizedString _lstName;
		private ILocalizedString _lstDescription;
		private System.Drawing.Icon _icon;
		private bool _bSelectable;
		private bool _bSelectedByDefault;
		private Component _parentComponent;
		private Component[] _childComponents;
		/// <summary>
		/// The ids are the list that is kept up to date. _requiredComponents below caches the
		/// resolved objects and is reset to null whenever the ids are replaced.
		/// </summary>
		private int[] _requiredComponentIds;
		private IComponent[] _requiredComponents;
		private IDependency[] _dependencies;
		private IItem[] _items;
		private IProfileSelectionList _profileSelectionList;
		private IPostInstallAction[] _postInstallActions;
		
		/// <summary>
		/// parentComponent is not checked; it is null for a component with no parent.
		/// </summary>
		internal Component(IEnvironment env, XmlElement element, Package package, Component parentComponent)
		{
			if (env == null)
			{
				throw new ArgumentNullException("env");
			}
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			if (package == null)
			{
				throw new ArgumentNullException("package");
			}
			_package = package;
			_parentComponent = parentComponent;
			// Only General and Items are required. Every other section may be missing; it then
			// yields an empty array, or a null profile selection list.
			XmlHelper.CheckAllowedElementsNoAttributes(element, "General", "ChildComponents", "RequiredComponents", "Dependencies", "Items", "ProfileSelectionList", "PostInstallActions");
			XmlElement generalElement = XmlHelper.GetRequiredSingleElement(element, "General");
			XmlHelper.CheckAllowedElementsNoAttributes(generalElement, "Id", "Name", "Description", "Icon", "Selectable", "SelectedByDefault", "Annotation");
			_nId = XmlHelper.GetRequiredIntElement(generalElement, "Id");
			_lstName = XmlHelper.GetRequiredLocalizedStringElement(generalElement, "Name", package.StringTable);
			_lstDescription = XmlHelper.GetOptionalLocalizedStringElement(generalElement, "Description", string.Empty, package.StringTable);
			// The icon is read relative to the package base directory; null when absent.
			_icon = XmlHelper.GetOptionalIconElement(generalElement, "Icon", null, package.BaseDirectory);
			// Both flags default to true when absent, as in the package-only constructor.
			_bSelectable = XmlHelper.GetOptionalBoolElement(generalElement, "Selectable", true);
			_bSelectedByDefault = XmlHelper.GetOptionalBoolElement(generalElement, "SelectedByDefault", true);
			_stAnnotation = XmlHelper.GetOptionalStringElement(generalElement, "Annotation");
			XmlElement childComponentsElement = XmlHelper.GetOptionalSingleElement(element, "ChildComponents");
			List<Component> childComponents = new List<Component>();
			
			if (childComponentsElement != null)
			{
				XmlHelper.CheckAllowedElementsNoAttributes(childComponentsElement, "Component");
				// Non-element nodes such as whitespace or comments are skipped, here and in the
				// later loops.
				foreach (XmlNode node in childComponentsElement.ChildNodes)
				{
					if (node.NodeType != XmlNodeType.Element)
					{
						continue;
					}
					// Recursion: the child receives this component as its parent and builds its
					// own subtree first, so descendants are registered before their ancestors. For
					// A>B>C, C is registered, then B. This component itself is not registered
					// here.
					Component component = new Component(env, (XmlElement)node, package, this);
					childComponents.Add(component);
					package.RegisterComponent(component);
				}
			}
			_childComponents = childComponents.ToArray();
			// Only ids are read here. RequiredComponents resolves them lazily, so a reference may
			// name a component that has not yet been parsed or registered.
			XmlElement requiredComponentsElement = XmlHelper.GetOptionalSingleElement(element, "RequiredComponents");
			List<int> requiredIds = new List<int>();
			if (requiredComponentsElement != null)
			{
				XmlHelper.CheckAllowedElementsNoAttributes(requiredComponentsElement, "ComponentId");
				foreach (XmlNode idNode in requiredComponentsElement.ChildNodes)
				{
					if (idNode.NodeType != XmlNodeType.Element)
					{
						continue;
					}
					XmlElement idElement = (XmlElement)idNode;
					// A ComponentId element may carry no child elements and no attributes; its
					// text is the id.
					XmlHelper.CheckAllowedElements(idElement);
					XmlHelper.CheckAllowedAttributes(idElement);
					string idString = idElement.InnerText;
					try
					{
						// int.Parse accepts surrounding whitespace and a sign, so " 7 " gives 7.
						// "abc", or a value above Int32.MaxValue, throws; the catch turns either
						// into an XmlSchemaException built from the element name.
						int nId = int.Parse(idString);
						requiredIds.Add(nId);
					}
					catch
					{
						throw new XmlSchemaException(string.Format(Properties.Resources.ElementIsNotAnInt, idNode.Name));
					}
				}
			}
			_requiredComponentIds = requiredIds.ToArray();
			XmlElement dependenciesElement = XmlHelper.GetOptionalSingleElement(element, "Dependencies");
			List<IDependency> dependencies = new List<IDependency>();
			if (dependenciesElement != null)
			{
				// Each dependency element maps to its own class. MinimumPlugInVersion is the only
				// one built without the package.
				XmlHelper.CheckAllowedElementsNoAttributes(dependenciesElement, "MinimumProfile", "MinimumPlugInVersion", "External");
				foreach (XmlNode dependencyNode in dependenciesElement.ChildNodes)
				{
					if (dependencyNode.NodeType != XmlNodeType.Element)
					{
						continue;
					}
					switch (dependencyNode.Name)
					{
						case "MinimumProfile":
							dependencies.Add(new MinimumProfileDependency((XmlElement)dependencyNode, package));
							break;
						case "MinimumPlugInVersion":
							dependencies.Add(new MinimumPlugInVersionDependency((XmlElement)dependencyNode));
							break;
						case "External":
							dependencies.Add(new ExternalDependency((XmlElement)dependencyNode, package));
							break;
						default:
							// Any other element name aborts parsing of the whole component.
							throw new XmlSchemaException(string.Format(Properties.Resources.UnknownElement, dependencyNode.Name, dependenciesElement.Name));
					}
				}
			}
			_dependencies = dependencies.ToArray();
			// Items is required, unlike the other collections. Its children become item objects in
			// document order, which is also the order of the Items array.
			XmlElement itemsElement = XmlHelper.GetRequiredSingleElement(element, "Items");
			List<IItem> items = new List<IItem>();
			XmlHelper.CheckAllowedElementsNoAttributes(itemsElement, "PlugIn", "Library", "DeviceDescription", "VendorDescription", "Profile", "InformationalProfile", "ProfileChange", "File", "AddMenuCommand", "AddToolbarCommand", "AssignShortcut", "AddView", "OnlineHelpFile", "OnlineHelpMerge", "MenuConfiguration", "ToolbarConfiguration", "KeyboardConfiguration", "VisualizationExtension", "Option", "LibraryProfile", "VisualizationStyle", "ExternalCall", "Folder", "PlugInResourceFile", "InterfaceResourceFile", "GACResourceFile");
			foreach (XmlNode itemNode in itemsElement.ChildNodes)
			{
				if (itemNode.NodeType != XmlNodeType.Element)
				{
					continue;
				}
				IItem item;
				switch (itemNode.Name)
				{
					case "PlugIn":
						item = new PlugInItem(env, (XmlElement)itemNode, package);
						break;
					case "Library":
						item = new LibraryItem(env, (XmlElement)itemNode, package);
						break;
					case "DeviceDescription":
						item = new DeviceDescriptionItem(env, (XmlElement)itemNode, package);
						break;
					case "VendorDescription":
						item = new VendorDescriptionItem(env, (XmlElement)itemNode, package);
						break;
					case "Profile":
						item = new ProfileItem(env, (XmlElement)itemNode, package);
						break;
					case "InformationalProfile":
						item = new InformationalProfileItem(env, (XmlElement)itemNode, package);
						break;
					case "ProfileChange":
						// ProfileChange, AssignShortcut and AddView are built from env and the
						// element only, without the package.
						item = new ProfileChangeItem(env, (XmlElement)itemNode);
						break;
					case "File":
						item = new FileItem(env, (XmlElement)itemNode, package);
						break;
					case "AddMenuCommand":
						item = new AddMenuCommandItem(env, (XmlElement)itemNode, package);
						break;
					case "AddToolbarCommand":
						item = new AddToolbarCommandItem(env, (XmlElement)itemNode, package);
						break;
					case "AssignShortcut":
						item = new AssignShortcutItem(env, (XmlElement)itemNode);
						break;
					case "AddView":
						item = new AddViewItem(env, (XmlElement)itemNode);
						break;
					case "OnlineHelpFile":
						item = new OnlineHelpFileItem(env, (XmlElement)itemNode, package);
						break;
					case "OnlineHelpMerge":
						item = new OnlineHelpMergeItem(env, (XmlElement)itemNode, package);
						break;
					case "MenuConfiguration":
						item = new MenuConfigurationItem(env, (XmlElement)itemNode, package);
						break;
					case "ToolbarConfiguration":
						item = new ToolbarConfigurationItem(env, (XmlElement)itemNode, package);
						break;
					case "KeyboardConfiguration":
						item = new KeyboardConfigurationItem(env, (XmlElement)itemNode, package);
						break;
					case "VisualizationExtension":
						item = new VisualizationExtensionItem(env, (XmlElement)itemNode, package);
						break;
					case "Option":
						item = new OptionItem(env, (XmlElement)itemNode, package);
						break;
					case "LibraryProfile":
						item = new LibraryProfileItem(env, (XmlElement)itemNode, package);
						break;
					case "VisualizationStyle":
						item = new VisualizationStyleItem(env, (XmlElement)itemNode, package);
						break;
					case "ExternalCall":
						item = new ExternalCallItem(env, (XmlElement)itemNode, package);
						break;
					case "Folder":
						item = new FolderItem(env, (XmlElement)itemNode, package);
						break;
					case "PlugInResourceFile":
						item = new PlugInResourceFileItem(env, (XmlElement)itemNode, package);
						break;
					case "InterfaceResourceFile":
						item = new InterfaceResourceFileItem(env, (XmlElement)itemNode, package);
						break;
					case "GACResourceFile":
						item = new GACResourceFileItem(env, (XmlElement)itemNode, package);
						break;
					default:
						// An unrecognised item name aborts the component, citing both the item and
						// the Items element.
						throw new XmlSchemaException(string.Format(Properties.Resources.UnknownElement, itemNode.Name, itemsElement.Name));
				}
				items.Add(item);
			}
			_items = items.ToArray();
			XmlElement profileSelectionListElement = XmlHelper.GetOptionalSingleElement(element, "ProfileSelectionList");
			if (profileSelectionListElement != null)
			{
				// Stays null when the element is absent; only the package-only constructor creates
				// an empty list.
				_profileSelectionList = new ProfileSelectionList(profileSelectionListElement);
			}
			XmlElement postInstallActionsElement = XmlHelper.GetOptionalSingleElement(element, "PostInstallActions");
			List<IPostInstallAction> postInstallActions = new List<IPostInstallAction>();
			if (postInstallActionsElement != null)
			{
				XmlHelper.CheckAllowedElementsNoAttributes(postInstallActionsElement, "OpenProject");
				foreach (XmlNode actionNode in postInstallActionsElement.ChildNodes)
				{
					if (actionNode.NodeType != XmlNodeType.Element)
					{
						continue;
					}
					string name = actionNode.Name;
					IPostInstallAction action;
					// OpenProject is the only action kind, and it receives this component.
					if (name != null && name == "OpenProject")
					{
						action = new OpenProjectPostInstallAction(env, (XmlElement)actionNode, this);
					}
					else
					{
						throw new XmlSchemaException(string.Format(Properties.Resources.UnknownElement, actionNode.Name, postInstallActionsElement.Name));
					}
					postInstallActions.Add(action);
				}
			}
			_postInstallActions = postInstallActions.ToArray();
		}

		/// <summary>
		/// Designer constructor, with no null check on package. Id is 0, there is no name, and the
		/// child, item, dependency and action arrays are null; the Add and Delete helpers and
		/// RequiredComponents handle null arrays.
		/// </summary>
		internal Component(Package package)
		{
			_package = package;
			_profileSelectionList = new ProfileSelectionList();
			_bSelectable = true;
			_bSelectedByDefault = true;
		}
	
		[LocalizedDisplayName("PropertyGridComponentDisplayNameAttributeId")]
		[LocalizedDescription("PropertyGridComponentDescriptionAttributeId")]
		[TypeConverter(typeof(IntConverter))]
		[Browsable(true)]
		public int Id
		{
			get
			{
				return _nId;
			}
			set
			{
				_nId = value;
			}
		}
	
		[LocalizedDisplayName("PropertyGridComponentDisplayNameAttributeName")]
		[LocalizedDescription("PropertyGridComponentDescriptionAttributeName")]
		[TypeConverter(typeof(LocalizedStringConverter))]
		[Mandatory(MandatoryCheckType.String)]
		[Browsable(true)]
		public ILocalizedString Name
		{
			get
			{
				return _lstName;
			}
			set
			{
				_lstName = value;
			}
		}
	
		[LocalizedDisplayName("PropertyGridComponentDisplayNameAttributeDescription")]
		[LocalizedDescription("PropertyGridComponentDescriptionAttributeDescription")]
		[TypeConverter(typeof(LocalizedStringConverter))]
		[Browsable(true)]
		public ILocalizedString Description
		{
			get
			{
				return _lstDescription;
			}
			set
			{
				_lstDescription = value;
			}
		}

		[LocalizedDisplayName("PropertyGridComponentDisplayNameAttributeIcon")]
		[LocalizedDescription("PropertyGridComponentDescriptionAttributeIcon")]
		[Browsable(true)]
		public System.Drawing.Icon Icon
		{
			get
			{
				return _icon;
			}
			set
			{
				_icon = value;
			}
		}
		
		[LocalizedDisplayName("PropertyGridComponentDisplayNameAttributeSelectable")]
		[LocalizedDescription("PropertyGridComponentDescriptionAttributeSelectable")]
		[Browsable(true)]
		public bool Selectable
		{
			get
			{
				return _bSelectable;
			}
			set
			{
				_bSelectable = value;
			}
		}

		[LocalizedDisplayName("PropertyGridComponentDisplayNameAttributeSelectedByDefault")]
		[LocalizedDescription("PropertyGridComponentDescriptionAttributeSelectedByDefault")]
		[Browsable(true)]
		public bool SelectedByDefault
		{
			get
			{
				return _bSelectedByDefault;
			}
			set
			{
				_bSelectedByDefault = value;
			}
		}
		
		[Browsable(false)]
		public IComponent ParentComponent
		{
			get
			{
				return _parentComponent;
			}
			set
			{
				// The cast accepts null but throws InvalidCastException for an IComponent that is
				// not a Component.
				_parentComponent = (Component)value;
			}
		}
		
		[Browsable(false)]
		public IComponent[] ChildComponents
		{
			get
			{
				return _childComponents;
			}
			set
			{
				// Array cast: it succeeds only when the runtime array is a Component[] or null. An
				// IComponent[] holding Components still throws InvalidCastException.
				_childComponents = (Component[])value;
			}
		}
		
		[Browsable(false)]
		public IComponent[] RequiredComponents
		{
			get
			{
				// Resolves on first access and caches the result. With ids {3, 5}, where the
				// package finds 3 but not 5, the getter throws for 5 and clears the cache, so the
				// next read starts over.
				if (_requiredComponents == null)
				{
					if (_requiredComponentIds == null)
					{
						// With no ids, a new empty array is returned on each call and nothing is
						// cached.
						return new IComponent[0];
					}
					_requiredComponents = new IComponent[_requiredComponentIds.Length];
					for (int i = 0; i < _requiredComponentIds.Length; i++)
					{
						_requiredComponents[i] = _package.FindComponent(_requiredComponentIds[i]);
						if (_requiredComponents[i] == null)
						{
							_requiredComponents = null;
							throw new XmlSchemaException(string.Format(Properties.Resources.UnresolvedComponentReference, _requiredComponentIds[i]));
						}
					}
				}
				return _requiredComponents;
			}
			set
			{
				// Stores resolved objects directly and leaves RequiredComponentIds unchanged. A
				// later assignment of ids discards this value.
				_requiredComponents = value;
			}
		}
		
		[Browsable(false)]
		public IDependency[] Dependencies
		{
			get
			{
				return _dependencies;
			}
			set
			{
				_dependencies = value;
			}
		}

		
		[Browsable(false)]
		[Mandatory(MandatoryCheckType.Enumeration)]
		public IItem[] Items
		{
			get
			{
				return _items;
			}
			set
			{
				_items = value;
			}
		}

		[LocalizedDisplayName("PropertyGridComponentDisplayNameAttributeProfileSelectionList")]
		[LocalizedDescription("PropertyGridComponentDescriptionAttributeProfileSelectionList")]
		
		[TypeConverter(typeof(ProfileSelectionListConverter))]
		[Browsable(true)]
		public IProfileSelectionList ProfileSelectionList
		{
			get
			{
				return _profileSelectionList;				
			}
			set
			{
				_profileSelectionList = value;
			}
		}
		
		[Browsable(false)]
		public IPostInstallAction[] PostInstallActions
		{
			get
			{
				return _postInstallActions;
			}
			set
			{
				_postInstallActions = value;
			}
		}
		
		[Browsable(false)]
		public IPackage3 Package
		{
			get
			{
				// _package is the concrete Package given to the constructor, cast here to
				// IPackage3.
				return (IPackage3)_package;
			}
		}

		[LocalizedDisplayName("PropertyGridComponentDisplayNameAttributeequiredComponentIds")]
		[LocalizedDescription("PropertyGridComponentDescriptionAttributeRequiredComponentIds")]
		[Editor(typeof(RequiredComponentIdEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(RequiredComponentIdConverter))]
		[Browsable(true)]
		[SerializationInformation(SerializationType.Explicit)]
		public int[] RequiredComponentIds
		{
			get
			{
				return _requiredComponentIds;
			}
			set
			{
				// Clearing the cache makes the next RequiredComponents read resolve the new ids.
				_requiredComponentIds = value;
				_requiredComponents = null;
			}
		}
		
		/// <summary>
		/// Each Add and Delete helper copies the array into a list, changes the list and stores a
		/// new array. Arrays handed out earlier keep their old contents.
		/// </summary>
		private void AddComponent(Component component)
		{
			List<Component> list;
			if (_childComponents != null)
			{
				list = _childComponents.ToList();
			}
			else
			{
				list = new List<Component>();
			}
			list.Add(component);
			_childComponents = list.ToArray();
		}
		
		private void AddDependency(IDependency dependency)
		{
			List<IDependency> list;
			if (_dependencies != null)
			{
				list = _dependencies.ToList();
			}
			else
			{
				list = new List<IDependency>();
			}
			list.Add(dependency);
			_dependencies = list.ToArray();
		}
		
		private void AddItem(IItem item)
		{
			List<IItem> list;
			if (_items != null)
			{
				list = _items.ToList();
			}
			else
			{
				list = new List<IItem>();
			}
			list.Add(item);
			_items = list.ToArray();
		}
		
		/// <summary>
		/// List.Remove drops only the first element equal to the argument and does nothing when it
		/// is absent. A null array stays null; the other Delete helpers behave the same way.
		/// </summary>
		private void DeleteItem(IItem item)
		{
			if (_items != null)
			{
				List<IItem> list = _items.ToList();
				list.Remove(item);
				_items = list.ToArray();
			}
		}
		
		private void AddPostInstallAction(IPostInstallAction action)
		{
			List<IPostInstallAction> list;
			if (_postInstallActions != null)
			{
				list = _postInstallActions.ToList();
			}
			else
			{
				list = new List<IPostInstallAction>();
			}
			list.Add(action);
			_postInstallActions = list.ToArray();
		}
		
		private void DeletePostInstallAction(IPostInstallAction action)
		{
			if (_postInstallActions != null)
			{
				List<IPostInstallAction> list = _postInstallActions.ToList();
				list.Remove(action);
				_postInstallActions = list.ToArray();
			}
		}
		
		private void DeleteComponent(Component component)
		{
			if (_childComponents != null)
			{
				List<Component> list = _childComponents.ToList();
				list.Remove(component);
				_childComponents = list.ToArray();
			}
		}
		
		private void DeleteDependency(IDependency dependency)
		{
			if (_dependencies != null)
			{
				List<IDependency> list = _dependencies.ToList();
				list.Remove(dependency);
				_dependencies = list.ToArray();
			}
		}
		
		/// <summary>
		/// Items, components, dependencies and post-install actions may be added beneath a
		/// component.
		/// </summary>
		public bool AcceptsChild(object child)
		{
			if (child is IItem || child is IComponent || child is IDependency || child is IPostInstallAction)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Checks run in this order, so an object that is both an IItem and an IDependency is added
		/// only as an item. An object matching no branch is ignored.
		/// </summary>
		public void AddObject(object obj)
		{
			if (obj is IItem)
			{
				AddItem((IItem)obj);
				return;
			}
			if (obj is Component)
			{
				AddComponent((Component)obj);
				return;
			}
			if (obj is IDependency)
			{
				AddDependency((IDependency)obj);
				return;
			}
			if (obj is IPostInstallAction)
			{
				AddPostInstallAction((IPostInstallAction)obj);
			}
		}
		
		/// <summary>
		/// Here IComponent is tested after IDependency, and the matched object is cast to
		/// Component.
		/// </summary>
		public void RemoveObject(object obj)
		{
			if (obj is IItem)
			{
				DeleteItem((IItem)obj);
				return;
			}
			if (obj is IDependency)
			{
				DeleteDependency((IDependency)obj);
				return;
			}
			if (obj is IComponent)
			{
				DeleteComponent((Component)obj);
				return;
			}
			if (obj is IPostInstallAction)
			{
				DeletePostInstallAction((IPostInstallAction)obj);
			}
		}
		
		public string GetOnlineHelpKeyword()
		{
			return null;
		}
		
		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_Component.htm";
		}
		/// <summary>
		/// Searches only this component's own Items, not its children. Returns the first FileItem
		/// with the given Id, or null.
		/// </summary>
		internal FileItem FindFileItem(int nFileItemId)
		{
			return FindFileItem(this, nFileItemId);
		}
		
		private static FileItem FindFileItem(IComponent component, int nFileItemId)
		{
			if (component != null && component.Items != null)
			{
				IItem[] items = component.Items;
				foreach (IItem item in items)
				{
					if (item is FileItem && ((FileItem)item).Id == nFileItemId)
					{
						return (FileItem)item;
					}
				}
			}
			return null;
		}
		
		internal List<int> GetFileItemIdsList()
		{
			List<int> returnList = GetFileItemIdsList(this);
			return returnList;
		}
		
		/// <summary>
		/// Collects the Ids of this component's FileItems in item order and skips items without an
		/// Id. Duplicates are kept, and a null Items gives an empty list.
		/// </summary>
		private static List<int> GetFileItemIdsList(IComponent component)
		{
			List<int> result = new List<int>();
			if (component.Items != null)
			{
				IItem[] items = component.Items;
				foreach (IItem item2 in items)
				{
					if (item2 is FileItem && ((FileItem)item2).Id != null)
					{
						result.Add((int)((FileItem)item2).Id);
					}
				}
			}
			return result;
		}
	}
	
	/// <summary>
	/// A dependency that names a minimum profile through a Path read with the package. It has no
	/// children.
	/// </summary>
	[Serializable]
	internal class MinimumProfileDependency : AbstractAnnotation, IMinimumProfileDependency2, IMinimumProfileDependency, IDependency, IPathBasedItem
	{
		private Path _path;
		
		/// <summary>
		/// Only element is null-checked; package goes unchecked into the Path constructor together
		/// with the required Path element.
		/// </summary>
		internal MinimumProfileDependency(XmlElement element, Package package)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}
			XmlHelper.CheckAllowedElementsNoAttributes(element, "Path", "Annotation");
			XmlElement pathElement = XmlHelper.GetRequiredSingleElement(element, "Path");
			_path = new Path(pathElement, package);
			_stAnnotation = XmlHelper.GetOptionalStringElement(element, "Annotation");
		}
		
		/// <summary>
		/// Designer constructor; Path stays null until it is set.
		/// </summary>
		internal MinimumProfileDependency()
		{
		}
		
		[LocalizedDisplayName("PropertyGridMinimumProfileDependencyDisplayNameAttributePath")]
		[LocalizedDescription("PropertyGridMinimumProfileDependencyDescriptionAttributePath")]
		[Mandatory(MandatoryCheckType.Path)]
		[Mandatory(MandatoryCheckType.FileExists)]
		[Editor(typeof(PathEditor), typeof(System.Drawing.Design.UITypeEditor))]
		[TypeConverter(typeof(PathConverter))]
		[Browsable(true)]
		public IPath Path
		{
			get
			{
				return _path;
			}
			set
			{
				// The old value is captured before assignment so handlers receive both values. The
				// event fires on every set, even when the path is the same. The cast throws
				// InvalidCastException for an IPath that is not a Path.
				IPath oldValue = _path;
				_path = (Path)value;
				if (this.PathChanged != null)
				{
					this.PathChanged(this, new PathChangedEventArgs(this, oldValue, _path));
				}
			}
		}

		/// <summary>
		/// Raises PathChanged with the given arguments when at least one handler is attached.
		/// </summary>
		protected virtual void OnPathChanged(PathChangedEventArgs e)
		{
			if (this.PathChanged != null)
			{
				this.PathChanged(this, e);
			}
		}
		
		/// <summary>
		/// The handler list is excluded from serialization, so a deserialized dependency starts
		/// with no subscribers.
		/// </summary>
		[field: NonSerialized]
		public event PathChangedEventHandler PathChanged;
		
		public bool AcceptsChild(object child)
		{
			return false;
		}

		public string GetOnlineHelpKeyword()
		{
			return null;
		}

		public string GetOnlineHelpUrl()
		{
			return "ELREVIA_Package_Designer.chm::/PD_MinimumProfileDependency.htm";
		}
	}
}
