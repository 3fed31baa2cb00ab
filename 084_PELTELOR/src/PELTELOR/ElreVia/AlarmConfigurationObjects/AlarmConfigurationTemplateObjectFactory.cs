/*
 * Decides whether template object factories show their creation wizard page. The WizardPage getter
 * lists the library managers of the primary project, takes the first one without a parent object
 * as the root, and scans its items for one named "#AC_ModuleBase". Only when that item exists does
 * it return the base class's wizard page. Otherwise it returns null, which the base class
 * documents as creating the object directly without a wizard.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    abstract class AlarmConfigurationTemplateObjectFactory : AlarmConfigurationChildObjectFactory
    {
        /// <summary>
        /// see <see cref="AlarmConfigurationChildObjectFactory.WizardPage"/>
        /// </summary>
        public override System.Windows.Forms.Control WizardPage
        {
            get
            {
                // The handle is read on each access, so the result follows whichever project is
                // primary at that moment.
                int iProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                bool isModuleBasePresent = false;

                // Find the root lib man object
                List<IObject> libraryManagers = AlarmCommon.ObjectManagerUtilities.GetAllObjects(iProjectHandle, typeof(ILibManObject), Guid.Empty);
                ILibManObject rootLibraryManager = null;

                if ( libraryManagers != null )
                {
                    foreach( IObject currentLibraryManager in libraryManagers )
                    {
                        Guid guidParentObject = currentLibraryManager.MetaObject.ParentObjectGuid;
                        // A manager with an empty parent GUID counts as the root; the first such
                        // match ends the search.
                        if( guidParentObject.Equals(Guid.Empty) )
                        {
                            rootLibraryManager = (ILibManObject)currentLibraryManager;
                            break;
                        }
                    }
                }

                // Check wether the library #AC_ModuleBase exists in the root library manager
                if (null != rootLibraryManager)
                {
                    int iItemCount = rootLibraryManager.Count;
                    // The scan stops once the item is found. A null list or a missing root leaves
                    // the flag false, which hides the wizard.
                    for (int iItemIndex = 0; iItemIndex < iItemCount && !isModuleBasePresent; ++iItemIndex)
                    {
                        ILibManItem currentLibraryItem = rootLibraryManager[iItemIndex];
                        if ("#AC_ModuleBase".Equals(currentLibraryItem.Name))
                        {
                            isModuleBasePresent = true;
                        }
                    }
                }

                return isModuleBasePresent ? base.WizardPage : null;
            }
        }

    }
}
