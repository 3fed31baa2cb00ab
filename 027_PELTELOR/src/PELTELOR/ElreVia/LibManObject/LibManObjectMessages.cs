/*
 * Defines the library manager's message category and two messages that use it. The category is
 * created lazily as a single instance. Each message builds its text once in its constructor and
 * afterwards only returns fixed values, so a message never changes after it is made.
 */
using System;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.LibManObject
{
    /// <summary>The message category of the library manager: libraries that could not be opened or were reloaded.</summary>
    [TypeGuid("{4D8F7983-BB47-4F24-93BD-E13C2F846E83}")]
    public class LibManObjectMessageCategory : IMessageCategory
    {
        /// <summary>
        /// Created on the first read of Singleton and never replaced afterwards.
        /// </summary>
        private static LibManObjectMessageCategory s_singleton;

        internal static LibManObjectMessageCategory Singleton
        {
            get
            {
                if (s_singleton == null)
                    s_singleton = new LibManObjectMessageCategory();
                return s_singleton;
            }
        }

        public string Text
        {
            get { return Strings.LibManObjectMessageCategory; }
        }
    }

    /// <summary>A library of a library manager could not be opened: which, and why; it points at the library manager's item.</summary>
    internal class CouldNotOpenLibraryMessage : IMessage
    {
        private readonly string _stText;
        private readonly int _nProjectHandle;
        private readonly Guid _objectGuid;
        private readonly long _nItemId;

        internal CouldNotOpenLibraryMessage(string stLibrary, string stReason, int nProjectHandle, Guid objectGuid, long nItemId)
        {
            // The reason is appended after one space only when it is neither null nor empty. For
            // example, library L with reason R gives the formatted CouldNotOpenLibrary text
            // followed by " R".
            _stText = string.Format(Strings.CouldNotOpenLibrary, stLibrary) + (string.IsNullOrEmpty(stReason) ? string.Empty : " " + stReason);
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            _nItemId = nItemId;
        }

        public string Text { get { return _stText; } }
        public Severity Severity { get { return Severity.Error; } }
        public int ProjectHandle { get { return _nProjectHandle; } }
        public Guid ObjectGuid { get { return _objectGuid; } }
        /// <summary>
        /// The position carries the library manager's item id, so the message points at that item
        /// of the object.
        /// </summary>
        public long Position { get { return _nItemId; } }
        public short Length { get { return 0; } }
    }

    /// <summary>A library changed in its repository and was loaded again.</summary>
    internal class LibraryReloadedMessage : IMessage
    {
        private readonly string _stText;

        internal LibraryReloadedMessage(string stDisplayName)
        {
            _stText = string.Format(Strings.LibraryReloaded, stDisplayName.Split(',')[0].Trim(), stDisplayName);
        }

        public string Text { get { return _stText; } }
        public Severity Severity { get { return Severity.Info; } }
        /// <summary>
        /// The message is tied to no project, object or position.
        /// </summary>
        public int ProjectHandle { get { return -1; } }
        public Guid ObjectGuid { get { return Guid.Empty; } }
        public long Position { get { return -1; } }
        public short Length { get { return 0; } }
    }
}
