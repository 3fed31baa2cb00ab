// Part of the stand-in for the platform: a wizard page that tells whether its settings are complete.
namespace PELTELOR.ElreVia.Core.Views
{
    public interface ICompletingWizardPage
    {
        bool IsCompletelyConfigured();
    }
}
