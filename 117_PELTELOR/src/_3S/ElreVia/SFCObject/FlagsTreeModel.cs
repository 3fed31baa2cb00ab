/*
 * Adapts a FlagsProvider to the tree table as four columns (use, variable, declare, description)
 * with one childless root node per provider entry. Each FlagNode stores only the model and its
 * entry index, and reads or writes the provider's FlagDefinition on every call, so the table shows
 * the provider's current values. Checkbox edits in the use and declare columns are written into
 * the definition and followed by a changed event for that row. FlagDefinition supplies each flag's
 * fixed variable name and localized description from parallel tables indexed by the flag's integer
 * value, and FlagsProvider is the abstract source of definitions.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.SFCObject
{
    public class FlagsTreeModel : AbstractTreeTableModel
    {
        #region const

        /// <summary>
        /// Column positions must match the order of the AddColumn calls in the constructor, because
        /// the nodes switch on these indices.
        /// </summary>
        public const int COLIDX_USE = 0;
        public const int COLIDX_VARIABLE = 1;
        public const int COLIDX_DECLARE = 2;
        public const int COLIDX_DESCRIPTION = 3;
       
        #endregion

        #region construction

        /// <summary>
        /// The provider is read once here for its Count, so a change in the number of entries shows
        /// only in a newly built model, such as the one FlagsControl.Reload creates. A null
        /// provider throws when Refill reads Count.
        /// </summary>
        public FlagsTreeModel(FlagsProvider provider)
		{
            _provider = provider;

            this.UnderlyingModel.AddColumn(Strings.GetString("Flags.Column.Use"), HorizontalAlignment.Left,
                CheckBoxTreeTableViewRenderer.CheckBox, CheckBoxTreeTableViewEditor.CheckBox, true);
            this.UnderlyingModel.AddColumn(Strings.GetString("Flags.Column.Variable"), HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            this.UnderlyingModel.AddColumn(Strings.GetString("Flags.Column.Declare"), HorizontalAlignment.Left,
                CheckBoxTreeTableViewRenderer.CheckBox, CheckBoxTreeTableViewEditor.CheckBox, true);
            this.UnderlyingModel.AddColumn(Strings.GetString("Flags.Column.Description"), HorizontalAlignment.Left,
                LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
         
            Refill(provider);
            



		}
        #endregion

        #region Methods
        public FlagsProvider Provider
        {	
            get
            {
                return _provider;
            }
        }

        /// <summary>
        /// For a FlagNode, Parent is always null, so the index is taken from the sentinel; the same
        /// node is passed as both the event's node and its child argument.
        /// </summary>
        public void RaiseChanged(ITreeTableNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            int nIndex;
            if (node.Parent != null)
            {
                nIndex = node.Parent.GetIndex(node);
            }
            else
            {
                nIndex = this.UnderlyingModel.Sentinel.GetIndex(node);
            }

            base.RaiseChanged(new TreeTableModelEventArgs(node, nIndex, node));
        }

        /// <summary>
        /// Signals one structure change using the first root row and a null parent instead of one
        /// change per row; with zero rows no event is raised at all.
        /// </summary>
        public void Invalidate()
        {
            if (this.UnderlyingModel.Sentinel.ChildCount > 0)
            {
                ITreeTableNode node = this.UnderlyingModel.Sentinel.GetChild(0);
                int nIdx;
                if (node.Parent != null)
                {
                    nIdx = node.Parent.GetIndex(node);
                }
                else
                {
                    nIdx = this.UnderlyingModel.Sentinel.GetIndex(node);
                }
                base.RaiseStructureChanged(new TreeTableModelEventArgs(null, nIdx, node));
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Clears the existing roots and adds one FlagNode per index 0..Count-1. For Count 3, the
        /// rows hold indices 0, 1 and 2 in provider order; Count 0 leaves the table empty.
        /// </summary>
        private void Refill(FlagsProvider provider)
        {
            this.UnderlyingModel.ClearRootNodes();
            {
                for (int i = 0; i < provider.Count; ++i)
                {
                    FlagNode node = new FlagNode(this, i); 
                    this.UnderlyingModel.AddRootNode(node);
                }
                
            }
            
        }

        #endregion

        #region  members

        FlagsProvider _provider = null;
        #endregion
    }

    /// <summary>
    /// A row for one provider entry. It has no children and no parent, so GetChild and SwapChildren
    /// throw and GetIndex answers -1 for any node.
    /// </summary>
    class FlagNode : ITreeTableNode
    {
      
        #region Construction
        public FlagNode(FlagsTreeModel model, int idx)
        {
            _model = model;
            _idx = idx;
        }

        #endregion
        #region ITreeTableNode Members

        public bool HasChildren
        {
            get
            {
                return false;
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

        public ITreeTableNode Parent
        {
            get
            {
                return null;
            }
        }

        public int GetIndex(ITreeTableNode node)
        {
            return -1;               
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            throw new InvalidOperationException("No children are defined for this kind of node");
        }

        /// <summary>
        /// Only the two checkbox columns can be edited; the variable name, the description and any
        /// unknown index are read-only.
        /// </summary>
        public bool IsEditable(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case FlagsTreeModel.COLIDX_USE:
                    return true;
                case FlagsTreeModel.COLIDX_VARIABLE:
                    return false;
                case FlagsTreeModel.COLIDX_DECLARE:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Looks the definition up again on each call instead of caching it; an unknown column
        /// yields an empty string.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
           
            switch (nColumnIndex)
            {
                case FlagsTreeModel.COLIDX_USE:
                    FlagDefinition du = _model.Provider[this._idx];
                    return du.Use;
                case FlagsTreeModel.COLIDX_VARIABLE:
                    FlagDefinition dv = _model.Provider[this._idx];
                    return dv.Variable;
                case FlagsTreeModel.COLIDX_DECLARE:
                    FlagDefinition dd = _model.Provider[this._idx];
                    return dd.Declare;
                case FlagsTreeModel.COLIDX_DESCRIPTION:
                    FlagDefinition dde = _model.Provider[this._idx];
                    return dde.Description;
                default:
                    return String.Empty;
            }            
        }

        /// <summary>
        /// For the use and declare columns, value must be a boxed bool, or the cast throws before
        /// anything changes. Other columns are ignored and raise no event. The change event is
        /// raised even when the new value equals the old one.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
            bool bChanged = false;
            switch (nColumnIndex)
            {
                case FlagsTreeModel.COLIDX_USE:
                    FlagDefinition d = _model.Provider[this._idx];
                    d.Use = ((bool)value);
                    bChanged = true;
                    break;
                case FlagsTreeModel.COLIDX_DECLARE:
                    FlagDefinition d1 = _model.Provider[this._idx];
                    d1.Declare = ((bool)value);
                    bChanged = true;  
                    break;
            }
            if (bChanged)
            {
                _model.RaiseChanged(this);
            }
        }

        #endregion
        #region Members

        protected FlagsTreeModel _model = null;
        int _idx = -1;
        #endregion
    }

    /// <summary>
    /// Holds one flag. Subclasses decide where Use and Declare are stored, while the name and
    /// description come from the static tables below.
    /// </summary>
    public abstract class FlagDefinition
    {
        public FlagDefinition(Flags flag)
        {
            _flag = flag;
        }

        public string Variable
        {
            get
            {
                return FLAGS_VARIABLE[(int)_flag];
            }
        }

        public string Description
        {
            get
            {
                // The table holds resource keys, and the displayed text is looked up through
                // Strings on each call.
                return Strings.GetString(FLAGS_DESCRIPTION_ID[(int)_flag]);
            }
        }

        public abstract bool Use
        {
            get;
            set;
        }

        public abstract bool Declare
        {
            get;
            set;
        }

        /// <summary>
        /// The three tables are indexed by (int)_flag, so they must stay parallel and hold an entry
        /// for every flag value used. For example, index 7 gives variable SFCErrorStep, type STRING
        /// and description key Flag.Description.ErrorStep.
        /// </summary>
        public static readonly string[] FLAGS_VARIABLE =
			new string[] /*FlagNames*/ {
												  "SFCEnableLimit",
												  "SFCInit",
												  "SFCReset",
												  "SFCQuitError",
												  "SFCPause",
												  "SFCError",
												  "SFCTrans",
												  "SFCErrorStep",
												  "SFCErrorPOU",
												  "SFCCurrentStep",
												  "SFCTip",
												  "SFCTipMode",
                                                  "MAX",       // only sentinel
                                                  "SFCErrorAnalyzation",
                                                  "SFCErrorAnalyzationTable"
											  };
        /// <summary>
        /// Gives the declared type of each flag in the same order: positions 0-6, 10 and 11 are
        /// BOOL, positions 7-9 and 13 are STRING, and position 14 is an array type.
        /// </summary>
        public static readonly string[] FLAGS_VARIABLE_TYPE =
			new string[] /*FlagNames*/ {
												  "BOOL",
												  "BOOL",                     
                                                  "BOOL",
                                                  "BOOL",
                                                  "BOOL",
                                                  "BOOL",
                                                  "BOOL",
                                                  "STRING",
                                                  "STRING",
                                                  "STRING",
                                                  "BOOL",
                                                  "BOOL",
                                                  "FFFFFF",		// only sentinel
                                                  "STRING",   
                                                  "ARRAY [0..TABLE_UPPER_BOUND] OF ExpressionResult"
            };
        protected static readonly string[] FLAGS_DESCRIPTION_ID =
			new string[] /*FlagNames*/ {
												  "Flag.Description.EnableLimit",
												  "Flag.Description.Init",
                                                  "Flag.Description.Reset",
                                                  "Flag.Description.QuitError",
                                                  "Flag.Description.Pause",
                                                  "Flag.Description.Error",
                                                  "Flag.Description.Trans",
                                                  "Flag.Description.ErrorStep",
                                                  "Flag.Description.ErrorPOU",
                                                  "Flag.Description.CurrentStep",
                                                  "Flag.Description.Tip",
                                                  "Flag.Description.TipMode",
                                                  "Flag.Description.MaxFlags",  // only sentinel
                                                  "Flag.Description.SFCErrorAnalyzation",
                                                  "Flag.Description.SFCErrorAnalyzationTable"
											  };

        protected Flags _flag;
    }

    /// <summary>
    /// Abstract source of flag rows. Count fixes how many rows FlagsTreeModel creates, and the
    /// indexer is called with 0..Count-1 on every cell read or write.
    /// </summary>
    public abstract class FlagsProvider
    {
        protected FlagsProvider()
        {
        }

        public abstract int Count
        {
            get;
        }

        public abstract FlagDefinition this[int idx]
        {
            get;
        }

        /// <summary>
        /// Called before each edit in FlagsControl; returning false cancels that edit.
        /// </summary>
        public abstract bool GetWriteCopy();
    }
}
