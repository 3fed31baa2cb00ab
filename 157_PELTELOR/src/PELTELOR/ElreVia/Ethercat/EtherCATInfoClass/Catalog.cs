using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorEthercat;
using System.Xml;
using System.Xml.Serialization;
using PELTELOR.ElreVia.Core.Objects;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml.XPath;

namespace PELTELOR.ElreVia.Ethercat.EtherCATInfoClass
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class EtherCATDict
    {
        private DictionaryType dictionaryField;
        private string versionField;

        public DictionaryType Dictionary
        {
            get
            {
                return this.dictionaryField;
            }
            set
            {
                this.dictionaryField = value;
            }
        }
 
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

	[TypeGuid("{7FB31D74-8A17-418b-AC95-31C260F03044}")]
	public class EL6900LogicalDeviceFactory : IDeviceCatalogueFactory
	{
		public bool Match(IMetaObjectStub mos, IDeviceDescription devdesc, IRepositorySource source, out bool bDoNotShowDevice)
		{
            bDoNotShowDevice = false;

		    if (mos != null)
            {
				if (typeof(ILogicalObject).IsAssignableFrom(mos.ObjectType))
                {
					Core.Objects.IMetaObject master = ETCNotification.GetMaster(mos.ProjectHandle, mos.ObjectGuid);
					if (master != null)
                    {
                        if (!devdesc.DeviceIdentification.Id.ToLowerInvariant().Contains("twinsafe")
                            && !devdesc.DeviceIdentification.Id.ToLowerInvariant().Contains("fsoe"))
                        {
                            bDoNotShowDevice = true;
                        }
                        return true;
					}
				}
			}

			return false;
		}
	}
}
