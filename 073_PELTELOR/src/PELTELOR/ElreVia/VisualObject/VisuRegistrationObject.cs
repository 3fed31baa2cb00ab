using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualObject.CodeGeneration;
using PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Encapsulates all properties of the visualization that are relevant for registration. Since
    /// they do not change between the GenerateInitCall or Generate PlaceholderTag calls,
    /// this object stores them and offers them as properties.
    /// This is done in order to allow an early return in the PlaceholderTag case without traversing any element
    /// that is not in the first layer.
    /// </summary>
    public class VisuRegistrationObject
    {
        private string _stPouName;
        private string _stVisuName; // name without the namespaces
        private VisualUsageType _usage;
        private Guid _gdObject;
        private string _stXmlFilename;
        private Guid _gdSearchApplication;

        private string _stInstanceName;
        /// <summary>
        /// Usage is read from the stub's VisualProperty. If the stub has no such property, usage
        /// stays Undefined.
        /// </summary>
        public VisuRegistrationObject(IVisualObjectId id, Guid gdSearchApplication)
        {
            System.Diagnostics.Debug.Assert(id != null);

            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(id.ProjectHandle, id.VisualObject);
            VisualUsageType usage = VisualUsageType.Undefined;
            VisualProperty prop = mos.GetProperty(VisualProperty.Guid) as VisualProperty;
            if (prop != null)
                usage = prop.UsageType;

            this.InitCommon(id.ProjectHandle, id.VisualObject, usage, gdSearchApplication);
        }

        /// <summary>
        /// -1 means no project handle is set, and the ProjectHandle getter asserts against it.
        /// Objects made by CreateWithOptionalMos without a stub keep -1.
        /// </summary>
        private int _nProjectHandle = -1;
        public VisuRegistrationObject(IMetaObject mo, VisualUsageType usage, Guid gdSearchApplication)
        {
            System.Diagnostics.Debug.Assert(mo != null);
            this.InitCommon(mo.ProjectHandle, mo.ObjectGuid, usage, gdSearchApplication);
        }

        private void InitCommon(int nProjectHandle, Guid gdVisuObject, VisualUsageType usage, Guid gdSearchApplication)
        {
            _usage = usage;
            _nProjectHandle = nProjectHandle;
            _gdObject = gdVisuObject;         
            _gdSearchApplication = gdSearchApplication;
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdVisuObject);
            _stVisuName = mos.Name; // Visunamen duerfen keine Namespace-Information enthalten
        }

        /// <summary>
        /// Private constructor.
        /// </summary>
        private VisuRegistrationObject()
        {
        }

        /// <summary>
        /// Creates and returns a new object of the same type as the current one.
        /// This will NOT copy/clone the mo-Object itself, nor any other properties
        /// of the current object.
        /// 
        /// ProjectHandle, ObjectGuid, and InstanceName properties will throw afterwards, 
        /// since there's no meta object info in the new object.
        /// PouName and visualization name will return stPouName respectively the name of the 
        /// given inst object if any.
        /// 
        /// All other properties like Usage XmlFileName etc. will return what is 
        /// specified here as stPouName and usage.
        /// 
        /// XmlFileName is not set within the new object - there was no access to
        /// the code registration object here.
        /// </summary>
        public static VisuRegistrationObject CreateWithOptionalMos(string stPouName, VisualUsageType usage, IMetaObjectStub mos)
        {
            System.Diagnostics.Debug.Assert(stPouName != null);
            // PouName is preset here, so the PouName getter never looks up a meta object for these
            // instances. The visualization name falls back to stPouName when mos is null.
            VisuRegistrationObject newObject = new VisuRegistrationObject();
            newObject._stPouName = stPouName;
            newObject._stVisuName = stPouName;
            newObject._usage = usage;
            if (mos != null)
            {
                // Visunamen duerfen keine Namespace-Information enthalten
                newObject._nProjectHandle = mos.ProjectHandle;
                newObject._gdObject = mos.ObjectGuid;
                newObject._stVisuName = mos.Name;
            }
            return newObject;
        }

        /// <summary>
        /// In the first constructor, this is the version of the object within the
        /// search context, in the second it's the same version the object is in.
        /// </summary>
        public int ProjectHandle
        {
            get
            {
                System.Diagnostics.Debug.Assert(_nProjectHandle != -1);
                return _nProjectHandle;
            }
        }

        /// <summary>
        /// For LocalCodegenerationData objects without an underlying visualization,
        /// this will throw.
        /// </summary>
        public Guid ObjectGuid
        {
            get
            {
                System.Diagnostics.Debug.Assert(_gdObject != Guid.Empty);
                return _gdObject;
            }
        }

        /// <summary>
        /// Code generation name of the visualization instance.
        /// </summary>
        public string InstanceName
        {
            get
            {
                // The name is computed on first access and then cached. Later reads return the
                // same string even if the compiler version check would now give a different
                // branch.
                if (_stInstanceName == null)
                {
                    if (CompilerVersions.GE_V34)
                    {
                        // The handle decides whether a library prefix is inserted. In the primary
                        // project, visu "Main" gives "inst__Main".
                        _stInstanceName = VisuInstanceNameBuilder.BuildInstanceName(_nProjectHandle, _stVisuName);
                    }
                    else
                    {                        
                        // VisuName wit dots -> must be replaced by underlines
                        _stInstanceName = "inst" + this.PouName.Replace('.', '_');
                    }
                }
                return _stInstanceName;
            }
        }

        /// <summary>
        /// Name of the POU of this visualization
        /// </summary>
        public string PouName
        {
            get
            {
                // The lookup runs only once. _gdSearchApplication is used only on the GE_V33 path.
                if (_stPouName == null)
                {
                    IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _gdObject);
                    if (CompilerVersions.GE_V33)
                    {
                        _stPouName = Common.GetVisuTypename(VisuNameUtils.GetFullVisuname(mos, _gdSearchApplication));
                    }
                    else
                    {
                        _stPouName = Common.GetVisuTypename(VisuNameUtilsBefore33.GetFullVisuname(mos));
                    }                
                }                
                return _stPouName;
            }
        }

        /// <summary>
        /// this is the usage that the visualization really has, not the usage it should have to be shown in a frame
        /// </summary>
        public VisualUsageType Usage
        {
            get
            {
                return _usage;
            }
        }

        /// <summary>
        /// Display name, i.e. last part of fully qualified name
        /// </summary>
        public string VisualizationName
        {
            get
            {
                return _stVisuName;
            }
        }

        /// <summary>
        /// This is never filled in by this class, so it stays null until assigned from outside.
        /// </summary>
        internal string XmlFileName
        {
            get
            {
                return _stXmlFilename;
            }
            set
            {
                _stXmlFilename = value;
            }
        }
    }    
}
