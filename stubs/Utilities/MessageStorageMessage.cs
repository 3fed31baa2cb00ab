// Part of the stand-in for the platform: the base class of the parts' own messages for the message
// storage (text, severity as a number, project, object, position, length and offset).
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.Utilities
{
    public class MessageStorageMessage : IMessage2
    {
        public MessageStorageMessage(int nProjectHandle, Guid objectGuid, string stText, int nSeverity, short sLength, long lPosition, short sPositionOffset)
        {
            ProjectHandle = nProjectHandle;
            ObjectGuid = objectGuid;
            Text = stText;
            SeverityInt = nSeverity;
            Length = sLength;
            Position = lPosition;
            PositionOffset = sPositionOffset;
        }

        public int ProjectHandle { get; private set; }

        public Guid ObjectGuid { get; private set; }

        public string Text { get; private set; }

        /// <summary>The severity as given: a value of <see cref="Severity"/>.</summary>
        public int SeverityInt { get; private set; }

        public short Length { get; private set; }

        public long Position { get; private set; }

        public short PositionOffset { get; private set; }

        /// <summary>The message view's own colour.</summary>
        public Color FontColor
        {
            get { return Color.Empty; }
        }

        Severity IMessage.Severity
        {
            get { return (Severity)SeverityInt; }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
