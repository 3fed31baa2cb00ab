// Part of the stand-in for the platform: a view that has something to show only on occasion (the property
// view of part 046 while the front editor offers properties).
namespace PELTELOR.ElreVia.Core.Views
{
    public interface IOccasionalView : IView
    {
        bool IsVisible { get; }
    }
}
