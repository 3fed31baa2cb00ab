// Part of the stand-in for the platform: the base of the commands that open a view (View menu): the
// command opens the view of the factory that the derived class names, in the main frame, and brings it to the front.
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Commands
{
    public abstract class AbstractViewCommand : IStandardCommand
    {
        /// <summary>The TypeGuid of the view factory whose view the command opens.</summary>
        protected abstract Guid FactoryGuid { get; }

        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract Icon SmallIcon { get; }

        public abstract Icon LargeIcon { get; }

        public abstract string[] BatchCommand { get; }

        public virtual Guid Category
        {
            get { return ViewCommandCategory.Guid; }
        }

        public virtual string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>A view opens only where there is a frame.</summary>
        public virtual bool Enabled
        {
            get { return SystemInstances.Engine.Frame != null; }
        }

        public virtual bool IsVisible(bool bContextMenu)
        {
            return !bContextMenu;
        }

        public virtual string[] CreateBatchArguments()
        {
            return new string[0];
        }

        public virtual void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            if (arguments.Length > 0)
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            if (SystemInstances.Engine.Frame == null)
                throw new BatchInteractiveException(BatchCommand);
            SystemInstances.Engine.Frame.ActiveView = SystemInstances.Engine.Frame.OpenView(FactoryGuid, null);
        }

        public virtual void AddedToUI()
        {
        }

        public virtual void RemovedFromUI()
        {
        }
    }
}
