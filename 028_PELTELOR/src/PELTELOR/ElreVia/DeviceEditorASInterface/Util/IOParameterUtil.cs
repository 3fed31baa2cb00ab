/*
 * Grows or shrinks the parameters of an analog input or output section of a parameter set to a
 * requested count. AdjustIOAssemblySize finds the top-level section by its fixed name, creating it
 * if absent, and collects the parameters that belong to it. It then appends new parameters, or
 * removes them from the end of that list, until the count matches.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorASInterface;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Util
{
   public class IOParameterUtil
   {
      /// <summary>
      /// Adjust the Assembly size by creating/removing paramters of given type
      /// </summary>
      /// <param name="pset"></param>
      /// <param name="nParamIDOffset">Map from IO index to Param id: Index 0 &lt;-&gt; nParamIDOffset</param>
      /// <param name="size"></param>
      /// <param name="channelType">Analog Input/Analog Output</param>
      /// <param name="paramType"></param>
      /// <param name="stParamPrefix"></param>
      public static void AdjustIOAssemblySize(IParameterSet2 pset, long nParamIDOffset, int size, ChannelType channelType, string paramType, string stParamPrefix)
      {
         // Any channel type other than AnalogInput maps to the "Analog Output" section.
         string name = channelType == ChannelType.AnalogInput ? "Analog Input" : "Analog Output";
         IParameterSection section = FindSection(pset, name);
         if (section == null)
         {
            section = CreateSection(pset, name, "");
         }

         List<IParameter> paramsInSection = FindParamsBySection(pset, section);
         // Example: 2 parameters and size 5 give diff -3, so indices 2, 3 and 4 are added with IDs
         // nParamIDOffset+2 to nParamIDOffset+4, each named stParamPrefix plus its index. 5
         // parameters and size 2 give diff 3, so list positions 4, 3 and 2 are removed.
         int diff = paramsInSection.Count - size;

         IStringTable st = pset.StringTable;

         if (diff < 0)
         {
            for (int i=0; i < -diff; i++)
            {
               int indexInGSD = paramsInSection.Count + i;
               IStringRef name2 = st.CreateStringRef("", "", stParamPrefix + indexInGSD);
               IStringRef description2 = st.CreateStringRef("", "", "");
               long paramid = nParamIDOffset + indexInGSD;
               pset.AddParameter(paramid, name2, description2, AccessRight.ReadWrite, AccessRight.ReadWrite, channelType, paramType, section);
            }
         }
         else if (diff > 0)
         {
            for (int i = 0; i < diff; i++)
            {
               int indexInGSD = paramsInSection.Count-i-1;
               // ignore negative indizes
               if(indexInGSD < 0)
                  continue;
               IParameter param = paramsInSection[indexInGSD];
               pset.RemoveParameter(param.Id);
            }
         }
      }

      /// <summary>
      /// Walks the whole set and keeps the parameters whose Section is the same reference as the
      /// given section, in enumeration order. That order decides which parameters
      /// AdjustIOAssemblySize removes.
      /// </summary>
      private static List<IParameter> FindParamsBySection(IParameterSet2 pset, IParameterSection section)
      {
         List<IParameter> paramList = new List<IParameter>();
         foreach (object obj in pset)
         {
            IParameter param = obj as IParameter;
            if (param != null && param.Section == section)
            {
               paramList.Add(param);
            }
         }
         return paramList;
      }

      /// <summary>
      /// Searches only top-level sections and returns the first one whose name matches; a null set
      /// yields null.
      /// </summary>
      private static IParameterSection FindSection(IParameterSet2 pset, string stName)
      {
         if (pset != null)
         {
            IParameterSection[] sections = pset.GetTopLevelSections();
            foreach (IParameterSection section in sections)
            {
               if (section.Name == stName)
               {
                  return section;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Returns null for a null set; otherwise adds a section whose name and description are
      /// created through the set's string table.
      /// </summary>
      private static IParameterSection CreateSection(IParameterSet2 pset, string name, string description)
      {
         IParameterSection sec = null;
         if (pset != null)
         {
            IStringTable table = pset.StringTable;
            sec = pset.AddParameterSection(table.CreateStringRef("", "", name), table.CreateStringRef("", "", description), -1);
         }
         return sec;
      }
   }
}
