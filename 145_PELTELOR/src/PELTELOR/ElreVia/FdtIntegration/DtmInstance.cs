using System;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>A DTM instance the frame keeps for a device, and who holds it (user online, editor, tree, command, implicitly).</summary>
    public class DtmInstance
    {
        internal DtmInstance(Guid objectGuid)
        {
            ObjectGuid = objectGuid;
        }

        public Guid ObjectGuid { get; private set; }

        public bool IsOnlineByUser { get; internal set; }

        public bool IsEditorOpenedByUser { get; internal set; }

        public bool IsOpenedByTreeInteraction { get; internal set; }

        public bool IsLockedByCommand { get; internal set; }

        public bool IsLockedImplicitly { get; internal set; }

        /// <summary>Whether anything but a command holds the instance.</summary>
        internal bool IsHeld
        {
            get { return IsOnlineByUser || IsEditorOpenedByUser || IsOpenedByTreeInteraction || IsLockedImplicitly; }
        }

        internal void Set(bool bOnlineByUser, bool bEditorOpenedByUser, bool bTreeInteraction, bool bImplicitly, bool bByCommand, bool bValue)
        {
            if (bOnlineByUser) IsOnlineByUser = bValue;
            if (bEditorOpenedByUser) IsEditorOpenedByUser = bValue;
            if (bTreeInteraction) IsOpenedByTreeInteraction = bValue;
            if (bImplicitly) IsLockedImplicitly = bValue;
            if (bByCommand) IsLockedByCommand = bValue;
        }
    }
}
