/*
 * Represents one leaf row of the parameter table, showing a VariableInfo across four columns and
 * accepting edits to the value column only. GetValue maps a column index to an icon with the name,
 * the type text, the current value expression text or the comment, and uses empty strings for
 * missing parts. SetValue parses typed text as an operand and keeps it only when it is a literal.
 * It then calls the owning model's RaiseChanged, which copies the value into the library item. The
 * navigation members report no children and no parent.
 */
using System;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
    internal class ParameterTreeTableNode : ITreeTableNode
    {
        /// <summary>
        /// These indexes must match the order in which ParameterTreeTableModel adds its columns.
        /// </summary>
        private const int COLIDX_NAME = 0;
        private const int COLIDX_TYPE = 1;
        private const int COLIDX_INITIAL = 2;
        private const int COLIDX_COMMENT = 3;

        private VariableInfo _variableInfo;
        private ParameterTreeTableModel _model;


        /// <summary>
        /// Shared by every node and created once, in the static constructor.
        /// </summary>
        private static readonly Image s_imageVarParameter;

        static ParameterTreeTableNode()
        {
            // The icon resource is looked up relative to InputsOutputsTreeTableNode's type, not
            // this one.
            Icon icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(InputsOutputsTreeTableNode),
                "PELTELOR.ElreVia.LibManEditor.Resources.VarParameter.ico");
            s_imageVarParameter = Bitmap.FromHicon(icon.Handle);
        }

        public ParameterTreeTableNode(VariableInfo variableInfo, ParameterTreeTableModel model)
        {
            if (variableInfo == null)
            {
                throw new ArgumentNullException("variableInfo");
            }
            _variableInfo = variableInfo;
            // The model is not null-checked, but SetValue calls it on every edit.
            _model = model;
        }

        public VariableInfo VariableInfo
        {
            get
            {
                return _variableInfo;
            }
        }
        #region ITreeTableNode Members

        public bool HasChildren
        {
            get { return false; }
        }

        public int ChildCount
        {
            get { return 0; }
        }

        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLIDX_NAME:
                    // Displays OrgName, while the model matches stored values by Name.
                    return new IconLabelTreeTableViewCellData(s_imageVarParameter, _variableInfo.Variable.OrgName);

                case COLIDX_TYPE:
                    if (_variableInfo.Variable.Type == null)
                    {
                        return string.Empty;
                    }
                    return _variableInfo.Variable.Type.ToString();

                case COLIDX_INITIAL:
                    if (_variableInfo.ExpInitialValue == null)
                    {
                        return string.Empty;
                    }
                    return _variableInfo.ExpInitialValue.ToString();

                case COLIDX_COMMENT:
                    if (_variableInfo.Variable.Comment == null)
                    {
                        return string.Empty;
                    }
                    return _variableInfo.Variable.Comment;
            }

            // Any index outside 0 to 3 throws.
            throw new ArgumentOutOfRangeException("nColumnIndex");
        }

        public void SetValue(int nColumnIndex, object value)
        {
            if (nColumnIndex != COLIDX_INITIAL)
            {
                throw new InvalidOperationException("This node is read-only.");
            }

            // A value that is not a string skips parsing, but the change is still raised.
            string stText = value as string;
            if (stText != null)
            {
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stText,false, false, false,false);
                IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
                IExpression expression = parser.ParseOperand();
                // Text that does not parse to a literal expression is discarded, and the previous
                // value stays. For example, "42" replaces the value, while input that yields a
                // non-literal operand leaves it unchanged.
                if (expression is ILiteralExpression)
                {
                    _variableInfo.ExpInitialValue = expression;
                }
            }
            // The event carries no parent and an index of -1; the model only reads Child.
            _model.RaiseChanged(new TreeTableModelEventArgs(null, -1, this));
        }

        /// <summary>
        /// Leaf node: index lookup always returns -1, SwapChildren does nothing and GetChild throws
        /// for any index.
        /// </summary>
        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            throw new ArgumentOutOfRangeException("nIndex");
        }

        /// <summary>
        /// Agrees with SetValue's guard, so only the value column accepts edits.
        /// </summary>
        public bool IsEditable(int nColumnIndex)
        {
            if (nColumnIndex == COLIDX_INITIAL)
            {
                return true;
            }
            return false;
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }

        #endregion

    }
}
