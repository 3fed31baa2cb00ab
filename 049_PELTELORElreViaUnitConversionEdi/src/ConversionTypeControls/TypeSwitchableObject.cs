/*
 * Holds a switchable conversion: an ordered list of entries, each naming a referenced conversion
 * and a switch condition, plus a counter that hands out entry ids. Load, Save and Update move that
 * list between this object and a TypeSwitchableControl. The standard commands run delete, cut,
 * copy and paste on the control's selection, with the clipboard carrying serialized entries.
 * Condition edits are written both to the control's node and to the matching list entry, found by
 * entry id. GetConversionMethodBody turns the list into generated method text, where each usable
 * entry becomes an IF block that calls the referenced conversion.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.UnitConversionObject;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls.TypeSwitchable;

namespace PELTELOR.ElreVia.UnitConversionEditor.ConversionTypeControls
{
	/// <summary>
	/// Switchable Conversion.
    /// </summary>
    [TypeGuid("{A7421AEE-8E20-4D12-998F-C894C03530CB}")]
    [StorageVersion("3.5.4.0")]
    public class TypeSwitchableObject : GenericObject2, IConversionType, IConversionTypeStandardCommand,IConversionTypeUsesConditionSetting, IConversionTypeUsesErrorPosition
	{
        #region Ctor
        public TypeSwitchableObject()
        {
            
        }
        #endregion Ctor
        #region ------ Members ------
        /// <summary>
        /// Null until AddRefConversion creates it or a list is assigned through RefConversions.
        /// TypeSettingsInfo, GetPositionText and GetConditionValue check for null.
        /// InsertRefConversionAt, RemoveRefConversion and GetIndexById expect the list to exist
        /// already.
        /// </summary>
        [StorageVersion("3.5.4.0"), DefaultSerialization("SwitchableSettings"), DefaultDuplication(DuplicationMethod.CopyReference)]
        private List<ISwitchableTypeEntry> _SwitchList=null;
        /// <summary>
        /// Next id to hand out. It is serialized with the object, so numbering continues after a
        /// reload. Each id assignment post-increments it: with 3 stored, the new entry gets 3 and
        /// the counter becomes 4.
        /// </summary>
        [StorageVersion("3.5.4.0"), DefaultSerialization("EntryId"), DefaultDuplication(DuplicationMethod.CopyReference)]
        private int _EntryId = 0;
        /// <summary>
        /// Set when the last copy to the clipboard reported an error.
        /// </summary>
        private bool _CopyFailed = false;
        #endregion Members
        #region ------ Properties ------
        /// <summary>
        /// getter and setter for List of switchable entry objects.
        /// </summary>
        public List<ISwitchableTypeEntry> RefConversions
        {
            get { return _SwitchList; }
            // Only an exact List<ISwitchableTypeEntry> is accepted. Null or a subclass of List is
            // ignored and the old list stays. An accepted list is stored by reference, so the
            // caller's later changes show up here.
            set { if (value != null && (value.GetType() == typeof(List<ISwitchableTypeEntry>))) _SwitchList = value; }
        }
        #endregion Properties
        /// <summary>
        /// Create Refferenced conversion object.
        /// </summary>
        /// <param name="RefConvName">Name of Referenced Conversion</param>
        /// <param name="SwitchCondVal">Switch Condition</param>
        /// <returns>object oof IRefConversion</returns>
        public ISwitchableTypeEntry CreateRefConversion(string RefConvName, string SwitchCondVal)
        {
            // The entry gets the current counter value, and the counter then moves on by one.
            return new SwitchableTypeBaseObject(RefConvName, SwitchCondVal, _EntryId++);
        }
        /// <summary>
        /// Create Referenced Conversion.
        /// </summary>
        /// <param name="RefConvName">Name of Referenced Conversion</param>
        /// <param name="SwitchCondVal">Switch Condition</param>
        /// <param name="EntryId">Id of Entry.</param>
        /// <returns>object of IRefConversion</returns>
        public ISwitchableTypeEntry CreateRefConversion(string RefConvName, string SwitchCondVal, Int32 EntryId)
        {
            // If Index is -1 then this is new entry create unque entryid for it.
            if (EntryId == -1)
                EntryId = _EntryId++;
            // Any id other than -1 is used as given. Nothing here checks it against ids already in
            // the list.
            return new SwitchableTypeBaseObject(RefConvName, SwitchCondVal, EntryId);
        }
        /// <summary>
        /// Add the given IRefConversion object in SwitchList
        /// </summary>
        /// <param name="conversion">object of type IRefConversion</param>
        /// <returns>object of IRefConversion</returns>
        public ISwitchableTypeEntry AddRefConversion(ISwitchableTypeEntry conversion)
        {
            // Creating the list here lets InsertRefConversionAt rely on it existing.
            if (_SwitchList == null)
            {
                _SwitchList= new List<ISwitchableTypeEntry>();
            }
            // Appending is an insert at Count, which passes the range check because Count itself
            // is an allowed position.
            return InsertRefConversionAt(_SwitchList.Count, conversion);
        }
        /// <summary>
        /// Insert the given IRefConversion object in _SwitchList
        /// </summary>
        /// <param name="iIndex">Index at which object has to be inserted</param>
        /// <param name="input"></param>
        /// <returns>object of IRefConversion</returns>
        public ISwitchableTypeEntry InsertRefConversionAt(int iIndex, ISwitchableTypeEntry input)
        {
            // Count counts as a valid position (an append). With 2 entries, 0 to 2 are accepted
            // and 3 throws. The range is checked before the null input, so a bad index is reported
            // first.
            if (iIndex < 0 || iIndex > _SwitchList.Count)
                throw new IndexOutOfRangeException(string.Format(Strings.OutOfRange, iIndex));

            if (input == null)
                throw new ArgumentNullException("input");
            // Clone the given object in _SwitchList.
            SwitchableTypeBaseObject obj = (SwitchableTypeBaseObject)((ICloneable)input).Clone();
            // A clone is stored and returned, not the caller's object, so later edits must go
            // through the returned reference. The input must implement ICloneable and clone to a
            // SwitchableTypeBaseObject, otherwise the casts throw InvalidCastException.
            _SwitchList.Insert(iIndex, obj);
            return obj;
        }
        /// <summary>
        /// Remove Rferenced object of IRefConversion from _SwitchList
        /// </summary>
        /// <param name="EntryId">Id of Entry.</param>
        public void RemoveRefConversion(int EntryId)
        {
            // Removes every entry whose id matches, so duplicates go together. An unknown id
            // leaves the list unchanged.
            _SwitchList.RemoveAll(delegate(ISwitchableTypeEntry conv) { return conv.EntryId == EntryId; });
        }
        /// <summary>
        /// Get Referenced Conversion.
        /// </summary>
        /// <param name="EntryId">Id of Entry</param>
        /// <returns>object of IRefConversion</returns>
        public ISwitchableTypeEntry GetRefConversion(int EntryId)
        {
            // A negative index means no entry has that id, and the result is null.
            int index=GetIndexById(EntryId);
            if (index >= 0)
            {
                return _SwitchList[index];
            }
            return null;
        }
        /// <summary>
        /// Get Conversion using EntryId from the _SwitchList
        /// </summary>
        /// <param name="EntryId">Id of Entry.</param>
        /// <returns>Index of object</returns>
        private int GetIndexById(int EntryId)
        {
            // FindIndex gives the first match in list order or -1. With duplicate ids the earliest
            // entry wins.
            int index = _SwitchList.FindIndex(delegate(ISwitchableTypeEntry arg) { return arg.EntryId == EntryId; });
            if (index >= 0)
            {
                return index;
            }
            return -1;
        }
        /// <summary>
        /// Create Control for this Converson.
        /// </summary>
        /// <param name="Hosteditor">Interface for conversion view services.</param>
        /// <returns>Base Control</returns>
        public Control CreateControl(IConversionTypeControlHost Hosteditor)
        {
            // Each call builds a new control, which stays empty until Load fills it.
            return new TypeSwitchableControl(Hosteditor);
        }
        /// <summary>
        /// Get Conversion Type Info
        /// </summary>
        /// <returns>Information of Conversion Type</returns>
        public string TypeSettingsInfo()
        {
            string miscInfo =string.Empty;
            if (_SwitchList != null)
            {
                foreach (ISwitchableTypeEntry refCon in _SwitchList)
                {
                    miscInfo += refCon.RefConversionName;
                    miscInfo += ", ";
                }
                // The loop leaves a trailing separator. For names A and B it builds "A, B, ", and
                // TrimEnd strips every trailing comma and space to give "A, B". A name that itself
                // ends in a comma or space loses those characters too. A null list gives an empty
                // string.
                char[] spilt = { ',', ' ' };
                miscInfo = miscInfo.TrimEnd(spilt);
            }
            return miscInfo;
        }
        #region ------ IConversion Implementation ------
        public string Name
        {
            get
            {
                return Strings.Switchable;
            }
        }
        public System.Drawing.Icon SmallIcon
        {
            get
            {
                // Same embedded icon resource that TypeSwitchableFactory reports.
                return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.UnitConversionEditor.Resources.Switchable.ico");
            }
        }
        /// <summary>
        /// Initialize the switchable control with the entries of this object.
        /// </summary>
        /// <param name="control"></param>
        public void Load(Control control, int nProjectHandle, Guid gdOwningObject, IUnitConversionBase conversion)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            // Only a TypeSwitchableControl is supported. The same null and type checks guard the
            // other control-taking methods below.
            if (!(control is TypeSwitchableControl))
            {
                throw new ArgumentException("control");
            }
            TypeSwitchableControl sw = (TypeSwitchableControl)control;
            // Hands the control this object's list, which may still be null, and the owning
            // conversion's name. conversion must not be null.
            sw.Initialize(this.RefConversions, conversion.ConversionName);
        }
        /// <summary>
        /// Save the entries of the switchable control
        /// </summary>
        /// <param name="control"></param>
        public void Save(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            if (!(control is TypeSwitchableControl))
            {
                throw new ArgumentException("control");
            }
            TypeSwitchableControl sw = (TypeSwitchableControl)control;
            // Takes the list the control exposes. If it is null or not exactly
            // List<ISwitchableTypeEntry>, the RefConversions setter ignores it and the previous
            // list survives.
            this.RefConversions = sw.RefConversionsInControl;
        }
        public void Update(Control control, IConversionType typeValues)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            if (!(control is TypeSwitchableControl))
            {
                throw new ArgumentException("control");
            }
            TypeSwitchableControl sw = (TypeSwitchableControl)control;
            // typeValues is not read. The control is refilled from this object's own list, with
            // its DuringLoad flag set only around that assignment.
            sw.DuringLoad = true;
            sw.RefConversionsInControl = this.RefConversions;
            sw.DuringLoad = false;
        }
        #endregion IConversionType Member
        
        #region  IConversionTypeStandardCommand
        public bool CanExecuteStandardCommand(System.Guid commandGuid, System.Windows.Forms.Control control)
        {
            // Delete, cut and copy are enabled for several selected rows, or for a single selected
            // row whose node is not IsEmpty. No selection disables them.
            if (commandGuid == Guids.EditDelete || commandGuid == Guids.EditCut || commandGuid == Guids.EditCopy)
            {
                if (control == null)
                {
                    throw new ArgumentNullException("control");
                }
                if (!(control is TypeSwitchableControl))
                {
                    throw new ArgumentException("control");
                }
                else
                {
                    TypeSwitchableControl con = (TypeSwitchableControl)control;
                    // With exactly one selected node the loop runs once, so that node's IsEmpty
                    // decides the result.
                    if (con._ttvSwitchable.SelectedNodes.Count == 1)
                    {
                        foreach (TreeTableViewNode node in con._ttvSwitchable.SelectedNodes)
                        {
                            SwitchableConversionNode selectedItem = (SwitchableConversionNode)con._ttvSwitchable.GetModelNode(node);
                            if (selectedItem.IsEmpty)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                    // Multiple selections are enabled without checking whether any of them is
                    // empty.
                    if (con._ttvSwitchable.SelectedNodes.Count > 1)
                        return true;
                    return false;
                }
            }
            else if (commandGuid == Guids.EditPaste)
            {
                // Paste is offered only when the clipboard holds a byte array under
                // "SwitchableEntries", the format ExecuteCopyToClipboard writes.
                IDataObject data = Clipboard.GetDataObject();
                return data != null && data.GetData("SwitchableEntries") is byte[];
            }
            // Any other command is reported as unavailable.
            return false;
        }
        public void ExecuteEditDelete(System.Windows.Forms.Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            if (!(control is TypeSwitchableControl))
            {
                throw new ArgumentException("control");
            }
            TypeSwitchableControl ts = control as TypeSwitchableControl;
            RefConversionNodeNameAndIndex[] SelectedConversions = ts.SelectedRefConversions;
            // An empty selection does nothing. Otherwise the control performs the removal.
            if (SelectedConversions.Length == 0)
            {
                return;
            }
            try
            {
                // The try/finally makes EndUpdate run even if the deletion throws, so the tree is
                // not left inside an update.
                ts._ttvSwitchable.BeginUpdate();
                ts.OnRefConversionDeleted(SelectedConversions);
            }
            finally
            {
                ts._ttvSwitchable.EndUpdate();
            }
        }
        public void ExecuteCopyToClipboard(System.Windows.Forms.Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            if (!(control is TypeSwitchableControl))
            {
                throw new ArgumentException("control");
            }
            // Reset first, so a failure from an earlier copy cannot block a later cut.
            _CopyFailed = false;
            try
            {
                TypeSwitchableControl ts = control as TypeSwitchableControl;
                List<ISwitchableTypeEntry> switchList = new List<ISwitchableTypeEntry>();
                // Selected rows are matched to stored entries by entry id. Ids with no stored
                // entry are skipped, so the clipboard gets only stored entries, in selection
                // order.
                foreach (RefConversionNodeNameAndIndex conversion in ts.SelectedRefConversions)
                {
                    ISwitchableTypeEntry refCon = GetRefConversion(conversion.EntryId);
                    if (refCon != null)
                    {
                        switchList.Add(refCon);
                    }
                }
                ClipboardDataTypeSwitchable data = new ClipboardDataTypeSwitchable(switchList.ToArray());
                // The entries are wrapped in a clipboard data object and written by the binary
                // archive writer into a memory stream with Unicode text encoding.
                IArchiveWriter archiveWriter = (IArchiveWriter)ComponentManager.Singleton.CreateInstance(Guids.BinaryArchiveWriter);
                using (ChunkedMemoryStream stream = new ChunkedMemoryStream())
                {
                    archiveWriter.Initialize(stream, Encoding.Unicode);
                    archiveWriter.Save(data);
                    stream.Close();
                    byte[] bytes = stream.ToArray();
                    // The bytes go on the clipboard under "SwitchableEntries". The true argument
                    // keeps the data on the clipboard after the application exits.
                    DataObject dataObject = new DataObject("SwitchableEntries", bytes);
                    Clipboard.SetDataObject(dataObject, true);
                }
            }
            catch (Exception ex)
            {
                // Errors go to the message service and are not rethrown; the failure is
                // remembered for cut.
                _CopyFailed = true;
                // Only the exception's message is shown.
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }
        /// <summary>
        /// Cut to Clipboard
        /// </summary>
        /// <param name="control">TypeSwitchableControl</param>
        public void ExecuteCutToClipboard(System.Windows.Forms.Control control)
        {
            // Copy runs before delete, and delete runs only when copy reported no error.
            ExecuteCopyToClipboard(control);
            if (!_CopyFailed)
                Delete(control);
        }

        public void ExecutePasteFromClipboard(System.Windows.Forms.Control control)
        {
            if (control == null)
            {
                throw new System.ArgumentNullException("control");
            }
            if (!(control is TypeSwitchableControl))
            {
                throw new System.ArgumentException("control");
            }
            TypeSwitchableControl ts = control as TypeSwitchableControl;
            try
            {
                ts._ttvSwitchable.BeginUpdate();
                // The control reads the clipboard and inserts the entries itself. This method only
                // wraps that call in BeginUpdate and EndUpdate.
                ts.OnClipboardDataAdded();
            }
            finally
            {
                ts._ttvSwitchable.EndUpdate();
            }
        }
        // Delete Selected Items from the switchable table.
        private void Delete(System.Windows.Forms.Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            if (!(control is TypeSwitchableControl))
            {
                throw new ArgumentException("control");
            }
            TypeSwitchableControl ts = control as TypeSwitchableControl;
            try
            {
                ts._ttvSwitchable.BeginUpdate();
                // Unlike ExecuteEditDelete, there is no early return for an empty selection. The
                // selection is read again after the copy and passed straight to the control.
                ts.OnRefConversionDeleted(ts.SelectedRefConversions);
            }
            finally
            {
                ts._ttvSwitchable.EndUpdate();
            }
        }
        #endregion IConversionTypeStandardCommand
        #region IConversionTypeUsesConditionSetting
        /// <summary>
        /// Update the object and control with given ConditionValue and EntryId, as a undo redo action.
        /// </summary>
        /// <param name="control">TypeSwitchableControl.</param>
        /// <param name="ConditionValue">Condition Value</param>
        /// <param name="EntryId">Id of Entry, -1 for the selected entry.</param>
        /// <returns>Entry Id of Updated Object, -1 if Update failed.</returns>
        public int UpdateObjectAndControl(System.Windows.Forms.Control control, string ConditionValue, int EntryId)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            if (!(control is TypeSwitchableControl))
            {
                throw new ArgumentException("control");
            }
            TypeSwitchableControl cont = (TypeSwitchableControl)control;
            // -1 is the failure result. It stays if no usable node is found or the node is empty.
            int nEntryId = -1;
            if (EntryId == -1)
            {
                SwitchableConversionNode node;
                // With EntryId -1 the target is the selection. Only a single selected, non-empty
                // node qualifies, and with zero or several selected rows nothing changes.
                if (cont._ttvSwitchable.SelectedNodes.Count == 1)
                {
                    node = (SwitchableConversionNode)cont._ttvSwitchable.GetModelNode(cont._ttvSwitchable.SelectedNodes[0]);
                    if (!node.IsEmpty)
                    {
                        // Writes the condition into column 1 of the node, then takes the node's
                        // entry id to find the matching list entry.
                        node.SetValue(1, ConditionValue);
                        nEntryId = node.GetCurrentIndex;
                    }
                }
                if (nEntryId != -1)
                {
                    // The list entry is updated only if it is found. If it is not found, the
                    // control has still changed and the node's id is still returned.
                    int index = this.GetIndexById(nEntryId);
                    if (index != -1)
                    {
                        this._SwitchList[index].SwitchConditionValue = ConditionValue;
                    }
                }
            }
            else
            {
                // With an explicit id the node is looked up directly, and it must not be null
                // because IsEmpty is read at once. For example, passing "Unit==1" and 5 updates
                // node 5 and list entry 5, then returns 5.
                SwitchableConversionNode node = cont.GetNodeByElemId(EntryId);
                if (!node.IsEmpty)
                {
                    node.SetValue(1, ConditionValue);
                    nEntryId = node.GetCurrentIndex;
                }
                if (nEntryId != -1)
                {
                    int index = this.GetIndexById(nEntryId);
                    if (index != -1)
                    {
                        this._SwitchList[index].SwitchConditionValue = ConditionValue;
                    }
                }
            }
            

            return nEntryId;
        }
        /// <summary>
        /// This method will be called after paste, to reset condition values of ConversionTypeObj.
        /// </summary>
        /// <param name="control"> Control</param>
        /// <param name="ConvType">Type</param>
        public void ResetConditionValuesInObjectAndControl(Control control, IConversionType ConvType)
        {
            //Reset Control and Obj ConditionValues.
            if (ConvType != null)
            {
                TypeSwitchableObject SObj = ConvType as TypeSwitchableObject;
                // Adopts the other object's list reference without copying, so both objects share
                // the same entries if the setter accepts it. ConvType must be a
                // TypeSwitchableObject here.
                this.RefConversions = SObj.RefConversions;
                if (control != null)
                {
                    // Refills the control from the newly adopted list.
                    this.Update(control, null);
                }
            }
            else
            {
                // With no source object, every condition is cleared to an empty string while names
                // and ids stay. The list must not be null on this path.
                foreach (ISwitchableTypeEntry con in this.RefConversions)
                {
                    con.SwitchConditionValue = string.Empty;
                }
                if (control != null)
                {
                    this.Update(control, null);
                }
            }
        }
        #endregion IConversionTypeUsesConditionSetting
        #region IConversionTypeUsesErrorPosition Implementation
        public string GetConversionMethodBody(string stVariable, string stVarOutput, IUnitConversionBase conversion, string ParentObjName, int nProjectHandle, Guid ObjGuid, out IMessage[] messages,out List<string> lstConditionVariableForAssignment)
        {
            // One message slot per entry, allocated up front. The array is replaced by null at the
            // end if no error was recorded.
            messages = new IMessage[this.RefConversions == null ? 0 : this.RefConversions.Count];
            int iMessCount=0;
            lstConditionVariableForAssignment = null;
            bool ErrorOccured = false;
            bool forConvert = false;
            // Bad conditions are reported only when the output variable is exactly "Convert".
            // Otherwise the entry is just left out of the generated text. stVarOutput must not be
            // null.
            if (stVarOutput.Equals("Convert"))
            {
                forConvert = true;
            }
            // No entries give an empty body. In that case messages keeps its zero-length array
            // rather than null.
            if ((RefConversions == null) || (RefConversions.Count == 0))
            {
                return string.Empty;
            }
            StringBuilder methodBody = new StringBuilder(500);
            // The body first copies input to output, so the output equals the input when no
            // condition matches. With input x and output Convert this line is "Convert := x;".
            methodBody.AppendLine(string.Format("{0} := {1};", stVarOutput, stVariable));
            foreach (ISwitchableTypeEntry refconv in this.RefConversions)
            {
                // The condition kind belongs to the conversion, not to the entry, so CondTrue
                // returns on the first entry. It returns a one-message error array whatever the
                // output name, and the body holds only the initial assignment.
                if (conversion.ConversionCondition == ConversionCondition.CondTrue)
                {
                    messages = new IMessage[1];
                    IUnitConversionSourcePosition iCondTrue = (IUnitConversionSourcePosition)ComponentManager.Singleton.CreateInstance(Guids.UnitConversionSourcePos);
                    // This error's source position uses entry id -1 rather than an entry's id.
                    iCondTrue.SetConversionTypePos(conversion.ConversionId, -1);  
                    messages[0] = new UnitConversionMessage(Strings.message_switch_CondTrue, Severity.Error, ObjGuid, nProjectHandle, iCondTrue.Position);
                    return methodBody.ToString();
                }
                else if (conversion.ConversionCondition == ConversionCondition.Variable)
                {
                    IUnitConversionSourcePosition iCond = (IUnitConversionSourcePosition)ComponentManager.Singleton.CreateInstance(Guids.UnitConversionSourcePos);
                    // In Variable mode each entry's source position combines the conversion id and
                    // the entry id. Error messages and the IF line both use it.
                    iCond.SetConversionTypePos(conversion.ConversionId, refconv.EntryId);
                    string condString = refconv.SwitchConditionValue;
                    if (!string.IsNullOrEmpty(condString))
                    {
                        // compare "=" characters;
                        int indx = condString.IndexOf('=');
                        // Removing the first '=' and splitting on the rest means only strings with
                        // exactly two '=' give two tokens. "Unit==1" becomes "Unit=1" and splits
                        // into Unit and 1. "Unit=1" becomes "Unit1", a single token, and counts as
                        // invalid.
                        if (indx >= 0)
                            condString = condString.Remove(indx, 1); // remove one "=".
                        string[] conditionTokens = condString.Split('=');
                        // Invalid means anything other than two tokens, or two tokens with one
                        // empty. For example, "Unit==" becomes "Unit=" and leaves an empty right
                        // side.
                        if ((conditionTokens.Length == 2 && (string.IsNullOrEmpty(conditionTokens[0]) || string.IsNullOrEmpty(conditionTokens[1]))) || conditionTokens.Length != 2)
                        {
                            // write the exception code. ( part of condition variable is empty).
                            // This condition gives runtime error, what is acceptable. Only in case of Convert, report error immediately.
                            if (forConvert)
                            {
                                ErrorOccured = true;
                                // The index is clamped to the last slot, so any extra error
                                // overwrites the last message instead of running past the array.
                                if (iMessCount >= messages.Length)
                                    iMessCount = messages.Length - 1;
                                messages[iMessCount] = new UnitConversionMessage(Strings.meassage_switchable, Severity.Error, ObjGuid, nProjectHandle, iCond.Position);
                                iMessCount++;
                            }
                        }
                        else
                        {
                            // The list is recreated for each valid entry. On return it holds only
                            // the two tokens of the last valid entry, or null if there was none.
                            lstConditionVariableForAssignment = new List<string>();
                            lstConditionVariableForAssignment.Add(conditionTokens[0]);
                            lstConditionVariableForAssignment.Add(conditionTokens[1]);
                            // Doubled braces produce literal braces. For position P this gives "IF
                            // {p P}(Unit) = {p P}(1) THEN", with each side wrapped in a position
                            // marker.
                            methodBody.AppendLine(string.Format("IF {{p {0}}}({1}) = {{p {0}}}({2}) THEN", iCond.Position, conditionTokens[0], conditionTokens[1]));
                            string convName = ParentObjName + "." + refconv.RefConversionName;
                            // The referenced conversion is called on the parent object, using the
                            // output name as the method name. With parent Obj, entry Conv, output
                            // Convert and input x the line is "Convert := Obj.Conv.Convert(x);".
                            // Blocks follow list order, so when several conditions hold, the last
                            // one's assignment stands.
                            methodBody.AppendLine(string.Format("{0} := {1}.{0}({2});", stVarOutput, convName, stVariable));
                            methodBody.AppendLine("END_IF");
                        }
                    }
                    else
                    {
                        // write the exception code. (empty condition)
                        // Only in case of Convert, report error immediately.
                        if (forConvert)
                        {
                            ErrorOccured = true;
                            if (iMessCount >= messages.Length)
                                iMessCount = messages.Length - 1;
                            messages[iMessCount] = new UnitConversionMessage(Strings.meassage_switchable, Severity.Error, ObjGuid, nProjectHandle, iCond.Position);
                            iMessCount++;
                        }
                    }
                }
                else if (conversion.ConversionCondition == ConversionCondition.Language)
                {
                    string condString=refconv.SwitchConditionValue;
                    // Language mode expects a list separated by commas or semicolons. A value made
                    // only of those separators counts as empty.
                    if (!string.IsNullOrEmpty(condString) && condString.Trim(',', ';').Length > 0)
                    {
                        char[] spilt = { ',', ';' };
                        string[] conditionTokens = condString.Split(spilt, StringSplitOptions.RemoveEmptyEntries);
                        string lang = null;
                        foreach (string cond in conditionTokens)
                        {
                            string license = cond.Trim();
                            // Each trimmed token becomes one equality test joined by OR. "de; en"
                            // builds "VisuElems.CURRENTLANGUAGE = 'de' OR
                            // VisuElems.CURRENTLANGUAGE = 'en' OR ".
                            lang += "VisuElems.CURRENTLANGUAGE = '"+license+"' OR ";
                        }
                        // Dropping the last three characters removes the trailing "OR " and leaves
                        // one space before THEN.
                        lang = lang.Remove(lang.Length - 3);
                        methodBody.AppendLine(string.Format("IF {0} THEN", lang));
                        string convName = ParentObjName + "." + refconv.RefConversionName;
                        methodBody.AppendLine(string.Format("{0} := {1}.{0}({2});", stVarOutput, convName, stVariable));
                        methodBody.AppendLine("END_IF");
                    }
                    else
                    {
                        // write the exception code. (empty condition)
                        if (forConvert)
                        {
                            ErrorOccured = true;
                            // Unlike Variable mode, this branch creates the source position only
                            // when an error is recorded.
                            IUnitConversionSourcePosition iCondLang = (IUnitConversionSourcePosition)ComponentManager.Singleton.CreateInstance(Guids.UnitConversionSourcePos);
                            iCondLang.SetConversionTypePos(conversion.ConversionId, refconv.EntryId);
                            if (iMessCount >= messages.Length)
                                iMessCount = messages.Length - 1;
                            messages[iMessCount] = new UnitConversionMessage(Strings.meassage_switchable, Severity.Error, ObjGuid, nProjectHandle, iCondLang.Position);
                            iMessCount++;
                        }
                    }
                }
            }
            // On success messages becomes null. After an error the array may have empty slots.
            // Condition kinds not handled above add nothing to the loop, so the result is the
            // initial assignment with null messages.
            if (ErrorOccured == false)
            {
                messages = null;
            }
            return methodBody.ToString();
        }

        public string GetRevertMethodBody(string stVariable, string stVarOutput, IUnitConversionBase conversion, string ParentObjName, int nProjectHandle, Guid ObjGuid, out IMessage[] messages)
        {
            List<string> lstDummy = null;
            // Revert uses the same generation as convert and drops the condition-variable list.
            // Errors then appear only if the caller passes "Convert" as the output name.
            return GetConversionMethodBody(stVariable, stVarOutput, conversion, ParentObjName, nProjectHandle, ObjGuid, out messages, out lstDummy);
        }
        #endregion IConversionTypeUsesErrorPosition Implementation

        public string GetOldConditionValueOfSelection(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            if (!(control is TypeSwitchableControl))
            {
                throw new ArgumentException("control");
            }
            TypeSwitchableControl cont = (TypeSwitchableControl)control;
            int EntryId = cont.GetSelection();
            // An id of -1, or an id with no stored entry, gives an empty string.
            if (EntryId != -1)
            {
                ISwitchableTypeEntry refcon = GetRefConversion(EntryId);
                if (refcon != null)
                {
                    return refcon.SwitchConditionValue;
                }
                else
                    return string.Empty;
            }
            else
                return string.Empty;
        }

        public List<string> GetConditionValue()
        {
            List<string> lstConditionValues = new List<string>();
            // A null list gives an empty result. Values come back in list order, which is the
            // order UpdateConditionValue expects.
            foreach (ISwitchableTypeEntry entry in this.RefConversions ?? new List<ISwitchableTypeEntry>())
            {
                lstConditionValues.Add(entry.SwitchConditionValue);
            }
            return lstConditionValues;
        }

        public void UpdateConditionValue(List<string> lstUpdatedValues)
        {
            int i = 0;
            // Values are applied by position only when the counts match exactly. A mismatch or a
            // null argument changes nothing, without any error.
            if (lstUpdatedValues != null && this.RefConversions != null && lstUpdatedValues.Count == this.RefConversions.Count)
            {
                foreach (ISwitchableTypeEntry entry in this.RefConversions)
                {
                    entry.SwitchConditionValue = lstUpdatedValues[i];
                    i++;
                }
            }
        }
        /// <summary>
        /// Retrieves the text at position passed.
        /// </summary>
        /// <param name="iPosition">Zero based index of point of interst.</param>
        /// <returns></returns>
        public string GetPositionText(int iPosition)
        {
            // iPosition indexes the list, not the entry id. Positions out of range give an empty
            // string.
            if (this._SwitchList != null && iPosition >= 0 && this._SwitchList.Count > iPosition)
            {
                return this._SwitchList[iPosition].SwitchConditionValue;
            }
            return string.Empty;
        }

        public string GetContentString(int iPosition, int nLength, bool bWord)
        {
            return string.Empty;
        }
        /// <summary>
        /// Select a part in input helper.
        /// </summary>
        /// <param name="control"> This should be of TypeSwitchableControl</param>
        /// <param name="iPosition">The iPosition.</param>
        public void Select(System.Windows.Forms.Control control, int iPosition)
        {
            if (control == null)
            {
                throw new System.ArgumentNullException("control");
            }
            if (!(control is TypeSwitchableControl))
            {
                throw new System.ArgumentException("control");
            }
            TypeSwitchableControl embededEditor = (TypeSwitchableControl)control;
            // The position is passed on unchanged, and the control decides how to focus it.
            embededEditor.SetFocusToPosition(iPosition);
        }

        /// <summary>
        /// Gets the selection in the passed control.
        /// </summary>
        /// <param name="control">The control pane from which the selection has to be retrieved.</param>
        /// <returns>Returns the selected postion</returns>
        public int GetSelection(System.Windows.Forms.Control control)
        {
            if (control == null)
            {
                throw new System.ArgumentNullException("control");
            }
            if (!(control is TypeSwitchableControl))
            {
                throw new System.ArgumentException("control");
            }
            TypeSwitchableControl embededEditor = (TypeSwitchableControl)control;
            // The control's own selection value is returned unchanged.
            return embededEditor.GetSelection();
        }
    }

}
