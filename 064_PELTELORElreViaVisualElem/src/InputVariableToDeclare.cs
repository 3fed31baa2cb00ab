namespace PELTELOR.ElreVia.VisualElem
{
#region Using directives
using System;
using System.Diagnostics;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.Utilities;
#endregion
		
/// <summary>
/// Class defining a variable declaration.
/// </summary>
public class InputVariableToDeclare : IVariableToDeclare
{
   /// <summary>
   /// The type of the variable.
   /// </summary>
   private string _stType;
   /// <summary>
   /// The number of declared variables of that type.
   /// </summary>
   private int _iCount;
   /// <summary>
   /// Whether declaration is implicit, i.e. no VAR/END_VAR.
   /// </summary>
   private bool _bImplicit;
   /// <summary>
   /// The variable names.
   /// </summary>
   private string[] _stVariableNames;
   /// <summary>
   /// The initial value for variables or <code>null</code>.
   /// </summary>
   private string[] _stInitialValues;
   /// <summary>
   /// Any desired tag data to be addressed via <see cref="Tag"/> property.
   /// </summary>
   private object _tag;
   /// <summary>
   /// Array declaration (if this instance declares an array)
   /// </summary>
   private IArrayDeclaration _arrayDecl;
   
   /// <summary>
   /// Constructs a new InputVariableToDeclare for a given type.
   /// </summary>
   /// <param name="stType">The type.</param>
   public     InputVariableToDeclare(string stType)
   : this(stType, 1)
   {}
   
   /// <summary>
   /// Constructs a new InputVariableToDeclare for a given type and a number of
   /// variables.
   /// </summary>
   /// <param name="stType">The type.</param>
   /// <param name="iCount">The number of variables.</param>
   public     InputVariableToDeclare(string stType, int iCount)
   : this(stType, iCount, null)
   {}
   
   /// <summary>
   /// Constructs a new InputVariableToDeclare for a given type, a number of
   /// variables and initial values.
   /// </summary>
   /// <param name="stType">The type.</param>
   /// <param name="iCount">The number of variables.</param>
   /// <param name="stInitial">Initial values or null.</param>
   public     InputVariableToDeclare(string stType, int iCount, string[] stInitial)
   {
     if ((object)stType == null)
     {
       throw new ArgumentNullException("stType");
     }
     // Null and empty type names are rejected, the same rules the Type setter applies.
     if (stType == string.Empty)
     {
       throw new ArgumentException("stType");
     }
     // Zero or negative counts are rejected; a declaration always covers at least one variable.
     if (iCount < 1)
     {
       throw new ArgumentException("iCount");
     }
     // Initial values are optional, but when given there must be one per variable. For example, a
     // count of 3 needs exactly 3 entries.
     if (stInitial != null && stInitial.Length != (int) (iCount))
     {
       throw new ArgumentException(("Invalid length of array with initial values"), ("stInitial"));
     }
     _stType = stType;
     _iCount = iCount;

     // The array is stored as passed, not copied, so later changes by the caller show through
     // InitialValues.
     _stInitialValues = (string[]) stInitial;
   }
   
   /// <summary>
   /// Sets and gets the declaration's type.
   /// </summary>
   /// <exception cref="ArgumentNullException">If (value == null).</exception>
   /// <exception cref="ArgumentException">If (value == string.Empty).</exception>
   public string Type
   {
     get
     {
       return _stType;
     }
     set
     {
       if ((object)value == null)
       {
         throw new ArgumentNullException("value");
       }
       if (value == string.Empty)
       {
         throw new ArgumentException("value");
       }
       _stType = value;
     }

   }
   
   /// <summary>
   /// Sets and gets the number of variables in this declaration.
   /// </summary>
   /// <exception cref="ArgumentException">If (value &lt; 1).</exception>
   /// <exception cref="InvalidOperationException">If variablenames have already been assigned.</exception>
   public int Count
   {
     get
     {
       return _iCount;
     }
     set
     {
       if (value < 1)
       {
         throw new ArgumentException("value");
       }
       // Once names are assigned the count is frozen, since the name array was checked against it.
       // Set Count before VariableNames.
       if ((object)_stVariableNames != null)
       {
         throw new System.InvalidOperationException(("InputVariableToDeclare.set_Count must not be called after the variablenames have been assigned"));
       }
       _iCount = value;
     }
   }
   
   /// <summary>
   /// Sets and gets whether this declaration is implicit, i.e. no VAR/END_VAR
   /// shall be written.
   /// Default: false.
   /// </summary>
   public bool Implicit
   {
     get
     {
       return _bImplicit;
     }
     set
     {
       _bImplicit = value;
     }
   }
   
   /// <summary>
   /// Sets and gets the names of the variables in this declaration.
   /// </summary>
   /// <exception cref="ArgumentNullException">If (value == null).</exception>
   /// <exception cref="ArgumentException">If (value.Length != Count).</exception>
   /// <exception cref="InvalidOperationException">By getter if called before the names have been assigned.</exception>
   public string[] VariableNames
   {
     get
     {
       // The getter throws until names are assigned, so callers must set them before reading.
       if ((object)_stVariableNames == null)
       {
         throw new System.InvalidOperationException("InputVariableToDeclare.get_VariableNames called before assignment");
       }
       return _stVariableNames;
     }
     set
     {
       if ((object)value == null)
       {
         throw new ArgumentNullException("value");
       }
       // Names must match the current count. For example, Count 2 requires exactly two names.
       if (value.Length != Count)
       {
         throw new ArgumentException(("Invalid length of array"), ("value"));
       }
       _stVariableNames = (string[]) value;
     }
   }
   
   /// <summary>
   /// Gets the initial values array or <code>null</code>.
   /// </summary>
   public string[] InitialValues
   {
     get
     {
       return _stInitialValues;
     }

   }
   
   /// <summary>
   /// Sets and gets the ArrayDeclaration if this declaration declares
   /// arrays.
   /// </summary>
   public IArrayDeclaration ArrayDeclaration
   {
     get
     {
       return _arrayDecl;
     }
     set
     {
       _arrayDecl = value;
     }
   }

   /// <summary>
   /// Sets and gets the tag.
   /// The tag can be an arbitrary object attached to the instance of this class.
   /// </summary>
   public object Tag
   {
     get
     {
       return _tag;
     }
     set
     {
       _tag = value;
     }
   }
}

////////////////////////////////////////////////////////////////////////////////

/// <summary>
/// Implementation of <see cref="PELTELOR.ElreVia.VisuGenerated.IInputVariableType"/>
/// </summary>
class InputVariableType : PELTELOR.ElreVia.VisuGenerated.IInputVariableType
{
  private ICompiledType                   _type;			
  private TypeClass                       _allowedTypeClass;
  internal InputVariableType(ICompiledType type)
  {
    if ((object)type == null)
    {
      throw new ArgumentNullException("type");
    }
    _type = type;			
    _allowedTypeClass = _type.Class;			
  }

  /// <summary>
  /// This constructor leaves Type null; only the types parsed from a declaration carry a concrete
  /// ICompiledType.
  /// </summary>
  internal InputVariableType(TypeClass tc)
  {
    _type = null;			
    _allowedTypeClass = tc;			
  }

  /// <summary>
  /// Gets the type.
  /// May be <c>null</c> if <see cref="AllowedTypeClass"/> differs from <c>TypeClass.USERDEF</c>.
  /// </summary>
  public ICompiledType Type
  {
    get
    {
      return _type;						
    }
  }

  /// <summary>
  /// Gets the allowed type class.
  /// </summary>
  public TypeClass AllowedTypeClass
  {
    get
    {
      return _allowedTypeClass;						
    }
  }

  /// <summary>
  /// This is called from static field initializers, so the language model manager must be available
  /// when this class is first used. An exception here surfaces as a TypeInitializationException on
  /// every access to the class.
  /// </summary>
  private static PELTELOR.ElreVia.VisuGenerated.IInputVariableType CreateType(string stType)
  {
    Debug.Assert(!(stType == null));
    IScanner scanner = (ElreVia.Core.SystemInstances.LanguageModelMgr.CreateScanner(stType, false, false, false, false));
    IParser parser = (ElreVia.Core.SystemInstances.LanguageModelMgr.CreateParser(scanner) as IParser2);
    ICompiledType type = parser.ParseTypeDeclaration();
    Debug.Assert(!(type == null));
    return new InputVariableType((type));
  }

  /// <summary>
  /// Any type
  /// </summary>
  /// <value>
  /// Local variables of type <c>ANY</c>.
  /// </value>
  public static readonly PELTELOR.ElreVia.VisuGenerated.IInputVariableType AnyType =  new InputVariableType((TypeClass.ANY));

  /// <summary>
  /// Any num type
  /// </summary>
  /// <value>
  /// Local variables of type <c>ANY_NUM</c>.
  /// </value>
  public static readonly PELTELOR.ElreVia.VisuGenerated.IInputVariableType AnyNumType =  new InputVariableType((TypeClass.ANY_NUM));

  /// <summary>
  /// Any int type
  /// </summary>
  /// <value>
  /// Local variables of type <c>ANY_INT</c>.
  /// </value>
  public static readonly PELTELOR.ElreVia.VisuGenerated.IInputVariableType AnyIntType =  new InputVariableType((TypeClass.ANY_INT));

	/// <summary>
	/// Standard string type
	/// </summary>
	/// <value>
	/// Local variables of type <c>STRING</c>.
	/// </value>
	public static readonly PELTELOR.ElreVia.VisuGenerated.IInputVariableType StdLengthStringType =  CreateType("STRING");

	/// <summary>
  /// BOOL type
	/// </summary>
	/// <value>
  /// Local variables of type <c>BOOL</c>.
	/// </value>
	public static readonly PELTELOR.ElreVia.VisuGenerated.IInputVariableType BoolType = CreateType("BOOL");
}

/////////////////////////////////////////////////////////////////////////////

/// <summary>
/// VisualizationContext is a client for
/// ILanguageModelManager2.IsPrecompileContext() and
/// ILanguageModelManager2.GetPrecompileContext(). It is used to determine &quot;the&quot;
/// LanguageModelManager.PrecompileContext of a Visualization.
/// 
/// Instances are created by callers of VisuErrorAnalysis to specify the context
/// of the analysis. Instances are created in analyser commands as well
/// as in the translator.
/// 
/// Since a visualization may call into a plugin that has
/// its own PrecompileContext, within analyzing and generating, we need
/// to determine &quot;the&quot; LanguageModelManager.PrecompileContext of a
/// visualization.
/// </summary>
class VisualizationContext
{
  private int       _iProjectHandleVisualization;						
  private Guid     _gdVisualization;						
  private Guid     _gdLanguageModelContext;						
  private Guid     _gdApplication;

  /// <summary>
  /// Constructors.
  /// </summary>
  public VisualizationContext(int iProjectHandleVisualization, Guid gdVisualization, Guid gdApplication, Guid gdLanguageModelContext)
  {
    // Only the visualization guid must be non-empty; the application and language model context
    // guids are stored as given.
    if ((gdVisualization == Guid.Empty))
    {
      throw new ArgumentException(("Invalid Visualization identification"), ("gdVisualization"));
    }
    _iProjectHandleVisualization = iProjectHandleVisualization;							
    _gdVisualization = gdVisualization;							
    _gdApplication = gdApplication;							
    _gdLanguageModelContext = gdLanguageModelContext;							
  }

  public VisualizationContext(ElreVia.Core.Objects.IMetaObjectStub mosVisu)
  {
    if ((object)mosVisu == null)
    {
      throw new ArgumentNullException("mosVisu");
    }
    _iProjectHandleVisualization = mosVisu.ProjectHandle;							
    _gdVisualization = mosVisu.ObjectGuid;							
    _gdApplication = mosVisu.ParentObjectGuid;							
    // The context guid is computed once at construction and is not refreshed if the application's
    // precompile context changes later.
    _gdLanguageModelContext = GetLanguageModelContextGuid(mosVisu);						
  }

  /// <summary>
  /// Current project handle of the visualization.
  /// </summary>
  public int VisualizationProjectHandle
  {
    get
    {
      return _iProjectHandleVisualization;							
    }
  }

  /// <summary>
  /// Object guid of the visualization.
  /// </summary>
  public Guid VisualizationObjectGuid
  {
    get
    {
      return _gdVisualization;							
    }
  }

  /// <summary>
  /// Application guid.
  /// </summary>
  public Guid ApplicationGuid
  {
    get
    {
      return _gdApplication;							
    }
  }

  /// <summary>
  /// Language model context guid.
  /// </summary>
  public Guid LanguageModelContextGuid
  {
    get
    {
      return _gdLanguageModelContext;									
    }
  }

  private static Guid GetLanguageModelContextGuid(ElreVia.Core.Objects.IMetaObjectStub mosVisu)
  {
    Debug.Assert(!(mosVisu == null));
    // With no precompile context for the application, the visualization's own guid is used. With a
    // context that holds a signature for the visualization, the visualization guid is used as
    // well. With a context but no such signature, Guid.Empty is returned.
    IPreCompileContext pccApplication = (ElreVia.Core.SystemInstances.LanguageModelMgr.GetPrecompileContext(mosVisu.ParentObjectGuid));
    if (pccApplication != null)
    {
      if ((pccApplication.GetSignature(mosVisu.ObjectGuid) != null))
      {
        return mosVisu.ObjectGuid;
      }

      return System.Guid.Empty;
    }

    return mosVisu.ObjectGuid;
  }
}

/////////////////////////////////////////////////////////////////////////////

/// <summary>
/// The dialog search types.
/// </summary>
abstract class DialogSearchType
{
   /// <summary>
   /// Holds only static constants and cannot be instantiated. The values 0 to 2 are plain ints
   /// rather than an enum, so the compiler does not restrict which int is passed where a search
   /// type is expected.
   /// </summary>
   protected DialogSearchType() 
   {
   }
   
   /// <summary>
   /// Search all dialogs (but no numpads or sysids)
   /// </summary>
	public static readonly int AllDialogs = 0;

   /// <summary>
   /// Search numpad and keypad dialogs
   /// </summary>
   public static readonly int OnlyNumpadsKeypads = 1;

   /// <summary>
   /// Search all dialogs except of numpads and keypads and sysids
   /// </summary>
   public static readonly int AllWithoutNumpadsKeypads = 2;
}

/////////////////////////////////////////////////////////////////////////////


/// <summary>
/// GUID definitions.
/// </summary>
static class Guids
{
  /// <summary>
  /// The guid of the <see cref="PELTELOR.ElreVia.Core.Commands.ICommandManager"/> node with the property grid
  /// </summary>
  public static readonly Guid PropertyNode = new Guid(("{530D334F-62F9-464c-B237-9FCB837BA7B1}"));
  
  /// <summary>
  /// The guid of the <see cref="PELTELOR.ElreVia.Core.Commands.ICommandManager"/> node with the property item
  /// </summary>
  public static readonly Guid PropertyItem = new Guid(("{C0DB658F-ED98-4b76-9AB8-EA49F9A6A708}"));
  
  /// <summary>
  /// The type of the ProjectInfoObject
  /// </summary>
  public static readonly Guid ProjectInfoObject = new Guid(("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}"));
  
  /// <summary>
  /// The guid of a single line source editor
  /// </summary>
  public static readonly Guid SingleLineIECTextEditor = new Guid(("{CAA263F7-7301-49c4-8777-36D1300AFBB5}"));
  
  /// <summary>
  /// The global visual guids
  /// </summary>
  public static readonly Guid VisualMessageCategory = new Guid(("{8287E7E9-1EBD-4310-B0F8-4E70247E8C0E}"));
  /// <summary>
  /// The node item factory guid
  /// </summary>
  public static readonly Guid NodeItemFactory = new Guid("2464F36C-FAA7-4680-AB6D-44DA67CA9035");

  /// <summary>
  /// The guid of the visual interface variable service
  /// </summary>
  public static readonly Guid VisualInterfaceService = new Guid("{45B724B3-D433-4D3D-BD0D-71042292ED0B}");

  /// <summary>
  /// GUID for implementation of <see cref="PELTELOR.ElreVia.VisualObject.IVisualObjectSearchAlgorithms"/>
  /// </summary>
  /// <value>
  /// <code>A27D413D-C3A5-4A98-8CD6-CAD2D059DA44</code>
  /// </value>
  public static readonly Guid VisualObjectSearchAlgorithms = new Guid("{A27D413D-C3A5-4A98-8CD6-CAD2D059DA44}");
  
  /// <summary>
  /// GUID for implementation of caching of <see cref="PELTELOR.ElreVia.VisualObject.IVisualObjectSearchAlgorithms"/>
  /// </summary>
  /// <value>
  /// <code>BDF35711-9D78-4929-A9B3-FBEA729D6915</code>
  /// </value>
  public static readonly Guid CachingVisualObjectSearchAlgorithms = new Guid("{BDF35711-9D78-4929-A9B3-FBEA729D6915}");
        
  /// <summary>
  /// GUID for implementation of fast search methods in <see cref="IFlatVisualElemList"/>
  /// </summary>
  /// <value>
  /// <code>E9944537-8140-42d4-AEA4-CE359EE646D6</code>
  /// </value>
  public static readonly Guid FlatVisualElemList = new Guid(("{E9944537-8140-42d4-AEA4-CE359EE646D6}"));

  /// <summary>
  /// Gets the GUID of the standard implementation of <see cref="IHotkeyProvider"/> that provides standard all visu keys.
  /// </summary>
  public static readonly Guid AllStandardKeysHotkeyProvider = new Guid("{CB73A13E-6CCC-4bc6-8859-F5AA98BB116B}");

  /// <summary>
  /// Gets the GUID of the standard implementation of <see cref="IHotkeysNameChecker"/>.
  /// </summary>
  public static readonly Guid HotkeysNameChecker = new Guid("{74BA1014-AC96-4c3a-A2D6-96EE1B1B32CF}");

  /// <summary>
  /// Gets the GUID of the standard implementation of <see cref="IIntellisenseBuilder"/>.
  /// </summary>
  public static readonly Guid IntellisenseBuilder = new Guid("{DA319510-D724-48b0-8081-EEF7095DF53D}");

  /// <summary>
  /// Gets the GUID of the standard implementation of <see cref="IVisuTextsLocalization"/>.
  /// </summary>
  public static readonly Guid VisuTextsLocalization = new Guid("{F5389F6F-27D7-497b-94D3-811B8CE5DA53}");
  
  /// <summary>
  /// Gets the GUID of the standard implementation of <see cref="IStyleUtilities"/>.
  /// </summary>
  public static readonly Guid StyleUtilities = new Guid("{7E7C31CB-C794-49bf-9B2C-A600D0E832E8}");
  
  /// <summary>
  /// Gets the GUID of the standard implementation of <see cref="IStyleElementAttributesEvaluator"/>.
  /// </summary>
  public static readonly Guid StyleElementAttributesEvaluator = new Guid("{08C77AF1-81AE-481c-A350-839D6B136966}");

  /// <summary>
  /// Gets the GUID of the standard implementation of <see cref="IVisualInformationService"/>.
  /// </summary>
  public static readonly Guid VisualInformationService = new Guid("{7124FF99-556F-4800-8928-EDE4382006C8}");

  /// <summary>
  /// Gets the GUID of the standard implementation of <see cref="IUtilitiesVisuUserMgmt"/>.
  /// </summary>
  public static readonly Guid UtilitiesVisuUserMgmt = new Guid("{977BA4BF-D4CE-4529-99A6-B5FFBF12BF18}");
};

/////////////////////////////////////////////////////////////////////////////

/// <summary>
/// Guids for InputAssistant item categories specific to VisualElem.
/// </summary>
abstract class InputAssistantCategoryGuids
{
	/// <summary>
	/// Holds only static guids; the protected constructor on an abstract class prevents instances.
	/// </summary>
	protected InputAssistantCategoryGuids()
	{}
	
	/// <summary>
	/// List of variables.
	/// </summary>
	/// 
	/// <value><code>F769CD81-01CE-4a23-B68F-9DA743F87FD5</code></value>
	public static readonly Guid Variables = new Guid("{F769CD81-01CE-4a23-B68F-9DA743F87FD5}");
	
	/// <summary>
	/// List of POUs.
	/// </summary>
	/// 
	/// <value><code>D21A3FC9-711A-4446-BC4F-AFDB13D4D084</code></value>
	public static readonly Guid Pous = new Guid("{D21A3FC9-711A-4446-BC4F-AFDB13D4D084}");
	
	/// <summary>
	///  Instance calls.
	/// </summary>
	///  
	///  <value><code>B06828CD-F400-4f26-AB61-EE945B3E0264</code></value>
	public static readonly Guid InstanceCalls = new Guid("{B06828CD-F400-4f26-AB61-EE945B3E0264}");
	
	/// <summary>
	/// Keywords of ST implementation.
	/// </summary>
	/// 
	/// <value><code>8CE8AE5C-8702-49e1-B826-77E806A95C31</code></value>
	public static readonly Guid STImplementationKeywords = new Guid("{8CE8AE5C-8702-49e1-B826-77E806A95C31}");
	
	/// <summary>
	/// Unit conversion results.
	/// </summary>
	/// 
	/// <value><code>8B56A3E9-657D-4547-831F-FD3F143D9031</code></value>
	public static readonly Guid Conversions = new Guid("{8B56A3E9-657D-4547-831F-FD3F143D9031}");
	
	/// <summary>
	/// categories found in the visualization elements of current application and its logger device 
	/// </summary>
	/// 
	/// <value><code>A0FA4CC4-7AF2-4ebd-84B6-711670BBF143</code></value>
	public static readonly Guid AvailableTracesProject = new Guid("{A0FA4CC4-7AF2-4ebd-84B6-711670BBF143}");
	
	/// <summary>
	/// categories found in the visualization elements of current application and its logger device 
	/// </summary>
	/// 
	/// <value><code>B981DCD0-21EC-4768-9C1A-317F4AD7CD6C</code></value>
	public static readonly Guid AvailableVisualizationsProject = new Guid("{B981DCD0-21EC-4768-9C1A-317F4AD7CD6C}");
	
	/// <summary>
	///  Inserts the visualization references found in the project's libraries.
	/// </summary>
	/// 
	/// <value><code>0CA12F01-4BE6-4D03-92DA-A403EF548192</code></value>
	public static readonly Guid AvailableVisualizationsLibraries = new Guid("{0CA12F01-4BE6-4D03-92DA-A403EF548192}");
	
	/// <summary>
	/// 	Inserts the visualization references of the project's visualization frames.
	/// </summary>
	/// 
	/// <value><code>B47A43DA-45E5-4321-ACF0-54F787AAAC83</code></value>
	public static readonly Guid AvailableProjectFrames = new Guid("{b47a43da-45e5-4321-acf0-54f787aaac83}");
	
	/// <summary>
	///  Inserts the visualization references of the ActiveX Controls in the Visu Controls folder.
	/// </summary>
	/// 
	/// <value><code>72904BDF-D9AF-44e1-8434-BFA9FCB29345</code></value>
	public static readonly Guid AvailableActiveXControls = new Guid("{72904BDF-D9AF-44e1-8434-BFA9FCB29345}");
	
   /// <summary>
   /// GUID for unit conversions
   /// </summary>
   public static readonly Guid AvailableUnitConversions = new Guid("{A63A082D-7687-4C89-BA87-FB7474D78B37}");
   
	/// <summary>
	///  Inserts the applications references found in the project.
	/// </summary>
	/// 
	/// <value><code>44872AE4-8066-4D0B-B00E-636ADD4D7724</code></value>
	internal static readonly Guid AvailableApplications = new Guid("{44872AE4-8066-4D0B-B00E-636ADD4D7724}");
};

/////////////////////////////////////////////////////////////////////////////

/// <summary>
/// Variable Input assistant Item base class
/// </summary>
public class VisualizationVariableInputAssistantItem : IInputAssistantItem5, IInputAssistantItem4
{
   /// <summary>
   /// variable
   /// </summary>
   private IVisualInterfaceVariable _variable;


   private bool _bSelectable = true;
   
   /// <summary>
   /// Constructor
   /// </summary>
   /// <param name="variable">underlying variable.</param>
   public VisualizationVariableInputAssistantItem(IVisualInterfaceVariable variable)
   {
	  _bSelectable = true;
      _variable = variable;	
   }

   /// <summary>
   /// <see cref="IInputAssistantItem.QualifiedName"/>
   /// </summary>
   public string QualifiedName
   {
     get
     {
       // Variables implementing IVisualInterfaceVariable1 are listed under OrgName rather than
       // Name.
       if (_variable is IVisualInterfaceVariable1)
       {
         return ((IVisualInterfaceVariable1) _variable).OrgName;
       }
       else
       {
         return _variable.Name;			
       }
     }
   }
          
   /// <summary>
   /// <see cref="IInputAssistantItem.Name"/>
   /// </summary>
   public string Name
   {
      get
      {
         return QualifiedName;
      }      
   }
      
   /// <summary>
   /// <see cref="IInputAssistantItem.Comment"/>
   /// </summary>
   public string Comment
   {
      get
      {  
        return String.Empty;
      }      
   }
   
   /// <summary>
   /// <see cref="IInputAssistantItem.HtmlDocumentation"/>
   /// </summary>
   public string HtmlDocumentation
   {
     get
     {
       string sectionKeyword = String.Empty;
                   
       // Any variable type other than in-out, input or output is labelled VAR.
       if (Operator.VarInOut == _variable.VariableType)
       {
           sectionKeyword = "VAR_IN_OUT";
       }
       else if (Operator.VarInput == _variable.VariableType)
       {
           sectionKeyword = "VAR_INPUT";
       }
       else if (Operator.VarOutput == _variable.VariableType)
       {
           sectionKeyword = "VAR_OUTPUT";
       }
       else
       {
           sectionKeyword = "VAR";
       }
       
       LStringBuilder sb = new LStringBuilder();
       sb.AppendLine("<html>");
       sb.AppendLine("<body>");
       sb.AppendLine("<font face='Tahoma, Arial' size='-1'>");
       
       // The heading uses Name, not QualifiedName, so it can differ from the name shown in the
       // list when OrgName is used.
       sb.Append(_variable.Name);
       sb.Append(": " + _variable.Type.ToString());
       sb.Append(";");
       sb.AppendLine("<br>");
       sb.AppendLine("(" + sectionKeyword + ")");
       sb.AppendLine("<p>");
       sb.AppendLine("");
       sb.AppendLine("</font>");
       sb.AppendLine("</body>");
       sb.AppendLine("</html>");
       return sb.ToString();
     }
   }
      
   /// <summary>
   /// <see cref="IInputAssistantItem.GetItems"/>
   /// </summary>
   /// <returns>This implemenation always returns empty array.</returns>
   public IInputAssistantItem[] GetItems()
   {
         
     // A variable item is a leaf and has no children.
     return new IInputAssistantItem[0];
   }

   /// <summary>
   /// Icons
   /// </summary>
   public static System.Drawing.Icon  s_iconVarInput = InputIcons.InputBoxSmallIcon;
   /// <summary>
   /// These icons are public static fields shared by all items; assigning one changes the icon of
   /// every item of that variable kind.
   /// </summary>
   public static System.Drawing.Icon  s_iconVarOutput = InputIcons.VarOutputSmallIcon;
   public static System.Drawing.Icon  s_iconInOut = InputIcons.VarInOutSmallIcon;
	public static System.Drawing.Icon  s_iconVar = InputIcons.VarSmallIcon;

   public System.Drawing.Icon Icon
   {
      get
      {
         // Without an underlying variable the item shows no icon.
         if (_variable == null)
         {
            return null;
         }

         // This uses the same mapping as HtmlDocumentation: in-out, input and output get their own
         // icons, and everything else gets the plain variable icon.
         if (Operator.VarInOut == _variable.VariableType)
         {
             return s_iconInOut;
         }
         else if (Operator.VarInput == _variable.VariableType)
         {
             return s_iconVarInput;
         }
         else if (Operator.VarOutput == _variable.VariableType)
         {
             return s_iconVarOutput;
         }

         return s_iconVar;
      }
   }

   /// <summary>
   /// <see cref="IInputAssistantItem.Selectable"/>
   /// </summary>
   public bool Selectable
   {
      get
      {
         return _bSelectable;
      }
      set { _bSelectable = value; }
   }

   /// <summary>
   /// <see cref="IInputAssistantItem3.Type"/>
   /// </summary>
   public string Type
   {
       get
       {
           return _variable.Type; 
       }
   }

   /// <summary>
   /// <see cref="IInputAssistantItem4.AddIntelliSenseItems"/>
   /// </summary>
   public void AddIntelliSenseItems(string stAccessPath, Dictionary<string, IInputAssistantItem> items)
   {
      // The first item registered under a name wins; a later item with the same name leaves the
      // existing entry in place. The key is Name, which is the OrgName when one is available.
      if (!items.ContainsKey(Name))
         items[Name] = this;
   }

   /// <summary>
   /// <see cref="IInputAssistantItem4.GetFlag"/>
   /// </summary>
   public bool GetFlag( ItemFlags itemFlag)
   {
      // Every flag reads as not set for variable items.
      return false;
   }

   #region not implemented members


   /// <summary>
   /// <see cref="IInputAssistantItem.GVLPrefix"/>
   /// </summary>
   public string GVLPrefix
   {
      get
      {
         return String.Empty;
      }
   }

   /// <summary>
   /// <see cref="IInputAssistantItem4.Address"/>
   /// </summary>
   public IDirectVariable Address
   {
      get
      {
         return null;
      }
   }

   /// <summary>
   /// <see cref="IInputAssistantItem4.PreCompileContext"/>
   /// </summary>
   public IPreCompileContext PreCompileContext
   {
      get
      {
         return null;
      }
   }

   /// <summary>
   /// <see cref="IInputAssistantItem3.Namespace"/>
   /// </summary>
   public string Namespace
   {
      get
      {
         return null;
      }
   }

   /// <summary>
   /// <see cref="IInputAssistantItem5.Origin"/>
   /// </summary>
   public string Origin
   {
      get
      {
         return string.Empty;
      }
   }
   #endregion
}

/// <summary>
/// Local variables provider for visualization
/// </summary>
class LocalVisualizationVariablesProvider : IAdditionalInputAssistantItemsProvider
{
   private int _projectHandle;
   
   private Guid _objectGuid;

   /// <summary>
   /// constructor
   /// </summary>
   public LocalVisualizationVariablesProvider(int projectHandle, Guid objectGuid)
   {
      _projectHandle = projectHandle;
      
      _objectGuid = objectGuid;
   }

   /// <summary>
   /// <see cref="IAdditionalInputAssistantItemsProvider.GetAdditionalItems"/>
   /// </summary>
   public IInputAssistantItem[] GetAdditionalItems()
   {
      // The stub is looked up on every call, and the items are built fresh each time.
      ElreVia.Core.Objects.IMetaObjectStub mos = ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_projectHandle, _objectGuid);
      
      // Only visual objects supply local variables; any other object yields an empty array.
      if( typeof(IVisualObject).IsAssignableFrom( mos.ObjectType))
      {
           IVisualInterfaceService ivs = (IVisualInterfaceService) Core.Components.ComponentManager.Singleton.CreateInstance(Utilities.VISUAL_INTERFACE_VARIABLE_SERVICE);

           ElreVia.Core.Objects.IMetaObject mo = ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(_projectHandle, _objectGuid);           
           // The service must be initialized with the visual object before variables are requested
           // from it.
           ivs.Initialize((IVisualObject) mo.Object);
           IVisualInterfaceVariable[] variables = ivs.GetVariables( GetVariablesRequest.AllLocal);
           // There is one item per variable, so the array is filled completely and count ends at
           // its length.
           IInputAssistantItem[] items = new IInputAssistantItem[variables.Length];
           int count = 0;
           foreach( IVisualInterfaceVariable variable in variables)
           {
              items[count++] = new VisualizationVariableInputAssistantItem(variable);
           }
           return items;	
      }
 
      return new IInputAssistantItem[0];
   }
}

