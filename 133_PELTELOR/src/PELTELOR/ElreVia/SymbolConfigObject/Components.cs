/*
 * Registers the symbol configuration object type with the object framework. The factory supplies
 * its name, description and icons from embedded resources, creates the object and decides which
 * parents may hold it. Each read of WizardPage builds a new wizard page, and ObjectNameControl
 * reads the name box from the last page built, so WizardPage must be read first. Strings resolves
 * text and icons through the engine's resource manager, keyed by its own type.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using System.Drawing;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    #region object

    [TypeGuid("{BCD53C37-9588-42a6-9D92-7D9189AC9595}")] // unique type guid of the object itself

    public class SymbolConfigObjectFactory : IObjectFactory
    {
        #region IObjectFactory Members
        public static readonly string OBJECT_BASENAME = "Symbols";
        /// <summary>
        /// Holds the most recently built wizard page and stays null until WizardPage is read.
        /// </summary>
        Control confWizard;

        public void ObjectCreated(int i, Guid guid)
        {
        }

        public Type ObjectType
        {
            get { return typeof(SymbolConfigObject); }
        }

        public string Name
        {
            get { return Strings.GetString("SymbolConfig.Object.Name"); }
        }

        public string Description
        {
            get { return Strings.GetString("SymbolConfig.Object.Description"); }
        }

        public Type[] EmbeddedObjectTypes
        {
            get { return null; }
        }

        public Icon SmallIcon
        {
            get { return Strings.GetIcon("SymbolConfigSmall.ico"); }
        }

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public string ObjectBaseName
        {
            get { return OBJECT_BASENAME; }
        }

        public Control WizardPage
        {
            get
            {
                // Each read replaces the previous page, so ObjectNameControl always refers to the
                // newest one.
                confWizard = new SymbolConfigObjectWizard();
                return confWizard;
            }
        }

        public Control ObjectNameControl
        {
            // Throws a NullReferenceException if WizardPage has not been read yet, because
            // confWizard is still null then.
            get { return ((SymbolConfigObjectWizard)confWizard).NameControl; }
        }

        public Guid Namespace
        {
            get { return System.Guid.Empty; }
        }

        /// <summary>
        /// Rejects null and any parent that is not an application object. For each sub-object guid,
        /// the stub is fetched by project handle and checked by type, so a parent with no
        /// sub-objects is accepted.
        /// </summary>
        public bool AcceptsParentObject(IObject parent)
        {
            if (parent == null)
                return false;

            if (!typeof(IApplicationObject).IsAssignableFrom(parent.GetType()))
                return false;

            // only one Symbol object allowed
            Guid[] guids = parent.MetaObject.SubObjectGuids;
            foreach (Guid guid in guids)
            {
                IMetaObjectStub metaSub = SystemInstances.ObjectMgr.GetMetaObjectStub(parent.MetaObject.ProjectHandle, guid);
                if (typeof(SymbolConfigObject).IsAssignableFrom(metaSub.ObjectType))
                    return false;
             }
             return true;
        }

        /// <summary>
        /// The batch arguments are ignored, and both overloads return a new object.
        /// </summary>
        public IObject Create(string[] stBatchArguments)
        {
            return new SymbolConfigObject();
        }

        public IObject Create()
        {
            return this.Create(null);
        }

        #endregion
    }

    #endregion

    #region Strings Resource

    internal abstract class Strings
    {
        public static string GetString(string id)
        {
            return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), id);
        }

        public static Icon GetIcon(string id)
        {
            // Icon ids get the resources namespace as a prefix. For example,
            // "SymbolConfigSmall.ico" becomes
            // "PELTELOR.ElreVia.SymbolConfigObject.Resources.SymbolConfigSmall.ico".
            return SystemInstances.Engine.ResourceManager.GetIcon(typeof(Strings), "PELTELOR.ElreVia.SymbolConfigObject.Resources." + id);
        }


    }

    #endregion
}
