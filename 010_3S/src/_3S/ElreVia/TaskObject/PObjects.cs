/*
 * Holds a parameter record with a name, description, XML id, value and numeric id, and a list of
 * such records. Attributes on the record's fields mark most of them for serialization under fixed
 * element names, and all of them for shallow duplication. The list keeps its entries in
 * CollectionBase's inner list, finds an entry by exact name, and can make a shallow copy that
 * shares the entry objects with the original.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core.Components;
using System.Xml.Serialization;
using System.Collections;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TaskObject
{
	[TypeGuid("{04BB3B2B-24BE-4b8c-9087-95A8FB0C8C58}")]
    [StorageVersion("3.3.0.0")]
    public class ParamInstance : GenericObject2, IParamInstance
    {
        [DefaultSerialization("Name")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected string _name = "";

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DefaultSerialization("Description")]
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected string _description = "";

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
		
        [DefaultSerialization("XML_ID")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
        [StorageVersion("3.3.0.0")]
        protected int _XMLid = -1;
	
        public int XMLId
        {
            get { return _XMLid; }
            set { _XMLid = value; }
        }
        
        [DefaultSerialization("Value")]
        [DefaultDuplication(DuplicationMethod.Shallow)]
		[StorageVersion("3.3.0.0")]
        protected string _value = "";
        public string Value
        {
            get{return _value;}
            set { _value = value;}
        }
		
        /// <summary>
        /// Unlike the other four fields it has no DefaultSerialization attribute; only the
        /// duplication attribute applies to it.
        /// </summary>
        [DefaultDuplication(DuplicationMethod.Shallow)]
        protected long _lId = -1;

        public long Id
        {
            get { return _lId; }
            set {_lId = value; }
        }	
    }

	[TypeGuid("{3E5BA045-1FC5-40ec-9CE7-4B62EC8CCFDF}")]
    [StorageVersion("3.3.0.0")]
    public class ParamInstanceList : System.Collections.CollectionBase, IParamInstanceList
    {

        #region IParamInstanceList Member

        public int Add(IParamInstance parameter)
        {
            return this.List.Add(parameter);
        }
		
        /// <summary>
        /// Builds a ParamInstance that keeps its defaults (empty strings, ids of -1), appends it
        /// and returns it so the caller can fill it in.
        /// </summary>
        public IParamInstance AddNewParameter()
        {
            IParamInstance par = new ParamInstance();
            this.List.Add(par);
            return par;
        }

        public void Insert(int nIndex, IParamInstance parameter)
        {
            this.List.Insert(nIndex, parameter);
        }

        public void Remove(IParamInstance parameter)
        {
            this.List.Remove(parameter);
        }

        public IParamInstance this[int nIndex]
        {
            get { return (IParamInstance)this.List[nIndex];}
            set { this.List[nIndex] = value; }
        }

        /// <summary>
        /// Linear scan that returns the first entry whose Name equals the argument by a
        /// case-sensitive ordinal comparison, so with duplicate names the earliest one wins; null
        /// when nothing matches. The foreach casts each element to IParameterBase, so an element of
        /// another type throws InvalidCastException.
        /// </summary>
        public IParameterBase FindParameter(string name)
        {
            foreach (IParameterBase ip in this.List)
            {
                if (ip.Name.Equals(name))
                    return ip;
            }
            return null;
        }

        /// <summary>
        /// Adds references straight to the new list's InnerList, which skips CollectionBase's
        /// OnInsert hooks; both lists hold the same ParamInstance objects, so an edit made through
        /// the copy also shows in the original.
        /// </summary>
        public IParamInstanceList ShallowCopy()
        {
            ParamInstanceList pl = new ParamInstanceList();
            pl.InnerList.AddRange(this.List);
            return pl;
        }
        #endregion
    }
}
