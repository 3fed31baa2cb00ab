// Part of the stand-in for the platform: the I/O mapping of a device parameter or of an element of it
// (its IEC address, automatic or fixed, and the variables mapped to it).
namespace PELTELOR.ElreVia.DeviceObject
{
    public interface IIoMapping
    {
        bool AutomaticIecAddress { get; set; }

        string IecAddress { get; set; }

        IVariableMappingCollection VariableMappings { get; }
    }

    public interface IVariableMapping
    {
        string Variable { get; set; }

        /// <summary>The variable is created for the mapping (else an existing one is mapped).</summary>
        bool CreateVariable { get; set; }
    }

    public interface IVariableMapping2 : IVariableMapping
    {
        /// <summary>The variable that the mapping shows where none is mapped.</summary>
        string DefaultVariable { get; set; }
    }

    public interface IVariableMappingCollection : System.Collections.IEnumerable
    {
        int Count { get; }

        IVariableMapping this[int nIndex] { get; }

        IVariableMapping AddMapping(string stVariable, bool bCreateVariable);

        /// <summary>The mapping of the id (the stand-in's mappings have their place in the list as id), null for none.</summary>
        IVariableMapping GetById(long lId);

        void RemoveAt(int nIndex);
    }
}
