/*
 * Parses one group entry from an EDS "groups" section into a group name and a list of member
 * parameter numbers, which CIPEDSFile.GetParameterOfGroup later turns into "param" keys.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
    public class CIPParameterGroup
    {
       public string stGroupName = string.Empty;
       private UInt32 uiNoOfMembers;
       public List<UInt32> MemberList = new List<UInt32>();

 		public CIPParameterGroup()
		{
		
		}

        /// <summary>
        /// Returns true only when the name is not empty and at least one member number was read.
        /// </summary>
        public bool ParseGroupLine (string stLine)
        {
                 /*
                    0: name
                    1: nr of members
                    2.... list of member params (index) 
                   */

            string[] stParts = CIPHelper.SplitLine(stLine);

            int i = 0;

            System.Globalization.NumberStyles numbstyle = System.Globalization.NumberStyles.None;
            string stNumber;

            foreach (string st in stParts)
            {
                
                stNumber = st.Trim().ToLowerInvariant();
                if (stNumber.StartsWith("0x"))
                {
                    numbstyle = System.Globalization.NumberStyles.HexNumber;
                    stNumber = stNumber.Replace("0x", "");

                }
                else
                {
                    numbstyle = System.Globalization.NumberStyles.Integer;
                }

                // The first field is the name with its quotes removed, the second is the member
                // count, and every later field is a member. The member list is built from the
                // listed fields, whatever the count says. For example, the fields "Setup"
                // (quoted), 2, 1 and 0x0A give members 1 and 10.
                switch (i)
                {
                    case 0: 
                        stGroupName = st.Replace ("\"","");
                        if (string.IsNullOrEmpty (stGroupName))
                        {
                            return false;
                        }
                        break;
                    case 1: 
                        UInt32.TryParse(stNumber, numbstyle, null, out uiNoOfMembers);
                        break;
                    case 2:
                       
                        UInt32 u = 0; 
                        // Member fields that fail to parse, or repeat an earlier number, are
                        // skipped.
                        if (UInt32.TryParse(stNumber, numbstyle, null, out u))
                        {
                            if (!MemberList.Contains(u))
                            {
                                MemberList.Add(u);
                            }
                        }
                        break;
              
                }
                // The index stops at 2, so every field after the second is treated as a member.
                if (i != 2) i++;
            }
            return this.MemberList.Count > 0;
        }
    }
}
