using System;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisuGenerated;

namespace PELTELOR.ElreVia.VisuGenerated.VisualElement.TypeNode
{
    /// <summary>
    /// Delegate class used by the InstancePathTypeNodeCollector to
    /// manipulate arrays containing dynamic array data.
    /// </summary>
    [TypeGuid("{E8C08507-531D-4659-96E6-BB46C8E8AD81}")]
    sealed class DynamicArrayProcessor : IDynamicArrayProcessorDelegate
    {
        private IVisualisationFactoryCreateArguments _createArguments;

        internal static DynamicArrayProcessor CreateInstance(IVisualisationFactoryCreateArguments createArguments)
        {
            DynamicArrayProcessor p = new DynamicArrayProcessor();
            p.Initialize(createArguments);
            return p;
        }

        /// <summary>
        /// Initializes the class. Sets anything that must be intialized (e.g. called constructors of refered classes)
        /// </summary>
        /// <param name="createArguments"></param>
        public void Initialize(IVisualisationFactoryCreateArguments createArguments)
        {
            _createArguments=createArguments;
        }

        /// <summary>
        /// Creates a dynamic array.
        /// </summary>
        /// <param name="stTypeName"></param>
        /// <param name="iChildCount"></param>
        /// <returns></returns>
        public object CreateArray(String stTypeName, Int32 iChildCount)
        {
            // The factory result must be object[]. A value type array makes the cast throw,
            // matching the object[] check in DynamicArrayNodeHandled.
            return (object[])_createArguments.AssemblyObjectFactory.CreateArray(stTypeName, iChildCount, _createArguments.GlobalContext);
        }

        /// <summary>
        /// Instantiades an element of given type.
        /// The object may be stored in the given array.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="iIndex"></param>
        /// <param name="stTypeName"></param>
        /// <returns>The created element.</returns>
        public object CreateArrayElement(object array, int iIndex, string stTypeName)
        {
            // Created by type name in the global context and stored at iIndex before being
            // returned. array must be an object[] with iIndex in range.
            IGenericSetterProvider arrayChildElement = _createArguments.AssemblyObjectFactory.CreateInstance(stTypeName, _createArguments.GlobalContext);
            //store the objects in the array provided for visualisation in intermediate storage function
            object[] objs = (object[])array;
            objs[iIndex] = arrayChildElement;
            return arrayChildElement;
        }

        /// <summary>
        /// Initializes the given element with the given key and value.
        /// </summary>
        /// <param name="arrayElement"></param>
        /// <param name="stKey"></param>
        /// <param name="value"></param>
        public void InitializeArrayElement(object arrayElement, string stKey, object value)
        {
            IGenericSetterProvider intermediateArrayChildElementStorage=arrayElement as IGenericSetterProvider;
            // Elements without IGenericSetterProvider are skipped, and the value is dropped.
            if(intermediateArrayChildElementStorage!=null)
            {
                intermediateArrayChildElementStorage.SetValueGeneric(stKey, value);
            }
        }

        /// <summary>
        /// Called at the end of the processing of a dynamic array.
        /// </summary>
        /// <param name="array">The previously created array.</param>
        public void Finished(object array)
        {
        }
    }
}
