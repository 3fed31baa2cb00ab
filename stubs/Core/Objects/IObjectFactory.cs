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

        IObject Create(string[] stBatchArguments);

        /// <summary>Called after the object created by this factory was added to a project.</summary>
        void ObjectCreated(int nProjectHandle, Guid objectGuid);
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
