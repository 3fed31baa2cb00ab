/*
 * Represents one IO-Link variable, or one subelement of it, as a row in a tree table. The
 * constructor attaches the node to its parent and narrows the access rights it shows. Where the
 * variable is the process data input or output, it takes gradient, offset, unit and display format
 * from the process data. It then builds a child node for each subelement. GetValue maps columns to
 * text or to the node itself, and SetValue parses the raw value column and notifies the model.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    internal class VariableNode : IOLinkNode
    {
        /// <summary>
        /// Loaded once and shared by every node as the icon of the name column.
        /// </summary>
        private static readonly Image parameterImage = Resources.ResourceManager.GetIconFromResource("Resources.IO-Link_Parameter.ico").ToBitmap();

        public IODDTools ioddTools;
        private IOLinkTreeTableModel model;
        public IODD_generic.UIVariableRefT variableRef;
        public VariableInstance variableInstance;

        private IODD_generic.AccessRightsT visibleAccessRights;
        public IODD_generic.AccessRightsT VisibleAccessRights
        {
            get
            {
                return visibleAccessRights;
            }
        }

        public VariableNode(IODD_generic.UIVariableRefT variableRef, VariableInstance variableInstance, IOLinkNode parent, IODDTools ioddTools, ProcessDataManager processDataManager, IOLinkTreeTableModel model)
        {
            this.model = model;
            this.variableRef = variableRef;
            this.variableInstance = variableInstance;
            this.parent = parent;
            this.ioddTools = ioddTools;

            //append this child
            if (parent != null)
                parent.children.Add(this);

            //event access rights
            visibleAccessRights = variableInstance.AccessRights;

            // A restriction applies only to an rw instance, which then shows the restricted
            // rights; any other instance keeps its own rights whatever the restriction says.
            if (variableRef.AccessRightRestrictionSpecified)
            {
                if (visibleAccessRights == IODD_generic.AccessRightsT.rw)
                {
                    if (variableRef.AccessRightRestriction != IODD_generic.AccessRightsT.rw)
                    {
                        visibleAccessRights = variableRef.AccessRightRestriction;
                    }
                }
            }

            //check if process data collection
            applyProcessDataRefCollection(processDataManager);

            //append subelements
            foreach (VariableInstance subvar in variableInstance.Subelements)
            {
                // Each child receives this node's variableRef, which is already the replaced one
                // if process data info was applied above. The child recurses through the same
                // constructor and registers itself with its parent there, so the whole subtree is
                // built here and the new object need not be kept.
                new VariableNode(this.variableRef, subvar, this, ioddTools, processDataManager, model);
            }
        }

        /// <summary>
        /// Acts only when VariableId equals the process data input or output id and the current
        /// process data has that direction. Otherwise variableRef stays the object passed to the
        /// constructor.
        /// </summary>
        private void applyProcessDataRefCollection(ProcessDataManager processDataManager)
        {
            IODD_generic.ProcessDataRefT processDataRef = null;
            if (variableRef.VariableId == ioddTools.ID_V_ProcessDataInput && processDataManager.actualProcessData.ProcessDataIn != null)
            {
                processDataRef = ioddTools.GetProcessDataRef(processDataManager.actualProcessData.ProcessDataIn.Id);
            }
            if (variableRef.VariableId == ioddTools.ID_V_ProcessDataOutput && processDataManager.actualProcessData.ProcessDataOut != null)
            {
                processDataRef = ioddTools.GetProcessDataRef(processDataManager.actualProcessData.ProcessDataOut.Id);
            }

            if (processDataRef != null) //if process data
            {
                //clone this ref
                IODD_generic.UIVariableRefT varrefclone = new IODD_generic.UIVariableRefT(variableRef);
                // The writes below go to a new UIVariableRefT built from the old one. The old
                // object is not changed, which matters because a parent passes its own reference
                // to all its children.
                variableRef = varrefclone;

                // Subindex 0 is the variable as a whole, so it takes the overall ProcessDataInfo.
                if (variableInstance.Subindex == 0 && processDataRef.ProcessDataInfo != null) //the variable itself is a process data subelement
                {
                    if (processDataRef.ProcessDataInfo.GradientSpecified) variableRef.Gradient = processDataRef.ProcessDataInfo.Gradient;
                    if (processDataRef.ProcessDataInfo.OffsetSpecified) variableRef.Offset = processDataRef.ProcessDataInfo.Offset;
                    variableRef.UnitCode = processDataRef.ProcessDataInfo.UnitCode;
                    variableRef.DisplayFormat = processDataRef.ProcessDataInfo.DisplayFormat;
                }
                // A subelement takes the record item with the same Subindex. If none matches,
                // nothing changes; if several match, the last one wins. Gradient and Offset are
                // copied only when specified, while UnitCode and DisplayFormat are always
                // overwritten.
                if (variableInstance.Subindex > 0) //the variable is a subelement of a process data collection item
                {
                    foreach (IODD_generic.ProcessDataRecordItemInfoT RecItem in processDataRef.ProcessDataRecordItemInfos) //search the correct subelement
                    {
                        if (RecItem.Subindex == variableInstance.Subindex)
                        {
                            if (RecItem.GradientSpecified) variableRef.Gradient = RecItem.Gradient;
                            if (RecItem.OffsetSpecified) variableRef.Offset = RecItem.Offset;
                            variableRef.UnitCode = RecItem.UnitCode;
                            variableRef.DisplayFormat = RecItem.DisplayFormat;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// UnitCode may have been replaced from process data info in the constructor, so the unit
        /// follows the process data where it applies.
        /// </summary>
        public string UnitAbbr
        {
            get
            {
                return ioddTools.GetUnitAbbr(variableRef.UnitCode);
            }
        }

        public string UnitDescription
        {
            get
            {
                return ioddTools.GetUnitTextActualLang(variableRef.UnitCode);
            }
        }

        /// <summary>
        /// VALUE and DEFAULT return the node itself instead of text, so whatever shows those cells
        /// works from the node; unknown columns give an empty string. The description column
        /// prefers the button's text when the reference has one.
        /// </summary>
        public override object GetValue(int nColumnIndex)
        {
            if (nColumnIndex == ColumnConfig.NAME)
            {
                return new IconLabelTreeTableViewCellData(VariableNode.parameterImage, variableInstance.UIName);
            }
            else if (nColumnIndex == ColumnConfig.DIRECTION)
            {
                return visibleAccessRights.ToString();
            }
            else if (nColumnIndex == ColumnConfig.VALUE)
            {
                return this;
            }
            else if (nColumnIndex == ColumnConfig.DEFAULT)
            {
                return this;
            }
            else if (nColumnIndex == ColumnConfig.UNIT)
            {
                return UnitAbbr;
            }
            else if (nColumnIndex == ColumnConfig.DESCRIPTION)
            {
                if (variableRef.Button != null && variableRef.Button.Description != null)
                    return ioddTools.GetTextActualLang(variableRef.Button.Description.TextId);
                else
                    return variableInstance.UIDescription;
            }
            else if (nColumnIndex == ColumnConfig.TYPE)
            {
                return variableInstance.UIDatatype;
            }
            else if (nColumnIndex == ColumnConfig.INDEX)
            {
                // Example: Index 24 and Subindex 2 show as "24.2".
                return variableInstance.Index.ToString() + "." + variableInstance.Subindex.ToString();
            }
            else if (nColumnIndex == ColumnConfig.BITOFFSET)
            {
                return variableInstance.BitOffset.ToString();
            }
            else if (nColumnIndex == ColumnConfig.BITLENGTH)
            {
                return variableInstance.BitLength.ToString();
            }
            else if (nColumnIndex == ColumnConfig.RAWVALUE)
            {
                return getRawValueString(variableInstance.GetRawValue());
            }

            return "";
        }

        /// <summary>
        /// Only the raw value column is written, and its parse result is not checked, so text that
        /// fails to parse leaves the bytes unchanged. The change event is raised on every call,
        /// with the row index taken from the parent or, for top-level nodes, from the model's
        /// sentinel.
        /// </summary>
        public override void SetValue(int nColumnIndex, object value)
        {
            if (nColumnIndex == ColumnConfig.RAWVALUE)
            {
                setRawValueString((string)value);
            }

            model.RaiseChanged(new TreeTableModelEventArgs(this, parent != null ? parent.GetIndex(this) : model.Sentinel.GetIndex(this), this));
        }

        public override bool IsEditable(int nColumnIndex)
        {
            if (nColumnIndex == ColumnConfig.VALUE)
                return true;

            if (nColumnIndex == ColumnConfig.RAWVALUE)
                return true;

            return false;
        }

        /// <summary>
        /// Writes the bytes as decimals, e.g. {1, 255} becomes "[1,255]" and an empty array "[]".
        /// The length check skips the comma before the first byte.
        /// </summary>
        private string getRawValueString(byte[] rawValue)
        {
            string rawValueText = "[";

            foreach (byte data in rawValue)
            {
                if (rawValueText.Length > 1) rawValueText += ",";
                rawValueText += data;
            }
            rawValueText += "]";

            return rawValueText;
        }
        /// <summary>
        /// Accepts the text getRawValueString produces: splitting "[1,255]" on commas gives "[1"
        /// and "255]", and the first digit run of each, "1" and "255", is parsed. It returns false
        /// and changes nothing when the piece count differs from ByteLength, or when a piece has no
        /// digits or exceeds 255. The raw value is set only after every piece has parsed.
        /// </summary>
        private bool setRawValueString(string rawValueString)
        {
            //prepare raw value
            string[] strings = rawValueString.Split(',');

            if (strings.Length != variableInstance.ByteLength)
                return false;

            byte[] raw = new byte[variableInstance.ByteLength];
            int i = 0;
            foreach (string s in strings)
            {
                string ss = Regex.Match(s,@"\d+").Value;
                byte value;
                if (!byte.TryParse(ss, out value))
                    return false;

                raw[i] = value;
                i++;

                if (i > variableInstance.ByteLength)
                    return false;
            }

            //set
            variableInstance.SetRawValue(raw);

            return true;
        }
    }
}
