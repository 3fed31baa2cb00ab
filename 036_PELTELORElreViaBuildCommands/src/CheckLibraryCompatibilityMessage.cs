/*
 * Supplies a message category whose text comes from resources and which has no icon, and a
 * plain-text message that carries nothing but its text.
 */
using System;
using System.Drawing;


using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.BuildCommands
{
    [TypeGuid("{73BF67B0-1AEC-42F2-9E9C-5678B8D76085}")]
    public class LibraryCompatibilityMessageCategory : IMessageCategory
    {
        public string Text
        {
            get 
            { 
                return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "LibraryCompatibilityCategory_Text"); 
            }
        }

        public Icon Icon
        {
            // This category has no icon.
            get { return null; }
        }
    }

    /// <summary>
    /// The message is tied to no project, object or source location. Handle and position are 0,
    /// offset is -1, length is 0 and Severity is Text, so only Text carries content. The string
    /// given to the constructor is returned unchanged, including null.
    /// </summary>
    public class CheckLibraryCompatibilityMessage: IMessage
    {
        private string _stMessage = null;
        public CheckLibraryCompatibilityMessage(string stMessage)
        {
            _stMessage = stMessage;
        }

        #region IMessage Member

        public int ProjectHandle
        {
            get { return 0; }
        }

        public Guid ObjectGuid
        {
            get { return Guid.Empty; }
        }

        public long Position
        {
            get { return 0; }
        }

        public short PositionOffset
        {
            get { return -1; }
        }

        public short Length
        {
            get { return 0; }
        }

        public string Text
        {
            get { return _stMessage; }
        }

        public Severity Severity
        {
            get { return Severity.Text; }
        }

        #endregion

    }    
}
