/*
 * Shows a 70 px button labelled from the "Configure" resource key. Pressing it runs a standard
 * command, identified by a fixed GUID, through the engine's command manager while the main window
 * shows a wait cursor. Accepting the edit returns a fixed marker string instead of the node value.
 * The factory creates a new instance for each renderer or editor request.
 */
#region Usings

using System;
using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.ObjectCommands;

using PELTELOR.ElreVia.VisualElemRepository;

#endregion

namespace PELTELOR.ElreVia.VisualElem.RendererEditor
{
    #region FrameReferenceRendererEditor

    internal class FrameReferenceRendererEditor : ButtonRendererEditorBase
    {
        #region ctor

        internal FrameReferenceRendererEditor()
            : base(70, "Configure", new Executor())
        {
        }

        #endregion

        #region overrides

        /// <summary>
        /// Expects the private Executor supplied by the constructor; any other executer fails the
        /// debug assertion and then throws on the null reference.
        /// </summary>
        protected override void Execute(IButtonActionExecuterBase executer)
        {
            Executor myExec = executer as Executor;

            Debug.Assert(myExec != null, "myExec != null");

            myExec.Execute();
        }

        /// <summary>
        /// Returns the same fixed string whatever the node or control holds.
        /// </summary>
        public override object AcceptEdit(IPropertyViewNodeDescription nodeDescription, Control control)
        {
            return "UGLYHACK_RaisePropertiesChanged_{6490893A-F058-4F9C-93A6-179A743A27E5}";
        }

        #endregion

        private class Executor : IButtonActionExecuterSimple
        {
            #region IButtonActionExecuterSimple Member

            public void Execute()
            {
                // The finally block restores the default cursor even if the command throws.
                try
                {
                    SystemInstances.FrameForm.Cursor = Cursors.WaitCursor;

                    ICommandManager2 cm2 = SystemInstances.Engine.CommandManager as ICommandManager2;

                    // The command is skipped silently when the command manager does not implement
                    // ICommandManager2.
                    if (cm2 != null)
                        cm2.ExecuteStandardCommand(new Guid("{0042D1D1-EF6F-42F2-840D-BAF6BD55545F}"), false);
                }
                finally
                {
                    SystemInstances.FrameForm.Cursor = Cursors.Default;
                }
            }

            #endregion
        }
    }

    #endregion

    #region FrameReferenceRendererEditorFactory

    //we need a factory because of new multiple Visualization managers 
    //part of the data is a generic component and we can't have singletons for such things.
    internal class FrameReferenceRendererEditorFactory : IPropertyViewRendererFactory, IPropertyViewEditorFactory
    {
        #region IPropertyViewEditorFactory Member

        /// <summary>
        /// Each call returns a new instance, so no editor state is shared between callers.
        /// </summary>
        public IPropertyViewEditor CreatePropertyViewEditor(Guid guid)
        {
            return new FrameReferenceRendererEditor();
        }

        #endregion

        #region IPropertyViewRendererFactory Member

        public IPropertyViewRenderer CreatePropertyViewRenderer(Guid guid)
        {
            return new FrameReferenceRendererEditor();
        }       

        #endregion
    }

    #endregion
}
