/*
 * Holds the shared state and child handling for input assistant items: a name, a qualified name,
 * an optional origin and a pre-compile context. Children are kept in a list sorted by name,
 * created on the first AddItem. For items marked dynamic, GetItems calls the abstract FillChildren
 * while no child list exists, and FillChildren adds children through AddItem. QualifiedName puts
 * the context's namespace in front only when the context's PCC implements IPreCompileContext7 and
 * requires qualified access. Derived classes supply documentation, icon, type text, flags and
 * their IntelliSense entries.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using System.Drawing;

namespace PELTELOR.ElreVia.InputAssistant
{
    /// <summary>
    /// This is the Baseclass for all ItemTypes in the Inputassistant Project
    /// </summary>
    public abstract class InputAssistantItemBase : IInputAssistantItem5
    {
        /// <summary>
        /// This method is used for dynamic items (project-tree items)
        /// In this method all childs are added with AddItem(IInputAssistantItem)
        /// This method is called within the getter for the Items array (indirectly)
        /// </summary>
        public abstract void FillChildren();

        #region constructors

        public InputAssistantItemBase(IAPreCompileContext iapcc, string stName, string stQualifiedName, string stOrigin, bool bDynamic)
        {
            // Both constructors reject a null name or qualified name. The context and the origin
            // may be null.
            if (stName == null)
                throw new ArgumentNullException("stName");

            if (stQualifiedName == null)
                throw new ArgumentNullException("stQualifiedName");

            _iapcc = iapcc;
            _stName = stName;
            _stQualifiedName = stQualifiedName;
            _stOrigin = stOrigin;
            _bDynamic = bDynamic;
        }

		/// <summary>
		/// Leaves the origin null; it can be set later through Origin.
		/// </summary>
		public InputAssistantItemBase(IAPreCompileContext iapcc, string stName, string stQualifiedName, bool bDynamic)
		{
			if(stName == null)
				throw new ArgumentNullException("stName");

			if(stQualifiedName == null)
				throw new ArgumentNullException("stQualifiedName");

            _iapcc = iapcc;
            _stName = stName;
            _stQualifiedName = stQualifiedName;
            _bDynamic = bDynamic;
		}

        #endregion

        #region members for childs

        public void AddItem(IInputAssistantItem item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // Created lazily, so an item that never gets children keeps _items null, which
            // GetItems uses to decide whether FillChildren still has to run.
            if (_items == null)
                _items = new LSortedList<string, IInputAssistantItem>();

            // Duplicate names are ignored without error, so the first item added under a name
            // wins.
            if (!_items.ContainsKey(item.Name))
                _items.Add(item.Name, item);
        }

        /// <summary>
        /// Gets the number of items in this item.
        /// </summary>
        public int ItemCount
        {
            // Counts only children already added and never triggers FillChildren, so a dynamic
            // item that has not been expanded reports 0.
            get { return _items == null ? 0 : _items.Count; }
        }

        public IInputAssistantItem[] GetItems()
        {
            // FillChildren runs only while no list exists. If it adds nothing, _items stays null
            // and the next call fills again.
            if (_items == null && _bDynamic)
                FillChildren();

            if (_items != null)
            {
                // Returns a new array in sorted key order, so callers cannot change the stored
                // list through it.
                IInputAssistantItem[] aChildren = new IInputAssistantItem[_items.Count];
                _items.Values.CopyTo(aChildren, 0);
                return aChildren;
            }
            else
                return new IInputAssistantItem[] { };
        }

        #endregion

        #region IInputAssistantItem members

        public abstract string HtmlDocumentation
        {
            get;
        }

        public abstract string Comment
        {
            get;
        }

        public abstract Icon Icon
        {
            get;
        }

        public abstract bool Selectable
        {
            get;
            set;
        }

        public string Name
        {
            get { return _stName; }
        }

        public string QualifiedName
        {
            get
            {

                string stNamespace = Namespace;
                IPreCompileContext7 pcc7 = null;
                // A null context gives no pcc7, so the stored qualified name is returned
                // unchanged.
                if (_iapcc != null)
                    pcc7 = _iapcc.PCC as IPreCompileContext7;
                if (pcc7 != null && pcc7.QualifiedAccessOnly && !string.IsNullOrEmpty(stNamespace))
                {
                    // Example: namespace "Lib" and qualified name "GVL.x" give "Lib.GVL.x" when
                    // qualified access only is on; otherwise the result is "GVL.x".
                    return stNamespace + "." + _stQualifiedName;
                }
                else
                {
                    return _stQualifiedName;
                }
            }
        }

        public virtual string Namespace
        {
            get
            {
                // Returns an empty string instead of null when there is no context or namespace,
                // so callers can test it with IsNullOrEmpty.
                if (_iapcc != null && _iapcc.Namespace != null)
                    return _iapcc.Namespace;

                return string.Empty;
            }
        }

        public abstract string Type
        {
            get;
        }

        public virtual string Origin
        {
            get { return _stOrigin; }
            set { _stOrigin = value; }
        }

        public abstract void AddIntelliSenseItems(string stAccessPath, Dictionary<string, IInputAssistantItem> items);

        protected IAPreCompileContext _iapcc;

        public IPreCompileContext PreCompileContext
        {
            // Dereferences the context without a check, so items built with a null context throw
            // here.
            get { return _iapcc.PCC; }
        }

        public IAPreCompileContext IAPreCompileContext
        {
            get { return _iapcc; }
        }

        public abstract bool GetFlag(ItemFlags itemFlag);

        public virtual IDirectVariable Address
        {
            // Base items report no direct address; derived classes may override this.
            get { return null; }
        }

        public abstract string GVLPrefix
        {
            get;
        }

        #endregion

       

        #region members

		protected string _stName;
		protected string _stQualifiedName;
		protected string _stOrigin;
		/// <summary>
		/// Null until the first child is added; see GetItems.
		/// </summary>
		private LSortedList<string, IInputAssistantItem> _items;
		protected bool _bDynamic;
       
        #endregion
    }
}
