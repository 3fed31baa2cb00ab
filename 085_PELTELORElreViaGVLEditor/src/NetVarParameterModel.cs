/*
 * Shows a flat, editable table of network variable parameters and checks each edited value against
 * the parameter's declared type. NetVarParameterModel defines three columns and builds one
 * NetVarParameterNode per parameter in Refill. Each node reads name, value and default value
 * straight from its parameter and writes back only the value column. Before writing, CheckValue
 * parses the type name with a scanner and parser shared by all nodes, then rescans the text to
 * check that it forms exactly one literal of that type. Accepted edits update the parameter object
 * in place and raise the model's Changed event for that row.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.GVLEditor
{
    class NetVarParameterModel : AbstractTreeTableModel
    {
        /// <summary>
        /// Parameters are held by reference; nodes write edits straight into these objects.
        /// </summary>
        INetVarParameter[] _params;

        public NetVarParameterModel(INetVarParameter[] prms)
        {
            _params = prms;
            // The column order here fixes the indices the nodes use: 0 is the name, 1 the value
            // and 2 the default value. The last argument is true only for the value column, the
            // one IsEditable allows.
            UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TextParameter"), HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TextValue"), HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
            UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "TextDefaultValue"), HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
        }

        public void Refill()
        {
            // Clearing first makes Refill repeatable: calling it twice still yields one row per
            // parameter, in array order.
            UnderlyingModel.ClearRootNodes();
            System.Collections.ArrayList allParamNames = new System.Collections.ArrayList();
            NetVarParameterNode node;
            foreach (INetVarParameter _param in _params)
            {
                node = new NetVarParameterNode(_param, this);
                UnderlyingModel.AddRootNode(node);
                allParamNames.Add(_param.Name);
            }
        }
    }
    class NetVarParameterNode : ITreeTableNode
    {
        private const int COLIDX_PARAMETERNAME = 0;
        private const int COLIDX_PARAMETERVALUE = 1;
        private const int COLIDX_PARAMETEDEFAULTVALUE = 2;

        /// <summary>
        /// These are static, so one scanner, parser and token serve every node. CheckValue
        /// reinitializes the scanner before each use, and the parser was created on this same
        /// scanner.
        /// </summary>
        private static IScanner s_scanner = SystemInstances.LanguageModelMgr.CreateScanner("", false, false, false, false);
        private static IParser3 s_parser3 = (SystemInstances.LanguageModelMgr.CreateParser(s_scanner) as IParser3);
        private static IToken s_token;

        INetVarParameter _nwParam;
        NetVarParameterModel _model;

        public NetVarParameterNode(INetVarParameter nwParam, NetVarParameterModel model)
        {
            _nwParam = nwParam;
            _model = model;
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

        /// <summary>
        /// Indices follow the column order set in the model's constructor; any other index throws.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case NetVarParameterNode.COLIDX_PARAMETERNAME:
                    return _nwParam.Name;
                case NetVarParameterNode.COLIDX_PARAMETERVALUE:
                    return _nwParam.Value;
                case NetVarParameterNode.COLIDX_PARAMETEDEFAULTVALUE:
                    return _nwParam.DefaultValue;
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public void SetValue(int nColumnIndex, object value)
        {
            switch (nColumnIndex)
            {
                case NetVarParameterNode.COLIDX_PARAMETERVALUE:
                    // Surrounding whitespace is dropped before checking, so " 5 " is stored as
                    // "5".
                    string newValue = value as string;
                    newValue = newValue.Trim();
                    // A value that fails CheckValue is discarded silently: the parameter keeps its
                    // old value and no event is raised.
                    if (CheckValue(newValue))
                    {
                        _nwParam.Value = newValue;
                        // Notifies the model's listeners of the change, giving this node and its
                        // index among the root nodes.
                        _model.RaiseChanged(new TreeTableModelEventArgs(null, _model.Sentinel.GetIndex(this), this));
                    }
                    break;
                case NetVarParameterNode.COLIDX_PARAMETERNAME:
                // Name and default value are read-only; writes to them are ignored rather than
                // rejected.
                case NetVarParameterNode.COLIDX_PARAMETEDEFAULTVALUE:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        /// <summary>
        /// Nodes are leaves, so there are no children to locate, swap or return.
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

        public bool IsEditable(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case NetVarParameterNode.COLIDX_PARAMETERNAME:
                    return false;
                case NetVarParameterNode.COLIDX_PARAMETERVALUE:
                    return true;
                case NetVarParameterNode.COLIDX_PARAMETEDEFAULTVALUE:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }

        private bool CheckValue(string stValuePrm)
        {
            string stValue = stValuePrm;

            // IP-Address check....................
            if (_nwParam.Type.ToUpperInvariant() == "IPADDRESS")
            {
                try
                {

                    string[] stParts = stValue.Split('.');
                    if (stParts.Length != 4)
                        return false;

                    System.Net.IPAddress.Parse(stValue);
                }
                catch
                {
                    return false;
                }
                return true;
            }

            // Legal values....................
            bool conversionFailed = false;
            Operator errorOp = default(Operator);
            bool negative = false;
            ulong number = 0;
            ICompiledType type;

            // The type name is parsed first, through the shared scanner, to get its TypeClass. The
            // value scans below reinitialize the same scanner, so this step must come before them.
            s_scanner.Initialize(_nwParam.Type);
            type = s_parser3.ParseTypeDeclaration();
            if (null == type)
                return false;

            switch (type.Class)
            {
                case TypeClass.BYTE:
                case TypeClass.WORD:
                case TypeClass.DWORD:
                case TypeClass.LWORD:
                case TypeClass.SINT:
                case TypeClass.INT:
                case TypeClass.DINT:
                case TypeClass.LINT:
                case TypeClass.USINT:
                case TypeClass.UINT:
                case TypeClass.UDINT:
                case TypeClass.ULINT:
                    // Integer type	
                    s_scanner.Initialize(_nwParam.Type + "#" + stValue);
                    s_scanner.GetNext(ref s_token);
                    if (s_token.Type == TokenType.IntegerType)
                    {
                        s_scanner.GetInteger(s_token, ref number, ref negative, ref errorOp, ref conversionFailed);
                        // The scanner reports magnitude and sign separately. For INT, "-32768"
                        // gives 32768 against a limit of 0x8000 and passes, while "40000" gives
                        // 40000 against 0x7FFF and fails.
                        if (conversionFailed || number > MaxMagnitude(type.Class, negative))
                            return false;
                    }
                    else
                        return false;

                    break;

                case TypeClass.BOOL:
                    s_scanner.Initialize(stValue);
                    s_scanner.GetNext(ref s_token);
                    if (s_token.Type != TokenType.BoolLiteral)
                        return false;
                    break;

                case TypeClass.STRING:
                    // Any single quotes at either end are stripped and one pair is added back, so
                    // both abc and 'abc' are scanned as 'abc'.
                    stValue = stValue.Trim(new char[] { '\'' });
                    stValue = stValue.Insert(0, "\'");
                    stValue = stValue + "\'";
                    s_scanner.Initialize(stValue);
                    s_scanner.GetNext(ref s_token);
                    if (s_token.Type != TokenType.StringLiteral)
                        return false;
                    break;

                case TypeClass.WSTRING:
                    // Same wrapping as for STRING but with double quotes, as the scanner expects
                    // for a WSTRING literal token.
                    stValue = stValue.Trim(new char[] { '\"' });
                    stValue = stValue.Insert(0, "\"");
                    stValue = stValue + "\"";
                    s_scanner.Initialize(stValue);
                    s_scanner.GetNext(ref s_token);
                    if (s_token.Type != TokenType.WStringLiteral)
                        return false;
                    break;

                case TypeClass.REAL:
                case TypeClass.LREAL:
                    // Float type
                    s_scanner.Initialize(_nwParam.Type + "#" + stValue);
                    s_scanner.GetNext(ref s_token);
                    if (s_token.Type == TokenType.RealLiteral)
                    {
                        double d = 0;
                        s_scanner.GetReal(s_token, ref d, ref errorOp, ref conversionFailed);
                        if (conversionFailed)
                            return false;
                    }
                    else
                        return false;
                    break;

                case TypeClass.TIME:
                    // Time and date types are scanned as typed, without a prefix, so the entered
                    // text must itself form the whole literal.
                    s_scanner.Initialize(stValue);
                    s_scanner.GetNext(ref s_token);
                    if (s_token.Type == TokenType.TimeLiteral)
                    {
                        uint time = 0;
                        s_scanner.GetDuration(s_token, ref time, ref conversionFailed);
                        if (conversionFailed)
                            return false;
                    }
                    else
                        return false;
                    break;

                case TypeClass.LTIME:
                    s_scanner.Initialize(stValue);
                    s_scanner.GetNext(ref s_token);
                    if (s_token.Type == TokenType.LTimeLiteral)
                    {
                        // Reuses number only as the output value; its contents are not checked
                        // here.
                        s_scanner.GetLDuration(s_token, ref number, ref conversionFailed);
                        if (conversionFailed)
                            return false;
                    }
                    else
                        return false;
                    break;

                case TypeClass.TOD:
                    s_scanner.Initialize(stValue);
                    s_scanner.GetNext(ref s_token);
                    if (s_token.Type != TokenType.TimeOfDayLiteral)
                        return false;
                    break;

                case TypeClass.DT:
                    s_scanner.Initialize(stValue);
                    s_scanner.GetNext(ref s_token);
                    if (s_token.Type != TokenType.DateAndTimeLiteral)
                        return false;
                    break;

                // Any type class not listed above is rejected.
                default:
                    return false;
            }

            // After the literal only end of input may follow, so trailing text such as a second
            // number makes the value invalid.
            if (s_scanner.GetNext(ref s_token) != TokenType.EOF)
                return false;

            return true;
        }

        /// <summary>
        /// The largest magnitude that an integer type class holds, of a negative value where
        /// bNegative: INT holds -32768 to 32767, WORD 0 to 65535.
        /// </summary>
        private static ulong MaxMagnitude(TypeClass typeClass, bool bNegative)
        {
            // Signed types allow one more on the negative side. Unsigned ones allow only zero when
            // negative, so "-0" passes for BYTE but "-1" does not. LWORD and ULINT fall to the
            // default, which allows any non-negative 64-bit value.
            switch (typeClass)
            {
                case TypeClass.SINT:
                    return bNegative ? 0x80UL : 0x7FUL;
                case TypeClass.INT:
                    return bNegative ? 0x8000UL : 0x7FFFUL;
                case TypeClass.DINT:
                    return bNegative ? 0x80000000UL : 0x7FFFFFFFUL;
                case TypeClass.LINT:
                    return bNegative ? 0x8000000000000000UL : 0x7FFFFFFFFFFFFFFFUL;
                case TypeClass.BYTE:
                case TypeClass.USINT:
                    return bNegative ? 0UL : 0xFFUL;
                case TypeClass.WORD:
                case TypeClass.UINT:
                    return bNegative ? 0UL : 0xFFFFUL;
                case TypeClass.DWORD:
                case TypeClass.UDINT:
                    return bNegative ? 0UL : 0xFFFFFFFFUL;
                default:
                    return bNegative ? 0UL : ulong.MaxValue;
            }
        }

        #endregion;
    }
}
