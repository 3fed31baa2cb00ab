/*
 * Grows or shrinks the parameters in a top-level "Input" or "Output" section until the section
 * holds the requested count. The section is found by name or else created, and its parameters are
 * collected by section reference. New parameters are then appended with IDs and names built from
 * their position, or surplus ones are removed from the end of the collected list.
 */
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorModbusTCPSlave;
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditor.Util
{
    public  class IOParameterUtil
    {
        /// <summary>
        /// IDs are 1000 plus position for inputs and 2000 plus position for outputs. For example,
        /// an input section holding 3 parameters with size 5 gets IDs 1003 and 1004, named
        /// prefix+"3" and prefix+"4". With size 1, the same section loses the parameters at
        /// positions 2 and 1.
        /// </summary>
        public static void AdjustIOAssemblySize(IParameterSet2 pset, int size, ChannelType channelType, String paramType, String stParamPrefix, String paramSectionDescription)
        {
            String sectionName = channelType == ChannelType.Input ? "Input" : "Output";
            int paramIdOffset = channelType == ChannelType.Input ? 1000 : 2000;

            IParameterSection sec = FindSection(pset, sectionName);
            if (sec == null)
            {
                sec = CreateSection(pset, sectionName, paramSectionDescription);
            }
            else
            {
                // An existing section keeps its parameters but gets the localized input or output
                // description. paramSectionDescription is used only when a section is created.
                UpdateSectionDescription(sec, channelType, pset.StringTable);
            }

            List<IParameter> paramList = FindParamsBySection(pset, sec);

            int add = paramList.Count - size;

            IStringTable table = pset.StringTable;
            if (add < 0)
            {
                for (int i = 0; i < -add; i++)
                {
                    int index = paramList.Count + i;
                    IStringRef stParName = table.CreateStringRef("", "", stParamPrefix + index);
                    IStringRef stDesc = table.CreateStringRef("", "", "");
                    int id = paramIdOffset + index;
                    pset.AddParameter(id, stParName, stDesc, AccessRight.ReadWrite, AccessRight.ReadWrite, channelType, paramType, sec);
                }
            }
            else if (add > 0)
            {
                for (int i = 0; i < add; i++)
                {
                    // Removal walks the list collected before the loop, so indexes stay valid
                    // while parameters leave the set. The index check stops a negative size from
                    // reaching below position zero.
                    int index = paramList.Count - i - 1;
                    if (index >= 0)
                    {
                        IParameter par = paramList[index];
                        pset.RemoveParameter(par.Id);
                    }
                }
            }
        }
        
        private static void UpdateSectionDescription(IParameterSection section, ChannelType channelType, IStringTable stringTable)
        {
            String newDesc = channelType == ChannelType.Input ? Strings.InputsDescription : Strings.OutputsDescription;
            // The description is rewritten only when it differs and the section supports
            // IParameterSection3; otherwise it stays as it is.
            if (newDesc != null && !newDesc.Equals(section.Description))
            {
                var section3 = section as IParameterSection3;
                if (section3 != null)
                {
                    IStringRef sr = stringTable.CreateStringRef("", "", newDesc);
                    section3.SetDescription(sr);
                }
            }
        }

        private static List<IParameter> FindParamsBySection(IParameterSet2 pset, IParameterSection section)
        {
            List<IParameter> list = new List<IParameter>();
            foreach (object obj in pset)
            {
                IParameter param = obj as IParameter;
                // Sections are compared by reference, so only parameters bound to this exact
                // section object are counted.
                if (param != null && param.Section == section)
                    list.Add(param);
            }
            return list;
        }

        private static IParameterSection FindSection(IParameterSet2 pset, String stName)
        {
            if (pset != null)
            {
                IParameterSection[] sections = pset.GetTopLevelSections();
                foreach (IParameterSection section in sections)
                {
                    if (section.Name == stName)
                        return section;
                }
            }
            return null;
        }

        private static IParameterSection CreateSection(IParameterSet2 pset, String name, String description)
        {
            IParameterSection ret = null;
            if (pset != null)
            {
                var tbl = pset.StringTable;
                ret = pset.AddParameterSection(tbl.CreateStringRef("", "", name), tbl.CreateStringRef("", "", description), -1);
            }
            return ret;
        }

    }
}