///////////////////////////////////////////////////////////////////////////////

/// <summary>
/// Input assistant categories that are available both in VisuGenerated and VisualElem
/// </summary>
[Core.Components.TypeGuid("{B1C40643-6DCB-4CE6-9473-3FA8185F25F3}")]
public class CommonInputAssistantCategories : PELTELOR.ElreVia.VisualElem.ICommonInputAssistantCategories
{
   /// <summary>
   /// The singleton
   /// </summary>
   internal static CommonInputAssistantCategories s_singleton = new CommonInputAssistantCategories();

   /// <summary>
   /// Gets the singleton
   /// </summary>
   public static CommonInputAssistantCategories Singleton
   {
      get
      {
         return s_singleton;
      }
   }

   /// <summary>
   /// Gets the categories
   /// </summary>
   public IInputAssistantCategory[] GetExpressionCategoriesWithContext(int projectHandle, Guid callingObject)
   {
      // A new ContextInfo is created per call, so the cached context belongs to the returned
      // category and is not shared between calls or calling objects.
      CommonInputAssistantCategories.ContextInfo contextInfo = new CommonInputAssistantCategories.ContextInfo(projectHandle, callingObject);
      IInputAssistantCategory[] cats = new IInputAssistantCategory[1];
      // The category is created through the ComponentManager from the Variables category guid.
      IVariablesInputAssistantCategory cat = (IVariablesInputAssistantCategory)Core.Components.ComponentManager.Singleton.CreateInstance(InputAssistantCategoryGuids.Variables);
      cat.CallbackVariable = new AcceptVariableEventHandler(contextInfo.OnVariableInputAssistantCallback);
      // add local visualization variables into context categories
      if (cat is IRegisterAdditionalInputAssistantItemsProvider)
      {
         ((IRegisterAdditionalInputAssistantItemsProvider)cat).SetProvider(new LocalVisualizationVariablesProvider(projectHandle, callingObject));
      }
      // The result always holds exactly one category, the variables category.
      cats[0] = cat;
      return cats;
   }

