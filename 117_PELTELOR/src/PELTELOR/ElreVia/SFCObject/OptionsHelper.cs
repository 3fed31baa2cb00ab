/*
 * Reads and writes the global SFC options as typed values in an option key, falling back to
 * built-in defaults when no value is found. Library title, company, version, namespace, the
 * active-transitions setting and the use-defaults switch are plain static properties. Per-flag use
 * and declare settings are looked up through the two name tables. Every access resolves the option
 * key afresh through OptionKey, and GetOptionsObjectToModify makes sure a project has its
 * workspace settings object before handing it out for editing.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;
using PELTELOR.ElreVia.WorkspaceObject;

namespace PELTELOR.ElreVia.SFCObject
{
	internal abstract class OptionsHelper
	{

		// Constants
		
		// Option Names
		public static readonly string LIBRARY_TITLE			= "LibraryTitle";
		public static readonly string LIBRARY_COMPANY		= "LibraryCompany";
		public static readonly string LIBRARY_VERSION		= "LibraryVersion";
		public static readonly string LIBRARY_NAMESPACE		= "LibraryNamespace";
		public static readonly string CALCACTIVETRANSONLY	= "CalcActiveTransOnly";
		private static readonly string USEDEFAULTS 			= "UseDefaults";

		// Parameters for the flag options
		private static readonly string[] FLAGS_USE = 
			new string[]{	"FlagUseEnableLimit",
                            "FlagUseInit",
                            "FlagUseReset",
                            "FlagUseQuitError",
                            "FlagUsePause",
                            "FlagUseError",
                            "FlagUseTrans",
                            "FlagUseErrorStep",
                            "FlagUseErrorPOU",
                            "FlagUseCurrentStep",
                            "FlagUseTip",
                            "FlagUseTipMode",
							"DUMMY",
							"FlagUseSFCErrorAnalyzation",
                            "FlagUseSFCErrorAnalyzationTable"};

		/// <summary>
		/// Both name tables are indexed by (int)flag, so a flag's enum value is its position in
		/// each table, and the two tables must keep the same length and order. The "DUMMY" entry
		/// holds position 12, which keeps the two error-analysis names at positions 13 and 14.
		/// </summary>
		private static readonly string[] FLAGS_DECLARE = 
			new string[]{	"FlagDeclareEnableLimit",
                            "FlagDeclareInit",
                            "FlagDeclareReset",
                            "FlagDeclareQuitError",
                            "FlagDeclarePause",
                            "FlagDeclareError",
                            "FlagDeclareTrans",
                            "FlagDeclareErrorStep",
                            "FlagDeclareErrorPOU",
                            "FlagDeclareCurrentStep",
                            "FlagDeclareTip",
                            "FlagDeclareTipMode",
							"DUMMY",
							"FlagDeclareSFCErrorAnalyzation",
                            "FlagDeclareSFCErrorAnalyzationTable"};

		/// <summary>
		/// Defaults returned by the getters when the option key has no value for the name; the
		/// getters return them without writing them to the store.
		/// </summary>
		public static readonly string		DEFAULT_LIBTITLE					= "IecSfc";
        public static readonly string       DEFAULT_LIBCOMPANY                  = "System";
        public static readonly string       DEFAULT_LIBVERSION                  = "3.4.2.0";
        public static readonly string       DEFAULT_LIBNAMESPACE                = "IecSfc";
		public static readonly bool		    DEFAULT_CALCACTIVETRANSONLY 		= false;
		public static readonly bool 		DEFAULT_USEDEFAULTS					= true;

		// GUIDs
		public static readonly string 		SUB_KEY 				= "{F66C7017-BDD8-4114-926C-81D6D687E35F}";
		public static readonly Guid GUID_WORKSPACE_OBJECT	= new Guid("{6470A90F-B7CB-43ac-9AE5-94B2338B4573}");

		#region Definition Methods

		// LibraryTitle
		public static string LibraryTitle           
		{
			get
			{
				// The stored value is read only when HasValue reports one for the name and the
				// string type; otherwise the default is returned.
				if( OptionKey.HasValue( LIBRARY_TITLE, typeof( string ) ) )
					return (string)OptionKey[ LIBRARY_TITLE ];
				else
					return DEFAULT_LIBTITLE;
			}
			set
			{ 
                OptionKey[ LIBRARY_TITLE ] = value; 
			}
		}

        // LibraryCompany
        public static string LibraryCompany
        {
            get
            {
				if( OptionKey.HasValue( LIBRARY_COMPANY, typeof( string ) ) )
					return (string)OptionKey[ LIBRARY_COMPANY ];
				else
					return DEFAULT_LIBCOMPANY;
            }
            set
            {
                OptionKey[ LIBRARY_COMPANY ] = value;
            }
        }

        // LibraryVersion
        public static string LibraryVersion
        {
            get
            {
				if( OptionKey.HasValue( LIBRARY_VERSION, typeof( string ) ) )
					return (string)OptionKey[ LIBRARY_VERSION ];
				else
					return DEFAULT_LIBVERSION;
            }
            set
            {
                OptionKey[ LIBRARY_VERSION ] = value;
            }
        }

        // LibraryNamespace
        public static string LibraryNamespace
        {
            get
            {
				if( OptionKey.HasValue( LIBRARY_NAMESPACE, typeof( string ) ) )
					return (string)OptionKey[ LIBRARY_NAMESPACE ];
				else
					return DEFAULT_LIBNAMESPACE;
            }
            set
            {
                OptionKey[ LIBRARY_NAMESPACE ] = value;
            }
        }
        // CalcActiveTransOnly
        public static bool CalcActiveTransOnly  
        {
            get
            {
				if( OptionKey.HasValue( CALCACTIVETRANSONLY, typeof( bool ) ) )
					return (bool)OptionKey[ CALCACTIVETRANSONLY ];
				else
					return DEFAULT_CALCACTIVETRANSONLY;
            }
            set
            {
				OptionKey[ CALCACTIVETRANSONLY ] = value;
            }
           
        }
		
        // UseDefaults
        public static bool UseDefaults
		{
			get
			{
				if( OptionKey.HasValue( USEDEFAULTS, typeof( bool ) ) )
					return (bool)OptionKey[ USEDEFAULTS ];
				else
					return DEFAULT_USEDEFAULTS;
			}
			set
			{
				OptionKey[ USEDEFAULTS ] = value;
			}
		}

		// Flags
		public static bool GetFlagUse( Flags flag )
		{
			// A missing value counts as false: with no stored value under the flag's use name, the
			// result is false, and only an explicitly stored true turns it on.
			return OptionKey.HasValue( OptionsHelper.FLAGS_USE[ (int)flag ], typeof( bool ) ) && (bool)OptionKey[ OptionsHelper.FLAGS_USE[ (int)flag ] ];
		}
		
		public static void SetFlagUse( Flags flag, bool bValue )
		{
			OptionKey[ OptionsHelper.FLAGS_USE[ (int)flag ] ] = bValue;
		}

		public static bool GetFlagDeclare( Flags flag )
		{
			// The opposite default to GetFlagUse: a missing declare value counts as true, so a
			// flag is declared unless false has been stored explicitly.
			return !OptionKey.HasValue( OptionsHelper.FLAGS_DECLARE[ (int)flag ], typeof( bool ) ) || (bool)OptionKey[ OptionsHelper.FLAGS_DECLARE[ (int)flag ] ];
		}
		
		public static void SetFlagDeclare( Flags flag, bool bValue )
		{
			OptionKey[ OptionsHelper.FLAGS_DECLARE[ (int)flag ] ] = bValue;
		}

		private static IOptionKey OptionKey
		{
			get
			{
				// Resolved anew on every access, so a getter that calls HasValue and then the
				// indexer looks the key up twice. The local-machine root is used only if it
				// already holds the SFC sub key; otherwise the common-machine root's sub key is
				// returned, and setters write there too.
				IOptionKey key = SystemInstances.OptionStorage.GetRootKey( OptionRoot.LocalMachine );
				if(key.HasSubKey(SUB_KEY))
					return SystemInstances.OptionStorage.GetRootKey( OptionRoot.LocalMachine ).CreateSubKey( SUB_KEY );
				else
					return SystemInstances.OptionStorage.GetRootKey( OptionRoot.CommonMachine ).CreateSubKey( SUB_KEY );
			}
		}


		public static IMetaObject GetOptionsObjectToModify(int nProjectHandle)
		{
			// Creates and registers the workspace object under the project only when it is absent,
			// so repeated calls add it at most once. The following GetObjectToModify call then
			// finds an existing object.
			if( !SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, GUID_WORKSPACE_OBJECT) )
			{
				IWorkspaceObject wo = (IWorkspaceObject)ComponentManager.Singleton.CreateInstance(GUID_WORKSPACE_OBJECT);
				SystemInstances.ObjectMgr.AddObject(nProjectHandle, Guid.Empty, GUID_WORKSPACE_OBJECT, wo , "Project Settings", -1);
			}
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, GUID_WORKSPACE_OBJECT);
			return  mo;
}
		#endregion
		
	}
}
