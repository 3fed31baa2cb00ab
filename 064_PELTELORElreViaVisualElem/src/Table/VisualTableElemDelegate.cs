#region Using Directives

using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.VisualElem.Table.ComplexPropertyChangeListener;
using PELTELOR.ElreVia.VisualElem.Table.Merge;

#endregion

namespace PELTELOR.ElreVia.VisualElem.Table
{

    /// <summary>
    /// VisualElem delegate for additional input nodes and serialization 
    /// </summary>
    [TypeGuid("{BC2A4FA5-14BB-4918-8204-CD9A59198925}")]
    public sealed class VisualTableElemDelegate : IVisualElemDelegate, IVisualElemDelegateNotifySubElements
    {

        #region Fields

        // some constants..
        private static readonly Hashtable IDS_TO_COPY;
        /// <summary>
        /// Only columns 0 to 99 get ids in IDS_TO_COPY, so BeforeGetSubElements copies no texts for
        /// a column with a higher index.
        /// </summary>
        private static readonly int MAX_COUNT_COLUMNS = 100;
        /// <summary>
        /// {0} takes the column index, so column 3 gives
        /// "Columns.Column.[3].Template.m_StaticTexts.pstText"; each formatted path becomes one key
        /// of IDS_TO_COPY.
        /// </summary>
        private static readonly String[] PATHS_TO_COPY = {
                                                             // texts
                                                             "Columns.Column.[{0}].Template.m_pTextChanges..pVarText",
                                                             // statics
                                                             "Columns.Column.[{0}].Template.m_StaticTexts.pstText"
                                                         };
        /// <summary>
        /// Compared with the member id passed to NotifySubElementMemberChanged; computed with the
        /// same CRC32 as the keys of IDS_TO_COPY.
        /// </summary>
        private static readonly long TEXT_VARIABLE_CRC = Utilities.CalculateCrc32(TreeBuilder.TEXT_VARIABLE_PATTERN);

        #endregion

        #region ctor

        /// <summary>
        /// Builds MAX_COUNT_COLUMNS × PATHS_TO_COPY.Length keys, here 100 × 2 = 200. Hashtable.Add
        /// throws on a duplicate key, so two paths with the same CRC32 would make the type
        /// initializer fail and the whole class unusable.
        /// </summary>
        static VisualTableElemDelegate()
        {
            String stNextPath = null;
            long lId = 0;
            IDS_TO_COPY = new Hashtable();

            for (int iGeneratedColumnCount = 0; iGeneratedColumnCount < MAX_COUNT_COLUMNS; iGeneratedColumnCount++)
            {
                for (int iPath = 0; iPath < PATHS_TO_COPY.Length; iPath++)
                {
                    stNextPath = String.Format(PATHS_TO_COPY[iPath], iGeneratedColumnCount);
                    lId = Utilities.CalculateCrc32(stNextPath);
                    // Keys are boxed long values. Only the keys are read in this class; the path
                    // stored as the value is never looked up.
                    IDS_TO_COPY.Add(lId, stNextPath);
                }
            }

        }

        #endregion

        #region Implementation

        #region IVisualElemDelegate

        /// <summary>
        /// Initialize properties new table element
        /// </summary>
        /// <param name="visualElemMemberProvider"></param>
        public void AfterCreate(IVisualElemMemberProvider visualElemMemberProvider)
        {

            // IMPORTANT!!
            // touch the member first...
            visualElemMemberProvider.GetVisualElemMember("Columns", true, null);

            // now set some decent values
            SetDefaultValue(visualElemMemberProvider, "m_StaticPosition.iHeight", 130);
            SetDefaultValue(visualElemMemberProvider, "m_StaticPosition.iWidth", 230);
            SetDefaultValue(visualElemMemberProvider, "ShowRowHeader", true);
            SetDefaultValue(visualElemMemberProvider, "ShowColumnHeader", true);
            SetDefaultValue(visualElemMemberProvider, "RowHeight", 20);
            SetDefaultValue(visualElemMemberProvider, "ScrollbarSize", 20);
            SetDefaultValue(visualElemMemberProvider, "RowHeaderWidth", 40);
            SetDefaultValue(visualElemMemberProvider, "FirstRowIndex", 0); // C# is 0 based!
            // fixed value.. for some reason the representation is RGB (instead of BGR as for text color)
            SetDefaultValue(visualElemMemberProvider, "m_StaticColors.NormalColors.dwFillColor", (UInt32)0xD4D0C8);
        }

