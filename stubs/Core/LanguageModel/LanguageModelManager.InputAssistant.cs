// Part of the stand-in for the platform: the language model manager's members that the input assistant
// reads (the contexts of all applications, the bases of a function block and what it inherits).
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        /// <summary>The context of each application in the open projects and that of the objects outside any;
        /// the stand-in has no library contexts.</summary>
        public IPreCompileContext[] AllPreCompileContexts(bool bWithLibraries, bool bWithImplicit)
        {
            List<IPreCompileContext> contexts = new List<IPreCompileContext>();
            IObjectManager objectManager = SystemInstances.ObjectMgr;
            if (objectManager == null)
                return contexts.ToArray();
            contexts.Add(PreCompileContext.Build(Guid.Empty));
            foreach (IProject project in SystemInstances.Engine.Projects.Projects)
            {
                foreach (Guid objectGuid in objectManager.GetAllObjects(project.Handle))
                {
                    if (typeof(PELTELOR.ElreVia.ApplicationObject.IApplicationObject).IsAssignableFrom(objectManager.GetMetaObjectStub(project.Handle, objectGuid).ObjectType))
                        contexts.Add(PreCompileContext.Build(objectGuid));
                }
            }
            // The open library projects have contexts of their own (the libraries loaded by the library loader).
            contexts.AddRange(LibraryContexts);
            return contexts.ToArray();
        }

        /// <summary>The signature that the base expression (EXTENDS) of the signature names in the application's context.</summary>
        public ISignature2 GetBaseSignature(ISignature signature, Guid applicationGuid)
        {
            ISignature2 signature2 = signature as ISignature2;
            if (signature2 == null || signature2.BaseExpression == null)
                return null;
            IPreCompileContext context = PreCompileContext.Build(applicationGuid);
            return context.GetSignature(signature2.BaseExpression.ToString()) as ISignature2;
        }

        public ISignature2 GetBaseSignature(ISignature signature)
        {
            IPreCompileContext context;
            if (signature == null || FindSignature(signature.ObjectGuid, out context) == null)
                return null;
            return GetBaseSignature(signature, context.ApplicationGuid);
        }

        /// <summary>The variables of the signature, then those of its bases that it doesn't declare again.</summary>
        public IVariable2[] GetAllVariables(ISignature2 signature)
        {
            List<IVariable2> variables = new List<IVariable2>();
            HashSet<ISignature> seen = new HashSet<ISignature>();
            for (ISignature2 current = signature; current != null && seen.Add(current); current = GetBaseSignature(current))
            {
                foreach (IVariable2 variable in current.All.OfType<IVariable2>())
                {
                    if (!variables.Any(v => string.Equals(v.Name, variable.Name, StringComparison.OrdinalIgnoreCase)))
                        variables.Add(variable);
                }
            }
            return variables.ToArray();
        }

        public IVariable2[] GetAllVariables(ISignature2 signature, Guid applicationGuid)
        {
            List<IVariable2> variables = new List<IVariable2>();
            HashSet<ISignature> seen = new HashSet<ISignature>();
            for (ISignature2 current = signature; current != null && seen.Add(current); current = GetBaseSignature(current, applicationGuid))
            {
                foreach (IVariable2 variable in current.All.OfType<IVariable2>())
                {
                    if (!variables.Any(v => string.Equals(v.Name, variable.Name, StringComparison.OrdinalIgnoreCase)))
                        variables.Add(variable);
                }
            }
            return variables.ToArray();
        }

        /// <summary>The methods of the signature, then those of its bases that it doesn't override.</summary>
        public ISignature[] GetAllMethods(ISignature2 signature, Guid applicationGuid)
        {
            List<ISignature> methods = new List<ISignature>();
            if (signature == null)
                return methods.ToArray();
            IPreCompileContext context = PreCompileContext.Build(applicationGuid);
            HashSet<ISignature> seen = new HashSet<ISignature>();
            for (ISignature2 current = signature; current != null && seen.Add(current); current = GetBaseSignature(current, applicationGuid))
            {
                foreach (ISignature method in context.GetSubSignatures(current.ObjectGuid).Where(s => s.POUType == Operator.METHOD))
                {
                    if (!methods.Any(m => string.Equals(m.Name, method.Name, StringComparison.OrdinalIgnoreCase)))
                        methods.Add(method);
                }
            }
            return methods.ToArray();
        }

        /// <summary>The methods, as GetAllMethods(signature, application) gives them in the signature's own application.</summary>
        public ISignature2[] GetAllMethods(ISignature2 signature)
        {
            IPreCompileContext context;
            if (signature == null || FindSignature(signature.ObjectGuid, out context) == null)
                return new ISignature2[0];
            return GetAllMethods(signature, context.ApplicationGuid).OfType<ISignature2>().ToArray();
        }
    }
}
