/*
 * Edits a property as a set of application-owned objects through a modal two-list selection
 * dialog, and stores the choice as text. BeginEdit turns the current value into preselected names
 * or the all flag, finds the candidate objects, shows the dialog and packs the outcome into a
 * SelectionContainingControl. AcceptEdit then turns that control back into text. The stored text
 * is either the ALL_VALUE marker or the selected names joined by ", ", which is the form BeginEdit
 * splits and trims on the next edit. Each factory creates one editor and returns it for every
 * guid.
 */
using System;
using System.Xml.Serialization;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ObjectCommands;
using static PELTELOR.ElreVia.Core.SystemInstances;
using System.Collections.Generic;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.ObjectManagerUtilities;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Object
{
    /// <summary>
    /// The factory that creates <see cref="MultiSelectionDialogEditor"/>.
    /// </summary>
    internal sealed class MultiSelectionDialogEditorFactory : IPropertyViewEditorFactory
    {
        /// <summary>
        /// Created in the constructor and handed out on every request, whatever the guid.
        /// </summary>
        private MultiSelectionDialogEditor _editor = null;

        internal MultiSelectionDialogEditorFactory(Type typeForDialog, Icon icon, string stTypeName, int iProjectHandle, Guid owningObjectGuid, GenericVisualElem genericVisualElem)
        {
            _editor = new MultiSelectionDialogEditor(typeForDialog, icon, stTypeName, iProjectHandle, owningObjectGuid, genericVisualElem);
        }

        #region IPropertyViewEditorFactory Members
        public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
        {
            return _editor;
        }
        #endregion
    }

    /// <summary>
    /// The class representing the editor button on the property view node with a
    /// child dialog with two lists to edit the value of the currently selected node.
    /// The first list contains all possible items of a certain type, the second list
    /// the currently selected items.
    /// </summary>
    internal sealed class MultiSelectionDialogEditor : IPropertyViewEditor
    {
        /// <summary>
        /// Component ids passed to ComponentManager to create the dialog and the object manager
        /// utilities.
        /// </summary>
        private static readonly Guid GUID_MULTIPLE_SELECTION_DIALOG = new Guid("{065FD6DB-D61B-4480-B979-A38A5AD6AD43}");
        private static readonly Guid OBJECT_MANAGER_UTILITIES = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");

        /// <summary>
        /// Stored in place of a name list when the all choice is made; ObjectRenderer compares
        /// against the same literal.
        /// </summary>
        internal const string ALL_VALUE = "__All";
        

        private Type _typeForDialog = null;
        private Icon _icon = null;
        private string _stTypeName = null;
        private int _iProjectHandle = 0;
        private Guid _owningObjectGuid = Guid.Empty;
        private GenericVisualElem _genericVisualElem;

        internal MultiSelectionDialogEditor(Type typeForDialog, Icon icon, string stTypeName, int iProjectHandle, Guid owningObjectGuid, GenericVisualElem genericVisualElem)
        {
            _typeForDialog = typeForDialog;
            _icon = icon;
            _stTypeName = stTypeName;
            _iProjectHandle = iProjectHandle;
            _owningObjectGuid = owningObjectGuid;
            _genericVisualElem = genericVisualElem;
        }

        #region IPropertyViewEditor Members
        /// <summary>
        /// Shows the dialog synchronously inside BeginEdit and returns a control that carries the
        /// result to AcceptEdit.
        /// </summary>
        public System.Windows.Forms.Control BeginEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            IMultipleSelectionDialog parent = (IMultipleSelectionDialog)ComponentManager.Singleton.CreateInstance(GUID_MULTIPLE_SELECTION_DIALOG);

            string[] selectedItems = null;
            bool bAllSelected = false;
            // A null value opens the dialog with nothing preselected and the all flag off.
            if (nodeDescription.Value != null)
            {
                string stValue = nodeDescription.Value.ToString();
                if (ALL_VALUE.Equals(stValue))
                {
                    bAllSelected = true;
                }
                else
                {
                    // "A, B" becomes "A" and "B"; without a comma, the whole trimmed value is the
                    // single preselected name.
                    selectedItems = stValue.Split(new char[] { ',' });
                    for (int iInd = 0; iInd < selectedItems.Length; iInd++)
                    {
                        selectedItems[iInd] = selectedItems[iInd].Trim();
                    }
                }
            }

            Icon winformsIcon = Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.VisualElem.Resources.VisualEditorSmall.ico");

            ICollection<IMetaObjectStub> objects = null;
            IMetaObjectStub currentApplication = null;
            // Searches the description tree for the node whose EditorType attribute is
            // "Application".
            ITypeNode typeNodeApplication = GetApplicationTypeNode(_genericVisualElem.DescriptionTree);
            if (typeNodeApplication != null)
            {
                IBasicTypeNode basicTypeNode = typeNodeApplication as IBasicTypeNode;
                if (basicTypeNode != null)
                {
                    NameGuidObject nameGuidObject = basicTypeNode.Value as NameGuidObject;
                    if (nameGuidObject != null)
                    {
                        Guid dummyOuid = Guid.Empty;
                        // An empty Guid means no application is chosen, so the candidates come
                        // from the owner lookup below.
                        if (!dummyOuid.Equals(nameGuidObject.Guid))
                        {
                            currentApplication = ObjectMgr.GetMetaObjectStub(_iProjectHandle, nameGuidObject.Guid);
                        }
                    }
                }
            }

            // Without a chosen application, the applications owning the object with
            // _owningObjectGuid are offered; if the utilities component cannot be created, objects
            // stays null.
            if (currentApplication == null)
            {
                IObjectManagerUtilities2 utilities = ComponentManager.Singleton.CreateInstance(OBJECT_MANAGER_UTILITIES) as IObjectManagerUtilities2;
                if (utilities != null)
                {
                    objects = utilities.FindOwningObjects(_iProjectHandle, _owningObjectGuid, typeof(IApplicationObject));
                }
            }
            else
            {
                // A chosen application is offered as the only item.
                objects = new List<IMetaObjectStub>();
                objects.Add(currentApplication);
            }
            ISelectionConfiguration configuration = new SelectionConfiguration();
            parent.Initialize(objects, _typeForDialog, _icon, winformsIcon, _stTypeName, selectedItems, bAllSelected, configuration);
            // Modal over the main form; the result and selection are read before the dialog is
            // disposed, and the container keeps them afterwards.
            DialogResult result = parent.ShowDialog(Engine.Frame.Form);
            SelectionContainingControl containingControl = new SelectionContainingControl(result, parent.SelectedItems, parent.AllSelected);
            parent.Dispose();
            return containingControl;
        }

        /// <summary>
        /// Turns the container returned by BeginEdit into the stored text.
        /// </summary>
        public object AcceptEdit(IPropertyViewNodeDescription nodeDescription, System.Windows.Forms.Control control)
        {
            StringBuilder sb = new StringBuilder();

            if (control is SelectionContainingControl)
            {
                SelectionContainingControl container = control as SelectionContainingControl;

                // Cancel returns the current value unchanged.
                if (DialogResult.Cancel == container.DialogResult)
                {
                    return nodeDescription.Value;
                }

                if (container.AllSelected)
                {
                    sb.Append(ALL_VALUE);
                }
                else
                {
                    ICollection<IMetaObjectStub> objects = container.SelectedItems;
                    if (objects != null)
                    {
                        // Names are joined with ", ": items A and B give "A, B". A null selection
                        // yields an empty string.
                        foreach (IMetaObjectStub obj in objects)
                        {
                            if (0 < sb.Length)
                            {
                                sb.Append(", ");
                            }
                            sb.Append(obj.Name);
                        }
                    }
                }
            }

            // A control of any other type also yields an empty string.
            return sb.ToString();
        }

        /// <summary>
        /// Returns true for every node and column.
        /// </summary>
        public bool OneClickEdit(IPropertyViewNodeDescription nodeDescription, int nColumnIndex)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Returns the first match in the order of the roots, or null when no node matches.
        /// </summary>
        private ITypeNode GetApplicationTypeNode(ITypeNodeTree typeNodeTree)
        {
            ITypeNode typeNode = null;
            foreach (ITypeNode typeNodeRoot in typeNodeTree.TypeNodes)
            {
                typeNode = GetApplicationTypeNode(typeNodeRoot);
                if (typeNode != null)
                {
                    break;
                }
            }
            return typeNode;
        }

        /// <summary>
        /// Pre-order depth-first search: the node itself is checked before its children, and the
        /// first child subtree with a match ends the search.
        /// </summary>
        private ITypeNode GetApplicationTypeNode(ITypeNode typeNode)
        {
            ITypeNode typeNodeApplication = null;
            // Only the exact attribute value "Application" matches.
            if (typeNode.Attributes.HasAttribute("EditorType"))
            {
                if ("Application".Equals(typeNode.Attributes.GetAttributeValue("EditorType")))
                {
                    typeNodeApplication = typeNode;
                }
            }

            if (typeNodeApplication == null)
            {
                int iChildren = typeNode.ChildCount;
                int iInd = 0;
                bool bFound = false;
                while (iInd < iChildren && !bFound)
                {
                    ITypeNode currentTypeNode = typeNode.GetChild(iInd);
                    typeNodeApplication = GetApplicationTypeNode(currentTypeNode);
                    if (typeNodeApplication != null)
                    {
                        bFound = true;
                    }
                    else
                    {
                        iInd++;
                    }
                }
            }

            return typeNodeApplication;
        }


        #region nested types
        /// <summary>
        /// Settings handed to the dialog: multiple selection, no empty selection, and an all
        /// choice.
        /// </summary>
        private class SelectionConfiguration : ISelectionConfiguration
        {
            #region ISelectionConfiguration Members

            public ObjectCommands.SelectionCardinality SelectionCardinality
            {
                get { return SelectionCardinality.Multiple; }
            }
            public bool AllowEmptySelection
            {
                get { return false; }
            }
            public uint Count
            {
                get { return 0; }
            }
            public bool AllowAll
            {
                get { return true; }
            }

            #endregion
        }

        /// <summary>
        /// A Control subclass used as a data holder, so the dialog outcome fits the Control that
        /// BeginEdit must return.
        /// </summary>
        private class SelectionContainingControl : Control
        {
            private ICollection<IMetaObjectStub> _selectedItems;
            private bool _bAllSelected;
            private DialogResult _dialogResult;

            internal SelectionContainingControl(DialogResult dialogResult, ICollection<IMetaObjectStub> selectedItems, bool bAllSelected)
            {
                _dialogResult = dialogResult;
                _selectedItems = selectedItems;
                _bAllSelected = bAllSelected;
            }

            internal ICollection<IMetaObjectStub> SelectedItems
            {
                get
                {
                    return _selectedItems;
                }
            }
            internal bool AllSelected
            {
                get
                {
                    return _bAllSelected;
                }
            }

            internal DialogResult DialogResult
            {
                get
                {
                    return _dialogResult;
                }
            }
        }
        #endregion
    }
}
