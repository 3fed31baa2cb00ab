/*
  * @brief This file contains the messages that scripts add to the script message category.
  */

using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.ScriptEngine
{
    /// <summary>
    /// A message of a script, optionally at a place of an object of a project (-1 where there is
    /// none).
    /// </summary>
    internal class ScriptMessage : IMessage
    {
        internal ScriptMessage(Severity severity, string stText)
            : this(severity, stText, -1, Guid.Empty, -1, -1)
        {
        }

        internal ScriptMessage(Severity severity, string stText, int iProject, Guid objectGuid, long lPosition, short sLength)
        {
            _severity = severity;
            _stText = stText ?? "";
            _iProject = iProject;
            _objectGuid = objectGuid;
            _lPosition = lPosition;
            _sLength = sLength;
        }

        public string Text
        {
            get { return _stText; }
        }

        public Severity Severity
        {
            get { return _severity; }
        }

        public int ProjectHandle
        {
            get { return _iProject; }
        }

        public Guid ObjectGuid
        {
            get { return _objectGuid; }
        }

        public long Position
        {
            get { return _lPosition; }
        }

        public short Length
        {
            get { return _sLength; }
        }

        public override string ToString()
        {
            return _stText;
        }

        private readonly Severity _severity;
        private readonly string _stText;
        private readonly int _iProject;
        private readonly Guid _objectGuid;
        private readonly long _lPosition;
        private readonly short _sLength;
    }

    /// <summary>
    /// A script message shown in a colour of the script's choice.
    /// </summary>
    internal class ScriptColorMessage : ScriptMessage
    {
        internal ScriptColorMessage(Severity severity, string stText, Color color)
            : base(severity, stText)
        {
            _color = color;
        }

        public Color Color
        {
            get { return _color; }
        }

        private readonly Color _color;
    }
}
