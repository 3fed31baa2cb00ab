/*
 * Stores one node of a hierarchical option tree: named values in one hashtable and named child
 * nodes in another, with each child holding a link back to its parent. Once a node is attached to
 * an OptionStorage, it reports every value creation, change and deletion to that storage, which
 * raises the event or queues it. Reads first check an engine-level customization table keyed by
 * the node's slash-separated path, and a customized entry takes the place of the stored one. Only
 * the name, the child table and the value table are serialized; the storage and parent links are
 * restored afterwards through SetStorageAndParent or SetParent.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.OptionStorage
{
    [ TypeGuid( "{54DD0EAC-A6D8-46f2-8C27-2F43C7E49861}" ) ]	// actual version
	[ StorageVersion( "3.3.0.0" ) ]
    public class OptionKey : GenericObject2, IOptionKey
    {
        /// <summary>
        /// Leaves the name null and no storage attached, so the key raises no events until
        /// SetStorageAndParent binds it.
        /// </summary>
        public OptionKey()
        {
        }
        
        internal OptionKey( OptionKey parentKey, string stName )
        {
            if ( stName == null )
                throw new ArgumentNullException( "stName" );
            
            _stName = stName;
            
            SetParent( parentKey );
        }
        
        /// <summary>
        /// A new key has no values or children, so SetStorageAndParent raises nothing here and
        /// creating a subkey produces no event.
        /// </summary>
        internal OptionKey( OptionStorage storage, OptionKey parentKey, string stName )
        {
            if ( storage == null )
                throw new ArgumentNullException( "storage" );
            
            if ( stName == null )
                throw new ArgumentNullException( "stName" );
            
            _stName = stName;
            
            SetStorageAndParent( storage, parentKey );
        }
        
        /// <summary>
        /// Binds this key and its whole subtree to storage and re-links each child to this key.
        /// Every existing value is reported as Created and then Changed, so listeners treat a
        /// freshly loaded tree as new content; inside a BeginUpdate bracket these calls only queue
        /// the key.
        /// </summary>
        public void SetStorageAndParent( OptionStorage storage, OptionKey parentKey )
        {
            if ( storage == null )
                throw new ArgumentNullException( "storage" );
        
            _storage = storage;
            
            _parentKey = parentKey;
            
            if ( _storage != null )
            {
                foreach ( DictionaryEntry de in _values )
                {
                    _storage.RaiseCreated( this, (string)de.Key );
                    _storage.RaiseChanged( this, (string)de.Key );
                }
            }
            
            foreach ( DictionaryEntry de in _subKeys )
            {
                OptionKey subKey = (OptionKey)de.Value;
                
                subKey.SetStorageAndParent( storage, this );
            }
        }
        
        /// <summary>
        /// Re-links parents down the subtree and keeps the current storage; existing values are
        /// reported only as Changed, and only when a storage is already attached.
        /// </summary>
        public void SetParent( OptionKey parentKey )
        {
            _parentKey = parentKey;

            if ( _storage != null )
            {
                foreach ( DictionaryEntry de in _values )
                    _storage.RaiseChanged( this, (string)de.Key );
            }
            
            foreach ( DictionaryEntry de in _subKeys )
            {
                OptionKey subKey = (OptionKey)de.Value;

                subKey.SetParent( this );
            }
        }
       
        #region IOptionKey Members

        public string Name
        {
            get { return _stName; }
        }

        public IOptionKey ParentKey
        {
            get { return _parentKey; }
        }

        /// <summary>
        /// Returns a snapshot array, so callers such as DeleteSubKey can remove entries while
        /// looping over it; a key with no children gives an empty array.
        /// </summary>
        public string[] SubKeyNames 
        {
            get 
            {
                ICollection keys = _subKeys.Keys;
                string[] names = new string[ keys.Count ];
            
             	keys.CopyTo( names, 0 );
            
	            return names;
            }
        }

        public string[] ValueNames
        {
            get 
            {
                ICollection keys = _values.Keys;
                string[] names = new string[ keys.Count ];
            
             	keys.CopyTo( names, 0 );
            
	            return names;
            }
        }
        
        /// <summary>
        /// An existing child with this name is returned unchanged. The new child gets the storage
        /// only if this key has one. A null name makes HasSubKey throw ArgumentNullException from
        /// the Hashtable.
        /// </summary>
        public IOptionKey CreateSubKey( string stSubKey )
        {   
            if ( HasSubKey( stSubKey ) )
                return OpenSubKey( stSubKey );
            
            IOptionKey subKey;
	        
	        if ( _storage != null )
        	    subKey = new OptionKey( _storage, this, stSubKey );
        	else
        	    subKey = new OptionKey( this, stSubKey );
        	    
        	_subKeys[ stSubKey ] = subKey;
            
            return subKey;
        }
        
        /// <summary>
        /// Returns null instead of throwing when no child has this name.
        /// </summary>
        public IOptionKey OpenSubKey( string stSubKey )
        {
            if ( HasSubKey( stSubKey ) )
                return (IOptionKey)_subKeys[ stSubKey ];
            
            return null;
        }
        
        /// <summary>
        /// Empties the child depth first, removing grandchildren and then its values, before
        /// unlinking it. The update bracket makes every value deletion in the subtree queue on the
        /// storage and fire together at the outermost EndUpdate. A missing name does nothing, and
        /// unlinking the child raises no event of its own.
        /// </summary>
        public void DeleteSubKey( string stSubKey )
        {
			IOptionKey subKey = OpenSubKey( stSubKey );

			try
			{
				if( _storage != null )
					_storage.BeginUpdate();
            
				if( subKey != null )
				{
					string[] names = subKey.SubKeyNames;
                
					foreach( string name in names )
						subKey.DeleteSubKey( name );
					
					names = subKey.ValueNames;
					
					foreach( string name in names )
						subKey.DeleteValue( name );
                
					_subKeys.Remove( stSubKey );
				}
			}
			finally
			{
				if( _storage != null )
					_storage.EndUpdate();
			}
        }

        public bool HasSubKey( string stSubKey )
        {
            return _subKeys.ContainsKey( stSubKey );
        }
        
        /// <summary>
        /// A customized value for this key's path takes precedence over the stored one; when
        /// neither exists ArgumentException is thrown, so call HasValue first if the name may be
        /// absent.
        /// </summary>
        public object this[ string stValue ] 
        {
            get
            {
                object result;
                
                if ( QueryCustomizedValue( stValue, out result ) )
                    return result;
                
                if ( _values.ContainsKey( stValue ) )
                    return _values[ stValue ];
                
                throw new ArgumentException( "There is no value with the specified name associated with this subkey." );
            }
            // Raises Created before storing a new name and Changed after every assignment, so a
            // first assignment yields both events and a reassignment yields only Changed.
            set 
            {
                if ( _values.ContainsKey( stValue ) == false && _storage != null )
                    _storage.RaiseCreated( this, stValue );

                _values[ stValue ] = value; 
                
                if ( _storage != null )
                    _storage.RaiseChanged( this, stValue );
            }
        }
        
        /// <summary>
        /// Deleting a name that is not present raises no event.
        /// </summary>
        public void DeleteValue( string stValue )
        {
            if ( _values.ContainsKey( stValue ) )
            {
                _values.Remove( stValue );

                if ( _storage != null )
                    _storage.RaiseDeleted( this, stValue );
            }
        }

        /// <summary>
        /// A null type accepts any value, and a null value matches any type. For example, a stored
        /// Int32 gives true for typeof(object) and false for typeof(string).
        /// </summary>
        public bool HasValue( string stValue, Type type )
        {
            object value;

            if ( QueryCustomizedValue( stValue, out value ) )
                return value == null || type == null || type.IsAssignableFrom( value.GetType() );
                
            if ( _values.ContainsKey( stValue ) )
            {
				value = _values[ stValue ];
				return value == null || type == null || type.IsAssignableFrom( value.GetType() );
            }
            
            return false;
        }
        
        #endregion

        /// <summary>
        /// Looks up the engine's OEM customization table, when the engine implements IEngine3,
        /// under section "OptionStorage" and this key's path. The flag blocks re-entry, so a nested
        /// call made during a lookup returns false at once; finally clears the flag even when the
        /// lookup throws.
        /// </summary>
        private bool QueryCustomizedValue( string stValue, out object value )
        {
            if ( _bInQueryCustomizedValue )
            {
                value = null;
                
				return false;
            }
				
			try 
			{
			    _bInQueryCustomizedValue = true;
				
            	if ( SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue( "OptionStorage", GetCustomizationKey( stValue ) ) )
            	{
                	value = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetValue( "OptionStorage", GetCustomizationKey( stValue ) );

					return true;
            	}

            	value = null;
            
            	return false;
			}
			finally
			{
			    _bInQueryCustomizedValue = false;
			}
        }
        
        /// <summary>
        /// Builds the path by walking parent links up to the root and prepending each name with a
        /// slash, then appends the value name. For example, value "X" on key "B" under "A" under
        /// root "&lt;UserRoot&gt;" gives "&lt;UserRoot&gt;/A/B/X".
        /// </summary>
        private string GetCustomizationKey( string stValue )
        {
            if ( _stPath == null )
            {
                LStringBuilder sb = new LStringBuilder( _stName );

                IOptionKey key = this;
                
                while( ( key = key.ParentKey ) != null )
                    sb.Insert( 0, key.Name + "/" );
                
                _stPath = sb.ToString();
            }
            
            Debug.Assert( _stPath != null );
            
            return String.Format( System.Globalization.CultureInfo.InvariantCulture, "{0}/{1}", _stPath, stValue );
        }

        #region private data
       
    	#region serializable
    	[ StorageVersion( "3.3.0.0" ) ]
    	[ DefaultSerialization( "Name" ) ]
    	private string                      _stName;
    	
    	[ StorageVersion( "3.3.0.0" ) ]
    	[ DefaultSerialization( "SubKeys" ) ]
    	private Hashtable                   _subKeys = new Hashtable();
    	
    	[ StorageVersion( "3.3.0.0" ) ]
    	[ DefaultSerialization( "Values" ) ]
    	private Hashtable                   _values = new Hashtable();
    	#endregion
    	
    	#region non serializable
    	/// <summary>
    	/// Null for detached keys, in which case every event call is skipped.
    	/// </summary>
    	private OptionStorage               _storage;   // the OptionStorage instance is not serialized

    	/// <summary>
    	/// Not serialized; restored after loading by SetParent or SetStorageAndParent.
    	/// </summary>
    	private OptionKey                   _parentKey;
    
    	private bool                        _bInQueryCustomizedValue = false;
    	
		/// <summary>
		/// Path prefix cached by GetCustomizationKey on first use; nothing here clears it, so it
		/// keeps the parent chain seen at that time.
		/// </summary>
		private string                      _stPath;
		#endregion

        #endregion
    }
}
