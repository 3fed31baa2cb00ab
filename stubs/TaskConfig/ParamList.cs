// Part of the stand-in for the platform: the task parameters that a target describes (TaskConfig), as
// the task configuration reads them from the target settings: a list and the kinds of parameter.
using System.Collections;

namespace PELTELOR.ElreVia.TaskConfig
{
    public class ParamList : CollectionBase, IParamList
    {
        public int Add(IParameterBase param)
        {
            return List.Add(param);
        }

        public IParameterBase FindParameter(string stName)
        {
            foreach (IParameterBase param in List)
                if (param.Name == stName)
                    return param;
            return null;
        }

        public IParameterBase this[int nIndex]
        {
            get { return (IParameterBase)List[nIndex]; }
        }
    }

    public abstract class ParamConfig : IParameterBase
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public int XMLId { get; set; }
    }

    public class BoolParamConfig : ParamConfig
    {
        public bool Default { get; set; }
    }

    public class TextParamConfig : ParamConfig
    {
        public string Default { get; set; }
    }

    /// <summary>A choice among texts; Default is the index of the default choice.</summary>
    public class ChoiceParamConfig : ParamConfig
    {
        public int Default { get; set; }

        public string[] ChoiceValues;
    }
}
