/*
 * Declares fixed Guid identifiers as static readonly fields, grouped into object types, context
 * menu commands, services, an archive reader and writer, languages and a source position. Each
 * string is parsed once, when the type is first touched, and the values never change afterwards.
 * The class is abstract and holds nothing else, so it cannot be created and serves only as a
 * shared lookup for the rest of the assembly.
 */
using System;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
    /// <summary> Class Guids <br></br>
    ///  contains all guids
	/// </summary>
    abstract class Guids
	{
        #region UnitConversion Objekt

   		/// <summary>
   		/// A malformed string in any of these initializers makes the static initializer throw,
   		/// which surfaces as a TypeInitializationException on the first access to any field of this
   		/// class.
   		/// </summary>
   		public static readonly Guid UnitConversionBaseObject = new Guid("{67A80FE1-F960-4052-B2D1-B59286C6FEE8}");

        public static readonly Guid SwitchableTypeBaseObject = new Guid("{9DA0AC87-C8DD-4BAE-BE9C-9A21B95EFD8F}");

        #endregion
        #region Context Menu

        //in edit
		public static readonly Guid EditUndo = new Guid( "{9ECCAF22-3293-4165-943E-88C2C40B4A58}" );
		public static readonly Guid EditRedo = new Guid( "{871B29A1-9E9F-47f9-A5CE-D56C40976743}" );
       
        public static readonly Guid EditDelete = new Guid( "{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}" );
		
        public static readonly Guid EditCut = new Guid( "{586FB001-60CA-4dd1-A2F9-F9319EE13C95}" );
		public static readonly Guid EditCopy = new Guid( "{E76B8E0B-9247-41e7-93D5-80FE36AF9449}" );
		public static readonly Guid EditPaste = new Guid( "{73A7678B-2707-44f6-963B-8A4B3C05A331}" );
		
       
        /// <summary>
        /// Internal fields are visible only inside this assembly, unlike the public ones.
        /// </summary>
        internal static readonly Guid INTELLISENSE_BUILDER = new Guid("{DA319510-D724-48b0-8081-EEF7095DF53D}");
        internal static readonly Guid INPUT_ASSISTANT_SERVICE = new Guid("{D2F02EDB-8505-46aa-A9FA-C12B12910F74}");
        internal static readonly Guid SINGLE_LINE_IEC_TEX_EDITOR = new Guid("{CAA263F7-7301-49c4-8777-36D1300AFBB5}");
		
       #endregion


        #region

        public static readonly Guid BinaryArchiveWriter = new Guid( "{09F6E846-4A4C-42b7-A18A-FC6B591081D8}" );
        public static readonly Guid BinaryArchiveReader = new Guid( "{FC219EFA-AD09-425e-9F61-DD7D291245D0}" );

        internal static readonly Guid VARIABLES = new Guid( "{F769CD81-01CE-4a23-B68F-9DA743F87FD5}" );
        #endregion

        public static readonly Guid ProjectLanguages = new Guid( "{1D6D1215-2BEC-4096-A92B-0BEF27B9B7EB}" );

        public static readonly Guid LibraryLanguages = new Guid("{6BD9F8EB-1C91-4fb7-A4B5-26B31E6852AC}");



        public static readonly Guid UnitConversionSourcePos = new Guid("{9CCBF4BD-6CE7-4329-B758-DE2319B02385}");
	}
}