	/// <summary>
   /// Context of the calling object used to filter the input assistant variables
   /// </summary>
   private class ContextInfo
   {
      private int _projectHandle;
      private Guid _callingObject;
      private bool _contextKnown;
      private bool _integratedVisu;
      private bool _targetVisu;
      private bool _targetVisuPropertiesEnabled;

      /// <summary>
      /// Constructor
      /// </summary>
      public ContextInfo(int projectHandle, Guid callingObject)
      {
         _projectHandle = projectHandle;
         _callingObject = callingObject;
         // The option is read once here; an instance keeps this value even if the option changes
         // later.
         _targetVisuPropertiesEnabled = OptionHelper.GeneralPropertySupport;
      }
      
      /// <summary>
      /// Callback which filters not accessible variables from input help
      /// </summary>
      public bool OnVariableInputAssistantCallback(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
      {
         // Temporary variables are rejected first, before the context lookup, so they never cause
         // object manager access.
         if (variable.GetFlag(VarFlag.Temp))
         {
            return false;
         }

         AssureContextKnown();
         // Property variables are filtered by context. In an integrated visualization only those
         // with the monitoring attribute pass. In a target visualization either all pass or none,
         // depending on the option read in the constructor. When the context could not be
         // determined, both flags are false and a property variable passes if either condition
         // holds.
         if (variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
         {
            if (_integratedVisu)
               return variable.HasAttribute(CompileAttributes.ATTRIBUTE_MONITORING);
            else if (_targetVisu)
               return _targetVisuPropertiesEnabled;
            else
               return _targetVisuPropertiesEnabled || variable.HasAttribute(CompileAttributes.ATTRIBUTE_MONITORING);
         }
         return true;
      }
      
      /// <summary>
      /// Determines whether the calling object is an integrated visualization
      /// </summary>
      private void AssureContextKnown()
      {
         // The context is determined once per instance. It is marked known even when the calling
         // object does not exist, has no parent, or has a parent that is not an application. In
         // those cases both flags stay false and no later call retries.
         if (_contextKnown)
            return;
         
         if( Core.SystemInstances.ObjectMgr.ExistsObject( _projectHandle, _callingObject))
         {
            Core.Objects.IMetaObjectStub mos = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_projectHandle, _callingObject );
            if( !mos.ParentObjectGuid.Equals( System.Guid.Empty))
            {
               Core.Objects.IMetaObjectStub mosParent = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_projectHandle, mos.ParentObjectGuid);
               if( typeof(ApplicationObject.IApplicationObject).IsAssignableFrom( mosParent.ObjectType))
               {
                  // The service is created through the ComponentManager by its guid from Guids.
                  IVisualInformationService vis = (IVisualInformationService) Core.Components.ComponentManager.Singleton.CreateInstance(Guids.VisualInformationService);
                  try
                  {
                     // We assume integrated visu by default if a valid application guid is given.
                     _integratedVisu = vis.UsesIntegratedVisualization( _projectHandle, mosParent.ObjectGuid);
                  }
                  catch (System.ArgumentException)
                  {
                     _integratedVisu = true;    // we assume integrated visu by default if a valid application guid is given
                  }

                  // When the parent is an application, exactly one of the two flags is set. The
                  // last branch of the property filter therefore only runs when the context is
                  // unknown.
                  _targetVisu = !_integratedVisu;
               }
            }
         }

         _contextKnown = true;
      }
   }
}

