// Part of the stand-in for the platform: a control (a wizard page) that checks its input before its
// dialog closes with OK.
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Core.Views
{
    public interface IValidateableControl
    {
        /// <summary>False with a message and the control to focus where the input is wrong.</summary>
        bool Validate(ref string stMessage, ref Control failedControl);
    }
}
