// Part of the stand-in for the platform: the parameters of tasks that a target describes (TaskConfig):
// their descriptions (IParamList) and the values that a task gives them (IParamInstanceList).
using System.Collections;

namespace PELTELOR.ElreVia.TaskConfig
{
    public interface IParameterBase
    {
        string Name { get; set; }

        string Description { get; set; }

        /// <summary>The id that the target's description gives the parameter (-1: none).</summary>
        int XMLId { get; set; }
    }

    /// <summary>The parameters that a target describes.</summary>
    public interface IParamList : ICollection
    {
        int Add(IParameterBase param);

        /// <summary>The parameter of the name, null where there is none.</summary>
        IParameterBase FindParameter(string stName);

        IParameterBase this[int nIndex] { get; }
    }

    /// <summary>The value that a task gives a parameter.</summary>
    public interface IParamInstance : IParameterBase
    {
        string Value { get; set; }

        long Id { get; set; }
    }

    public interface IParamInstanceList : ICollection
    {
        int Add(IParamInstance parameter);

        IParamInstance AddNewParameter();

        void Insert(int nIndex, IParamInstance parameter);

        void Remove(IParamInstance parameter);

        IParamInstance this[int nIndex] { get; set; }

        IParameterBase FindParameter(string name);

        IParamInstanceList ShallowCopy();
    }
}