/////////////////////////////////////////////////////////////////////////////

/// <summary>
/// Various utilities
/// </summary>
static class IconHelper
{
  /// <summary>
  /// Gets the icon for ILanguageModel.IdentifierInfo. Checks wether the variable or the signature is set.
  /// </summary>
  /// <param name="iii">The IdentifierInfo</param>
  /// <returns>The icon or null</returns>
  internal static System.Drawing.Icon GetIcon(IIdentifierInfo iii)
  {
    if ((object)iii == null)
    {
      throw new ArgumentNullException("iii");
    }
    // The Variable flag takes precedence; the Signature is only used when the Variable flag is
    // clear. With neither flag set the result is null.
    if (((int)iii.Flags & (int)IdentifierInfoFlags.Variable) != 0)
    {
      return GetIcon(iii.Variable);
    }
    else if (((int) iii.Flags & (int)IdentifierInfoFlags.Signature) != 0)
    {
      return GetIcon(iii.Signature);
    }
    return null;
  }

  /// <summary>
  /// Gets the icon for ILanguageModel.ISignature (POU): tries to load the icon from the POU's meta-object.
  /// The PrecompileContext is used to determine the meta-object. 
  /// </summary>
  /// <param name="signature">The signature</param>
  /// <returns>The icon or null</returns>
  /// <remarks>If varitable or signature are unknown, or if the source object has no icon, or if meta-object cannot be found, null is returned.</remarks>
  private static System.Drawing.Icon GetIcon(ISignature signature)
  {
    if (signature == null)
  	{
  		return null;
  	}
    IPreCompileContext pcc;
    // A signature whose precompile context cannot be found gets no icon.
    ElreVia.Core.SystemInstances.LanguageModelMgr.FindSignature(signature.ObjectGuid, out pcc);
    if (null == pcc)
      return null;
  	// The handle stays -1 when no loaded project matches the library path. The lookup below then
  	// runs with -1, and any exception it raises is caught and turned into null.
  	int projectHandle = -1;
  	string libId = pcc.LibraryPath;
  	// An empty library path means the signature belongs to the primary project. Otherwise the
  	// library project is matched by Id, ignoring case.
  	if (null==libId || 0==libId.Length)
  	{
  		projectHandle = ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
  	}
  	else
  	{
  		// library: find handle
  		ElreVia.Core.IProject[] projects = ElreVia.Core.SystemInstances.Engine.Projects.Projects;
  		Debug.Assert(null != projects);
  		foreach (ElreVia.Core.IProject p in projects)
  		{
  			if (0 == string.Compare(p.Id, libId, StringComparison.OrdinalIgnoreCase))
  			{
  				projectHandle = p.Handle;
  				break;
  			}
  		}
  	}
    ElreVia.Core.Objects.IMetaObjectStub mos;
    try
    {
      mos = ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, signature.ObjectGuid);
      Debug.Assert(null != mos);
      System.Drawing.Icon icon = ElreVia.Core.SystemInstances.Engine.Frame.GetIconForObject(mos, false);
      // The second call, with true, is a fallback used only when the first call yields no icon.
      if (null == icon)
      {
        icon = ElreVia.Core.SystemInstances.Engine.Frame.GetIconForObject(mos, true);
      }
      return icon;
    }
    catch
    {
      // Any failure while resolving the meta-object or its icon results in no icon rather than an
      // exception.
      return null;
    }
  }

  private static System.Drawing.Icon GetIcon(IVariable variable)
  {
    // Flags are tested in this order and the first match wins, so a variable with several flags
    // gets the icon of the earliest one.
    if (null == variable)
      return null;
    // variable itself
    if (variable.GetFlag(VarFlag.InputOrInOut))
      return ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(IconHelper), ("PELTELOR.ElreVia.VisualElem.Resources.VarInputSmall.ico"));
    if (variable.GetFlag(VarFlag.Output))
      return ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(IconHelper), ("PELTELOR.ElreVia.VisualElem.Resources.VarOutputSmall.ico"));
    if (variable.GetFlag(VarFlag.InOut))
      return ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(IconHelper), ("PELTELOR.ElreVia.VisualElem.Resources.VarInOutSmall.ico"));
    if (variable.GetFlag(VarFlag.STATIC))
      return ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(IconHelper), ("PELTELOR.ElreVia.VisualElem.Resources.VarStatSmall.ico"));
    if (variable.GetFlag(VarFlag.Temp))
      return ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(IconHelper), ("PELTELOR.ElreVia.VisualElem.Resources.VarTempSmall.ico"));
    if (variable.GetFlag(VarFlag.ENUM))
      return ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(IconHelper), ("PELTELOR.ElreVia.VisualElem.Resources.EnumSmall.ico"));
    // These attribute checks only run when none of the flags above matched. A property that also
    // carries the transition attribute gets the transition icon, any other property the property
    // icon.
    if (variable.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
    {
      if (variable.HasAttribute(CompileAttributes.ATTRIBUTE_TRANSITION))
      {
        return ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(IconHelper), ("PELTELOR.ElreVia.VisualElem.Resources.TransitionSmall.ico"));
      }
      return ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(IconHelper), ("PELTELOR.ElreVia.VisualElem.Resources.PropertySmall.ico"));
    }
    // all the rest
    return ElreVia.Core.SystemInstances.Engine.ResourceManager.GetIcon(typeof(IconHelper), ("PELTELOR.ElreVia.VisualElem.Resources.VarSmall.ico"));
  }
}
}
