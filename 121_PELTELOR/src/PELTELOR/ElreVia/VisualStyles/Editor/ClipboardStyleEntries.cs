/*
 * Converts style data entries to and from a form that can go on the clipboard.
 * ClipboardStyleEntries wraps each StyleDataEntry in a ClipboardStyleEntry. That entry keeps the
 * name, the type as an int, the comment, the attributes, and a value reduced to simple parts:
 * colors become ARGB ints, fonts an object array of name, size and style, and images a string
 * array of two paths. CreateEntry reverses this according to the type to rebuild a StyleDataEntry,
 * so GetSerializableValue and GetDeserializedValue must keep matching layouts.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.VisualStyles.Editor
{
    // StyleEditor clipboard support
    [TypeGuid( "{490D8601-C294-4D32-AFBE-C5F0BFCBF6DF}" )]
    [StorageVersion( "3.5.0.0" )]
    public class ClipboardStyleEntries : GenericObject2
    {
        public ClipboardStyleEntries()
        {
        }

        /// <summary>
        /// Entries are converted in enumeration order, and the array keeps that order.
        /// </summary>
        public ClipboardStyleEntries( IEnumerable<StyleDataEntry> entries )
        {
            List<ClipboardStyleEntry> clipEntries = new List<ClipboardStyleEntry>();
            foreach( StyleDataEntry entry in entries )
            {
                clipEntries.Add( new ClipboardStyleEntry( entry ) );
            }
            _entries = clipEntries.ToArray();
        }

        [DefaultSerialization( "Entries" )]
        [StorageVersion( "3.5.0.0" )]
        ClipboardStyleEntry[] _entries;

        public IEnumerable<ClipboardStyleEntry> Entries
        {
            get { return _entries; }
        }
    }

    [TypeGuid( "{97910D4D-D725-4C09-8D6A-832049DE6543}" )]
    [StorageVersion( "3.5.0.0" )]
    public class ClipboardStyleEntry : GenericObject2
    {
        public ClipboardStyleEntry( StyleDataEntry entry )
        {
            _name = entry.Name;
            // The enum is stored as an int and cast back in CreateEntry and GetDeserializedValue.
            _type = (int)entry.Type;
            _comment = entry.Comment;
            _attributes = entry.Attributes;
            _value = GetSerializableValue( entry );
        }

        public ClipboardStyleEntry()
        {
        }

        [DefaultSerialization( "Name" )]
        [StorageVersion( "3.5.0.0" )]
        string _name;
        [StorageVersion( "3.5.0.0" )]
        [DefaultSerialization( "Type" )]
        int _type;
        [DefaultSerialization( "Comment" )]
        [StorageVersion( "3.5.0.0" )]
        string _comment;
        [StorageVersion( "3.5.0.0" )]
        [DefaultSerialization( "Attributes" )]
        string _attributes;
        [DefaultSerialization( "Value" )]
        [StorageVersion( "3.5.0.0" )]
        object _value;

        public StyleDataEntry CreateEntry()
        {
            // Nothing id-like is taken from the source entry. The rebuilt entry always receives
            // -1L as its last argument.
            return new StyleDataEntry(
                _name,
                ( VisualizationStyleEntryType )_type,
                GetDeserializedValue(),
                _comment,
                _attributes,
                -1L );
        }

        object GetDeserializedValue()
        {
            switch( ( VisualizationStyleEntryType )_type )
            {
                case VisualizationStyleEntryType.Color:
                    // Reverses ToArgb. For example, a stored -65536 (0xFFFF0000) comes back as a
                    // Color with A=255, R=255, G=0, B=0.
                    return System.Drawing.Color.FromArgb( ( int )_value );

                case VisualizationStyleEntryType.Font:
                {
                    // The indexes match GetSerializableValue: 0 is the name, 1 the size, and 2 the
                    // style as an int.
                    object[] objArr = _value as object[];
                    return new VisualizationStyleFont(
                        ( string )objArr[0],
                        ( int )objArr[1],
                        ( System.Drawing.FontStyle )( int )objArr[2] );
                }

                case VisualizationStyleEntryType.Image:
                {
                    string[] strArr = _value as string[];
                    // Index 0 is ImageFilePath and index 1 is RelativePath, in the order
                    // GetSerializableValue writes them.
                    return new VisualizationStyleImage( strArr[0], strArr[1] );
                }

                default:
                    // Any other type was stored as its raw value and is returned unchanged.
                    return _value;
            }
        }

        object GetSerializableValue( StyleDataEntry entry )
        {
            switch( entry.Type )
            {
                case VisualizationStyleEntryType.Color:
                    return ( ( System.Drawing.Color )entry.Value ).ToArgb();

                case VisualizationStyleEntryType.Font:
                {
                    IVisualizationStyleFont vsFont = ( IVisualizationStyleFont )entry.Value;
                    return new object[]{
                        vsFont.Name,
                        vsFont.Size,
                        ( int )vsFont.Style
                    };
                }

                case VisualizationStyleEntryType.Image:
                {
                    VisualizationStyleImage vsImg = ( VisualizationStyleImage )entry.Value;
                    return new string[] {
                        vsImg.ImageFilePath,
                        vsImg.RelativePath
                    };
                }

                default:
                    // Values of other types are stored as they are, with no conversion.
                    return entry.Value;
            }
        }
    }
}
