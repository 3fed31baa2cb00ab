/*
 * Scans visited network items for the next free branch number. It keeps one more than the largest
 * index seen in "_B<n>" operands or in demux variable ids.
 */
namespace PELTELOR.ElreVia.NWLObject
{
  internal class NWLItemNextBranchFinder : AbstractItemProcessor
  {
    #region Constructors and Destructor

    public NWLItemNextBranchFinder() { }

    #endregion Constructors and Destructor

    #region Fields

    private int _nNextBranch;

    #endregion Fields

    #region Methods

    public override void Process(INWLItem inwlItem)
    {
      IOperand iop = inwlItem as IOperand;
      IBoxTreeDemux ibtdm = inwlItem as IBoxTreeDemux;
      if (iop != null && iop.OperandExpr != null)
      {
        if (iop.OperandExpr.Length > 2 && iop.OperandExpr.Substring(0, 2) == "_B")
        {
            // ignore _BPARALLEL_xxx
            try
            {
              // The text after "_B" is parsed as the index, so "_B7" raises the counter to 8. Text
              // that does not parse throws, which the empty catch swallows, and the counter stays
              // unchanged.
              int nBranchIndex = System.Convert.ToInt32(iop.OperandExpr.Substring(2));
              if (nBranchIndex >= _nNextBranch)
              {
                _nNextBranch = nBranchIndex + 1;
              }
            }
            catch 
            {
              // invalid _B-varaible. Ignore.
            }
          
        }
      }
      else if (ibtdm != null)
      {
        int nVarId = ibtdm.VarId;
        if (nVarId >= _nNextBranch)
        {
          _nNextBranch = nVarId + 1;
        }
      }
    }

    #endregion Methods

    #region Properties

    /// <summary>
    /// Stays 0 if no branch operand or demux was processed.
    /// </summary>
    public int NextBranchCounter { get { return _nNextBranch; } }

    #endregion Properties
  }
}