        /// <summary>
        /// Currently do nothing!
        /// </summary>
        /// <param name="typeNodeTree"></param>
        /// <param name="visualElemMemberProvider"></param>
        public void AfterDeserialize(ITypeNodeTree typeNodeTree, IVisualElemMemberProvider visualElemMemberProvider)
        {
            if (null != typeNodeTree)
            {
                ITypeNode[] typeNodes = typeNodeTree.TypeNodes;
                bool bFound = false;
                int iNodeCount = 0;
                if (typeNodes != null && typeNodes.Length > 0)
                {
                    while (!bFound && iNodeCount < typeNodes.Length)
                    {
                        if (typeNodes[iNodeCount].Attributes.HasAttribute("TableColumns"))
                        {
                            bFound = true; // omit loop
                        }
                        else
                        {
                            iNodeCount++;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Set the default value of the current initialized member
        /// </summary>
        /// <param name="visualElemMemberProvider">the object how is coverd be visualelemembers</param>
        /// <param name="stPath">Path to initialze</param>
        /// <param name="initValue">new initial value of the corresponding member</param>
        private void SetDefaultValue(IVisualElemMemberProvider visualElemMemberProvider, string stPath, object initValue)
        {
            // The value is passed when the member is fetched and then assigned again, so a member
            // that already existed also ends up with initValue. A null result leaves the element
            // unchanged.
            IVisualElemMember modifiableMember = visualElemMemberProvider.GetVisualElemMember(stPath, true, initValue);
            if (null != modifiableMember) modifiableMember.Value = initValue;
        }

        #endregion

        #region IVisualElemDelegateRegisterSubElements

        /// <summary>
        /// After building propertyview nodes, insert child nodes for each column
        /// </summary>
        /// <param name="subelements">subelements of the table</param>
        /// <param name="guidOwningObject">table guid</param>
        /// <param name="htObject2PropertyViewNode">Hashtabble with nodes with property identifers as 
        /// keys and AvTreeNode as values</param>
        /// <param name="caller">The table element</param>
        /// <returns>Hashtable wit registered sub element identifier as key, and Node as value</returns>
        /// <remarks>caller is the GenericVisualElem</remarks>
        public Hashtable AfterCreatePropertyTree(Hashtable subelements, Guid guidOwningObject,
            Hashtable htObject2PropertyViewNode, IVisualElem caller)
        {
            // A caller that is not a GenericVisualElem is passed on as null instead of failing.
            GenericVisualElem visualElem = null;
            if (caller is GenericVisualElem)
            {
                visualElem = (GenericVisualElem)caller;
            }
            return TreeBuilder.Instance.InsertInputNodes(htObject2PropertyViewNode, guidOwningObject,
                                             subelements, visualElem);
        }

        /// <summary>
        /// Before getting subelements copy member values from registered sub element
        /// to the generated column element
        /// </summary>
        /// <param name="subelements">subelements of the table</param>
        /// <param name="callingElem">The table element</param>
        public void BeforeGetSubElements(Hashtable subelements, IVisualElem callingElem)
        {
            object key = null;
            object element = null;

            string stColumnName = null;
            GenericVisualElem subVisualElem = null;
            // Unlike AfterCreatePropertyTree, this cast throws InvalidCastException when
            // callingElem is not a GenericVisualElem.
            GenericVisualElem visualElem = (GenericVisualElem)callingElem;
            IVisualElemMember modifiableMember = null;
            IVisualElemMember constMember = null;
            VisualElemMemberList subElemMemberList = null;
            VisualElemMemberList columnMemberList = null;
            Hashtable subMemberHash = null; // to search the right member for id

            //Copy memeberList to the correct column...
            foreach (DictionaryEntry de in subelements)
            {
                key = de.Key;
                element = de.Value;
                // Entries not keyed by a string or not holding a GenericVisualElem are skipped.
                // The string key is the column name used to build the text variable path.
                if (key is string && element is GenericVisualElem)
                {
                    object oText = null;
                    IVisualElemMember modifiableVariableNameMember = null;

                    stColumnName = (string)key;
                    subVisualElem = (GenericVisualElem)element;
                    //...get member list
                    subElemMemberList = subVisualElem.VisualElemMemberList;
                    // Built fresh for each column. Add throws on a duplicate Id, so member ids
                    // within one sub element must be unique.
                    subMemberHash = new Hashtable();

                    // fill in hashtable
                    foreach (IVisualElemMember memberSub in subElemMemberList)
                        subMemberHash.Add(memberSub.Id, memberSub);

                   
                    columnMemberList = (VisualElemMemberList)visualElem.VisualElemMemberList;
                    foreach (IVisualElemMember memberTemplate in columnMemberList)
                    {
                        // Values flow from the column sub element into the table member with the
                        // same id, and only for the text paths listed in IDS_TO_COPY. Every other
                        // table member is left as it is.
                        if (subMemberHash.ContainsKey(memberTemplate.Id)
                            && IDS_TO_COPY.ContainsKey(memberTemplate.Id))
                        {
                            constMember = (IVisualElemMember)subMemberHash[memberTemplate.Id];
                            // get only initialized variables
                            if (constMember.Value != null)
                            {
                                // A null or empty string in the sub element never overwrites the
                                // table's text, so clearing a text there does not clear it in the
                                // table. Non-string values are copied whenever they are not null.
                                if (constMember.Value is string)
                                {
                                    if (!String.IsNullOrEmpty((string)constMember.Value))
                                        memberTemplate.Value = constMember.Value;
                                }
                                else memberTemplate.Value = constMember.Value;

                            }
                        }
                    }

                    // variable changed?

                    modifiableVariableNameMember = callingElem.GetVisualElemMember(
                        FullTextVariablePath(stColumnName));
                    // The table keeps the text variable under "<column
                    // name>.<TEXT_VARIABLE_PATTERN>". oText stays null when the table has no such
                    // member.
                    if (null != modifiableVariableNameMember) oText = modifiableVariableNameMember.Value;

                    // Runs after the copy above and goes the other way: the table's text variable
                    // is pushed down to the column. A null oText leaves the sub element's value
                    // untouched.
                    modifiableMember = subVisualElem.GetVisualElemMember(TreeBuilder.TEXT_VARIABLE_PATTERN, true, oText);
                    if (null != oText && null != modifiableMember)
                    {
                        modifiableMember.Value = oText;
                    }
                
                }
            }

        }

        #endregion

        #region IVisualElemDelegateSerialize

        ///<summary>
        /// Returns allways true
        ///</summary>
        public bool NeedsAfterSerialize()
        {
            return true;
        }

        /// <summary>
        /// After serialize..
        /// </summary>
        /// <param name="typeNodeTree">type node tree</param>
        /// <param name="visualElemMemberProvider">member changer</param>
        public void AfterSerialize(ITypeNodeTree typeNodeTree,
            IVisualElemMemberProvider visualElemMemberProvider)
        {
            AfterDeserialize(typeNodeTree, visualElemMemberProvider);
        }

        /// <summary>
        /// Returns additional data
        /// </summary>
        /// <param name="whichData">string object determines which additional data is requested</param>
        /// <param name="visualElemMemberProvider">member changer</param>
        /// <returns>the requested data or null</returns>
        public Object GetAdditionalData(object whichData, IVisualElemMemberProvider visualElemMemberProvider)
        {
            // Stays null for any other key, a missing member, or a value that is not
            // DataVariableInformation.
            Object arrayVarType = null;
            if (whichData != null && whichData is string)
            {
                if ("ArrayVarType".Equals(whichData) || "OriginalArrayBounds".Equals(whichData))
                {
                    IVisualElemMember typeMemb = visualElemMemberProvider.GetVisualElemMember(
                        DataArrayComplexPropertyChangeListener.ARRAY_TYPE_MEMBER, false, null);
                    DataVariableInformation varInfo = null;
                    if (null != typeMemb && null != typeMemb.Value && typeMemb.Value is DataVariableInformation)
                    {
                        varInfo = (DataVariableInformation)typeMemb.Value;
                        if ("ArrayVarType".Equals(whichData)) arrayVarType = varInfo.DataArrayType;
                        else if ("OriginalArrayBounds".Equals(whichData)) arrayVarType = varInfo.ArrayBounds;
                    }
                }
            }
            return arrayVarType;
        }




        /// <summary>
        /// Gathers the input events of every GenericVisualElem sub element. The order follows
        /// Hashtable enumeration, which is not defined. The result is never null, and it is an
        /// empty array when no sub element has events.
        /// </summary>
        public IInputEvent[] GetInternalInputEvents(Hashtable subelements, IVisualElem callingElem)
        {
            IInputEvent[] eventArray = null;
            IInputEvent[] subElemEvents = null;
            GenericVisualElem subVisualElem = null;
            List<IInputEvent> events = new List<IInputEvent>(); // will contain all events
            foreach (object element in subelements.Values)
            {
                if (element is GenericVisualElem)
                {
                    subVisualElem = (GenericVisualElem)element;
                    subElemEvents = subVisualElem.InputConfiguration.InputEvents;
                    if (null != subElemEvents && subElemEvents.Length > 0) events.AddRange(subElemEvents);
                }
            }
            eventArray = new IInputEvent[events.Count];
            events.CopyTo(eventArray);
            return eventArray;
        }

        /// <summary>
        /// Returns the selection state of the column the sub element belongs to.
        /// </summary>
        /// <param name="element">the Container element</param>
        /// <param name="subElement">current sub element</param>
        /// <returns>true if the sub element belongs to no column, else whether its column is selected</returns>
        public bool IsSubelementActive(IVisualElem element, IVisualElem subElement)
        {

            // Sub elements outside a column template count as active.
            bool bActive = true;
            int begin = subElement.InstanceName.IndexOf(".Template");
            if (begin >= 0)
            {
                // Instance name "Columns.Column.[2].Template" gives the selection path
                // "Columns.Column.[2].Selected".
                string stColumnName = subElement.InstanceName.Substring(0, begin);
                // Note: possible dot thing is implicitly included!
                string stSelectionPath = stColumnName + ".Selected";
                IVisualElemMember modifiableMember = element.GetVisualElemMember(stSelectionPath);
                // Inside a column, a missing or non-boolean Selected member means inactive.
                bActive = false;
                if (null != modifiableMember && null != modifiableMember.Value && modifiableMember.Value is Boolean)
                {
                    bActive = (bool)(modifiableMember.Value);
                }
            }
            return bActive;
        }

        #endregion

        #region IVisualElemDelegateNotifySubElements Members

        /// <summary>
        /// Only a change of the text variable is handled. The sub element's new text is written
        /// back to the table, the reverse of BeforeGetSubElements. Both elements must be
        /// GenericVisualElem, or the casts throw.
        /// </summary>
        public void NotifySubElementMemberChanged(IVisualElem mainElem, IVisualElem subElem, long lMemberId)
        {

            if (null == mainElem) throw new ArgumentNullException("mainElem");
            if (null == subElem) throw new ArgumentNullException("subElem");

            GenericVisualElem parentElem = (GenericVisualElem)mainElem;
            GenericVisualElem childElem = (GenericVisualElem)subElem;

            if (lMemberId == TEXT_VARIABLE_CRC)
            {
                string stKey = null;
                IVisualElem ve = null;
                IVisualElemMember parentMemb = null;
                VisualElemMemberList subMemberList = null;
                IVisualElemMember memberSub = null; // text changed!

                // The sub element is found by reference, not by name, and the loop stops at the
                // first match.
                foreach (DictionaryEntry de in parentElem.GetSubElementsHashtable())
                {
                    if (de.Key is string && de.Value is IVisualElem)
                    {
                        stKey = (string)de.Key;
                        ve = (IVisualElem)de.Value;

                        //  search sub elem in sublements...
                        if (ve == subElem)
                        {
                            Debug.Assert(((string)de.Key) == subElem.InstanceName, "(string)de.Key == subElem.InstanceName");

                            // set new member value in main!
                            parentMemb = parentElem.GetVisualElemMember(FullTextVariablePath(stKey));
                            subMemberList = (VisualElemMemberList)childElem.MemberList;
                            // When the table holds no text variable for this column, nothing is
                            // written back.
                            if (null == parentMemb) break; // no text saved yet!
                            memberSub = subMemberList.GetVisualElemMemberByTypeNodeId(lMemberId);
                            // This is only checked in debug builds; without the member, the next
                            // line throws NullReferenceException.
                            Debug.Assert(null != memberSub, "memberSub != null");
                            parentMemb.Value = memberSub.Value;
                            break;
                        }
                    }
                }
            }
        }

        private string FullTextVariablePath(string stSubElemKey)
        {
            // Key "K" gives "K." followed by TreeBuilder.TEXT_VARIABLE_PATTERN. The same path is
            // read in BeforeGetSubElements and written in NotifySubElementMemberChanged.
            return String.Format("{0}.{1}", stSubElemKey, TreeBuilder.TEXT_VARIABLE_PATTERN);
        }
        #endregion

        #endregion

    }


}
