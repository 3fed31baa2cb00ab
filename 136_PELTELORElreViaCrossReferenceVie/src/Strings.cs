namespace PELTELOR.ElreVia.CrossReferenceView
{ 
  /// <summary>
  /// Provides access to native language resources
  /// </summary>
	internal class Strings
	{
    /// <summary>
    /// Constructor
    /// </summary>
		public Strings()
		{}
	}
}
