/*
 * Object property that remembers the timestamp a source object had when it was copied, so a later
 * check can tell whether the source has changed since. The timestamp is serialized and is not
 * duplicated.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using System.Diagnostics;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    [TypeGuid("{96336D10-DCF4-41a9-A194-92E1ABD5C310}")]
    [StorageVersion("3.4.3.0")]
    public class HMICopiedObjectProperty : GenericObject2, IObjectProperty
    {
        public static Guid TypeGuid
        {
            get { return (typeof(HMICopiedObjectProperty).GetCustomAttributes(typeof(TypeGuidAttribute), false)[0] as TypeGuidAttribute).Guid; }
        }

        public HMICopiedObjectProperty()
        {
        }
        /// <summary>
        /// Meta objects that do not implement IMetaObject3 leave the stored timestamp at 0.
        /// </summary>
        public HMICopiedObjectProperty(IMetaObject mo)
        {
            Debug.Assert(null != mo, "mo != null");
            IMetaObject3 mo3 = mo as IMetaObject3;
            if (null != mo3)
            {
                _lSrcTimeStamp = mo3.TimeStamp;
            }
        }
        /// <summary>
        /// True only when the stub implements IMetaObjectStub2 and its timestamp equals the stored
        /// one. For example, with 100 stored, a stub at 100 gives true, while a stub at 101 or a
        /// stub without that interface gives false.
        /// </summary>
        public bool IsUpToDate(IMetaObjectStub mosToCompareWith)
        {
            Debug.Assert(null != mosToCompareWith, "mos != null");
            IMetaObjectStub2 mos2 = mosToCompareWith as IMetaObjectStub2;
            return null != mos2 && mos2.TimeStamp == _lSrcTimeStamp;
        }

        [StorageVersion("3.4.3.0")]
        [DefaultSerialization("SrcTimeStamp")]
        [DefaultDuplication(DuplicationMethod.None)]
        Int64 _lSrcTimeStamp;

        public Int64 SrcTimeStamp
        {
            get { return _lSrcTimeStamp; }
            set { _lSrcTimeStamp = value; }
        }
    }
}
