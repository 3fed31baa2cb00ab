// Part of the stand-in for the platform: the base class of a device category of one device type
// number. Its name and description are the strings "<Type>_Name" and "<Type>_Desc" (<Type>: the class
// name without "Category") of the Strings resources in the namespace and assembly of the derived class.
using System;
using System.Drawing;
using System.Resources;

namespace PELTELOR.ElreVia.DeviceObject
{
    public abstract class AbstractDeviceCategory : IDeviceCategory
    {
        private readonly int _nCategory;

        protected AbstractDeviceCategory(int nCategory)
        {
            _nCategory = nCategory;
        }

        public virtual Guid ParentDeviceCategory
        {
            get { return Guid.Empty; }
        }

        public virtual string Name
        {
            get { return GetString("_Name"); }
        }

        public virtual string Description
        {
            get { return GetString("_Desc"); }
        }

        public virtual Icon SmallIcon
        {
            get { return null; }
        }

        public virtual Icon LargeIcon
        {
            get { return null; }
        }

        public int Category
        {
            get { return _nCategory; }
        }

        private string GetString(string stSuffix)
        {
            Type type = GetType();
            string stKey = type.Name.EndsWith("Category") ? type.Name.Substring(0, type.Name.Length - "Category".Length) : type.Name;
            try
            {
                return new ResourceManager(type.Namespace + ".Strings", type.Assembly).GetString(stKey + stSuffix);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }
    }
}
