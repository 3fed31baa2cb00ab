/*
 * Decides whether an editor type string asks for the multi-selection dialog and, if so, builds its
 * editor and renderer factories. A string starting with "MultiSelectionDialog;" names a component
 * Guid. Each step, from parsing that Guid through creating the component to finding its object
 * interface, must succeed. The first failure reports an error through the message service and
 * skips the remaining steps. On success, the factories get the component's small icon, the
 * interface found and the component's name; on any failure, both out values stay null.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Components;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualElem.RendererEditor.Object
{
    internal static class MultiSelectionDialogHelper
    {
        /// <summary>
        /// Returns true only when both out factories have been set.
        /// </summary>
        internal static bool HasMultiSelectionDialogEditor(string stEditorType, ITypeNode node, int iProjectHandle, Guid owningObjectGuid, GenericVisualElem genericVisualElem, out IPropertyViewEditorFactory editorFactory, out IPropertyViewRendererFactory rendererFactory)
        {
            editorFactory = null;
            rendererFactory = null;

            // Any other editor type returns false without an error message.
            if (stEditorType.StartsWith("MultiSelectionDialog;"))
            {
                bool bSuccess = true;
                string stGuid = null;

                #region TryDetermineGuid
                if (bSuccess)
                {
                    // The text after the semicolon is wrapped in braces: "MultiSelectionDialog;X"
                    // gives "{X}". Empty text reports the no-Guid error, and text already in
                    // braces becomes doubly braced and fails to parse.
                    stGuid = stEditorType.Substring("MultiSelectionDialog;".Length);
                    bSuccess = !string.IsNullOrEmpty(stGuid);

                    if (bSuccess)
                    {
                        stGuid = string.Format("{{{0}}}", stGuid);
                    }
                    else
                    {
                        PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(Strings.MultiSelectionDialogNoGuid_Error);
                    }
                }
                #endregion

                #region CreateVisualElemFactory
                Guid typeGuid = Guid.Empty;
                if (bSuccess)
                {
                    try
                    {
                        // A malformed Guid reports the same error as a missing one.
                        typeGuid = new Guid(stGuid);
                    }
                    catch (FormatException)
                    {
                        Engine.MessageService.Error(Strings.MultiSelectionDialogNoGuid_Error);
                        bSuccess = false;
                    }
                }

                object component = null;
                if (bSuccess)
                {
                    try
                    {
                        // Only TypeNotFoundException is caught here; it becomes an error message
                        // and a false result.
                        component = ComponentManager.Singleton.CreateInstance(typeGuid);
                    }
                    catch (TypeNotFoundException)
                    {
                        bSuccess = false;
                        Engine.MessageService.Error(string.Format(Strings.MultiSelectionDialogTypeNotFound_Error, stGuid));
                    }
                }

                IObjectFactory generatedObjectFactory = null;
                if (bSuccess)
                {
                    // The component must be an IObjectFactory; its ObjectType is searched for the
                    // interface the dialog lists.
                    generatedObjectFactory = component as IObjectFactory;
                    if (generatedObjectFactory == null)
                    {
                        bSuccess = false;
                        Engine.MessageService.Error(string.Format(Strings.MultiSelectionDialogTypeNoIObjectFactory_Error, stGuid));
                    }
                }

                Icon icon = null;
                Type iObject_Impl = null;
                if (bSuccess)
                {
                    icon = generatedObjectFactory.SmallIcon;

                    Type objectType = generatedObjectFactory.ObjectType;
                    Type[] interfaces = objectType.GetInterfaces();
                    bool bFound = false;
                    int ind = 0;
                    Type iObject = typeof(PELTELOR.ElreVia.Core.Objects.IObject);
                    // Picks the first interface of the object type that derives from IObject but
                    // is not IObject itself. GetInterfaces returns interfaces in no guaranteed
                    // order, so with several such interfaces the choice is not fixed.
                    while (!bFound && ind < interfaces.Length)
                    {
                        if (iObject.IsAssignableFrom(interfaces[ind]) && !interfaces[ind].Equals(iObject))
                        {
                            bFound = true;
                            iObject_Impl = interfaces[ind];
                        }
                        else
                        {
                            ind++;
                        }
                    }
                    bSuccess = bFound;
                    if (!bSuccess)
                    {
                        Engine.MessageService.Error(string.Format(Strings.MultiSelectionDialogTypeNoIObject_Error, stGuid));
                    }
                }
                #endregion

                #region CreateTypeNode and EditorFactory
                if (bSuccess)
                {
                    string stTypeName = generatedObjectFactory.Name;
                    // The renderer draws the same small icon before the names that the editor
                    // stores.
                    editorFactory = new MultiSelectionDialogEditorFactory(iObject_Impl, icon, stTypeName, iProjectHandle, owningObjectGuid, genericVisualElem);
                    rendererFactory = new ObjectRendererFactory(icon);
                }
                #endregion

                return bSuccess;
            }

            return false;
        }
    }
}
