/*
 * Produces diagnostic messages for integrated visualizations. A template holds a project handle
 * and a visual-object Guid, and CreateInstance copies both onto each message along with its text,
 * severity and source position. Equality and hashing both go through ToString, which joins only
 * the text, severity and position. Two messages for different projects or objects therefore
 * compare equal when those three values match. PositionOffset and Length always report zero.
 */
using System;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.VisuGenerated.Messages
{
	internal sealed class IntegratedVisuMessageTemplate
	{
    private int _iProjectHandle;
    private Guid _gdVisualObject = Guid.Empty;
    internal IntegratedVisuMessageTemplate(int iProjectHandle, Guid gdVisualObject)
    {
      _iProjectHandle = iProjectHandle;
      _gdVisualObject = gdVisualObject;
    }

    internal int ProjectHandle { get { return _iProjectHandle; } }
    internal Guid VisualObject { get { return _gdVisualObject; } }
  }
  
	internal sealed class IntegratedVisuMessage : IMessage
	{
    private string _stMsg;
    private Severity _sev;
    private long _lSourcePosition;
    private int _iProjectHandle;
    private Guid _gdVisualObject = Guid.Empty;

    private IntegratedVisuMessage(string stMsg, Severity sev)
    {
      _stMsg = stMsg;
      _sev = sev;
    }

    /// <summary>
    /// The private constructor sets text and severity, and the object initializer adds the position
    /// and the template's handle and object, so messageTemplate must not be null.
    /// </summary>
    internal static IntegratedVisuMessage CreateInstance(IntegratedVisuMessageTemplate messageTemplate, long lSourcePosition, string stMsg, Severity sev)
    {
      return new IntegratedVisuMessage(stMsg, sev)
      {
		    _lSourcePosition = lSourcePosition,
		    _gdVisualObject = messageTemplate.VisualObject,
		    _iProjectHandle = messageTemplate.ProjectHandle
      };
    }
		
		/// <summary>
		/// The hash comes from the same string that Equals compares, so equal messages always get
		/// equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}
		public override bool Equals(object obj)
		{
		  if (obj is IntegratedVisuMessage)
		  {
			  IntegratedVisuMessage probe = (IntegratedVisuMessage)obj;
			  return ToString().Equals(probe.ToString());
		  }
		  return false;
		}
		
		public override string ToString()
		{
			// Text, severity and position are separated by tabs. Text "Overflow" at position 42
			// starts with "Overflow\t" and ends with "\t42".
			return string.Format("{0}\t{1}\t{2}", _stMsg, _sev, _lSourcePosition);
		}
    public int ProjectHandle             { get { return _iProjectHandle; } }
    public Guid ObjectGuid              { get { return _gdVisualObject; } }
    public long Position                { get { return _lSourcePosition; } }
    public short PositionOffset         { get { return 0; } }
    public short Length                  { get { return 0; } }
    public string Text                  { get { return _stMsg; } }
    public Severity Severity            { get { return _sev; } }
	}
}
