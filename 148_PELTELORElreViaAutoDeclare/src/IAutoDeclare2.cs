using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.AutoDeclare
{
    /// <summary>
    /// The items of a declaration that are checked one by one; the names are the properties
    /// that <see cref="IVarDeclObject.CheckVarDeclaration"/> checks (Object: the target object).
    /// </summary>
    public enum AutoDeclareItems
    {
        Scope,
        Name,
        Type,
        Object,
        InitValue,
        Address,
        Flags,
        Comment
    }

    /// <summary>
    /// A declaration session: the values the Auto Declare dialog shows and edits, and the objects
    /// that can take the declaration.
    /// </summary>
    public interface IAutoDeclare2 : IAutoDeclare
    {
        IMetaObjectStub InvokedBy { get; }
        VarDeclarationScope Scope { get; set; }
        void SetName(string stName);
        string Type { get; }
        void SetType(string stType);
        string InitValue { get; }
        void SetInitValue(string stInitValue);
        string Address { get; }
        void SetAddress(string stAddress);
        string Comment { get; }
        void SetComment(string stComment);
        bool Constant { get; }
        bool Retain { get; }
        bool Persistent { get; }
        void SetFlags(bool bPersistent, bool bRetain, bool bConstant);
        IAutoDeclareObject[] ObjectList { get; }
        IAutoDeclareObject SelectedObject { get; set; }
        /// <summary>The error of the item, null where it is valid.</summary>
        string GetItemError(AutoDeclareItems item);
        bool IsSupportedType(Operator opDataType);
        /// <summary>Declares the variable in the selected object.</summary>
        void Apply();
    }

    /// <summary>A session whose object list can be rebuilt (after a new object was added).</summary>
    public interface IAutoDeclare3 : IAutoDeclare2
    {
        void UpdateObjectList();
        void UpdateSelectedObject();
    }

    /// <summary>Where an object declares its own variables (not as a POU's), the context it gives.</summary>
    public interface IAutoDeclareContext
    {
        Guid ApplicationGuid { get; }
        string PouName { get; }
        string ActionName { get; }
    }

    /// <summary>An object that makes the declaration sessions of its unknown names itself.</summary>
    public interface IAutoDeclareInformationProvider
    {
        IAutoDeclareContext GetAutoDeclareContext();
        IAutoDeclare2 GetAutoDeclareInformation(IDeclarationInfo declarationInfo, string stPreselectedType);
    }
}
