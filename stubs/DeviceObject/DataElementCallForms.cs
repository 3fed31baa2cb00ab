// Part of the stand-in for the platform: the forms in which the CANopen editors (part 032) call the access rights,
// names, units and ids of parameters and their elements, on the interface versions that they hold.
using System;

namespace PELTELOR.ElreVia.DeviceObject
{
    public static class DataElementCallForms
    {
        /// <summary>A parameter's own access; the stand-in keeps no access of an element of a parameter: read and write.</summary>
        public static AccessRight GetAccessRight(this IDataElement6 element, bool bOnline)
        {
            IParameter parameter = element as IParameter;
            return parameter != null ? parameter.GetAccessRight(bOnline) : AccessRight.ReadWrite;
        }

        /// <summary>The stand-in keeps no access of an element of a parameter (its parameter's access comes from the description).</summary>
        public static void SetAccessRight(this IDataElement8 element, bool bOnline, AccessRight access)
        {
        }

        public static void SetName(this IParameter3 parameter, IStringRef name)
        {
            IParameter10 parameter10 = parameter as IParameter10;
            if (parameter10 != null)
                parameter10.SetName(name);
        }

        public static void SetDescription(this IParameter3 parameter, IStringRef description)
        {
            IParameter10 parameter10 = parameter as IParameter10;
            if (parameter10 != null)
                parameter10.SetDescription(description);
        }

        /// <summary>The stand-in's parameters take their unit from the description: a unit set later is not kept.</summary>
        public static void SetUnit(this IParameter12 parameter, IStringRef unit)
        {
        }

        /// <summary>The stand-in's parameters keep the id that they were made with.</summary>
        public static void SetParameterId(this IParameter2 parameter, long lParameterId)
        {
            if (parameter.Id != lParameterId)
                throw new NotSupportedException("The stand-in's parameters keep the id that they were made with.");
        }
    }
}
