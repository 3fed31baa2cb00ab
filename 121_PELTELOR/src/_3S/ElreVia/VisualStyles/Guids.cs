/*
 * Collects the fixed Guids of the visualization style component: the undo manager, the binary
 * archive reader and writer, edit commands, commands that create, move and sort style entries,
 * localization language commands, and the vector-based image converter. All of them are plain
 * static readonly values that other code reads.
 */
using System;

namespace PELTELOR.ElreVia.VisualStyles
{
    /// <summary>
    /// Here are all the guids to commands that are created in the visualization style component
    /// </summary>
    public static class Guids
    {
        /// <summary>
        /// Each value is parsed from its literal once, when the class is first touched, and the
        /// field cannot be reassigned afterwards.
        /// </summary>
        public static readonly Guid UndoManager = new Guid("{80B00ACE-B8B1-454a-83F8-F96F29308EC6}");
        public static readonly Guid BinaryArchiveReader = new Guid("{FC219EFA-AD09-425e-9F61-DD7D291245D0}");
        public static readonly Guid BinaryArchiveWriter = new Guid("{09F6E846-4A4C-42b7-A18A-FC6B591081D8}");
        public static readonly Guid EditUndo = new Guid("{9ECCAF22-3293-4165-943E-88C2C40B4A58}");
        public static readonly Guid EditRedo = new Guid("{871B29A1-9E9F-47f9-A5CE-D56C40976743}");
        public static readonly Guid EditCut = new Guid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
        public static readonly Guid EditCopy = new Guid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
        public static readonly Guid EditPaste = new Guid("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
        public static readonly Guid EditDelete = new Guid("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");
        /// <summary>
        /// Commands that create, reorder and sort the entries of a style.
        /// </summary>
        public static readonly Guid StyleCreateChildEntry = new Guid("{8745DA4E-1F85-49A4-925A-286458F7ACD1}");
        public static readonly Guid StyleCreateSiblingEntry = new Guid("{5630E871-17B0-4F5B-8798-C20E949C2585}");
        public static readonly Guid StyleMoveUp = new Guid("{536BECF2-EA64-40BD-9826-5DD7D68200D2}");
        public static readonly Guid StyleMoveDown = new Guid("{9F79831F-24E1-4C5C-8D4C-A404B3606F3C}");
        public static readonly Guid StylesSortOrder = new Guid("{417A33AA-6326-4269-AE2C-C0ECFC8E4076}");

        public static readonly Guid LocalizationAddLanguage = new Guid("{BFA67012-96BB-4FB9-8F26-BD3B80509EAE}");
        public static readonly Guid LocalizationRemoveLanguage = new Guid("{3474D485-F69E-4861-BCC2-347C8EE0EC89}");
        public static readonly Guid LocalizationRenameLanguage = new Guid("{063FF5B3-9AAC-4CFB-A619-24C360877F58}");

        /// <summary>
        /// Common.VectorbasedImageConverter passes this Guid to
        /// ComponentManager.Singleton.CreateInstance to obtain the converter.
        /// </summary>
        public static readonly Guid VectorBasedConverter = new Guid("{24E9E571-58C1-4CFE-A96A-A987C5D539EA}");
    }
}
