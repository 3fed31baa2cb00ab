/*
 * Represents a property or transition in the input assistant as a leaf item whose child list is
 * never filled. Its type text is the localized "Transition" string for transitions, or the
 * property operator text otherwise, and it is null whenever the item is not selectable. It adds
 * itself to IntelliSense only at the top of an access path, under its plain name or, on a clash,
 * under its namespace-qualified name. Its GVL prefix is the top-level signature's name when that
 * signature is a global variable list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.InputAssistant
{
    internal class PropertyInputAssistantItem : InputAssistantItemBase
    {
        #region constructor

        /// <summary>
        /// Passes false for dynamic, so GetItems never calls the empty FillChildren.
        /// </summary>
        public PropertyInputAssistantItem(InputAssistantScope assistantScope, IAPreCompileContext iapcc, ISignature signTopLevel, PELTELOR.ElreVia.Core.Objects.ISVNode svNode, string stName, string stQualifiedName, bool bSelectable, bool bTransition)
            : base(iapcc, stName, stQualifiedName, false)
        {
            _signTopLevel = signTopLevel;
            if (bTransition)
            {
                // Non-selectable items get a null type text in both branches.
                _stType = bSelectable
                    ? SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Transition")
                    : null;
            }
            else
            {
                _stType = bSelectable ? Common.GetOperatorText(Operator.Property) : null;
            }
            // The icon is chosen once by the scope from the node and cached.
            _icon = assistantScope.GetIcon(svNode);
			_bSelectable = bSelectable;
        }

        #endregion

        #region private members

        private ISignature _signTopLevel;
		private string _stType;
        private System.Drawing.Icon _icon;
		private bool _bSelectable;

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
                return string.Empty;
            }
        }

        public override string HtmlDocumentation
        {
            get
            {
                LStringBuilder sb = new LStringBuilder();
                // Minimal page whose only content is QualifiedName, so any namespace prefix shows
                // here too.
                sb.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
                sb.Append("<HTML>");
                sb.Append("<BODY FONT=\"Tahoma\">");
                sb.Append(this.QualifiedName);
                sb.Append("</BODY>");
                sb.Append("</HTML>");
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

        public override void AddIntelliSenseItems(string stAccessPath, Dictionary<string, IInputAssistantItem> items)
        {
            // A null path adds nothing. An empty path or a lone "." means the top level; any
            // deeper path adds nothing either.
            if (stAccessPath == null) return;
			if(stAccessPath == string.Empty || stAccessPath == ".")
			{
				// Example: if "Speed" is already taken and the namespace is "Lib", the item goes
				// in under "Lib.Speed". If that key is also taken, or there is no namespace, the
				// item is left out.
				if(!items.ContainsKey(Name))
				{
					items[Name] = this;
				}
                else if (!string.IsNullOrEmpty(this.Namespace))
                {
                    string stqName = this.Namespace + "." + this.Name;
                    if (!items.ContainsKey(stqName))
                    {
                        items[stqName] = this;
                    }
                }
            }
        }

        public override void FillChildren()
        {
        }
        public override bool GetFlag(ItemFlags itemFlag)
        {
            // _signTopLevel is dereferenced without a check, so this item needs a top-level
            // signature.
            if (itemFlag == ItemFlags.GVLPrefixIsDescription && _signTopLevel.POUType == Operator.GlobalVariableList)
                return true;
            return false;
        }

        public override string GVLPrefix
        {
            get
            {

                // The prefix is the top-level list's original name, and is null unless that list
                // is a global variable list.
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
