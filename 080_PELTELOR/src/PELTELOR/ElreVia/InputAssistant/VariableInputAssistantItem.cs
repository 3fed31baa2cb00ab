/*
 * Represents a declared variable in the input assistant, built from an IVariable and the top-level
 * signature it belongs to. The type text, comment, address and HTML tooltip are derived from the
 * variable. The icon is chosen from the variable's declaration flags unless SetIcon has supplied
 * one, and the tooltip is generated unless SetHtmlDocumentation has supplied one. FillChildren
 * asks the selector's walker to add the components of the variable's type as child items.
 * AddIntelliSenseItems either lists the variable at the top level or strips its name from the path
 * and forwards the rest to those children, while the top-level signature decides the GVL flags and
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel.Design;
using PELTELOR.ElreVia.Core;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.InputAssistant {
    #region class VariableInputAssistantItem

    internal class VariableInputAssistantItem: InputAssistantItemBase, IVariableInputAssistantItem
	{
		#region fields

		private Icon _icon;
		private ISignature _signTopLevel;
		private IVariable _variable;
		private String _stType;
		private Boolean _bSelectable = true;
        private ISelector _selector;
        /// <summary>
        /// Explicit HTML from SetHtmlDocumentation. When it is null or empty, the HtmlDocumentation
        /// getter builds a page from the declaration instead.
        /// </summary>
        private String _stHtmlDocumentation = null;

		#endregion

        #region ctor

		public VariableInputAssistantItem(IAPreCompileContext iapcc, IVariable variable, String stName, String stQualifiedName, Boolean bSelectable, ISignature signTopLevel, ISelector selector, Boolean bDynamic): base(iapcc, stName, stQualifiedName, bDynamic)
		{
            if (iapcc == null)
                throw new ArgumentNullException("pcc");
			if (variable == null)
				throw new ArgumentNullException("variable");
            _selector = selector;
            _bSelectable = bSelectable;
            _signTopLevel = signTopLevel;
            _variable = variable;
            // The type text is fixed at construction. A constant gets a prefix, so "INT" becomes
            // "CONSTANT INT".
            _stType = _variable.Type.ToString();
            if(_variable.GetFlag(VarFlag.Constant))
                _stType = _stType.Insert(0, "CONSTANT ");
		}
		#endregion

        private ISelector Selector
        {
            get { return _selector; }
        }


		#region IInputAssistantItem Members
	
		public override string Comment
		{
			get 
			{
				return _variable.Comment;
			}
		}
        internal void SetHtmlDocumentation(String stHtmlDocumentation)
        {
            _stHtmlDocumentation = stHtmlDocumentation;
        }

		public override String HtmlDocumentation
		{
			get 
			{
                if(!String.IsNullOrEmpty(_stHtmlDocumentation))
                    return _stHtmlDocumentation;

                String stVariableType = string.Empty;

                // The first matching flag in this order names the section, so a variable flagged
                // both global and input shows VAR_GLOBAL. Local maps to VAR_STAT, and no matching
                // flag gives VAR.
                if (_variable.GetFlag(VarFlag.Global))
                    stVariableType = "VAR_GLOBAL";
                else if (_variable.GetFlag(VarFlag.VarInOut))
                    stVariableType = "VAR_IN_OUT";
                else if (_variable.GetFlag(VarFlag.VarInput))
                    stVariableType = "VAR_INPUT";
                else if (_variable.GetFlag(VarFlag.VarOutput))
                    stVariableType = "VAR_OUTPUT";
                else if (_variable.GetFlag(VarFlag.Local))
                    stVariableType = "VAR_STAT";
                else
                    stVariableType = "VAR";

                // The qualifiers are appended in a fixed order, so a constant retain variable
                // shows "VAR CONSTANT RETAIN".
                if (_variable.GetFlag(VarFlag.Constant))
                    stVariableType += " CONSTANT";

                if (_variable.GetFlag(VarFlag.Retain))
                    stVariableType += " RETAIN";

                if (_variable.GetFlag(VarFlag.Persistent))
                    stVariableType += " PERSISTENT";

                LStringBuilder lsb = new LStringBuilder();
				lsb.AppendLine("<html>");
				lsb.AppendLine("<body>");
				lsb.AppendLine("<font face='Tahoma, Arial' size='-1'>");

				// The first line restates the declaration, for example "n: INT := 5;". The AT part
				// appears only when an address exists, and the := part only when an initial value
				// exists.
				lsb.Append(_variable.OrgName);
				if (_variable.Address != null)
					lsb.Append(" AT " + _variable.Address.ToString());
				lsb.Append(": " + _variable.Type.ToString());
				if (_variable.Initial != null)
					lsb.Append(" := " + _variable.Initial.ToString());
				lsb.Append(";");
				lsb.AppendLine("<br>");
				lsb.AppendLine("(" + stVariableType + ")");
				lsb.AppendLine("<p>");

				lsb.AppendLine(_variable.Comment);
				lsb.AppendLine("</font>");
				lsb.AppendLine("</body>");
				lsb.AppendLine("</html>");

				return lsb.ToString();
			}
		}

		private static Icon s_iconVarInput = SystemInstances.Engine.ResourceManager.GetIcon(typeof(VariableInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.VarInputSmall.ico");
		private static Icon s_iconVarOutput = SystemInstances.Engine.ResourceManager.GetIcon(typeof(VariableInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.VarOutputSmall.ico");
		private static Icon s_iconInOut = SystemInstances.Engine.ResourceManager.GetIcon(typeof(VariableInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.VarInOutSmall.ico");
		private static Icon s_iconStatic = SystemInstances.Engine.ResourceManager.GetIcon(typeof(VariableInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.VarStatSmall.ico");
		private static Icon s_iconTemp = SystemInstances.Engine.ResourceManager.GetIcon(typeof(VariableInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.VarTempSmall.ico");
		private static Icon s_iconEnum = SystemInstances.Engine.ResourceManager.GetIcon(typeof(VariableInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.EnumSmall.ico");
		private static Icon s_iconTransition = SystemInstances.Engine.ResourceManager.GetIcon(typeof(VariableInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.TransitionSmall.ico");
		private static Icon s_iconProperty = SystemInstances.Engine.ResourceManager.GetIcon(typeof(VariableInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.PropertySmall.ico");
		/// <summary>
		/// Public so that other item types can use it as their fallback icon, as
		/// AccessInputAssistantItem does.
		/// </summary>
		public static Icon s_iconVar = SystemInstances.Engine.ResourceManager.GetIcon(typeof(VariableInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.VarSmall.ico");

		public override Icon Icon
		{
			get 
			{
				// An icon set through SetIcon takes precedence. Otherwise the first matching flag
				// in the order input, output, in-out, local, temp, enum picks the icon. After
				// that, the property attribute gives the property icon, or the transition icon
				// when the transition attribute is also present.
				if (_icon != null)
					return _icon;

                if (_variable == null)
                    return null;

				if (_variable.GetFlag(VarFlag.VarInput))
					return s_iconVarInput;

				if (_variable.GetFlag(VarFlag.VarOutput))
					return s_iconVarOutput;

				if (_variable.GetFlag(VarFlag.VarInOut))
					return s_iconInOut;

				if (_variable.GetFlag(VarFlag.Local))
					return s_iconStatic;

				if (_variable.GetFlag(VarFlag.Temp))
					return s_iconTemp;

				if (_variable.GetFlag(VarFlag.Enum))
					return s_iconEnum;

                if (_variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
                {
                    if (_variable.HasAttribute(CompileAttributes.ATTRIBUTE_TRANSITION))
                        return s_iconTransition;
                    else
                        return s_iconProperty;
                }

                return s_iconVar;
			}
		}

        internal void SetIcon(System.Drawing.Icon icon)
        {
            _icon = icon;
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

		public override String Type
		{
			get
			{
				return _stType;
			}
		}

        public override IDirectVariable Address
        {
            get { return _variable.Address as IDirectVariable; }
        }
        #endregion

        #region IVariableInputAssistantItem Members

        public IVariable Variable
        {
            get { return _variable; }
        }

        #endregion

        public override void AddIntelliSenseItems(string stAccessPath, Dictionary<string, IInputAssistantItem> items)
        {
            if (stAccessPath == null)
                return;

            if (stAccessPath == String.Empty || stAccessPath == ".")
            {
                // If the name is already taken, the variable is added again under Namespace.Name,
                // so a second "x" from namespace "Lib" appears as "Lib.x". If that key is taken
                // too, nothing is added.
                if (items.ContainsKey(Name) == false)
                    items[Name] = this;
                else if(!String.IsNullOrEmpty(Namespace))
                {
                    String stDotted = Namespace + "." + Name;
                    if (items.ContainsKey(stDotted) == false)
                        items[stDotted] = this;
                }
            }
			else
			{
				String[] stArray = stAccessPath.Split('.');
                // An exact match strips the name and its dot, so "st.a" gives "a" and "st" gives
                // ".". A match only after trimming brackets or a caret, as in "arr[]" or "p^",
                // passes the whole path to the children. Any other root ends the search.
                String stRoot = stArray[0].TrimEnd(new char[] { '[', ']', '^' });
                String stRest = ".";

                if (stArray[0].ToUpper() == Name.ToUpper())
                {
                    if (stArray.Length > 1)
                        stRest = stAccessPath.Remove(0, stArray[0].Length + 1);
                }
                else if (Name.ToUpper() == stRoot.ToUpper())
                {
                    stRest = stAccessPath;
                }
                else
                    return;

                IInputAssistantItem[] aItems = GetItems();
                for (int i = 0; i < aItems.Length; i++)
				{
                    IInputAssistantItem2 m = (IInputAssistantItem2)aItems[i];
                    if (m != null)
                        m.AddIntelliSenseItems(stRest, items);
				}
			}
		}

        #region IInputAssistantItem Members

        public override string Origin
        {
            get 
			{
                // Without an explicit origin, a library variable reports its context's library
                // path and any other variable reports null.
                if (String.IsNullOrEmpty(_stOrigin))
				{
                    if (_iapcc.PCC != null
                        && !String.IsNullOrEmpty(_iapcc.PCC.LibraryPath))
                        return _iapcc.PCC.LibraryPath;
                    else
                        return null;
				}
                return _stOrigin;
			}
        }

        #endregion

        public override void FillChildren()
        {
            // A variable without a type gets no children.
            if (Variable.Type == null)
                return;

            Selector.Walker.FillVariableComponents(this, Variable.Type, _iapcc, _bDynamic, _signTopLevel, Selector);
        }

        public override bool GetFlag(ItemFlags itemFlag)
        {
            if (itemFlag == ItemFlags.IsGVL && _signTopLevel.POUType == Operator.GlobalVarList)
                return true;

            // Qualified-only requires the top-level POU to be a global variable list and that
            // list's signature to carry the qualified-only attribute.
            if (itemFlag == ItemFlags.IsQualifiedOnly && _signTopLevel.POUType == Operator.GlobalVarList
                && _signTopLevel.HasAttribute(CompileAttributes.ATTRIBUTE_QUALIFIED_ONLY))
                return true;
            
            return false;
        }

        public override string GVLPrefix
        {
            get 
            {
                // The prefix is the original name of the global variable list and is null for
                // every other variable.
                if (GetFlag(ItemFlags.IsGVL))
                    return _signTopLevel.OrgName;
                return null;
            }            
        }
    }
    #endregion //class VariableInputAssistantItem 
}
