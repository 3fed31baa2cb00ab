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
    }

    public interface IAutoDeclareService2 : IAutoDeclareService
    {
    }

    public interface IAutoDeclareService3 : IAutoDeclareService2
    {
        /// <summary>Shows the dialog for a new variable of the view's object; the declaration made, null where cancelled.</summary>
        IAutoDeclare Invoke(IEditorView editorView, string stPreselectedType, string stPreselectedVariable);
    }
}
