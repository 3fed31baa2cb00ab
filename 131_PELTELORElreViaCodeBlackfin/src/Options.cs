namespace PELTELOR.ElreVia.CodeBlackfin
{
  using PELTELOR.ElreVia.Core.LanguageModel;

  /// <summary>
  /// The options of the Blackfin code generator: the Blackfin stores little-endian.
  /// </summary>
  internal class Options : IRiscOptions
  {
    public bool MotorolaByteOrder
    {
      get { return false; }
    }
  }
}
