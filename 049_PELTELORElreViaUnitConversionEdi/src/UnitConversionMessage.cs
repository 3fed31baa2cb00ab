/*
 * Builds stored messages for the unit conversion editor, either from text alone or with severity,
 * object, project and position. The IMessage members forward to the base class values.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;

using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.UnitConversionEditor
{
    internal class UnitConversionMessage : MessageStorageMessage, IMessage, IMessage2
	{
        private static int ProjectHandleIntern
        {
            get
            {
                // Stays -1 when there is no engine, project list or primary project, so a message
                // can still be built without an open project.
                int iHandle = -1;

                if ( (SystemInstances.Engine != null) && (SystemInstances.Engine.Projects != null) && (SystemInstances.Engine.Projects.PrimaryProject != null) )
                {
                    return SystemInstances.Engine.Projects.PrimaryProject.Handle;
                }

                return iHandle;
            }
        }

        /// <summary>
        /// The text-only form uses the primary project handle, no object Guid, the raw severity
        /// value 16 and position 0.
        /// </summary>
        public UnitConversionMessage( string stText ) : base( ProjectHandleIntern, Guid.Empty, stText, 16, 0, 0L, (short)0 )
		{
		}

        public UnitConversionMessage(string stText, Severity sev, Guid objGuid, int nProjectHandle, long lPosition) : base(nProjectHandle, objGuid, stText, (int)sev, 0, (long)lPosition, (short)0)
		{
		}

		public Severity Severity
        {
            // Casts the stored integer back, which round-trips with the (int)sev cast in the full
            // constructor.
            get { return (Severity)(SeverityInt); }
		}

		#region IMessage Members

		int IMessage.ProjectHandle
		{
			get
			{
				return ProjectHandle;
			}
		}

		Guid IMessage.ObjectGuid
		{
			get
			{
				return ObjectGuid;
			}
		}
		long IMessage.Position
		{
			get
			{
				return Position;
			}
		}
		short IMessage2.PositionOffset
		{
			get
			{
				return PositionOffset;
			}
		}
		short IMessage.Length
		{
			get
			{
				return Length;
			}
		}

		string IMessage.Text
		{
			get
			{
				return Text;
			}
		}

		#endregion
	}
}
