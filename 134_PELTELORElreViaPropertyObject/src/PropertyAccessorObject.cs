/*
 * Represents a property get or set accessor that carries both an interface part and an
 * implementation body. Assigning Implementation stores the object and then calls
 * UpdateImplementation, and EmbeddedObjects returns Interface and Implementation together.
 * GetLanguageModelImplementation finds the parent PropertyObject through the object manager and
 * takes the implementation snippet. It wraps that snippet in implicit code: the getter appends an
 * assignment from the property name to the accessor name, and the setter prepends only a
 * watch-variable copy when there is one.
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
    /// Accessor object (used by get and setter) for the property object.
    /// </summary>
    [TypeGuid("{792f2eb6-721e-4e64-ba20-bc98351056db}")]
    [StorageVersion("3.3.0.0")] 
    public class PropertyAccessorObject : AbstractPropertyAccessorObject, IPropertyAccessorObject
    {
        /// <summary>
        /// Gets or sets the implementation.
        /// </summary>
        /// <value>The implementation.</value>
        [DefaultDuplication(DuplicationMethod.Reference), StorageVersion("3.3.0.0"), DefaultSerialization("Implementation")]
        public override IImplementationObject Implementation
        {
            get
            {
                return _implementation;
            }
            set
            {
                // The field is stored before UpdateImplementation runs so that call sees the new
                // value.
                _implementation = value;
                this.UpdateImplementation();
            }
        }

        /// <summary>
        /// Gets the embedded objects of this instance.
        /// </summary>
        public override IEmbeddedObject[] EmbeddedObjects
        {
            get 
            {
                IEmbeddedObject[] embObjs = new IEmbeddedObject[] 
                {
                    this.Interface, this.Implementation
                };

                return embObjs;
            }
        }
        
        /// <summary>
        /// Type GUID of the property accessor object.
        /// </summary>
        public static Guid TypeGuid
        {
            // Reads the TypeGuid attribute declared on this class; indexing [0] relies on that
            // attribute being present.
            get { return ((TypeGuidAttribute)typeof(PropertyAccessorObject).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid; }
        }

        private IImplementationObject _implementation;

        /// <summary>
        /// Gets the raw declared language elements.
        /// </summary>
        public override string GetLanguageModelImplementation()
        {
            string strType = "INT";
            IMetaObject metaParent = null;
            PropertyObject propObject = null;
            string strVariable = string.Empty;
            bool bCycleUpdate = false;

            // Returns null unless a meta object exists whose parent is a PropertyObject;
            // metaParent.Name is used below as the property name in the generated statements.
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
                propObject = metaParent.Object as PropertyObject;
                if (propObject == null)
                {
                    return null;
                }
                
            }

            string strImpl = ((ILanguageModelSnippetProvider)Implementation).GetImplementationSnippet();
            string strProperty = null;
            // A non-null watch variable yields a copy statement, e.g. watch variable W and
            // property P give "W := P;" followed by CRLF.
            string strWatchVariable = propObject.GetWatchVariable(out bCycleUpdate);
            string strPreAssignment = string.Empty;
            if (strWatchVariable != null)
            {
                strPreAssignment += strWatchVariable + " := " + metaParent.Name + ";\r\n";
            }

            string strGetterName;
            if (this.IsGetAccessor)
            {
                strImpl += "{implicit on}\r\n";
                if (Common.CompilerVersionManager.CompilerVersionToUse() >= new Version(3, 4, 1, 0))
                {
                    strImpl += "{returnlabelposition}\r\n";
                }

                strImpl += strPreAssignment;
                ICompiledType typePro = propObject.GetTypeDefinition(out strGetterName);
                // Reference-typed properties are bound with REF= instead of copied with :=, e.g.
                // accessor G and property P give "G REF= P" rather than "G := P".
                if (typePro != null && typePro.Class == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.Reference)
                {
                    strImpl += this.GetLanguageModelName() + " REF= " + metaParent.Name;
                }
                else
                {
                    strImpl += this.GetLanguageModelName() + " := " + metaParent.Name;
                }
                strImpl += ";\r\n{implicit off}\r\n";
            }
            else
            {
                // The setter adds a block only when there is a watch variable. It is inserted at
                // index 0, so the watch copy runs before the user's implementation, while the
                // getter's block comes after it.
                if (strWatchVariable != null)
                {
                    strProperty = "{implicit on}\r\n";
                    strProperty += strPreAssignment;
                    strProperty += "{implicit off}\r\n";
                    strImpl = strImpl.Insert(0, strProperty);
                }
            }
            return strImpl;
        }
    }
}
