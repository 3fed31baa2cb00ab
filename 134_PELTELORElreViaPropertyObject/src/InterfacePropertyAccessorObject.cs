/*
 * Supplies the language-model text for a property accessor declared in an interface, which has an
 * interface part but no body. Implementation is fixed to null and EmbeddedObjects exposes only
 * Interface. GetLanguageModelInterfaceRaw goes from the meta object to its parent PropertyObject
 * and reads the property's compiled type. For a get accessor it builds a METHOD declaration around
 * the interface's declaration snippet; otherwise it uses the base class result.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.POUObject;

namespace PELTELOR.ElreVia.PropertyObject
{
    /// <summary>
    /// Interface accessor object for the property object.
    /// </summary>
    [TypeGuid("{28747452-a93d-4b34-8d05-d2c6018edd7d}")]
    [StorageVersion("3.3.0.0")] 
    public class InterfacePropertyAccessorObject : AbstractPropertyAccessorObject, IInterfacePropertyAccessorObject
    {
        /// <summary>
        /// An interface accessor has no implementation.
        /// </summary>
        public override IImplementationObject Implementation
        {
            get
            {
                return null;
            }
            // Assignments are discarded, so Implementation always reads back as null.
            set
            {
            }
        }

        /// <summary>
        /// An interface accessor has no implementation language element.
        /// </summary>
        public override string GetLanguageModelImplementation()
        {
            return null;
        }

        /// <summary>
        /// Gets the embedded objects of this instance.
        /// </summary>
        public override IEmbeddedObject[] EmbeddedObjects
        {
            get 
            {
                // Only the interface part is embedded, matching the null Implementation.
                IEmbeddedObject[] embObjs = new IEmbeddedObject[] 
                {
                    this.Interface
                };

                return embObjs;
            }
        }
        
        /// <summary>
        /// Type GUID of the property accessor object with interface.
        /// </summary>
        public static Guid TypeGuid
        {
            // Reads the TypeGuid attribute declared on this class; indexing [0] relies on that
            // attribute being present.
            get { return ((TypeGuidAttribute)typeof(InterfacePropertyAccessorObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; }
        }

        /// <summary>
        /// Gets the language element, that contains the declaration part of the interface.
        /// </summary>
        public override string GetLanguageModelInterfaceRaw()
        {
            // Fallback return type text, kept when the parent property yields no compiled type
            // definition.
            string strType = "INT";
            IMetaObject metaParent = null;
            string strGetterName = string.Empty;

            // With no meta object, no parent, or a parent that is not a PropertyObject, there is
            // no type to derive, and null is returned instead of declaration text.
            if (_metaObject == null)
            {
                return null;
            }
            else
            {
                if (_metaObject.ParentObjectGuid == Guid.Empty)
                {
                    return null;
                }
                metaParent = SystemInstances.ObjectMgr.GetObjectToRead(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                Debug.Assert(metaParent != null);
                PropertyObject propObject = metaParent.Object as PropertyObject;
                if (propObject == null)
                {
                    return null;
                }

                // strGetterName comes back as an out value and goes right after METHOD in the
                // generated header.
                ICompiledType typePro = propObject.GetTypeDefinition(out strGetterName);
                if (typePro != null)
                {
                    strType = typePro.ToString();
                    if (typePro.Class == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.Reference)
                    {
                        // Reference types are written from their base type, e.g. a reference whose
                        // base type prints as X becomes REFERENCE TO X.
                        strType = "REFERENCE TO " + typePro.BaseType.ToString();
                    }
                }

                // Only the get accessor gets this generated header, with {1} as its return type;
                // the set accessor reaches the base implementation below.
                if (this.IsGetAccessor)
                {
                    return string.Format
                        (
                        @"
				METHOD {3} {0} : {1}
				VAR
				END_VAR
				{2}
				",
                        this.GetLanguageModelName(), strType, ((ILanguageModelSnippetProvider)(Interface)).GetDeclarationSnippet(), strGetterName
                        );
                }
            }

            return base.GetLanguageModelInterfaceRaw();
        }
    }
}
