using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.ApplicationObject
{
   public partial class ApplicationObject
   {
      /// <summary>
      /// Attaches the static handlers of the class to the object manager, the language model
      /// manager and the online manager once, when the class is first used.
      /// </summary>
      static ApplicationObject()
      {
         IObjectManager objectMgr = SystemInstances.ObjectMgr;
         if (objectMgr != null)
         {
            objectMgr.ObjectAdded += new ObjectEventHandler(OnObjectAdded);
            objectMgr.ObjectRemoved += new ObjectRemovedEventHandler(OnObjectRemoved);
            objectMgr.ObjectRenaming += new ObjectRenamingEventHandler(OnObjectRenaming);
            objectMgr.ProjectClosing += new ProjectClosingEventHandler(ObjectMgr_ProjectClosing);
         }
         if (SystemInstances.LanguageModelMgr != null)
            SystemInstances.LanguageModelMgr.BeforeCompile += new CompileEventHandler(OnBeforeCompile);
         IOnlineManager2 onlineMgr = SystemInstances.OnlineMgr as IOnlineManager2;
         if (onlineMgr != null)
            onlineMgr.AfterApplicationDownload += new AfterApplicationDownloadEventHandler(ApplicationObject_AfterApplicationDownload);
      }

      /// <summary>
      /// After a download of this application its boot application is up to date when the
      /// download created it.
      /// </summary>
      private void AfterApplicationDownload(OnlineEventArgs e)
      {
         if (e.GuidObject == ApplicationGuid)
            _bBootProjectUpToDate = BootApplicationSettings.CreateBootApplicationOnDownload;
      }
   }
}
