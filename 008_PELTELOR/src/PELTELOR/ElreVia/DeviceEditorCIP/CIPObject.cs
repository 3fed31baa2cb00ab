namespace PELTELOR.ElreVia.DeviceEditorCIP
{
	#region CIPObject definition
	
  /// <summary>
  /// Addresses a CIP class, instance and attribute; by default the class is 4 and the instance and
  /// attribute are 0.
  /// </summary>
  public class CIPObject
  {
    public enum CIPObjectType
    {
      GENERIC_OBJECT = 0,
      CONNECTION_POINT = 1,
    }
  
	#region constructor
    public CIPObject( CIPObjectType eType )
    {
      eObjectType = eType;
    }
		#endregion
		
		#region methods
    /// <summary>
    /// The object type is not copied.
    /// </summary>
    public void Clone( CIPObject original )
    {
      usClass = original.usClass;
      uiInstance = original.uiInstance;
      usAttribute = original.usAttribute;
      stName = original.stName;
    }
	
    public bool IsZero
    {
      get
      {
        if ( usClass == 0 && usAttribute == 0 && uiInstance == 0 )
          return true;
        else
          return false;
      }
    }
    
    /// <summary>
    /// A zero object equals nothing, not even another zero object. Name and type are ignored. This
    /// overload does not override object.Equals, so collections still compare references.
    /// </summary>
    public bool Equals( CIPObject original )
    {
      if ( this.IsZero )
        return false;

      if ( usClass == original.usClass &&
        usAttribute == original.usAttribute &&
        uiInstance == original.uiInstance )
        return true;
      else
        return false;
    }
	
    /// <summary>
    /// Get the EPath of this object
    /// </summary>
    /// <param name="bPadded"> flag if the Epath should be padded or packed </param>
    /// <param name="bWithAssemblyClass"> insert the class ID</param>
    /// <param name="bForceAttributeID"> ALWAYS insert the attribute ID; without "forcing" the ID is only set if it is not the default value </param>
    /// <returns></returns>
    public EPath GetEPath( bool bPadded, bool bWithAssemblyClass, bool bForceAttributeID )
    {
      EPath epath = new EPath((bPadded) ? EPath.EPathType.PADDED : EPath.EPathType.PACKED);
      if ( bWithAssemblyClass )
      {
        epath.AppendLogicalSegment(EPath.LogicalSegmentType.CLASS, usClass );
      }
      if ( eObjectType == CIPObjectType.GENERIC_OBJECT )
        epath.AppendLogicalSegment(EPath.LogicalSegmentType.INSTANCE, (int)uiInstance );
      else if ( eObjectType == CIPObjectType.CONNECTION_POINT )
        epath.AppendLogicalSegment(EPath.LogicalSegmentType.CONNECTIONPOINT, (int)uiInstance );
      
      // Attribute 3 is left out unless forced; any other value, 0 included, is always appended
      // after the instance or connection point.
      if ( usAttribute != 3 || bForceAttributeID )
        epath.AppendLogicalSegment( EPath.LogicalSegmentType.ATTRIBUTE, usAttribute );

      return epath;
    }
    #endregion

    #region public fields
    private CIPObjectType eObjectType = CIPObjectType.GENERIC_OBJECT;
    public string stName = string.Empty;
    public ushort usClass = 4;
    public uint uiInstance = 0;
    public ushort usAttribute = 0;
    #endregion
  }
  #endregion
}
