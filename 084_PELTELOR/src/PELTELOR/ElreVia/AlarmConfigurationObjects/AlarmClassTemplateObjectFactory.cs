using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using System.Drawing;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    /// <summary>
    /// The type GUID identifies this factory; changing it makes it a different factory type.
    /// </summary>
    [TypeGuid("{BC64F040-8EF0-4ECF-87C3-C136B2A2F637}")]
    sealed class AlarmClassTemplateObjectFactory : AlarmConfigurationTemplateObjectFactory, IObjectFactory
    {
        /// <summary>
        /// The namespace is needed, to obtain a unique register name, and to avoid 
        /// double entries in the library manager.
        /// It will be constituted in the object class as well, since it is used computed in
        /// copy/paste operations, when creating an object based on a factory is not desired.
        /// </summary>
        public Guid Namespace => Guids.ALARM_CLASS_TEMPLATE_NAMESPACE;
        /// <summary>
        /// Namespace above uses the same constant as AlarmClassTemplateObject.Namespace. Both must
        /// stay equal because copy/paste takes the namespace from the object, not from the factory.
        /// </summary>
        public string Name => Strings.AlarmClassTemplateObjectName;
        public string Description => Strings.AlarmClassTemplateObjectDescription;
        /// <summary>
        /// The resource name must match the embedded icon resource exactly.
        /// </summary>
        public override Icon SmallIcon =>
                //Code for returning a 16*16 icon
                SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.AlarmConfigurationObjects.Resources.AlarmClassTemplateSmall.ico");
        /// <summary>
        /// This string value is used to set the MetaObjectStub default name. The index is used in addition.
        /// </summary>
        public string ObjectBaseName => "AlarmClassTemplate";
        #region IObjectFactory Members

        /// <summary>
        /// Create method returns a AlarmClassTemplateObject instance.
        /// </summary>
        public override IObject Create() => new AlarmClassTemplateObject();
        /// <summary>
        /// Reveals the associated object type of type AlarmClassTemplateObject.
        /// </summary>
        public Type ObjectType => typeof(AlarmClassTemplateObject);

        /// <summary>
        /// Returns true, if this object accepts the object 'example' as a parent object.
        /// The AlarmClassTemplateObject requires no parameter and no parent at all, because it is
        /// positioned on top of the alarm management configuration.
        /// </summary>
        /// <param name="parentObject">pareint object</param>
        /// <returns>true if parent object has been accepted</returns>
        public override bool AcceptsParentObject(IObject parentObject) => null == parentObject;

        #endregion
    }
}
