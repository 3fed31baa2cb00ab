/*
 * Finds the GVL editor that currently holds focus and answers questions about the object it shows,
 * for the command classes to use in their Enabled, IsVisible and ExecuteBatch logic. Every member
 * starts from FocusedGVLEditor, so results follow the current focus and are worked out again on
 * each call; nothing is cached. IsPersistentObjectEdited and GetPersistentObjectEditedToModify
 * test the object type through its stub. ExtendedPersistent loads the object for reading and asks
 * it directly.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;


namespace PELTELOR.ElreVia.GVLEditor
{
    abstract class Common
    {
        public static GVLEditor FocusedGVLEditor
        {
            get
            {
                // determine focused editor
                System.Windows.Forms.Control[] focusedControls = UIHelper.GetFocusedControls();
                // Walks the focused controls in the order UIHelper returns them and yields the
                // first GVL editor. Returns null when nothing is focused or when no focused
                // control is an editor.
                if (focusedControls != null)
                {
                    foreach (System.Windows.Forms.Control fc in focusedControls)
                    {
                        if (fc is GVLEditor)
                            return fc as GVLEditor;
                    }
                }
                return null;
            }
        }

        public static bool IsPersistentObjectEdited
        {
            get
            {
                GVLEditor gvlEditor = FocusedGVLEditor;
                if (gvlEditor == null)
                    return false; // No view is focused

                // Only the stub is fetched, so the type check works from ObjectType without
                // loading the object itself.
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(gvlEditor.ProjectHandle, gvlEditor.ObjectGuid);
                if (mos != null && typeof(IPersistentGVLObject).IsAssignableFrom(mos.ObjectType))
                    return true;

                return false;
            }
        }

        public static bool ExtendedPersistent
        {
            get
            {
                GVLEditor gvlEditor = FocusedGVLEditor;
                if (gvlEditor == null)
                    return false; // No view is focused

                IMetaObject placeholder = gvlEditor.GetObjectToRead();
                if (placeholder == null)
                    return false;

                // An object that does not implement IPersistentGVLObject2 reports false here,
                // whatever its other interfaces.
                if (placeholder.Object is IPersistentGVLObject2)
                {
                    IPersistentGVLObject2 gvl = placeholder.Object as IPersistentGVLObject2;
                    if (gvl.ExtendedPersistent())
                        return true;

                    return false;
                }
                else
                    return false;
            }
        }

        public static IMetaObject GetPersistentObjectEditedToModify()
        {
            // Any exception raised while finding the editor or getting the object to modify is
            // swallowed and reported as null. That is the same result as having no focused
            // persistent editor.
            try
            {
                GVLEditor gvlEditor = FocusedGVLEditor;
                if (gvlEditor == null)
                    return null; // No view is focused

                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(gvlEditor.ProjectHandle, gvlEditor.ObjectGuid);
                if (mos != null && typeof(IPersistentGVLObject).IsAssignableFrom(mos.ObjectType))
                    return gvlEditor.GetObjectToModify();

                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
