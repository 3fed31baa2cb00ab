using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Diagnostics;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Utilities;

#if DEBUG


#endif

namespace PELTELOR.ElreVia.InputAssistant
{
    internal class SignatureInputAssistantItem : InputAssistantItemBase, ISignatureInputAssistantItem
    {
        #region constructor

        public SignatureInputAssistantItem(InputAssistantScope assistantScope, IAPreCompileContext iapcc, ISignature signature, ISignature signTopLevel, string stName, string stQualifiedName, bool bSelectable)
            : base(iapcc, stName, stQualifiedName, false)
        {
            if (iapcc == null)
                throw new ArgumentNullException("pcc");

			if(signature == null)
				throw new ArgumentNullException("signature");

			_signature = signature;
			_signTopLevel = signTopLevel;
            _stType = Common.GetPOUTypeString(signature);
			_bSelectable = bSelectable;
            AssignIcon(signature, assistantScope);
		}

        public SignatureInputAssistantItem(InputAssistantScope assistantScope, IAPreCompileContext iapcc, ISignature signature, ISignature signTopLevel, string stName, string stQualifiedName, bool bSelectable, bool bDynamic, AcceptSignatureEventHandler callbackSignature)
            : base(iapcc, stName, stQualifiedName, bDynamic)
        {
            if (iapcc == null)
                throw new ArgumentNullException("pcc");

            if (signature == null)
                throw new ArgumentNullException("signature");

            _signature = signature;
            _signTopLevel = signTopLevel;
            _stType = Common.GetPOUTypeString(signature);
            _bSelectable = bSelectable;

            // dynamic items
            _callbackSignature = callbackSignature; // used in FillChildren()
            AssignIcon(signature, assistantScope);
        }

        #endregion

        #region private members

        private AcceptSignatureEventHandler _callbackSignature;
        private ISignature _signature;
		private ISignature _signTopLevel;
		private string _stType;
		private Icon _icon;
		private bool _bSelectable;
        private string _stHtmlDocumentation;
        private void AssignIcon(ISignature signature, InputAssistantScope assistantScope)
        {
            if (Common.UseGVLIcon(signature))
            {
                _icon = SystemInstances.Engine.ResourceManager.GetIcon(this.GetType(), "PELTELOR.ElreVia.InputAssistant.Resources.GVLSmall.ico");
                return;
            }
            _icon = assistantScope.GetIcon(signature);
        }
        #endregion

        #region IInputAssistantItem members

        public override bool Selectable
        {
            get
            {
                return _bSelectable;
            }
            set
            {
                _bSelectable = value;
            }
        }

        public override string Comment
        {
            get
            {
                ISignature2 sign2 = _signature as ISignature2;
                if (sign2 == null)
                {
                    return string.Empty;
                }
                if (sign2.HasAttribute("''NORMAL__COMMENT"))
                {
                    return sign2.GetAttributeValue("''NORMAL__COMMENT");
                }
                return string.Empty;
            }
        }

        internal void SetHtmlDocumentation(string stHtmlDocumentation)
        {
            _stHtmlDocumentation = stHtmlDocumentation;
        }

        public override string HtmlDocumentation
        {
            get
            {
                if (!string.IsNullOrEmpty(_stHtmlDocumentation))
                    return _stHtmlDocumentation;

                ISignature2 sign2 = _signature as ISignature2;
                if (sign2 == null)
                {
                    return string.Empty;
                }

                // Fetch the current scanner language
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(string.Empty, false, false, false, false);
                Debug.Assert(scanner != null);
                // Look up the value using ISignature.POUType

                string text = scanner.GetOperatorText(sign2.POUType, true);

                LStringBuilder sb = new LStringBuilder();
                sb.AppendLine("<html>");
                sb.AppendLine("<body>");
                sb.AppendLine("<font face='Tahoma, Arial' size='-1'>");
                sb.AppendLine(text + " " + sign2.OrgName + "");

                if (sign2.BaseExpression != null)
                {
                    sb.Append(" EXTENDS ");
                    sb.Append(((IExprement)sign2.BaseExpression).ToString());
                }
                ;
                if ((sign2.InterfaceExpressions != null)
                    && (sign2.InterfaceExpressions.Length > 0))
                {
                    sb.Append(" IMPLEMENTS ");
                    bool bFirst = true;
                    foreach (IExpression expr in sign2.InterfaceExpressions)
                    {
                        if (bFirst)
                            bFirst = false;
                        else
                            sb.Append(", ");
                        sb.Append(((IExprement)expr).ToString());
                    }
                }
                sb.AppendLine();
                if (sign2.HasAttribute("''DOCU__COMMENT"))
                {
                    sb.AppendLine("<p>" + sign2.GetAttributeValue("''DOCU__COMMENT"));
                }
                else if (sign2.HasAttribute("''NORMAL__COMMENT"))
                {
                    sb.AppendLine("<p>" + sign2.GetAttributeValue("''NORMAL__COMMENT"));
                }
                #region show all variables
                LList<VariableInfo> liVars;
                LList<VariableInfo> liStaticVars;
                LList<VariableInfo> liSlotVars;
                LList<VariableInfo> liAllVars;
                Common.GetAllVariables(sign2, out liVars, out liStaticVars, out liSlotVars, out liAllVars);
                // writing all variables out
                sb.AppendLine("&nbsp;<p>");
                sb.AppendLine("<table border='1'>");
                foreach (VariableInfo var in liAllVars)
                {
                    if (var.Variable != null && Common.Check(var.Variable))
                        if (var.Variable.GetFlag(VarFlag.Global) ||
                            var.Variable.GetFlag(VarFlag.In_Out) ||
                            var.Variable.GetFlag(VarFlag.Input) ||
                            var.Variable.GetFlag(VarFlag.Output) || var.Variable.GetFlag(VarFlag.Static) || 
                            sign2.POUType == Operator.Struct || sign2.GetFlag(SignatureFlag.VarGroup))
                        {
                            sb.AppendLine("<tr>");
                            sb.AppendLine("<td>");
                            string stName = var.Variable.OrgName;
                            if (!string.IsNullOrEmpty(var.InheritedFrom))
                                stName = stName + " (" + var.InheritedFrom + ")";
                            sb.AppendLine("<font size='-1'>" + stName + "</font>");
                            sb.AppendLine("</td>");
                            sb.AppendLine("<td>");
                            sb.AppendLine("<font size='-1'>" + var.Variable.Type.ToString() + "</font>");
                            sb.AppendLine("</td>");
                            string stKind = "";
                            //writing var-kind 
                            if (var.Variable.GetFlag(VarFlag.Global)) stKind = "VAR_GLOBAL";
                            else if (var.Variable.GetFlag(VarFlag.In_Out)) stKind = "VAR_IN_OUT";
                            else if (var.Variable.GetFlag(VarFlag.Input)) stKind = "VAR_INPUT";
                            else if (var.Variable.GetFlag(VarFlag.Output)) stKind = "VAR_OUTPUT";
                            else if (var.Variable.GetFlag(VarFlag.Static)) stKind = "VAR_STAT";
                            else
                                stKind = "VAR";
                            sb.AppendLine("<td>");
                            sb.AppendLine("<font size='-1'>" + stKind + "</font>");
                            sb.AppendLine("</td>");
                            sb.AppendLine("<td>");
                            if (var.Variable.Comment != null)
                                sb.AppendLine("<font size='-1'>" + var.Variable.Comment + "</font>");
                            sb.AppendLine("</td>");
                            sb.AppendLine("</tr>");
                        }
                    #endregion //show all variables
                }
                sb.AppendLine("</table>");
                sb.AppendLine("</font>");
                sb.AppendLine("</body>");
                sb.AppendLine("</html>");
                return sb.ToString();
            }
        }

