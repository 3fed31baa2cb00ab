// Part of the stand-in for the platform: the interface IStyleContentControl of the visualization styles (part 121 implements it,
// 114 and 122 use it; no part defines it), as far as the parts use it.
using System;

namespace PELTELOR.ElreVia.VisualStyles
{
    public interface IStyleContentControl
    {
        /// <summary>Shows the model (null: none).</summary>
        void SetModel(IStyleContentModel model);

        System.Windows.Forms.Control Control { get; }

        bool CanExecuteStandardCommand(Guid commandGuid);

        void ExecuteStandardCommand(Guid commandGuid);
    }
}
