/*
 * Builds an editor-side description of one I/O channel parameter: its channel type, names, data
 * type and section. It also records the variable mapping of the channel and, for typed channels,
 * the mapping of each sub-element. GetVariableMapping does the per-element work and returns null
 * when nothing is mapped.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorCANbusDevice.ObjectDictionary;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorCANbusDevice
{
    public class IoChannelHelper
    {
        #region Channel Description & Mapping

        public static IIoChannelDescription ReadChannelDescription(IParameter channelparam)
        {
            IoChannelDescription desc = null;
            if (channelparam != null)
            {
                desc = new IoChannelDescription();
                desc.IOChannelType = channelparam.ChannelType;
                desc.stName = channelparam.VisibleName;
                desc.stDescription = channelparam.Description;

                // ParamType is read through IParameter10. When it is empty, the data type falls
                // back to std: plus the base type, and any exception from that fallback is
                // swallowed, leaving the data type empty.
                desc.stDataType = (channelparam as IParameter10).ParamType;

                try
                {
                    if (String.IsNullOrEmpty(desc.stDataType))
                    {
                        desc.stDataType = "std:" + channelparam.BaseType;
                    }
                }
                catch
                {
                    /*backwards compatibility*/
                }

                desc.VariableMapping = GetVariableMapping(channelparam);

                // Sub-element mappings are collected only for channels whose type isn't None. An
                // unmapped sub-element adds a null entry, so list positions follow sub-element
                // order.
                if (channelparam.HasSubElements && desc.IOChannelType != ChannelType.None)
                {
                    desc.SubVariableMapping = new List<VariableMapping>();
                    foreach (IDataElement elem in channelparam.SubElements)
                    {
                        VariableMapping var = GetVariableMapping(elem);
                        desc.SubVariableMapping.Add(var);
                    }
                }

                desc.Section = channelparam.Section;
            }

            return desc;
        }


        public static VariableMapping GetVariableMapping(IDataElement channel)
        {
            VariableMapping varMapping = null;

            // Only the first variable mapping is used, and the default variable is filled only
            // when that mapping implements IVariableMapping2.
            if (channel != null && channel.IoMapping != null && channel.IoMapping.VariableMappings != null && channel.IoMapping.VariableMappings.Count > 0)
            {
                varMapping = new VariableMapping();

                varMapping.bCreateVariable = channel.IoMapping.VariableMappings[0].CreateVariable;
                varMapping.stVariable = channel.IoMapping.VariableMappings[0].Variable;
                if (channel.IoMapping.VariableMappings[0] is IVariableMapping2)
                {
                    varMapping.stDefaultVariable = (channel.IoMapping.VariableMappings[0] as IVariableMapping2).DefaultVariable;
                }
            }

            return varMapping;
        }


        #endregion
    }
}
