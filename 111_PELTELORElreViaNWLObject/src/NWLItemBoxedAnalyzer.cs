namespace PELTELOR.ElreVia.NWLObject
{
  internal class NWLItemBoxedAnalyzer : AbstractItemProcessor
  {
    #region Fields

    /// <summary>
    /// Set once and never reset, so one instance answers for every item it has seen; use a new
    /// instance per tree.
    /// </summary>
    private bool _bHasCallableBox;

    #endregion Fields

    #region Methods

    /// <summary>
    /// <para>Remembers if an incompatible box is encountered.</para>
    /// </summary>
    /// <param name="inwlItem">The network item to process.</param>
    public override void Process(INWLItem inwlItem)
    {
      IBoxTreeBox ibtb = inwlItem as IBoxTreeBox;
      if (ibtb != null && !Common.OperatorLikeCall(ibtb))
      {
        _bHasCallableBox = true;
      }
    }

    #endregion Methods

    #region Properties

    public bool HasCallableBox { get { return _bHasCallableBox; } }

    #endregion Properties
  }
}
