/*
 * Defines the simpler entries of the input assistant tree: structuring nodes, namespaces, reserved
 * symbols, jump labels and devices. The structuring, namespace and device items derive from
 * InputAssistantItemBase and mainly route an access path down to their children. Reserved symbols
 * and labels implement IInputAssistantItem2 directly as leaves that add themselves to the result
 * dictionary when the path is empty or ".". Results are keyed by name, and an item that adds
 * itself does so only when its key is still absent, so the first entry to claim a name keeps it.
 * The derived items fill no children themselves and report no flags and no GVL prefix.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.ComponentModel.Design;
using PELTELOR.ElreVia.Core;
using System.Drawing;
using System.Reflection;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.InputAssistant {
    #region class StructuringInputAssistantItem

    /// <summary>
    /// A grouping node that is never selectable. It never lists itself and passes the access path
    /// unchanged to each child.
    /// </summary>
    internal class StructuringInputAssistantItem: InputAssistantItemBase
    {
        #region fields
        private Icon _icon;
        private bool _bLibrary;
        private ISVNode _svNode;
        #endregion

        #region ctor
        /// <summary>
        /// The icon is taken from the assistant scope for this node. The node itself is kept so
        /// that Type can inspect its meta object stub later.
        /// </summary>
        public StructuringInputAssistantItem(InputAssistantScope assistantScope, ISVNode svNode, Boolean bLibrary)
            : base(null, svNode.Name, string.Empty, false)
        {
            if (svNode == null)
                throw new ArgumentNullException("svNode");

            _bLibrary = bLibrary;
            _icon = assistantScope.GetIcon(svNode);
            _svNode = svNode;
        }

        /// <summary>
        /// This constructor stores no node, so Type always returns null for items built through it.
        /// </summary>
        public StructuringInputAssistantItem(String stFullName, Icon icon, Boolean bLibrary)
            : base(null, stFullName, string.Empty, false)
        {
            _bLibrary = bLibrary;
            _icon = icon;
        }
        #endregion

        #region IInputAssistantItem Members

        public override bool Selectable
        {
            get
            {
                return false; 
            }
            set
            {
            }
        }

        public override string Comment
        {
            get { return string.Empty; }
        }

        public override String HtmlDocumentation
        {
            get { return null; }
        }

        /// <summary>
        /// Localized type text for nodes whose object is an application. It is resolved once when
        /// the class is first used.
        /// </summary>
        private static String s_stApplicationType = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Application");
        public override String Type
        {
            get
            {
                if (_svNode != null)
                {
                    IMetaObjectStub stub = (IMetaObjectStub)_svNode.GetMetaObjectStub();
                    // Only a node whose stub's object type is assignable to IApplicationObject
                    // gets a type text. Other nodes, and nodes without a stub, show none.
                    if (stub != null && typeof(IApplicationObject).IsAssignableFrom(stub.ObjectType))
                        return s_stApplicationType;
                }
                return null; 
            }
        }

        public override Icon Icon
        {
            get { return _icon; }
        }
        #endregion

        public bool Library 
        {
            get { return _bLibrary; }
        }

        public override void AddIntelliSenseItems(String stAccessPath, Dictionary<String, IInputAssistantItem> items)
        {
            if (stAccessPath == null)
                return;
            // Structuring nodes consume no path segment, so each child sees the same path. The
            // explicit cast requires every child to implement IInputAssistantItem2.
            IInputAssistantItem[] aItems = GetItems();
            for (int i = 0; i < aItems.Length; i++)
            {
                IInputAssistantItem2 m = (IInputAssistantItem2)aItems[i];
                if (m != null)
                    m.AddIntelliSenseItems(stAccessPath, items);
            }
        }

        public override void FillChildren()
        {
        }

        public override bool GetFlag(ItemFlags itemFlag)
        {
            return false;
        }

        public override string GVLPrefix
        {
            get { return null; }
        }
    }
    #endregion //class StructuringInputAssistantItem 

    #region class NamespaceInputAssistantItem 

    /// <summary>
    /// Entry for a library namespace. When it has a library path it lists itself at the top level,
    /// and it strips its own name from a dotted path before passing the path on.
    /// </summary>
    internal class NamespaceInputAssistantItem : InputAssistantItemBase
    {
        private String _stPath;
        private String _stNamespace;
        /// <summary>
        /// One icon instance shared by every namespace entry, loaded once per class.
        /// </summary>
        private static Icon s_icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(NamespaceInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.NamespaceSmall.ico");

        public NamespaceInputAssistantItem(IAPreCompileContext iapcc, String stNamespace)
            : base(iapcc, stNamespace, stNamespace, false)
        {
			if (iapcc == null)
                throw new ArgumentNullException("pcc");

            // The library path of the precompile context decides both the Type text and whether
            // this item takes part in path matching.
            _stPath = iapcc.PCC.LibraryPath;
            _stNamespace = stNamespace;

            // If no namespace is given, only the stored namespace comes from the context. If one
            // is given, it is also written into the name and qualified name fields.
            if (_stNamespace == null || _stNamespace == string.Empty)
                _stNamespace = iapcc.Namespace;
            else
            {
                _stName = _stNamespace;
                _stQualifiedName = _stNamespace;
            }
        }

        #region IInputAssistantItem Members

        public override bool Selectable
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public override String Comment
        {
            get
            {
                return string.Empty;
            }
        }

        public override String HtmlDocumentation
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Localized type text shown only for namespaces that come from a library.
        /// </summary>
        private static String s_stLibraryType = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Library");
        public override String Type
        {
            get
			{
				// A null or empty library path means the namespace is not from a library, so the
				// type column stays empty.
				if (!String.IsNullOrEmpty(_stPath))
					return s_stLibraryType;

				return "";
			}
		}

        #endregion

        /// <summary>
        /// A namespace entry reports no enclosing namespace of its own.
        /// </summary>
        public override String Namespace
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The origin is the library path read from the context at construction.
        /// </summary>
        public override String Origin
        {
			get
			{
				return _stPath;
			}

        }

        public override Icon Icon
        {
            get
            {
                return s_icon;
            }
        }

        public override void AddIntelliSenseItems(String stAccessPath, Dictionary<String, IInputAssistantItem> items)
        {
            if (stAccessPath == null)
                return;
            String stPath = stAccessPath;

            // Path matching runs only when the library path differs from the empty string. A null
            // library path also passes this check.
            if (_stPath != string.Empty)
            {
                if (stAccessPath == String.Empty || stAccessPath == ".")
                {
                    if (items.ContainsKey(Name) == false)
                        items[Name] = this;
					// Without a compile context, a top-level listing stops after adding this item
					// and does not visit the children.
					if (_iapcc == null)
						return;
				}
				else
				{
					String[] stArray = stAccessPath.Split('.');
                    // For "Lib.Fb.x" and a name of "Lib", the path passed on is "Fb.x", and a bare
                    // "Lib" becomes the empty string. A non-matching first segment leaves the path
                    // unchanged, so children still see all of it.
                    if (stArray[0].ToUpper() == _stName.ToUpper())
                    {
                        if (stArray.Length > 1)
                            stPath = stAccessPath.Remove(0, stArray[0].Length+1);
                        else
                            stPath = stAccessPath.Remove(0, stArray[0].Length);
                    }
				}
            }

			foreach (IInputAssistantItem2 m in GetItems())
			{
                if (m != null)
                    m.AddIntelliSenseItems(stPath, items);
            }
        }

        public override void FillChildren()
        {
        }

        public override bool GetFlag(ItemFlags itemFlag)
        {
            return false;
        }

        public override string GVLPrefix
        {
            get { return null; }
        }
    }
    #endregion //class NamespaceInputAssistantItem 

    #region class ReservedSymbolInputAssistantItem

    /// <summary>
    /// Leaf entry for a keyword. It is always selectable, has no children, and ignores any attempt
    /// to change selectability.
    /// </summary>
    internal class ReservedSymbolInputAssistantItem: IInputAssistantItem2
	{
		#region fields

		private String _stType;
		private String _stSymbol;
		/// <summary>
		/// Keyword icon shared by every instance, loaded once per class.
		/// </summary>
		private static Icon s_icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(ReservedSymbolInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.KeywordSmall.ico");

		#endregion

		#region ctor

		public ReservedSymbolInputAssistantItem(String stSymbol, String stType)
		{
			if (stSymbol == null)
				throw new ArgumentNullException("stSymbol");
			_stSymbol = stSymbol;
			_stType = stType;
		}
		#endregion

        #region IInputAssistantItem2 Members

		public Boolean Selectable
		{
			get
			{
				return true;
			}
            set
            {
            }
		}

		public String HtmlDocumentation
		{
			get
			{
				return null;
			}
		}

        /// <summary>
        /// A new empty array is returned, so callers that loop over the children do nothing.
        /// </summary>
        public IInputAssistantItem[] GetItems()
        {
            return new IInputAssistantItem[0];
        }

		#region IInputAssistantItem

		public String Name
		{
			get
			{
				return _stSymbol;
			}
		}

        public String QualifiedName
        {
            get
            {
                return _stSymbol;
            }
        }

		public String Type
		{
			get
			{
				// A null type is shown as the empty string, so callers never receive null.
				if (_stType != null)
					return _stType;

				return string.Empty;
			}
		}

		public Icon Icon
		{
			get
			{
				return s_icon;
			}
		}

		public void AddIntelliSenseItems(String stAccessPath, Dictionary<String, IInputAssistantItem> items)
		{
			if (stAccessPath == null)
				return;

			// An empty path or a lone "." asks for the names at the current level. Any deeper path
			// gets nothing from a keyword, and an existing entry with the same name is kept.
			if (stAccessPath == String.Empty || stAccessPath == ".")
			{
				if (items.ContainsKey(Name) == false)
					items[Name] = this;
			}
		}

		public String Comment
		{
			get
			{
				return string.Empty;
			}
		}

		#endregion
        #endregion
    }
    #endregion //class ReservedSymbolInputAssistantItem 

    #region class LabelInputAssistantItem

    /// <summary>
    /// Leaf entry for a jump label. It uses the same listing rule as keywords, with its own icon
    /// and a fixed localized type text.
    /// </summary>
    internal class LabelInputAssistantItem : IInputAssistantItem2
    {
        #region fields

        private String _stLabel;
		private static Icon s_icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LabelInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.JumpSmall.ico");
        
        /// <summary>
        /// Type text shared by all labels, loaded once per class.
        /// </summary>
        private static String s_stType = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Label");
        #endregion

        #region ctor

        public LabelInputAssistantItem(String stLabel)
		{
			if (stLabel == null)
				throw new ArgumentNullException("stSymbol");
            _stLabel = stLabel;
		}
		#endregion

        #region IInputAssistantItem2 Members

		public Boolean Selectable
		{
			get
			{
				return true;
			}
            set
            {
            }
		}

		public String HtmlDocumentation
		{
			get
			{
				return null;
			}
		}

        public IInputAssistantItem[] GetItems()
        {
            return new IInputAssistantItem[0];
        }

		#region IInputAssistantItem

		public String Name
		{
			get
			{
				return _stLabel;
			}
		}

        public String QualifiedName
        {
            get
            {
                return _stLabel;
            }
        }

        public String Type
        {
            get
            {
                return s_stType;
            }
        }

		public Icon Icon
		{
			get
			{
				return s_icon;
			}
		}

		public void AddIntelliSenseItems(String stAccessPath, Dictionary<String, IInputAssistantItem> items)
		{
			if (stAccessPath == null)
				return;

			// A label appears only in a top-level listing and is skipped if its name is already
			// present.
			if (stAccessPath == String.Empty || stAccessPath == ".")
			{
				if (items.ContainsKey(Name) == false)
					items[Name] = this;
			}
		}

		public String Comment
		{
			get
			{
				return string.Empty;
			}
		}

		#endregion
        #endregion
    }
    #endregion //class LabelInputAssistantItem 

    #region class DeviceInputAssistantItem

    /// <summary>
    /// A device node that is not selectable and has no type text. Like the structuring node, it
    /// never lists itself and passes the access path unchanged to every child.
    /// </summary>
    internal class DeviceInputAssistantItem: InputAssistantItemBase
	{
		#region ctor

        private static Icon s_icon = SystemInstances.Engine.ResourceManager.GetIcon(typeof(DeviceInputAssistantItem), "PELTELOR.ElreVia.InputAssistant.Resources.DeviceSmall.ico");

		public DeviceInputAssistantItem(String stName, String stQualifiedName)
            : base(null, stName, stQualifiedName, false)
		{
		}
		#endregion

        public override string Comment
        {
            get
            {
                return String.Empty;
            }
        }

        public override string HtmlDocumentation
        {
            get
            {
                return null;
            }
        }

        public override Icon Icon
        {
            get
            {
                return s_icon;
            }
        }

        public override Boolean Selectable
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public override String Type
        {
            get
            {
                return null;
            }
        }

        public override void AddIntelliSenseItems(String stAccessPath, Dictionary<String, IInputAssistantItem> items)
        {
            if (stAccessPath == null)
                return;

            IInputAssistantItem[] aItems = GetItems();
            for (int i = 0; i < aItems.Length; i++)
            {
                // The cast requires every child to implement IInputAssistantItem2; null children
                // are skipped.
                IInputAssistantItem2 m = (IInputAssistantItem2)aItems[i];
                if (m != null)
                    m.AddIntelliSenseItems(stAccessPath, items);
            }
        }

        public override void FillChildren()
        {
        }

        public override bool GetFlag(ItemFlags itemFlag)
        {
            return false;
        }

        public override string GVLPrefix
        {
            get { return null; }
        }
    }
    #endregion //class DeviceInputAssistantItem 

}
