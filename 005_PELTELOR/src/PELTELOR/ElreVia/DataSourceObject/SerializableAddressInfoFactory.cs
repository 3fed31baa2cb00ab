/*
 * Turns any address info into a storable SerializableAddressInfo subtype, choosing the subtype by
 * the first matching test in a fixed order. It also builds constant and size-of infos directly.
 * The one shared instance carries no state.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DataSourceObject
{
    internal class SerializableAddressInfoFactory
    {
        public static SerializableAddressInfoFactory Singleton
        {
            get
            {
                return s_instance;
            }
        }

        private static SerializableAddressInfoFactory s_instance = new SerializableAddressInfoFactory();

        /// <summary>
        /// True for every non-null info, since Create has a fallback for any kind.
        /// </summary>
        public bool CanCreate(IAddressInfo info)
        {
            return info != null;
        }

        public SerializableAddressInfo Create(IAddressInfo info)
        {
            if (info == null)
            {
                throw new System.ArgumentNullException("info");
            }
            // Constants are tested first because this class implements no more specific interface.
            // Left to the fallback, it would keep only its size and lose its value.
            if (info is SerializableConstAddressInfo)
            {
                return new SerializableConstAddressInfo(((SerializableConstAddressInfo)info).Value);
            }
            if (info is IAbsoluteAddressInfo)
            {
                return new SerializableAbsoluteAddressInfo(info);
            }
            if (info is IBitAddressInfo && Common.CompilerVersionManager.CompilerVersionToUse() >= new System.Version(3, 2, 1, 20))
            {
                IBitAddressInfo bitInfo = (IBitAddressInfo)info;
                return new SerializableAbsoluteAddressInfo((IAbsoluteAddressInfo)bitInfo.Base, (byte)bitInfo.BitOffset);
            }
            // Property addresses get their own type only on compilers from 3.4.1 on.
            if (info is IPropertyAddressInfo && CompilerVersions.GE_V34_1)
            {
                return new SerializablePropertyAddressInfo((IPropertyAddressInfo)info);
            }
            // The fallback keeps only the size.
            return new SerializableAddressInfo(info);
        }
        public SerializableAddressInfo CreateConstant(string constValue)
        {
            if (constValue == null) throw new System.ArgumentNullException("constValue");
            return new SerializableConstAddressInfo(constValue);
        }

        public SerializableAddressInfo CreateEmpty()
        {
            // The size-of info is left at the default size of 0.
            return new SerializableUseSizeofAddressInfo();
        }
    }
}
