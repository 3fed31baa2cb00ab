/*
 * Keeps the name-to-identifier tables of recipe objects complete by reacting to object-manager and
 * engine events. The constructor subscribes at once if the object manager and engine system
 * instances exist; otherwise it waits for SystemInstanceCreated and subscribes on the first
 * notification where both are present. When the primary project switches, recipe definition and
 * recipe manager objects in the new project are checked, missing names are added and written back,
 * and failures are reported together in one error message. Added objects get the same update
 * through CommandHelper, and removing a recipe definition refreshes its parent's language model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.RecipeManObject
{
    /// <summary>
    /// Wartet auf Ereignisse des Objektmanagers und der Engine und ergänzt dabei fehlende Kennungen
    /// der Rezeptobjekte.
    /// </summary>
    [SystemInterface("PELTELOR.ElreVia.RecipeManObject.EventListener")]
    [TypeGuid("{98F4DE1E-6348-4B1B-A593-B044264B5809}")]
    internal class EventListener
    {
        #region c'tors
        /// <summary>
        /// The two subscription paths are exclusive: either this constructor attaches directly, or
        /// the deferred handler attaches once and then unsubscribes itself.
        /// </summary>
        public EventListener()
        {
            if (NeededSystemInstancesAvailable())
            {
                AttachToSystemInstances();
            }
            else
            {
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnComponentMgr_SystemInstanceCreated);
            }
        }

        /// <summary>
        /// Meldet die benötigten Ereignisse an den SystemInstances an.
        /// Einmalig aufzurufen, sobald die Verwendung der SystemInstance möglich ist.
        /// </summary>
        private void AttachToSystemInstances()
        {
            SystemInstances.ObjectMgr.ObjectRemoved += new ObjectRemovedEventHandler(OnObjectMgr_ObjectRemoved);
            SystemInstances.ObjectMgr.ObjectAdded += new ObjectEventHandler(OnObjectMgr_ObjectAdded);
            SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnEngine_PrimaryProjectSwitched);
        }

        /// <summary>
        /// Called for each new system instance; until both needed instances exist it does nothing
        /// and stays subscribed.
        /// </summary>
        void OnComponentMgr_SystemInstanceCreated(object sender, EventArgs e)
        {
            if (NeededSystemInstancesAvailable())
            {
                AttachToSystemInstances();
                // Removing with a fresh delegate works because delegates compare equal by target
                // and method, so this handler is not called again after attaching.
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(OnComponentMgr_SystemInstanceCreated);
            }
        }

        /// <summary>
        /// Both instances are needed because the handlers attached afterwards use
        /// SystemInstances.ObjectMgr and SystemInstances.Engine.
        /// </summary>
        private bool NeededSystemInstancesAvailable()
        {
            return ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName) &&
                ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName);
        }
        #endregion // c'tors

        /// <summary>
        /// Legt fehlende Kennungen in den Rezeptobjekten des neuen Projekts an.
        /// </summary>
        /// <param name="newProject">Kann null sein.</param>
        void OnEngine_PrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            // With a null new project nothing is done.
            if (newProject != null)
            {
                List<KeyValuePair<string, string>> failedObjects = new List<KeyValuePair<string, string>>();
                // Each object is first read through a read-only copy; a modifiable copy is fetched
                // only when a name is missing, so unchanged objects are not written back.
                foreach (System.Guid g in SystemInstances.ObjectMgr.GetAllObjects(newProject.Handle))
                {
                    IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(newProject.Handle, g);
                    IMetaObject moRet = null;

                    try
                    {
                        if (typeof(RecipeDefinitionObject).IsAssignableFrom(mos.ObjectType))
                        {
                            RecipeDefinitionObject recReadable = (RecipeDefinitionObject)SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object;
                            RecipeDefinitionObject recWritable = null;
                            // Both calls share recWritable by ref: the first one that finds a
                            // missing name fetches the modifiable object, and later steps reuse it
                            // instead of fetching it again.
                            CreateRecipeDefGuidIfNecessary(recReadable, "prvFillDataServerStructures", ref recWritable);
                            CreateRecipeDefGuidIfNecessary(recReadable, "NameSET", ref recWritable);
                            // Matched by prefix rather than by exact name, so any entry starting
                            // with REC_DS_PRG__ counts as present and no second one is added.
                            if (!recReadable.LanguageModelGuids.ContainsByPrefix("REC_DS_PRG__"))
                            {
                                if (recWritable == null)
                                {
                                    recWritable = (RecipeDefinitionObject)SystemInstances.ObjectMgr.GetObjectToModify(mos.ProjectHandle, mos.ObjectGuid).Object;
                                }
                                recWritable.LanguageModelGuids.AddGuid(RecipeDefinitionObject.Methods.DataServerAwarenessPrgNameWithNewGuid);
                            }
                            // moRet is set only at the end of a successful pass that changed
                            // something, so only fully updated objects are stored in the finally
                            // block.
                            if (recWritable != null)
                            {
                                moRet = recWritable.MetaObject;
                            }
                        }
                        else if (typeof(RecipeManObject).IsAssignableFrom(mos.ObjectType))
                        {
                            RecipeManObject recReadable = (RecipeManObject)SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Object;
                            RecipeManObject recWritable = null;
                            // Recipe manager objects are checked for this single fixed name.
                            if (!recReadable.LanguageModelGuids.Contains("GVL_RecipeManagement_3300"))
                            {
                                if (recWritable == null)
                                {
                                    recWritable = (RecipeManObject)SystemInstances.ObjectMgr.GetObjectToModify(mos.ProjectHandle, mos.ObjectGuid).Object;
                                }
                                recWritable.LanguageModelGuids.AddGuid("GVL_RecipeManagement_3300");
                            }
                            if (recWritable != null)
                            {
                                moRet = recWritable.MetaObject;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one object is recorded with its full name and message, and
                        // the loop continues with the next object.
                        failedObjects.Add(new KeyValuePair<string, string>(SystemInstances.ObjectMgr.GetFullName(mos.ProjectHandle, mos.ObjectGuid), ex.Message));
                    }
                    finally
                    {
                        // moRet stays null when an exception was thrown before it was assigned, so
                        // a partly modified object is not stored.
                        if (moRet != null)
                        {
                            SystemInstances.ObjectMgr.SetObject(moRet, true, null);
                        }
                    }
                }
                if (failedObjects.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(Strings.UpdateRecipeGuidsFailed);
                    sb.Append(System.Environment.NewLine);
                    sb.Append(System.Environment.NewLine);
                    for (int i = 0; i < failedObjects.Count; i++)
                    {
                        sb.Append(string.Format("• {0} ({1})", failedObjects[i].Key, failedObjects[i].Value));
                        sb.Append(System.Environment.NewLine);
                        // At most twelve entries are listed: after the one at index 11 is written,
                        // a "• <...>" marker is added and listing stops.
                        if (i > 10)
                        {
                            sb.Append("• <...>");
                            sb.Append(System.Environment.NewLine);
                            break;
                        }
                    }
                    // One error message covers all failed objects of this project switch.
                    SystemInstances.Engine.MessageService.Error(sb.ToString());
                }
            }
        }
        /// <exception cref="Exception"/>
        private void CreateRecipeDefGuidIfNecessary(RecipeDefinitionObject recDefReadable, string stMethodName, ref RecipeDefinitionObject recDefWritable)
        {
            Debug.Assert(recDefReadable != null, "recDefReadable != null");
            Debug.Assert(stMethodName != null, "stMethodName != null");
            // Fetches the modifiable object only on first need and hands it back through
            // recDefWritable; exceptions from the object manager reach the caller's catch block.
            if (!recDefReadable.LanguageModelGuids.Contains(stMethodName))
            {
                if (recDefWritable == null)
                {
                    recDefWritable = (RecipeDefinitionObject)SystemInstances.ObjectMgr.GetObjectToModify(
                        recDefReadable.MetaObject.ProjectHandle, recDefReadable.MetaObject.ObjectGuid).Object;
                }
                recDefWritable.LanguageModelGuids.AddGuid(stMethodName);
            }
        }

        /// <summary>
        /// Behandelt das Ereignis ObjectRemoved vom ObjectMgr.
        /// </summary>
        private void OnObjectMgr_ObjectRemoved(object sender, ObjectRemovedEventArgs e)
        {
            // Only recipe definitions trigger a refresh, and only if their parent object still
            // exists in the project.
            if (e.MetaObject.Object is IRecipeDefinitionObject)
            {
                if (SystemInstances.ObjectMgr.ExistsObject(e.MetaObject.ProjectHandle, e.MetaObject.ParentObjectGuid))
                {
                    // The refresh is skipped when the engine does not implement IEngine2.
                    IEngine2 eng2 = SystemInstances.Engine as IEngine2;
                    if (eng2 != null)
                    {
                        eng2.UpdateLanguageModel(e.MetaObject.ProjectHandle, e.MetaObject.ParentObjectGuid);
                    }
                }
            }
        }
        /// <summary>
        /// Behandelt das Ereignis ObjectAdded vom ObjectMgr.
        /// </summary>
        private void OnObjectMgr_ObjectAdded(object sender, ObjectEventArgs e)
        {
            IMetaObjectStub myMetaObj = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
            bool bFailed = false;
            string stObjName = string.Empty;  // vermeidet Warnung.
            string stErrMsg = string.Empty;  // vermeidet Warnung.

            // Both recipe definitions and recipe managers get missing names added; only recipe
            // managers also trigger the attempt to insert the recipe library.
            if (typeof(IRecipeDefinitionObject).IsAssignableFrom(myMetaObj.ObjectType)
                || typeof(IRecipeManObject).IsAssignableFrom(myMetaObj.ObjectType))
            {
                CommandHelper.DoUpdateGuidsIfNecessary(myMetaObj, out bFailed, out stObjName, out stErrMsg);
                if (typeof(IRecipeManObject).IsAssignableFrom(myMetaObj.ObjectType))
                {
                    Common.TryToInsertRecipeLibrary(e.ProjectHandle, e.ObjectGuid);
                }
            }
            // bFailed stays false for any other object type, because the update is not called for
            // it.
            if (bFailed)
            {
                Debug.Assert(stObjName != null);

                string stErrorMessageCommonPatter = Strings.UpdateGuidsDuringAddFailed_ErrorPattern;
                // The pattern receives the object name, the error text and the update command name
                // as arguments 0, 1 and 2.
                string stErrorMessage = string.Format(stErrorMessageCommonPatter, stObjName, stErrMsg, CommandHelper.UpdateGuidsCommandName);
                SystemInstances.Engine.MessageService.Error(stErrorMessage);
            }
        }
    }
}
