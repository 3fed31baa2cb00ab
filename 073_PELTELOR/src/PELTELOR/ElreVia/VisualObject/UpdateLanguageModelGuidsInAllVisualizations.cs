/*
 * Provides a batch command that, for each visualization object in the primary project, removes its
 * stored language model and then rebuilds its language model entries. ExecuteBatch gathers the
 * stubs through GetAllVisualizationStubs, opens each object for modification, and hands each
 * opened object back through SetObject even after a failure. Per-object failures are collected by
 * full name. After the progress operation finishes, they are reported in one error message that
 * lists at most ten entries. The command shows only outside context menus and only when a primary
 * project is loaded.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using System.Drawing;


namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// This command resets and updates the LanguageModelGuids in all visualization objects.
    /// </summary>
    [TypeGuid("{372C6DF1-9777-495F-A2B4-80C2A0F53351}")]
    public class UpdateLanguageModelGuidsInAllVisualizations : IStandardCommand
    {
        #region Methods
        public string[] CreateBatchArguments()
        {
            return new string[] { };
        }
        
        public void AddedToUI(){}
        public void RemovedFromUI() { }
        #endregion

        #region Properties
        public Guid Category
        {
            get
            {
                return new Guid("{A1E02DE2-F18A-4EA4-B2DC-56537264BC62}");
            }
        }

        public string Name
        {
            get
            {
                return "TODO: Reset and update languagemodelguids";
            }
        }

        public string Description
        {
            get { return Name; }
        }

        public string ToolTipText
        {
            get { return Description; }
        }

        public Icon SmallIcon
        {
            get { return null; }
        }

        public Icon LargeIcon
        {
            get { return null; }
        }

        public bool Enabled
        {
            get
            {
                // The context-menu case of IsVisible is always false, so this amounts to checking
                // for a primary project.
                return IsVisible(true) || IsVisible(false);
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            // The command is hidden in context menus and otherwise needs a loaded primary project.
            return !bContextMenu
                   && SystemInstances.Engine.Projects.PrimaryProject != null;
        }

        public string[] BatchCommand
        {
            get
            {
                return new string[] { "internal", "updatelmguids" };
            }
        }


        public void ExecuteBatch(string[] arguments)
        {
            IMetaObjectStub[] stubs = GetAllVisualizationStubs();

            // Maps full object names to exception messages, so one failing object does not stop
            // the loop over the others.
            Dictionary<string, string> dctErrors = new Dictionary<string, string>();
            IProgressCallback cb = SystemInstances.Engine.StartLengthyOperation();
            try
            {
                cb.NextTask("Updating Visus", stubs.Length, "Visualizations");
                foreach (IMetaObjectStub visuStub in stubs)
                {
                    cb.TaskProgress(visuStub.Name);

                    IMetaObject moModify = null;

                    // The order matters: the object is opened for modification first, then its
                    // language model is removed, then its entries are updated.
                    try
                    {
                        // 1) Get objectstorage
                        moModify = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToModify(visuStub.ProjectHandle, visuStub.ObjectGuid);
                        // 2) Cleanup
                        CodeGeneration.LanguageModelUtilities.RemoveLanguageModelOfObject(moModify.ProjectHandle, moModify.ObjectGuid);

                        // A failed cast is caught below and recorded like any other failure for
                        // this object.
                        VisualObject vc = (VisualObject)moModify.Object;
                        if (vc.LanguageModelEntries != null)
                        {
                            // 3) Update
                            vc.LanguageModelEntries.Update();
                        }
                    }
                    catch (Exception ex)
                    {
                        dctErrors.Add(PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetFullName(visuStub.ProjectHandle, visuStub.ObjectGuid), ex.Message);
                    }
                    finally
                    {
                        // Only objects that were opened are stored back. If GetObjectToModify
                        // threw, nothing is written, but a failed removal or update still leads to
                        // SetObject.
                        if (moModify != null)
                        {
                            PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.SetObject(moModify, true, null);
                        }
                    }
                }
            }
            finally
            {
                // Finish runs even when NextTask or the loop itself throws outside the per-object
                // try.
                cb.Finish();
            }

            if (dctErrors.Count > 0)
            {
                StringBuilder sbError = new StringBuilder();
                sbError.AppendLine("The following errors occured:");
                sbError.Append(Environment.NewLine);
                int iCheck = 0;
                foreach (KeyValuePair<string, string> kvpError in dctErrors)
                {
                    string sMessage = kvpError.Value;
                    // Long messages keep their first 120 characters plus " <...>". For example, a
                    // 200-character message becomes 126 characters.
                    if (sMessage.Length > 120)
                    {
                        sMessage = sMessage.Substring(0, 120) + " <...>";
                    }

                    // Only "\r\n" pairs are replaced, after truncation, so each message stays on
                    // one line under its object name.
                    sMessage = sMessage.Replace("\r\n", " ");
                    sbError.AppendLine(string.Format("• {0}:{1}\t{2}", kvpError.Key, Environment.NewLine, sMessage));
                    iCheck++;
                    // Once ten entries are written, the list ends with a "<...>" line and the
                    // remaining errors are not shown.
                    if (iCheck == 10)
                    {
                        sbError.Append("<...>");
                        sbError.Append(Environment.NewLine);
                        break;
                    }
                }
                sbError.Append(Environment.NewLine);
                SystemInstances.Engine.MessageService.Error(sbError.ToString());
            }
        }


        private IMetaObjectStub[] GetAllVisualizationStubs()
        {
            int iProjectHandle = PELTELOR.ElreVia.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
            // This reads the primary project's handle, so a primary project must be loaded when it
            // is called.
            Guid[] guidObjects = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetAllObjects(iProjectHandle);

            List<IMetaObjectStub> lPouVisualizations = new List<IMetaObjectStub>();
            foreach (Guid guidObject in guidObjects)
            {
                IMetaObjectStub moStub = SystemInstances.ObjectMgr.GetMetaObjectStub(iProjectHandle, guidObject);

                // IsAssignableFrom keeps VisualObject and its subclasses, which matches the cast
                // in ExecuteBatch.
                if (typeof(VisualObject).IsAssignableFrom(moStub.ObjectType))
                {
                    lPouVisualizations.Add(moStub);
                }
            }
            return lPouVisualizations.ToArray();
        }
        #endregion
    }
}
