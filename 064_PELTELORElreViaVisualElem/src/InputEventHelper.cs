using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElemRepository;


namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Helper class to allow various input formats for <see cref="IInputConfiguration"/>
    /// </summary>
    class InputEventInfo
    {
        private string _name;
        private string _categories;
        private string _desc;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="categories">the property view sort string</param>
        /// <param name="desc">Description</param>
        internal InputEventInfo(string name, string categories, string desc)
        {
            _name = name;
            _categories = categories;
            _desc = desc;
        }

        internal string Name
        {
            get { return _name; }
        }
        internal string Categories
        {
            get { return _categories; }
        }
        internal string Description
        {
            get { return _desc; }
        }
    }

	abstract class InputEventHelper
	{
        #region Static Section

        /// <summary>
        /// maintain once (for the whole AddIn) which implementation is used
        /// </summary>
        private static Boolean _bVersionDecided = false;
        /// <summary>
        /// true if any installed element provides its available input events
        /// </summary>
        private static Boolean _bUseNewVersion = false;

        /// <summary>
        /// Create an instance of of the InputEventHelper
        /// </summary>
        /// <param name="usingElem">The visu element maintaining the inputconfiguration to use</param>
        /// <returns>new instance</returns>
        public static InputEventHelper CreateInstance(IVisualElem usingElem)
        {
            // The choice is made once for the whole process. Elements installed after the first
            // call are not considered again.
            if (!_bVersionDecided)
            {
                //decide if the available input events can be used
                DecideVersion();
            }
            if (_bUseNewVersion)
            {
                return new InputEventHelperImpl(usingElem);
            }
            else
            {
                return new Obsolete.InputEventHelper(usingElem);
            }
        }

        /// <summary>
        /// Looks through the installed elements to find out if any of them provides its available input events
        /// </summary>
        private static void DecideVersion()
        {
            _bUseNewVersion = false;
            // The flag is set before the scan. If the scan throws, the obsolete helper stays
            // chosen for all later calls.
            _bVersionDecided = true;
            IVisualElementIdentification[] elementTypes = Common.VisualElementRepository.AllInstalledElements;
            foreach (IVisualElementIdentification elementId in elementTypes)
            {
                if (elementId is IVisualElementIdentification2)
                {
                    IVisualElementIdentification2 elementId2 = (IVisualElementIdentification2)elementId;
                    IAvailableInputEvent[] events = elementId2.AvailableInputEvents;
                    // One element that returns any non-null array, even an empty one, switches
                    // every element to InputEventHelperImpl.
                    if (events != null)
                    {
                        _bUseNewVersion = true;
                        break;
                    }
                }
            }
        }

        #endregion

        private IVisualElem _elem;

        /// <summary>
        /// Get a generic interface for all available events of the visu element of interest.
        /// </summary>
        public abstract IEnumerable<InputEventInfo> AvailableEvents {get;}

        /// <summary>
        /// use this method to get the method name for an event
        /// </summary>
        /// <param name="stEvent">the event you wish to get the method for</param>
        /// <returns>the method name of the event</returns>
        public abstract String MethodFromEvent(String stEvent);

        protected InputEventHelper(IVisualElem elem)
        {
            if (elem == null) throw new ArgumentNullException("elem");
            _elem = elem;
        }

        /// <summary>
        /// Adds PropertyViewNodes for every event of the visu element's input configuration to the nodeId
        /// </summary>
        /// <param name="nodeRoot">The main node in this case</param>
        /// <param name="events">sorted events from the input configuration</param>
        /// <param name="htObj2PropertyViewNode">Hastable that maps configured inputs to generated nodes</param>
        /// <param name="htPropertyViewItem2TypeNodeId">Hastable that maps nodes to internal guids, so after the dialog was OKed these items can be updated</param>
        public void AddPropertyViewNodes(IPropertyViewNode nodeRoot, IEnumerable<InputEventInfo> events, Hashtable htObj2PropertyViewNode, Hashtable htPropertyViewItem2TypeNodeId)
		{
            if (htObj2PropertyViewNode == null) throw new ArgumentNullException("htObj2PropertyViewNode");
            if (nodeRoot == null) throw new ArgumentNullException("nodeRoot");
            if (events == null) throw new ArgumentNullException("events");

            // Counts only events that have at least one action. For example, with A (no actions),
            // B (2) and C (1), B's actions get color 0 and C's get 1.
            int nColorIndex = 0;
            foreach (InputEventInfo availableEvent in events)
            {
                // A separate factory instance is created for each event.
                IPropertyViewNodeItemFactory itemFac = (IPropertyViewNodeItemFactory)(ComponentManager.Singleton.CreateInstance(Guids.NodeItemFactory));

                IPropertyViewNode newNode = itemFac.CreatePropertyViewNode();
                Debug.Assert(newNode != null);
                if (newNode is IPropertyViewNode3)
                {
                    ((IPropertyViewNode3)newNode).SetId(availableEvent.Name);
                }
                IPropertyViewItem newItem = itemFac.CreatePropertyViewItem();
                newItem.Name = availableEvent.Name;
                newItem.Access = PropertyViewAccess.ReadOnly;
                // A null category falls back to "Input|Standard".
                if (availableEvent.Categories != null)
                    newItem.Category = availableEvent.Categories;
                else
                {
                    newItem.Category = "Input|" + "Standard";
                }
                newItem.Description = availableEvent.Description != null ? availableEvent.Description : String.Empty;
                newItem.EditorGuid = TreeTableViewInputConfigurationWrapper.Guid;
                //the editorfactory is needed for starting up the editor after the user hits the small arrow
                newItem.EditorFactory = new GenericEditorFactory();

                InputEditorData editData = new InputEditorData();
                editData.elem = _elem;
                editData.configurationEvent = availableEvent.Name;
                editData.selectedActions = GetActionsByEvent(availableEvent.Name);
                newItem.DataObject = editData;

                newItem.Tag = PropertyViewItemTag.InputData;

                // An event with actions moves to the configured-actions category. This overrides
                // the category chosen above, and its action nodes copy it.
                if (editData.selectedActions.Length > 0)
                {
                    newItem.Category = CategoryUtils.ConfiguredInputActionsCategory;
                }
                newNode.Item = newItem;

                // #900, #1088, #1347 it may be ok to use any node id here, but anyway it helps, that our input configurations all have ids
                // in order to be defensive w.r.t. load/persist situations
                if (newNode is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)newNode).IsFunctionAvailable("SetId"))
                {
                    XmlDocument generatedDoc = new XmlDocument();
                    generatedDoc.AppendChild(generatedDoc.CreateElement("Input"));
                    generatedDoc.DocumentElement.AppendChild(generatedDoc.CreateElement("Value"));
                    generatedDoc.DocumentElement["Value"].InnerText = newItem.Name;
                    ((IGenericInterfaceExtensionProvider)newNode).CallFunction("SetId", generatedDoc);
                }

                nodeRoot.AppendChild(newNode);
                newNode.ParentNode = nodeRoot;
                // Event nodes are keyed by their name string here, while action nodes go into the
                // same table keyed by the action object.
                htObj2PropertyViewNode[availableEvent.Name] = newNode;
                // htPropertyViewItem2TypeNodeId is not checked above; a null table throws here,
                // after the node was already appended.
                htPropertyViewItem2TypeNodeId[newNode.Item] = newNode;

                int j = 0;
                bool bAnyActionFound = false;
                foreach (IInputAction action in editData.selectedActions)
                {
                    // j is the action's position within this event's list; nColorIndex is shared
                    // by all actions of the event.
                    InputActionData data = new InputActionData(action, _elem, nColorIndex, j);
                    AddPropertyViewNode(newNode, action, htObj2PropertyViewNode, htPropertyViewItem2TypeNodeId, data);
                    j++;
                    bAnyActionFound = true;
                }
                if (bAnyActionFound)
                {
                    nColorIndex++;
                }
            }
		}
        /// <summary>
        /// Adds the PropertyViewNode for the given <see cref="IInputAction"/>
        /// </summary>
        /// <param name="nodeRoot">the parent node to add the {Name|Node} coulpe to</param>
        /// <param name="action">the InputAction the nodes should represent</param>
        /// <param name="htObj2PropertyViewNode">Hashtable that maps configured inputs to generated nodes</param>
        /// <param name="htPropertyViewItem2TypeNodeId">Hastable that maps nodes to internal guids</param>
        /// <param name="data">Object which holds data for the ipropertyviewtreetableviewrenderer</param>
        private void AddPropertyViewNode(IPropertyViewNode nodeRoot, IInputAction action, Hashtable htObj2PropertyViewNode, Hashtable htPropertyViewItem2TypeNodeId, InputActionData data)
        {
            if (htObj2PropertyViewNode == null) throw new ArgumentNullException("htObj2PropertyViewNode");
            if (nodeRoot == null) throw new ArgumentNullException("nodeRoot");
            if (action == null) throw new ArgumentNullException("action");
            if (data == null) throw new ArgumentNullException("data");

            IPropertyViewNodeItemFactory itemFac = (IPropertyViewNodeItemFactory)(ComponentManager.Singleton.CreateInstance(Guids.NodeItemFactory));
            IPropertyViewNode newNode = itemFac.CreatePropertyViewNode();
            Debug.Assert(newNode != null);
            if (newNode is IPropertyViewNode3)
            {
                ((IPropertyViewNode3)newNode).SetId(GenericInputActionTreeTableViewEditor.GetActionName(action));
            }
            IPropertyViewItem newItem = itemFac.CreatePropertyViewItem();
            newItem.Name = GenericInputActionTreeTableViewEditor.GetActionName(action);
            newItem.Description = GenericInputActionTreeTableViewEditor.GetActionDescription(action);
            newItem.Access = PropertyViewAccess.ReadOnly;
            // Copies the parent's category, so the parent item's Category must be final before its
            // children are added.
            newItem.Category = nodeRoot.Item.Category;
            newItem.EditorGuid = GenericInputActionTreeTableViewEditor.Guid;
            newItem.EditorFactory = new GenericInputActionEditorFactory();
            newItem.RendererGuid = GenericInputActionTreeTableViewRenderer.Guid;
            newItem.RendererFactory = new GenericInputActionRendererFactory();
            newItem.DataObject = data;

            newItem.Tag = PropertyViewItemTag.InputActionData;
            newNode.Item = newItem;

            // #900, #1088, #1347 it may be ok to use any node id here, but anyway it helps, that our input configurations all have ids
            // in order to be defensive w.r.t. load/persist situations
            if (newNode is IGenericInterfaceExtensionProvider && ((IGenericInterfaceExtensionProvider)newNode).IsFunctionAvailable("SetId"))
            {
                XmlDocument generatedDoc = new XmlDocument();
                generatedDoc.AppendChild(generatedDoc.CreateElement("Input"));
                generatedDoc.DocumentElement.AppendChild(generatedDoc.CreateElement("Value"));
                // Like the node id, this XML id carries the action's name.
                generatedDoc.DocumentElement["Value"].InnerText = newItem.Name;
                ((IGenericInterfaceExtensionProvider)newNode).CallFunction("SetId", generatedDoc);
            }

            nodeRoot.AppendChild(newNode);
            newNode.ParentNode = nodeRoot;
            // Keyed by the action instance. The same instance listed under two events keeps only
            // the later node.
            htObj2PropertyViewNode[action] = newNode;
            htPropertyViewItem2TypeNodeId[newNode.Item] = newNode;
        }

        /// <summary>
        /// Get the IInputActions for the given event
        /// </summary>
        /// <param name="stEvent">The Event you want the list of actions for</param>
        /// <returns>IInputAction[]</returns>
        private IInputAction[] GetActionsByEvent(String stEvent)
        {
            // The first configured event that matches by event name or by method name, ignoring
            // case, wins. When MethodFromEvent returns null, it matches no non-null method name.
            IInputEvent[] configuredInputEvents = _elem.InputConfiguration.InputEvents;
            foreach (IInputEvent configuredInputEvent in configuredInputEvents)
            {
                if (String.Compare(stEvent, configuredInputEvent.EventName, StringComparison.OrdinalIgnoreCase) == 0)
                    return configuredInputEvent.Actions;
                if (String.Compare(configuredInputEvent.MethodName, MethodFromEvent(stEvent), StringComparison.OrdinalIgnoreCase) == 0)
                    return configuredInputEvent.Actions;
            }
            // No match yields an empty array, never null.
            return new IInputAction[0];
        }
        /// <summary>
        /// this impl. uses the available input events of the element identification to get all needed information
        /// </summary>
        class InputEventHelperImpl : InputEventHelper
        {
            /// <summary>
            /// map event names to maintained objects (MethodName, LocalizedName)
            /// </summary>
            Dictionary<String, IAvailableInputEvent> _events = new Dictionary<string, IAvailableInputEvent>(StringComparer.OrdinalIgnoreCase);

            internal InputEventHelperImpl(IVisualElem elem)
                : base(elem)
            {
                // An element that is not found, or whose identification lacks
                // IVisualElementIdentification2, gives null.
                IVisualElementIdentification2 elementId = Common.VisualElementRepository.FindInstalledElement(elem.TypeName) as IVisualElementIdentification2;
                if(elementId != null)
                {
                    IAvailableInputEvent[] events = elementId.AvailableInputEvents;
                    if (events != null)
                    {
                        foreach (IAvailableInputEvent availableEvent in events)
                        {
                            // Lookups ignore case, so two events whose names differ only in case
                            // make Add throw ArgumentException.
                            _events.Add(availableEvent.EventName, availableEvent);
                        }
                    }
                }
            }
            /// <summary>
            /// Returns a list with information about the events of a visu element, sorted by name. Categories and description may be null
            /// </summary>
            /// <returns>IEnumerable (name, categories, description)</returns>
            public override IEnumerable<InputEventInfo> AvailableEvents
            {
                get
                {
                    List<InputEventInfo> availableEvents = new List<InputEventInfo>();
                    foreach (IAvailableInputEvent method in _events.Values)
                    {
                        IAvailableInputEvent2 availableInputEvents2 = method as IAvailableInputEvent2;
                        String stCategories = availableInputEvents2 != null ? availableInputEvents2.LocalizedCategory : null;

                        IAvailableInputEvent3 availableInputEvents3 = method as IAvailableInputEvent3;
                        String desc = availableInputEvents3 != null ? availableInputEvents3.LocalizedDescription : null;

                        availableEvents.Add(new InputEventInfo(method.EventName, stCategories, desc));
                    }
                    availableEvents.Sort(delegate(InputEventInfo left, InputEventInfo right)
                    {
                        // Sorts with culture-aware, case-sensitive CompareTo, while lookups use
                        // ordinal ignore-case.
                        return left.Name.CompareTo(right.Name);
                    });

                    return availableEvents;
                }
            }
            /// <summary>
            /// Get the method name for the given event name, or null if the event is unknown
            /// </summary>
            public override String MethodFromEvent(String stEvent)
            {
                IAvailableInputEvent method;
                // TryGetValue throws ArgumentNullException for a null stEvent.
                if (_events.TryGetValue(stEvent, out method))
                {
                    return method.MethodName;
                }
                return null;
            }
        }
	}

}
