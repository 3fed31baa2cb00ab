/*
 * Offers entry points that start auto declaration either from an editor view or from a piece of
 * text belonging to an object. InvokeSafe parses the text for unknown identifiers and shows one
 * dialog per identifier, parsing again after each accepted declaration. The editor entry points
 * find the expression at the cursor and hand it to InvokeSafe. When that yields nothing and a
 * command started the call, they fall back to the identifier under the selection or to a blank
 * dialog, and they always restore the editor selection. AutoNameServiceProvider returns a
 * configured name service or the built-in AutoNameService, which proposes names of the form
 * BoxType_N using the lowest free N.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.AutoDeclare
{
    /// <summary>
    /// Provider implementation of the auto declare service interfaces
    /// </summary>
    [Core.Components.TypeGuidAttribute("{6E2568C1-9E75-4f9e-891B-A13CEE274F51}")]
    public class AutoDeclareService : IAutoDeclareService4, IAutoDeclareService3, IAutoDeclareService2, IAutoDeclareService
    {
        /// <summary>
        /// Same path as Invoke2, but the accepted declarations are dropped.
        /// </summary>
        public void Invoke(PELTELOR.ElreVia.Core.Views.IEditorView editorView, long nPosition, int nLength, bool bInvokedByCommand, string stPreselectedType)
        {
            InvokeAndReturn(editorView, nPosition, nLength, bInvokedByCommand, stPreselectedType, null);
        }

        /// <summary>
        /// The service keeps no state, so there is nothing to set up.
        /// </summary>
        public void Initialize(bool firstCall)
        {
        }

        /// <summary>
        /// Passing no preselected variable means every unknown identifier in stContent is offered.
        /// </summary>
        public void Invoke(int nProjectHandle, Guid objectGuid, string stContent, bool bInvokedByCommand, string stPreselectedType)
        {
            Invoke(nProjectHandle, objectGuid, stContent, bInvokedByCommand, stPreselectedType, (string)null);
        }

        /// <summary>
        /// auto declares a selection in an expression editor
        /// </summary>
        /// <param name="editorView"></param>
        /// <param name="nPosition"></param>
        /// <param name="nLength"></param>
        /// <param name="bInvokedByCommand"></param>
        /// <param name="stPreselectedType"></param>
        /// <param name="stPreselectedVariable"></param>
        public void Invoke(IEditorView editorView, long nPosition, int nLength, bool bInvokedByCommand, string stPreselectedType, string stPreselectedVariable)
        {
            InvokeAndReturn(editorView, nPosition, nLength, bInvokedByCommand, stPreselectedType, stPreselectedVariable);
        }


        /// <summary>
        /// Returns false when there is nothing to declare or when anything throws, and adResults is
        /// then null. It returns true otherwise, even when the user cancelled every dialog, in
        /// which case adResults is also null.
        /// </summary>
        private bool InvokeSafe(int nProjectHandle, System.Guid objectGuid, string stContent, string stPreselectedType, string stPreselectedVariable, out IAutoDeclare[] adResults)
		{
			try
			{
				System.Guid applicationGuid = System.Guid.Empty;
                adResults = null;
				string stActionName;
				string stPOUName;
                LList<IAutoDeclare> lResults = null;
				Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
                Core.LanguageModel.IDeclarationInfo[] varInfos;

				IAutoDeclareInformationProvider autoDeclareInformationProvider = null;
				// Objects that implement IAutoDeclareInformationProvider supply their own context.
				// A missing context, an empty application GUID or an empty POU name ends the run
				// with false, and a null action name is treated as empty.
				if (typeof(IAutoDeclareInformationProvider).IsAssignableFrom(stub.ObjectType))
				{
					// auto declare-information provider
					autoDeclareInformationProvider = Core.SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid).Object as IAutoDeclareInformationProvider; 
					IAutoDeclareContext autoDeclareContext = autoDeclareInformationProvider.GetAutoDeclareContext();
					if (autoDeclareContext == null || autoDeclareContext.ApplicationGuid == System.Guid.Empty || autoDeclareContext.PouName == null || autoDeclareContext.PouName == string.Empty)
					{
						return false;
					}

					// initialize the properties
					applicationGuid = autoDeclareContext.ApplicationGuid;
					stPOUName = autoDeclareContext.PouName;
					if (autoDeclareContext.ActionName == null)
					{
						stActionName = string.Empty;
					}
					else
					{
						stActionName = autoDeclareContext.ActionName;
					}
				}
				else
				{
					// determine the parent application or plc logic of the selected object
					applicationGuid = Common.GetAncestorApplicationGuid(stub);
					if (applicationGuid == System.Guid.Empty)
					{
						applicationGuid = Common.GetAncestorPlcLogicGuid(stub);
					}

					// special only for pou-text-objects
					if (
						typeof(MethodObject.IPOUMethodObject).IsAssignableFrom(stub.ObjectType)
						||
						typeof(ActionObject.IActionObject).IsAssignableFrom(stub.ObjectType)
						||
						typeof(TransitionObject.ITransitionObject).IsAssignableFrom(stub.ObjectType)
						||
						typeof(PropertyObject.IPropertyAccessorObject).IsAssignableFrom(stub.ObjectType)
					)
					{
						// an action or transition var
						stActionName = stub.Name;
						stPOUName = Common.GetAncestorPOUName(stub);
					}
					else
					{
						// a pou or application var
						stActionName = string.Empty;
						stPOUName = stub.Name;
					}
				}

				// find out the undefined names
				Core.LanguageModel.IPreCompileContext precompilecontext = Core.SystemInstances.LanguageModelMgr.GetPrecompileContext(applicationGuid);
                // Without a precompile context nothing can be parsed, and the run ends with false.
                varInfos = precompilecontext != null ? precompilecontext.ParseForUnknownIdentifiers(stContent, stPOUName, stActionName) : null;
                if (varInfos == null || varInfos.Length == 0)
				{
					// nothing todo -> bye
					return false;
				}

				// run AutoDeclare for all unknown identifiers
				System.Collections.Hashtable variableNamesCommited = new System.Collections.Hashtable();
				// Each pass offers at most one unhandled identifier and then starts over.
				// bLoopCounter stays true only when a pass finds nothing new, which ends the loop.
				// For "a := b + c;" with all three names unknown: a is offered and accepted, and
				// the reparse gives [b, c]; b is offered and cancelled, so the list is unchanged;
				// c is offered next; and the following pass finds nothing left and exits.
				while (varInfos != null && varInfos.Length > 0)
				{
					// make sure that we didn't run into a loop
					bool bLoopCounter = true;

					foreach (Core.LanguageModel.IDeclarationInfo varInfo in varInfos)
					{
						// do we need to process it or is it blocked ?
						if (stPreselectedVariable != null && !string.Equals(varInfo.Name, stPreselectedVariable, StringComparison.OrdinalIgnoreCase))
						{
							variableNamesCommited[varInfo.Name] = varInfo;
						}
						else if (variableNamesCommited[varInfo.Name] == null)
						{
							// no, looks good, init the autodeclare object with some default props
							bLoopCounter = false;
							IAutoDeclare2 ad = null;
							if (autoDeclareInformationProvider != null)
							{
                                // If the provider returns null, the whole run ends with false, and
                                // declarations accepted earlier are not returned.
                                ad = autoDeclareInformationProvider.GetAutoDeclareInformation(varInfo, stPreselectedType);
                                if (ad == null)
                                {
                                    return false;
                                }
                            }
							else
							{
                                ad = new AutoDeclare(stub, varInfo, stPreselectedType);
							}
                            // ok, dlg time
							DialogResult dlgResult;
							using (AutoDeclareDialog autoDeclareDialog = new AutoDeclareDialog())
							{
                                autoDeclareDialog.Initialize(ad);
                                dlgResult = autoDeclareDialog.ShowDialog(Core.SystemInstances.FrameForm);
							}
                            // Only an accepted dialog triggers a new parse and records the result.
                            // A cancelled name is marked as handled, so the same list continues to
                            // the next name.
                            if (dlgResult == DialogResult.OK)
							{
                                // sth was committed -> need to reparse
								varInfos = precompilecontext.ParseForUnknownIdentifiers(stContent, stPOUName, stActionName);
                                if (lResults == null)
                                {
                                    lResults = new LList<IAutoDeclare>();
                                }
                                lResults.Add(ad);
                            }
                            variableNamesCommited[varInfo.Name] = varInfo;
							// re-evaluate from the very beginning
							break;
						}
					}


					if (bLoopCounter)
					{
						break;
					}
				}

				// finish autodeclare
                if (lResults != null)
                {
                    adResults = lResults.ToArray();
                }
				return true;
			}
			catch
			{
                adResults = null;
				return false;
			}
		}

        /// <summary>
        /// Rejects a null view. It saves all editors, reads the edited object and finds the
        /// expression at the cursor. Any exception is swallowed, and the finally block puts the old
        /// selection back.
        /// </summary>
        private IAutoDeclare[] InvokeAndReturn(IEditorView editorView, long nPosition, int nLength, bool bInvokedByCommand, string stPreselectedType, string stPreselectedVariable)
        {
            if (editorView == null)
            {
                throw new ArgumentNullException("editorView");
            }

            #region restore selection at exit
            long oldPosition = -1;
            int oldLength = 0;
            #endregion restore selection at exit

            IAutoDeclare adResult = null;
            IAutoDeclare[] autoDeclareResults = null;
            DialogResult result = DialogResult.Cancel;

            try
            {
                #region get text&save current selection
                editorView.GetSelection(out oldPosition, out oldLength);
                Core.SystemInstances.Engine.EditorManager.SaveAllEditors(true);
                Core.Objects.IMetaObject metaObj = editorView.Editor.GetObjectToRead();
                Debug.Assert(metaObj != null);
                Core.Objects.IObject obj = metaObj.Object;
                Debug.Assert(obj != null);
                Core.LanguageModel.IPreCompileContext pccTmp = null;
                // Looks up the expression at nPosition with length 0. pccTmp receives the
                // precompile context that the lookup used.
                Core.LanguageModel.IExprement expr = Core.SystemInstances.LanguageModelMgr.FindExpressionAtSourcePosition(new MySourcePosition(metaObj.ProjectHandle, metaObj.ObjectGuid, nPosition, 0), Core.LanguageModel.WhatToFind.EXPRESSION, ref pccTmp);
                #endregion

                // Labels and jump statements are not auto declared, and neither is anything when
                // no expression or context is found. In those cases only a command-started call
                // goes on, to the blank dialog below.
                if (expr != null && pccTmp != null && !(expr is Core.LanguageModel.ILabelStatement) && !(expr is Core.LanguageModel.IJumpStatement))
                {

                    string stContent = expr.ToString();
                    // When InvokeSafe finds no unknown identifiers and a command started the call,
                    // the identifier under the selection is looked up so that its existing
                    // declaration can be edited.
                    if (!InvokeSafe(metaObj.ProjectHandle, metaObj.ObjectGuid, stContent, stPreselectedType, stPreselectedVariable, out autoDeclareResults))
                    {
                        if (bInvokedByCommand)
                        {
                            // A negative length marks a selection that runs backwards from
                            // nPosition. The column is moved left by the length within the same
                            // line; for example, column 10 with length -4 becomes column 6 with
                            // length 4.
                            if (nLength < 0)
                            {
                                // backwards
                                // set nPosition to the desired position
                                nLength = -nLength;
                                long ln;
                                short col;
                                PositionHelper.SplitPosition(nPosition, out ln, out col);
                                col = (short)(col - nLength);
                                nPosition = PositionHelper.CombinePosition(ln, col);
                            }
                            try
                            {
                                MySourcePosition msp = new MySourcePosition(metaObj.ProjectHandle, metaObj.ObjectGuid, nPosition, (short)nLength);
                                expr = Core.SystemInstances.LanguageModelMgr.FindExpressionAtSourcePosition(msp, Core.LanguageModel.WhatToFind.IDENTIFIER, ref pccTmp);
                                // When no identifier expression is found, the raw text at the
                                // selection is read from the object instead.
                                string stIdentifier = (expr != null) ? expr.ToString() : obj.GetContentString(ref nPosition, ref nLength, true);
                                if (string.IsNullOrEmpty(stIdentifier))
                                {
                                    string stMsg = Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NothingToAutoDeclare");
                                    Core.SystemInstances.Engine.MessageService.Information(stMsg);
                                    return null;
                                }
                                Core.LanguageModel.IIdentifierInfo[] variableInfos = pccTmp != null ? pccTmp.GetIdentifierInfo(metaObj.ObjectGuid, stIdentifier) : null;
                                if (variableInfos == null || variableInfos.Length == 0)
                                {
                                    string stMsg = Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NothingToAutoDeclare");
                                    Core.SystemInstances.Engine.MessageService.Information(stMsg);
                                    return null;
                                }
                                // Only the first identifier info is used. The GUID passed on
                                // defaults to the edited object, and is replaced by the
                                // signature's ObjectGuid when that object exists, or else by its
                                // MessageGuid. AutoDeclare treats this GUID as the holder of the
                                // existing declaration.
                                Guid applicationGuidForType = metaObj.ObjectGuid;
                                if (variableInfos[0].Signature != null)
                                {
                                    if (Core.SystemInstances.ObjectMgr.ExistsObject(metaObj.ProjectHandle, variableInfos[0].Signature.ObjectGuid))
                                    {
                                        applicationGuidForType = variableInfos[0].Signature.ObjectGuid;
                                    }
                                    else if (Core.SystemInstances.ObjectMgr.ExistsObject(metaObj.ProjectHandle, variableInfos[0].Signature.MessageGuid))
                                    {
                                        applicationGuidForType = variableInfos[0].Signature.MessageGuid;
                                    }
                                }
                                Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(metaObj.ProjectHandle, metaObj.ObjectGuid);
                                adResult = new AutoDeclare(stub, variableInfos[0], applicationGuidForType);

                                using (AutoDeclareDialog autoDeclareDialog = new AutoDeclareDialog())
                                {
                                    autoDeclareDialog.Initialize((object)adResult as AutoDeclare);
                                    result = autoDeclareDialog.ShowDialog(Core.SystemInstances.FrameForm);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else if (bInvokedByCommand)
                {
                    // if invoked by command there is the possibility to
                    // use the AutoDeclareDialog as the main dialog for declaration
                    Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(metaObj.ProjectHandle, metaObj.ObjectGuid);
                    // A blank declaration is set up for the edited object, so the dialog can still
                    // be used for a manual declaration.
                    adResult = new AutoDeclare(stub);
                    using (AutoDeclareDialog autoDeclareDialog = new AutoDeclareDialog())
                    {
                        autoDeclareDialog.Initialize((object)adResult as AutoDeclare);
                        result = autoDeclareDialog.ShowDialog(Core.SystemInstances.FrameForm);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Runs even after a failure. If GetSelection never ran, it selects position -1
                // with length 0.
                editorView.Select(oldPosition, oldLength);
            }
            // A result from the fallback dialog is returned only when that dialog was accepted.
            // Otherwise the result of InvokeSafe is returned, which may be null.
            if (result == DialogResult.OK && adResult != null)
            {
                return new IAutoDeclare[] { adResult };
            }
            return autoDeclareResults;
        }

        #region IAutoDeclareService
		public void Invoke(int nProjectHandle, System.Guid objectGuid, string stContent, bool bInvokedByCommand, string stPreselectedType, string stPreselectedVariable)
		{
			InvokeAndReturn(nProjectHandle, objectGuid, stContent, bInvokedByCommand, stPreselectedType, stPreselectedVariable);
		}

        /// <summary>
        /// The "NothingToAutoDeclare" message is shown only for command-started calls, and only
        /// when InvokeSafe returns false.
        /// </summary>
        private IAutoDeclare[] InvokeAndReturn(int nProjectHandle, System.Guid objectGuid, string stContent, bool bInvokedByCommand, string stPreselectedType, string stPreselectedVariable)
        {
            IAutoDeclare[] adResults = null;
			// do the work
			if (!InvokeSafe(nProjectHandle, objectGuid, stContent, stPreselectedType, stPreselectedVariable, out adResults))
			{
				if (bInvokedByCommand)
				{
					string stMsg = Core.SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "NothingToAutoDeclare");
					Core.SystemInstances.Engine.MessageService.Information(stMsg);
				}
			}
            return adResults;
		}

        /// <summary>
        /// Opens a blank dialog with a preselected type and name. Because the Type and Name setters
        /// reject null, a null argument throws, the empty catch swallows the exception, and null is
        /// returned without any dialog being shown.
        /// </summary>
        public IAutoDeclare Invoke(IEditorView editorView, string stPreselectedType, string stPreselectedVariable)
        {
            if (editorView == null)
            {
                throw new ArgumentNullException("editorView");
            }

            AutoDeclare ad = null;
            DialogResult dlgResult = DialogResult.Cancel;
            #region restore selection at exit
            long oldPosition = -1;
            int oldLength = 0;
            #endregion restore selection at exit
            try
            {
                #region get text & Save current selection
                Core.Objects.IMetaObject metaObj = editorView.Editor.GetObjectToRead();
                Debug.Assert(metaObj != null);
                editorView.GetSelection(out oldPosition, out oldLength);
                Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(metaObj.ProjectHandle, metaObj.ObjectGuid);
                #endregion
                ad = new AutoDeclare(stub);
                ad.Type = stPreselectedType;
                ad.Name = stPreselectedVariable;
                using (AutoDeclareDialog autoDeclareDialog = new AutoDeclareDialog())
                {
                    autoDeclareDialog.Initialize((object)ad as AutoDeclare);
                    dlgResult = autoDeclareDialog.ShowDialog(Core.SystemInstances.FrameForm);
                }
            }
            catch
            {
            }
            finally
            {
                // The selection read in the try block is restored on every exit path.
                editorView.Select(oldPosition, oldLength);
            }
            // The declaration is returned only when the dialog was accepted.
            if (dlgResult == DialogResult.OK)
            {
                return ad;
            }
            return null;
        }

        public IAutoDeclare[] Invoke2(IEditorView editorView, long nPosition, int nLength, bool bInvokedByCommand, string stPreselectedType, string stPreselectedVariable)
        {
            return InvokeAndReturn(editorView, nPosition, nLength, bInvokedByCommand, stPreselectedType, stPreselectedVariable);
        }

        public IAutoDeclare[] Invoke2(int nProjectHandle, System.Guid objectGuid, string stContent, bool bInvokedByCommand, string stPreselectedType, string stPreselectedVariable)
        {
            return InvokeAndReturn(nProjectHandle, objectGuid, stContent, bInvokedByCommand, stPreselectedType, stPreselectedVariable);
        }
        #endregion // 
    }

    #region AutoNameService
    /// <summary>
    /// auto name service provider
    /// </summary>
    [Core.Components.TypeGuidAttribute("{7D4E44DB-A645-453F-B444-6B8B29A12843}")]
    public class AutoNameServiceProvider : IAutoNameServiceProvider
    {
        /// <summary>
        /// get auto name service
        /// </summary>
        public IAutoNameService AutoNameSerice
        {
            get
            {
                // If a customization value names a component, an instance of it is created. When
                // the value is missing, or the instance does not implement IAutoNameService, the
                // built-in AutoNameService is used.
                IAutoNameService autoNameService = null;
                if(Core.SystemInstances.Engine is Core.IEngine3 &&
                    ((Core.IEngine3) Core.SystemInstances.Engine).OEMCustomization.HasValue("Autodeclare", "AutonameService"))
                {
                    Guid autoNameProviderGuid = (Guid)((Core.IEngine3)Core.SystemInstances.Engine).OEMCustomization.GetValue("Autodeclare", "AutonameService");
                    autoNameService = Core.Components.ComponentManager.Singleton.CreateInstance(autoNameProviderGuid) as IAutoNameService;
                }
                if (autoNameService == null)
                {
                    autoNameService = new AutoNameService();
                }
                return autoNameService;
            }
        }
    }

	/// <summary>
	/// autoname service
	/// </summary>
	public class AutoNameService : IAutoNameService
	{
		/// <summary>
		/// get name proposal for autoname feature
		/// </summary>
		/// <param name="nProjectHandle">project handle</param>
		/// <param name="objectGuid">guid of the variable declaration editor object</param>
		/// <param name="stBoxType">boxtype of the variable</param>
		/// <returns>an autoname proposal</returns>
		public string GetNameProposal(int nProjectHandle, System.Guid objectGuid, string stBoxType)
		{
			// returns a new box name in the format BoxType_xyz

			int nMaxIndex = 0;
			// The defaults give "stBoxType_0". If any step throws, the values reached so far are
			// used to build the result.
			string boxTypeName = stBoxType;
			try
			{
				// look for a vardecl with a name like vartype_%something% -> selected vardecl
				// and get the vartype
				Core.Objects.IMetaObjectStub stub = Core.SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);

				#region determine the model scope

				// determine the parent application or the plc logic
                Guid applicationGuid = Common.GetAncestorApplicationGuid(stub);
                if (applicationGuid == Guid.Empty)
                {
                    // The name scope is the application above the edited object, or else the PLC
                    // logic, just as in AutoDeclareService.
                    applicationGuid = Common.GetAncestorPlcLogicGuid(stub);
                }

				// get the precompile context
				Core.LanguageModel.IPreCompileContext pcc = Core.SystemInstances.LanguageModelMgr.GetPrecompileContext(applicationGuid);
				#endregion

                Core.LanguageModel.ISignature[] gvlList = pcc.GVLSignatures;

				// Signature of the edited object. Without it no indices are collected, and the
				// result stays "stBoxType_0".
				Core.LanguageModel.ISignature boxSignature = pcc.GetSignature(objectGuid);
				
				if (boxSignature != null)
				{
					Core.LanguageModel.ISignature signature = null;

                    // The newer manager interface is used when it is available; otherwise the
                    // older FindSignaturesByName overload is used.
                    Core.LanguageModel.ILanguageModelManager9 lagMgr9 = Core.SystemInstances.LanguageModelMgr as Core.LanguageModel.ILanguageModelManager9;
                    Core.LanguageModel.ISignature[] signatures;
                    if (lagMgr9 != null)
                    {
                        signatures = lagMgr9.FindSignaturesByName(nProjectHandle, Guid.Empty, objectGuid, stBoxType);
                    }
                    else
                    {
                        signatures = Core.SystemInstances.LanguageModelMgr.FindSignaturesByName(nProjectHandle, objectGuid, stBoxType);
                    }
					if (signatures != null && signatures.Length > 0)
					{
						signature = signatures[0];
						// For a user DUT or a GVAR signature, the signature of its parent object
						// is used instead.
						if(signature.POUType == Core.LanguageModel.Operator.UserDUT || signature.POUType == Core.LanguageModel.Operator.GVAR)
						{
							Core.LanguageModel.IPreCompileContext pccdummy;
							signature = Core.SystemInstances.LanguageModelMgr.FindSignature(signature.ParentObjectGuid, out pccdummy);
						}

						// get the box type name from the signature
						boxTypeName = signature.OrgName;

						#region search for the actual free box name
						
						// get the name list
						LList<int> indices = new LList<int>();
						// Indices are collected from the variables of the edited object and of
						// every GVL, all against the same box signature.
						RetrieveVariablesIndicesIncludingBoxName(boxSignature.All, objectGuid, pcc, signature, indices);
						if(gvlList != null)
						{
							foreach (Core.LanguageModel.ISignature signature1 in gvlList)
							{
								RetrieveVariablesIndicesIncludingBoxName(signature1.All, objectGuid, pcc, signature, indices);
							}
						}

						// After sorting in ascending order, the scan finds the smallest
						// non-negative number not in the list. For [0, 1, 3]: 0 and 1 raise
						// nMaxIndex to 2, and 3 is greater than 2, so the scan stops and the
						// result is "TON_2". Duplicates are harmless, so [0, 0, 1] gives 2.
						indices.Sort();

						// iterate all and search for the first free index
						foreach (int nCurrentIndex in indices)
						{
							if (nCurrentIndex > nMaxIndex)
							{
								break;
							}

							if (nCurrentIndex == nMaxIndex)
							{
								nMaxIndex++;
							}
						}
						#endregion search for the actual free box name
					}
				}
			}
			catch
			{
			}

			// return the actual free name
            return boxTypeName + "_" + nMaxIndex;
		}

		// collects the indices of all variables whose name starts with the box type name
		private void RetrieveVariablesIndicesIncludingBoxName(Core.LanguageModel.IVariable[] vars, Guid objectGuid, Core.LanguageModel.IPreCompileContext pcc, Core.LanguageModel.ISignature boxSignature, IList<int> indices)
		{
			// The prefix is the signature's Name, not its OrgName. For box type "TON", "Ton_12"
			// becomes "_12", then "12", and adds index 12. "TONx" and plain "TON" fail to parse
			// and add nothing.
			string stBoxType = boxSignature.Name;
			foreach(Core.LanguageModel.IVariable prop in vars)
			{
				#region get the type
                Core.LanguageModel.IIdentifierInfo[] ii = pcc.GetIdentifierInfo(objectGuid, prop.Type.ToString());
				if (ii != null && ii.Length > 0)
				{
                    Core.LanguageModel.IIdentifierInfo iiTmp = ii[0];
                    Core.LanguageModel.ISignature signature = iiTmp.Signature;
				}
				#endregion get the type

				#region parse the index
				string stCurrent = prop.Name;
				// The prefix is compared case-insensitively, and every leading underscore is
				// trimmed before the rest is parsed.
				if (stCurrent.StartsWith(stBoxType, System.StringComparison.OrdinalIgnoreCase))
				{
					stCurrent = stCurrent.Substring(stBoxType.Length);
					stCurrent = stCurrent.TrimStart('_');
					int nIndex;
					if (int.TryParse(stCurrent, out nIndex))
					{
						indices.Add(nIndex);
					}
				}
				#endregion parse the index
			}
		}
	}
	#endregion AutoNameService
}
