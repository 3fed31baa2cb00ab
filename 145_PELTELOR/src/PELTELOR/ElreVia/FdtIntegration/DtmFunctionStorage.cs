using System.Collections.Generic;
using OEMFDTContainer.Runtime.Xml;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>The DTM functions opened as editor pages, by the id (object GUID as text) of their device.</summary>
    public class DtmFunctionStorage
    {
        private readonly Dictionary<string, List<DTMFunctionElement>> _functions = new Dictionary<string, List<DTMFunctionElement>>();

        /// <summary>The functions of the device, null where none was opened.</summary>
        public List<DTMFunctionElement> GetFunctionList(string stObjectId)
        {
            List<DTMFunctionElement> list;
            return _functions.TryGetValue(stObjectId, out list) ? list : null;
        }

        /// <summary>Adds the function to the device's functions; false where a function of its id is there already.</summary>
        public bool AddFunctionToStorage(DTMFunctionElement function, string stObjectId)
        {
            List<DTMFunctionElement> list;
            if (!_functions.TryGetValue(stObjectId, out list))
            {
                list = new List<DTMFunctionElement>();
                _functions[stObjectId] = list;
            }
            foreach (DTMFunctionElement element in list)
            {
                if (element.FunctionID == function.FunctionID)
                    return false;
            }
            list.Add(function);
            return true;
        }

        public void RemoveFunctions(string stObjectId)
        {
            _functions.Remove(stObjectId);
        }
    }
}
