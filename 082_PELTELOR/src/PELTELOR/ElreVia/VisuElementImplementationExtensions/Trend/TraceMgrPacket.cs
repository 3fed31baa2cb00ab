/*
 * Holds a separate copy of one trace packet's settings, read once from a
 * VisualElem.ITraceMgrPacket in the constructor and then exposed through the ITraceMgrPacket get
 * and set methods. Each method only reads or writes its own backing field, and the IGlobalContext
 * argument is accepted but never used. Setters change only this copy's fields and do not write
 * back to the packet object passed to the constructor.
 */
using System;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trend
{
  internal sealed class TraceMgrPacket : ITraceMgrPacket
  {
    /// <summary>
    /// Copies every stored value from the source except the trigger flags, which stay 0 until
    /// SetTriggerFlags is called.
    /// </summary>
    internal TraceMgrPacket(VisualElem.ITraceMgrPacket traceMgrPacket)
    {
      _stTaskName = traceMgrPacket.TaskName;
      _lBufferEntries = traceMgrPacket.BufferEntries;
      // The trigger edge is narrowed to Int16, the type that GetTriggerEdge returns and
      // SetTriggerEdge accepts.
      _sTriggerEdge = (Int16)traceMgrPacket.TriggerEdge;
      _stConditionVariable = traceMgrPacket.Condition;
      _stPacketName = traceMgrPacket.PacketName;
      _stTriggerLevel = traceMgrPacket.TriggerLevel;
      // Passing through UInt32 before widening into the Int64 field keeps the copied value between
      // 0 and 4294967295, while SetPacketFlags later stores any Int64 as given.
      _lPacketFlags = (UInt32)traceMgrPacket.PacketFlags;
      _stComment = traceMgrPacket.Comment;
      _lEveryNCycles = traceMgrPacket.EveryNCycles;
      _stTriggerVariable = traceMgrPacket.TriggerVariable;
      _lPostTriggerSamples = traceMgrPacket.PostTriggerSamples;
    }

    public void SetTaskName(String psTaskName, IGlobalContext globalContext)
    {
      _stTaskName = psTaskName;
    }

    public void SetBufferEntries(Int64 udiBufferEntries, IGlobalContext globalContext)
    {
      _lBufferEntries = udiBufferEntries;
    }

    public Int16 GetTriggerEdge(IGlobalContext globalContext)
    {
      return _sTriggerEdge;
    }

    public void SetCondition(String sConditionVariable, IGlobalContext globalContext)
    {
      _stConditionVariable = sConditionVariable;
    }

    public void SetPacketName(String psPacketName, IGlobalContext globalContext)
    {
      _stPacketName = psPacketName;
    }

    /// <summary>
    /// The trigger level is assigned only in the constructor, and no method in this class changes
    /// it afterwards.
    /// </summary>
    public String GetTriggerLevel(IGlobalContext globalContext)
    {
      return _stTriggerLevel;
    }

    public void SetPacketFlags(Int64 ePacketFlagsToSet, IGlobalContext globalContext)
    {
      _lPacketFlags = ePacketFlagsToSet;
    }

    public void SetComment(String psComment, IGlobalContext globalContext)
    {
      _stComment = psComment;
    }

    public void SetEveryNCycles(Int64 udiEveryNCycles, IGlobalContext globalContext)
    {
      _lEveryNCycles = udiEveryNCycles;
    }

    public void SetTriggerVariable(String sTriggerVariable, IGlobalContext globalContext)
    {
      _stTriggerVariable = sTriggerVariable;
    }

    public String GetPacketName(IGlobalContext globalContext)
    {
      return _stPacketName;
    }

    public String GetCondition(IGlobalContext globalContext)
    {
      return _stConditionVariable;
    }

    public void SetTriggerEdge(Int16 eEdge, IGlobalContext globalContext)
    {
      _sTriggerEdge = eEdge;
    }

    public Int64 GetEveryNCycles(IGlobalContext globalContext)
    {
      return _lEveryNCycles;
    }

    public Int64 GetPostTriggerSamples(IGlobalContext globalContext)
    {
      return _lPostTriggerSamples;
    }

    /// <summary>
    /// Stores the flags and hands the same value back, so the result always equals the argument.
    /// </summary>
    public Int64 SetTriggerFlags(Int64 eFlags, IGlobalContext globalContext)
    {
      _lTriggerFlags = eFlags;
      return eFlags;
    }

    public Int64 GetPacketFlags(IGlobalContext globalContext)
    {
      return _lPacketFlags;
    }

    public String GetComment(IGlobalContext globalContext)
    {
      return _stComment;
    }

    public Int64 GetTriggerFlags(IGlobalContext globalContext)
    {
      return _lTriggerFlags;
    }

    public void SetPostTriggerSamples(Int64 udiPostTriggerSamples, IGlobalContext globalContext)
    {
      _lPostTriggerSamples = udiPostTriggerSamples;
    }

    public Int64 GetBufferEntries(IGlobalContext globalContext)
    {
      return _lBufferEntries;
    }

    public String GetTaskName(IGlobalContext globalContext)
    {
      return _stTaskName;
    }

    public String GetTriggerVariable(IGlobalContext globalContext)
    {
      return _stTriggerVariable;
    }

    /// <summary>
    /// Backing fields for the interface methods, with one field per get or set pair.
    /// </summary>
    private String _stTaskName;
    private Int64 _lBufferEntries;
    private Int16 _sTriggerEdge;
    private String _stConditionVariable;
    private String _stPacketName;
    private String _stTriggerLevel;
    private Int64 _lPacketFlags;
    private String _stComment;
    private Int64 _lEveryNCycles;
    private String _stTriggerVariable;
    private Int64 _lPostTriggerSamples;
    /// <summary>
    /// Not copied in the constructor, so it reads 0 until SetTriggerFlags assigns it.
    /// </summary>
    private Int64 _lTriggerFlags;
  }
}