        public override string Type
        {
            get { return _stType; }
        }

        public override Icon Icon
        {
            get { return _icon; }
        }

        internal void SetIcon(Icon icon)
        {
            _icon = icon;
        }

        public PELTELOR.ElreVia.Core.LanguageModel.ISignature Signature
        {
            get { return _signature; }
        }

        public override string Origin
        {
            get
            {
                if (!string.IsNullOrEmpty(_stOrigin))
                    return _stOrigin;

                if (this._iapcc.PCC != null && this._iapcc.PCC.LibraryPath != null)
                    return this._iapcc.PCC.LibraryPath;
                return null;
            }
            set
            {
                _stOrigin = value;
            }
        }
        public override void AddIntelliSenseItems(string stAccessPath, Dictionary<string, IInputAssistantItem> items)
        {
            if (stAccessPath == null) return;

			string[] stCheck = stAccessPath.Split(new char[]{'.'});
			string stSubAccPath = stAccessPath;
			if(_signature.POUType == Operator.GlobalVariableList)
			{
				if(stAccessPath == string.Empty || stAccessPath == ".")
				{
					if(!items.ContainsKey(Name))
					{
						items[Name] = this;
					}
				}
				else if(stCheck[0].ToUpper() == Name.ToUpper())
				{
					if(stCheck.Length > 1)
					{
						stSubAccPath = stAccessPath.Remove(0, stCheck[0].Length+1);
					}
					else
					{
						stSubAccPath = stAccessPath.Remove(0, stCheck[0].Length);
					}
				}
			}
			else
			{
				if(stAccessPath == string.Empty || stAccessPath == ".")
				{
					if(!items.ContainsKey(Name))
					{
						items[Name] = this;
					}
					else if(!string.IsNullOrEmpty(this.Namespace))
					{
						string stqName = this.Namespace + "." + this.Name;
						if(!items.ContainsKey(stqName))
						{
							items[stqName] = this;
						}
					}
					return;
				}
				else if(stCheck[0].ToUpper() != Name.ToUpper())
				{
					return;
				}
				else
				{
					stSubAccPath = ".";
					if(stCheck.Length > 1)
					{
						stSubAccPath = stAccessPath.Remove(0, stCheck[0].Length+1);
					}
				}
			}
			IInputAssistantItem[] aiaItems = GetItems();
			foreach(IInputAssistantItem iaItem in aiaItems)
			{
				IInputAssistantItem2 iaItem2 = iaItem as IInputAssistantItem2;
                if (iaItem2 != null)
                {
                    iaItem2.AddIntelliSenseItems(stSubAccPath, items);
                }
			}
		}

        private static Icon s_gvlIcon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(SignatureInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.GVLSmall.ico");

        public override void FillChildren()
        {
        }

        public override bool GetFlag(ItemFlags itemFlag)
        {
            if (itemFlag == ItemFlags.QualifiedOnly && this._iapcc.QualifiedOnly)
                return true;
            if (itemFlag == ItemFlags.GVLPrefixIsDescription && _signTopLevel != null && _signTopLevel.POUType == Operator.GlobalVariableList)
                return true;
            return false;
        }

        public override string GVLPrefix
        {
            get
            {

                if (GetFlag(ItemFlags.GVLPrefixIsDescription))
                {
                    return _signTopLevel.OrgName;
                }
                return null;
            }
        }

        #endregion
    }
}
