// Part of the stand-in for the platform: the auto declare service {6E2568C1-9E75-4f9e-891B-A13CEE274F51}
// (part 148 AutoDeclare implements it) and the declaration it makes, as the IEC text editor calls them.
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.AutoDeclare
{
    /// <summary>A declaration made by the auto declare dialog.</summary>
    public interface IAutoDeclare
    {
        string Name { get; }
    }

    public interface IAutoDeclareService
    {
        /// <summary>Offers to declare the undeclared names in the text range of the view (a line left, or the
        /// Auto Declare command); the type preselected where one is given.</summary>
        void Invoke(IEditorView editorView, long nPosition, int nLength, bool bInvokedByCommand, string stPreselectedType);

        /// <summary>Offers to declare the undeclared names in the text, seen from the object.</summary>
        void Invoke(int nProjectHandle, System.Guid objectGuid, string stContent, bool bInvokedByCommand, string stPreselectedType);
    }

    public interface IAutoDeclareService2 : IAutoDeclareService
    {
        /// <summary>As Invoke, offering only the name given (all where null).</summary>
        void Invoke(IEditorView editorView, long nPosition, int nLength, bool bInvokedByCommand, string stPreselectedType, string stPreselectedVariable);

        void Invoke(int nProjectHandle, System.Guid objectGuid, string stContent, bool bInvokedByCommand, string stPreselectedType, string stPreselectedVariable);
    }

    public interface IAutoDeclareService3 : IAutoDeclareService2
    {
        /// <summary>Shows the dialog for a new variable of the view's object; the declaration made, null where cancelled.</summary>
        IAutoDeclare Invoke(IEditorView editorView, string stPreselectedType, string stPreselectedVariable);
    }

    public interface IAutoDeclareService4 : IAutoDeclareService3
    {
        /// <summary>As Invoke; the declarations made, null where none.</summary>
        IAutoDeclare[] Invoke2(IEditorView editorView, long nPosition, int nLength, bool bInvokedByCommand, string stPreselectedType, string stPreselectedVariable);

        IAutoDeclare[] Invoke2(int nProjectHandle, System.Guid objectGuid, string stContent, bool bInvokedByCommand, string stPreselectedType, string stPreselectedVariable);
    }
}
