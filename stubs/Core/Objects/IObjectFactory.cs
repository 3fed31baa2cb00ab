// Part of the stand-in for the platform: a factory of objects that can be added to a project, and the
// object manager's registry of all loaded factories.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Objects
{
    public interface IObjectFactory
    {
        string Name { get; }

        string Description { get; }

        Icon SmallIcon { get; }

        Icon LargeIcon { get; }

        Guid Namespace { get; }

        Type ObjectType { get; }

        Type[] EmbeddedObjectTypes { get; }

        /// <summary>The name of a new object, before it is made unique; null for none.</summary>
        string ObjectBaseName { get; }

        /// <summary>A control for the add-object dialog that shows more settings, or null.</summary>
        Control WizardPage { get; }

        Control ObjectNameControl { get; }

        bool AcceptsParentObject(IObject parentObject);

        IObject Create();

        IObject Create(params string[] stBatchArguments);

        /// <summary>Called after the object created by this factory was added to a project.</summary>
        void ObjectCreated(int nProjectHandle, Guid objectGuid);
    }

    /// <summary>A factory whose wizard page can be turned into batch arguments and back; the object is
    /// created with Create(string[]) from those arguments.</summary>
    public interface IObjectFactory2 : IObjectFactory
    {
        string[] CreateBatchArgumentsFromWizardPage(Control wizardPage);

        void AssignBatchArgumentsToWizardPage(Control wizardPage, string[] stsArguments);

        /// <summary>Called after the object created from the batch arguments was added to a project.</summary>
        void ObjectCreated(int nProjectHandle, Guid objectGuid, string[] stsArguments);
    }

    /// <summary>A factory whose wizard page depends on the project and the parent object.</summary>
    public interface IObjectFactory3 : IObjectFactory2
    {
        /// <summary>optParentObjectGuid is Guid.Empty where the new object has no parent object.</summary>
        Control GetWizardPage(int projectHandle, Guid optParentObjectGuid);
    }

    public interface IObjectFactoryManager
    {
        IObjectFactory[] Factories { get; }

        /// <summary>The factories whose object type implements the named interface.</summary>
        IObjectFactory[] GetFactories(string stObjectItf);

        /// <summary>The factories whose object type is or derives from the type, exact ones first.</summary>
        IObjectFactory[] GetFactories(Type typeObject);

        IObjectFactory GetFactory(Guid objectFactoryGuid);
    }
}
