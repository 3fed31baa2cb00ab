/*
 * Visits an NWL implementation network by network. An IL-active network is walked line by line
 * through its IL statements; any other network is walked item by item through its trees and split
 * points. Each node is handed to a virtual DoAction hook. Boxes, demuxes and operand nodes call
 * DoAction before descending, while parallel branches and assignments call it after their
 * children. NWLItemVisitor forwards these hooks to an IItemProcessor and stops the walk when the
 * processor reports Finished. Done is checked only after a whole network has been visited.
 */
namespace PELTELOR.ElreVia.NWLObject
{
  using System;

  internal abstract class AbstractNWLItemVisitor : 
    INWLItemVisitor2, IBoxTreeVisitor4
  {
    #region Properties

    /// <summary>
    /// Holds the index of the network being visited. It is set just before each network is
    /// accepted.
    /// </summary>
    public int CurrentNetwork { get; private set; }

    #endregion Properties

    #region INWLItemVisitor Members

    /// <summary>
    /// <para>Visits all networks of a <c>NWLImplementationObject</c>.</para>
    /// </summary>
    /// <param name="impl">The implementation to visit.</param>
    public virtual void Visit(INWLImplementationObject impl)
    {
      if (impl == null) { throw new ArgumentNullException("impl"); }
      DoAction(impl);
      for (int i = 0; i < impl.NetworkList.Length; i++)
      {
        CurrentNetwork = i;
        INetwork4 inw = impl.GetNetwork(i) as INetwork4;
        inw.Accept(this);
        if (Done)
        {
          return;
        }
      }
    }

    /// <summary>
    /// <para>Visits all trees and splitpoints of network.</para>
    /// </summary>
    /// <param name="inw">The network to visit.</param>
    public virtual void Visit(INetwork inw)
    {
      if (inw == null)
      {
        throw new ArgumentNullException("inw");
      }

      DoAction(inw);

      INetworkWithIL inwIL = inw as INetworkWithIL;
      if (inwIL != null && inwIL.ILActive)
      {
        // In an IL-active network, only the IL lines are visited and its trees and split points
        // are skipped.
        for (int i = 0; i < inwIL.ILLineCount; i++)
        {
          IILStatement ilStatement = inwIL.GetILLine(i);
          Visit(ilStatement);
        }
      }
      else
      {
        for (int i = 0; i < inw.NetworkItemCount; i++)
        {
          IBoxTree tree = inw.GetTree(i);
          if (tree != null)
          {
            tree.Visit(this);
          }
          else
          {
          IOperand splitPoint = inw.GetSplitPoint(i);
          Visit(splitPoint);
          }
        }
      }
    }

    public virtual void Visit(IBoxTreeTerminator ibtt)
    {
      if (ibtt == null)
      {
        throw new ArgumentNullException("ibtt");
      }
      DoAction(ibtt);
    }

    #endregion
    #region IBoxTreeVisitor Members

    public virtual void VisitDemux(IBoxTreeDemux ibtdm)
    {
      if (ibtdm == null)
      {
        throw new ArgumentNullException("ibtdm");
      }

      DoAction(ibtdm);
      if (ibtdm.Input != null)
      {
        ibtdm.Input.Visit(this);
      }
    }

    public virtual void VisitMux(IBoxTreeMux ibtm)
    {
      if (ibtm == null)
      {
        throw new ArgumentNullException("ibtdm");
      }
      // The merger inputs of a mux are not descended into.
      DoAction(ibtm);
    }

    public virtual void VisitOperand(IBoxTreeOperand ibto)
    {
      if (ibto == null)
      {
        // A null operand node is skipped silently instead of throwing.
        return;
      }
      DoAction(ibto);
      var operand = ibto.Operand as IOperand3;
      operand.Accept(this);
    }

    public virtual void VisitBox(IBoxTreeBox ibtb)
    {
      if (ibtb == null)
      {
        return;
      }

      DoAction(ibtb);

      // A box's output operands are handed over before any of its inputs is visited, and null
      // inputs are skipped.
      foreach(IOperand iop in ibtb.Outputs.List)
      {
        DoAction(iop);
      }

      foreach (IBoxTree child in ibtb.InputItemList)
      {
        if (child != null)
        {
          child.Visit(this);
        }
      }
    }

    /// <summary>
    /// <para>Visits the input and all trees of a parallel branch.</para>
    /// </summary>
    /// <param name="ibtp">The tree to visit.</param>
    public virtual void Visit(IBoxTreeParallel ibtp)
    {
      if (ibtp == null) { throw new ArgumentNullException("ibtp"); }

      if (ibtp.Input != null)
      {
        ibtp.Input.Visit(this);
      }
      foreach (IBoxTree tree in ibtp.Trees)
      {
        tree.Visit(this);
      }
      // The parallel branch itself is handled only after its input and all its trees.
      DoAction(ibtp);
    }

    public virtual void VisitAssign(IBoxTreeAssign ibta)
    {
      if (ibta == null)
      {
        throw new ArgumentNullException("ibta");
      }
      ibta.RValue.Visit(this);
      foreach (IOperand iop in ibta.Outputs.List)
      {
        DoAction(iop);
      }
      // The right-hand side is visited first, then each output operand, then the assignment
      // itself.
      DoAction(ibta);
    }

    #endregion

    #region INWLItemVisitor2 Members

    /// <summary>
    /// <para>Visits an <c>IILStatement</c>. So both represents the current statement and the operand.</para>
    /// </summary>
    /// <param name="iILStatement">The <c>IILStatement</c> to visit.</param>
    public virtual void Visit(IILStatement iILStatement)
    {
      if (iILStatement == null) { throw new ArgumentNullException("iILStatement"); }
      DoAction(iILStatement);
    }

    #endregion

    #region IOperandVisitor Member
    public void Visit(IOperand iop)
    {
      if (iop == null)
      {
        throw new ArgumentNullException("iILStatement");
      }
      DoAction(iop);
    }
    #endregion
  
    #region Methods

    protected virtual void DoAction(INWLImplementationObject impl) { }

    protected virtual void DoAction(INetwork inw) { }

    protected virtual void DoAction(IBoxTreeTerminator ibtt) { }

    protected virtual void DoAction(IBoxTreeDemux ibtdm) { }

    protected virtual void DoAction(IBoxTreeMux ibtm) { }

    protected virtual void DoAction(IBoxTreeOperand ibto) { }

    protected virtual void DoAction(IBoxTreeBox ibtb) { }

    protected virtual void DoAction(IBoxTreeAssign ibta) { }

    protected virtual void DoAction(IILStatement iILStatement) { }

    protected virtual void DoAction(IOperand iop) { }

    #endregion Methods

    #region Others

    protected virtual void DoAction(IBoxTreeParallel ibtp) { }

    #endregion Others
    #region Properties

    protected virtual bool Done { get { return false; } }

    #endregion Properties
  }


