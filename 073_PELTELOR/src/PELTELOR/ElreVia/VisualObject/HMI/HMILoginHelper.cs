/*
 * Maintains login support for an application's data server. The login support has three parts: a
 * generated Structured Text program that registers a dialog-based credentials provider, a call to
 * that program in the task named VISU_TASK, and the explicit instantiation setting of the login
 * dialog for the target visualization. The only shared state is the application stub passed to the
 * constructor; each method looks up the task configuration, visual manager or child POUs again
 * from it. ExistsLoginPrg locates the generated program by its marker property and reports whether
 * its text differs from the template. CreateLoginCode and UpdateLoginCode write that template, and
 * AddLoginCall and RemoveLoginCall edit the task. AddLoginCall looks up the program by guid, so
 * the program must already exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.STObject;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PELTELOR.ElreVia.VisualObject.HMI;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
    class HMILoginHelper
    {
        /// <summary>
        /// Base name of the generated program; CreateLoginCode appends a number when this name is
        /// already taken.
        /// </summary>
        const string ProgramPrefix = "DataserverLogin_PRG";

        /// <summary>
        /// The placeholder $$$$ is replaced by the program name both when writing the declaration
        /// and when ExistsLoginPrg compares it, so any change here makes existing programs report
        /// as modified.
        /// </summary>
        const string LoginPrgDeclPattern =
            "\r\n" +
            "PROGRAM $$$$\r\n" +
            "VAR\r\n" +
            "    udiRes : UDINT;\r\n" +
            "    bRegisterCred : BOOL := TRUE;\r\n" +
            "\r\n" +
            "    iCallCount : INT;\r\n" +
            "    visCredProv : Visu_FbDialogLoginProvider;\r\n" +
            "END_VAR\r\n";

        /// <summary>
        /// The program configures the dialog provider, counts its calls and registers the provider
        /// with g_DataServer on the first call (bRegisterCred starts TRUE) and once more when
        /// iCallCount reaches 20. Each registration result is ORed into udiRes.
        /// </summary>
        public const string LoginPrgCode =
            "\r\n" +
            "visCredProv.RetryWaitTime_Ms := 5000;\r\n" +
            "visCredProv.TrialCount := 3;\r\n" +
            "visCredProv.PasswordLabelText := 'Password:';\r\n" +
            "visCredProv.UserLabelText := 'Username:';\r\n" +
            "iCallCount := iCallCount + 1;\r\n" +
            "\r\n" +
            "visCredProv();\r\n" +
            "\r\n" +
            "IF bRegisterCred OR iCallCount = 20 THEN\r\n" +
            "\tbRegisterCred := FALSE;\r\n" +
            "\tudiRes := udiRes OR g_DataServer.SetCredentialsProvider(0, visCredProv);\r\n" +
            "END_IF\r\n";

        IMetaObjectStub _mosApplication;

        public HMILoginHelper(IMetaObjectStub mosApp)
        {
            Debug.Assert(mosApp != null, "mosApp != null");
            this._mosApplication = mosApp;
        }

        /// <summary>
        /// Sets the login dialog's explicit entry for the target visualization client to
        /// AlwaysInstantiate or NeverInstantiate. The storage and the entry are created on demand
        /// inside the modification.
        /// </summary>
        internal void SetLoginDialogActivated(bool bActivate)
        {
            IMetaObjectStub mosVisuMan = Utilities.FindAccordingVisualManagerStub(this._mosApplication.ProjectHandle, this._mosApplication.ObjectGuid);
            Debug.Assert(mosVisuMan != null, "mosVisuMan != null");
            Debug.Assert(typeof(IVisualManagerObject3).IsAssignableFrom(mosVisuMan.ObjectType), "typeof(IVisualManagerObject3).IsAssignableFrom(mosVisuMan.ObjectType)");

            IMetaObjectStub mosTargetVisu = Utilities.FindFirstChildObjectStub<ITargetVisualizationObject>(mosVisuMan.ProjectHandle, mosVisuMan.ObjectGuid);
            Debug.Assert(mosTargetVisu != null, "mosTargetVisu != null");

            HMIUtilities.HelpModification<VisualManagerObject>(mosVisuMan.ProjectHandle, mosVisuMan.ObjectGuid, delegate (VisualManagerObject vmo)
            {
                Debug.Assert(vmo != null, "vmo != null");

                IVisualObjectIdentification loginDlgIdent = this.GetLoginDlgIdent();
                if (loginDlgIdent == null)
                {
                    // Raised when no VisuDialogs project containing a login visual object is
                    // loaded.
                    throw new HMIBuildFatalException("VisuDialogs library not available");
                }

                if (vmo.VisualizationInstantiationStorage == null)
                {
                    vmo.CreateVisualizationInstantiationStorage();
                }

                IVisualizationClientInstantiationExplicitEntry entry;
                if (!vmo.VisualizationInstantiationStorage.TryGetEntry(loginDlgIdent, out entry))
                {
                    entry = vmo.VisualizationInstantiationStorage.CreateAndAddEntry(loginDlgIdent);
                }

                IVisualizationClientsReference clientRef = this.GetTargetvisuClientRef(mosVisuMan, mosTargetVisu);
                Debug.Assert(clientRef != null, "clientRef != null");

                if (bActivate)
                {
                    // Only activation turns off the client's default behaviour; deactivation
                    // leaves that flag as it is and just sets NeverInstantiate on the entry.
                    vmo.VisualizationInstantiationStorage.SetUseDefaultBehaviourForClient(clientRef, false);
                }
                entry.SetBehaviourForClient(clientRef, bActivate ? VisualizationClientInstantiationBehaviour.AlwaysInstantiate : VisualizationClientInstantiationBehaviour.NeverInstantiate);

            });
        }

        /// <summary>
        /// Read-only counterpart of SetLoginDialogActivated. It returns true only if an explicit
        /// entry exists and says AlwaysInstantiate. A missing visual manager, target visualization,
        /// storage or entry gives false, but a missing dialog library throws.
        /// </summary>
        internal bool IsLoginDialogActivated()
        {
            IMetaObjectStub mosVisuMan = Utilities.FindAccordingVisualManagerStub(
                this._mosApplication.ProjectHandle,
                this._mosApplication.ObjectGuid);
            if (mosVisuMan != null)
            {
                Debug.Assert(typeof(IVisualManagerObject3).IsAssignableFrom(mosVisuMan.ObjectType), "typeof(IVisualManagerObject3).IsAssignableFrom(mosVisuMan.ObjectType)");

                VisualManagerObject vmo = (VisualManagerObject)SystemInstances.ObjectMgr.GetObjectToRead(mosVisuMan.ProjectHandle, mosVisuMan.ObjectGuid).Object;

                IMetaObjectStub mosTargetVisu = Utilities.FindFirstChildObjectStub<ITargetVisualizationObject>(
                    mosVisuMan.ProjectHandle,
                    mosVisuMan.ObjectGuid);
                if (mosTargetVisu != null)
                {
                    IVisualObjectIdentification logindIdent = this.GetLoginDlgIdent();
                    if (logindIdent == null)
                    {
                        throw new HMIBuildFatalException("VisuDialogs library not available");
                    }

                    IVisualizationClientInstantiationExplicitEntry storedInfo;
                    if (vmo.VisualizationInstantiationStorage != null)
                    {
                        if (vmo.VisualizationInstantiationStorage.TryGetEntry(logindIdent, out storedInfo))
                        {
                            Debug.Assert(storedInfo != null, "storedInfo != null");

                            IVisualizationClientsReference clientRef = this.GetTargetvisuClientRef(mosVisuMan, mosTargetVisu);
                            Debug.Assert(clientRef != null, "clientRef != null");

                            return storedInfo.GetBehaviourForClient(clientRef) == VisualizationClientInstantiationBehaviour.AlwaysInstantiate;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the client reference whose ClientObjectGuids include the target visualization's
        /// guid, searching the clients the visual manager currently offers; having none is fatal.
        /// </summary>
        private IVisualizationClientsReference GetTargetvisuClientRef(IMetaObjectStub mosVisuMan, IMetaObjectStub mosTargetVisu)
        {
            Debug.Assert(mosVisuMan != null, "mosVisuMan != null");
            Debug.Assert(mosTargetVisu != null, "mosTargetVisu != null");

            VisualizationInstantiation vmo = new VisualizationInstantiation(mosVisuMan.ProjectHandle, mosVisuMan.ObjectGuid);

            foreach (IVisualizationClientsReference clientRef in vmo.GetCurrentlyAvailableObjects().CurrentlyAvailableClients)
            {
                foreach (Guid guidObject in clientRef.ClientObjectGuids)
                {
                    if (guidObject == mosTargetVisu.ObjectGuid)
                    {
                        return clientRef;
                    }
                }
            }
            throw new HMIBuildFatalException("IVisualizationClientsReference for targetvisu not found");
        }

        /// <summary>
        /// Picks the first project whose Id contains VISUDIALOGS in any letter case. Within it, it
        /// takes the first visual object whose name contains LOGIN, in the order GetAllObjects
        /// returns them. The result is an identification made from the project Id and that object's
        /// guid, or null if nothing matches.
        /// </summary>
        IVisualObjectIdentification GetLoginDlgIdent()
        {
            
            foreach (IProject p in SystemInstances.Engine.Projects.Projects)
            {
                if (p.Id.ToUpperInvariant().Contains("VISUDIALOGS"))
                {
                    foreach (Guid gdObj in SystemInstances.ObjectMgr.GetAllObjects(p.Handle))
                    {
                        IMetaObjectStub mosObj = SystemInstances.ObjectMgr.GetMetaObjectStub(p.Handle, gdObj);
                        if (typeof(IVisualObject).IsAssignableFrom(mosObj.ObjectType) && mosObj.Name.ToUpperInvariant().Contains("LOGIN"))
                        {
                            IVisualObjectIdentification ident = (IVisualObjectIdentification)ComponentManager.Singleton.CreateInstance(Guids.VisualObjectIdentification);
                            ident.LibraryDisplayName = p.Id;
                            ident.ObjectGuid = mosObj.ObjectGuid;
                            return ident;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Recognises the login program as the first POU child that has exactly two embedded
        /// objects and carries HMILoginPrgProperty. The first embedded object must be a text
        /// declaration and the second an ST implementation. bModified is false only when both texts
        /// equal the generated ones exactly.
        /// </summary>
        public bool ExistsLoginPrg(out bool bModified, out Guid gdObject)
        {
            foreach (Guid guid in this._mosApplication.SubObjectGuids)
            {
                IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(this._mosApplication.ProjectHandle, guid);
                if (typeof(IPOUObject).IsAssignableFrom(mosChild.ObjectType)
                    && mosChild.EmbeddedObjectTypes != null && mosChild.EmbeddedObjectTypes.Length == 2
                    && typeof(ITextVarDeclObject).IsAssignableFrom(mosChild.EmbeddedObjectTypes[0])
                    && typeof(ISTImplementationObject).IsAssignableFrom(mosChild.EmbeddedObjectTypes[1]))
                {
                    IObjectProperty propLoginPrg = mosChild.GetProperty(HMILoginPrgProperty.TypeGuid);
                    if (propLoginPrg != null)
                    {
                        IPOUObject pou = (IPOUObject)SystemInstances.ObjectMgr.GetObjectToRead(
                            mosChild.ProjectHandle,
                            guid).Object;
                        ITextVarDeclObject decl = (ITextVarDeclObject)pou.Interface;
                        ISTImplementationObject impl = (ISTImplementationObject)pou.Implementation;

                        gdObject = mosChild.ObjectGuid;
                        bModified = true;

                        if (impl.TextDocument.Text == LoginPrgCode && decl.TextDocument.Text == LoginPrgDeclPattern.Replace("$$$$", mosChild.Name))
                        {
                            bModified = false;
                        }

                        return true;
                    }
                }
            }
            // No login program: both outputs are reset so callers always get defined values.
            gdObject = Guid.Empty;
            bModified = false;
            return false;
        }

        /// <summary>
        /// Reports whether any POU in VISU_TASK has a name matching ProgramNameRegex; without that
        /// task the answer is false.
        /// </summary>
        internal bool ExistsLoginCall()
        {
            ITaskObject visuTask = this.GetVisuTask();
            if (visuTask != null)
            {
                foreach (IPouObject pou in visuTask.POUs)
                {
                    if (ProgramNameRegex.IsMatch(pou.Name))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Not anchored, so IsMatch succeeds for any name that merely contains DataserverLogin_PRG,
        /// with or without digits.
        /// </summary>
        static readonly Regex ProgramNameRegex = new Regex("DataserverLogin_PRG\\d*");

        internal void RemoveLoginCall()
        {
            ITaskObject task = this.GetVisuTask();

            Debug.Assert(task != null, "task != null");

            HMIUtilities.HelpModification<ITaskObject>(task.MetaObject.ProjectHandle, task.MetaObject.ObjectGuid, delegate(ITaskObject t)
            {
                Debug.Assert(t != null, "task != null");
                foreach (IPouObject pou in t.POUs)
                {
                    if (ProgramNameRegex.IsMatch(pou.Name))
                    {
                        t.POUs.Remove(pou);
                        // Stops after the first match, so only one login call is removed, and the
                        // POU list is not enumerated again after being changed.
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Appends a call to the program by its current name; an existing call is not checked for,
        /// so calling twice adds two entries.
        /// </summary>
        internal void AddLoginCall(Guid gdLoginPrg)
        {
            ITaskObject task = this.GetVisuTask();

            Debug.Assert(task != null, "task != null");

            IMetaObjectStub mosLoginPrg = SystemInstances.ObjectMgr.GetMetaObjectStub(this._mosApplication.ProjectHandle, gdLoginPrg);
            Debug.Assert(mosLoginPrg != null, "mosLoginPrg != null");

            HMIUtilities.HelpModification<ITaskObject>(task.MetaObject.ProjectHandle, task.MetaObject.ObjectGuid, delegate(ITaskObject t)
            {
                Debug.Assert(t != null, "task != null");
                t.POUs.Add(t.CreatePOU(mosLoginPrg.Name));
            });
        }


        internal void CreateLoginCode(Guid gdLoginPrg)
        {
            // Collects the names of the application's POU-namespace children, ignoring letter
            // case, so the chosen program name differs even in case from those names.
            Dictionary<string, object> setUsedPOUNames = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (Guid guid in this._mosApplication.SubObjectGuids)
            {
                IMetaObject mosChild = SystemInstances.ObjectMgr.GetObjectToRead(this._mosApplication.ProjectHandle, guid);
                if (mosChild.Namespace == Guids.PouNamespace)
                {
                    setUsedPOUNames.Add(mosChild.Name, null);
                }
            }

            string strLoginPrg = ProgramPrefix;
            // Example: if DataserverLogin_PRG is taken, the loop tries DataserverLogin_PRG0, then
            // DataserverLogin_PRG1, and keeps the first name not in the set.
            for (int i = 0; setUsedPOUNames.ContainsKey(strLoginPrg); ++i)
            {
                strLoginPrg = string.Format("{0}{1}", ProgramPrefix, i);
            }


            IPOUObject pou = (IPOUObject)ComponentManager.Singleton.CreateInstance(Guids.POUObject);
            Debug.Assert(pou.Interface is ITextVarDeclObject, "pou.Interface is ITextVarDeclObject");
            // The new POU gets an ST implementation, while its interface is expected to already be
            // a text declaration.
            pou.Implementation = (ISTImplementationObject)ComponentManager.Singleton.CreateInstance(Guids.STImplementation);

            this.AssignPouContent(pou, strLoginPrg);
            // The caller supplies the guid for the new object, and the same guid is used
            // afterwards for the property and for AddLoginCall.
            SystemInstances.ObjectMgr.AddObject(this._mosApplication.ProjectHandle, this._mosApplication.ObjectGuid, gdLoginPrg, pou, strLoginPrg, -1);
            HMIUtilities.HelpModification<IPOUObject>(this._mosApplication.ProjectHandle, gdLoginPrg, delegate(IPOUObject pouObj)
            {
                // This marker property is what ExistsLoginPrg looks for, so a program without it
                // is not recognised as the login program.
                pouObj.MetaObject.AddProperty(new HMILoginPrgProperty());
            });
        }

        /// <summary>
        /// Overwrites both texts of the existing program with the template under its current name,
        /// discarding any edits made to it.
        /// </summary>
        internal void UpdateLoginCode(Guid guid)
        {
            HMIUtilities.HelpModification<IPOUObject>(this._mosApplication.ProjectHandle, guid, delegate(IPOUObject pou)
            {
                Debug.Assert(pou != null, "pou != null");
                Debug.Assert(pou.MetaObject.GetProperty(HMILoginPrgProperty.TypeGuid) != null, "pou.MetaObject.GetProperty(HMILoginPrgProperty.TypeGuid) != null");

                this.AssignPouContent(pou, pou.MetaObject.Name);
            });
        }

        private void AssignPouContent(IPOUObject pou, string stName)
        {
            Debug.Assert(pou != null, "pou != null");
            Debug.Assert(stName != null, "pou != null");
            Debug.Assert(pou.Interface is ITextVarDeclObject, "pou.Interface is ITextVarDeclObject");
            Debug.Assert(pou.Implementation is ISTImplementationObject, "pou.Implementation is ISTImplementationObject");

            ITextVarDeclObject decl = (ITextVarDeclObject)pou.Interface;
            ISTImplementationObject impl = (ISTImplementationObject)pou.Implementation;

            decl.TextDocument.Text = LoginPrgDeclPattern.Replace("$$$$", stName);
            impl.TextDocument.Text = LoginPrgCode;
        }

        /// <summary>
        /// Returns the child of the application's first task configuration whose name is exactly
        /// VISU_TASK, compared case-sensitively. It returns null if either the task configuration
        /// or that task is missing.
        /// </summary>
        ITaskObject GetVisuTask()
        {
            IMetaObjectStub mosTaskConfig = Utilities.FindFirstChildObjectStub<ITaskConfigObject>(this._mosApplication.ProjectHandle, this._mosApplication.ObjectGuid);
            if (mosTaskConfig == null)
            {
                return null;
            }

            foreach (Guid guid in mosTaskConfig.SubObjectGuids)
            {
                IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(this._mosApplication.ProjectHandle, guid);
                if (mosChild.Name == "VISU_TASK")
                {
                    return (ITaskObject)SystemInstances.ObjectMgr.GetObjectToRead(this._mosApplication.ProjectHandle, guid).Object;
                }
            }
            return null;
        }
    }
}
