using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>The message category of the FDT log (messages of the frame and its DTMs in the message view).</summary>
    [TypeGuid("{6A1B2E6C-3F0A-4C55-9F6E-145D7A000010}")]
    public class FdtMessageCategory : IMessageCategory
    {
        private static FdtMessageCategory s_instance;

        public static FdtMessageCategory Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new FdtMessageCategory();
                return s_instance;
            }
        }

        public string Text
        {
            get { return "FDT"; }
        }
    }
}