  internal class NWLItemVisitor : AbstractNWLItemVisitor
  {
    #region Constructors and Destructor

    /// <summary>
    /// The implementation object and mux nodes are not forwarded, because their DoAction hooks are
    /// not overridden here.
    /// </summary>
    public NWLItemVisitor(IItemProcessor itemProcessor) { _itemProcessor = itemProcessor; }

    #endregion Constructors and Destructor

    #region Fields

    private IItemProcessor _itemProcessor;

    #endregion Fields

    #region Methods

    /// <summary>
    /// <para>If the specified processor has finished, the current visiting process will be broken off.</para>
    /// </summary>
    protected override bool Done { get { return _itemProcessor.Finished; } }

    protected override void DoAction(INetwork inw) { _itemProcessor.Process(inw); }

    protected override void DoAction(IBoxTreeDemux ibtdm) { _itemProcessor.Process(ibtdm); }

    protected override void DoAction(IBoxTreeAssign ibta) { _itemProcessor.Process(ibta); }

    protected override void DoAction(IBoxTreeBox ibtb)
    {
      // A box's instance, when present, reaches the processor before the box itself.
      if (ibtb.Instance != null)
      {
        _itemProcessor.Process(ibtb.Instance);
      }
      _itemProcessor.Process(ibtb);
    }

    protected override void DoAction(IBoxTreeOperand ibto) { _itemProcessor.Process(ibto); }

    protected override void DoAction(IILStatement ilStatement)
    {
      // Both the IL statement and its operand are passed to the processor, statement first.
      _itemProcessor.Process(ilStatement);
      _itemProcessor.Process(ilStatement.Operand);
    }

    protected override void DoAction(IOperand iop) { _itemProcessor.Process(iop); }

    protected override void DoAction(IBoxTreeTerminator ibtt) { _itemProcessor.Process(ibtt); }

    protected override void DoAction(IBoxTreeParallel ibtp) { _itemProcessor.Process(ibtp); }
    #endregion Methods
  }
}
