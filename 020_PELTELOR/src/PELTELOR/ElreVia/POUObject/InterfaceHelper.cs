/*
 * Fills a function block with the methods and properties that its implemented interfaces declare
 * but it lacks. It reads signatures from the language model's precompile contexts and adds new
 * child objects through the object manager. The entry point finds the context of the block's
 * application or PLC logic parent. A recursive walk then visits the block's own interface list and
 * its EXTENDS chain, and for each interface its base and extended interfaces. A null
 * implementation factory turns the whole walk into a query: it returns true as soon as anything
 * could be added and creates nothing. Two dictionaries passed down the recursion stop cycles among
 * base blocks and among interfaces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.PlcLogicObject;

namespace PELTELOR.ElreVia.POUObject
{
    /// <summary>
    /// Stateless helper: every member is static, and the only fields are component type
    /// identifiers.
    /// </summary>
    internal static class InterfaceHelper
    {
        /// <summary>
        /// Component type passed to ComponentManager.CreateInstance to create each new method
        /// object.
        /// </summary>
        private static Guid GUID_METHOD = new Guid("{F8A58466-D7F6-439f-BBB8-D4600E41D099}");
        private static Guid GUID_ST_IMPLEMENTATION = new Guid("{3B83B776-FB25-43b8-99F2-3C507C9143FC}");
        /// <summary>
        /// Component type used to create each property object.
        /// </summary>
        private static Guid GUID_PROPOBJECT = new Guid("{5a3b8626-d3e9-4f37-98b5-66420063d91e}");
        /// <summary>
        /// Component type used to create both the Get and the Set accessor of a property.
        /// </summary>
        private static Guid GUID_PROPACCESSOR = new Guid("{792f2eb6-721e-4e64-ba20-bc98351056db}");

        /// <summary>
        /// Ergänzt die fehlenden Methoden und Properties der implementierten Interfaces in mosPOUToComplete.
        /// </summary>
        /// <param name="signNew">Signatur des Objekts, für der mosPOUToComplete geprüft wird (kann auch null sein).</param>
        internal static bool CompleteInterfaceMethods(ISignature2 signNew, IImplementationObjectFactory implfactory, IMetaObjectStub mosPOUToComplete)
        {
            // Only the POU stub is required. A null signature is looked up from the context, and a
            // null factory means the call only checks whether completion is possible.
            if (mosPOUToComplete == null)
            {
                throw new ArgumentNullException("mosPOUToComplete");
            }

            // The context for Guid.Empty is used unless the direct parent is an application or a
            // PLC logic object; any other parent, or none, falls back to it.
            Guid gAppGuid = Guid.Empty;
            if (mosPOUToComplete.ParentObjectGuid != Guid.Empty)
            {
                IMetaObjectStub mosParent = SystemInstances.ObjectMgr.GetMetaObjectStub(
                    mosPOUToComplete.ProjectHandle,
                    mosPOUToComplete.ParentObjectGuid);
                Debug.Assert(mosParent != null);
                if (typeof(IApplicationObject).IsAssignableFrom(mosParent.ObjectType))
                {
                    gAppGuid = mosParent.ObjectGuid;
                }
                else if (typeof(IPlcLogicObject).IsAssignableFrom(mosParent.ObjectType))
                {
                    gAppGuid = mosParent.ObjectGuid;
                }
            }
            // Without a precompile context nothing can be resolved, so the call reports that
            // nothing was completed.
            IPreCompileContext comcon = SystemInstances.LanguageModelMgr.GetPrecompileContext(gAppGuid);
            if (comcon == null)
            {
                return false;
            }

            if (signNew == null)
            {
                // The stored signature must also be an ISignature2, because the walk reads its
                // interface and base expressions; otherwise the result is false.
                signNew = comcon.GetSignature(mosPOUToComplete.ObjectGuid) as ISignature2;
                if (signNew == null)
                {
                    return false;
                }
            }

            // The block is passed both as the signature being walked and as the original, so at
            // the top level existing members are compared against the same signature.
            return CompleteFBInterfaceMethods(signNew, comcon, signNew, comcon, implfactory, mosPOUToComplete);
        }

        /// <summary>
        /// Starts the walk with an empty set of visited base blocks.
        /// </summary>
        private static bool CompleteFBInterfaceMethods(ISignature2 sign, IPreCompileContext comcon,
            ISignature signOrg, IPreCompileContext comconOrg,
            IImplementationObjectFactory implfactory, IMetaObjectStub mosPOUToComplete)
        {
            // rekursiven aufruf checken (sonst gibt es ggf. eine Endlosschleife, zB. bei EXTENDS I_LiftController)
            return CompleteFBInterfaceMethods(new Dictionary<ISignature, object>(), sign, comcon, signOrg, comconOrg, implfactory, mosPOUToComplete);
        }
        /// <summary>
        /// Walks one block of the inheritance chain: first every interface it lists, then its base
        /// block. The base becomes sign in the recursion, while signOrg and the target stub stay
        /// the original. Returns true if any interface on this level or a level above yielded
        /// something to add.
        /// </summary>
        private static bool CompleteFBInterfaceMethods(Dictionary<ISignature, object> htRecursionCheckBaseSignature, 
            ISignature2 sign, IPreCompileContext comcon,
            ISignature signOrg, IPreCompileContext comconOrg,
            IImplementationObjectFactory implfactory, IMetaObjectStub mosPOUToComplete)
        {
            bool cancomplete = false;
            // Visited interfaces for this level only. It is shared by all interface expressions of
            // this block, so an interface reached twice through them is processed once, but each
            // base level starts afresh.
            Dictionary<ISignature, object> htLocalList = new Dictionary<ISignature, object>();

            IExpression[] expTargetInterfaces = sign.InterfaceExpressions;
            // Add throws on a repeated key; the ContainsKey test before the recursive call keeps a
            // block from being entered twice, which stops EXTENDS cycles.
            htRecursionCheckBaseSignature.Add(sign, sign);

            foreach (IExpression targetinterface in expTargetInterfaces)
            {
                // Putting cancomplete on the right of || ensures every interface is still visited
                // after an earlier one returned true.
                cancomplete = CompleteInterfaceMethods(targetinterface, sign, comcon, signOrg, comconOrg, implfactory, mosPOUToComplete, htLocalList) || cancomplete;
                // In query mode one positive answer is enough, so the remaining interfaces and the
                // base chain are skipped.
                if (implfactory == null)
                {
                    // kommando zurück
                    if (cancomplete) return cancomplete;
                }
            }

            IExpression expBase = sign.BaseExpression;
            if (expBase != null)
            {
                // The base expression is resolved in the current block's context; a base that
                // cannot be found, or is not an ISignature2, ends the walk.
                ISignature2 signFoundBase = FindInterfaceSignature(expBase, comcon) as ISignature2;
                if (signFoundBase != null)
                {
                    // A base already visited ends the chain here, returning what this level found.
                    if (htRecursionCheckBaseSignature.ContainsKey(signFoundBase)) return cancomplete;

                    // compile context holen, welches zu signFoundBase gehört
                    IPreCompileContext comconThisLib = comcon;
                    // A base from a library is completed against that library's context. The path
                    // compare is case-sensitive and the loop does not break, so the last matching
                    // context wins; with no match the current context is kept.
                    if (signFoundBase.LibraryPath != String.Empty)
                    {
                        IPreCompileContext[] comconsLibs = SystemInstances.LanguageModelMgr.LibraryContexts;
                        foreach (IPreCompileContext comconLib in comconsLibs)
                        {
                            if (comconLib.LibraryPath == signFoundBase.LibraryPath)
                            {
                                comconThisLib = comconLib;
                            }
                        }
                    }

                    // The visited set is passed on, so the whole chain shares it.
                    cancomplete = CompleteFBInterfaceMethods(htRecursionCheckBaseSignature, signFoundBase, comconThisLib, signOrg, comconOrg, implfactory, mosPOUToComplete) || cancomplete;
                }
            }

            return cancomplete;
        }

        /// <summary>
        /// Resolves an interface expression in the given context and completes its members. An
        /// unresolved expression, or any exception thrown during completion, gives false.
        /// </summary>
        private static bool CompleteInterfaceMethods(IExpression exp, ISignature sign,
            IPreCompileContext comcon,
            ISignature signOrg, IPreCompileContext comconOrg,
            IImplementationObjectFactory implfactory, IMetaObjectStub mosPOUToComplete, Dictionary<ISignature, object> htRecursionCheck)
        {
            ISignature signBase = FindInterfaceSignature(exp, comcon);
            if (signBase != null)
            {
                try { return CompleteInterfaceMethods(signBase, sign, comcon as IPreCompileContext3, signOrg, comconOrg, implfactory, mosPOUToComplete, htRecursionCheck); }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Completes one interface: first its base and extended interfaces recursively, then the
        /// properties and methods it declares that neither signMy nor signOrg has yet. signMy is
        /// the block level currently walked and signOrg the block being completed; new objects
        /// always go under mosPOUToComplete.
        /// </summary>
        private static bool CompleteInterfaceMethods(ISignature signInterface, ISignature signMy,
            IPreCompileContext3 precomMy,
            ISignature signOrg, IPreCompileContext precomOrg,
            IImplementationObjectFactory implfactory, IMetaObjectStub mosPOUToComplete, Dictionary<ISignature, object> htRecursionCheck)
        {
            // Marking the interface before recursing means an interface reached again on the same
            // level, through a diamond or a cycle, is handled once; the second visit returns
            // false.
            if (htRecursionCheck.ContainsKey(signInterface))
            {
                // Hier ist Feierabend (RecursionCheck)
                return false;
            }
            htRecursionCheck.Add(signInterface, null);

            bool cancomplete = false;
            if (signInterface == null)
            {
                return cancomplete;
            }
            // Expressions that resolve to something other than an interface, such as a function
            // block, contribute nothing.
            if (signInterface.POUType != Operator.Interface)
            {
                return cancomplete;
            }

            // Acts as a gate: an interface whose library path matches no loaded project Id is
            // skipped. An empty or null path maps to the primary project.
            int iProjectHandle = InterfaceHelper.GetProjectHandleById(signInterface.LibraryPath);
            if (iProjectHandle == -1)
            {
                return cancomplete;
            }

            // signatur in Libs suchen
            IPreCompileContext precomInterface = precomMy;
            // Picks the context in which the interface's own members are read. A library path
            // selects the library context with that path, ignoring case; the last match wins, and
            // without a match the block's context is used.
            if (signInterface.LibraryPath != String.Empty)
            {
                IPreCompileContext[] precomlibs = SystemInstances.LanguageModelMgr.LibraryContexts;
                foreach (IPreCompileContext precomLib in precomlibs)
                {
                    if (precomLib.LibraryPath.ToUpperInvariant() == signInterface.LibraryPath.ToUpperInvariant())
                    {
                        precomInterface = precomLib;
                    }
                }
            }
            else if (precomMy.ApplicationGuid != Guid.Empty)
            {
                //#5115 the interface is not local, but might be a project or system interface 
                //      (then precomInterface property would be not set, if the interface is continued by a FB in an application)
                ILanguageModelManager6 lm6 = SystemInstances.LanguageModelMgr as ILanguageModelManager6;
                // A local interface seen from an application may live in this application, in a
                // parent application or in the system context; each is searched by name in that
                // order.
                precomInterface = null;

                ISignature sign = precomMy.GetSignature(signInterface.Name);
                if (sign != null)
                {
                    precomInterface = precomMy;
                }
                else
                {
                    // Walks up the application parents until Guid.Empty and does not stop at a
                    // hit, so the outermost ancestor that knows the name wins. Example:
                    // application A has parent P, P has parent R, and R's parent is Guid.Empty; if
                    // P and R both know the name, R's context is used.
                    for (Guid g = lm6.GetParentApplicationGuid(precomMy.ApplicationGuid);
                        g != Guid.Empty;
                        g = lm6.GetParentApplicationGuid(g))
                    {
                        IPreCompileContext parentComCon = SystemInstances.LanguageModelMgr.GetPrecompileContext(g);
                        sign = parentComCon.GetSignature(signInterface.Name);
                        if (sign != null)
                        {
                            precomInterface = parentComCon;
                        }
                    }
                    if (precomInterface == null)
                    {
                        // The Guid.Empty context is tried only when no application in the chain
                        // knows the name.
                        IPreCompileContext precomSystemInterface = SystemInstances.LanguageModelMgr.GetPrecompileContext(Guid.Empty);
                        sign = precomSystemInterface.GetSignature(signInterface.Name);
                        if (sign != null)
                        {
                            precomInterface = precomSystemInterface;
                        }
                    }
                    // If the name is found nowhere, the block's own context is kept.
                    if (precomInterface == null)
                    {
                        precomInterface = precomMy;
                    }
                }
            }

            #region property
            ISignature2 signInterface2 = signInterface as ISignature2;
            if (signInterface2 != null)
            {
                // base interfaces
                if (signInterface2.BaseExpression != null)
                {
                    // Base and extended interfaces are resolved in the block's context and share
                    // htRecursionCheck with this call, so their members are added before those of
                    // this interface.
                    cancomplete = CompleteInterfaceMethods(
                        signInterface2.BaseExpression, signMy, precomMy, signOrg, precomOrg, implfactory, mosPOUToComplete, htRecursionCheck)
                        || cancomplete;
                    if (implfactory == null)
                    {
                        if (cancomplete)
                        {
                            // kommando zurück
                            return cancomplete;
                        }
                    }
                }
                if (signInterface2.InterfaceExpressions != null)
                {
                    foreach (IExpression exp in signInterface2.InterfaceExpressions)
                    {
                        cancomplete = CompleteInterfaceMethods(
                            exp, signMy, precomMy, signOrg, precomOrg, implfactory, mosPOUToComplete, htRecursionCheck)
                            || cancomplete;
                        if (implfactory == null)
                        {
                            if (cancomplete)
                            {
                                // kommando zurück
                                return cancomplete;
                            }
                        }
                    }
                }
            }
            #endregion

            #region SubSignatures
            #region Pouerstellung
            // Interface members come from the interface's context, and existing members from the
            // block level's context.
            ISignature[] MyInterfaceSignatures = precomInterface.GetSubSignatures(signInterface.ObjectGuid);
            ISignature[] MyCurrentSignatures = precomMy.GetSubSignatures(signMy.ObjectGuid);
            ISignature[] OrgCurrentSignatures = null;
            // When walking a base block, members of the original block also count as existing, so
            // a method the derived block already defines is not added again.
            if (signOrg != signMy)
            {
                OrgCurrentSignatures = precomOrg.GetSubSignatures(signOrg.ObjectGuid);
            }

            #region PROPERTYs
            // Properties are interface variables that carry the property attribute; their
            // accessors appear among the sub-signatures as __Get<Name> and __Set<Name>.
            foreach (IVariable v in signInterface.All)
            {
                if (v.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
                {
                    string getname = String.Format("__Get{0}", v.Name);
                    string setname = String.Format("__Set{0}", v.Name);

                    ISignature sgetname = null;
                    ISignature ssetname = null;
                    foreach (ISignature s in MyInterfaceSignatures)
                    {
                        // Names are matched ignoring case: for v.Name "Speed", a sub-signature
                        // named "__getspeed" counts as the getter.
                        if (String.Compare(s.Name, getname, StringComparison.OrdinalIgnoreCase) == 0) sgetname = s;
                        if (String.Compare(s.Name, setname, StringComparison.OrdinalIgnoreCase) == 0) ssetname = s;
                    }

                    string stComment = "";
                    // Example: comment "max rpm", OrgName Speed and a type text of INT give "(*max
                    // rpm*)\nPROPERTY Speed : INT\n".
                    if (!String.IsNullOrEmpty(v.Comment)) stComment = String.Format("(*{0}*)\n", v.Comment);
                    IPrecompileScope3 prec3 = null;
                    if (precomInterface != null)
                        prec3 = (precomInterface.CreatePrecompileScope(System.Guid.Empty) as IPrecompileScope3);
                    string ns = precomMy.GetNamespaceOfLibrary(precomInterface, null);
                    string stText = String.Format("{0}PROPERTY {1} : {2}\n", stComment, v.OrgName, SignatureDumper.GetTypeText(v.Type, prec3, precomInterface as IPreCompileContext2, ns));
                    // In query mode the first property already answers true.
                    cancomplete = true;
                    if (implfactory == null)
                    {
                        // kommando zurück
                        return cancomplete;
                    }
                    // Properties are not checked against existing members here; a name clash is
                    // absorbed inside CreatePropertyObject by its ObjectNameNotUniqueException
                    // handler.
                    CreatePropertyObject(v.OrgName, stText, (sgetname != null), (ssetname != null), implfactory, mosPOUToComplete);
                }
            }
            #endregion
            #region methoden
            foreach (ISignature signNew in MyInterfaceSignatures)
            {
                try
                {
                    bool bCreate = true;
                    // Existing names are compared case-sensitively.
                    foreach (ISignature signExisting in MyCurrentSignatures)
                    {
                        if (signNew.Name == signExisting.Name)
                        {
                            bCreate = false;
                            break;
                        }
                    }
                    if (OrgCurrentSignatures != null)
                    {
                        foreach (ISignature signExisting in OrgCurrentSignatures)
                        {
                            if (signNew.Name == signExisting.Name)
                            {
                                bCreate = false;
                                break;
                            }
                        }
                    }
                    if (!bCreate) continue;

                    // #2914: Properties, Getter und Setter-Methoden nicht erzeugen. Methoden die mit "__" beginnen werden nicht erzeugt
                    if (signNew.Name.StartsWith("__")) continue;

                    // If the component cannot be created as a method object, the whole method loop
                    // stops; a method object without a textual declaration skips only this
                    // signature.
                    MethodObject.IPOUMethodObject poNewMethodObject = (ComponentManager.Singleton.CreateInstance(GUID_METHOD) as MethodObject.IPOUMethodObject);
                    if (poNewMethodObject == null) break;
                    VarDeclObject.ITextVarDeclObject vardecl = (poNewMethodObject.Interface as VarDeclObject.ITextVarDeclObject);
                    if (vardecl == null) continue;

                    string ns = precomMy.GetNamespaceOfLibrary(precomInterface, null);
                    // The declaration text is the interface signature dumped back to source, with
                    // names qualified by the namespace of the interface's library as seen from the
                    // block.
                    vardecl.TextDocument.Text = SignatureDumper.Dump(signNew as ISignature2, precomInterface as IPreCompileContext2, ns);
                    cancomplete = true;

                    if (implfactory != null)
                    {
                        IImplementationObject implementation = implfactory.Create();
                        // If the factory returns no implementation, no further methods are added.
                        if (implementation == null) break;
                        poNewMethodObject.Implementation = implementation;
                    }
                    else
                    {
                        // kommando zurück
                        return cancomplete;
                    }

                    try
                    {
                        // The new method gets a fresh Guid and the interface's original spelling
                        // of the name, and is added as a child of the target POU.
                        SystemInstances.ObjectMgr.AddObject(
                            mosPOUToComplete.ProjectHandle,
                            mosPOUToComplete.ObjectGuid,
                            Guid.NewGuid(),
                            poNewMethodObject,
                            signNew.OrgName,
                            -1);
                    }
                    catch (ObjectNameNotUniqueException)
                    {
                    }
                    catch (Exception ex)
                    {
                        // A name clash skips only this method. Any other failure from AddObject
                        // asserts in debug builds and ends the method loop.
                        Debug.Assert(false, ex.ToString());
                        break;
                    }
                }
                catch
                {
                }
            }
            #endregion
            #endregion
            #endregion SubSignatures
            // True if anything was added, or in query mode could be.
            return cancomplete;
        }

        /// <summary>
        /// Erzeugt ein Property-Objekt aus dem Text, optional mit Get- und Set-Zugriff, und fügt es unter mosPOUToComplete ein.
        /// </summary>
        private static IPropertyObject CreatePropertyObject(string stName, string stText, bool bGet, bool bSet,
            IImplementationObjectFactory implfactory, IMetaObjectStub mosPOUToComplete)
        {
            // The hard cast throws InvalidCastException if the created component is not an
            // IPropertyObject.
            IPropertyObject po_prop = (IPropertyObject)ComponentManager.Singleton.CreateInstance(GUID_PROPOBJECT);

            // Tool 434 - Der Fehler A0316 beim Kompilieren wird gelöst.
            if (!(po_prop.Interface is ITextVarDeclObject)) return null;

            (po_prop.Interface as ITextVarDeclObject).TextDocument.Text = stText;

            // Each accessor gets its own implementation from the factory and an empty VAR/END_VAR
            // declaration. If the factory returns null, that accessor is left out while the
            // property is still added.
            IPropertyAccessorObject po_get = null;
            if (bGet)
            {
                po_get = (IPropertyAccessorObject)ComponentManager.Singleton.CreateInstance(GUID_PROPACCESSOR);
                po_get.IsGetAccessor = true;
                IImplementationObject implementation = implfactory.Create();
                if (implementation != null)
                {
                    po_get.Implementation = implementation;
                    (po_get.Interface as ITextVarDeclObject).TextDocument.Text = "VAR\r\nEND_VAR\r\n";
                }
                else
                {
                    po_get = null;
                }
            }

            IPropertyAccessorObject po_set = null;
            if (bSet)
            {
                po_set = (IPropertyAccessorObject)ComponentManager.Singleton.CreateInstance(GUID_PROPACCESSOR);
                po_set.IsGetAccessor = false;
                IImplementationObject implementation = implfactory.Create();
                if (implementation != null)
                {
                    po_set.Implementation = implementation;
                    (po_set.Interface as ITextVarDeclObject).TextDocument.Text = "VAR\r\nEND_VAR\r\n";
                }
                else
                {
                    po_set = null;
                }
            }

            try
            {
                // The property is added first because its returned Guid becomes the parent of the
                // accessors, named Get and Set. A name clash here also skips both accessors, since
                // the exception leaves the try block.
                Guid po_prop_guid = SystemInstances.ObjectMgr.AddObject(
                mosPOUToComplete.ProjectHandle,
                mosPOUToComplete.ObjectGuid,
                Guid.NewGuid(),
                po_prop as IObject,
                stName,
                -1);

                if (po_get != null)
                {
                    SystemInstances.ObjectMgr.AddObject(
                        mosPOUToComplete.ProjectHandle,
                        po_prop_guid,
                        Guid.NewGuid(),
                        po_get as IObject,
                        "Get",
                        -1);
                }

                if (po_set != null)
                {
                    SystemInstances.ObjectMgr.AddObject(
                        mosPOUToComplete.ProjectHandle,
                        po_prop_guid,
                        Guid.NewGuid(),
                        po_set as IObject,
                        "Set",
                        -1);
                }
            }
            catch (ObjectNameNotUniqueException)
            {
            }

            // The created object is returned even when adding it failed on a name clash.
            return po_prop;
        }

        //################################################################################
        #region hilfsfunktionen
        /// <summary>
        /// sucht die Signatur des im Ausdruck referenzierten Interface
        /// </summary>
        private static ISignature FindInterfaceSignature(IExpression exp, IPreCompileContext comconMy)
        {
            // Creates the scope for Guid.Empty and resolves the expression with a global lookup; a
            // scope without IPrecompileScope2 yields null.
            IPrecompileScope2 prec = (comconMy.CreatePrecompileScope(System.Guid.Empty) as IPrecompileScope2);
            if (prec == null) return null;

            return prec.FindSignatureGlobal(exp);
        }


        /// <summary>
        /// Maps a library path, used as a project Id, to a project handle. Null or empty means the
        /// primary project; otherwise the first project whose Id matches ignoring case, else -1.
        /// </summary>
        private static int GetProjectHandleById(string stId)
        {
            if (stId == null) return (SystemInstances.Engine.Projects.PrimaryProject.Handle);
            if (stId == String.Empty) return (SystemInstances.Engine.Projects.PrimaryProject.Handle);

            foreach (IProject proj in SystemInstances.Engine.Projects.Projects)
            {
                if (String.Compare(proj.Id, stId, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return (proj.Handle);
                }
            }
            return (-1);
        }
        #endregion
    }
}
