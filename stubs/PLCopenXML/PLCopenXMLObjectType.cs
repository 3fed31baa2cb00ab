// Part of the stand-in for the platform: the kinds of objects of the PLCopenXML services (part 002).
namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// The kinds of exported and imported objects. The parts of this assembly name some kinds
    /// under more than one name (the export and import objects, the export service and the
    /// add-data dispatch were written apart); those names are the same value, so that a type set
    /// under one name is found under the other.
    /// </summary>
    public enum PLCopenXMLObjectType
    {
        POU,
        Pou = POU,
        DataType,
        Datatype = DataType,
        Union,
        Interface,
        Method,
        Property,
        PropertyAccessor,
        Accessor = PropertyAccessor,
        Action,
        Transition,
        GlobalVars,
        globalVars = GlobalVars,
        GVL = GlobalVars,
        GlobalVarList = GlobalVars,
        GlobalVariableList = GlobalVars,
        Resource,
        resource = Resource,
        Application = Resource,
        Configuration,
        Task,
        task = Task,
        Libraries,
        Library = Libraries,
        LibraryHeader = Libraries,
        CustomObject,
        customObject = CustomObject,
        CustomerSpecific = CustomObject
    }
}
