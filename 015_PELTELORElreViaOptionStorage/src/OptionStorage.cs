/*
 * Holds six independent option trees, one for each OptionRoot, and serves as the event hub that
 * their keys report into. Keys call RaiseCreated, RaiseChanged and RaiseDeleted; while a
 * BeginUpdate bracket is open these calls only record the key, and the outermost EndUpdate replays
 * the records as Created, Changed and Deleted events. Load and Save move a tree to or from a
 * stream through XML archive components created by GUID, and Load replaces a root inside its own
 * update bracket. Option editors from the plug-in cache are created once, on the first request,
 * and grouped by the root each one reports.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;

using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.Core.Objects;


namespace PELTELOR.ElreVia.OptionStorage
{
    [ SystemInterface( "PELTELOR.ElreVia.Core.Options.IOptionStorage" ) ]
    [ TypeGuid( "{E34814C3-777F-43da-9828-BD1014776EB8}" ) ] // actual version
	public class OptionStorage : PELTELOR.ElreVia.Core.Options.IOptionStorage2
    {
        /// <summary>
        /// Each root starts empty, bound to this storage and with no parent; these angle-bracket
        /// names become the first segment of customization paths.
        /// </summary>
        public OptionStorage()
        {
            _projectRoot = new OptionKey( this, null, "<ProjectRoot>" );
            _projectDefaultsRoot = new OptionKey( this, null, "<ProjectDefaultsRoot>" );
            _machineRoot = new OptionKey( this, null, "<MachineRoot>" );
            _machineProjectRoot = new OptionKey( this, null, "<MachineProjectRoot>" );
            _userRoot = new OptionKey( this, null, "<UserRoot>" );
            _userProjectRoot = new OptionKey( this, null, "<UserProjectRoot>" );
        }
		
		/// <summary>
		/// A value outside the six known roots yields null.
		/// </summary>
		public IOptionKey GetRootKey( OptionRoot root )
		{
			switch( root )
			{
				case OptionRoot.Project:				return _projectRoot;
				case OptionRoot.ProjectDefaults:		return _projectDefaultsRoot;
				case OptionRoot.Machine:				return _machineRoot;
				case OptionRoot.MachineProject:			return _machineProjectRoot;
				case OptionRoot.User:					return _userRoot;
				case OptionRoot.UserProject:			return _userProjectRoot;
        	}
        	
			return null;
		}

		/// <summary>
		/// Editors are built on the first call and the same arrays are returned afterwards; an
		/// unknown root gets a new empty array.
		/// </summary>
		public IOptionEditor[] GetEditors( OptionRoot root )
		{
			InitializeEditors();

			switch( root )
			{
				case OptionRoot.Project:				return _projectEditors;
				case OptionRoot.ProjectDefaults:		return _projectDefaultsEditors;
				case OptionRoot.Machine:				return _machineEditors;
				case OptionRoot.MachineProject:			return _machineProjectEditors;
				case OptionRoot.User:					return _userEditors;
				case OptionRoot.UserProject:			return _userProjectEditors;
			}

			return new IOptionEditor[ 0 ];
		}
		
		/// <summary>
		/// Instantiates each plug-in type registered as IOptionEditor once, just to read its
		/// OptionRoot, and keeps those instances. Types that fail to construct or cast are skipped,
		/// and an editor whose root matches none of the six cases is left out.
		/// </summary>
		private void InitializeEditors()
		{
			if( _bEditorsInitialized )
				return;
				
			_bEditorsInitialized = true;
		
			LList<IOptionEditor> ple				= new LList<IOptionEditor>();
			LList<IOptionEditor> plePrjDefaults		= new LList<IOptionEditor>();
			LList<IOptionEditor> pleMachine			= new LList<IOptionEditor>();
			LList<IOptionEditor> pleMachinePrj		= new LList<IOptionEditor>();
			LList<IOptionEditor> pleUser			= new LList<IOptionEditor>();
			LList<IOptionEditor> pleUserPrj			= new LList<IOptionEditor>();
			
			foreach( Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast( typeof( IOptionEditor ).FullName ) )
			{
				try
				{
					// create an instance of the editor to get the root
					IOptionEditor ole = (IOptionEditor)ComponentManager.Singleton.CreateInstance( guid );
					Debug.Assert( ole != null );
					
					switch( ole.OptionRoot )
					{
						case OptionRoot.Project:			ple.Add( ole ); break;
						case OptionRoot.ProjectDefaults:	plePrjDefaults.Add( ole ); break;
						case OptionRoot.Machine:			pleMachine.Add( ole ); break;
						case OptionRoot.MachineProject:		pleMachinePrj.Add( ole ); break;
						case OptionRoot.User:				pleUser.Add( ole ); break;
						case OptionRoot.UserProject:		pleUserPrj.Add( ole ); break;
					}
				}
				catch
				{
					// it will never be possible to create the editor anwyway
					// so just pass
				}			
			}
			
			_projectEditors			= ple.ToArray();			
			_projectDefaultsEditors = plePrjDefaults.ToArray();
			_machineEditors			= pleMachine.ToArray();			
			_machineProjectEditors	= pleMachinePrj.ToArray();			
			_userEditors			= pleUser.ToArray();			
			_userProjectEditors		= pleUserPrj.ToArray();			
		}

        /// <summary>
        /// Replaces one root with the tree read from stream. The bracket defers every event:
        /// clearing the old root and announcing the loaded values as created both queue, and the
        /// finally block fires them once, even when loading fails. Any failure, including an
        /// unknown root, is wrapped in OptionStorageLoadException.
        /// </summary>
        public void Load( OptionRoot root, Stream stream )
        {
            if ( stream == null )
                throw new ArgumentNullException( "stream" );

            try
            {
                BeginUpdate();

                IArchiveReader archive = (IArchiveReader)ComponentManager.Singleton.CreateInstance( GUID_XMLARCHIVEREADER );
                archive.Initialize( stream );
            
				// check for missing types and ignore them
				archive.ThrowIfTypeIsMissing = false;
                
                // The archive's top object must be an OptionKey; any other type makes the cast
                // throw, and the exception is wrapped below.
                OptionKey key = (OptionKey)archive.Load();

				// delete current keys and raise corresponding events
				switch( root )
                {
                    case OptionRoot.Project:
                        DeleteRootKey( _projectRoot );
                        // The old contents are removed before the new tree is bound, so queued
                        // deletions refer to the old key and queued creations to the new one.
                        key.SetStorageAndParent( this, null );
                        _projectRoot = key;
                        break;
                    case OptionRoot.ProjectDefaults:
                        DeleteRootKey( _projectDefaultsRoot );
                        key.SetStorageAndParent( this, null );
                        _projectDefaultsRoot = key;
                        break;
                    case OptionRoot.Machine:
                        DeleteRootKey( _machineRoot );
                        key.SetStorageAndParent( this, null );
                        _machineRoot = key;
                        break;
                    case OptionRoot.MachineProject:
                        DeleteRootKey( _machineProjectRoot );
                        key.SetStorageAndParent( this, null );
                        _machineProjectRoot = key;
                        break;
					case OptionRoot.User:
                        DeleteRootKey( _userRoot );
                        key.SetStorageAndParent( this, null );
                        _userRoot = key;
                        break;
					case OptionRoot.UserProject:
                        DeleteRootKey( _userProjectRoot );
                        key.SetStorageAndParent( this, null );
                        _userProjectRoot = key;
                        break;
                    // The archive has already been read when this throws; the exception is wrapped
                    // like any other failure, and the queued deletions still fire in finally.
                    default:
                        throw new ArgumentException( "Unknown root." );
                }
            }
			catch( Exception e )
			{
				// wrap up and rethrow
				throw new OptionStorageLoadException( root, stream, e );
			}
            finally
            {
                EndUpdate();
            }
        }

		/// <summary>
		/// Clears a root in place: values first, then each child subtree through DeleteSubKey, then
		/// a single Deleted event for the root itself with no value name. The key object is emptied
		/// but not discarded here.
		/// </summary>
		private void DeleteRootKey( IOptionKey optionKey ) 
		{ 
			if( optionKey == null )
				return;
			
			string[] astValues = optionKey.ValueNames;
			
			if( astValues != null )
			{
				foreach( string stValue in astValues )
					optionKey.DeleteValue( stValue );
            }
            {
				string[] astSubKeys = optionKey.SubKeyNames;
				
				if( astSubKeys != null )
				{
					foreach( string stSubKey in astSubKeys )
						optionKey.DeleteSubKey( stSubKey );
                }
				
				RaiseDeleted( optionKey, null );
			}
		}

		/// <summary>
		/// Writes one root tree as UTF-16 (Encoding.Unicode) through the XML archive writer.
		/// ForceNonGenericCollectionSerialization is set only when the writer implements
		/// IArchiveWriter4. An unknown root and any writer failure surface as
		/// OptionStorageSaveException, and no events are raised.
		/// </summary>
		public void Save( OptionRoot root, Stream stream )
		{
            if ( stream == null )
                throw new ArgumentNullException( "stream" );

			try
			{
                IArchiveWriter w = (IArchiveWriter)ComponentManager.Singleton.CreateInstance( GUID_XMLARCHIVEWRITER );
                
                if( w is IArchiveWriter4 )
				    ((IArchiveWriter4)w).ForceNonGenericCollectionSerialization = true;
				
				w.Initialize( stream, Encoding.Unicode );
				
				switch( root )
				{
					case OptionRoot.Project:
						w.Save( _projectRoot );
						break;
					case OptionRoot.ProjectDefaults:
						w.Save( _projectDefaultsRoot );
						break;
					case OptionRoot.Machine:
						w.Save( _machineRoot );
						break;
					case OptionRoot.MachineProject:
						w.Save( _machineProjectRoot );
						break;
					case OptionRoot.User:
						w.Save( _userRoot );
						break;
					case OptionRoot.UserProject:
						w.Save( _userProjectRoot );
						break;
					default:
						throw new ArgumentException( "Unknown root." );
				}
			}
			catch( Exception e )
			{
				// wrap up and rethrow
				throw new OptionStorageSaveException( root, stream, e );
			}
		}		
		
		
		/// <summary>
		/// Counts nesting depth; each call must be matched by exactly one EndUpdate.
		/// </summary>
		public void BeginUpdate()
		{
			_nBeginUpdate++;
		}
		
		/// <summary>
		/// Only the outermost call flushes. After two BeginUpdate calls, the first EndUpdate drops
		/// the depth to 1 and raises nothing, and the second reaches 0 and replays. The queues are
		/// copied and cleared before dispatch, so handlers that raise events or open a bracket fill
		/// fresh queues and leave the ones being replayed untouched. Replayed events carry a null
		/// value name and run in the order created, changed, deleted.
		/// </summary>
		public void EndUpdate()
		{
			if( _nBeginUpdate == 0 )
				throw new InvalidOperationException( "Unbalanced calls to BeginUpdate()/EndUpdate()." );

			_nBeginUpdate = Math.Max( _nBeginUpdate - 1, 0 );
			
			if( _nBeginUpdate == 0 ) 
			{
				LList<IOptionKey> created = new LList<IOptionKey>( _queuedCreated );
				LList<IOptionKey> changed = new LList<IOptionKey>( _queuedChanged );
				LList<IOptionKey> deleted = new LList<IOptionKey>( _queuedDeleted );

				_queuedCreated.Clear();
				_queuedChanged.Clear();
				_queuedDeleted.Clear();

				foreach( IOptionKey key in created )
					RaiseCreated( key, null );
				foreach( IOptionKey key in changed )
					RaiseChanged( key, null );
				foreach( IOptionKey key in deleted )
					RaiseDeleted( key, null );
			}
		}

        /// <summary>
        /// Inside an update bracket only the key is recorded and stValue is dropped; otherwise the
        /// event fires at once with the value name.
        /// </summary>
        public void RaiseCreated( IOptionKey key, string stValue )
        {
            if ( _nBeginUpdate > 0 )
                _queuedCreated.Add( key );
            else
            {
                OptionEventArgs ea = new OptionEventArgs( key, stValue );
                OnOptionCreated( ea );
            }
        }

        /// <summary>
        /// Follows the same deferral rule as RaiseCreated.
        /// </summary>
        public void RaiseChanged( IOptionKey key, string stValue )
        {
            if ( _nBeginUpdate > 0 )
                _queuedChanged.Add( key );
            else
            {
                OptionEventArgs ea = new OptionEventArgs( key, stValue );
                OnOptionChanged( ea );
            }
        }

        /// <summary>
        /// Follows the same deferral rule as RaiseCreated.
        /// </summary>
        public void RaiseDeleted( IOptionKey key, string stValue )
        {
            if ( _nBeginUpdate > 0 )
                _queuedDeleted.Add( key );
            else
            {
                OptionEventArgs ea = new OptionEventArgs( key, stValue );
                OnOptionDeleted( ea );
            }
        }

        /// <summary>
        /// Handlers are invoked through the weak delegate, with sender and arguments packed into an
        /// object array.
        /// </summary>
        protected virtual void OnOptionCreated( OptionEventArgs e )
        {
            if ( _ehOptionCreated != null )
                _ehOptionCreated.Invoke( new object[] { this, e } );
        }

        protected virtual void OnOptionChanged( OptionEventArgs e )
        {
            if ( _ehOptionChanged != null )
                _ehOptionChanged.Invoke( new object[] { this, e } );
        }

        protected virtual void OnOptionDeleted( OptionEventArgs e )
        {
            if ( _ehOptionDeleted != null )
                _ehOptionDeleted.Invoke( new object[] { this, e } );
        }

        /// <summary>
        /// Subscriptions go through WeakMulticastDelegate.CombineUnique and Remove rather than a
        /// plain delegate field; the two events below work the same way.
        /// </summary>
        public event OptionEventHandler OptionCreated
        {
            add { _ehOptionCreated = WeakMulticastDelegate.CombineUnique( _ehOptionCreated, value ); }
            remove { _ehOptionCreated = WeakMulticastDelegate.Remove( _ehOptionCreated, value ); }
        }
        public event OptionEventHandler OptionChanged
        {
            add { _ehOptionChanged = WeakMulticastDelegate.CombineUnique( _ehOptionChanged, value ); }
            remove { _ehOptionChanged = WeakMulticastDelegate.Remove( _ehOptionChanged, value ); }
        }
        public event OptionEventHandler OptionDeleted
        {
            add { _ehOptionDeleted = WeakMulticastDelegate.CombineUnique( _ehOptionDeleted, value ); }
            remove { _ehOptionDeleted = WeakMulticastDelegate.Remove( _ehOptionDeleted, value ); }
        }

        /// <summary>
        /// Reads a tree without replacing any root; SetParent(null) rebuilds the parent links
        /// through the whole subtree but binds no storage. Failures are wrapped with
        /// OptionRoot.User as the reported root.
        /// </summary>
        public IOptionKey Load( Stream stream )
        {
            if ( stream == null )
                throw new ArgumentNullException( "stream" );

            try
            {
                IArchiveReader archive = (IArchiveReader)ComponentManager.Singleton.CreateInstance( GUID_XMLARCHIVEREADER );
                archive.Initialize( stream );

				// check for missing types and ignore them
				archive.ThrowIfTypeIsMissing = false;

                OptionKey key = (OptionKey)archive.Load();
                key.SetParent( null );

                return key;
            }
			catch( Exception e )
			{
                // wrap up and rethrow
                throw new OptionStorageLoadException( OptionRoot.User, stream, e );
			}
        }

        /// <summary>
        /// Writes any tree in the same format as the root-based Save. The key must be an OptionKey;
        /// another IOptionKey implementation fails the cast, and that failure is wrapped with
        /// OptionRoot.User as the reported root.
        /// </summary>
        public void Save( IOptionKey optionKey, Stream stream )
        {
			if( stream == null )
				throw new ArgumentNullException( "stream" );

            if ( optionKey == null )
                throw new ArgumentNullException( "optionKey" );

			try
			{
                IArchiveWriter w = (IArchiveWriter)ComponentManager.Singleton.CreateInstance( GUID_XMLARCHIVEWRITER );

				if( w is IArchiveWriter4 )
					((IArchiveWriter4)w).ForceNonGenericCollectionSerialization = true;

				w.Initialize( stream, Encoding.Unicode );

				w.Save( (OptionKey)optionKey );
			}
			catch( Exception e )
			{
                // wrap up and rethrow
                throw new OptionStorageSaveException( OptionRoot.User, stream, e );
			}
        }

       #region private data
        // constants
        private static readonly Guid    GUID_XMLARCHIVEREADER   = new Guid( "{0062BBB3-1CC2-4e64-B515-CAB76C9F7EBB}" );
        /// <summary>
        /// Identifiers passed to ComponentManager to create the archive writer used by both Save
        /// methods and the reader used by both Load methods.
        /// </summary>
        private static readonly Guid    GUID_XMLARCHIVEWRITER   = new Guid( "{FAF50513-65D5-400a-9C60-0F93D2FE68A2}" );
        
        // key members
        private OptionKey               _projectRoot;
        /// <summary>
        /// Replaced as a whole by Load(OptionRoot, Stream); GetRootKey hands out the current
        /// instance, so references taken earlier keep pointing at the old, emptied key.
        /// </summary>
        private OptionKey               _projectDefaultsRoot;
        private OptionKey               _machineRoot;
        private OptionKey               _machineProjectRoot;
        private OptionKey               _userRoot;
        private OptionKey               _userProjectRoot;

	    // editors
	    private bool                    _bEditorsInitialized    = false;
	    /// <summary>
	    /// Filled once by InitializeEditors and null until the first GetEditors call.
	    /// </summary>
	    private IOptionEditor[]         _projectEditors;
	    private IOptionEditor[]         _projectDefaultsEditors;
	    private IOptionEditor[]         _machineEditors;
	    private IOptionEditor[]         _machineProjectEditors;
	    private IOptionEditor[]         _userEditors;
	    private IOptionEditor[]         _userProjectEditors;

        // applies to option storage instance itself
        private int                     _nBeginUpdate = 0;

        // event data, applies to option storage instance itself
        private WeakMulticastDelegate   _ehOptionCreated;
        private WeakMulticastDelegate   _ehOptionChanged;
        private WeakMulticastDelegate   _ehOptionDeleted;

        /// <summary>
        /// Keys waiting to be replayed at the outermost EndUpdate; only the keys are kept, not the
        /// value names.
        /// </summary>
        private LHashSet<IOptionKey>       _queuedCreated = new LHashSet<IOptionKey>();
        private LHashSet<IOptionKey>       _queuedChanged = new LHashSet<IOptionKey>();
        private LHashSet<IOptionKey>       _queuedDeleted = new LHashSet<IOptionKey>();
        #endregion

    }
}
