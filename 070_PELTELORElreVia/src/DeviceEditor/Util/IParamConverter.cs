using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
    /// <summary>
    /// read returns the same kinds of object, such as string, bool or byte[], that save expects for
    /// that parameter.
    /// </summary>
    public interface IParamConverter
    {
        /**
         *  @param pValue has to be a object of the same type as the parameter (e.g. string, bool, byte[])
         *  
         *  Formats the passed @param pValue to a string and writes it to the given @param param.
         */
        void save(IParameter param, object pValue);
    
        /**
         *  @return Parameter value in appropriate type (e.g. string, bool, byte[])
         *  
         *  Reads the given @param param and converts its value to the displayable type.
         */
        object read(IParameter param);
    }
}
