/*
 * Represents a symbol reached through an access path in the input assistant tree, and its children
 * come from walking its type. The constructor picks an icon from the type class. IEC and array
 * types get the supplied icon or the default variable icon, POU types get the icon of the
 * signature that the assistant scope resolves, and anything still without an icon falls back to
 * the shared variable icon. FillChildren hands the base type to the selector's walker to create
 * child items. AddIntelliSenseItems then matches the first segment of a dotted path against this
 * item's name and passes the remainder to those children.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.InputAssistant
{
    #region class AccessInputAssistantItem

    internal class AccessInputAssistantItem: InputAssistantItemBase
	{
		#region fields

        /// <summary>
        /// Signature of the enclosing top-level POU. Its POUType decides whether this entry belongs
        /// to a global variable list, and its OrgName then becomes the GVL prefix.
        /// </summary>
        private ISignature _signTopLevel;
		private Boolean _bSelectable;
		private IType _baseType;
		private Icon _icon;
        private ISelector _selector;

		#endregion

        #region ctor

		public AccessInputAssistantItem(IAPreCompileContext iapcc, IType baseType, String stName, String stQualifiedName, Boolean bSelectable, Boolean bDynamic, ISignature signTopLevel, Icon icon, ISelector selector, InputAssistantScope assistantScope): base(iapcc, stName, stQualifiedName, bDynamic)
		{
            _baseType = baseType;
			_bSelectable = bSelectable;
            _signTopLevel = signTopLevel;
            _selector = selector;

			// Only IEC and array types use the caller's icon argument. For POU types that argument
			// is ignored and the icon comes from the signature that the scope resolves.
			if (_baseType.Class == TypeClass.TypIec || _baseType.Class == TypeClass.TypArray)
			{
                if (icon != null)
				    _icon = icon;
				else
					_icon = SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.InputAssistant.Resources.VarSmall.ico");
			}
			else if (_baseType.Class == TypeClass.TypPou)
			{
                IPreCompileContext iapccFunctionBlock;
                // Only the returned signature is used here; the function block context that comes
                // out is not. A null signature leaves the icon unset for the fallback below.
                ISignature sign = assistantScope.FindSignature(iapcc.PCC, _baseType, out iapccFunctionBlock);
                if (sign != null)
                    _icon = assistantScope.GetIcon(sign);
			}
			
			if(_icon==null)
				_icon = VariableInputAssistantItem.s_iconVar;
		}

		#endregion

        private ISelector Selector
        {
            get { return _selector; }
        }

        public IType BaseType
        {
            get { return _baseType;}
        }

		#region IInputAssistantItem Members
	
		public override String Type
		{
			get 
			{
                return _baseType.ToString();
			}
		}

		public override Boolean Selectable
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
			get { return string.Empty; }
		}

		public override String HtmlDocumentation
		{
			get { return string.Empty; }
		}

		public override Icon Icon
		{
			get { return _icon; }
        }

        #endregion

        public override void AddIntelliSenseItems(String stAccessPath, Dictionary<String, IInputAssistantItem> items)
        {
            if (stAccessPath == null)
                return;
            
            String[] stArray = stAccessPath.Split('.');
			// Brackets and carets are trimmed from both names before the case-insensitive
			// comparison, so a root such as "arr[]" or "p^" still matches "arr" or "p". A
			// different root ends the walk.
			String stRoot = stArray[0].TrimEnd(new char[]{'[', ']', '^'});
            String stThis = Name.TrimEnd(new char[]{'[', ']', '^'});

            if (stRoot.ToUpper() != stThis.ToUpper())
                return;

			// If the root matched only after trimming, the whole path goes to the children
			// unchanged. An exact match strips the root and its dot, so "fb.x" becomes "x", and a
			// bare "fb" becomes "." so that children list themselves.
			String stRest = stAccessPath;

            if (stArray[0].ToUpper() == Name.ToUpper())
            {
                if (stArray.Length > 1)
                    stRest = stAccessPath.Remove(0, stArray[0].Length+1);
                else
                    stRest = ".";
            }

			foreach (IInputAssistantItem2 m in GetItems())
			{
                if (m != null)
                    m.AddIntelliSenseItems(stRest, items);
            }
        }

        public override void FillChildren()
        {
            if (_baseType == null)
                return;

            // The walker receives this item as the parent together with the compile context, the
            // dynamic flag and the top-level signature. A null base type leaves the item without
            // children.
            Selector.Walker.FillVariableComponents(this, _baseType, _iapcc, _bDynamic, _signTopLevel, Selector);
        }

        public override bool GetFlag(ItemFlags itemFlag)
        {
            // The item counts as a GVL member only when its top-level POU is a global variable
            // list; every other flag is reported false.
            if (itemFlag == ItemFlags.IsGVL && _signTopLevel.POUType == Operator.GlobalVarList)
                return true;

            return false;
        }

        public override string GVLPrefix
        {
            get
            {
                if (GetFlag(ItemFlags.IsGVL))
                    return _signTopLevel.OrgName;
                return null;
            }
        }
    }
    #endregion //class AccessInputAssistantItem 
}
