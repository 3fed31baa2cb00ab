/*
 * Builds and edits the tree shown in the SERCOS user parameter editor. Refill runs the editor's
 * Conditions, then RefillModel walks each parameter set it holds, turning sections into
 * UsrPrmSection nodes and visible parameters into UsrPrmNode leaves, all tagged with the set's
 * index. Each leaf reads and writes its value as bits inside the byte array that the UsrPrm
 * container holds under that index, with a parallel array for defaults. Editing a leaf writes the
 * bytes and raises a change. When the parameter has conditioned values, the edit also rebuilds the
 * whole tree, keeping expanded sections open by matching their names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Controls.Collections;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorSercos3
{
	/// <summary>
	/// TreeTableView Model for the SERCOS device user parameter editor
	/// </summary>
	internal class ConfigParameterUsrPrmTreeModel : AbstractTreeTableModel
	{
      /// <summary>
      /// Column order shared by the constructor, which adds the columns in this same order, and by
      /// UsrPrmNode, which switches on these indexes.
      /// </summary>
      public const int COLIDX_PARAMETER = 0;
      public const int COLIDX_VALUE = 1;
      public const int COLIDX_DATATYPE = 2;
      public const int COLIDX_DEFAULTVALUE = 3;
      /// <summary>
      /// Selects whether enumerated values appear as names or as raw numbers; UsrPrmNode reads it
      /// through Symbolic.
      /// </summary>
      private bool _symbolic;
      private Sercos3BaseEditor _editor = null;
      private TreeTableView _view;

      public ConfigParameterUsrPrmTreeModel(Sercos3BaseEditor editor, TreeTableView view, bool symbolic)
      {
         _editor = editor;
         _symbolic = symbolic;
         _view = view;

         // Only the value column (index 1) is created editable, and it uses the generic renderer
         // and editor that accept the cell data objects UsrPrmNode returns.
         UnderlyingModel.AddColumn(strings.TreetableColumnName, System.Windows.Forms.HorizontalAlignment.Left, MyLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
         UnderlyingModel.AddColumn(strings.TreetableColumnValue, System.Windows.Forms.HorizontalAlignment.Left, SercosGenericCellTreeTableViewRenderer.Generic, MyGenericCellTreeTableViewEditor.Editor, true);
         UnderlyingModel.AddColumn(strings.TreetableColumnType, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
         UnderlyingModel.AddColumn(strings.TreetableColumnDefault, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

         // fill model
         Refill();
      }

      public void Refill()
      {
         // Conditions are run before the sets are read, so the rebuilt tree is based on their
         // result.
         this._editor.Conditions.DoConditions();

         // ClearRootNodes discards the old model nodes, so expansion is captured now and later
         // matched back by section name rather than by reference.
         ArrayList arExpanded = new ArrayList();
         StoreExpanded(arExpanded, this._view.Nodes);

         UnderlyingModel.ClearRootNodes();
         // The loop index i becomes each node's key into DataImage and DefDataImage, so every node
         // built from set i reads byte array i.
         for (int i = 0; i < this._editor.Conditions.Parameters.Count; i++)
         {
            SercosPropritaryParameterSet paramSet = this._editor.Conditions.Parameters[i];
            // An exception while adding a set's parameters is swallowed: parameters already added
            // stay in the tree, the rest of that set is skipped, and later sets are still
            // processed.
            try
            {
               foreach (SercosParameter param in paramSet.Parameters)
               {
                  RefillModel(param, null, i);
               }
            }
            catch
            {
            }
         }

         RestoreExpanded(arExpanded, this._view.Nodes);
      }

      /// <summary>
      /// Collects, depth-first, the model nodes behind expanded view nodes; children of collapsed
      /// nodes are not visited.
      /// </summary>
      internal void StoreExpanded(ArrayList arExpanded, TreeTableViewNodeCollection treeNodes)
      {
         foreach (TreeTableViewNode node in treeNodes)
         {
            if (node.Expanded)
            {
               ITreeTableNode mn = this._view.GetModelNode(node);
               arExpanded.Add(mn);

               StoreExpanded(arExpanded, node.Nodes);
            }
         }
      }

      /// <summary>
      /// Expands every view node whose model node is a section whose name equals that of any stored
      /// section, then recurses. Parameter nodes are never matched, and sections sharing a name are
      /// all expanded if one of them was.
      /// </summary>
      internal void RestoreExpanded(ArrayList arExpanded, TreeTableViewNodeCollection treeNodes)
      {
         foreach (TreeTableViewNode node in treeNodes)
         {
            ITreeTableNode mn = this._view.GetModelNode(node);
            foreach (ITreeTableNode arnode in arExpanded)
            {
               if (arnode is UsrPrmSection && mn is UsrPrmSection)
               {
                  if ((arnode as UsrPrmSection).Section.stSectionName == (mn as UsrPrmSection).Section.stSectionName)
                  {
                     node.Expand();
                  }
               }

            }
            RestoreExpanded(arExpanded, node.Nodes);
         }
      }

      /// <summary>
      /// Adds one parameter or section under parent, or as a root when parent is null, recursing
      /// into section contents. Invisible parameters add nothing, while sections are added even
      /// when none of their contents are visible. iParamIndex is passed unchanged to every
      /// descendant.
      /// </summary>
      internal void RefillModel(SercosParameter sercosParam, UsrPrmSection parent, int iParamIndex)
      {
         if (!sercosParam.IsSection)
         {
            SercosPropritaryParameter param = sercosParam as SercosPropritaryParameter;
            if (!param.IsVisible)
            {
               return;
            }

            if (parent == null)
            {
               UsrPrmNode newNode = new UsrPrmNode(this, param, iParamIndex);
               this.UnderlyingModel.AddRootNode(newNode);
            }
            else
            {
               // The UsrPrmNode constructor appends itself to parent._children, which must happen
               // before GetIndex so the inserted event carries a real position instead of -1.
               UsrPrmNode newNode = new UsrPrmNode(this, param, iParamIndex, parent);
               RaiseInserted(new TreeTableModelEventArgs(parent, parent.GetIndex(newNode), newNode));
            }
         }
         else
         {
            UsrPrmSection newNode;
            if (parent == null)
            {
               newNode = new UsrPrmSection(this, sercosParam as SercosPropritarySection, null);
               this.UnderlyingModel.AddRootNode(newNode);
            }
            else
            {
               newNode = new UsrPrmSection(this, sercosParam as SercosPropritarySection, parent);
               RaiseInserted(new TreeTableModelEventArgs(parent, parent.GetIndex(newNode), newNode));
            }

            // Recursion runs after the section is attached, so its children are appended to it in
            // the set's order.
            foreach (SercosParameter param in newNode.Section.Parameters)
            {
               RefillModel(param, newNode, iParamIndex);
            }
         }
      }

      /// <summary>
      /// Holds the data images every UsrPrmNode leaf reads and writes; fetched from Conditions on
      /// each access rather than cached here.
      /// </summary>
      public IUsrPrmContainer UsrPrm
      {
         get
         {
            return this._editor.Conditions.UsrPrm;
         }
      }

      public bool Symbolic
      {
         get
         {
            return this._symbolic;
         }
         set
         {
            this._symbolic = value;
         }
      }

      /// <summary>
      /// Notify listeners that the specified node has been changed. 
      /// </summary>
      /// <param name="node"> the node that has been changed </param>
      public void RaiseChanged(ITreeTableNode node)
      {
         if (node == null)
         {
            throw new ArgumentNullException("node");
         }
         // Root nodes have no Parent, so their position is taken from the model's Sentinel node
         // instead.
         int childIndex = node.Parent != null ? node.Parent.GetIndex(node) : UnderlyingModel.Sentinel.GetIndex(node);
         RaiseChanged(new TreeTableModelEventArgs(node, childIndex, node));
      }

      /// <summary>
      /// Raises a change for the model node behind each view node, recursing through each view
      /// node's child collection.
      /// </summary>
      internal void Invalidate(TreeTableViewNodeCollection treeNodes)
      {
         foreach (TreeTableViewNode node in treeNodes)
         {
            ITreeTableNode mn = this._view.GetModelNode(node);
            if (mn != null)
            {
               this.RaiseChanged(mn);
            }
            this.Invalidate(node.Nodes);
         }
      }

      /// <summary>
      /// Notify listeners that the model is completely changed. 
      /// </summary>
      public void Invalidate()
      {
         this.Invalidate(this._view.Nodes);
      }
   }

   #region UsrPrm container

   /// <summary>
   /// Holds the working byte images and the default byte images, keyed by parameter set index.
   /// </summary>
   internal class UsrPrmContainer : IUsrPrmContainer
   {
      private Dictionary<int, byte[]> _dataImage;
      private Dictionary<int, byte[]> _default;
      private bool _symbolic;

      public UsrPrmContainer(Dictionary<int, byte[]> dataImage, Dictionary<int, byte[]> defDataImage, bool symbolic)
      {
         this._dataImage = dataImage;
         this._default = defDataImage;
         this._symbolic = symbolic;
      }

      public Dictionary<int, byte[]> DataImage
      {
         get { return this._dataImage; }
         set { this._dataImage = value; }
      }

      public Dictionary<int, byte[]> DefDataImage
      {
         get { return this._default; }
         set { this._default = value; }
      }

      /// <summary>
      /// Replaces DataImage with a new dictionary of cloned default arrays, so later edits don't
      /// alter the defaults; null entries stay null. Code still holding the previous dictionary
      /// keeps seeing the old values.
      /// </summary>
      public void SetToDefault()
      {
         this._dataImage = new Dictionary<int, byte[]>();
         foreach (KeyValuePair<int, byte[]> entry in this._default)
         {
            this._dataImage.Add(entry.Key, entry.Value == null ? null : (byte[])entry.Value.Clone());
         }
      }

      public bool Symbolic
      {
         get
         {
            return this._symbolic;
         }
         set
         {
            this._symbolic = value;
         }
      }
   }

   #endregion UsrPrm container

   #region UsrPrm entries

   /// <summary>
   /// A group node that keeps its own child count beside the list, reports no parent, returns -1
   /// from GetIndex and is never editable; setting and swapping do nothing.
   /// </summary>
   internal class UsrPrmGroupNode : ITreeTableNode
   {
      protected int _childCount;
      protected List<ITreeTableNode> _children = new List<ITreeTableNode>();
      /// <summary>
      /// Shown in column 0 only; every other column gives an empty string.
      /// </summary>
      private string _value = string.Empty;

      public UsrPrmGroupNode(string name)
      {
         this._value = name;
      }

      public void AddChild(ITreeTableNode node)
      {
        _children.Add(node);
        this._childCount++;
      }

      public int ChildCount
      {
         get { return this._childCount; }
      }

      public ITreeTableNode GetChild(int nIndex)
      {
         return _children[nIndex];
      }

      public int GetIndex(ITreeTableNode node)
      {
         return -1;
      }

      public object GetValue(int nColumnIndex)
      {
         if (nColumnIndex == 0)
         {
            return this._value;
         }
         return string.Empty;
      }

      public bool HasChildren
      {
         get { return this._childCount > 0;  }
      }

      public bool IsEditable(int nColumnIndex)
      {
         return false;
      }

      public ITreeTableNode Parent
      {
         get { return null; }
      }

      public void SetValue(int nColumnIndex, object value)
      {
      }

      public void SwapChildren(int nIndex1, int nIndex2)
      {
      }
   }

   /// <summary>
   /// Section node whose children list is filled by the child constructors rather than by an add
   /// method; the section name is shown in column 0 only.
   /// </summary>
   internal class UsrPrmSection : ITreeTableNode
   {
      private SercosPropritarySection _section;
      internal ArrayList _children = new ArrayList();
      private UsrPrmSection _parent;
      private ConfigParameterUsrPrmTreeModel _model;

      public SercosPropritarySection Section
      {
         get { return this._section; }
      }

      public UsrPrmSection(ConfigParameterUsrPrmTreeModel model, SercosPropritarySection section, UsrPrmSection parent)
      {
         this._section = section;
         this._parent = parent;
         this._model = model;
         // Registering with the parent here is what lets GetIndex on the parent find this node
         // when RefillModel raises the insert.
         if (parent != null)
         {
            parent._children.Add(this);
         }
      }

      public int ChildCount
      {
         get { return this._children.Count; }
      }

      public ITreeTableNode GetChild(int nIndex)
      {
         // An index at or past the end returns null instead of throwing.
         if (nIndex < this._children.Count)
         {
            return (ITreeTableNode)_children[nIndex];
         }
         return null;
      }

      public int GetIndex(ITreeTableNode node)
      {
         return this._children.IndexOf(node);
      }

      public object GetValue(int nColumnIndex)
      {
         switch (nColumnIndex)
         {
            case 0:
               return this._section.stSectionName;
            default:
               return string.Empty;
         }
      }

      public bool HasChildren
      {
         get { return this.ChildCount > 0; }
      }

      public bool IsEditable(int nColumnIndex)
      {
         return false;
      }

      public ITreeTableNode Parent
      {
         get { return this._parent; }
      }

      public void SetValue(int nColumnIndex, object value)
      {
      }

      public void SwapChildren(int nIndex1, int nIndex2)
      {
      }


   }

   /// <summary>
   /// Leaf for one parameter: it decodes its value and default from the set's byte images for
   /// display and encodes edits back at the parameter's bit offset.
   /// </summary>
   internal class UsrPrmNode : ITreeTableNode
   {
      private SercosPropritaryParameter _param;
      /// <summary>
      /// Maps each enum value to its name, used for choice lists and for the default column.
      /// </summary>
      private Hashtable _cellItems = new Hashtable();
      private ConfigParameterUsrPrmTreeModel _model;
      /// <summary>
      /// Index of the parameter set this leaf came from, used as the key into DataImage and
      /// DefDataImage.
      /// </summary>
      private int _iUsrParamIndex;
      private UsrPrmSection _parent;

      public SercosPropritaryParameter SercosParam
      {
         get
         {
            return this._param;
         }
      }


      public UsrPrmNode(ConfigParameterUsrPrmTreeModel model, SercosPropritaryParameter param, int iUsrParamIndex, UsrPrmSection parent)
      {
         this._parent = parent;
         if (parent != null)
         {
            parent._children.Add(this);
         }
         PrmNode(model, param, iUsrParamIndex);
      }

      public UsrPrmNode(ConfigParameterUsrPrmTreeModel model, SercosPropritaryParameter param, int iUsrParamIndex)
      {
        PrmNode(model, param, iUsrParamIndex);
      }
 
      public void PrmNode(ConfigParameterUsrPrmTreeModel model, SercosPropritaryParameter param, int iUsrParamIndex)
      {
         this._model = model;
         this._param = param;
         this._iUsrParamIndex = iUsrParamIndex;

         // Only the first name for a repeated enum value is kept; later duplicates are skipped
         // instead of making Hashtable.Add throw.
         if (param.possibleValueList != null)
         {
            _cellItems = new Hashtable(param.possibleValueList.Count);
            foreach (PossibleValue posVal in param.possibleValueList)
            {
               if (!_cellItems.Contains(posVal.lEnumValue))
               {
                  _cellItems.Add(posVal.lEnumValue, posVal.stEnumString);
               }
            }
         }
      }

      public int ChildCount
      {
         get
         {
            return 0;
         }
      }

      public ITreeTableNode GetChild(int nIndex)
      {
         throw new InvalidOperationException("No children are defined for this kind of node");
      }

      public int GetIndex(ITreeTableNode node)
      {
         return -1;
      }

      /// <summary>
      /// Parses range-cell text as a decimal long under the current culture, allowing surrounding
      /// white space and, only when bSigned, a sign: " -5 " gives -5 when signed and throws
      /// FormatException otherwise.
      /// </summary>
      private long Range32ValueConverter(string stValue, bool bSigned)
      {
         NumberStyles styles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite;
         if (bSigned)
         {
            styles |= NumberStyles.AllowLeadingSign;
         }
         return long.Parse(stValue, styles);
      }

      public object GetValue(int nColumnIndex)
      {
         switch (nColumnIndex)
         {
            case ConfigParameterUsrPrmTreeModel.COLIDX_PARAMETER:
               if (string.IsNullOrEmpty(this._param.stParameterName))
               {
                  return string.Empty;
               }
               return this._param.stParameterName;

            case ConfigParameterUsrPrmTreeModel.COLIDX_VALUE:
               // Offsets are in bits and divided by 8 to find the starting byte, so a parameter at
               // bit offset 16 starts at byte 2.
               byte[] byArrDataImage = this._model.UsrPrm.DataImage[this._iUsrParamIndex];
               long lValue = 0;
               // String HAS to be first, otherwise the stDatatype of a String will be set to BYTE
               if (this._param.stDatatype == "String")
               {
                  string stValue = PrmDataUtil.GetValueAsString(byArrDataImage, this._param.uiOffset / 8, this._param.DataType).Trim();
                  // The second argument is the size in bytes, so a 256-bit string gets a maximum
                  // length of 32.
                  return new LabelCellTreeTableViewCellData(stValue, ((int)this._param.uiBitSize/8));
               }
               else
               {
                  DataType eDataType = this._param.DataType;
                  lValue = PrmDataUtil.GetValue(byArrDataImage, this._param.uiOffset / 8, eDataType, this._param.IsBigEndian);
                  if (this._param.possibleValueList != null && this._param.possibleValueList.Count > 0)
                  {
                     // The flags classify the list: bValueFound turns true if any entry is
                     // editable, bOnlyFixedValues turns false if any entry is not. A mixed list
                     // yields the combined cell, a list with no editable entry yields a plain
                     // choice, and a list of only editable entries falls through to the range
                     // cell.
                     bool bOnlyFixedValues = true;
                     bool bValueFound = false; // is value without name
                     int index = 0;
                     int valueIndex = 0;
                     foreach (PossibleValue value in this._param.possibleValueList)
                     {
                        if (value.bValueEditable)
                        {  // editable item
                           bValueFound = true;
                        }
                        else
                        {   // fixed value
                           bOnlyFixedValues = false;
                        }
                        // index ends as the position in possibleValueList of the last entry equal
                        // to lValue, or 0 when none is equal; no sign extension is applied in this
                        // comparison.
                        if (value.lEnumValue == lValue)
                        {
                           index = valueIndex;
                        }
                        valueIndex++;
                     }
                     if (bValueFound && !bOnlyFixedValues)
                     {  // it's one or more fixed values and a value without a name
                        return new FixedChoiceAndValueCellTreeTableViewCellData(index, this._param.possibleValueList, lValue);
                     }

                     try
                     {
                        ArrayList values = new ArrayList();
                        string selection = string.Empty;
                        // Items are inserted at the front, so values is the Hashtable's
                        // enumeration order reversed; selection and index below are both computed
                        // against this list, keeping them consistent.
                        foreach (DictionaryEntry entry in this._cellItems)
                        {
                           if (this._model.Symbolic)
                           {
                              values.Insert(0, entry.Value);
                              if (entry.Key is long)
                              {
                                 long key = (long)entry.Key;
                                 // Keys are sign-extended from the type's size before comparing
                                 // with lValue: for a signed 1-byte type, key 200 has bit 7 set
                                 // and becomes 200 | (-1L << 8) = -56.
                                 if (eDataType.IsSigned && ((key & (1 << (eDataType.Size * 8 - 1))) != 0))
                                 {
                                    key = key | (-1L << (eDataType.Size * 8));
                                 }
                                 if (key == lValue)
                                 {
                                    selection = (string)entry.Value;
                                 }
                              }
                           }
                           else
                           {
                              values.Insert(0, entry.Key);
                           }
                        }

                        // Symbolic mode picks the first entry with the selected name, otherwise
                        // the first key equal to lValue; with no match, index keeps the value from
                        // the earlier loop.
                        for (int i = 0; i < values.Count; i++)
                        {
                           if (this._model.Symbolic)
                           {
                              if (selection == (string)values[i])
                              {
                                 index = i;
                                 break;
                              }
                           }
                           else if ((long)values[i] == lValue)
                           {
                              index = i;
                              break;
                           }
                        }
                        // When bValueFound is true nothing is returned here and the code goes on
                        // to the range cell.
                        if (!bValueFound)
                        {
                           return new FixedChoiceCellTreeTableViewCellData(index, values);
                        }
                     }
                     catch
                     {
                     }
                  }
                  long lMaximum = this._param.lMaximimum;
                  long lMinimum = this._param.lMinimum;

                  // Limits are narrowed to what uiBitSize can hold: 8 signed bits cap the range at
                  // -128..127, 8 unsigned bits at 0..255.
                  if (this._param.DataType.IsSigned)
                  {
                     lMaximum = System.Math.Min(lMaximum, (1L << (int)this._param.uiBitSize - 1) - 1);
                     lMinimum = System.Math.Max(lMinimum, -(1L << (int)this._param.uiBitSize - 1));
                  }
                  else
                  {
                     lMaximum = System.Math.Min(lMaximum, (1L << (int)this._param.uiBitSize) - 1);
                     lMinimum = System.Math.Max(lMinimum, 0);
                  }

                  // The current value is passed as decimal text, and Range32ValueConverter parses
                  // what the user types.
                  Range32CellTreeTableViewCellData txtctvcd = new Range32CellTreeTableViewCellData(
                      lValue.ToString(),
                      lMinimum,
                      lMaximum,
                      this._param.DataType.IsSigned,
                      new Range32CellTreeTableViewCellData.Range32ValueConverter(Range32ValueConverter));
                  return txtctvcd;

               }


            case ConfigParameterUsrPrmTreeModel.COLIDX_DATATYPE:
               return this._param.stDatatype;
            case ConfigParameterUsrPrmTreeModel.COLIDX_DEFAULTVALUE:
               byte[] byArrDefault = this._model.UsrPrm.DefDataImage[this._iUsrParamIndex];
               long lDefault = 0;
               // String HAS to be first, otherwise the stDatatype of a String will be set to BYTE
               if (this._param.stDatatype == "String")
               {
                  string stDefault = PrmDataUtil.GetValueAsString(byArrDefault, this._param.uiOffset / 8, this._param.DataType).Trim();
                  return stDefault;
               }
               else
               {
                  DataType eDataType = this._param.DataType;
                  // Same decoding as the value column, but from DefDataImage.
                  lDefault = PrmDataUtil.GetValue(byArrDefault, this._param.uiOffset / 8, eDataType, this._param.IsBigEndian);
                  if (this._param.possibleValueList != null && this._param.possibleValueList.Count > 0)
                  {
                     // Returns the name when Symbolic and the name is non-empty, else the enum key
                     // itself; with no matching key, control falls through to the decimal text
                     // below.
                     foreach (DictionaryEntry entry in this._cellItems)
                     {
                        if (entry.Key is long)
                        {
                           long key = (long)entry.Key;
                           if (eDataType.IsSigned && ((key & (1 << (eDataType.Size * 8 - 1))) != 0))
                           {
                              key = key | (-1L << (eDataType.Size * 8));
                           }
                           if (key == lDefault)
                           {
                              if(this._model.Symbolic && !string.IsNullOrEmpty(entry.Value.ToString()))
                                return entry.Value;
                              else
                                 return entry.Key;
                           }
                        }
                     }
                  }
               }
               return lDefault.ToString();
            default:
               return null;
         }
      }

      public bool HasChildren
      {
         get
         {
            return false;
         }
      }

      /// <summary>
      /// Only the value column of a parameter whose IsReadonly is false can be edited.
      /// </summary>
      public bool IsEditable(int nColumnIndex)
      {
         if (nColumnIndex == ConfigParameterUsrPrmTreeModel.COLIDX_VALUE && this._param.IsReadonly == false)
            return true;
         else
            return false;
      }

      public ITreeTableNode Parent
      {
         get
         {
            return this._parent;
         }
      }

      /// <summary>
      /// Only column 1 is handled. lValue is derived from the kind of cell data passed in, then
      /// written at the parameter's byte offset.
      /// </summary>
      public void SetValue(int nColumnIndex, object value)
      {
         if (nColumnIndex == 1)
         {
            byte[] byArrDataImage = this._model.UsrPrm.DataImage[this._iUsrParamIndex];
            long lValue = 0;
            if (typeof(Range32CellTreeTableViewCellData).IsAssignableFrom(value.GetType()))
            {  // Value edited as text
               Range32CellTreeTableViewCellData stvcd = (Range32CellTreeTableViewCellData)value;
               IConverterFromIEC converter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
               TypeClass dummy;
               object result;
               // If the IEC conversion throws, lValue stays 0 and 0 is written.
               try
               {
                  converter.GetInteger(stvcd.Value, out result, out dummy);
                  lValue = Convert.ToInt64(result);
               }
               catch
               {
               }
            }
            if (typeof(FixedChoiceAndValueCellTreeTableViewCellData).IsAssignableFrom(value.GetType()))
            {  // it's a combo box with name/value
               lValue = ((FixedChoiceAndValueCellTreeTableViewCellData)value).Value;
            }
            else if (typeof(FixedChoiceCellTreeTableViewCellData).IsAssignableFrom(value.GetType()))
            {  // it's a combo box without editable values
               if (this._param.possibleValueList != null && this._param.possibleValueList.Count > 0)
               {
                  FixedChoiceCellTreeTableViewCellData fcvc = (FixedChoiceCellTreeTableViewCellData)value;
                  // Symbolic items are names, mapped back to a key by scanning _cellItems; if
                  // several keys share that name the last one enumerated wins, and no match leaves
                  // 0. Non-symbolic items are the long keys themselves.
                  if (this._model.Symbolic)
                  {
                     string selectedValue = (string)fcvc.Items[fcvc.Selection];
                     foreach (DictionaryEntry entry in this._cellItems)
                     {
                        if (entry.Key is long && (string)entry.Value == selectedValue)
                        {
                           lValue = (long)entry.Key;
                        }
                     }
                  }
                  else
                  {
                     lValue = (long)fcvc.Items[fcvc.Selection];
                  }
               }
            }

            DataType eDataType = this._param.DataType;
            if (byArrDataImage != null)
            {
               if (this._param.stDatatype == "String")
               {
                  // Bytes from the start byte up to, but not including, (uiOffset + uiBitSize) / 8
                  // are zeroed first, so a shorter string leaves none of the old text behind;
                  // indexes past the array end are skipped. Offset 0 with size 64 clears bytes 0
                  // to 7.
                  for (uint i = this._param.uiOffset / 8; i < (this._param.uiOffset + this._param.uiBitSize) / 8; i++)
                  {
                     if (i < byArrDataImage.Length)
                     {
                        byArrDataImage[i] = 0;
                     }
                  }
                  // value.ToString() gives the cell data's text.
                  PrmDataUtil.SetValueAsString(byArrDataImage, this._param.uiOffset / 8, eDataType, value.ToString());
               }
               else
               {
                  PrmDataUtil.SetValue(byArrDataImage, this._param.uiOffset / 8, eDataType, lValue,this._param.IsBigEndian);
               }
            }
            // The change is raised even when DataImage had no array for this index and nothing was
            // written.
            this._model.RaiseChanged(this);

            // if Value is changed check if there are other conditioned parameters
            if (this._param.possibleValueList != null)
            {
               // A full Refill runs when any possible value of this parameter carries conditions,
               // re-evaluating them and rebuilding the tree, so the view then shows new node
               // objects.
               bool bDoConditions = false;
               foreach(PossibleValue posValue in this._param.possibleValueList)
               {
                  if(posValue.conditionList!=null && posValue.conditionList.Count >0)
                  {
                     bDoConditions = true;
                  }
               }
               if (bDoConditions)
               {
                  _model.Refill();
               }
            }
         }
      }

      public void SwapChildren(int nIndex1, int nIndex2)
      {
      }
   }

   #endregion UsrPrm entries

   /// <summary>
   /// Turns text into a number with the language model's scanner, reading only the first token,
   /// plus a leading minus in the second form.
   /// </summary>
   internal abstract class ParameterUtil
   {
      public static long GetNumeric(string stvalue)
      {
         IToken dummyToken = null;
         ulong dummyValue = 0;
         bool dummyBoolean = false;
         Operator dummyOperator;

         bool dummyBoolean2 = false;
         IScanner sca = SystemInstances.LanguageModelMgr.CreateScanner(stvalue, false, false, false, false);
         sca.GetNext(out dummyToken);
         // A first token that isn't an integer leaves the result 0.
         if (dummyToken.Type == TokenType.Integer)
         {
            sca.GetInteger(dummyToken, out dummyValue, out dummyBoolean, out dummyOperator, out dummyBoolean2);
         }
         // When the scanner's first boolean output is set, the value is returned through an int
         // cast instead of directly as a long.
         if (dummyBoolean)
         {
            return (int)dummyValue;
         }
         return (long)dummyValue;
      }

      public static long GetNumeric(string stvalue, bool bSigned)
      {
         IToken dummyToken = null;
         ulong dummyValue = 0;
         bool dummyBoolean = false;
         bool dummySigned = false;
         Operator dummyOperator;
         bool dummyBoolean2 = false;
         IScanner sca = SystemInstances.LanguageModelMgr.CreateScanner(stvalue, false, false, false, false);
         sca.GetNext(out dummyToken);
         // A leading Subtract operator is consumed and remembered, and the following integer is
         // negated, so "-12" returns -12.
         if (dummyToken.Type == TokenType.Operator && sca.GetOperator(dummyToken) == Operator.Subtract)
         {
            dummySigned = true;
            sca.GetNext(out dummyToken);
         }
         if (dummyToken.Type == TokenType.Integer)
         {
            sca.GetInteger(dummyToken, out dummyValue, out dummyBoolean, out dummyOperator, out dummyBoolean2);
         }
         if (dummySigned)
         {
            return -(long)dummyValue;
         }
         return (long)dummyValue;
      }
   }
}
