/*
 * Builds the hotkey section of a property view for one visual element and turns edits in that
 * section into hotkey-change events on the element. VisualElementHotkeysHelper scans the
 * configured hotkeys for inputs that belong to the element and carry a mouse action, and derives
 * one key, its raise events and its modifiers. From these it builds a read-only root node holding
 * a key node, plus an events node and one checkbox per supported modifier when exactly one
 * non-empty key is found. Each node carries a changed-helper subclass; when the property changes,
 * the helper raises the element's hotkeys-changed event with the new value and the element id,
 * writes the value into the node, and returns the value it was built with. The key node's editor
 * factory produces an editor over the sorted, localized key names, and that editor passes any
 * non-empty text to a name checker when the edit is accepted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualElem
{
    internal class VisualElementHotkeysHelper
    {
        /// <summary>
        /// Both fields are set once by the constructor and are never null afterwards; _ve.Id
        /// matches configured inputs to this element and is handed to every changed helper.
        /// </summary>
        private GenericVisualElem _ve;
        private IHotkeysConfiguration _hotkeys;

        public VisualElementHotkeysHelper(GenericVisualElem ve, IHotkeysConfiguration hotkeys)
        {
            if (ve == null) throw new ArgumentNullException("ve");
            if (hotkeys == null) throw new ArgumentNullException("hotkeys");

            _ve = ve;
            _hotkeys = hotkeys;
        }

        /// <summary>
        /// Appends the root node under nodeParent, and all children reuse the root's category. With
        /// an ambiguous configuration, the key node is read-only and shows a placeholder, and no
        /// events or modifier nodes are added.
        /// </summary>
        public void BuildPropertyNodes(IPropertyViewNode nodeParent)
        {
            if (nodeParent == null) throw new ArgumentNullException("nodeParent");

            // root node:
            string stRootCategory = CategoryUtils.HotkeysRootCategory;
            IPropertyViewNode nodeRoot = Utilities.CreatePropertyViewNode(
                Strings.PropertyNodeInputHotkeys_Name,
                Strings.PropertyNodeInputHotkeys_Description,
                stRootCategory,
                PropertyViewAccess.ReadOnly,
                PropertyViewType.UnknownExpandable,
                null, null);
            InsertNodeToParent(nodeParent, nodeRoot);

            // key node:
            bool bAmbigous;
            HotkeyRaiseEvents events;
            // Returns null when no configured input matches; the key name is then empty and only
            // the key node is built.
            IHotkey hotkey = GetRelevantHotkey(out bAmbigous, out events);

            string stKeyNameCanonical;
            string stKeyName;
            PropertyViewAccess nodeAccess;
            if (bAmbigous)
            {
                // The canonical name is also set to the placeholder, so the key helper's old value
                // is the placeholder text.
                stKeyName = stKeyNameCanonical = string.Format("<{0}>", Strings.HotkeyAmbigous);
                nodeAccess = PropertyViewAccess.ReadOnly;
            }
            else
            {
                stKeyNameCanonical = stKeyName = hotkey != null ? hotkey.CanonicalKeyName : string.Empty;
                // Only the displayed text is localized; the canonical name is kept for the
                // helper's old value and for the emptiness check below. Without a provider, the
                // canonical name is shown.
                if (_ve.HotkeysProvider != null && stKeyNameCanonical != null)
                    stKeyName = _ve.HotkeysProvider.GetLocalizedKeyName(stKeyNameCanonical);
                nodeAccess = PropertyViewAccess.ReadWrite;
            }

            IPropertyViewNode nodeKeyCode = Utilities.CreatePropertyViewNode(
                Strings.PropertyNodeHotkey_Name,
                Strings.PropertyNodeHotkey_Description,
                stRootCategory,
                nodeAccess,
                PropertyViewType.InputHelpComboBoxTreeTableView_String,
                stKeyName,
                new VisualElementHotkeysPropertiesChangedHelper_Key(stKeyNameCanonical, _ve.Id));
            // The autocomplete list is computed now, so the editor offers the keys the provider
            // reported when the nodes were built.
            nodeKeyCode.Item.EditorFactory = new HotkeysPropertyEditorFactory(GetHotkeysAutocompleteData());
            InsertNodeToParent(nodeRoot, nodeKeyCode);

            // Events and modifiers describe a concrete key, so they are only offered when one
            // unambiguous, non-empty key exists.
            if (!bAmbigous && !string.IsNullOrEmpty(stKeyNameCanonical))
            {
                // events node:
                EnumPropertyWrapper pwEvents = new EnumPropertyWrapper(MouseEventStrings)
                    {
                        StandardObject = (int) events
                    };

                IPropertyViewNode nodeEvents = Utilities.CreatePropertyViewNode(
                    Strings.PropertyNodeHotkeyEvents_Name,
                    Strings.PropertyNodeHotkeyEvents_Description,
                    stRootCategory,
                    PropertyViewAccess.ReadWrite,
                    PropertyViewType.ComboBox_Enum,
                    pwEvents.StandardObject,
                    new VisualElementHotkeysPropertiesChangedHelper_Events((int) events, _ve.Id));
                // The events helper writes new values through ObjectWrapper.StandardObject rather
                // than DataObject, so it depends on this wrapper being attached.
                nodeEvents.Item.ObjectWrapper = pwEvents;

                InsertNodeToParent(nodeRoot, nodeEvents);

                // The call order fixes the child order: Shift, Alt, then Ctrl, each only if the
                // provider supports it.
                AddModifierNodeIfSupported(HotkeyModifiers.Shift, nodeRoot, hotkey);
                AddModifierNodeIfSupported(HotkeyModifiers.Alt, nodeRoot, hotkey);
                AddModifierNodeIfSupported(HotkeyModifiers.Ctrl, nodeRoot, hotkey);
            }
        }

        /// <summary>
        /// The checkbox is ticked only when key data is given and its Modifiers flags contain this
        /// modifier. Resource keys are built from the enum name, so Shift looks up
        /// "PropertyNodeHotkeyShift_Name" and "PropertyNodeHotkeyShift_Description".
        /// </summary>
        private void AddModifierNodeIfSupported(HotkeyModifiers modifier, IPropertyViewNode parent, IHotkey optionalKeyData)
        {
            Debug.Assert(parent != null);

            if (SupportsModifier(modifier))
            {
                bool bModifier = optionalKeyData != null && (optionalKeyData.Modifiers & modifier) != 0;
                string stName = string.Format("PropertyNodeHotkey{0}_Name", modifier.ToString());
                string stDescr = string.Format("PropertyNodeHotkey{0}_Description", modifier.ToString());

                IPropertyViewNode nodeModifier = Utilities.CreatePropertyViewNode(
                    SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), stName),
                    SystemInstances.Engine.ResourceManager.GetString(typeof (Strings), stDescr),
                    parent.Item.Category,
                    PropertyViewAccess.ReadWrite,
                    PropertyViewType.CheckBox_Bool,
                    bModifier,
                    new VisualElementHotkeysPropertiesChangedHelper_Modifier(modifier, bModifier, _ve.Id));
                InsertNodeToParent(parent, nodeModifier);
            }
        }

        private bool SupportsModifier(HotkeyModifiers mod)
        {
            // Without a provider, every modifier counts as supported.
            return _ve.HotkeysProvider == null || (_ve.HotkeysProvider.AvailableModifiers & mod) != 0;
        }

        /// <summary>
        /// Pairs each localized key name with its canonical name and sorts the pairs by the
        /// localized text using string.Compare. Without a provider, the list is empty.
        /// </summary>
        private IEnumerable<InputHelpComboBoxTreeTableViewEditorData> GetHotkeysAutocompleteData()
        {
            List<InputHelpComboBoxTreeTableViewEditorData> lst = new List<InputHelpComboBoxTreeTableViewEditorData>();
            IAvailableHotkeysProvider provider = _ve.HotkeysProvider;
            if (provider != null)
            {
                foreach (string stCanonicalKey in provider.AvailableKeys)
                {
                    lst.Add(new InputHelpComboBoxTreeTableViewEditorData(
                        provider.GetLocalizedKeyName(stCanonicalKey), stCanonicalKey));
                }
            }

            lst.Sort(delegate(InputHelpComboBoxTreeTableViewEditorData data1, InputHelpComboBoxTreeTableViewEditorData data2)
            {
                return string.Compare(data1.Text, data2.Text);
            });
            return lst;
        }

        private void InsertNodeToParent(IPropertyViewNode nodeParent, IPropertyViewNode node)
        {
            Debug.Assert(nodeParent != null);
            Debug.Assert(node != null);

            // The parent link is set before appending, so the child already knows its parent when
            // it joins the parent's children.
            node.ParentNode = nodeParent;
            nodeParent.AppendChild(node);
        }

        /// <summary>
        /// The first matching input supplies the hotkey and its starting event. Each later matching
        /// input with the same canonical name and modifiers adds its event with a bitwise OR. The
        /// first input that differs in name or modifiers marks the configuration as ambiguous and
        /// returns at once. Example: two inputs on key A with no modifiers, one reacting to key
        /// down and one to key up, yield KeyDown | KeyUp. Inputs of this element whose action is
        /// not IExecuteMouseAction are ignored.
        /// </summary>
        private IHotkey GetRelevantHotkey(out bool bAmbigousKeys, out HotkeyRaiseEvents events)
        {
            Debug.Assert(_hotkeys != null);

            IHotkey hotkeyRelevant = null;
            bAmbigousKeys = false;
            events = HotkeyRaiseEvents.None;
            foreach (IHotkeyInput hotkeyInput in _hotkeys.ConfiguredHotkeys)
            {
                if (hotkeyInput.ElementId == _ve.Id && hotkeyInput.InputAction is IExecuteMouseAction)
                {
                    if (hotkeyRelevant == null)
                    {
                        hotkeyRelevant = hotkeyInput.Hotkey;
                        events = hotkeyInput.Hotkey.ReactToKeyDown ?
                            HotkeyRaiseEvents.KeyDown : HotkeyRaiseEvents.KeyUp;
                    }
                    else // check for ambigous keys only
                    {
                        if (hotkeyInput.Hotkey.CanonicalKeyName != hotkeyRelevant.CanonicalKeyName ||
                            hotkeyInput.Hotkey.Modifiers != hotkeyRelevant.Modifiers)
                        {
                            bAmbigousKeys = true;
                            return hotkeyRelevant;
                        }
                        if (hotkeyInput.Hotkey.ReactToKeyDown)
                            events |= HotkeyRaiseEvents.KeyDown;
                        else
                            events |= HotkeyRaiseEvents.KeyUp;
                    }
                }
            }

            return hotkeyRelevant;
        }

        /// <summary>
        /// Builds a new array on each call; its four entries are the choices the events node's enum
        /// wrapper displays.
        /// </summary>
        private static string[] MouseEventStrings
        {
          get 
          { 
              return new string[] { Strings.HotkeyRaiseMouse_None, Strings.HotkeyRaiseMouse_Down,
                Strings.HotkeyRaiseMouse_Up, Strings.HotkeyRaiseMouse_DownUp };
          }
        }
    }

    /// <summary>
    /// Captures the value the node showed when it was built, along with the element id; the
    /// subclasses only choose which configuration value a change refers to.
    /// </summary>
    internal abstract class VisualElementHotkeysPropertiesChangedHelper
    {
        private object _oldValue;
        private int _iElementId;

        protected VisualElementHotkeysPropertiesChangedHelper(object objOld, int iElementId)
        {
            _oldValue = objOld;
            _iElementId = iElementId;
        }
        /// <summary>
        /// The event is raised before the node is updated. The return value is always the value
        /// captured at construction, even after several changes through the same helper.
        /// </summary>
        public object HandlePropertiesChanged(IPropertyViewNode pn, GenericVisualElem veToUpdate, object value)
        {
            if (veToUpdate == null) throw new ArgumentNullException("veToUpdate");
            veToUpdate.RaiseHotkeysChanged(CreateEventArgs(value));

            AssignValueToPropertyNode(pn, value);
            return _oldValue;
        }

        /// <summary>
        /// By default, the node's DataObject receives the value; the events helper overrides this
        /// to write through the node's object wrapper.
        /// </summary>
        protected virtual void AssignValueToPropertyNode(IPropertyViewNode pn, object value)
        {
            pn.Item.DataObject = value;
        }

        private VisualElementHotkeyConfigurationChangedEventArgs CreateEventArgs(object value)
        {
            return new VisualElementHotkeyConfigurationChangedEventArgs(ValueType, value, _iElementId);
        }

        protected abstract VisualElementHotkeyConfigurationChangedValue ValueType { get; }
    }

    internal class VisualElementHotkeysPropertiesChangedHelper_Key : VisualElementHotkeysPropertiesChangedHelper
    {
        internal VisualElementHotkeysPropertiesChangedHelper_Key(string stOldValue, int iElementId) :
            base(stOldValue, iElementId) { }
        protected override VisualElementHotkeyConfigurationChangedValue ValueType
        {
            get { return VisualElementHotkeyConfigurationChangedValue.CanonicalHotkeyName; }
        }
    }

    internal class VisualElementHotkeysPropertiesChangedHelper_Events : VisualElementHotkeysPropertiesChangedHelper
    {
        internal VisualElementHotkeysPropertiesChangedHelper_Events(int iOldValue, int iElementId) :
            base(iOldValue, iElementId) { }
        protected override VisualElementHotkeyConfigurationChangedValue ValueType
        {
            get { return VisualElementHotkeyConfigurationChangedValue.Events; }
        }
        protected override void AssignValueToPropertyNode(IPropertyViewNode pn, object value)
        {
            pn.Item.ObjectWrapper.StandardObject = value;
        }
    }

    internal class VisualElementHotkeysPropertiesChangedHelper_Modifier : VisualElementHotkeysPropertiesChangedHelper
    {
        private HotkeyModifiers _relevantModifier;

        /// <summary>
        /// The old value passed to the base is the bool saying whether this modifier was set when
        /// the node was built.
        /// </summary>
        internal VisualElementHotkeysPropertiesChangedHelper_Modifier(HotkeyModifiers modifier, bool bSetBefore, int iElementId) :
            base(bSetBefore, iElementId)
        {
            _relevantModifier = modifier;
        }
        protected override VisualElementHotkeyConfigurationChangedValue ValueType
        {
          get
          {
            // Only Shift, Ctrl and Alt are mapped; any other modifier throws when a change is
            // handled, because the base reads ValueType while building the event arguments.
            switch (_relevantModifier)
            {
              case HotkeyModifiers.Shift: return VisualElementHotkeyConfigurationChangedValue.Shift;
              case HotkeyModifiers.Ctrl: return VisualElementHotkeyConfigurationChangedValue.Ctrl;
              case HotkeyModifiers.Alt: return VisualElementHotkeyConfigurationChangedValue.Alt;
              default: throw new InvalidOperationException("Unexpected hotkeys modifier");
            }
          }
        }
    }

    /// <summary>
    /// Every editor it creates shares the same autocomplete sequence; the guid argument is not
    /// used.
    /// </summary>
    public class HotkeysPropertyEditorFactory : IPropertyViewEditorFactory
    {
        private IEnumerable<InputHelpComboBoxTreeTableViewEditorData> _autoCompleteData;

        public HotkeysPropertyEditorFactory(IEnumerable<InputHelpComboBoxTreeTableViewEditorData> autoCompleteData)
        {
            _autoCompleteData = autoCompleteData;
        }

        public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
        {
            return new HotkeysPropertyEditor(_autoCompleteData);
        }
    }

    /// <summary>
    /// Forwards the edit calls to a HotkeysInputHelpComboBoxTreeTableViewEditor and passes null
    /// where that editor expects a tree node.
    /// </summary>
    public class HotkeysPropertyEditor : IPropertyViewEditor3
    {
        private InputHelpComboBoxTreeTableViewEditor _edBase;
        private IEnumerable<InputHelpComboBoxTreeTableViewEditorData> _autoCompleteData;

        public HotkeysPropertyEditor(IEnumerable<InputHelpComboBoxTreeTableViewEditorData> autoCompleteData)
        {
            _edBase = new HotkeysInputHelpComboBoxTreeTableViewEditor(autoCompleteData);
            _autoCompleteData = autoCompleteData;
        }

        public object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control)
        {
            return _edBase.AcceptEdit(null, control);
        }

        public Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (nodeDescription == null) throw new ArgumentNullException("nodeDescription");
            // Unpacks the node description into the value, bounds, colors and font that the base
            // editor's BeginEdit takes.
            return _edBase.BeginEdit(nodeDescription.Value, nodeDescription.Bounds,
                nodeDescription.BackColor, nodeDescription.ForeColor, nodeDescription.Font, nColumnIndex, cImmediate, ref bEditComplete);
        }

        public bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
            return _edBase.OneClickEdit(null, nColumnIndex);
        }

        /// <summary>
        /// For a combo box, builds a list box with the same items, font and colors, placed one
        /// pixel below the combo and sized by its drop-down width and height. Tag keeps the combo
        /// so the handler can write the choice back. Any other control is returned unchanged.
        /// </summary>
        public Control PerformButtonClick(IWin32Window owner, Control control)
        {
            if (control is ComboBox)
            {
                ComboBox ctrl = (ComboBox) control;
                ListBox ctrlListBox = new ListBox();
                ctrlListBox.BackColor = ctrl.BackColor;
                ctrlListBox.Bounds = new System.Drawing.Rectangle(ctrl.Left, ctrl.Bottom + 1, ctrl.DropDownWidth, ctrl.DropDownHeight);
                ctrlListBox.Font = ctrl.Font;
                ctrlListBox.ForeColor = ctrl.ForeColor;
                ctrlListBox.IntegralHeight = true;
                foreach (object item in ctrl.Items)
                    ctrlListBox.Items.Add(item);
                ctrlListBox.Tag = ctrl;
                ctrlListBox.SelectedValueChanged += OnListBoxSelectedValueChanged;
                return ctrlListBox;
            }
            return control;
        }

        private void OnListBoxSelectedValueChanged(object sender, EventArgs e)
        {
            ListBox ctrlListBox = (ListBox) sender;
            ComboBox ctrl = (ComboBox) ctrlListBox.Tag;
            // The items were copied in order, so the list's selected index addresses the same
            // entry in the combo.
            ctrl.SelectedIndex = ctrlListBox.SelectedIndex;
        }

        public bool IsTextEditable(Control control)
        {
            return true;
        }

        /// <summary>
        /// Text conversion in both directions goes straight through Control.Text.
        /// </summary>
        public string ConvertToString(Control control)
        {
            return control.Text;
        }

        public void ConvertFromString(string stText, Control control)
        {
            control.Text = stText;
        }

        public void SetPositionOffset(long lPositionOffset, Control control) {}
        /// <summary>
        /// Offsets are not supported: the setter does nothing and the getter always returns -1.
        /// </summary>
        public long GetPositionOffset(Control control)
        {
            return -1;
        }
    }

    internal class HotkeysInputHelpComboBoxTreeTableViewEditor: InputHelpComboBoxTreeTableViewEditor
    {
        public HotkeysInputHelpComboBoxTreeTableViewEditor(IEnumerable<InputHelpComboBoxTreeTableViewEditorData> autoCompleteData)
            : base(autoCompleteData) { }

        /// <summary>
        /// Null or empty text is returned as an empty string without any check. Otherwise a name
        /// checker is created through the component manager on each accept and Check(st, true) is
        /// called on the text, which is then returned unchanged.
        /// </summary>
        public override object AcceptEdit(TreeTableViewNode node, Control control)
        {
            string st = (string) base.AcceptEdit(node, control);
            if (string.IsNullOrEmpty(st))
                return string.Empty;

            IHotkeysNameChecker hotkeysNameChecker = (IHotkeysNameChecker)
                ComponentManager.Singleton.CreateInstance(Guids.HotkeysNameChecker);

            hotkeysNameChecker.Check(st, true);

            return st;
        }
    }
}
