using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
	/// 2 types of text documents. Editor will be called with the text document of ST-implementation object.
	/// </summary>
	class STSnippetTextDocumentProvider : ITextDocumentProvider
	{
		#region ITextDocumentProvider Members

		/// <summary>
		/// Delivers the associated text document for the object.
		/// </summary>
		/// <param name="obj">An action object with an ST implementation.</param>
		/// <returns></returns>
		public ITextDocument GetTextDocument(IObject obj)
		{
			// A null or non-action object makes the cast yield null and ends at the exception
			// below.
			IActionObject actionObject = obj as IActionObject;
			if(actionObject != null)
			{
				// An action object whose implementation is not ST also ends at the exception.
				ISTImplementationObject stObject = actionObject.Implementation as ISTImplementationObject;
				if(stObject != null)
					return stObject.TextDocument;
            }
            // Reached for null, for a non-action object and for a non-ST implementation.
            throw new ArgumentException("Wrong type.");
		}

		#endregion
	}

	/// <summary>
	/// A pseudo editor.
	/// </summary>
	class STSnippetEditor : IEditor 
	{
		#region Constants

        private static readonly Guid GUID_ACTIONOBJECT = new Guid("{8AC092E5-3128-4e26-9E7E-11016C6684F2}");
		private static readonly Guid GUID_METAOBJECT = new Guid("{81297157-7EC9-45ce-845E-84CAB2B88ADE}");
		private static readonly Guid GUID_STIMPLOBJECT = new Guid("{3B83B776-FB25-43b8-99F2-3C507C9143FC}");

		#endregion

		#region Fields

		private IIECTextEditor _textEditor;
		
		private IActionObject2 _actionObject;
		private ISTImplementationObject _stImplObject;
		private IMetaObject _metaObject;

		#endregion

		#region IEditor members

		/// <summary>STActionObject-interface of the edited ST-ActionObject.</summary>
		public IActionObject2 ActionObject
		{
			get {return _actionObject;}
		}

		/// <summary>Returns the implementation object.</summary>
		/// <remarks>Can be null, if no such object exist.</remarks>
		/// <value>Implementation object.</value>
		/// <returns>Implementation object.</returns>
		public ISTImplementationObject Implementation
		{
			get {return _stImplObject;}
		}

		/// <summary>
		/// <para>IEditor interface for IECTextEditor.</para>
		/// <para>This interface is needed for the context menu.</para>
		/// </summary>
		/// <param name="textEditor">The text editor</param>
		public void Initialize(IIECTextEditor textEditor)
		{
			// Rejecting null here lets later uses of _textEditor assume it is set.
			if(textEditor == null)
				throw new ArgumentNullException("textEditor");

			// Only the last call counts; a repeated Initialize replaces the editor.
			_textEditor = textEditor;
        }

		/// <summary>Returns the readable meta object.</summary>
		/// <returns><see cref="IMetaObject"/>-Interface of an meta object.</returns>
		public  IMetaObject GetObjectToRead()
		{
			// Reading and modifying return the same meta object.
			return _metaObject;
		}

		/// <summary>Reads the underlying data.</summary>
		public void Reload()
		{
            // intentionally empty
        }

		/// <summary>Returns the object's unique identifier.</summary>
		/// <value>The <see cref="Guid"/> of object.</value>
		/// <returns>The <see cref="Guid"/> of object.</returns>
		public Guid ObjectGuid
		{
            // Not bound to a stored object. SetObject ignores its arguments, so this value is the
            // same for every snippet.
            get { return Guid.Empty; }
            
		}

        /// <summary>
        /// Sets the to edit object specified by guid.
        /// </summary>
        /// <param name="nProjectHandle">Handle to the project the object belongs to</param>
        /// <param name="objectGuid">Guid of the object to edit</param>
        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
            // intentionally empty
        }

		/// <summary>
		/// Object's project handle.
		/// </summary>
		/// <value>The handle.</value>
		public int ProjectHandle
		{
			// Read from the primary project on every access, so it follows whichever project is
			// primary at call time.
			get {return Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;}
		}

		/// <summary>Cancel / commit the belonging transaction.</summary>
		/// <param name="bCommit">Indicates whether the transaction should be cancelled or committed.</param>
		public void Save(bool bCommit)
		{
			// no complex functionality necessary. All done by text editor.
		}

		/// <summary>Returns the object associated with the editor.</summary>
		/// <returns><see cref="IMetaObject"/>-Interface to an object, that can be modified.</returns>
		public  IMetaObject GetObjectToModify()
		{
			// The same instance as GetObjectToRead, so changes made through either are visible to
			// both.
			return _metaObject;
		}

		#endregion
	}

    /// <summary>
    /// A meta object to be returned by the text editor.
    /// </summary>
    class STSnippetMetaObject : IMetaObject, IGenericObject, IArchivable, ICloneable, IComparable
    {
        private IObject _obj;

        /// <summary>
        /// The object is stored unchecked and returned as is by Object. Name, namespace and parent
        /// stay empty regardless of it.
        /// </summary>
        public STSnippetMetaObject(IObject obj)
        {
            _obj = obj;
        }
        
		/// <summary>Returns the object's unique identifier.</summary>
		/// <value>The <see cref="Guid"/> of object.</value>
		/// <returns>The <see cref="Guid"/> of object.</returns>
		public Guid ObjectGuid
		{
            get { return Guid.Empty; }
			
		}

		/// <summary>
		/// Object's project handle.
		/// </summary>
		/// <value>The handle.</value>
		public int ProjectHandle
		{
            get { return Core.SystemInstances.Engine.Projects.PrimaryProject.Handle; }
		}

        #region IArchivable Members

        public IObject Object
        {
            get
            {
                return _obj;
            }
        }

        #endregion


        #region IGenericObject Members (partly)

        /// <summary>
        /// Empty name
        /// </summary>
        public string Name
        {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Empty namespace
        /// </summary>
        public Guid Namespace
        {
            get
            {
                return Guid.Empty;
            }
        }

        #endregion

        #region IMetaObject Members

        /// <summary>
        /// Empty subobject guids
        /// </summary>
        public Guid[] SubObjectGuids
        {
            get
            {
                // Every access throws. Only ObjectGuid, ProjectHandle, Object, Name, Namespace,
                // Index, ParentObjectGuid and IsToModify return values.
                throw new Exception("The method or operation is not implemented.");                
            }
        }

        /// <summary>
        /// no order
        /// </summary>
        public bool OrderedSubObjects
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");                
            }
        }

        /// <summary>
        /// No index
        /// </summary>
        public int Index
        {
            get
            {
                // Fixed at 0 for every snippet.
                return 0;
            }
        }

        /// <summary>
        /// No parent object
        /// </summary>
        public Guid ParentObjectGuid
        {
            get
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Always to modify
        /// </summary>
        public bool IsToModify
        {
            get
            {
                // Reports the snippet as always modifiable.
                return true;
            }
        }

        /// <summary>
        /// No properties
        /// </summary>
        public IObjectProperty[] Properties
        {
            get
            {
                // Throws on every access, like the other property members below.
                throw new Exception("The method or operation is not implemented.");                                
            }
        }

        /// <summary>
        /// No properties
        /// </summary>
        /// <param name="propertyGuid"></param>
        /// <returns></returns>
        public IObjectProperty GetProperty(Guid propertyGuid)
        {
            throw new Exception("The method or operation is not implemented.");                                            
        }

        /// <summary>
        /// No properties
        /// </summary>
        /// <param name="property"></param>
        public void AddProperty(IObjectProperty property)
        {
            throw new Exception("The method or operation is not implemented.");                                            
        }

        /// <summary>
        /// No properties
        /// </summary>
        /// <param name="propertyGuid"></param>
        public void RemoveProperty(Guid propertyGuid)
        {
            throw new Exception("The method or operation is not implemented.");                  
        }

        #endregion

        #region IArchivable Members

        /// <summary>The type of the object given; null without one.</summary>
        public Type ObjectType
        {
            get { return _obj != null ? _obj.GetType() : null; }
        }

        /// <summary>The snippet embeds no objects.</summary>
        public Type[] EmbeddedObjectTypes
        {
            get { return new Type[0]; }
        }

        /// <summary>Holds nothing to release.</summary>
        public void Dispose()
        {
        }

        public string[] SerializableValueNames
        {
            get 
            { 
                // All archiving members throw, so this object cannot be serialized or
                // deserialized.
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public object GetSerializableValue(string stValueName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SetSerializableValue(string stValueName, object value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void BeforeSerialize()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void AfterDeserialize()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // Cloning and comparing throw as well, so instances cannot be copied or sorted.
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
