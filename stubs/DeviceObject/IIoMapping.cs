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
        string Variable { get; }

        /// <summary>The variable is created for the mapping (else an existing one is mapped).</summary>
        bool CreateVariable { get; }
    }

    public interface IVariableMappingCollection : System.Collections.IEnumerable
    {
        int Count { get; }

        IVariableMapping this[int nIndex] { get; }

        IVariableMapping AddMapping(string stVariable, bool bCreateVariable);
    }
}
